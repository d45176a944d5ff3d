using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>
/// Stand-in for the program's sign-in (not part of this code): the chosen active user becomes Session["user"].
/// </summary>
public class signin_page : Page
{
    protected DropDownList ddUser;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            ddUser.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive", "1", "recId", "pal_", true);
            ddUser.DataBind();
        }
    }

    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        foreach (oUser user in xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId,isActive", ddUser.SelectedValue + ",1", "", "pal_", true))
        {
            Session["user"] = user;
            Response.Redirect("/home", false);
        }
    }
}
