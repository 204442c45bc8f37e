using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;
using static System.Text.Encoding;

// Runs against the site that ./run.sh test starts, with tests/data.sql loaded.
public class SiteTests
{
    const string Site = "http://127.0.0.1:8080/", Report = "src/Report_SpreadOffsetTrades.aspx";
    const string OldImport = "src/Comm_Import_ICEXCTT.aspx", NewImport = "src/Comm_Import_ICEXCTT_new.aspx";

    static HttpClient SignIn(bool signedIn = true)
    {
        var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site) };
        if (signedIn)
            client.PostAsync("stubs/SignIn.aspx", new FormUrlEncodedContent(new Dictionary<string, string> {
                ["userid"] = "1", ["LastCompany"] = "C1", ["UserSegID"] = "7", ["Segmentname"] = "ICEX-COMM", ["ExchangeSegmentid"] = "7" })).Wait();
        return client;
    }

    // Posts the page's form as a browser would: its hidden fields, then the given name/value pairs and file.
    static byte[] Post(HttpClient client, string page, string? file, params string[] fields)
    {
        var form = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(client.GetStringAsync(page).Result, "<input type=\"hidden\"[^>]*>"))
            form[Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
        for (int i = 0; i < fields.Length; i += 2)
            form[fields[i]] = fields[i + 1];
        var content = new MultipartFormDataContent();
        foreach (var field in form)
            content.Add(new StringContent(field.Value), field.Key);
        if (file != null)
            content.Add(new ByteArrayContent(UTF8.GetBytes(file)), "fileuploadcontrol", "ctt.csv");
        return client.PostAsync(page, content).Result.Content.ReadAsByteArrayAsync().Result;
    }

    static string Callback(HttpClient client, string id, string param) =>
        UTF8.GetString(Post(client, Report, null, "__CALLBACKID", id, "__CALLBACKPARAM", param));

    // Exports the report for a date and gives the sheet's rows, cells joined by |.
    static string Export(HttpClient client, string date, params string[] fields)
    {
        var zip = new ZipArchive(new MemoryStream(Post(client, Report, null, [.. fields, "DtPosition", date, "BtnExport", "Export"])));
        var ns = XNamespace.Get("http://schemas.openxmlformats.org/spreadsheetml/2006/main");
        var strings = XDocument.Load(zip.GetEntry("xl/sharedStrings.xml")!.Open()).Descendants(ns + "t").Select(t => t.Value).ToList();
        return string.Join("\n", XDocument.Load(zip.GetEntry("xl/worksheets/sheet1.xml")!.Open()).Descendants(ns + "row").Select(row => string.Join("|",
            row.Elements(ns + "c").Select(c => (string?)c.Attribute("t") == "s" ? strings[int.Parse(c.Value)] : c.Value))));
    }

    static string Import(HttpClient client, string page, string file) => UTF8.GetString(Post(client, page, file, "btnYes", "Import"));

    [Fact]
    public void ImportPageShowsUploadForm()
    {
        var page = SignIn().GetAsync(OldImport).Result;
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Contains("type=\"file\" name=\"fileuploadcontrol\"", page.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void OldLayoutImportIsExportedAsSpreadOffsets()
    {
        var client = SignIn();
        Assert.Contains("success('Success|3 trades imported, 1 skipped')", Import(client, OldImport,
            "O1,02112026,A01,GOLD,31122026,B,10,60000,6\nO2,02112026,A01,GOLD,31012027,S,4,60500,2.4\nO3,02112026,B02,GOLD,31122026,B,5,60000,3\nO4,02112026,ZZZ,GOLD,31122026,B,1,60000,1\n"));
        var sheet = Export(client, "2026-11-02", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "All");
        Assert.Contains("Asha (A01)|GOLD|31-12-2026|10|0|10|4\nAsha (A01)|GOLD|31-01-2027|0|4|-4|4", sheet);
        Assert.DoesNotContain("Bala", sheet);
    }

    [Fact]
    public void NewLayoutImportSkipsHeaderAndStoresTrades()
    {
        var client = SignIn();
        Assert.Contains("success('Success|2 trades imported, 1 skipped')", Import(client, NewImport, "Trade ID,Trade Date,Client Code,Commodity,Expiry,Buy/Sell,Quantity,Price,CTT\r\n"
            + "N1,03-11-2026,C03,SILVER,31-12-2026,S,7,70000,4\r\nN2,03-11-2026,C03,SILVER,28-02-2027,B,3,71000,2\r\nN3,03-11-2026,A01,COPPER,31-12-2026,B,1,1,1\r\n"));
        Assert.Contains("Chen (C03)|SILVER|31-12-2026|0|7|-7|3\nChen (C03)|SILVER|28-02-2027|3|0|3|3", Export(client, "2026-11-03", "RblAsset", "All", "CmbGroupBy", "C", "RblClient", "All"));
    }

    [Fact]
    public void ReimportReplacesTrades()
    {
        var client = SignIn();
        Import(client, OldImport, "R1,04112026,A01,GOLD,31122026,B,10,60000,6\nR2,04112026,A01,GOLD,31012027,S,4,60500,2");
        Import(client, OldImport, "R1,04112026,A01,GOLD,31122026,B,10,60000,6\nR2,04112026,A01,GOLD,31012027,S,4,60500,2");
        Assert.Contains("Asha (A01)|GOLD|31-12-2026|10|0|10|4", Export(client, "2026-11-04", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "All"));
    }

    [Fact]
    public void ImportWithoutFileSaysSo()
    {
        Assert.Contains("success('Error|Please select file !!')", UTF8.GetString(Post(SignIn(), OldImport, null, "btnYes", "Import")));
    }

    [Fact]
    public void ExportChecksChoiceAndData()
    {
        var client = SignIn();
        Assert.Contains("ErrorMsg(BranchErr);", UTF8.GetString(Post(client, Report, null, "DtPosition", "2026-11-02", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "Selected", "BtnExport", "Export")));
        Assert.Contains("NORECORD();", UTF8.GetString(Post(client, Report, null, "DtPosition", "2001-01-01", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "All", "BtnExport", "Export")));
    }

    [Fact]
    public void GroupTypeCallbackListsTypes()
    {
        var answer = Callback(SignIn(), "CmbGroupType", "");
        Assert.Contains("[\"FAMILY\",\"FAMILY\"]", answer);
        Assert.Contains("[\"DEALER\",\"DEALER\"]", answer);
        Assert.Contains("\"cpBindGroupType\":\"Y\"", answer);
    }

    [Fact]
    public void ReportWithoutSignInSignsOff()
    {
        Assert.Contains("<script>SignOff();</script>", SignIn(false).GetStringAsync(Report).Result);
    }

    [Fact]
    public void ClientListRunsToTheCompanysClients()
    {
        var client = SignIn();
        var query = Callback(client, "__Page", "CallAjax-Client").Split("AjaxQuery@")[1];
        string List(string typed) => client.PostAsync("src/List.ashx", new FormUrlEncodedContent(new Dictionary<string, string> { ["q"] = query, ["t"] = typed })).Result.Content.ReadAsStringAsync().Result;
        Assert.Equal("Asha [A01]|A01~Asha~1~C1~1\nBala [B02]|B02~Bala~2~C1~2\nChen [C03]|C03~Chen~1~C1~3\n", List(""));
        Assert.Equal("Chen [C03]|C03~Chen~1~C1~3\n", List("ch"));
    }

    [Fact]
    public void ExportKeepsToSelectedBranchGroupAndAsset()
    {
        var client = SignIn();
        Import(client, OldImport, "S1,05112026,A01,GOLD,31122026,B,10,1,1\nS2,05112026,A01,GOLD,31012027,S,4,1,1\nS3,05112026,B02,SILVER,31122026,S,6,1,1\nS4,05112026,B02,SILVER,31012027,B,6,1,1");
        var branch = Callback(client, "__Page", "2~BRANCH!South").Split("Branch@")[1];
        var sheet = Export(client, "2026-11-05", "RblAsset", "All", "CmbGroupBy", "B", "RblBranch", "Selected", "HDNBranch", branch);
        Assert.Contains("Bala (B02)", sheet);
        Assert.DoesNotContain("Asha", sheet);
        sheet = Export(client, "2026-11-05", "RblAsset", "All", "CmbGroupBy", "G", "RblGroup", "All", "CmbGroupType", "FAMILY", "CmbGroupType$I", "[[\"Select GroupType\",\"0\"],[\"FAMILY\",\"FAMILY\"]]");
        Assert.Contains("Asha (A01)", sheet);
        Assert.DoesNotContain("Bala", sheet);
        var asset = Callback(client, "__Page", "2~ROLLINGASSET!SILVER").Split("Asset@")[1];
        sheet = Export(client, "2026-11-05", "RblAsset", "Selected", "HDNAsset", asset, "CmbGroupBy", "B", "RblBranch", "All");
        Assert.Contains("Bala (B02)|SILVER", sheet);
        Assert.DoesNotContain("GOLD", sheet);
    }
}
