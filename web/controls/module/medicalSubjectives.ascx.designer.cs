public partial class controls_module_medicalSubjectives
{
    protected global::System.Web.UI.WebControls.GridView grdSubjectives;

    protected global::System.Web.UI.WebControls.Panel HtmlChartHolderXS;

    protected global::System.Web.UI.WebControls.Panel HtmlChartHolderSM;

    protected global::System.Web.UI.WebControls.Panel HtmlChartHolderMD;

    protected global::System.Web.UI.WebControls.Panel HtmlChartHolderLG;

    protected global::Telerik.Web.UI.RadHtmlChart ScatterChartXS;

    protected global::Telerik.Web.UI.RadHtmlChart ScatterChartSM;

    protected global::Telerik.Web.UI.RadHtmlChart ScatterChartMD;

    protected global::Telerik.Web.UI.RadHtmlChart ScatterChartLG;
}
