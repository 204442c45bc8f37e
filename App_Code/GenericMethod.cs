/*
 * Runs SQL against the PostgreSQL connection string "DB" from config and returns DataTables, and
 * also builds query strings for list lookups. Query is the shared path, and the other data methods
 * pass their SQL through it. The Get… query builders only return text of the form "sql|value". In
 * that text, @Text is left for the searched text and the part after the bar is meant for @Value.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using Npgsql;

public class GenericMethod
{
    public enum WhichCall { Asset, PreCloseAsset }

    public DataTable Query(string strSql, string[] strParmArr)
    {
        DataTable dt = new DataTable();
        using (NpgsqlConnection oConnection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["DB"].ConnectionString))
        using (NpgsqlCommand oCommand = new NpgsqlCommand(strSql, oConnection))
        {
            // strParmArr holds name and value pairs, e.g. {"id", "C1"}. A trailing odd item is
            // ignored, and every value is bound as a string.
            for (int i = 0; i + 1 < strParmArr.Length; i += 2)
            {
                oCommand.Parameters.AddWithValue(strParmArr[i], strParmArr[i + 1]);
            }
            // The adapter opens and closes the connection itself.
            new NpgsqlDataAdapter(oCommand).Fill(dt);
        }
        return dt;
    }

    public DataTable GetCompanyDetail(string strCompanyId)
    {
        return Query("select id, name from tbl_master_company where id = @id", new string[] { "id", strCompanyId });
    }

    public DataTable GetDataTable(string strTable, string strFields, string strWhere)
    {
        // A null strWhere leaves out the where clause. The fields, table and condition are pasted
        // into the SQL exactly as given.
        return Query("select " + strFields + " from " + strTable + (strWhere == null ? "" : " where " + strWhere), new string[0]);
    }

    public string GetDate(int intStyle)
    {
        // Returns the database server's current time as text, read from the first cell.
        return Query("select to_char(now(), 'DD Mon YYYY HH24:MI:SS:MS')", new string[0]).Rows[0][0].ToString();
    }

    public void PageInitializer(WhichCall eWhichCall, string[] TempData)
    {
        // The array is kept in session under the enum's name, "Asset" or "PreCloseAsset".
        HttpContext.Current.Session[eWhichCall.ToString()] = TempData;
    }

    public string GetRollingAssets(string strSegmentId)
    {
        // The segment id after the bar is compared as text, since segment is cast with ::text.
        return "select distinct m.name, m.id from commodities m join Trans_ExchangeTrades t on t.commodity_id = m.id"
            + " where t.segment::text = @Value and m.name ilike @Text order by 1|" + strSegmentId;
    }

    public string GetAllBranch()
    {
        return "select name, id from tbl_master_branch where name ilike @Text order by 1|";
    }

    public string GetAllGroups(string strType)
    {
        return "select gpm_Description, gpm_id from tbl_master_groupmaster where gpm_Type = @Value and gpm_Description ilike @Text order by 1|" + strType;
    }

    public string GetClient_SegmentFilter(string strCompanyId, string strSegments)
    {
        // The first column shows "name [code]". The second packs
        // code~name~branch_id~company_id~id, e.g. "Asha [A01]" and "A01~Asha~1~C1~1". strSegments
        // goes inside in (...) as a ready-made list such as "7".
        return "select c.name || ' [' || c.code || ']', c.code || '~' || c.name || '~' || c.branch_id || '~' || c.company_id || '~' || c.id from clients c"
            + " where c.company_id = @Value and c.name ilike @Text and exists (select from client_segments s where s.client_id = c.id and s.segment in ("
            + strSegments + ")) order by 1|" + strCompanyId;
    }
}
