public partial class controls_surface_surface_grid
{
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceGrid;
    protected global::System.Web.UI.WebControls.Panel pnlBulkUpdate;
    protected global::System.Web.UI.WebControls.Panel pnlBulkUpdateResult;
    protected global::System.Web.UI.WebControls.Label lblBulkUpdateResult;
    protected global::System.Web.UI.UpdatePanel upBulkUpdate;
    protected global::System.Web.UI.UpdatePanel upSurface;
    protected global::System.Web.UI.HtmlControls.HtmlInputHidden txbPageNumber;
    protected global::System.Web.UI.WebControls.DropDownList ddSurfaceEntries;
    protected global::System.Web.UI.WebControls.Repeater rptSurfaceGrid;
}
