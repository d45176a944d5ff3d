using System;
using MySqlConnector;

namespace framework_business
{
    public static partial class xData
    {
        /// <summary>
        /// The next number of a sales document series: one past the highest number stored for that item type, or the
        /// active setup's next number of the series when that is higher (so the setup sets where a series starts).
        /// </summary>
        private static int GetNextNoSales(string itemType, string numberColumn, string setupColumn, bool central)
        {
            using (MySqlConnection connection = OpenConnection(central))
            using (MySqlCommand cmd = new MySqlCommand("SELECT GREATEST(IFNULL(MAX(`" + numberColumn + "`), 0) + 1, IFNULL((SELECT MAX(`" + setupColumn
                + "`) FROM `pal_Setup` WHERE `isActive`=1), 0)) FROM `pal_Sales` WHERE `itemType`=@type", connection))
            {
                cmd.Parameters.AddWithValue("@type", itemType);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>The next invoice ("TI") or credit note ("CN") number.</summary>
        public static int GetInvoiceNoSales(string type, bool central = false)
        {
            return GetNextNoSales(type, "invoiceNo", type == "CN" ? "saleCRNNextNum" : "saleINVNextNum", central);
        }

        public static int GetQuoteNoSales(bool central = false)
        {
            return GetNextNoSales("QT", "invoiceNo", "saleQTENextNum", central);
        }

        /// <summary>The next receipt number.</summary>
        public static int GetNextRecNoSales(bool central = false)
        {
            return GetNextNoSales("PM", "receiptNo", "saleRCTNextNum", central);
        }
    }
}
