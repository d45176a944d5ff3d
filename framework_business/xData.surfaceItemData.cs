using System;
using System.Data;
using System.Linq;

namespace framework_business
{
    public static partial class xData
    {
        /// <summary>
        /// An item's field values as one row, a column per field name of its surface (dates of Date fields as dates, the rest
        /// as text, unset ones 1900-01-01 and ""); no row when the item has no values. The calendar tooltip reads it. This stands in until the surface
        /// engine's reader of its query tables joins (the surface area owns this member): drop this file then.
        /// </summary>
        public static DataTable GetSurfaceItemData(int surfaceId, int surfaceItemId, bool central = false)
        {
            DataTable table = new DataTable();
            oSurfaceField[] fields = GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceId.ToString(), "", "pal_", central).Cast<oSurfaceField>().ToArray();
            oSurfaceFieldData[] values = GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", surfaceItemId.ToString(), "", "pal_", central).Cast<oSurfaceFieldData>().ToArray();
            DataRow row = table.NewRow();
            foreach (oSurfaceField field in fields.Where(f => !table.Columns.Contains(f.surfaceFieldName)))
            {
                bool date = field.surfaceFieldTypeId == (int)pNums.FieldType.Date;
                table.Columns.Add(field.surfaceFieldName, date ? typeof(DateTime) : typeof(string));
                oSurfaceFieldData value = values.FirstOrDefault(v => v.surfaceFieldID == field.recId);
                row[field.surfaceFieldName] = value == null ? (date ? (object)new DateTime(1900, 1, 1) : "") : date ? (object)value.surfaceFieldValueDate : value.surfaceFieldValueChar;
            }
            if (values.Length > 0) table.Rows.Add(row);
            return table;
        }
    }
}
