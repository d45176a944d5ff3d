/*
 * Keeps a flat table of display text per surface in step with the item data, and reads it for
 * grids, counts and lookups. EnsureQueryTable runs before every write and every read. It resolves
 * the surface name, creates the table if needed, adds columns for new value fields and returns the
 * field column names, so even a read can create or widen a table. SaveSurfaceItemToQueryTable
 * loads the item, its field data and every lookup display, turns each value into text through
 * QueryValue and replaces the item's row; a missing or deleted item has its row removed instead.
 * RebuildSurfaceQueryTable drops the table and saves each live item again. QuerySurface builds
 * either a count or a paged select, while child rows come from stored procedures and sums come
 * straight from the field data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MySqlConnector;

namespace framework_business
{
    /// <summary>
    /// Surface data. Each surface has a flat query table qt_{surface name}: a row per live item (itemId, surfaceId, isActive,
    /// ParentSurfaceItemId) and a text column per value field holding the item's value as shown (lookups by their display,
    /// dates yyyy/MM/dd, yes/no). Grids, filters, campaigns and reports read it; saves keep it in step.
    /// </summary>
    public static partial class xData
    {
        /// <summary>
        /// Order matters: SaveSurfaceItemToQueryTable fills its value list in this order, so index
        /// 3 is ParentSurfaceItemId. These names are also left out of the field columns, so search
        /// and sort never use them.
        /// </summary>
        private static readonly string[] queryTableKeys = { "itemId", "surfaceId", "isActive", "ParentSurfaceItemId" };

        /// <summary>
        /// Same call as GetDynamicTable: empty fields and values, with only the order given.
        /// </summary>
        public static DataTable GetTypedTable(string key, Type t, string orderBy, string prefix = "pal_", bool central = false)
        {
            return GetTypedByCriteriaSpecificTable(key, t, "", "", orderBy, prefix, central);
        }

        public static DataTable GetDynamicByCriteriaSpecific(string key, Type t, string fields, string values, string orderBy = "", string prefix = "pal_", object context = null, bool central = false)
        {
            return GetTypedByCriteriaSpecificTable(key, t, fields, values, orderBy, prefix, central);
        }

        /// <summary>Tabs, groups, sketches and child grids hold no value of their own.</summary>
        public static bool IsSurfaceValueField(int fieldTypeId)
        {
            // Any type other than these four counts as a value field, so it gets a query column
            // and a written value.
            return fieldTypeId != (int)pFieldType.Tab && fieldTypeId != (int)pFieldType.Accordian && fieldTypeId != (int)pFieldType.AccordianGroup && fieldTypeId != (int)pFieldType.Grid;
        }

        private static List<oSurfaceField> SurfaceValueFields(int surfaceId)
        {
            // Always reads the definitions with central false, whatever store the caller uses. The
            // sequence order sets the order of added columns and of written values.
            return GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceId.ToString(), "sequence", "pal_", false).Cast<oSurfaceField>()
                .Where(f => IsSurfaceValueField(f.surfaceFieldTypeId)).ToList();
        }

        private static void Run(MySqlConnection connection, string sql, params object[] args)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, connection))
            {
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@" + i, args[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Creates the surface's query table when missing and adds the value columns it lacks; returns its name ("" for no surface) and its field columns.</summary>
        private static string EnsureQueryTable(MySqlConnection connection, int surfaceId, out List<string> fieldColumns)
        {
            // Assigned first so the early return for an unknown surface still hands back an empty
            // list.
            fieldColumns = new List<string>();
            string name;
            using (MySqlCommand cmd = new MySqlCommand("SELECT `name` FROM `pal_Surface` WHERE `recId`=@s", connection))
            {
                cmd.Parameters.AddWithValue("@s", surfaceId);
                // With no matching row ExecuteScalar gives null, which Convert.ToString turns into
                // "", so an unknown surface id ends here.
                name = Convert.ToString(cmd.ExecuteScalar());
            }
            if (name == "")
                return "";
            // Backticks are stripped so the name cannot close the quoted identifier; a surface
            // named Patients gives qt_Patients.
            string table = "qt_" + name.Replace("`", "");
            // itemId as primary key is what lets the REPLACE INTO in SaveSurfaceItemToQueryTable
            // overwrite an item's earlier row.
            Run(connection, "CREATE TABLE IF NOT EXISTS `" + table + "` (`itemId` int NOT NULL PRIMARY KEY, `surfaceId` int NOT NULL DEFAULT 0, `isActive` tinyint(1) NOT NULL DEFAULT 1, `ParentSurfaceItemId` int NOT NULL DEFAULT 0)");
            // Case-insensitive because MySQL column names are, so a field named Email matches an
            // existing email column.
            HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (MySqlCommand cmd = new MySqlCommand("SHOW COLUMNS FROM `" + table + "`", connection))
            using (MySqlDataReader reader = cmd.ExecuteReader())
                while (reader.Read()) columns.Add(reader.GetString(0));
            // Deduplicated without regard to case, so fields named Notes and notes share one added
            // column.
            List<string> missing = SurfaceValueFields(surfaceId).Select(f => f.surfaceFieldName.Replace("`", "")).Where(n => !columns.Contains(n)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // A single ALTER adds every missing column; NOT NULL DEFAULT '' gives existing rows ""
            // in each new column.
            if (missing.Count > 0)
                Run(connection, "ALTER TABLE `" + table + "` " + string.Join(", ", missing.Select(n => "ADD COLUMN `" + n + "` longtext NOT NULL DEFAULT ''")));
            // The list covers every existing column plus the new ones. Columns of fields since
            // removed or renamed stay in it until a rebuild drops the table.
            fieldColumns = columns.Concat(missing).Where(c => !queryTableKeys.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
            return table;
        }

        /// <summary>Drops and refills the surface's query table from its items (after its fields change).</summary>
        public static void RebuildSurfaceQueryTable(int surfaceId, bool central = false)
        {
            using (MySqlConnection connection = OpenConnection(central))
            {
                // The surface name is read from the caller's store, while the connection also
                // follows central.
                foreach (oSurface surface in GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", central))
                    Run(connection, "DROP TABLE IF EXISTS `qt_" + surface.name.Replace("`", "") + "`");
                List<string> columns;
                // Recreates the table with only the current value fields, which removes stale
                // columns.
                EnsureQueryTable(connection, surfaceId, out columns);
            }
            // Runs after the connection is closed. Each item save opens its own connection and
            // checks the table again; only items with isDeleted 0 are written, in recId order.
            foreach (oSurfaceItem item in GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "surfaceId,isDeleted", surfaceId + ",0", "recId", "pal_", central))
                SaveSurfaceItemToQueryTable(surfaceId, item.recId, central);
        }

        /// <summary>Writes the item's row of its surface's query table (removes it once the item is deleted).</summary>
        public static void SaveSurfaceItemToQueryTable(int surfaceId, int itemId, bool central = false)
        {
            oSurfaceItem item = GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", central).Cast<oSurfaceItem>().FirstOrDefault();
            // Both a missing item and a soft-deleted one lose their row rather than get one.
            if (item == null || item.isDeleted)
            {
                DeleteSurfaceItemFromQueryTable(surfaceId, itemId, central);
                return;
            }
            // Ordered by recId, so LastOrDefault below takes the newest record when a field has
            // several.
            List<oSurfaceFieldData> data = GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", itemId.ToString(), "recId", "pal_", central).Cast<oSurfaceFieldData>().ToList();
            // Every lookup's display is loaded once per save and shared by all fields of the item.
            Dictionary<int, string> lookups = GetCustomTypedTable("SELECT recId, display FROM pal_SurfaceLookup", central).Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r[0]), r => Convert.ToString(r[1]));
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = connection.CreateCommand())
            {
                List<string> columns;
                // Adds the columns of fields created since the last save before the row is
                // written.
                string table = EnsureQueryTable(connection, surfaceId, out columns);
                if (table == "")
                    return;
                List<string> names = queryTableKeys.ToList();
                // Runs parallel to names; ParentSurfaceItemId starts at 0 and is replaced when the
                // surface has a field of that name.
                List<object> values = new List<object> { itemId, item.surfaceId, item.isActive, 0 };
                foreach (oSurfaceField field in SurfaceValueFields(surfaceId))
                {
                    oSurfaceFieldData value = data.LastOrDefault(d => d.surfaceFieldID == field.recId);
                    // A field of this name fills the key column from its numeric value instead of
                    // getting a text column.
                    if (field.surfaceFieldName.Equals("ParentSurfaceItemId", StringComparison.OrdinalIgnoreCase))
                        values[3] = value == null ? 0 : value.surfaceFieldValueNum;
                    else if (!names.Contains(field.surfaceFieldName, StringComparer.OrdinalIgnoreCase))
                    {
                        // The name check ignores case, so the first field of a name wins, and a
                        // field named after a key column is never written twice.
                        names.Add(field.surfaceFieldName.Replace("`", ""));
                        // A field with no saved data writes "", the same as the column default.
                        values.Add(value == null ? "" : QueryValue(field, value, lookups));
                    }
                }
                for (int i = 0; i < values.Count; i++)
                    cmd.Parameters.AddWithValue("@v" + i, values[i]);
                // REPLACE deletes and reinserts on itemId, so one statement both inserts a new
                // item and overwrites an old row. Columns not listed fall back to ''. Five names
                // give placeholders @v0 to @v4.
                cmd.CommandText = "REPLACE INTO `" + table + "` (" + string.Join(",", names.Select(n => "`" + n + "`")) + ") VALUES (" + string.Join(",", values.Select((v, i) => "@v" + i)) + ")";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A value as the query table shows it.</summary>
        private static string QueryValue(oSurfaceField field, oSurfaceFieldData d, Dictionary<int, string> lookups)
        {
            // Turns a lookup id in text form into its display. Text that is not a number, or an id
            // with no lookup, comes back unchanged: "12" with lookup 12 "Blue" gives "Blue", and
            // "abc" gives "abc".
            Func<string, string> display = id => { int n; return int.TryParse(id, out n) && lookups.ContainsKey(n) ? lookups[n] : id; };
            switch ((pFieldType)field.surfaceFieldTypeId)
            {
                case pFieldType.NumericInput:
                    // The invariant culture keeps "." as the decimal mark whatever the server
                    // culture; a decimal of 3.5 is written as "3.50".
                    return d.surfaceFieldValueNum.ToString(CultureInfo.InvariantCulture);
                case pFieldType.NumericDecimalInput:
                    return d.surfaceFieldValueDecimal.ToString("0.00", CultureInfo.InvariantCulture);
                case pFieldType.DateInput:
                    // A year of 1900 or earlier counts as no date and gives "". The year-first
                    // format makes the text sort by date.
                    return d.surfaceFieldValueDate.Year <= 1900 ? "" : d.surfaceFieldValueDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                case pFieldType.Checkbox:
                    return d.surfaceFieldValueBool ? "Yes" : "No";
                case pFieldType.Picklist:
                case pFieldType.RadioButton:
                    // A lookup id above 0 takes precedence; otherwise the free text is shown.
                    return d.surfaceFieldLookupID > 0 ? display(d.surfaceFieldLookupID.ToString()) : d.surfaceFieldValueChar;
                case pFieldType.MultiChecklist:
                    // Comma-separated ids with empty entries dropped, so "3,7," gives the displays
                    // of 3 and 7 joined by ", ".
                    return string.Join(", ", d.surfaceFieldValueChar.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(display));
                case pFieldType.CheckBoxListInput:
                    // Entries are split on "~|~", and text after "~R~" becomes a bracketed remark.
                    // "5~R~left knee~|~8", with 5 shown as Sprain and 8 having no lookup, gives
                    // "Sprain (left knee), 8".
                    return string.Join(", ", d.surfaceFieldValueChar.Split(new[] { "~|~" }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(line => line.Contains("~R~") ? display(line.Substring(0, line.IndexOf("~R~"))) + " (" + line.Substring(line.IndexOf("~R~") + 3) + ")" : display(line)));
                case pFieldType.AddressInput:
                    // The first three characters of each line are dropped, and lines with nothing
                    // after them are skipped. "L1:12 Main Rd~|~L2:~|~L3:Town" gives "12 Main Rd,
                    // Town".
                    return string.Join(", ", d.surfaceFieldValueChar.Split(new[] { "~|~" }, StringSplitOptions.None).Where(line => line.Length > 3 && line.Substring(3).Trim() != "").Select(line => line.Substring(3)));
            }
            // Every other type shows its stored text as is.
            return d.surfaceFieldValueChar;
        }

        public static void DeleteSurfaceItemFromQueryTable(int surfaceId, int itemId, bool central = false)
        {
            using (MySqlConnection connection = OpenConnection(central))
            {
                List<string> columns;
                // Creates the table even when deleting; for an unknown surface nothing is deleted.
                string table = EnsureQueryTable(connection, surfaceId, out columns);
                if (table != "")
                    Run(connection, "DELETE FROM `" + table + "` WHERE `itemId`=@0", itemId);
            }
        }

        /// <summary>
        /// Rows of a surface's query table: active ones only when asked, the items of an owner (linked to or created by),
        /// those holding the search text in any field, and those matching a filter (SQL over the field columns, as the
        /// grid filters and campaigns build it); sorted by a column (or item) and paged.
        /// </summary>
        public static DataTable GetSurfaceQueryDataPaged(int surfaceId, int start, int length, string sort, string search, int userId, int ownerUserId, string where, bool activeOnly, bool central = false)
        {
            return QuerySurface(surfaceId, false, start, length, sort, search, ownerUserId, where, activeOnly, central);
        }

        public static int GetSurfaceQueryDataCount(int surfaceId, int ownerUserId, string search, string where, bool central = false)
        {
            // The count path selects a single cell, which is read from the first row and column.
            // It always counts active rows only.
            return Convert.ToInt32(QuerySurface(surfaceId, true, 0, 0, "", search, ownerUserId, where, true, central).Rows[0][0]);
        }

        public static DataTable GetSurfaceDataPaged(int surfaceId, int start, int length, string sort, string search, int userId, int ownerUserId, string where, bool central = false)
        {
            return QuerySurface(surfaceId, false, start, length, sort, search, ownerUserId, where, true, central);
        }

        public static int GetSurfaceDataCount(int surfaceId, int ownerUserId, string where, bool central = false)
        {
            return GetSurfaceQueryDataCount(surfaceId, ownerUserId, "", where, central);
        }

        /// <summary>Every row of a surface's query table (active ones only when asked).</summary>
        public static DataTable GetSurfaceDataAll(int surfaceId, bool activeOnly, bool central = false)
        {
            // int.MaxValue as the page length takes every row from the start.
            return QuerySurface(surfaceId, false, 0, int.MaxValue, "", "", 0, "", activeOnly, central);
        }

        /// <summary>The query-table row of one item of a surface.</summary>
        public static DataTable GetSurfaceItemData(int surfaceId, int surfaceItemId, bool central = false)
        {
            // The where clause is built from an int. activeOnly is false, so an inactive item is
            // still returned.
            return QuerySurface(surfaceId, false, 0, 1, "", "", 0, "`itemId` = " + surfaceItemId, false, central);
        }

        private static DataTable QuerySurface(int surfaceId, bool count, int start, int length, string sort, string search, int ownerUserId, string where, bool activeOnly, bool central)
        {
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = connection.CreateCommand())
            {
                List<string> columns;
                string table = EnsureQueryTable(connection, surfaceId, out columns);
                if (table == "")
                    return count ? GetCustomTypedTable("SELECT 0") : new DataTable();
                // WHERE 1=1 lets each optional filter below append with AND.
                string sql = " FROM `" + table + "` WHERE 1=1" + (activeOnly ? " AND `isActive`=1" : "");
                if (ownerUserId > 0)
                {
                    sql += " AND `itemId` IN (SELECT `recId` FROM `pal_SurfaceItem` WHERE `userLink`=@owner OR `createdBy`=@owner)";
                    cmd.Parameters.AddWithValue("@owner", ownerUserId);
                }
                if (!string.IsNullOrWhiteSpace(search) && columns.Count > 0)
                {
                    // CONCAT_WS joins all field columns with spaces and matches the trimmed text
                    // anywhere in that string; the key columns are not searched.
                    sql += " AND CONCAT_WS(' ', " + string.Join(", ", columns.Select(c => "`" + c + "`")) + ") LIKE @search";
                    cmd.Parameters.AddWithValue("@search", "%" + search.Trim() + "%");
                }
                if (!string.IsNullOrWhiteSpace(where))
                    sql += " AND (" + where + ")";
                string[] sortParts = (sort ?? "").Trim().Split(' ');
                // Only the first two words of sort are read. "Name desc" gives `Name` DESC, while
                // an empty or unknown column sorts by itemId ascending.
                string order = columns.Contains(sortParts[0], StringComparer.OrdinalIgnoreCase) ? "`" + sortParts[0] + "`" + (sortParts.Length > 1 && sortParts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? " DESC" : "") : "`itemId`";
                // Negative start or length is clamped to 0. Start 20 with length 10 returns rows
                // 21 to 30.
                cmd.CommandText = count ? "SELECT COUNT(*)" + sql : "SELECT *" + sql + " ORDER BY " + order + " LIMIT " + Math.Max(0, start) + ", " + Math.Max(0, length);
                return Fill(cmd);
            }
        }

        /// <summary>The child rows of a parent item (sp_GetChildSurfaceData), at most rowLimit (0: all).</summary>
        public static DataTable GetChildSurfaceQueryData(int childSurfaceId, int parentItemId, int rowLimit, bool central = false)
        {
            return ChildRows("sp_GetChildSurfaceData", childSurfaceId, parentItemId, rowLimit, central);
        }

        /// <summary>The latest child rows of a parent item, newest first (sp_GetChildSurfaceDataSummarized).</summary>
        public static DataTable GetChildSurfaceQueryDataSummarized(int childSurfaceId, int parentItemId, int rowLimit, bool central = false)
        {
            return ChildRows("sp_GetChildSurfaceDataSummarized", childSurfaceId, parentItemId, rowLimit, central);
        }

        private static DataTable ChildRows(string proc, int childSurfaceId, int parentItemId, int rowLimit, bool central)
        {
            // The two child reads differ only in the procedure named. Rows come back shaped as
            // oSurfaceFieldData with recId as key, and rowLimit is passed through unchanged.
            return GetTypedTableByProc("recId", typeof(oSurfaceFieldData), proc, new List<oDynamicParam>
            {
                new oDynamicParam { paramDisplayName = "SurfaceID", paramObject = childSurfaceId },
                new oDynamicParam { paramDisplayName = "ParentSurfaceItemId", paramObject = parentItemId },
                new oDynamicParam { paramDisplayName = "RowLimit", paramObject = rowLimit }
            }, "pal_", central);
        }

        /// <summary>The sum of a field of a (child) surface over the live items whose ParentSurfaceItemId is the given item.</summary>
        public static decimal GetSurfaceAggregationSum(int surfaceId, int fieldId, int parentItemId, bool central = false)
        {
            // Each data row adds its whole-number and decimal parts, so children holding 10 and
            // 2.50 sum to 12.50. IFNULL returns 0 when no child matches.
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = new MySqlCommand("SELECT IFNULL(SUM(d.surfaceFieldValueNum + d.surfaceFieldValueDecimal), 0) FROM pal_SurfaceFieldData d"
                + " JOIN pal_SurfaceItem i ON i.recId = d.surfaceItemId AND i.isDeleted = 0 AND i.surfaceId = @surface"
                + " JOIN pal_SurfaceFieldData p ON p.surfaceItemId = i.recId AND p.surfaceFieldValueNum = @parent"
                + " JOIN pal_SurfaceField pf ON pf.recId = p.surfaceFieldID AND pf.surfaceFieldName = 'ParentSurfaceItemId'"
                + " WHERE d.surfaceFieldID = @field", connection))
            {
                cmd.Parameters.AddWithValue("@surface", surfaceId);
                cmd.Parameters.AddWithValue("@field", fieldId);
                cmd.Parameters.AddWithValue("@parent", parentItemId);
                return Convert.ToDecimal(cmd.ExecuteScalar());
            }
        }
    }
}
