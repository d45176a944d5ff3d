/*
 * Links a surface item to a system user through a dropdown. ReloadControl fills the list and
 * selects the item's current link; SaveControlData writes the chosen user back, and the save
 * button calls it and then shows a result. Both read the item's recId from
 * Session["userLinkItemId"], which must be set first.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The grid's user link: links the surface item of Session["userLinkItemId"] to one of the setup's system users, the
/// users the surface form offers for the same link.
/// </summary>
public class controls_module_userLink : UserControl, IControlBase
{
    protected UpdatePanel upUserLink;
    protected Panel pnlResult;
    protected Label lblResult;
    protected DropDownList ddUser;

    public void ReloadControl()
    {
        try
        {
            pnlResult.Visible = false;
            // The three criteria fields pair with the three comma-separated values by position:
            // active, system-user type, and the setup's customer code. The list is ordered by name
            // and shows each user's email against its recId.
            ddUser.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUser), "isActive,userType,customerCode", "1," + (int)pNums.UserType.SystemUser + "," + handler.ReturnSetup().code, "name", "pal_", true);
            ddUser.DataTextField = "email";
            ddUser.DataValueField = "recId";
            ddUser.DataBind();
            // The item "none", with value 0, stands for no link and is always first.
            ddUser.Items.Insert(0, new ListItem("none", "0"));
            // A stored link to a user who is not in the list selects nothing here.
            foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", Session["userLinkItemId"].ToString(), "", "pal_", false))
                if (ddUser.Items.FindByValue(item.userLink.ToString()) != null) ddUser.SelectedValue = item.userLink.ToString();
            upUserLink.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData()
    {
        // Every item that matches the recId gets the same selected user; "none" saves 0.
        foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", Session["userLinkItemId"].ToString(), "", "pal_", false))
        {
            item.userLink = int.Parse(ddUser.SelectedValue);
            xData.UpdateTyped("recId", item.recId.ToString(), typeof(oSurfaceItem), item, "pal_", false);
        }
    }

    protected void btnSaveUserLink_Click(object sender, EventArgs e)
    {
        try
        {
            // SaveControlData has no catch of its own, so a failure reaches this handler's catch.
            SaveControlData();
            pnlResult.Visible = true;
            lblResult.Text = "The user link was saved.";
            upUserLink.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
