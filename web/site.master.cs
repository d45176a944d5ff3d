using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>The master page: the menu of active canvases and the signed-in user.</summary>
public class site_master : MasterPage
{
    protected Repeater rptMenu;
    protected Label lblUser;

    protected void Page_Load(object sender, EventArgs e)
    {
        rptMenu.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "isActive", "1", "sequence", "pal_", false);
        rptMenu.DataBind();
        oUser user = Session["user"] as oUser;
        lblUser.Text = user == null ? "" : Server.HtmlEncode(user.name + " " + user.surname);
    }
}
