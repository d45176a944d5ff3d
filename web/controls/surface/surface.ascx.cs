/*
 * Runs a surface in two roles, chosen by Host. With no Host it is the engine: it picks a mode,
 * loads the surface's generated user controls into placeholders and adds column filters. With a
 * Host it acts as the item's read-only view. Mode comes from the query string and counts only
 * while the session holds a parcel, which then supplies the surface, the item and the parent ids.
 * Controls are created in OnInit so they exist on every request, postbacks included, while OnLoad
 * fills them only on the first request.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The surface engine on a canvas (module Surfaces; the canvas sets SurfaceApp from its metadata row's entityId). By
/// default the surface's grid (&lt;name&gt;.ascx) with search and column filters, and its form (&lt;name&gt;_form.ascx) for
/// new, edit and clone; ?mode=form or ?mode=view with Session["SurfaceControlParcel"] shows that item's form or view
/// (&lt;name&gt;_view.ascx). Builds the surface's controls when its form file is missing. Loaded inside the engine, this
/// class is the surface's view.
/// </summary>
public partial class controls_surface_surface
{
    private string Mode
    {
        get
        {
            string mode = Request.QueryString["mode"];
            // Any other mode, or a missing parcel, gives the empty grid mode, so code that reads
            // the parcel whenever Mode is not empty finds it there.
            return (mode == "form" || mode == "view") && Session["SurfaceControlParcel"] is oSurfaceControlParcel ? mode : "";
        }
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        // An instance hosted by the engine is the view and builds nothing here; ReloadControl
        // fills it instead.
        if (Host != null)
            return;
        try
        {
            oSurfaceControlParcel parcel = Session["SurfaceControlParcel"] as oSurfaceControlParcel;
            if (Mode != "")
                SurfaceApp = parcel.SurfaceApp;
            if (SurfaceApp == null)
                return;
            // An item of this surface another screen refers to (the calendar's "Customer view") opens as a grid row's view opens it.
            if (Mode == "" && Session["referItem"] != null)
            {
                foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId,surfaceId", Session["referItem"] + "," + SurfaceApp.recId, "", "pal_", false))
                {
                    Session["SurfaceControlParcel"] = new oSurfaceControlParcel { SurfaceApp = SurfaceApp, SurfaceAppItem = item };
                    // The redirect does not end the response, so the rest of this init still runs
                    // for this request, and referItem is cleared below whether or not an item
                    // matched.
                    Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=view", false);
                }
                utils.disposeSession("referItem");
            }
            // The surface's controls are built before the form is loaded from that path below.
            if (!File.Exists(Server.MapPath(surfacePath + SurfaceApp.name + "_form.ascx")))
                BuildControl(SurfaceApp);
            if (Mode == "view")
                viewControl = LoadSurfaceControl(plcView, "_view", "view", parcel);
            else
                formControl = LoadSurfaceControl(plcForm, "_form", "form", Mode == "form" ? parcel : null);
            // Form and view modes stop here and leave gridControl null, which OnLoad uses to tell
            // them apart from grid mode.
            if (Mode != "")
                return;
            gridControl = LoadSurfaceControl(plcGrid, "", "grid", null);
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isFilter,isActive", SurfaceApp.recId + ",1,1", "sequence", "pal_", false))
            {
                HtmlGenericControl filter = new HtmlGenericControl("div") { ID = "divFilter_" + field.surfaceFieldName };
                filter.Attributes["class"] = "col-md-2";
                filter.Controls.Add(new LiteralControl("<label>" + Server.HtmlEncode(field.surfaceFieldDisplay) + "</label>"));
                filter.Controls.Add(new SurfaceListBox { ID = "colFilter_" + field.surfaceFieldName, SelectionMode = ListSelectionMode.Multiple, CssClass = "form-control" });
                // Each filter goes in at the button's current index, so the filters keep their
                // sequence order and all sit before the button.
                divFilterColumns.Controls.AddAt(divFilterColumns.Controls.IndexOf(btnFilterSurface), filter);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private ISurfaceBase LoadSurfaceControl(PlaceHolder place, string suffix, string id, oSurfaceControlParcel parcel)
    {
        // For a surface named Patients with suffix _form this loads surfacePath +
        // "Patients_form.ascx"; a control that does not implement ISurfaceBase fails the cast.
        ISurfaceBase control = (ISurfaceBase)LoadControl(surfacePath + SurfaceApp.name + suffix + ".ascx");
        control.ID = id;
        control.SurfaceApp = SurfaceApp;
        // Parent and child ids are copied only when a parcel is passed, so the grid and a form
        // opened without a parcel start without them.
        if (parcel != null)
        {
            control.ParentSurfaceId = parcel.ParentSurfaceId;
            control.ParentSurfaceItemId = parcel.ParentSurfaceItemId;
            control.ChildParentSurfaceId = parcel.ChildParentSurfaceId;
            control.ChildParentSurfaceItemId = parcel.ChildParentSurfaceItemId;
            control.IsChildSurface = parcel.IsChildSurface;
            control.IsSubChildSurface = parcel.IsSubChildSurface;
        }
        place.Controls.Add(control);
        return control;
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Panels are chosen and filled only on the first request; on postback the button handlers
        // switch panels.
        if (Host != null || SurfaceApp == null || IsPostBack)
            return;
        try
        {
            oSurfaceControlParcel parcel = Session["SurfaceControlParcel"] as oSurfaceControlParcel;
            if (viewControl != null)
            {
                viewControl.ReloadControl(parcel.SurfaceAppItem, false, false, true);
                TogglePanels("pnlSurfaceView");
            }
            else if (gridControl == null)
            {
                // Back from a child's form, the parent's form opens on the tab holding that child's grid.
                TogglePanels("pnlSurfaceForm");
                foreach (oSurface child in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", Convert.ToString(Session["childAppName"]), "", "pal_", false))
                    SetActiveTabForChild(child.recId);
                formControl.ActiveTabPanel = ActiveTabPanel;
                // An item with recId 0 opens as new, and the parcel's IsClone decides whether it
                // opens as a copy.
                formControl.ReloadControl(parcel.SurfaceAppItem, parcel.SurfaceAppItem.recId == 0, parcel.IsClone, false);
            }
            else
            {
                // Filter selections are not kept on first load.
                BindSurfaceGridColumnFilters(false);
                TogglePanels("pnlSurfaceGrid");
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>The engine rebinds its grid; the view shows the item with its child grids.</summary>
    public override void ReloadControl(oSurfaceItem surfaceItem, bool isNew, bool isClone, bool readOnly)
    {
        if (Host == null)
        {
            // The engine only forwards to its grid, which is null in form and view modes, so
            // nothing is reloaded there.
            if (gridControl != null) gridControl.ReloadControl(surfaceItem, isNew, isClone, readOnly);
            return;
        }
        SurfaceAppItem = surfaceItem;
        SurfaceAppItemId = surfaceItem.recId;
        PopulateSurfaceView(surfaceItem, false);
        // Distinct binds each child surface once, even when several Grid fields name it; two Grid
        // fields both naming Visits give one BindChildGrid call.
        foreach (string child in MainFieldTable.Rows.Cast<DataRow>().Where(f => f.Field<int>("surfaceFieldTypeId") == (int)pFieldType.Grid).Select(f => f["relationalSurface"].ToString()).Distinct())
            foreach (oSurface childSurface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", child, "", "pal_", false))
                BindChildGrid(childSurface.recId);
        SetTabsVisible(new ArrayList(surfaceHandler.Fields(SurfaceApp.recId).Where(f => f.surfaceFieldTypeId == (int)pFieldType.Tab).ToList()), true);
    }

    protected void btnNewSurface_Click(object sender, EventArgs e)
    {
        try
        {
            // A fresh item carries only the surface id, and isNew true opens it as unsaved.
            formControl.ReloadControl(new oSurfaceItem { surfaceId = SurfaceApp.recId }, true, false, false);
            TogglePanels("pnlSurfaceForm");
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnSearchSurface_Click(object sender, EventArgs e)
    {
        try
        {
            BindSurfaceGrid(0, 0);
            // Selections are kept, so the filters shown after a search still hold what the user
            // picked.
            BindSurfaceGridColumnFilters(true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected override void RefreshFilters(bool retainSelections)
    {
        BindSurfaceGridColumnFilters(retainSelections);
    }

    protected override string GridFilter()
    {
        // With no filter container the filter is empty, so the grid is not narrowed by column
        // filters.
        return divFilterColumns == null ? "" : BuildSurfaceGridFilter();
    }

    protected override string GridSearch()
    {
        return txbSearchSurface == null ? "" : txbSearchSurface.Value;
    }
}
