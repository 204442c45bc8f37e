<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Report_SpreadOffsetTrades.aspx.cs" Inherits="Segments_Comm_User_BL_Report_SpreadOffsetTrades" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<html>
<head><title>Commodity Spread Offset Trades</title><script src="Report_SpreadOffsetTrades.js"></script></head>
<body>
    <form runat="server">
        <asp:ScriptManager runat="server" />
        <h3>Commodity Spread Offset Trades</h3>
        <p>Date <dxe:ASPxDateEdit ID="DtPosition" runat="server" /></p>
        <p>Asset <asp:RadioButtonList ID="RblAsset" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal" onclick="Pick('Asset')">
            <asp:ListItem Selected="True">All</asp:ListItem><asp:ListItem>Selected</asp:ListItem></asp:RadioButtonList></p>
        <p>Group By <asp:DropDownList ID="CmbGroupBy" runat="server" onchange="GroupByChanged()">
            <asp:ListItem Value="B">Branch</asp:ListItem><asp:ListItem Value="G">Group</asp:ListItem><asp:ListItem Value="C">Client</asp:ListItem></asp:DropDownList></p>
        <p id="PBranch">Branch <asp:RadioButtonList ID="RblBranch" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal" onclick="Pick('Branch')">
            <asp:ListItem Selected="True">All</asp:ListItem><asp:ListItem>Selected</asp:ListItem></asp:RadioButtonList></p>
        <p id="PGroup">Group Type <dxe:ASPxComboBox ID="CmbGroupType" runat="server" OnCallback="CmbGroupType_Callback" />
            <asp:RadioButtonList ID="RblGroup" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal" onclick="Pick('Group')">
            <asp:ListItem Selected="True">All</asp:ListItem><asp:ListItem>Selected</asp:ListItem></asp:RadioButtonList></p>
        <p id="PClient">Client <asp:RadioButtonList ID="RblClient" runat="server" RepeatLayout="Flow" RepeatDirection="Horizontal" onclick="Pick('Client')">
            <asp:ListItem Selected="True">All</asp:ListItem><asp:ListItem>Selected</asp:ListItem></asp:RadioButtonList></p>
        <div id="Chooser" style="display:none">
            <input id="TxtSearch" oninput="Search()" /><br />
            <select id="LstChoose" multiple="multiple" size="8"></select><br />
            <button type="button" onclick="Choose()">Done</button>
        </div>
        <asp:HiddenField ID="HDNAsset" runat="server" /><asp:HiddenField ID="HDNBranch" runat="server" />
        <asp:HiddenField ID="HDNGroup" runat="server" /><asp:HiddenField ID="HDNClient" runat="server" />
        <asp:Button ID="BtnExport" runat="server" Text="Export" OnClick="BtnExport_Click" />
    </form>
</body>
</html>
