public partial class controls_module_medicalHistory
{
    protected global::System.Web.UI.WebControls.Label hfSpecifiedConditions;

    protected global::System.Web.UI.WebControls.Label hfFamily;

    protected global::System.Web.UI.WebControls.Label hfTreated;

    protected global::System.Web.UI.WebControls.Label hfSocial;

    protected global::System.Web.UI.WebControls.Label hfPastCurrentData;

    protected global::System.Web.UI.WebControls.Label lblConditions;

    protected global::System.Web.UI.WebControls.GridView grdSpecifiedConditions;

    protected global::System.Web.UI.HtmlControls.HtmlInputText txtHistorySeriousConditions;

    protected global::System.Web.UI.WebControls.CheckBoxList familyConditions;

    protected global::System.Web.UI.WebControls.RadioButtonList familyTreated;

    protected global::System.Web.UI.HtmlControls.HtmlInputText txtHistoryHereditaryConditions;

    protected global::System.Web.UI.WebControls.Label lblCurrent;

    protected global::System.Web.UI.WebControls.GridView grdPastCurrentConditions;

    protected global::System.Web.UI.WebControls.GridView grdSocialHistory;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSocialHistory;

    protected global::System.Web.UI.UpdatePanel upMedicalHistory;
}
