/*
 * Fills a combo box from a DataTable, one item per row, and selects one item by index.
 */
using System.Data;
using DevExpress.Web.ASPxEditors;

public class AspxHelper
{
    public void Bind_Combo(ASPxComboBox oCombo, DataTable dt, string strValueField, string strTextField, int intSelectedIndex)
    {
        foreach (DataRow dr in dt.Rows)
        {
            oCombo.Items.Add(new ListEditItem(dr[strTextField].ToString(), dr[strValueField].ToString()));
        }
        // This is set after the adds, so the index counts the newly added items.
        oCombo.SelectedIndex = intSelectedIndex;
    }
}
