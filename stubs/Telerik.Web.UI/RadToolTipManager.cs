// Stands in for the Telerik RadToolTipManager: its targets are elements (by client id) each with a value. Resting the
// pointer on a target posts that value back to the manager (argument = value), which raises AjaxUpdate with an
// UpdatePanel to fill and shows what the handler put there as the tooltip, a panel the page's hideActiveToolTip() hides.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class ToolTipTargetControl
    {
        public string TargetControlID { get; set; }
        public string Value { get; set; }
        public bool IsClientID { get; set; }
    }

    public class ToolTipTargetControlCollection : List<ToolTipTargetControl>
    {
        public void Add(string targetControlID, string value, bool isClientID)
        {
            Add(new ToolTipTargetControl { TargetControlID = targetControlID, Value = value, IsClientID = isClientID });
        }
    }

    public delegate void ToolTipUpdateEventHandler(object sender, ToolTipUpdateEventArgs e);

    public class ToolTipUpdateEventArgs : EventArgs
    {
        public ToolTipUpdateEventArgs(string value, UpdatePanel panel) { Value = value; UpdatePanel = panel; }
        public string Value { get; private set; }
        public UpdatePanel UpdatePanel { get; private set; }
    }

    public class RadToolTipManager : WebControl, IPostBackEventHandler
    {
        private readonly ToolTipTargetControlCollection targets = new ToolTipTargetControlCollection();
        private UpdatePanel panel;
        private bool shown;

        public event ToolTipUpdateEventHandler AjaxUpdate;

        public ToolTipTargetControlCollection TargetControls { get { return targets; } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            panel = new UpdatePanel { ID = "ttp", UpdateMode = UpdatePanelUpdateMode.Conditional };
            Controls.Add(panel);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            shown = true;
            if (AjaxUpdate != null) AjaxUpdate(this, new ToolTipUpdateEventArgs(eventArgument, panel));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string post = Page.ClientScript.GetPostBackEventReference(this, "@").Replace("'@'", "v");
            // The tooltip panel sits at a fixed spot at the top right in this stub, whereas
            // Telerik places its tooltip beside the target it belongs to.
            writer.Write("<div id=\"" + ClientID + "\" class=\"rtt-panel panel panel-default\" style=\"position:fixed;right:20px;top:80px;z-index:1060;max-width:360px;display:"
                + (shown ? "block" : "none") + "\"><div class=\"panel-body\"><a href=\"javascript:hideActiveToolTip()\" class=\"close\">&times;</a>");
            panel.RenderControl(writer);
            writer.Write("</div></div>");
            StringBuilder sb = new StringBuilder("<script>(function(){var t;function tip(v){" + post + ";}");
            // Only targets with IsClientID set get a hover handler in this stub, whereas Telerik
            // also resolves server control IDs when IsClientID is false.
            foreach (ToolTipTargetControl target in targets.Where(x => x.IsClientID))
                sb.Append("$('#" + HttpUtility.JavaScriptStringEncode(target.TargetControlID) + "').on('mouseenter',function(){clearTimeout(t);t=setTimeout(function(){tip('"
                    + HttpUtility.JavaScriptStringEncode(target.Value) + "');},700);}).on('mouseleave mousedown',function(){clearTimeout(t);});");
            writer.Write(sb.Append("})();</script>").ToString());
        }
    }
}
