using System.Data;
using System.Linq;
using System.Text;
using System.Web;

namespace framework_business
{
    /// <summary>Documents made from surface items.</summary>
    public static class xSurfaceCustomMethod
    {
        /// <summary>
        /// The SBF candidate profile of an item as an HTML page: the surface's title and, by tab and group, each field's
        /// caption with the item's value (as its query-table row shows it).
        /// </summary>
        public static string GenerateSBFProfileReport(int surfaceId, int itemId)
        {
            DataTable item = xData.GetSurfaceItemData(surfaceId, itemId);
            oSurface surface = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false).Cast<oSurface>().FirstOrDefault() ?? new oSurface();
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"/><style>body{font-family:sans-serif;font-size:12px} h2{border-bottom:1px solid #999} td{padding:2px 8px;vertical-align:top} td.c{font-weight:bold;width:35%}</style></head><body>");
            html.Append("<h1>SBF Candidate Report</h1><h3>" + HttpUtility.HtmlEncode(surface.surface) + "</h3>");
            foreach (oSurfaceField field in surfaceHandler.Fields(surfaceId).Where(f => !f.isHidden))
            {
                if (field.surfaceFieldTypeId == (int)pFieldType.Tab || field.surfaceFieldTypeId == (int)pFieldType.Accordian || field.surfaceFieldTypeId == (int)pFieldType.AccordianGroup)
                    html.Append("<h2>" + HttpUtility.HtmlEncode(field.surfaceFieldDisplay) + "</h2>");
                else if (item.Rows.Count > 0 && item.Columns.Contains(field.surfaceFieldName) && field.surfaceFieldName != "ParentSurfaceItemId")
                    html.Append("<table><tr><td class=\"c\">" + HttpUtility.HtmlEncode(field.surfaceFieldDisplay) + "</td><td>" + HttpUtility.HtmlEncode(item.Rows[0][field.surfaceFieldName].ToString()) + "</td></tr></table>");
            }
            return html.Append("</body></html>").ToString();
        }
    }
}
