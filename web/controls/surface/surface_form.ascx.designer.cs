public partial class controls_surface_surface_form
{
    protected global::System.Web.UI.WebControls.Panel pnlSurfaceForm;
    protected global::System.Web.UI.UpdatePanel upSurface;
    protected global::System.Web.UI.WebControls.Panel pnlWizzardButtons;
    protected global::System.Web.UI.WebControls.Panel pnlFormButtons;
    protected global::System.Web.UI.WebControls.Panel pnlFormButtonsSingleItem;
    protected global::System.Web.UI.WebControls.LinkButton lnkSave;
    protected global::System.Web.UI.WebControls.LinkButton lnkRefresh;
    protected global::System.Web.UI.WebControls.LinkButton lnkBack;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnSaveAndNew;
    protected global::System.Web.UI.WebControls.Button btnSaveBack;
    protected global::System.Web.UI.WebControls.Button btnSaveSingle;
    protected global::System.Web.UI.WebControls.DropDownList ddUserLink;
    protected global::System.Web.UI.WebControls.Panel pnlResult;
    protected global::System.Web.UI.WebControls.Label lblResult;
}
