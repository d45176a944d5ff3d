// Stands in for the Telerik RadComboBox: a plain select of RadComboBoxItems, bound from DataSource (or DataSourceID)
// by DataTextField/DataValueField, its items and selection kept in ViewState. A posted value naming another item
// selects it and raises SelectedIndexChanged; AutoPostBack posts on change through __doPostBack.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments here carry only the new text and value, while Telerik's also give OldText
        /// and OldValue.
        /// </summary>
        public RadComboBoxSelectedIndexChangedEventArgs(string text, string value) { Text = text; Value = value; }
        public string Text { get; private set; }
        public string Value { get; private set; }
    }

    public class RadComboBoxItem
    {
        public RadComboBoxItem() : this("", "") { }
        public RadComboBoxItem(string text, string value) { Text = text; Value = value; }
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Selected { get; set; }
    }

    public class RadComboBoxItemCollection : List<RadComboBoxItem>
    {
        public RadComboBoxItem FindItemByValue(string value) { return Find(i => i.Value == value); }
    }

    public class RadComboBox : DataBoundControl, IPostBackDataHandler
    {
        private readonly RadComboBoxItemCollection items = new RadComboBoxItemCollection();

        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadComboBoxItemCollection Items { get { return items; } }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public bool AutoPostBack { get; set; }

        /// <summary>The text shown while no item is selected.</summary>
        public string Text
        {
            get { return SelectedItem != null ? SelectedItem.Text : (string)ViewState["Text"] ?? ""; }
            set { ViewState["Text"] = value; }
        }

        public RadComboBoxItem SelectedItem { get { return items.Find(i => i.Selected); } }

        public string SelectedValue
        {
            get { return SelectedItem != null ? SelectedItem.Value : ""; }
            set
            {
                ClearSelection();
                RadComboBoxItem item = items.FindItemByValue(value);
                if (item != null) item.Selected = true;
            }
        }

        public void ClearSelection()
        {
            foreach (RadComboBoxItem item in items) item.Selected = false;
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            // Binding here always replaces every item, while Telerik keeps the items already
            // present when AppendDataBoundItems is set.
            items.Clear();
            if (data == null) return;
            foreach (object row in data)
                items.Add(new RadComboBoxItem(Field(row, DataTextField), Field(row, DataValueField)));
        }

        private static string Field(object row, string field)
        {
            return string.IsNullOrEmpty(field) ? Convert.ToString(row) : DataBinder.GetPropertyValue(row, field, null);
        }

        protected override object SaveViewState()
        {
            List<string> state = new List<string>();
            foreach (RadComboBoxItem item in items)
                state.AddRange(new[] { item.Text, item.Value, item.Selected ? "1" : "" });
            return new Pair(base.SaveViewState(), state.ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            Pair pair = (Pair)savedState;
            base.LoadViewState(pair.First);
            string[] state = (string[])pair.Second;
            items.Clear();
            for (int i = 0; i + 2 < state.Length; i += 3)
                items.Add(new RadComboBoxItem(state[i], state[i + 1]) { Selected = state[i + 2] == "1" });
        }

        /// <summary>
        /// This stub renders a native select element, while the Telerik combo box renders its own
        /// input and drop-down markup.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        public override bool SupportsDisabledAttribute { get { return true; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (AutoPostBack) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // With nothing selected an empty first option shows Text, so posting it changes nothing.
            if (SelectedItem == null) RenderOption(writer, new RadComboBoxItem(Text, "") { Selected = true });
            foreach (RadComboBoxItem item in items) RenderOption(writer, item);
        }

        private static void RenderOption(HtmlTextWriter writer, RadComboBoxItem item)
        {
            writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(item.Value) + (item.Selected ? "\" selected=\"selected\">" : "\">") + HttpUtility.HtmlEncode(item.Text) + "</option>");
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            RadComboBoxItem item = items.FindItemByValue(postCollection[postDataKey]);
            if (item == null || item == SelectedItem) return false;
            ClearSelection();
            item.Selected = true;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, new RadComboBoxSelectedIndexChangedEventArgs(SelectedItem.Text, SelectedItem.Value));
        }
    }
}
