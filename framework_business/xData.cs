/*
 * Maps data classes to tables by reflection and runs the SQL behind the typed members. Each public
 * member opens its own connection through OpenConnection, names the table with TableName, builds
 * its WHERE clause with BuildWhere and reads results through Fill. Writes only go through
 * MappedProperties, so only properties that are columns of the table are written. Reads, by
 * contrast, set any writable property named like a result column. Column lists are cached per
 * table for the life of the process, so a column added later is not written until restart. Stored
 * procedures go through RunProc, which defaults every derived parameter to NULL.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace framework_business
{
    /// <summary>
    /// Typed data access: a data class maps to the table named by the prefix and the class name without
    /// its leading "o", its public properties to the columns of the same name. Criteria are comma lists
    /// of fields and values paired by position (value prefixes ~&lt;&gt; not equal, ~&gt; greater than,
    /// ~() in a |-list; field prefix ~DATEONLY compares the date part).
    /// The last bool of each call picks the shared database; both are the one database here.
    /// </summary>
    public static partial class xData
    {
        /// <summary>
        /// Keyed by the prefixed table name and shared across threads; each table's columns are
        /// read once, on its first write.
        /// </summary>
        private static readonly ConcurrentDictionary<string, HashSet<string>> tableColumns = new ConcurrentDictionary<string, HashSet<string>>();

        #region Connection and mapping

        /// <summary>
        /// The central flag is not read: every call opens the "db" connection string. The caller
        /// owns the returned open connection and must dispose it. The session's sql_mode is set
        /// before any other command runs on it.
        /// </summary>
        internal static MySqlConnection OpenConnection(bool central = false)
        {
            MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["db"].ConnectionString);
            connection.Open();
            using (MySqlCommand mode = new MySqlCommand("SET sql_mode='MSSQL'", connection))
                mode.ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// oUser with "pal_" gives "pal_User"; only a lowercase leading o is dropped, so a class
        /// named Order gives "pal_Order".
        /// </summary>
        internal static string TableName(Type t, string prefix)
        {
            return prefix + (t.Name.StartsWith("o") ? t.Name.Substring(1) : t.Name);
        }

        /// <summary>
        /// The factory runs on the caller's open connection and may run more than once under
        /// concurrent first use, though one set is kept. A failed SHOW COLUMNS throws and caches
        /// nothing. The first column of each result row is the column name.
        /// </summary>
        private static HashSet<string> Columns(MySqlConnection connection, string table)
        {
            return tableColumns.GetOrAdd(table, name =>
            {
                HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (MySqlCommand cmd = new MySqlCommand("SHOW COLUMNS FROM `" + name + "`", connection))
                using (MySqlDataReader reader = cmd.ExecuteReader())
                    while (reader.Read()) columns.Add(reader.GetString(0));
                return columns;
            });
        }

        /// <summary>The writable properties of a data class that are columns of its table.</summary>
        private static List<PropertyInfo> MappedProperties(MySqlConnection connection, Type t, string table)
        {
            // Matching is case-insensitive; indexers and read-only or write-only properties are
            // never mapped.
            HashSet<string> columns = Columns(connection, table);
            return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && columns.Contains(p.Name)).ToList();
        }

        /// <summary>
        /// Enums are stored as their int and null as DBNull; any other value passes through
        /// unchanged.
        /// </summary>
        internal static object ToDbValue(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is Enum) return Convert.ToInt32(value);
            return value;
        }

        internal static object FromDbValue(object value, Type target)
        {
            // A Nullable<T> property is filled as T.
            Type type = Nullable.GetUnderlyingType(target) ?? target;
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            // Numeric flag columns become bools by non-zero test: 1 or 2 give true, 0 gives false.
            if (type == typeof(bool)) return value is bool ? value : Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt32(value));
            if (type == typeof(object)) return value;
            // Anything else converts by ChangeType, e.g. a long 5 into an int property; a value
            // outside the target's range throws OverflowException.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads each row into a new instance of the data class.</summary>
        internal static ArrayList ToObjects(Type t, DataTable table)
        {
            ArrayList list = new ArrayList();
            // The column-to-property map is built once per table, ignoring case; result columns
            // with no writable property are skipped.
            Dictionary<DataColumn, PropertyInfo> map = new Dictionary<DataColumn, PropertyInfo>();
            foreach (DataColumn column in table.Columns)
            {
                PropertyInfo p = t.GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p != null && p.CanWrite) map[column] = p;
            }
            foreach (DataRow row in table.Rows)
            {
                // The data class needs a public parameterless constructor. A DBNull cell leaves
                // the property at the value the constructor gave it.
                object item = Activator.CreateInstance(t);
                foreach (KeyValuePair<DataColumn, PropertyInfo> pair in map)
                    if (row[pair.Key] != DBNull.Value)
                        pair.Value.SetValue(item, FromDbValue(row[pair.Key], pair.Value.PropertyType));
                list.Add(item);
            }
            return list;
        }

        internal static DataTable Fill(MySqlCommand cmd)
        {
            DataTable table = new DataTable();
            // The adapter runs the command on the caller's already open connection.
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                adapter.Fill(table);
            return table;
        }

        /// <summary>
        /// "true" and "false" in any case become 1 and 0 so flag columns compare as numbers; other
        /// text stays a string.
        /// </summary>
        private static object CriteriaValue(string value)
        {
            if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)) return 1;
            if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)) return 0;
            return value;
        }

        /// <summary>Builds the WHERE clause of a criteria pair, adding its values to the command as parameters.</summary>
        internal static string BuildWhere(MySqlCommand cmd, string fields, string values)
        {
            // Empty fields give no WHERE clause, so the statement covers every row of the table.
            if (string.IsNullOrWhiteSpace(fields)) return "";
            string[] names = fields.Split(',');
            // The last value keeps any commas: fields "categoryId,display" with values "4,a,b"
            // give "4" and "a,b". Values missing at the end become "".
            string[] parts = (values ?? "").Split(new[] { ',' }, names.Length);
            List<string> conditions = new List<string>();
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i].Trim();
                string value = i < parts.Length ? parts[i] : "";
                // Parameters are numbered by position: @c0, @c1, and so on; IN items get @c0_0,
                // @c0_1, and so on.
                string param = "@c" + i;
                string column;
                // "~DATEONLYdateOfService" compares DATE(`dateOfService`). Only ~<> is recognized
                // here, anything else compares equal. The value must be MM/dd/yyyy, or ParseExact
                // throws FormatException.
                if (name.StartsWith("~DATEONLY"))
                {
                    column = "DATE(`" + name.Substring(9).Trim() + "`)";
                    if (value.StartsWith("~<>"))
                    {
                        conditions.Add(column + " <> " + param);
                        value = value.Substring(3);
                    }
                    else conditions.Add(column + " = " + param);
                    cmd.Parameters.AddWithValue(param, DateTime.ParseExact(value.Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture).Date);
                    continue;
                }
                column = "`" + name + "`";
                // "~()1|2|3" gives `col` IN (@c0_0,@c0_1,@c0_2), each item passing through
                // CriteriaValue; a bare "~()" gives one empty item.
                if (value.StartsWith("~()"))
                {
                    string[] items = value.Substring(3).Split('|');
                    List<string> inParams = new List<string>();
                    for (int j = 0; j < items.Length; j++)
                    {
                        inParams.Add(param + "_" + j);
                        cmd.Parameters.AddWithValue(param + "_" + j, CriteriaValue(items[j]));
                    }
                    conditions.Add(column + " IN (" + string.Join(",", inParams) + ")");
                    continue;
                }
                string op = "=";
                // ~<> is tested before ~> and each prefix is stripped, so "~>5" gives `col` > @c0
                // with "5".
                if (value.StartsWith("~<>")) { op = "<>"; value = value.Substring(3); }
                else if (value.StartsWith("~>")) { op = ">"; value = value.Substring(2); }
                conditions.Add(column + " " + op + " " + param);
                cmd.Parameters.AddWithValue(param, CriteriaValue(value));
            }
            // All conditions must hold. The leading space lets the clause follow the table name
            // directly.
            return " WHERE " + string.Join(" AND ", conditions);
        }

        private static string OrderBy(string orderBy)
        {
            // The order text goes into the SQL as given.
            return string.IsNullOrWhiteSpace(orderBy) ? "" : " ORDER BY " + orderBy;
        }

        private static DataTable Select(Type t, string fields, string values, string orderBy, string prefix, int top, bool central)
        {
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = connection.CreateCommand())
            {
                // A top of 0 or less adds no LIMIT. The returned table is filled before the
                // connection closes, so it outlives it.
                cmd.CommandText = "SELECT * FROM `" + TableName(t, prefix) + "`" + BuildWhere(cmd, fields, values) + OrderBy(orderBy) + (top > 0 ? " LIMIT " + top : "");
                return Fill(cmd);
            }
        }

        #endregion

        #region Typed members

        /// <summary>
        /// The key argument is not read by any read member, only by writes.
        /// </summary>
        public static ArrayList GetTypedByCriteriaSpecific(string key, Type t, string fields, string values, string orderBy = "", string prefix = "pal_", bool central = false)
        {
            return ToObjects(t, Select(t, fields, values, orderBy, prefix, 0, central));
        }

        public static DataTable GetTypedByCriteriaSpecificTable(string key, Type t, string fields, string values, string orderBy = "", string prefix = "pal_", bool central = false)
        {
            return Select(t, fields, values, orderBy, prefix, 0, central);
        }

        public static DataTable GetTypedByCriteriaSpecificTableTop(string key, Type t, string fields, string values, string orderBy, int top, string prefix = "pal_", bool central = false)
        {
            return Select(t, fields, values, orderBy, prefix, top, central);
        }

        public static ArrayList GetTypedCollection(string key, Type t, string orderBy = "", string prefix = "pal_", bool central = false)
        {
            // Empty criteria select the whole table.
            return ToObjects(t, Select(t, "", "", orderBy, prefix, 0, central));
        }

        public static bool VerifyExists(string key, Type t, string fields, string values, string orderBy = "", string prefix = "pal_", bool central = false)
        {
            // LIMIT 1 fetches at most one row.
            return Select(t, fields, values, orderBy, prefix, 1, central).Rows.Count > 0;
        }

        /// <summary>Inserts the object; returns the new key value.</summary>
        public static int SaveTyped(string key, Type t, object obj, string prefix = "pal_", bool central = false)
        {
            string table = TableName(t, prefix);
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = connection.CreateCommand())
            {
                // The key is matched among the mapped properties ignoring case; a key that is no
                // column is never inserted.
                List<PropertyInfo> props = MappedProperties(connection, t, table);
                PropertyInfo keyProp = props.FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
                object keyValue = keyProp == null ? null : keyProp.GetValue(obj);
                // A key of 0, or null (ToInt64 of null is 0), is left out so the database assigns
                // it. A non-zero key is inserted as given.
                if (keyProp != null && Convert.ToInt64(keyValue) == 0) props.Remove(keyProp);
                for (int i = 0; i < props.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + i, ToDbValue(props[i].GetValue(obj)));
                cmd.CommandText = "INSERT INTO `" + table + "` (" + string.Join(",", props.Select(p => "`" + p.Name + "`")) + ") VALUES ("
                    + string.Join(",", props.Select((p, i) => "@p" + i)) + ")";
                cmd.ExecuteNonQuery();
                // A key inserted as given is returned as is, otherwise the new auto id, cast to
                // int.
                return props.Contains(keyProp) ? Convert.ToInt32(keyValue) : (int)cmd.LastInsertedId;
            }
        }

        public static bool UpdateTyped(string key, string keyValue, Type t, object obj, string prefix = "pal_", bool central = false)
        {
            string table = TableName(t, prefix);
            using (MySqlConnection connection = OpenConnection(central))
                return Update(connection, key, keyValue, t, obj, table) > 0;
        }

        private static int Update(MySqlConnection connection, string key, string keyValue, Type t, object obj, string table)
        {
            using (MySqlCommand cmd = connection.CreateCommand())
            {
                // The key may be a comma list of columns. Key columns are kept out of SET and
                // matched in WHERE, paired with keyValue by BuildWhere. For example, key "recId"
                // with "42" gives UPDATE … SET … WHERE `recId` = @c0. The @p and @c names never
                // clash.
                HashSet<string> keys = new HashSet<string>(key.Split(',').Select(k => k.Trim()), StringComparer.OrdinalIgnoreCase);
                List<PropertyInfo> props = MappedProperties(connection, t, table).Where(p => !keys.Contains(p.Name)).ToList();
                for (int i = 0; i < props.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + i, ToDbValue(props[i].GetValue(obj)));
                cmd.CommandText = "UPDATE `" + table + "` SET " + string.Join(",", props.Select((p, i) => "`" + p.Name + "`=@p" + i)) + BuildWhere(cmd, key, keyValue);
                // The connection reports rows matched, not rows changed, so rewriting the same values still succeeds.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the rows whose key (a criteria pair, so it may name several columns) matches; true when the delete ran, also
        /// when no row matched (the field controls replace an item's rows by deleting them first, which finds none the first time).
        /// </summary>
        public static bool DeleteTyped(string key, string keyValue, Type t, string prefix = "pal_", bool central = false)
        {
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM `" + TableName(t, prefix) + "`" + BuildWhere(cmd, key, keyValue);
                // ExecuteNonQuery returns a count of 0 or more, so this is true unless the delete
                // throws.
                return cmd.ExecuteNonQuery() >= 0;
            }
        }

        /// <summary>Updates each item by its key and inserts the items whose key is 0.</summary>
        public static bool UpdateTypedCollection(string key, Type t, ArrayList items, string prefix = "pal_", bool central = false)
        {
            // The key is found on the type ignoring case, whether or not it is a column.
            PropertyInfo keyProp = t.GetProperty(key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            bool result = true;
            // Each item opens its own connection and no transaction spans them, so a failure
            // midway leaves earlier items written.
            foreach (object item in items)
            {
                object keyValue = keyProp.GetValue(item);
                if (Convert.ToInt64(keyValue) == 0)
                    keyProp.SetValue(item, Convert.ChangeType(SaveTyped(key, t, item, prefix, central), keyProp.PropertyType));
                else
                    result &= UpdateTyped(key, Convert.ToString(keyValue), t, item, prefix, central);
            }
            return result;
        }

        /// <summary>
        /// Runs SQL written in the code as it stands; its two-argument ISNULL becomes IFNULL. The results keep T-SQL's int
        /// types: SUM and AVG over CAST(.. as int) give an int (AVG truncated), COUNT and CAST(.. as int) an int, not a bigint.
        /// Values the SQL names as @name come in as parameters.
        /// </summary>
        public static DataTable GetCustomTypedTable(string sql, bool central = false, List<oDynamicParam> parameters = null)
        {
            // "SUM(CAST(x as int))" becomes "CAST(TRUNCATE(SUM(CAST(x as int)), 0) AS INT)", so an
            // AVG of 2.5 gives 2. The cast body may not contain "as" before its own "as int", so a
            // nested CAST is not rewritten.
            sql = Regex.Replace(sql, @"\b(SUM|AVG)\s*\((\s*CAST\s*\((?:(?!\bas\b).)*\bas\s+int\s*\))\s*\)", "CAST(TRUNCATE($1($2), 0) AS INT)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = new MySqlCommand(Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase), connection))
            {
                // Each parameter is named "@" + paramDisplayName.
                if (parameters != null)
                    foreach (oDynamicParam p in parameters)
                        cmd.Parameters.AddWithValue("@" + p.paramDisplayName, ToDbValue(p.paramObject));
                // Clone copies only the schema. A column's DataType can be changed only while its
                // table has no rows, so rows are copied in after the change. A long beyond int's
                // range then throws when its row is added.
                DataTable table = Fill(cmd), typed = table.Clone();
                foreach (DataColumn column in typed.Columns)
                    if (column.DataType == typeof(long)) column.DataType = typeof(int);
                foreach (DataRow row in table.Rows)
                    typed.Rows.Add(row.ItemArray);
                return typed;
            }
        }

        #endregion

        #region Stored procedures

        private static DataTable RunProc(string procName, List<oDynamicParam> parameters, bool central)
        {
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = new MySqlCommand(procName, connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // T-SQL parameters may have defaults, MariaDB's have none: a parameter the caller leaves out goes in as NULL.
                MySqlCommandBuilder.DeriveParameters(cmd);
                foreach (MySqlParameter p in cmd.Parameters)
                    p.Value = DBNull.Value;
                if (parameters != null)
                    foreach (oDynamicParam p in parameters)
                        if (cmd.Parameters.Contains("@" + p.paramDisplayName)) cmd.Parameters["@" + p.paramDisplayName].Value = ToDbValue(p.paramObject);
                        else cmd.Parameters.AddWithValue("@" + p.paramDisplayName, ToDbValue(p.paramObject));
                return Fill(cmd);
            }
        }

        public static DataTable GetTypedTableByProc(string key, Type t, string procName, List<oDynamicParam> parameters, string prefix = "pal_", bool central = false)
        {
            // The key, type and prefix are not read; the procedure's result table is returned
            // unchanged.
            return RunProc(procName, parameters, central);
        }

        public static ArrayList GetTypedCollectionByProc(string key, Type t, string procName, List<oDynamicParam> parameters, string prefix = "pal_", bool central = false)
        {
            // Rows become objects as in the typed reads: properties matched by column name,
            // ignoring case.
            return ToObjects(t, RunProc(procName, parameters, central));
        }

        public static DataTable SaveTypedByProc(string key, Type t, object obj, string procName, List<oDynamicParam> parameters, string prefix = "pal_", bool central = false)
        {
            // The object is not read; only the parameters reach the procedure, and its result
            // table is returned rather than a key.
            return RunProc(procName, parameters, central);
        }

        #endregion
    }
}
