public partial class controls_module_calendarEventToolTip {
    protected global::System.Web.UI.WebControls.Label lblEventTitle;
    protected global::System.Web.UI.WebControls.Literal litDetail;
}
