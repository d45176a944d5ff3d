using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace framework_business
{
    /// <summary>Debtor accounts of patients: the account of a patient's surface item, statements.</summary>
    public static partial class xDebtors
    {
        /// <summary>
        /// Builds the account a patient's enquiry works on: a new account for the surface item, with the
        /// patient's profile copied from the item's field values whose field names are the account's property names.
        /// </summary>
        public static oAccount SetAccountItem(int surfaceItemId, int surfaceId, oUser user)
        {
            oAccount account = new oAccount { surfaceItemId = surfaceItemId, userId = user == null ? 0 : user.recId, isVisible = true };
            Dictionary<int, PropertyInfo> fields = new Dictionary<int, PropertyInfo>();
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", surfaceId.ToString(), "", "pal_", false))
            {
                PropertyInfo p = typeof(oAccount).GetProperty(field.surfaceFieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p != null && p.Name != "recId" && p.Name != "surfaceItemId") fields[field.recId] = p;
            }
            foreach (oSurfaceFieldData data in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", surfaceItemId.ToString(), "", "pal_", false))
            {
                PropertyInfo p;
                if (!fields.TryGetValue(data.surfaceFieldID, out p)) continue;
                if (p.PropertyType == typeof(DateTime)) p.SetValue(account, data.surfaceFieldValueDate);
                else if (p.PropertyType == typeof(bool)) p.SetValue(account, data.surfaceFieldValueBool);
                else if (p.PropertyType == typeof(string)) p.SetValue(account, data.surfaceFieldValueChar);
                else p.SetValue(account, Convert.ChangeType(data.surfaceFieldValueChar == "" ? "0" : data.surfaceFieldValueChar, p.PropertyType, CultureInfo.InvariantCulture));
            }
            return account;
        }
    }
}
