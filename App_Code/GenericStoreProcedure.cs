/*
 * Calls a stored procedure by name with parameters described as strings, and returns every result
 * set it yields as a table in one DataSet.
 */
using System;
using System.Configuration;
using System.Data;
using Npgsql;
using NpgsqlTypes;

public class GenericStoreProcedure
{
    public enum ParamDBType { dbVarChar, dbInteger }
    public enum ParamType { Input }

    public DataSet Procedure_DataSet(string[] strParmArr, string strProcedureName)
    {
        DataSet ds = new DataSet();
        using (NpgsqlConnection oConnection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["DB"].ConnectionString))
        using (NpgsqlCommand oCommand = new NpgsqlCommand(strProcedureName, oConnection))
        {
            oCommand.CommandType = CommandType.StoredProcedure;
            foreach (string strParm in strParmArr)
            {
                // Each item reads name|type|size|value and needs all four parts, e.g.
                // "id|dbInteger|-1|5". The type "dbInteger" gives an Integer parameter and any
                // other type gives Varchar. A size of "" or "-1" keeps the default size. An
                // integer value that does not parse throws.
                string[] strParts = strParm.Split('|');
                bool blnInteger = strParts[1] == ParamDBType.dbInteger.ToString();
                NpgsqlParameter oParameter = oCommand.Parameters.Add(strParts[0], blnInteger ? NpgsqlDbType.Integer : NpgsqlDbType.Varchar);
                if (strParts[2] != "" && strParts[2] != "-1")
                {
                    oParameter.Size = Convert.ToInt32(strParts[2]);
                }
                oParameter.Value = blnInteger ? (object)Convert.ToInt32(strParts[3]) : strParts[3];
            }
            new NpgsqlDataAdapter(oCommand).Fill(ds);
        }
        return ds;
    }
}
