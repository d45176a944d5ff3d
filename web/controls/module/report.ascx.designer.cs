using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

/// <summary>The report control's fields, declared by web/controls/module/report.ascx.</summary>
public partial class controls_module_report
{
    protected Label lblReportHeading;
    protected Panel pnlResult;
    protected HtmlGenericControl divLegend;
    protected GridView gvReport;
}
