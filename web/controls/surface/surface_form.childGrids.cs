/*
 * Handles the actions on a surface form's child grids: showing or hiding the action columns,
 * switching between grid and compare panels, opening a child item to add, view, edit or clone,
 * editing rows in place, soft-deleting items and opening the notes dialog. Many handlers get the
 * ids they need by rewriting the clicked control's ID or reading its CommandArgument, then load
 * the matching records through xData. Opening a child puts an oSurfaceControlParcel and the child
 * surface name into session and redirects to the same page path with mode=form or mode=view. The
 * current surface and item come from the base class properties, and the session keys childButtons,
 * SurfaceControlParcel and childAppName are shared state. Most handlers catch exceptions, log them
 * through exception.HandleException and redirect to /error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Xml.Serialization;
using framework_library;
using framework_business;

public partial class controls_surface_surface_form : ISurfaceBase
{
    #region "events"

    #region "child record operations"

    /// <summary>
    /// Runs for each repeater item but acts only on the header and footer. It shows or hides the
    /// status, edit, view, remove and clone column cells from the child surface's grid options and
    /// the current user's level.
    /// </summary>
    protected void rptSurfaceChildGrid_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            // The child surface id is read from a hidden field inside the first child of the
            // repeater's first item, not from the item being bound.
            HiddenField hfChildSurfaceId = (HiddenField)((Repeater)sender).Controls[0].Controls[0].FindControl("hfChildSurfaceId");
            // The user's userType is compared below against each action's minimum access level.
            oUser user = handler.ReturnUser();

            // header
            if (e.Item.ItemType == ListItemType.Header)
            {
                DataTable dt = new DataTable();
                // The grid options table is kept in session under childButtons, so the header and
                // footer fetch it from the database only when the session has no copy yet.
                if (utils.verifySession("childButtons"))
                    dt = (DataTable)Session["childButtons"];
                else
                {
                    // Reads the oSurfaceGridOptions rows whose surfaceId equals the hidden field's
                    // value.
                    dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceGridOptions), "surfaceId", hfChildSurfaceId.Value.ToString(), "", "pal_", false);
                    Session["childButtons"] = dt;
                }

                if (dt.Rows.Count > 0)
                {
                    // The break at the end of the loop means only the first options row decides
                    // the header cells.
                    foreach (DataRow dr in dt.Rows)
                    {
                        int editAccessType = 0;
                        // A value that fails to parse leaves the level at 0. Since the check is
                        // userType >= level, an unset level then passes for any non-negative
                        // userType.
                        int.TryParse(dr["editAccessType"].ToString(), out editAccessType);
                        int viewAccessType = 0;
                        int.TryParse(dr["viewAccessType"].ToString(), out viewAccessType);
                        int removeAccessType = 0;
                        int.TryParse(dr["removeAccessType"].ToString(), out removeAccessType);
                        int cloneAccessType = 0;
                        int.TryParse(dr["cloneAccessType"].ToString(), out cloneAccessType);

                        bool showWizardStatus = false;
                        // A flag that fails to parse stays false, which hides that column whatever
                        // the user's level.
                        bool.TryParse(dr["showWizardStatus"].ToString(), out showWizardStatus);
                        bool allowEdit = false;
                        bool.TryParse(dr["allowEdit"].ToString(), out allowEdit);
                        bool allowView = false;
                        bool.TryParse(dr["allowView"].ToString(), out allowView);
                        bool allowRemove = false;
                        bool.TryParse(dr["allowRemove"].ToString(), out allowRemove);
                        bool allowClone = false;
                        bool.TryParse(dr["allowClone"].ToString(), out allowClone);

                        if (e.Item.FindControl("thStatus") != null) { ((HtmlTableCell)e.Item.FindControl("thStatus")).Visible = showWizardStatus; }
                        // A column shows only when its allow flag is true and the user reaches its
                        // level. For example, allowEdit true, editAccessType 3 and userType 2
                        // hides thEdit, while userType 3 shows it.
                        if (e.Item.FindControl("thEdit") != null) { ((HtmlTableCell)e.Item.FindControl("thEdit")).Visible = allowEdit && user.userType >= editAccessType; }
                        if (e.Item.FindControl("thView") != null) { ((HtmlTableCell)e.Item.FindControl("thView")).Visible = allowView && user.userType >= viewAccessType; }
                        if (e.Item.FindControl("thRemove") != null) { ((HtmlTableCell)e.Item.FindControl("thRemove")).Visible = allowRemove && user.userType >= removeAccessType; }
                        if (e.Item.FindControl("thClone") != null) { ((HtmlTableCell)e.Item.FindControl("thClone")).Visible = allowClone && user.userType >= cloneAccessType; }
                        break;
                    }
                }
            }

            // footer
            if (e.Item.ItemType == ListItemType.Footer)
            {
                // Repeats the header logic for the footer cells (tf ids instead of th ids), using
                // the same session-cached options table.
                DataTable dt = new DataTable();
                if (utils.verifySession("childButtons"))
                    dt = (DataTable)Session["childButtons"];
                else
                {
                    dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceGridOptions), "surfaceId", hfChildSurfaceId.Value.ToString(), "", "pal_", false);
                    Session["childButtons"] = dt;
                }

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        int editAccessType = 0;
                        int.TryParse(dr["editAccessType"].ToString(), out editAccessType);
                        int viewAccessType = 0;
                        int.TryParse(dr["viewAccessType"].ToString(), out viewAccessType);
                        int removeAccessType = 0;
                        int.TryParse(dr["removeAccessType"].ToString(), out removeAccessType);
                        int cloneAccessType = 0;
                        int.TryParse(dr["cloneAccessType"].ToString(), out cloneAccessType);

                        bool showWizardStatus = false;
                        bool.TryParse(dr["showWizardStatus"].ToString(), out showWizardStatus);
                        bool allowEdit = false;
                        bool.TryParse(dr["allowEdit"].ToString(), out allowEdit);
                        bool allowView = false;
                        bool.TryParse(dr["allowView"].ToString(), out allowView);
                        bool allowRemove = false;
                        bool.TryParse(dr["allowRemove"].ToString(), out allowRemove);
                        bool allowClone = false;
                        bool.TryParse(dr["allowClone"].ToString(), out allowClone);

                        if (e.Item.FindControl("tfStatus") != null) { ((HtmlTableCell)e.Item.FindControl("tfStatus")).Visible = showWizardStatus; }
                        if (e.Item.FindControl("tfEdit") != null) { ((HtmlTableCell)e.Item.FindControl("tfEdit")).Visible = allowEdit && user.userType >= editAccessType; }
                        if (e.Item.FindControl("tfView") != null) { ((HtmlTableCell)e.Item.FindControl("tfView")).Visible = allowView && user.userType >= viewAccessType; }
                        if (e.Item.FindControl("tfRemove") != null) { ((HtmlTableCell)e.Item.FindControl("tfRemove")).Visible = allowRemove && user.userType >= removeAccessType; }
                        if (e.Item.FindControl("tfClone") != null) { ((HtmlTableCell)e.Item.FindControl("tfClone")).Visible = allowClone && user.userType >= cloneAccessType; }

                        // As in the header, only the first options row is applied.
                        break;
                    }
                }
            }
        }
        catch (Exception Ex)
        {
            // The false argument to Redirect lets the current response finish instead of aborting
            // the thread, so control returns normally from the handler.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void rptSurfaceChildGrid_PreRender(object sender, System.EventArgs e)
    {

    }

    protected void btnGridViewChild_Click(object sender, System.EventArgs e)
    {
        try
        {
            // The exact-type test ignores senders of other types, including classes derived from
            // LinkButton, and does nothing for them.
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;

                // The panel ids come from the button ID suffix. For example, btnGridViewChild_12
                // maps to pnlSurfaceGrid_12 and pnlSurfaceCompare_12.
                string gridPanelId = btn.ID.Replace("btnGridViewChild_", "pnlSurfaceGrid_");
                string comparePanelId = btn.ID.Replace("btnGridViewChild_", "pnlSurfaceCompare_");
                // Shows the grid panel and hides the compare panel. Either panel is skipped if
                // pnlSurfaceForm has no control with that id.
                if (pnlSurfaceForm.FindControl(gridPanelId) != null) { ((Panel)pnlSurfaceForm.FindControl(gridPanelId)).Visible = true; }
                if (pnlSurfaceForm.FindControl(comparePanelId) != null) { ((Panel)pnlSurfaceForm.FindControl(comparePanelId)).Visible = false; }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnCompareViewChild_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;

                // Mirror of the grid-view handler: same id mapping, but the compare panel is shown
                // and the grid panel hidden.
                string gridPanelId = btn.ID.Replace("btnCompareViewChild_", "pnlSurfaceGrid_");
                string comparePanelId = btn.ID.Replace("btnCompareViewChild_", "pnlSurfaceCompare_");
                if (pnlSurfaceForm.FindControl(gridPanelId) != null) { ((Panel)pnlSurfaceForm.FindControl(gridPanelId)).Visible = false; }
                if (pnlSurfaceForm.FindControl(comparePanelId) != null) { ((Panel)pnlSurfaceForm.FindControl(comparePanelId)).Visible = true; }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnNewChild_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int childId = 0;
                LinkButton btn = (LinkButton)sender;

                string id;

                // The longer Compare and Form prefixes are tested before the bare prefix, so their
                // letters are stripped along with it and only the id part remains.
                if (btn.ID.Contains("btnNewChild_Compare"))
                    id = btn.ID.Replace("btnNewChild_Compare", "");
                else if (btn.ID.Contains("btnNewChild_Form"))
                    id = btn.ID.Replace("btnNewChild_Form", "");
                else
                    id = btn.ID.Replace("btnNewChild_", "");

                // Keeps the text before the first underscore. For example, btnNewChild_Form7_2
                // becomes 7_2 and then 7. An ID with no underscore makes IndexOf return -1, Remove
                // throws, and the catch block handles it.
                id = id.Remove(id.IndexOf("_"));

                // A non-numeric id leaves childId at 0.
                int.TryParse(id, out childId);

                // save
                // (check to see if master is saved)
                if (base.SurfaceAppItemId == 0) { if (!PerformSave(false, false, true)) return; }

                // This point is reached only when the master item already had an id or PerformSave
                // returned true, so the child can be linked to a saved parent. A zero childId
                // still does nothing further.
                if (childId > 0)
                {
                    // Loads the child surface definition whose recId is the parsed id.
                    foreach (oSurface s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", childId.ToString(), "", "pal_", false))
                    {
                        // set the configuration
                        oSurfaceItem childsurfaceitem = new oSurfaceItem();
                        // Only surfaceId is set, so the parcel carries a blank item for that
                        // surface.
                        childsurfaceitem.surfaceId = childId;

                        // check to see if we need a control/form
                        if (!File.Exists(Server.MapPath(surfacePath + s.name + "_form.ascx")))
                            BuildControl(s);

                        // set the parcel
                        oSurfaceControlParcel parcel = new oSurfaceControlParcel();
                        parcel.SurfaceApp = s;
                        parcel.SurfaceAppItem = childsurfaceitem;
                        // When the current form is itself a child, the parent ids it received are
                        // passed on as the ChildParent ids and IsSubChildSurface is set. A
                        // top-level form sends zeros for those ids instead.
                        if (base.IsChildSurface)
                        {
                            parcel.ParentSurfaceId = base.SurfaceApp.recId;
                            parcel.ParentSurfaceItemId = base.SurfaceAppItemId;
                            parcel.ChildParentSurfaceId = base.ParentSurfaceId;
                            parcel.ChildParentSurfaceItemId = base.ParentSurfaceItemId;
                            parcel.IsChildSurface = true;
                            parcel.IsSubChildSurface = true;
                            parcel.IsClone = false;
                        }
                        else
                        {
                            parcel.ParentSurfaceId = base.SurfaceApp.recId;
                            parcel.ParentSurfaceItemId = base.SurfaceAppItemId;
                            parcel.ChildParentSurfaceId = 0;
                            parcel.ChildParentSurfaceItemId = 0;
                            parcel.IsChildSurface = true;
                            parcel.IsSubChildSurface = false;
                            parcel.IsClone = false;
                        }

                        // set the parcel and appname into session
                        Session["SurfaceControlParcel"] = parcel;
                        // The parcel and the child name go through session to the request made
                        // after the redirect. The redirect keeps the URL path, drops the query
                        // string and appends mode=form.
                        Session["childAppName"] = s.name;

                        // redirect
                        Response.Redirect(Request.Url.AbsoluteUri.Split(new char[] { '?' })[0] + "?mode=form", false);
                    }
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkViewChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton oLink = (LinkButton)sender;
                // CommandArgument holds the child item's recId. int.Parse throws on a non-numeric
                // value, and the catch block handles it.
                int childId = int.Parse(oLink.CommandArgument);
                if (childId > 0)
                {
                    // Loads the item first and then its surface through the item's surfaceId,
                    // because the parcel needs both.
                    foreach (oSurfaceItem s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", childId.ToString(), "", "pal_", false))
                    {
                        foreach (oSurface childSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", s.surfaceId.ToString(), "", "pal_", false))
                        {
                            // check to see if we need a control/form
                            if (!File.Exists(Server.MapPath(surfacePath + childSurface.name + "_view.ascx")))
                                BuildControl(childSurface);

                            // set the parcel
                            oSurfaceControlParcel parcel = new oSurfaceControlParcel();
                            parcel.SurfaceApp = childSurface;
                            parcel.SurfaceAppItem = s;
                            // Builds the parcel the same way as the new-child handler, but with
                            // the existing item instead of a blank one.
                            if (base.IsChildSurface)
                            {
                                parcel.ParentSurfaceId = base.SurfaceApp.recId;
                                parcel.ParentSurfaceItemId = base.SurfaceAppItemId;
                                parcel.ChildParentSurfaceId = base.ParentSurfaceId;
                                parcel.ChildParentSurfaceItemId = base.ParentSurfaceItemId;
                                parcel.IsChildSurface = true;
                                parcel.IsSubChildSurface = true;
                                parcel.IsClone = false;
                            }
                            else
                            {
                                parcel.ParentSurfaceId = base.SurfaceApp.recId;
                                parcel.ParentSurfaceItemId = base.SurfaceAppItemId;
                                parcel.ChildParentSurfaceId = 0;
                                parcel.ChildParentSurfaceItemId = 0;
                                parcel.IsChildSurface = true;
                                parcel.IsSubChildSurface = false;
                                parcel.IsClone = false;
                            }

                            // set the parcel and appname into session
                            Session["SurfaceControlParcel"] = parcel;
                            // Same session handoff as for a new child, but the redirect asks for
                            // mode=view.
                            Session["childAppName"] = childSurface.name;

                            // redirect
                            Response.Redirect(Request.Url.AbsoluteUri.Split(new char[] { '?' })[0] + "?mode=view", false);
                        }
                    }
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkEditCompareChild_Click(object sender, System.EventArgs e)
    {
        // The compare dropdown id comes from the link ID, for example lnkEditX becomes
        // ddlCompareX.
        string ddlId = ((LinkButton)sender).ID.Replace("lnkEdit", "ddlCompare");
        if (pnlSurfaceForm.FindControl(ddlId) != null)
        {
            // The dropdown's selected value is the item id; Convert.ToInt32 throws on a
            // non-numeric value.
            int childId = System.Convert.ToInt32(((DropDownList)pnlSurfaceForm.FindControl(ddlId)).SelectedValue);

            // resuse the methods
            EditChild(childId);
        }
    }

    protected void lnkEditCompare_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // Uses the same ID mapping as the child compare edit, but for the form's own
                // items.
                string ddlId = ((LinkButton)sender).ID.Replace("lnkEdit", "ddlCompare");
                if (pnlSurfaceForm.FindControl(ddlId) != null)
                {
                    int itemId = System.Convert.ToInt32(((DropDownList)pnlSurfaceForm.FindControl(ddlId)).SelectedValue);
                    // As the grid's edit: no longer a clone, and the linked user is that item's.
                    OpenItem(itemId, null, false, false);
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkCloneCompare_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                string ddlId = ((LinkButton)sender).ID.Replace("lnkClone", "ddlCompare");
                if (pnlSurfaceForm.FindControl(ddlId) != null)
                {
                    int itemId = System.Convert.ToInt32(((DropDownList)pnlSurfaceForm.FindControl(ddlId)).SelectedValue);
                    // The selected item's id goes to CloneSurface unchanged.
                    CloneSurface(itemId);
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkCloneCompareChild_Click(object sender, System.EventArgs e)
    {
        string ddlId = ((LinkButton)sender).ID.Replace("lnkClone", "ddlCompare");
        if (pnlSurfaceForm.FindControl(ddlId) != null)
        {
            // Maps lnkCloneX to ddlCompareX the same way the edit link maps to its dropdown.
            int childId = System.Convert.ToInt32(((DropDownList)pnlSurfaceForm.FindControl(ddlId)).SelectedValue);

            // resuse the methods
            EditChild(childId, null, true);
        }
    }

    protected void lnkEditChild_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton oLink = (LinkButton)sender;
                int childId = int.Parse(oLink.CommandArgument);
                if (childId > 0)
                {
                    RepeaterItem thisRptItem;
                    // The link sits one container below its repeater row, so its parent's parent
                    // is taken as the row. Any other nesting fails the cast and goes to the catch
                    // block.
                    thisRptItem = (RepeaterItem)oLink.Parent.Parent;

                    EditChild(childId, thisRptItem);
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Chooses how an item is edited from its surface's grid options: redirect to the full form,
    /// edit one row in place, or switch the whole grid into edit mode. isClone forces the form
    /// choice. rptItem is needed only for the in-place modes.
    /// </summary>
    private void EditChild(int itemId, System.Web.UI.WebControls.RepeaterItem rptItem = null, bool isClone = false)
    {
        // set the configuration
        foreach (oSurfaceItem childsurfaceitem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
        {
            // The switch runs once per options row, so a surface with several options rows repeats
            // the chosen action.
            foreach (oSurfaceGridOptions o in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", childsurfaceitem.surfaceId.ToString(), "", "pal_", false))
            {
                // The stored surfaceGridEditTypeId is converted to the enum. A value that matches
                // no case below does nothing.
                switch (isClone ? framework_business.pNums.SurfaceGridEditType.form : (framework_business.pNums.SurfaceGridEditType)(Enum.ToObject(typeof(framework_business.pNums.SurfaceGridEditType), o.surfaceGridEditTypeId)))
                {
                    case framework_business.pNums.SurfaceGridEditType.form:
                        // The form case opens the existing item. With isClone set, the parcel
                        // carries IsClone, so the same item is opened as a clone.
                        foreach (oSurface s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", childsurfaceitem.surfaceId.ToString(), "", "pal_", false))
                        {
                            // check to see if we need a control/form
                            if (!File.Exists(Server.MapPath(surfacePath + s.name + "_form.ascx")))
                                BuildControl(s);

                            // set the parcel
                            oSurfaceControlParcel parcel = new oSurfaceControlParcel();
                            parcel.SurfaceApp = s;
                            parcel.SurfaceAppItem = childsurfaceitem;
                            if (base.IsChildSurface)
                            {
                                parcel.ParentSurfaceId = base.SurfaceApp.recId;
                                parcel.ParentSurfaceItemId = base.SurfaceAppItemId;
                                parcel.ChildParentSurfaceId = base.ParentSurfaceId;
                                parcel.ChildParentSurfaceItemId = base.ParentSurfaceItemId;
                                parcel.IsChildSurface = true;
                                parcel.IsSubChildSurface = true;
                                // isClone is passed through, whereas the new and view handlers
                                // always send false.
                                parcel.IsClone = isClone;
                            }
                            else
                            {
                                parcel.ParentSurfaceId = base.SurfaceApp.recId;
                                parcel.ParentSurfaceItemId = base.SurfaceAppItemId;
                                parcel.ChildParentSurfaceId = 0;
                                parcel.ChildParentSurfaceItemId = 0;
                                parcel.IsChildSurface = true;
                                parcel.IsSubChildSurface = false;
                                parcel.IsClone = isClone;
                            }

                            // set the parcel and appname into session
                            Session["SurfaceControlParcel"] = parcel;
                            // Same session handoff and redirect to mode=form as for a new child.
                            Session["childAppName"] = s.name;

                            // redirect
                            Response.Redirect(Request.Url.AbsoluteUri.Split(new char[] { '?' })[0] + "?mode=form", false);
                        }
                        // Ends the form case after the redirect has been queued; no in-place
                        // editing follows.
                        break;
                    case framework_business.pNums.SurfaceGridEditType.row:
                        // Row editing turns on edit mode for that single repeater row, and only
                        // when a row was supplied.
                        if (rptItem != null)
                            ToggleRowEdit(itemId, childsurfaceitem, true, rptItem);
                        break;
                    case framework_business.pNums.SurfaceGridEditType.grid:
                        // Grid editing works on the whole repeater that owns the row, passing the
                        // item id and its surface id.
                        if (rptItem != null)
                            ToggleGridEdit(true, (Repeater)rptItem.Parent, itemId, childsurfaceitem.surfaceId);
                        break;
                }
            }
        }
    }

    protected void lnkCloneChild_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton oLink = (LinkButton)sender;
                int childId = int.Parse(oLink.CommandArgument);
                if (childId > 0)
                {
                    RepeaterItem thisRptItem;
                    // For cloning, the link's direct parent is taken as the row. Since isClone
                    // forces the form path, that row is not used by EditChild.
                    thisRptItem = (RepeaterItem)oLink.Parent;

                    // Goes through EditChild with isClone true, so the clone opens in the form.
                    EditChild(childId, thisRptItem, true);
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkRemoveChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton oLink = (LinkButton)sender;
                // CommandArgument carries the item recId to delete.
                int childId = int.Parse(oLink.CommandArgument);
                foreach (oSurfaceItem s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", childId.ToString(), "", "pal_", false))
                {
                    // The item is marked deleted and updated rather than removed from its table.
                    s.isDeleted = true;

                    // save the record
                    if (xData.UpdateTyped("recId", s.recId.ToString(), typeof(oSurfaceItem), s, "pal_", false))
                    {
                        // remove from query table
                        xData.DeleteSurfaceItemFromQueryTable(s.surfaceId, s.recId, false);
                        // Rebinds each child grid for the item's surface so the deleted row
                        // disappears.
                        foreach (oSurface t in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", s.surfaceId.ToString(), "", "pal_", false))
                            BindChildGrid(t);

                        // show result
                        pnlResult.Visible = true;
                        // The message appears in the shared result panel of the form.
                        lblResult.Text = "the selected item was deleted successfully.";
                    }
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkSaveRowChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                RepeaterItem thisRptItem;
                LinkButton oLink = (LinkButton)sender;
                // The save link sits in the same nesting as the edit link, so the row is two
                // parents up.
                thisRptItem = (RepeaterItem)oLink.Parent.Parent;
                // If no item matches childId, this empty item is used for the options lookup
                // below.
                oSurfaceItem childsurfaceitem = new oSurfaceItem();
                int childId = int.Parse(oLink.CommandArgument);
                if (childId > 0)
                {
                    // Only the first matching item is taken.
                    foreach (oSurfaceItem c in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", childId.ToString(), "", "pal_", false))
                    {
                        childsurfaceitem = c;
                        break;
                    }

                    // The save path is chosen per options row of the item's surface.
                    foreach (oSurfaceGridOptions o in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", childsurfaceitem.surfaceId.ToString(), "", "pal_", false))
                    {
                        // grid edit type
                        if (o.surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.Grid)
                        {
                            // repeater items
                            SaveSurfaceGrid((Repeater)thisRptItem.Parent, childsurfaceitem.surfaceId, true, 0);
                        }
                        else
                        {
                            // rest of the repeater items
                            System.Collections.ArrayList alSurfacedata = new System.Collections.ArrayList();
                            // SaveSurfaceRow fills the item and the list of field-data records
                            // from this row's controls. Both are passed by ref because the update
                            // calls below read them back.
                            SaveSurfaceRow(ref childsurfaceitem, ref alSurfacedata, thisRptItem);

                            // save the item
                            if (xData.UpdateTyped("recId", childsurfaceitem.recId.ToString(), typeof(oSurfaceItem), childsurfaceitem, "pal_", false))
                            {
                                // The field values gathered from the row are saved as one
                                // collection, keyed on recId.
                                xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), alSurfacedata, "pal_", false);

                                // add to query table
                                xData.SaveSurfaceItemToQueryTable(childsurfaceitem.surfaceId, childsurfaceitem.recId, false);

                                // toggle the row display
                                ToggleRowEdit(childsurfaceitem.recId, childsurfaceitem, false, thisRptItem);
                            }
                        }
                        
                        // re-bind the grid field
                        foreach (oSurface s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", childsurfaceitem.surfaceId.ToString(), "", "pal_", false))
                            BindChildGrid(s);
                    }
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkCancelChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                // Stays an empty item if the lookup below finds nothing.
                oSurfaceItem childsurfaceitem = new oSurfaceItem();
                LinkButton oLink = (LinkButton)sender;
                int childId = int.Parse(oLink.CommandArgument);
                if (childId > 0)
                {
                    foreach (object o in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", childId.ToString(), "", "pal_", false))
                    {
                        childsurfaceitem = (oSurfaceItem)o;
                        break;
                    }

                    // In grid edit mode, cancelling rebinds the grid, which redraws it from the
                    // stored data. Other modes leave only this row's edit state.
                    foreach (object o in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", childsurfaceitem.surfaceId.ToString(), "", "pal_", false))
                    {
                        // grid edit type
                        if (((oSurfaceGridOptions)(o)).surfaceGridEditTypeId == (int)pNums.SurfaceGridEditType.Grid)
                        {
                            // re-bind the grid field
                            foreach (oSurface s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", childsurfaceitem.surfaceId.ToString(), "", "pal_", false))
                                BindChildGrid(s);
                        }
                        else
                        {
                            // rest of the repeater items
                            RepeaterItem thisRptItem;
                            // Uses the same two-level parent path as the edit and save links.
                            thisRptItem = (RepeaterItem)oLink.Parent.Parent;
                            System.Collections.ArrayList alSurfacedata = new System.Collections.ArrayList();

                            // perform
                            if (childsurfaceitem.recId > 0)
                                ToggleRowEdit(childsurfaceitem.recId, childsurfaceitem, false, thisRptItem);
                        }
                    }
                }
            }
        }
        catch (Exception Ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, Ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    /// <summary>
    /// Opens the notes dialog for one field of an item by loading the notes control with a
    /// field-data record that names the surface, item and field. It does nothing unless a surface
    /// is loaded and an item id can be found.
    /// </summary>
    protected void btnNotes_Click(object sender, EventArgs e)
    {
        if (base.SurfaceApp != null)
        {
            // set the object to hold updated notes into db
            oSurfaceFieldData notes = new oSurfaceFieldData();
            int itemId = 0;
            int fieldId = 0;
            string id = "lnkNote_";

            if (sender.GetType() == typeof(LinkButton))
            {
                int.TryParse(((LinkButton)sender).CommandArgument, out itemId);
                // The field id is the ID text after the lnkNote_ prefix. For example, lnkNote_42
                // gives 42, while a non-numeric suffix leaves 0.
                int.TryParse(((LinkButton)sender).ID.Substring(id.Length), out fieldId);
            }

            // id resources
            if (itemId == 0 && base.SurfaceAppItemId > 0) { itemId = base.SurfaceAppItemId; }
            // The new record starts with surfaceFieldID 0, so the ids are filled in here.
            if (notes.surfaceFieldID == 0)
            {
                notes.surfaceFieldID = fieldId;
                notes.surfaceItemId = itemId;
                notes.surfaceId = base.SurfaceApp.recId;
            }

            // The dialog is opened only when an item id is known; otherwise the handler returns
            // without showing anything.
            if (itemId > 0)
            {
                // reload control with new notes information
                dynamic oNotes = this.FindControl("notes");
                if (oNotes != null)
                {
                    oNotes.ReloadControl(notes);
                    // Registers a startup script that calls jQuery's modal() on the element whose
                    // id is modNotes followed by the surface name, which opens the dialog once the
                    // page is rendered.
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myNotesModal", "$('#modNotes" + base.SurfaceApp.name + "').modal();", true);
                }
            }
        }
    }

    #endregion

    #region "functions"
    #endregion
}
