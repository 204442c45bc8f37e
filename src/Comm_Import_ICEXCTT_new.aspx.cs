/*
 * Takes an uploaded file, rewrites it with each newline turned into '^' and passes the new file's
 * path to the Import_CTT_ICEX_new stored procedure. On the button click the upload is saved to a
 * temp file. The temp file is then rewritten under a GUID-prefixed name in the folder named by the
 * SaveCSVsql app setting. The procedure also gets the user, segment and company from session. Both
 * files are deleted in a finally block whatever the outcome. The first cell of the first result
 * row, or an error text for an empty upload, goes to the client success() function.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.ASPxEditors;
using System.IO;

public partial class Segments_Comm_User_BL_Comm_Import_ICEXCTT_new : System.Web.UI.Page
{
    AspxHelper oAspxHelper;
    GenericStoreProcedure oGenericStoreProcedure;
    GenericMethod oGenericMethod;

    protected void Page_Load(object sender, EventArgs e)
    {
        // Registered on every request, postbacks included, so the client Page_Load and height
        // functions run after each render.
        Page.ClientScript.RegisterStartupScript(GetType(), "pageload", "<script>Page_Load();</script>");
        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");

    }

    protected void btnYes_Click(object sender, EventArgs e)
    {
        if (fileuploadcontrol.FileContent.Length != 0)
        {

            string FileName = System.IO.Path.GetFileName(fileuploadcontrol.PostedFile.FileName);
            // GetTempFileName creates a unique zero-byte file, which SaveAs then overwrites with
            // the upload.
            string TempFileName = System.IO.Path.GetTempFileName();
            fileuploadcontrol.PostedFile.SaveAs(TempFileName);

            // The GUID prefix keeps two uploads with the same name from getting one path.
            string path = System.IO.Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], Guid.NewGuid().ToString() + "_" + FileName);

            DataSet ds = new DataSet();
            try
            {
                System.IO.File.Copy(TempFileName, path, true);

                string readtext;

                using (StreamReader reader = new StreamReader(TempFileName))
                {
                    // Trim drops trailing line breaks so the text ends without '^'; for
                    // "a,b\r\nc,d\r\n" the writer gets "a,b\r^c,d", since only \n is replaced.
                    readtext = reader.ReadToEnd().Trim();
                }
                StreamWriter writer = new StreamWriter(path);
                writer.Write(readtext.Replace("\n", "^"));
                writer.Close();

                oGenericMethod = new GenericMethod();

                string[] strParmArr = new string[4];

                // Each parameter is one pipe-delimited string of name, database type, size, value
                // and direction; integer parameters leave the size empty.
                strParmArr[0] = "FilePath|" + GenericStoreProcedure.ParamDBType.dbVarChar + "|255|" + path + "|" + GenericStoreProcedure.ParamType.Input;
                strParmArr[1] = "ModifyUser|" + GenericStoreProcedure.ParamDBType.dbInteger + "||" + HttpContext.Current.Session["userid"] + "|" + GenericStoreProcedure.ParamType.Input;
                strParmArr[2] = "ExcSegmt|" + GenericStoreProcedure.ParamDBType.dbInteger + "||" + HttpContext.Current.Session["UserSegID"] + "|" + GenericStoreProcedure.ParamType.Input;
                strParmArr[3] = "ExchangeTrades_CompanyID|" + GenericStoreProcedure.ParamDBType.dbVarChar + "|50|" + HttpContext.Current.Session["LastCompany"].ToString() + "|" + GenericStoreProcedure.ParamType.Input;

                oGenericStoreProcedure = new GenericStoreProcedure();
                ds = oGenericStoreProcedure.Procedure_DataSet(strParmArr, "Import_CTT_ICEX_new");
            }
            finally
            {
                // Runs even when the procedure throws; the rewritten file is removed once the call
                // returns, so the procedure must be done reading it by then.
                if (File.Exists(TempFileName))
                {
                    File.Delete(TempFileName);
                }
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }


            // ds starts as an empty DataSet, so nothing reaches the client when the procedure
            // returns no table or no row.
            if (ds.Tables.Count > 0)
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    Page.ClientScript.RegisterStartupScript(GetType(), "PageScriptsucc", "<script language='javascript'>success('" + ds.Tables[0].Rows[0][0].ToString() + "');</script>");
                }
            }
        }

        else
        {
            string errormsg1 = "Error|Please select file !!";
            Page.ClientScript.RegisterStartupScript(GetType(), "PageScripterror", "<script language='javascript'>success('" + errormsg1 + "');</script>");
        }
    }

}
