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

        /// <summary>The balance of a patient's account: the sum of its visible lines (billings and debits less payments and credits).</summary>
        public static decimal GetAccountBalance(int surfaceItemId, bool central = false)
        {
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = new MySqlCommand("SELECT IFNULL(SUM(`amount`), 0) FROM `pal_Account` WHERE `surfaceItemId`=@item AND `isVisible`=1", connection))
            {
                cmd.Parameters.AddWithValue("@item", surfaceItemId);
                return Convert.ToDecimal(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// The invoice a billing line belongs to: the invoice of the patient's billings of that day, place of service and
        /// primary diagnosis (one encounter), or else the next invoice number of all accounts.
        /// </summary>
        public static int GetInvoiceNo(DateTime date, int surfaceItemId, int placeOfService, string icd1, bool central = false)
        {
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = new MySqlCommand("SELECT IFNULL((SELECT MAX(`invoiceNo`) FROM `pal_Account` WHERE `surfaceItemId`=@item AND DATE(`dateOfService`)=@day AND `placeOfService`=@site"
                + " AND `icd1`=@icd AND `procedureType`='TI' AND `invoiceNo`>0), (SELECT IFNULL(MAX(`invoiceNo`), 0) + 1 FROM `pal_Account`))", connection))
            {
                cmd.Parameters.AddWithValue("@item", surfaceItemId);
                cmd.Parameters.AddWithValue("@day", date.Date);
                cmd.Parameters.AddWithValue("@site", placeOfService);
                cmd.Parameters.AddWithValue("@icd", icd1 ?? "");
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }
}
