/*
 * Writes a DataTable to an .xlsx file in a folder with EPPlus, then sends that file to the current
 * HTTP response as a download. Four header lines go at the top of the sheet, the column names go
 * below them, and then one row is written for each data row.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using OfficeOpenXml;

public class GenericExcelExport
{
    public void ExportToExcel(string[] strDataTypeArr, string[] strWidthArr, string[] strAlignArr, DataTable dt, string strFolder, string strVersion, string strFileName, string[] strHeaderArr, string[] strFooterArr)
    {
        Directory.CreateDirectory(strFolder);
        string strPath = Path.Combine(strFolder, strFileName + ".xlsx");
        using (ExcelPackage oPackage = new ExcelPackage())
        {
            ExcelWorksheet oSheet = oPackage.Workbook.Worksheets.Add(strFileName);
            // Header rows 1 to 4 take strHeaderArr items 2, 3, 1 and 0, in that order, so the
            // array needs at least four items.
            int[] intHeaderOrderArr = { 2, 3, 1, 0 };
            for (int i = 0; i < intHeaderOrderArr.Length; i++)
            {
                oSheet.Cells[i + 1, 1].Value = strHeaderArr[intHeaderOrderArr[i]];
            }
            // This gives row 6: row 5 stays blank, the column names go in row 6, and the data
            // starts at row 7.
            int intRow = intHeaderOrderArr.Length + 2;
            for (int c = 0; c < dt.Columns.Count; c++)
            {
                oSheet.Cells[intRow, c + 1].Value = dt.Columns[c].ColumnName;
                // strWidthArr and strDataTypeArr each need one entry per DataTable column.
                oSheet.Column(c + 1).Width = Convert.ToDouble(strWidthArr[c]);
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    object oValue = dt.Rows[r][c];
                    // Columns typed "I" become numeric decimal cells. Other columns are written as
                    // text, and a database null becomes empty text.
                    oSheet.Cells[intRow + 1 + r, c + 1].Value = strDataTypeArr[c] == "I" && oValue != DBNull.Value ? (object)Convert.ToDecimal(oValue) : oValue.ToString();
                }
            }
            // The file is saved to disk first because the response sends it from that path.
            oPackage.SaveAs(new FileInfo(strPath));
        }
        HttpResponse oResponse = HttpContext.Current.Response;
        oResponse.Clear();
        oResponse.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        oResponse.AddHeader("Content-Disposition", "attachment; filename=" + strFileName + ".xlsx");
        oResponse.WriteFile(strPath);
        // End stops the page here, so no page markup follows the file bytes.
        oResponse.End();
    }
}
