using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;

namespace framework_library
{
    /// <summary>
    /// Extension methods the screens call on framework types.
    /// </summary>
    public static class extensions
    {
        public static void AddCssClass(this WebControl control, string cssClass)
        {
            List<string> classes = control.CssClass.Split(' ').Where(c => c != "").ToList();
            if (!classes.Contains(cssClass))
                control.CssClass = string.Join(" ", classes.Concat(new[] { cssClass }));
        }

        public static void RemoveCssClass(this WebControl control, string cssClass)
        {
            control.CssClass = string.Join(" ", control.CssClass.Split(' ').Where(c => c != "" && c != cssClass));
        }

        /// <summary>True when the table exists and has rows.</summary>
        public static bool TableIsValid(this DataTable dt)
        {
            return dt != null && dt.Rows.Count > 0;
        }

        public static IEnumerable<ListItem> GetSelectedItems(this ListItemCollection items)
        {
            return items.Cast<ListItem>().Where(i => i.Selected);
        }

        /// <summary>
        /// A view of the rows a LINQ query over a table picked (copied into a table of the same columns): Mono's own
        /// AsDataView of such a query throws PlatformNotSupportedException, and for DataRow queries this one is chosen over it.
        /// </summary>
        public static DataView AsDataView(this EnumerableRowCollection<DataRow> source)
        {
            DataRow[] rows = source.ToArray();
            return (rows.Length > 0 ? rows.CopyToDataTable() : new DataTable()).DefaultView;
        }

        /// <summary>One stored procedure parameter per property: its name and its value on source.</summary>
        public static List<oDynamicParam> ToDynamicParamList(this List<PropertyInfo> properties, object source)
        {
            return properties.Select(p => new oDynamicParam { paramDisplayName = p.Name, paramObject = p.GetValue(source, null) }).ToList();
        }
    }
}
