public partial class controls_module_medicalSymptoms
{
    protected global::System.Web.UI.WebControls.Label lblSymptomHeading;

    protected global::System.Web.UI.WebControls.GridView grdSymptoms;

    protected global::System.Web.UI.WebControls.Label hfSymptoms;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divTrauma;

    protected global::System.Web.UI.WebControls.GridView grdTrauma;

    protected global::System.Web.UI.WebControls.Label hfTrauma;

    protected global::System.Web.UI.WebControls.Label lblDrugHeading;

    protected global::System.Web.UI.HtmlControls.HtmlTextArea txtDrugsTaken;
}
