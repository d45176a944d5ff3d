using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>The master page: the menu of active canvases and the signed-in user.</summary>
public class site_master : MasterPage
{
    protected Repeater rptMenu;
    protected Label lblUser;
    protected HiddenField hfModals;

    protected void Page_Load(object sender, EventArgs e)
    {
        rptMenu.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "isActive", "1", "sequence", "pal_", false);
        rptMenu.DataBind();
        oUser user = Session["user"] as oUser;
        lblUser.Text = user == null ? "" : Server.HtmlEncode(user.name + " " + user.surname);
    }

    /// <summary>
    /// The dialogs open at a post (hfModals, filled by the master's script) are shown again only after what the screens made as a
    /// partial post: one from inside an update panel that is not one of its PostBackTriggers. Any other post reloaded the page.
    /// </summary>
    protected void Page_PreRender(object sender, EventArgs e)
    {
        // The control that posted (a __doPostBack target, else the button posted), or the nearest one still there (a removed row's).
        string name = Request.Form["__EVENTTARGET"];
        if (string.IsNullOrEmpty(name))
            name = Request.Form.AllKeys.FirstOrDefault(k => k != null && Page.FindControl(k) is IButtonControl) ?? "";
        // Mono posts the items of an AutoPostBack radio or check-box list by their client id (ctl00_..._rblX_1): the list is the
        // control whose client id that is, less the item's number.
        char separator = name.Contains("$") ? '$' : '_';
        Control source = null;
        for (; source == null && name != ""; name = name.Substring(0, Math.Max(0, name.LastIndexOf(separator))))
            source = separator == '$' ? Page.FindControl(name) : FindByClientId(Page, name);
        List<UpdatePanel> panels = new List<UpdatePanel>();
        for (Control c = source; c != null; c = c.Parent)
            if (c is UpdatePanel) panels.Add((UpdatePanel)c);
        if (panels.Count == 0 || panels.Any(p => p.Triggers.OfType<PostBackTrigger>().Any(t => t.ControlID == source.ID)))
            hfModals.Value = "";
    }

    private static Control FindByClientId(Control parent, string clientId)
    {
        if (parent.ID != null && clientId.EndsWith(parent.ID) && parent.ClientID == clientId)
            return parent;
        foreach (Control child in parent.Controls)
        {
            Control found = FindByClientId(child, clientId);
            if (found != null)
                return found;
        }
        return null;
    }
}
