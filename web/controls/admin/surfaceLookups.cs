/*
 * Maintains the items of one picklist category. The dropdown picks the category, the repeater
 * lists its items by sequence, and the form edits one item whose recId is kept in ViewState, where
 * 0 means a new item. Saving or removing an item writes it through xData, then calls
 * RebuildSurfaces for the category and rebinds the list.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The picklist items (oSurfaceLookup rows) of a category, in the surface designer's picklist modal: listed, added, edited
/// and removed; the surfaces using the category write their controls again. The item being edited is kept in ViewState.
/// </summary>
public class controls_admin_surfaceLookups : UserControl
{
    protected DropDownList ddLookupCategory;
    protected Repeater rptLookups;
    protected TextBox txtLookupDisplay, txtLookupSequence;
    protected CheckBox chkLookupReason, chkLookupActive;

    /// <summary>
    /// Unset reads as 0, which btnSaveLookup_Click treats as an insert rather than an update.
    /// </summary>
    private int LookupId { get { return (int)(ViewState["lookupId"] ?? 0); } set { ViewState["lookupId"] = value; } }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
            ReloadControl();
    }

    /// <summary>Rebinds the categories (keeping the chosen one) and the items of the chosen category.</summary>
    public void ReloadControl()
    {
        // This is read before DataBind replaces the items, so the chosen category can be restored
        // afterwards. On the first load it is empty, so the first category stays selected.
        string selected = ddLookupCategory.SelectedValue;
        ddLookupCategory.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "", "", "lookupCategory", "pal_", false);
        ddLookupCategory.DataTextField = "lookupCategory";
        ddLookupCategory.DataValueField = "recId";
        ddLookupCategory.DataBind();
        // The choice is restored only if that category still exists, because setting SelectedValue
        // to a value not in the list throws.
        if (ddLookupCategory.Items.FindByValue(selected) != null)
            ddLookupCategory.SelectedValue = selected;
        ShowLookup(new oSurfaceLookup { isActive = true });
        BindLookups();
    }

    private void BindLookups()
    {
        // An empty selection, which happens when there are no categories, is sent as "0" so the
        // categoryId criterion always carries a value.
        rptLookups.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId", ddLookupCategory.SelectedValue == "" ? "0" : ddLookupCategory.SelectedValue, "sequence", "pal_", false);
        rptLookups.DataBind();
    }

    private void ShowLookup(oSurfaceLookup lookup)
    {
        LookupId = lookup.recId;
        txtLookupDisplay.Text = lookup.display;
        txtLookupSequence.Text = lookup.sequence.ToString();
        chkLookupReason.Checked = lookup.wantsReason;
        chkLookupActive.Checked = lookup.isActive;
    }

    protected void ddLookupCategory_SelectedIndexChanged(object sender, EventArgs e)
    {
        ShowLookup(new oSurfaceLookup { isActive = true });
        BindLookups();
    }

    protected void btnSaveLookup_Click(object sender, EventArgs e)
    {
        try
        {
            int sequence;
            // Text that is not a number leaves sequence at 0, so "x" saves as 0.
            int.TryParse(txtLookupSequence.Text, out sequence);
            // A blank category selection makes int.Parse throw, and the catch below then redirects
            // to /error.
            oSurfaceLookup lookup = new oSurfaceLookup { recId = LookupId, categoryId = int.Parse(ddLookupCategory.SelectedValue), display = txtLookupDisplay.Text.Trim(), sequence = sequence, wantsReason = chkLookupReason.Checked, isActive = chkLookupActive.Checked };
            if (LookupId > 0)
                xData.UpdateTyped("recId", LookupId.ToString(), typeof(oSurfaceLookup), lookup, "pal_", false);
            else
                xData.SaveTyped("recId", typeof(oSurfaceLookup), lookup, "pal_", false);
            // The surfaces are rebuilt before the form resets, so their controls reflect the item
            // just saved.
            RebuildSurfaces(lookup.categoryId.ToString());
            ShowLookup(new oSurfaceLookup { isActive = true });
            BindLookups();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnNewLookup_Click(object sender, EventArgs e)
    {
        ShowLookup(new oSurfaceLookup { isActive = true });
    }

    protected void lnkEditLookup_Command(object sender, CommandEventArgs e)
    {
        // The row is looked up by its id. If none comes back, the form keeps its contents.
        // Otherwise LookupId is taken from the row, so the next save updates it.
        foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "recId", e.CommandArgument.ToString(), "", "pal_", false))
            ShowLookup(lookup);
    }

    protected void lnkRemoveLookup_Command(object sender, CommandEventArgs e)
    {
        xData.DeleteTyped("recId", e.CommandArgument.ToString(), typeof(oSurfaceLookup), "pal_", false);
        RebuildSurfaces(ddLookupCategory.SelectedValue);
        BindLookups();
    }

    /// <summary>The surfaces whose fields pick from the category write their controls again, so their forms offer its current active items.</summary>
    private static void RebuildSurfaces(string categoryId)
    {
        // Distinct makes a surface with several fields on the category rebuild only once. Each
        // surface id is then loaded as a full row for BuildControl.
        foreach (int surfaceId in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "lookupCategory", categoryId, "", "pal_", false).Cast<oSurfaceField>().Select(f => f.surfaceId).Distinct())
            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false))
                ISurfaceBase.BuildControl(surface);
    }
}
