// Stand-in for the DevExpress controls that the pages use (no package registry serves DevExpress):
// a combo box rendered as a select, with a client object whose PerformCallback raises the server
// Callback event, and a date edit rendered as a date box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace DevExpress.Web.ASPxClasses
{
    public class CallbackEventArgsBase : EventArgs
    {
        public readonly string Parameter;

        public CallbackEventArgsBase(string parameter)
        {
            Parameter = parameter;
        }
    }

    public delegate void CallbackEventHandlerBase(object source, CallbackEventArgsBase e);
}

namespace DevExpress.Web.ASPxEditors
{
    using DevExpress.Web.ASPxClasses;

    public class ListEditItem
    {
        public string Text;
        public object Value;

        public ListEditItem(string text, object value)
        {
            Text = text;
            Value = value;
        }
    }

    public class ListEditItemCollection : List<ListEditItem>
    {
    }

    public class ASPxComboBox : Control, ICallbackEventHandler
    {
        const string ClientClass = "function ASPxClientComboBox(id, call) { var s = this, el = document.getElementById(id), hid = document.getElementById(id + '_I');"
            + " s.PerformCallback = function (arg) { call(arg || '', function (r) { var o = JSON.parse(r); el.options.length = 0;"
            + " for (var i = 0; i < o.items.length; i++) el.add(new Option(o.items[i][0], o.items[i][1])); hid.value = JSON.stringify(o.items);"
            + " for (var k in o.cp) s[k] = o.cp[k]; if (s.EndCallback) s.EndCallback(s); }); }; }";

        JavaScriptSerializer oSerializer = new JavaScriptSerializer();
        public readonly ListEditItemCollection Items = new ListEditItemCollection();
        public readonly Dictionary<string, object> JSProperties = new Dictionary<string, object>();
        public int SelectedIndex = -1;
        public event CallbackEventHandlerBase Callback;

        public ListEditItem SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // In this stub, items survive a postback only through the posted hidden JSON field,
            // unlike DevExpress, which keeps them in view state.
            string strItems = Page.Request.Form[UniqueID + "$I"];
            if (strItems == null)
            {
                return;
            }
            string strSelected = Page.Request.Form[UniqueID];
            Items.Clear();
            foreach (ArrayList arrItem in oSerializer.Deserialize<ArrayList>(strItems))
            {
                Items.Add(new ListEditItem(arrItem[0].ToString(), arrItem[1].ToString()));
                if (arrItem[1].ToString() == strSelected)
                {
                    SelectedIndex = Items.Count - 1;
                }
            }
        }

        string ItemsJson()
        {
            List<string[]> lstItems = new List<string[]>();
            foreach (ListEditItem oItem in Items)
            {
                lstItems.Add(new string[] { oItem.Text, Convert.ToString(oItem.Value) });
            }
            return oSerializer.Serialize(lstItems);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // This stub renders a plain select plus a hidden field holding the items as JSON,
            // unlike DevExpress, which renders its own editor markup.
            writer.Write("<select id=\"{0}\" name=\"{1}\">", ClientID, UniqueID);
            for (int i = 0; i < Items.Count; i++)
            {
                writer.Write("<option value=\"{0}\"{1}>{2}</option>", Page.Server.HtmlEncode(Convert.ToString(Items[i].Value)),
                    i == SelectedIndex ? " selected" : "", Page.Server.HtmlEncode(Items[i].Text));
            }
            writer.Write("</select><input type=\"hidden\" id=\"{0}_I\" name=\"{1}$I\" value=\"{2}\" />", ClientID, UniqueID, Page.Server.HtmlEncode(ItemsJson()));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterClientScriptBlock(typeof(ASPxComboBox), "class", ClientClass, true);
            Page.ClientScript.RegisterStartupScript(GetType(), ClientID, "var " + ClientID + " = new ASPxClientComboBox('" + ClientID + "', function (arg, ok) { "
                + Page.ClientScript.GetCallbackEventReference(this, "arg", "ok", "null") + "; });", true);
        }

        void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
        {
            if (Callback != null)
            {
                Callback(this, new CallbackEventArgsBase(eventArgument));
            }
        }

        string ICallbackEventHandler.GetCallbackResult()
        {
            return "{\"items\":" + ItemsJson() + ",\"cp\":" + oSerializer.Serialize(JSProperties) + "}";
        }
    }

    public class ASPxDateEdit : Control
    {
        public string Text = "";

        /// <summary>
        /// Value is read-only here and parsed from Text, unlike DevExpress, where Value can also be
        /// set.
        /// </summary>
        public object Value
        {
            get
            {
                if (Text == "")
                {
                    return null;
                }
                return Convert.ToDateTime(Text);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Text = (Page.Request.Form[UniqueID] ?? "").Trim();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // A browser date input posts yyyy-MM-dd. DevExpress instead renders a text editor with
            // a drop-down calendar.
            writer.Write("<input type=\"date\" id=\"{0}\" name=\"{1}\" value=\"{2}\" />", ClientID, UniqueID, Page.Server.HtmlEncode(Text));
        }
    }
}
