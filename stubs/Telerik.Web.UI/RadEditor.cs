// Stands in for the Telerik RadEditor: a plain textarea whose posted text is the Content (HTML), kept in ViewState.
// A textarea has no tool set, so Tools stays empty and the code that removes tools from it finds none.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class EditorTool
    {
        public string Name { get; set; }
    }

    public class EditorToolGroup
    {
        private readonly List<EditorTool> tools = new List<EditorTool>();
        public List<EditorTool> Tools { get { return tools; } }
        public EditorTool FindTool(string name) { return tools.Find(t => t.Name == name); }
    }

    public class RadEditor : WebControl, IPostBackDataHandler
    {
        private readonly List<EditorToolGroup> tools = new List<EditorToolGroup>();

        public string Content
        {
            get { return (string)ViewState["Content"] ?? ""; }
            set { ViewState["Content"] = value; }
        }

        public List<EditorToolGroup> Tools { get { return tools; } }

        /// <summary>There is no tools file to load.</summary>
        public void EnsureToolsFileLoaded() { }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Textarea; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Rows, "8");
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer) { writer.WriteEncodedText(Content); }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            Content = postCollection[postDataKey];
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }
}
