/*
 * Drives the running site over HTTP. Each test signs in by posting session values, imports CTT
 * trade files through the two upload pages, and then exports the spread-offset report. The
 * exported xlsx is unzipped and its rows are read as text, so the assertions compare cell values.
 * Posts replay the page's own hidden fields first, so view state and the combo boxes' item lists
 * come back as a browser would send them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

// Runs against the site that ./run.sh test starts, with tests/data.sql loaded.
public class SiteTests
{
    const string Site = "http://127.0.0.1:8080/", Report = "src/Report_SpreadOffsetTrades.aspx";
    const string OldImport = "src/Comm_Import_ICEXCTT.aspx", NewImport = "src/Comm_Import_ICEXCTT_new.aspx";

    static HttpClient SignIn(bool blnSignedIn)
    {
        // The cookie container keeps the session cookie, so a sign-in and the later requests share
        // one server session. Each call makes a fresh client and so a fresh session.
        HttpClient oClient = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        oClient.BaseAddress = new Uri(Site);
        if (blnSignedIn)
        {
            Dictionary<string, string> dicSession = new Dictionary<string, string>();
            // The posted names mirror session keys. The client-list test later expects the clients
            // of company C1.
            dicSession["userid"] = "1";
            dicSession["LastCompany"] = "C1";
            dicSession["UserSegID"] = "7";
            dicSession["Segmentname"] = "ICEX-COMM";
            dicSession["ExchangeSegmentid"] = "7";
            // Wait makes sure the session cookie is set before the client is returned.
            oClient.PostAsync("stubs/SignIn.aspx", new FormUrlEncodedContent(dicSession)).Wait();
        }
        return oClient;
    }

    // Posts the page's form as a browser would: its hidden fields, then the given name/value pairs and file.
    static byte[] Post(HttpClient oClient, string strPage, string strFile, params string[] strFieldArr)
    {
        Dictionary<string, string> dicForm = new Dictionary<string, string>();
        // A GET first collects every hidden input by name. The regex only matches tags that begin
        // with type="hidden" and have double-quoted attributes.
        foreach (Match oInput in Regex.Matches(oClient.GetStringAsync(strPage).Result, "<input type=\"hidden\"[^>]*>"))
        {
            dicForm[Regex.Match(oInput.Value, "name=\"([^\"]*)\"").Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(oInput.Value, "value=\"([^\"]*)\"").Groups[1].Value);
        }
        // strFieldArr is name and value pairs that overwrite same-named hidden fields. An odd
        // count throws on the missing value.
        for (int i = 0; i < strFieldArr.Length; i += 2)
        {
            dicForm[strFieldArr[i]] = strFieldArr[i + 1];
        }
        MultipartFormDataContent oContent = new MultipartFormDataContent();
        foreach (KeyValuePair<string, string> oField in dicForm)
        {
            oContent.Add(new StringContent(oField.Value), oField.Key);
        }
        if (strFile != null)
        {
            // The CSV text is sent as the file part named fileuploadcontrol, the same name the
            // upload-form test looks for.
            oContent.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(strFile)), "fileuploadcontrol", "ctt.csv");
        }
        // Raw bytes are returned because an export answers with an xlsx file rather than HTML.
        return oClient.PostAsync(strPage, oContent).Result.Content.ReadAsByteArrayAsync().Result;
    }

    static string Callback(HttpClient oClient, string strId, string strParam)
    {
        // Posting __CALLBACKID (a control's UniqueID or __Page) with __CALLBACKPARAM makes ASP.NET
        // run that handler's RaiseCallbackEvent and answer with GetCallbackResult instead of the
        // page.
        return Encoding.UTF8.GetString(Post(oClient, Report, null, "__CALLBACKID", strId, "__CALLBACKPARAM", strParam));
    }

    // Exports the report for a date and gives the sheet's rows, cells joined by |.
    static string Export(HttpClient oClient, string strDate, params string[] strFieldArr)
    {
        // The date and the export button are added after the caller's fields, and the response
        // body is opened as a zip.
        ZipArchive oZip = new ZipArchive(new MemoryStream(Post(oClient, Report, null, strFieldArr.Concat(new string[] { "DtPosition", strDate, "BtnExport", "Export" }).ToArray())));
        XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        // Text cells marked t="s" hold an index into this shared-strings list, so they are looked
        // up here. Other cells keep their value as written.
        List<string> lstStrings = XDocument.Load(oZip.GetEntry("xl/sharedStrings.xml").Open()).Descendants(ns + "t").Select(t => t.Value).ToList();
        List<string> lstRows = new List<string>();
        foreach (XElement oRow in XDocument.Load(oZip.GetEntry("xl/worksheets/sheet1.xml").Open()).Descendants(ns + "row"))
        {
            // For example, a row becomes "Asha (A01)|GOLD|31-12-2026|10|0|10|4".
            lstRows.Add(string.Join("|", oRow.Elements(ns + "c").Select(c => (string)c.Attribute("t") == "s" ? lstStrings[int.Parse(c.Value)] : c.Value)));
        }
        return string.Join("\n", lstRows);
    }

    static string Import(HttpClient oClient, string strPage, string strFile)
    {
        return Encoding.UTF8.GetString(Post(oClient, strPage, strFile, "btnYes", "Import"));
    }

    [Fact]
    public void ImportPageShowsUploadForm()
    {
        HttpResponseMessage oPage = SignIn(true).GetAsync(OldImport).Result;
        Assert.Equal(HttpStatusCode.OK, oPage.StatusCode);
        Assert.Contains("type=\"file\" name=\"fileuploadcontrol\"", oPage.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void OldLayoutImportIsExportedAsSpreadOffsets()
    {
        HttpClient oClient = SignIn(true);
        // Old layout: no header row and ddMMyyyy dates. The test expects one of the four rows to
        // be skipped.
        Assert.Contains("success('Success|3 trades imported, 1 skipped')", Import(oClient, OldImport,
            "O1,02112026,A01,GOLD,31122026,B,10,60000,6\nO2,02112026,A01,GOLD,31012027,S,4,60500,2.4\nO3,02112026,B02,GOLD,31122026,B,5,60000,3\nO4,02112026,ZZZ,GOLD,31122026,B,1,60000,1\n"));
        string strSheet = Export(oClient, "2026-11-02", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "All");
        // The last column, 4, equals the smaller of the opposite legs, 10 bought in December and 4
        // sold in January.
        Assert.Contains("Asha (A01)|GOLD|31-12-2026|10|0|10|4\nAsha (A01)|GOLD|31-01-2027|0|4|-4|4", strSheet);
        // Bala (B02) has only a single bought trade, and the test expects no row for it.
        Assert.DoesNotContain("Bala", strSheet);
    }

    [Fact]
    public void NewLayoutImportSkipsHeaderAndStoresTrades()
    {
        HttpClient oClient = SignIn(true);
        // New layout: a header line, dd-MM-yyyy dates and CRLF endings. The header is counted
        // neither as imported nor as skipped.
        Assert.Contains("success('Success|2 trades imported, 1 skipped')", Import(oClient, NewImport, "Trade ID,Trade Date,Client Code,Commodity,Expiry,Buy/Sell,Quantity,Price,CTT\r\n"
            + "N1,03-11-2026,C03,SILVER,31-12-2026,S,7,70000,4\r\nN2,03-11-2026,C03,SILVER,28-02-2027,B,3,71000,2\r\nN3,03-11-2026,A01,COPPER,31-12-2026,B,1,1,1\r\n"));
        // The last column is 3, the smaller of the 7 sold and the 3 bought.
        Assert.Contains("Chen (C03)|SILVER|31-12-2026|0|7|-7|3\nChen (C03)|SILVER|28-02-2027|3|0|3|3", Export(oClient, "2026-11-03", "RblAsset", "All", "CmbGroupBy", "C", "RblClient", "All"));
    }

    [Fact]
    public void ReimportReplacesTrades()
    {
        HttpClient oClient = SignIn(true);
        Import(oClient, OldImport, "R1,04112026,A01,GOLD,31122026,B,10,60000,6\nR2,04112026,A01,GOLD,31012027,S,4,60500,2");
        // The same file is imported twice with no trailing newline. The expected 10|0|10|4 rather
        // than 20|0|20|8 shows the second import replaced the first one's trades.
        Import(oClient, OldImport, "R1,04112026,A01,GOLD,31122026,B,10,60000,6\nR2,04112026,A01,GOLD,31012027,S,4,60500,2");
        Assert.Contains("Asha (A01)|GOLD|31-12-2026|10|0|10|4", Export(oClient, "2026-11-04", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "All"));
    }

    [Fact]
    public void ImportWithoutFileSaysSo()
    {
        // A null file sends no file part at all.
        Assert.Contains("success('Error|Please select file !!')", Import(SignIn(true), OldImport, null));
    }

    [Fact]
    public void ExportChecksChoiceAndData()
    {
        HttpClient oClient = SignIn(true);
        // Choosing Selected branches without an HDNBranch value should give the branch error. A
        // date with no trades, 2001-01-01, should give NORECORD.
        Assert.Contains("ErrorMsg(BranchErr);", Encoding.UTF8.GetString(Post(oClient, Report, null, "DtPosition", "2026-11-02", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "Selected", "BtnExport", "Export")));
        Assert.Contains("NORECORD();", Encoding.UTF8.GetString(Post(oClient, Report, null, "DtPosition", "2001-01-01", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "All", "BtnExport", "Export")));
    }

    [Fact]
    public void GroupTypeCallbackListsTypes()
    {
        // This is a callback to the combo itself with an empty parameter. The answer is the stub's
        // {"items":…,"cp":…} JSON, and cp carries JSProperties.
        string strAnswer = Callback(SignIn(true), "CmbGroupType", "");
        Assert.Contains("[\"FAMILY\",\"FAMILY\"]", strAnswer);
        Assert.Contains("[\"DEALER\",\"DEALER\"]", strAnswer);
        Assert.Contains("\"cpBindGroupType\":\"Y\"", strAnswer);
    }

    [Fact]
    public void ReportWithoutSignInSignsOff()
    {
        Assert.Contains("<script>SignOff();</script>", SignIn(false).GetStringAsync(Report).Result);
        // Without sign-in, both a plain GET and an export post are expected to answer with the
        // SignOff script.
        Assert.Contains("<script>SignOff();</script>", Encoding.UTF8.GetString(Post(SignIn(false), Report, null, "DtPosition", "2026-11-02", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "All", "BtnExport", "Export")));
    }

    [Fact]
    public void ClientListRunsToTheCompanysClients()
    {
        HttpClient oClient = SignIn(true);
        // The page callback answers with text holding "AjaxQuery@" followed by the query. That
        // query is posted to List.ashx as q, with t as the search text.
        string strQuery = Callback(oClient, "__Page", "CallAjax-Client").Split("AjaxQuery@")[1];
        Dictionary<string, string> dicList = new Dictionary<string, string>();
        dicList["q"] = strQuery;
        dicList["t"] = "";
        // Each line is the two columns of GetClient_SegmentFilter joined by |. An empty t lists
        // all three clients, and "ch" leaves only Chen.
        Assert.Equal("Asha [A01]|A01~Asha~1~C1~1\nBala [B02]|B02~Bala~2~C1~2\nChen [C03]|C03~Chen~1~C1~3\n", oClient.PostAsync("src/List.ashx", new FormUrlEncodedContent(dicList)).Result.Content.ReadAsStringAsync().Result);
        dicList["t"] = "ch";
        Assert.Equal("Chen [C03]|C03~Chen~1~C1~3\n", oClient.PostAsync("src/List.ashx", new FormUrlEncodedContent(dicList)).Result.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void ExportKeepsToSelectedBranchGroupAndAsset()
    {
        HttpClient oClient = SignIn(true);
        Import(oClient, OldImport, "S1,05112026,A01,GOLD,31122026,B,10,1,1\nS2,05112026,A01,GOLD,31012027,S,4,1,1\nS3,05112026,B02,SILVER,31122026,S,6,1,1\nS4,05112026,B02,SILVER,31012027,B,6,1,1");
        // The text after "Branch@" in the callback answer is posted back as HDNBranch to limit the
        // export to that branch.
        string strBranch = Callback(oClient, "__Page", "2~BRANCH!South").Split("Branch@")[1];
        string strSheet = Export(oClient, "2026-11-05", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "Selected", "HDNBranch", strBranch);
        Assert.Contains("Bala (B02)", strSheet);
        Assert.DoesNotContain("Asha", strSheet);
        strSheet = Export(oClient, "2026-11-05", "RblAsset", "All", "CmbGroupBy", "G", "RblGroup", "All", "CmbGroupType", "FAMILY", "CmbGroupType$I", "[[\"Select GroupType\",\"0\"],[\"FAMILY\",\"FAMILY\"]]");
        Assert.Contains("Asha (A01)", strSheet);
        Assert.DoesNotContain("Bala", strSheet);
        // The asset chosen by the callback limits the sheet to SILVER, so neither GOLD trade may
        // appear.
        string strAsset = Callback(oClient, "__Page", "2~ROLLINGASSET!SILVER").Split("Asset@")[1];
        strSheet = Export(oClient, "2026-11-05", "RblAsset", "Selected", "HDNAsset", strAsset, "CmbGroupBy", "B", "RblBranch", "All");
        Assert.Contains("Bala (B02)|SILVER", strSheet);
        Assert.DoesNotContain("GOLD", strSheet);
    }
}
