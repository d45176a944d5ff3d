public partial class controls_module_medicalPracticeExtras
{
    protected global::System.Web.UI.WebControls.ListView myListView;
}
