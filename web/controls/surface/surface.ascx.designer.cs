public partial class controls_surface_surface
{
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceGrid;
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceForm;
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceView;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divFilterColumns;
    protected global::System.Web.UI.HtmlControls.HtmlInputText txbSearchSurface;
    protected global::System.Web.UI.WebControls.Button btnFilterSurface;
    protected global::System.Web.UI.WebControls.PlaceHolder plcGrid;
    protected global::System.Web.UI.WebControls.PlaceHolder plcForm;
    protected global::System.Web.UI.WebControls.PlaceHolder plcView;
}
