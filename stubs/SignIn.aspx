<%-- Stand-in for the sign-in of the larger program: a form for the session values that the pages read. --%>
<%@ Page Language="C#" %>
<script runat="server">
    string[] strKeyArr = { "userid", "LastCompany", "UserSegID", "Segmentname", "ExchangeSegmentid" };

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod == "POST")
        {
            foreach (string strKey in strKeyArr)
            {
                Session[strKey] = Request.Form[strKey];
            }
            Response.Redirect(Request.QueryString["ReturnUrl"] ?? "../src/Report_SpreadOffsetTrades.aspx");
        }
    }
</script>
<html>
<body>
    <form method="post">
        <% foreach (string strKey in strKeyArr) { %>
        <p><label><%= strKey %> <input name="<%= strKey %>" /></label></p>
        <% } %>
        <input type="submit" value="Sign in" />
    </form>
</body>
</html>
