/*
 * Fills the surface form with an item and opens the rows the grid or the child grids pick as an
 * edit, a clone or a child edit. After a save it recalculates the aggregate fields of the item and
 * of its parent.
 */
using System;
using System.Web.UI.WebControls;
using framework_business;

/// <summary>The surface form: filled with an item (new, edit, clone), opening the items the grid or the child grids pick.</summary>
public partial class controls_surface_surface_form
{
    public override void ReloadControl(oSurfaceItem surfaceItem, bool isNew, bool isClone, bool readOnly)
    {
        SurfaceAppItem = surfaceItem;
        // A new item gets id 0 even when the passed item already has an id.
        SurfaceAppItemId = isNew ? 0 : surfaceItem.recId;
        IsClone = isClone;
        pnlResult.Visible = false;
        BindUserLink(surfaceItem);
        PopulateSurfaceForm(surfaceItem, isNew);
        SetPatientType("PatientType_PatientType_PatientType");
        CalculateAge("PatientInformation_PatientDetails_DateofBirth", "PatientInformation_PatientDetails_Age");
        CalculateAge("Application_PartADETAILSOFAPPLICANT_DateofBirth", "ApplicantInfo_ApplicantInformation_Age");
    }

    private void BindUserLink(oSurfaceItem surfaceItem)
    {
        if (!SurfaceApp.linkUser || ddUserLink == null)
            return;
        BindUsersToLink();
        // The stored user is selected only when it is among the listed options; otherwise the list
        // stays on its first entry.
        if (surfaceItem != null && ddUserLink.Items.FindByValue(surfaceItem.userLink.ToString()) != null)
            ddUserLink.SelectedValue = surfaceItem.userLink.ToString();
    }

    protected override void OpenItem(int itemId, RepeaterItem rptItem, bool isClone, bool isChild)
    {
        pnlResult.Visible = false;
        if (isChild)
            EditChild(itemId, rptItem, isClone);
        else if (isClone)
            CloneSurface(itemId);
        else
        {
            IsClone = false;
            EditSurface(itemId, rptItem);
        }
        if (!isChild)
            BindUserLink(IsClone ? null : SurfaceAppItem);
    }

    /// <summary>The item's aggregate fields, and its parent's, take the new sums.</summary>
    protected override void OnSurfaceItemSaved(oSurfaceItem surfaceItem)
    {
        UpdateSurfaceActionFields(surfaceItem);
        // The parent is found by ParentSurfaceItemId; its aggregates are recalculated and its
        // query-table row is written again.
        foreach (oSurfaceItem parent in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", ParentSurfaceItemId.ToString(), "", "pal_", false))
        {
            UpdateSurfaceActionFields(parent);
            xData.SaveSurfaceItemToQueryTable(parent.surfaceId, parent.recId, false);
        }
    }
}
