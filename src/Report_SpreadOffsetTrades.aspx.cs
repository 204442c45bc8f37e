/*
 * Produces the Commodity Spread Offset Trades Excel report from filters picked on the page. Client
 * callbacks go through RaiseCallbackEvent and do one of two things. They either fetch the lookup
 * query for the asset, branch, group or client lists, or they echo selected items back tagged with
 * their list kind. On export, SetPropertiesValue turns the radio lists, combos and the HDNAsset,
 * HDNBranch, HDNGroup and HDNClient values into comma-joined ID lists or "Error:" markers.
 * PageValidation maps the markers to error codes, GetData sends the filters to
 * Process_SpreadOffsetTrades, and ExportToExcel writes the first result table under ~/Documents.
 * The filter fields are per-request state, so SetPropertiesValue has to run before PageValidation
 * and GetData.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using DevExpress.Web.ASPxEditors;

public partial class Segments_Comm_User_BL_Report_SpreadOffsetTrades : System.Web.UI.Page, ICallbackEventHandler
{
    /// <summary>
    /// Carries the callback reply from RaiseCallbackEvent to GetCallbackResult; it stays null when
    /// no item matches a known list kind.
    /// </summary>
    private string data = null;
    GenericMethod oGenericMethod;
    GenericStoreProcedure oGenericStoreProcedure;
    GenericExcelExport oGenericExcelExport;
    AspxHelper oAspxHelper;

    /// <summary>
    /// Query text that CallUserList gets from GenericMethod for the requested list, sent back to
    /// the client by RaiseCallbackEvent.
    /// </summary>
    private string CombinedGroupByQuery;
    protected DateTime currentFromDate;
    protected DateTime currentToDate;
    /// <summary>
    /// Taken from Session LastCompany in Page_Load and sent to the procedure as Companyid.
    /// </summary>
    private string Company;

    public string P_Company
    {
        get { return Company; }
        set { Company = value; }
    }
    /// <summary>
    /// Second column of the first GetCompanyDetail row, used in the Excel header; it stays null
    /// when no row comes back.
    /// </summary>
    private string CompanyName;

    public string P_CompanyName
    {
        get { return CompanyName; }
        set { CompanyName = value; }
    }
    /// <summary>
    /// DtPosition value as yyyy-MM-dd text, sent as the procedure's date parameter.
    /// </summary>
    private string DateFrom;

    public string P_DateFrom
    {
        get { return DateFrom; }
        set { DateFrom = value; }
    }
    /// <summary>
    /// "ALL", a comma-joined list of asset IDs, or "Error:Asset" when Selected is chosen but
    /// nothing was picked.
    /// </summary>
    private string AssetBy;

    public string P_AssetBy
    {
        get { return AssetBy; }
        set { AssetBy = value; }
    }

    /// <summary>
    /// "BRANCH", "GROUP" or "CLIENT", chosen by the CmbGroupBy index.
    /// </summary>
    private string GroupBy;

    public string P_GroupBy
    {
        get { return GroupBy; }
        set { GroupBy = value; }
    }
    /// <summary>
    /// "ALL", a comma-joined ID list, or an "Error:" marker naming the list left empty.
    /// </summary>
    private string GroupByID;

    public string P_GroupByID
    {
        get { return GroupByID; }
        set { GroupByID = value; }
    }
    /// <summary>
    /// Group type value for GROUP and empty for the other modes; with the first GroupType item
    /// selected it stays null, which concatenation in GetData treats as empty.
    /// </summary>
    private string GroupByType;

    public string P_GroupByType
    {
        get { return GroupByType; }
        set { GroupByType = value; }
    }

    /// <summary>
    /// Picks the GenericMethod lookup for the callback argument; a group call carries its type
    /// after '~', so "CallAjax-Group~T" passes T to GetAllGroups.
    /// </summary>
    private void CallUserList(string WhichCall)
    {
        oGenericMethod = new GenericMethod();

        if (WhichCall == "CallAjax-Asset")
        {
            // The asset lookup depends on Session UserSegID being set.
            this.CombinedGroupByQuery = oGenericMethod.GetRollingAssets(Session["UserSegID"].ToString());
        }
        if (WhichCall == "CallAjax-Branch")
        {
            CombinedGroupByQuery = oGenericMethod.GetAllBranch();
        }
        if (WhichCall.Contains("CallAjax-Group"))
        {
            string Type = WhichCall.Split('~')[1];
            CombinedGroupByQuery = oGenericMethod.GetAllGroups(Type);
        }
        if (WhichCall == "CallAjax-Client")
        {
            // A hyphen in the segment name becomes " - ", so "A-B" becomes "A - B", and the name
            // is wrapped in single quotes before the lookup.
            string segName = Session["Segmentname"].ToString().Replace("-", " - ");
            CombinedGroupByQuery = oGenericMethod.GetClient_SegmentFilter(Session["LastCompany"].ToString(), "'" + segName + "'");
        }
    }
    #region AJax

    /// <summary>
    /// List requests return "AjaxQuery@" plus the query; any other argument is read as
    /// '^'-separated selected items, each tagged by the last '~' part of its text before '!'.
    /// </summary>
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {

        if (eventArgument == "CallAjax-Branch" || eventArgument.Contains("CallAjax-Group") || eventArgument == "CallAjax-Client" || eventArgument == "CallAjax-Asset")
        {
            CallUserList(eventArgument);
            // Escaped quotes \' are turned back into plain ' before the query is sent to the
            // client.
            this.CombinedGroupByQuery = this.CombinedGroupByQuery.Replace(@"\'", @"'");
            data = "AjaxQuery@" + CombinedGroupByQuery;
            return;
        }

        //Split Parent and All Selected Child
        String[] arr_AllSelectedChild = eventArgument.Split('^');

        String selectedChild = String.Empty;

        //Parse Single selectedChild
        for (int cnt = 0; cnt < arr_AllSelectedChild.Length; cnt++)
        {
            String[] arr_childValue = arr_AllSelectedChild[cnt].Split('!');
            String[] childValue = arr_childValue[0].Split('~');

            // An item whose kind matches none of the four branches is left out of selectedChild
            // and does not change data.
            String whichList = childValue[childValue.Length - 1];

            if (whichList == "BRANCH")
            {
                if (selectedChild == "")
                {
                    selectedChild = arr_AllSelectedChild[cnt];
                }
                else
                {
                    selectedChild = selectedChild + '^' + arr_AllSelectedChild[cnt];
                }
                // data is rewritten for every matched item, so its prefix follows the last matched
                // item while selectedChild keeps items of every kind.
                data = "Branch@" + selectedChild;
            }
            else if (whichList == "GROUP")
            {
                if (selectedChild == "")
                {
                    selectedChild = arr_AllSelectedChild[cnt];
                }
                else
                {
                    selectedChild = selectedChild + '^' + arr_AllSelectedChild[cnt];
                }
                data = "Group@" + selectedChild;
            }
            else if (whichList == "CLIENT")
            {
                if (selectedChild == "")
                {
                    selectedChild = arr_AllSelectedChild[cnt];
                }
                else
                {
                    selectedChild = selectedChild + '^' + arr_AllSelectedChild[cnt];
                }
                data = "Client@" + selectedChild;
            }
            else if (whichList == "ROLLINGASSET")
            {
                if (selectedChild == "")
                {
                    selectedChild = arr_AllSelectedChild[cnt];

                }
                else
                {
                    selectedChild = selectedChild + '^' + arr_AllSelectedChild[cnt];
                }
                data = "Asset@" + selectedChild;
            }
        }

    }
    /// <summary>
    /// The callback framework calls this after RaiseCallbackEvent in the same request, so it
    /// returns the reply stored there.
    /// </summary>
    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }
    #endregion
    /// <summary>
    /// On the first request only, runs PageInitializer for the Asset case and then the
    /// PreCloseAsset case, with null extra data.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string[] TempData = null;
            oGenericMethod = new GenericMethod();
            oGenericMethod.PageInitializer(GenericMethod.WhichCall.Asset, TempData);
            oGenericMethod.PageInitializer(GenericMethod.WhichCall.PreCloseAsset, TempData);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a session user id only the client SignOff script is registered; company lookup
        // and the callback script are skipped.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SignOff", "<script>SignOff();</script>");
            return;
        }
        Page.ClientScript.RegisterStartupScript(GetType(), "PageLoad", "<script>Page_Load();</script>");
        // Session LastCompany must be set from here on, since ToString on a missing entry throws.
        P_Company = Session["LastCompany"].ToString();
        oGenericMethod = new GenericMethod();
        DataTable dt = oGenericMethod.GetCompanyDetail(P_Company);
        if (dt.Rows.Count > 0)
        {
            P_CompanyName = dt.Rows[0][1].ToString();
        }

        if (!IsPostBack)
        {
            // Reset runs on the client only on the first load, so filter choices survive
            // postbacks.
            Page.ClientScript.RegisterStartupScript(GetType(), "Reset", "<script>Reset();</script>");
        }

        // Builds the client CallServer(arg, context) function; its calls reach RaiseCallbackEvent
        // and the replies go to the client ReceiveServerData.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this,
                 "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context)" + "{ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(GetType(),
                "CallServer", callbackScript, true);
    }

    /// <summary>
    /// Refills CmbGroupType with distinct gpm_Type values and puts "Select GroupType" with value 0
    /// first; returns 1 when any type exists, else 0 with the combo left empty.
    /// </summary>
    protected int BindGroupType()
    {
        int ret = 0;

        CmbGroupType.Items.Clear();
        oGenericMethod = new GenericMethod();
        DataTable dt = oGenericMethod.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type as ID,gpm_Type as Value", null);
        if (dt.Rows.Count > 0)
        {
            oAspxHelper = new AspxHelper();
            oAspxHelper.Bind_Combo(CmbGroupType, dt, "ID", "Value", 0);

            CmbGroupType.Items.Insert(0, new ListEditItem("Select GroupType", "0"));

            dt.Dispose();
            ret = 1;
        }
        return ret;
    }

    protected void CmbGroupType_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        // Cleared first so the client reads Y or N only from this callback.
        CmbGroupType.JSProperties["cpBindGroupType"] = null;

        int ret = BindGroupType();
        if (ret == 1)
        {
            CmbGroupType.JSProperties["cpBindGroupType"] = "Y";
        }
        else
        {
            CmbGroupType.JSProperties["cpBindGroupType"] = "N";
        }
    }

    /// <summary>
    /// Reads the form into the filter fields; index 0 of each radio list means all, otherwise the
    /// matching HDN value's '^'-separated items are reduced to IDs.
    /// </summary>
    private void SetPropertiesValue()
    {

        // Convert.ToDateTime turns the DtPosition value into a date, which is then written as
        // yyyy-MM-dd text.
        DateFrom = Convert.ToDateTime(DtPosition.Value).ToString("yyyy-MM-dd");

        //Asset
        if (RblAsset.SelectedIndex == 0)
        {
            AssetBy = "ALL";
        }
        else
        {
            AssetBy = string.Empty;
            if (HDNAsset.Value.Trim() != "")
            {
                String parentCallbackArg = HDNAsset.Value.Trim();

                //Split Parent and All Selected Child
                String[] arr_AllSelectedChild = parentCallbackArg.Split('^');

                String[] arr_childValue;
                String[] childValue;

                //Parse Single selectedChild
                foreach (String selectedChild in arr_AllSelectedChild)
                {
                    // For "A1~x!p^A2~y!q" AssetBy becomes "A1,A2"; only the first '~' part of the
                    // text before '!' is kept.
                    arr_childValue = selectedChild.Split('!');
                    childValue = arr_childValue[0].Split('~');
                    if (AssetBy == "")
                    {
                        AssetBy = childValue[0];
                    }
                    else
                    {
                        AssetBy = AssetBy + "," + childValue[0];
                    }
                }
            }
            else
            {
                // Marker that PageValidation turns into AssetErr.
                AssetBy = "Error:Asset";
            }
        }

        // Index 0 is branch, 1 is group and any other index is client; ExportToExcel checks the
        // item values B, G and C instead.
        if (CmbGroupBy.SelectedIndex == 0)
        {
            GroupBy = "BRANCH";
            if (RblBranch.SelectedIndex == 0)
            {
                GroupByID = "ALL";
            }
            else
            {
                GroupByID = string.Empty;
                if (HDNBranch.Value.Trim() != "")
                {
                    String parentCallbackArg = HDNBranch.Value.Trim();

                    //Split Parent and All Selected Child
                    String[] arr_AllSelectedChild = parentCallbackArg.Split('^');

                    String[] arr_childValue;
                    String[] childValue;

                    //Parse Single selectedChild
                    foreach (String selectedChild in arr_AllSelectedChild)
                    {
                        arr_childValue = selectedChild.Split('!');
                        childValue = arr_childValue[0].Split('~');
                        if (GroupByID == "")
                        {
                            GroupByID = childValue[0];
                        }
                        else
                        {
                            GroupByID = GroupByID + "," + childValue[0];
                        }
                    }
                }
                else
                {
                    GroupByID = "Error:Branch";
                }
            }
            GroupByType = "";
        }
        else if (CmbGroupBy.SelectedIndex == 1)
        {
            GroupBy = "GROUP";
            if (RblGroup.SelectedIndex == 0)
            {
                GroupByID = "ALL";
            }
            else
            {
                GroupByID = string.Empty;
                if (HDNGroup.Value.Trim() != "")
                {
                    String parentCallbackArg = HDNGroup.Value.Trim();

                    //Split Parent and All Selected Child
                    String[] arr_AllSelectedChild = parentCallbackArg.Split('^');

                    String[] arr_childValue;
                    String[] childValue;

                    //Parse Single selectedChild
                    foreach (String selectedChild in arr_AllSelectedChild)
                    {
                        arr_childValue = selectedChild.Split('!');
                        childValue = arr_childValue[0].Split('~');
                        if (GroupByID == "")
                        {
                            GroupByID = childValue[0];
                        }
                        else
                        {
                            GroupByID = GroupByID + "," + childValue[0];
                        }
                    }
                }
                else
                {
                    GroupByID = "Error:Group";
                }
            }
            // With the first item, "Select GroupType", selected, GroupByType is not assigned.
            if (CmbGroupType.SelectedIndex != 0)
            {
                GroupByType = CmbGroupType.SelectedItem.Value.ToString();
            }
        }
        else
        {
            GroupBy = "CLIENT";
            if (RblClient.SelectedIndex == 0)
            {
                GroupByID = "ALL";
            }
            else
            {
                GroupByID = string.Empty;
                if (HDNClient.Value.Trim() != "")
                {
                    String parentCallbackArg = HDNClient.Value.Trim();

                    //Split Parent and All Selected Child
                    String[] arr_AllSelectedChild = parentCallbackArg.Split('^');

                    String[] arr_childValue;
                    String[] childValue;

                    //Parse Single selectedChild
                    foreach (String selectedChild in arr_AllSelectedChild)
                    {
                        arr_childValue = selectedChild.Split('!');
                        childValue = arr_childValue[0].Split('~');
                        if (GroupByID == "")
                        {
                            // Client items contribute their fifth '~' part, so "a~b~c~d~E!z" adds
                            // E; an item with fewer than five parts throws here.
                            GroupByID = childValue[4];
                        }
                        else
                        {
                            GroupByID = GroupByID + "," + childValue[4];
                        }
                    }
                }
                else
                {

                    GroupByID = "Error:Client";
                }
            }
            GroupByType = "";
        }
    }
    /// <summary>
    /// Returns an empty string when the filters are usable; the asset check runs last, so AssetErr
    /// replaces a group error when both are marked.
    /// </summary>
    private string PageValidation()
    {
        string ret = string.Empty;
        if (GroupBy == "BRANCH")
        {
            if (GroupByID.Split(':')[0] == "Error")
            {
                ret = "BranchErr";
            }
        }
        else if (GroupBy == "GROUP")
        {
            if (GroupByID.Split(':')[0] == "Error")
            {
                ret = "GroupErr";
            }
        }
        else
        {
            if (GroupByID.Split(':')[0] == "Error")
            {
                ret = "ClientErr";
            }
        }

        if (AssetBy.Split(':')[0] == "Error")
        {
            ret = "AssetErr";
        }
        return ret;
    }
    private DataSet GetData()
    {
        // Sends seven parameters: ClientsID is always empty, UserID is always 0, and the filters
        // travel packed in GenerateOrDelete.
        string[] strParmArr = new string[7];

        strParmArr[0] = "date|" + GenericStoreProcedure.ParamDBType.dbVarChar + "|30|" + DateFrom + "|" + GenericStoreProcedure.ParamType.Input;
        strParmArr[1] = "segment|" + GenericStoreProcedure.ParamDBType.dbVarChar + "|50|" + Session["usersegid"].ToString() + "|" + GenericStoreProcedure.ParamType.Input;
        strParmArr[2] = "Companyid|" + GenericStoreProcedure.ParamDBType.dbVarChar + "|30|" + Company + "|" + GenericStoreProcedure.ParamType.Input;
        strParmArr[3] = "ClientsID|" + GenericStoreProcedure.ParamDBType.dbVarChar + "|-1|" + string.Empty + "|" + GenericStoreProcedure.ParamType.Input;
        strParmArr[4] = "MasterSegment|" + GenericStoreProcedure.ParamDBType.dbVarChar + "|50|" + Session["ExchangeSegmentid"].ToString() + "|" + GenericStoreProcedure.ParamType.Input;
        strParmArr[5] = "UserID|" + GenericStoreProcedure.ParamDBType.dbInteger + "|10|0|" + GenericStoreProcedure.ParamType.Input;
        // Packed as R~GroupBy~GroupByID~GroupByType~AssetBy, for example "R~BRANCH~ALL~~ALL" with
        // every filter left at All; the IDs inside are comma-joined, so '~' only separates these
        // fields.
        strParmArr[6] = "GenerateOrDelete|" + GenericStoreProcedure.ParamDBType.dbVarChar + "|-1|" + "R~" + GroupBy + "~" + GroupByID + "~" + GroupByType + "~" + AssetBy + "|" + GenericStoreProcedure.ParamType.Input;

        oGenericStoreProcedure = new GenericStoreProcedure();

        return oGenericStoreProcedure.Procedure_DataSet(strParmArr, "Process_SpreadOffsetTrades");
    }

    /// <summary>
    /// Runs SetPropertiesValue, PageValidation and GetData in that order; a null result, no table
    /// or an empty first table all show the client NORECORD message.
    /// </summary>
    protected void BtnExport_Click(object sender, EventArgs e)
    {
        if (Session["userid"] == null)
        {
            // A missing session user id ends the click with no client message.
            return;
        }
        SetPropertiesValue();
        string ret = PageValidation();
        if (ret == string.Empty)
        {
            DataSet ds = GetData();

            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        ExportToExcel(ds);
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "NORECORD1", "NORECORD();", true);
                    }
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "NORECORD12", "NORECORD();", true);
                }

            }
            else
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "NORECORD123", "NORECORD();", true);
            }
        }
        else if (ret == "BranchErr")
        {
            // Each validation code gets its own ErrorMsg call with a distinct script key.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ErrorMsg1", "ErrorMsg(BranchErr);", true);
        }
        else if (ret == "GroupErr")
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ErrorMsg2", "ErrorMsg(GroupErr);", true);
        }
        else if (ret == "ClientErr")
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ErrorMsg3", "ErrorMsg(ClientErr);", true);
        }
        else if (ret == "AssetErr")
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ErrorMsg4", "ErrorMsg(AssetErr);", true);
        }
    }

    /// <summary>
    /// Builds the file name, header lines and column formats, then passes the first table to
    /// GenericExcelExport with format "2007" into the mapped ~/Documents folder.
    /// </summary>
    private void ExportToExcel(DataSet DsExport)
    {
        oGenericMethod = new GenericMethod();
        string date = oGenericMethod.GetDate(113);
        // Colons and spaces are removed from the GetDate(113) text so it can be part of the file
        // name.
        var FileName = date.Replace(":", "");
        FileName = FileName.Replace(" ", "");

        String FinalFileName = "SpreadOffsetTrades" + FileName;

        string filePath = "~/Documents/";

        string Title = "Commodity Spread Offset Trades Report";

        // The header reads like "Search By Date <text>, All Asset Selected Branch ", its wording
        // following the radio choices.
        string header5 = "Search By Date " + DtPosition.Text + ", ";
        if (RblAsset.SelectedIndex == 0)
        {
            header5 = header5 + "All";
        }
        else
        {
            header5 = header5 + "Selected";
        }
        header5 = header5 + " Asset ";
        // When the value is none of B, G or C, no grouping wording is added.
        if (CmbGroupBy.SelectedItem.Value.ToString() == "B")
        {
            if (RblBranch.SelectedIndex == 0)
            {
                header5 = header5 + "All";
            }
            else
            {
                header5 = header5 + "Selected";
            }
            header5 = header5 + " Branch ";
        }
        else if (CmbGroupBy.SelectedItem.Value.ToString() == "G")
        {
            if (RblGroup.SelectedIndex == 0)
            {
                header5 = header5 + "All";
            }
            else if (RblGroup.SelectedIndex == 1)
            {
                header5 = header5 + "Selected";
            }
            header5 = header5 + " Group Of " + CmbGroupType.SelectedItem.Text.Trim() + " Group Type ";
        }
        else if (CmbGroupBy.SelectedItem.Value.ToString() == "C")
        {
            if (RblClient.SelectedIndex == 0)
            {
                header5 = header5 + "All";
            }
            else
            {
                header5 = header5 + "Selected";
            }
            header5 = header5 + " Client ";
        }

        // Header order is timestamp, filter line, title, company name.
        string[] strHeaderArr = { date, header5, Title, CompanyName };
        oGenericExcelExport = new GenericExcelExport();

        DataTable DtFinalData = DsExport.Tables[0];
        if (DtFinalData.Rows.Count > 0)
        {

            // Each array has seven entries, one per column of the exported table in order.
            string[] strDataTypeArr = { "V", "V", "V", "I", "I", "I", "I" };
            string[] strWidthArr = { "150", "120", "15", "10", "10", "10", "10" };
            string[] strAlignArr = { "30", "20", "15", "10", "10", "10", "10" };

            oGenericExcelExport.ExportToExcel(strDataTypeArr, strWidthArr, strAlignArr, DtFinalData, Server.MapPath(filePath), "2007", FinalFileName, strHeaderArr, null);
        }
    }
}
