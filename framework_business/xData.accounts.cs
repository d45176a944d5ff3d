using System;
using MySqlConnector;

namespace framework_business
{
    public static partial class xData
    {
        /// <summary>
        /// The next line sequence of a patient's or contact's surface item on a day: one more than the highest
        /// sequence of its account and sales lines dated that day.
        /// </summary>
        public static int GetNextSequence(DateTime date, int surfaceItemId, bool central = false)
        {
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = new MySqlCommand("SELECT IFNULL(MAX(s), 0) + 1 FROM (SELECT `sequence` s FROM `pal_Account` WHERE `surfaceItemId`=@item AND DATE(`dateOfService`)=@day"
                + " UNION ALL SELECT `sequence` FROM `pal_Sales` WHERE `surfaceItemId`=@item AND DATE(`dateOfService`)=@day) dayLines", connection))
            {
                cmd.Parameters.AddWithValue("@item", surfaceItemId);
                cmd.Parameters.AddWithValue("@day", date.Date);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }
}
