public partial class controls_module_procedureBooking
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divBooking;

    protected global::System.Web.UI.WebControls.DropDownList ddMacroProcedure;

    protected global::System.Web.UI.WebControls.TextBox txtMacroQty;

    protected global::System.Web.UI.WebControls.Repeater rptMacroProcedures;
}
