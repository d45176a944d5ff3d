// Stands in for the Telerik RadHtmlChart with scatter line series: it draws the series of its PlotArea as inline
// SVG (a line and markers per series, scaled to the range of all points, the Y range labelled, a legend of names).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class ScatterSeriesItem
    {
        public ScatterSeriesItem(decimal? x, decimal? y) { X = x; Y = y; }
        public decimal? X { get; set; }
        public decimal? Y { get; set; }
    }

    public class ChartElementAppearance
    {
        public bool Visible { get; set; } = true;
    }

    public class LineAppearance
    {
        public Unit Width { get; set; } = Unit.Pixel(2);
    }

    public class MarkersAppearance
    {
        public int Size { get; set; } = 6;
    }

    public class ScatterLineSeries
    {
        public string Name { get; set; } = "";
        public ChartElementAppearance LabelsAppearance { get; } = new ChartElementAppearance();
        public ChartElementAppearance TooltipsAppearance { get; } = new ChartElementAppearance();
        public LineAppearance LineAppearance { get; } = new LineAppearance();
        public MarkersAppearance MarkersAppearance { get; } = new MarkersAppearance();
        public List<ScatterSeriesItem> SeriesItems { get; } = new List<ScatterSeriesItem>();
    }

    public class PlotArea
    {
        public List<ScatterLineSeries> Series { get; } = new List<ScatterLineSeries>();
    }

    public class RadHtmlChart : WebControl
    {
        private static readonly string[] colors = { "#337ab7", "#d9534f", "#5cb85c", "#f0ad4e", "#5bc0de", "#8e44ad", "#777777" };
        private const double W = 600, H = 300, L = 40, R = 10, T = 10, B = 30;

        public PlotArea PlotArea { get; } = new PlotArea();

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        private static string N(double d) { return d.ToString("0.##", CultureInfo.InvariantCulture); }

        /// <summary>
        /// The real RadHtmlChart builds its chart in the browser with client-side script from
        /// serialized series data. This stub instead writes a finished SVG on the server, so
        /// nothing in the page can redraw, zoom or animate it.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<ScatterSeriesItem> all = PlotArea.Series.SelectMany(s => s.SeriesItems).Where(i => i.X.HasValue && i.Y.HasValue).ToList();
            double x0 = all.Count > 0 ? (double)all.Min(i => i.X.Value) : 0, x1 = all.Count > 0 ? (double)all.Max(i => i.X.Value) : 1;
            double y0 = all.Count > 0 ? Math.Min(0, (double)all.Min(i => i.Y.Value)) : 0, y1 = all.Count > 0 ? (double)all.Max(i => i.Y.Value) : 1;
            if (x1 <= x0) x1 = x0 + 1;
            if (y1 <= y0) y1 = y0 + 1;
            Func<decimal?, double> px = x => L + ((double)x.Value - x0) / (x1 - x0) * (W - L - R);
            Func<decimal?, double> py = y => H - B - ((double)y.Value - y0) / (y1 - y0) * (H - T - B);
            StringBuilder svg = new StringBuilder("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 600 300\" width=\"100%\" height=\"100%\" font-size=\"11\">");
            svg.Append("<path d=\"M" + L + " " + T + "V" + (H - B) + "H" + (W - R) + "\" fill=\"none\" stroke=\"#999\" />");
            svg.Append("<text x=\"" + (L - 4) + "\" y=\"" + (H - B) + "\" text-anchor=\"end\">" + N(y0) + "</text>");
            svg.Append("<text x=\"" + (L - 4) + "\" y=\"" + (T + 8) + "\" text-anchor=\"end\">" + N(y1) + "</text>");
            for (int k = 0; k < PlotArea.Series.Count; k++)
            {
                ScatterLineSeries s = PlotArea.Series[k];
                string color = colors[k % colors.Length], name = HttpUtility.HtmlEncode(s.Name);
                List<ScatterSeriesItem> items = s.SeriesItems.Where(i => i.X.HasValue && i.Y.HasValue).ToList();
                svg.Append("<g class=\"series\" data-name=\"" + name + "\"><polyline fill=\"none\" stroke=\"" + color + "\" stroke-width=\"" + N(s.LineAppearance.Width.Value) + "\" points=\"" + string.Join(" ", items.Select(i => N(px(i.X)) + "," + N(py(i.Y)))) + "\" />");
                foreach (ScatterSeriesItem i in items)
                {
                    svg.Append("<circle cx=\"" + N(px(i.X)) + "\" cy=\"" + N(py(i.Y)) + "\" r=\"" + N(s.MarkersAppearance.Size / 2.0) + "\" fill=\"" + color + "\">");
                    if (s.TooltipsAppearance.Visible) svg.Append("<title>" + name + ": " + N((double)i.Y.Value) + "</title>");
                    svg.Append("</circle>");
                    if (s.LabelsAppearance.Visible) svg.Append("<text x=\"" + N(px(i.X)) + "\" y=\"" + N(py(i.Y) - s.MarkersAppearance.Size) + "\" text-anchor=\"middle\">" + N((double)i.Y.Value) + "</text>");
                }
                svg.Append("<text x=\"" + (L + k * 110) + "\" y=\"" + (H - 8) + "\" fill=\"" + color + "\">" + name + "</text></g>");
            }
            writer.Write(svg.Append("</svg>").ToString());
        }
    }
}
