<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Comm_Import_ICEXCTT_new.aspx.cs" Inherits="Segments_Comm_User_BL_Comm_Import_ICEXCTT_new" %>
<html>
<head><title>Import ICEX CTT file</title><script src="Import.js"></script></head>
<body>
    <form runat="server">
        <h3>Import ICEX CTT file (new layout)</h3>
        <asp:FileUpload ID="fileuploadcontrol" runat="server" />
        <asp:Button ID="btnYes" runat="server" Text="Import" OnClick="btnYes_Click" />
        <p id="message"></p>
    </form>
</body>
</html>
