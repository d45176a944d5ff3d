// The controls of web/controls/admin/surface.ascx (the surface designer), as the code-behind uses them.

public partial class controls_admin_surface
{
    protected global::System.Web.UI.WebControls.Repeater rptSurfaceList, rptSurfaceFields;
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceList, pnlSurfaceApp, pnlResult, pnlResultExport, pnlSurfaceFields, pnlSurfaceField, pnlResultSurfaceField;
    protected global::System.Web.UI.WebControls.Label lblResult, lblPipe, lblResultExport, lblResultSurfaceField, lblMaxLength, lblLookupCat, lblDefaultCurrent, lblddActionSource2;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txtSurface, txtDisplay, txtPlaceholder, txtLength, txtRowLimit, txtControlledValue, txtControlText;
    protected global::System.Web.UI.WebControls.CheckBox chkActive, chkModal, chkPublished, chkDefaultToForm, chkIsWizzard, chkIsDisableRequired, chkLinkUser, chkCapitalize, chkCustomActionOnSave, chkIsComparable, chkIsLinkedSurface, chkActiveField, chkGridActive, chkIsGrouped, chkFilter, chkRequired, chkIsAutoPostback, chkDefaultCurrent, chkHiddenField, chkHiddenWizzard, chkHiddenView, chkHiddenForm, chkReadOnlyField, chkUnique, chkComparable, chkAlternateView, chkLabelHidden, chkGroupDefaultCollapsed, chkNewLine, chkBottomBorder, chkFullBorder, chkIsControlled, chkIsConfidential, chkBulkUpdate, chkCurrency, chkVerticalHeader, chkSummaryGrid, chkIsCloneable;
    protected global::System.Web.UI.WebControls.TextBox txtColumnCount, txtStaticLabel, txtActionValue, txtStylingTextColourValue, dtDefaultDate;
    protected global::System.Web.UI.WebControls.ListBox lstLinkedSurfaces, lstFieldAggregation;
    protected global::System.Web.UI.UpdatePanel upSurface, upSurfaceFields;
    protected global::System.Web.UI.WebControls.LinkButton btnGrid;
    protected global::Telerik.Web.UI.RadAsyncUpload radDataUpload, radImageMapUpload;
    protected global::System.Web.UI.WebControls.GridView grdLinkFilters;
    protected global::controls_admin_surfaceLookups surfaceLookups1;
    protected global::controls_admin_surfaceGrids surfaceGrids1;
    protected global::System.Web.UI.WebControls.DropDownList ddTabs, ddGroups, ddFieldTypes, ddParentFields, ddSequence, ddGridSequence, ddAccessLevel, ddFieldSize, ddLabelSize, ddLookupCategory, ddModuleLookup, ddlValidationType, ddSurfaceApps, ddSurfaceAppFields, ddContent, ddComposite, ddSurfaceDateType, ddLabelSurface, ddLabelSource, ddControls, ddActionTypes, ddActions, ddActionSource, ddActionSource2, ddLookupCalcSurface, ddAggregationSurface, ddStylingTextColourRule, ddStylingTextColourColour;
    protected global::System.Web.UI.WebControls.Image imgImageMapPreview;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divColumnCount, divLinkedSurfaces, lblActionValue, parentGroup, validationGroup, lengthGroup, controlSizeGroup, labelSizeGroup, placeholderGroup, lookupGroup, moduleLookupGroup, validationTypeGroup, surfaceApp, surfaceAppFields, rowLimitGroup, content, compositeGroup, dateTypeGroup, defaultDataCurrent, isControlled, controlledValue, controlText, isAutoPostback, labelSurfaceGroup, labelSourceGroup, labelStaticGroup, mapFieldsGroup, controlsGroup, controlsImageMapGroup, divConfidentialNotes, actionTypeGroup, actionGroup, actionSourceGroup, actionSourceGroup2, actionValueGroup, lookupCalcSurfaceGroup, aggregationSurfaceGroup, fieldAggregationGroup, stylingTextColourGroup, divGridActive, divIsGrouped, divFilter, divComparable, divHiddenField, divHiddenWizzard, divHiddenView, divHiddenForm, divReadOnlyField, divIsCloneable, divAlternateView, divNewLine, divBottomBorder, divFullBorder, divUnique, divLabelHidden, divGroupDefaultCollapsed, divBulkUpdate, divCurrency, divSummaryGrid;

    protected new global::ASP.global_asax ApplicationInstance
    {
        get { return (global::ASP.global_asax)Context.ApplicationInstance; }
    }
}
