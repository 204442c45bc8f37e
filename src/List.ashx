<%@ WebHandler Language="C#" Class="List" %>
using System.Data;
using System.Web;

public class List : IHttpHandler
{
    public bool IsReusable
    {
        get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
        string strQuery = context.Request.Form["q"];
        int intValueAt = strQuery.LastIndexOf('|');
        string[] strParmArr = { "Text", context.Request.Form["t"] + "%", "Value", strQuery.Substring(intValueAt + 1) };
        foreach (DataRow dr in new GenericMethod().Query(strQuery.Substring(0, intValueAt), strParmArr).Rows)
        {
            context.Response.Write(dr[0] + "|" + dr[1] + "\n");
        }
    }
}
