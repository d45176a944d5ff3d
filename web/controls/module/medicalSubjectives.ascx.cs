/*
 * Shows a patient's subjective scores as four scatter-line charts of different sizes plus a grid
 * of subjectives and notes for one surface item. ReloadControl stores the surface item id, then
 * fills the charts (unless an alternate view is requested) and then the grid. Both steps keep
 * their data table in ViewState under the same key, so after a reload that table holds the grid
 * data. The id and the table live in ViewState, so they survive postbacks.
 */
using System;
using System.Data;
using System.Reflection;
using Telerik.Web.UI;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_business;
using framework_business.pNums;
using framework_library;

public partial class controls_module_medicalSubjectives : System.Web.UI.UserControl, ISurfaceControlBase {
    #region Public ISurfaceControlBase Implimentation

    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false) {
        try {
            SurfaceItemId = controlFieldData.surfaceItemId;
            // An alternate view skips the charts and shows only the grid.
            if (!alternateView) FillChart();
            // Runs after FillChart, so its table replaces the chart data in DtSubjectives.
            FillGrid();
        } catch (Exception x) {
            exception.HandleException("medicalSubjectives:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void FillGrid() {
        try {
            DtSubjectives = xData.GetSubjectivesAndNotesBySurfaceItemId(SurfaceItemId);
            var view = new DataView(DtSubjectives);
            // A table with a single column is bound unsorted; with more columns the grid shows the
            // newest Date first.
            if (DtSubjectives.Columns.Count > 1) view.Sort = "Date DESC";
            grdSubjectives.DataSource = view;
            grdSubjectives.DataBind();
        } catch (Exception x) {
            exception.HandleException("medicalSubjectives:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData) {
        try {

        } catch (Exception x) {
            exception.HandleException("medicalSubjectives:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region Private Chart Functions

    private void FillChart() {
        int markerSize = 12;
        try {
            HtmlChartHolderXS.Visible = true;
            HtmlChartHolderSM.Visible = true;
            HtmlChartHolderMD.Visible = true;
            HtmlChartHolderLG.Visible = true;
            DtSubjectives = xData.GetSubjectivesBySurfaceItemId(SurfaceItemId);
            // With no rows the holders are still made visible but receive no chart.
            if (DtSubjectives.Rows.Count > 0) {
                // Column 0 holds the date, so each later column becomes one series named after it;
                // columns date, Pain and Sleep give the series Pain and Sleep.
                for (int i = 0; i < DtSubjectives.Columns.Count - 1; i++) {
                    ScatterLineSeries _dataSeries = new ScatterLineSeries();
                    _dataSeries.Name = DtSubjectives.Columns[i + 1].ColumnName;
                    _dataSeries.LabelsAppearance.Visible = false;
                    _dataSeries.TooltipsAppearance.Visible = false;
                    _dataSeries.LineAppearance.Width = Unit.Pixel(4);
                    _dataSeries.MarkersAppearance.Size = markerSize;
                    foreach (DataRow dr in DtSubjectives.Rows) {
                        // A null score becomes 0, which the check below leaves off the chart.
                        int data = dr[DtSubjectives.Columns[i + 1]] is DBNull ? 0 : Convert.ToInt32(dr[DtSubjectives.Columns[i + 1]]);
                        DateTime date = Convert.ToDateTime(dr["date"].ToString());
                        // The x value is milliseconds since 1970-01-01 with no time-zone
                        // conversion; 1970-01-02 00:00 gives 86,400,000.
                        TimeSpan utcTime = date.Subtract(new DateTime(1970, 1, 1));
                        var item = new ScatterSeriesItem((decimal)utcTime.TotalMilliseconds, data);
                        // Only positive scores are plotted, so zero and negative values leave gaps
                        // in the line.
                        if (data > 0) _dataSeries.SeriesItems.Add(item);
                    }
                    // The same series object is added to every chart, the XS one included (it is
                    // placed and shown below like the others).
                    ScatterChartXS.PlotArea.Series.Add(_dataSeries);
                    ScatterChartSM.PlotArea.Series.Add(_dataSeries);
                    ScatterChartMD.PlotArea.Series.Add(_dataSeries);
                    ScatterChartLG.PlotArea.Series.Add(_dataSeries);
                }
                // The charts are placed in their holders only when there is data to show.
                HtmlChartHolderXS.Controls.Add(ScatterChartXS);
                HtmlChartHolderSM.Controls.Add(ScatterChartSM);
                HtmlChartHolderMD.Controls.Add(ScatterChartMD);
                HtmlChartHolderLG.Controls.Add(ScatterChartLG);
            }
        } catch (Exception x) {
            exception.HandleException("medicalSubjectives:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region Control Events
    protected void Page_Init(object sender, EventArgs e) {

    }

    protected void Page_Load(object sender, EventArgs e) {
        try {
            if (!IsPostBack) { }
        } catch (Exception x) {
            exception.HandleException("medicalSubjectives:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
    #region Public Members

    public DataTable DtSubjectives {
        get {
            // Returns null until a table has been stored.
            if (ViewState["dtSubjectives"] == null) return null;
            return (DataTable)ViewState["dtSubjectives"];
        }
        set { ViewState["dtSubjectives"] = value; }
    }

    public int SurfaceItemId {
        get {
            // Returns 0 until ReloadControl has stored an id.
            if (ViewState["surfaceItemId"] == null) return 0;
            return (int)ViewState["surfaceItemId"];
        }
        set { ViewState["surfaceItemId"] = value; }
    }
    #endregion
}
