/*
 * Turns the rows of a DataTable into new items of one surface, each with a value row per matched
 * column. ImportDataToSurface pairs columns with the surface's value fields once, then inserts an
 * item per row. For each matched column, ImportValue turns the cell text into an oSurfaceFieldData
 * by the field's type. UpdateTypedCollection then writes that row's values. A row whose item
 * insert yields no key gets no values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace framework_business
{
    public static partial class surfaceHandler
    {
        /// <summary>
        /// Each row of a sheet (as the designer exports it: a column per field name, "_" written "-:-", values as the query
        /// table shows them) becomes a new item of the surface with a value row per column naming one of its value fields:
        /// numbers, decimals, dates (yyyy/MM/dd or dd/MM/yyyy), yes/no, picklist and radio values by their display, the rest
        /// as text. Columns naming no field are left out. True when items were written.
        /// </summary>
        public static bool ImportDataToSurface(DataTable dt, int surfaceId)
        {
            // Field names are matched ignoring case; if two value fields share a name that way,
            // the later one replaces the earlier.
            Dictionary<string, oSurfaceField> fields = new Dictionary<string, oSurfaceField>(StringComparer.OrdinalIgnoreCase);
            foreach (oSurfaceField f in Fields(surfaceId).Where(f => xData.IsSurfaceValueField(f.surfaceFieldTypeId)))
                fields[f.surfaceFieldName] = f;
            // The header "-:-" is read as "_", so a column "first-:-name" pairs with the field
            // "first_name"; column order follows dt.Columns.
            List<KeyValuePair<DataColumn, oSurfaceField>> columns = dt.Columns.Cast<DataColumn>().Where(c => fields.ContainsKey(c.ColumnName.Replace("-:-", "_")))
                .Select(c => new KeyValuePair<DataColumn, oSurfaceField>(c, fields[c.ColumnName.Replace("-:-", "_")])).ToList();
            // With no current user, the creator and updater ids come from a new oUser.
            oUser user = handler.ReturnUser() ?? new oUser();
            int count = 0;
            foreach (DataRow row in dt.Rows)
            {
                oSurfaceItem item = new oSurfaceItem { surfaceId = surfaceId, createdBy = user.recId, updatedBy = user.recId, dateCreated = DateTime.Now, dateUpdated = DateTime.Now, isActive = true };
                // The key is 0 on a new item, so SaveTyped leaves it out of the insert and returns
                // the id the database assigned.
                item.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), item, "pal_", false);
                // Such a row is skipped and not counted.
                if (item.recId <= 0)
                    continue;
                ArrayList values = new ArrayList();
                foreach (KeyValuePair<DataColumn, oSurfaceField> c in columns)
                    values.Add(ImportValue(c.Value, item, Convert.ToString(row[c.Key]).Trim()));
                // This runs once per row even when no column matched; the list is then empty.
                xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), values, "pal_", false);
                count++;
            }
            // Counts items written, including items that got no values.
            return count > 0;
        }

        /// <summary>
        /// Builds one value row linking the item and the field, with lookup type Parent pointing at
        /// the field's own id; only the slot for the field's type gets the value.
        /// </summary>
        private static oSurfaceFieldData ImportValue(oSurfaceField field, oSurfaceItem item, string text)
        {
            oSurfaceFieldData d = new oSurfaceFieldData { surfaceId = item.surfaceId, surfaceItemId = item.recId, surfaceFieldID = field.recId, surfaceFieldName = field.surfaceFieldName,
                surfaceFieldLookupTypeId = (int)pFieldLookupType.Parent, surfaceLookupParentRecId = field.recId };
            decimal number;
            DateTime date;
            switch ((pFieldType)field.surfaceFieldTypeId)
            {
                case pFieldType.NumericInput:
                    // A failed parse leaves number at 0; NumberStyles.Any with invariant culture
                    // reads "1,234.5" as 1234.5.
                    decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number);
                    // Truncates toward zero ("-3.9" gives -3); a value beyond int's range throws
                    // OverflowException on the cast.
                    d.surfaceFieldValueNum = (int)Math.Truncate(number);
                    break;
                case pFieldType.NumericDecimalInput:
                    decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out number);
                    d.surfaceFieldValueDecimal = number;
                    break;
                case pFieldType.DateInput:
                    // Only these two slash formats parse; text with a time part or dashes gets the
                    // 1900-01-01 value.
                    d.surfaceFieldValueDate = DateTime.TryParseExact(text, new[] { "yyyy/MM/dd", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : new DateTime(1900, 1, 1);
                    break;
                case pFieldType.Checkbox:
                    // Only "yes" in any case is true; "1" or "true" give false.
                    d.surfaceFieldValueBool = text.Equals("Yes", StringComparison.OrdinalIgnoreCase);
                    break;
                case pFieldType.Picklist:
                case pFieldType.RadioButton:
                    // BuildWhere splits the values into at most two parts here, so a display
                    // holding commas stays whole; the first matching lookup wins.
                    oSurfaceLookup lookup = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,display", field.lookupCategory + "," + text, "", "pal_", false).Cast<oSurfaceLookup>().FirstOrDefault();
                    if (lookup != null) d.surfaceFieldLookupID = lookup.recId;
                    else d.surfaceFieldValueChar = text;
                    break;
                default:
                    d.surfaceFieldValueChar = text;
                    break;
            }
            return d;
        }
    }
}
