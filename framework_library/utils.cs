/*
 * Helpers shared by the screens: they work on the current request's session, on text typed into
 * date and number boxes, and on objects and DataTables through reflection. ConvertListToDataTable
 * and ConvertDataTableToList mirror each other. The first builds one column per public property of
 * the list's first item. The second fills writable properties from the columns of the same name,
 * so a list can go to a table and back by property name. Outside a request that has a session,
 * verifySession answers false and disposeSession does nothing.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Web;

namespace framework_library
{
    /// <summary>
    /// Shared helpers of the screens: session, formatting, files and conversions.
    /// </summary>
    public static partial class utils
    {
        /// <summary>Whole years, months and days between two dates (FormatAge).</summary>
        public class Age
        {
            public int years;
            public int months;
            public int days;
        }

        public static bool verifySession(string key)
        {
            return HttpContext.Current != null && HttpContext.Current.Session != null && HttpContext.Current.Session[key] != null;
        }

        public static void disposeSession(string key)
        {
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
                HttpContext.Current.Session.Remove(key);
        }

        #region Formatting

        /// <summary>A date typed as dd/MM/yyyy (the screens' date boxes).</summary>
        public static DateTime formatStringToDate(string value)
        {
            // After trimming, the day must come first in one of the two patterns, with one- or
            // two-digit day and month; any other text throws FormatException.
            return DateTime.ParseExact(value.Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>The date as yyyy-MM-dd HH:mm:ss: read by people and compared correctly inside SQL quotes.</summary>
        public static string fixDate(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string fixDate(string value)
        {
            DateTime date;
            // Text that does not parse in the current culture comes back unchanged, so callers can
            // get the original text rather than the fixed format.
            return DateTime.TryParse(value, out date) ? fixDate(date) : value;
        }

        /// <summary>A number as text with two decimals ("1,234.50"); grouped = false leaves out the thousands separator ("1234.50").</summary>
        public static string returnFormattedDecimal(this string value, bool grouped = true)
        {
            decimal number;
            // A failed parse leaves number at 0, so empty or non-numeric text gives "0.00" rather
            // than an error.
            decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out number);
            return number.ToString(grouped ? "#,##0.00" : "0.00");
        }

        /// <summary>Keeps letters, digits and spaces only.</summary>
        public static string stripCharacters(string value)
        {
            return Regex.Replace(value ?? "", "[^A-Za-z0-9 ]", "");
        }

        public static bool validateEmail(string email)
        {
            // The address needs one @, no spaces, semicolons or commas, and a dot in the domain
            // followed by a last part without dots, so a list of several addresses is rejected.
            return Regex.IsMatch(email ?? "", @"^[^@\s;,]+@[^@\s;,]+\.[^@\s;,.]+$");
        }

        public static string RandomString(int length, bool lowerCase)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Seeding from a new Guid's hash gives calls made in quick succession different
            // sequences, where a time-based seed could repeat one.
            Random random = new Random(Guid.NewGuid().GetHashCode());
            string result = new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
            return lowerCase ? result.ToLowerInvariant() : result;
        }

        public static Age FormatAge(DateTime from, DateTime to)
        {
            Age age = new Age { years = to.Year - from.Year };
            // Example: if to falls five days before the tenth anniversary of from, the year
            // difference of 10 is cut back to 9.
            if (from.AddYears(age.years) > to)
                age.years--;
            DateTime anchor = from.AddYears(age.years);
            // Months are counted from the last whole-year anniversary until one more month would
            // pass to, and days are the rest. With to two months and three days past the
            // anniversary, months ends at 2 and days at 3.
            while (anchor.AddMonths(age.months + 1) <= to)
                age.months++;
            age.days = (to - anchor.AddMonths(age.months)).Days;
            return age;
        }

        #endregion

        #region Objects and tables

        /// <summary>A deep copy of a [Serializable] object.</summary>
        public static object CloneObject(object source)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Serialize throws unless source and every object it reaches are marked
                // [Serializable].
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>One column per public property of the items, one row per item.</summary>
        public static DataTable ConvertListToDataTable(ArrayList list)
        {
            DataTable dt = new DataTable();
            if (list.Count == 0)
                return dt;
            // Column types come from the first item alone. Nullable properties become columns of
            // the underlying type, and null values are stored as DBNull.
            PropertyInfo[] properties = list[0].GetType().GetProperties();
            foreach (PropertyInfo p in properties)
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            foreach (object item in list)
                dt.Rows.Add(properties.Select(p => p.GetValue(item, null) ?? DBNull.Value).ToArray());
            return dt;
        }

        /// <summary>One object of type t per row; properties are filled from the columns of the same name.</summary>
        public static ArrayList ConvertDataTableToList(DataTable dt, Type t)
        {
            ArrayList list = new ArrayList();
            // Only properties that have a setter and a matching column are filled; every other
            // property keeps its constructed default.
            PropertyInfo[] properties = t.GetProperties().Where(p => p.CanWrite && dt.Columns.Contains(p.Name)).ToArray();
            foreach (DataRow row in dt.Rows)
            {
                object item = Activator.CreateInstance(t);
                foreach (PropertyInfo p in properties)
                {
                    object value = row[p.Name];
                    // A DBNull leaves the property at its default instead of going through
                    // conversion.
                    if (value == DBNull.Value)
                        continue;
                    Type target = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    // Enums are built from the column's number, and bool text counts "1" or "true"
                    // in any case as true. Any other value of the wrong type is converted with the
                    // invariant culture, so "1.5" reads as one and a half.
                    if (target.IsEnum)
                        value = Enum.ToObject(target, Convert.ToInt32(value));
                    else if (target == typeof(bool) && value is string)
                        value = (string)value == "1" || ((string)value).Equals("true", StringComparison.OrdinalIgnoreCase);
                    else if (!target.IsInstanceOfType(value))
                        value = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    p.SetValue(item, value, null);
                }
                list.Add(item);
            }
            return list;
        }

        public static DataTable ChangeDataTableColumnZerosToNull(DataTable dt, string columnName)
        {
            DataColumn column = dt.Columns[columnName];
            // A loaded column can be read-only or refuse nulls, and the DBNull assignment below
            // would then throw, so both settings are relaxed first.
            column.ReadOnly = false;
            column.AllowDBNull = true;
            foreach (DataRow row in dt.Rows)
                if (row[column] != DBNull.Value && Convert.ToDecimal(row[column]) == 0)
                    row[column] = DBNull.Value;
            return dt;
        }

        #endregion
    }
}
