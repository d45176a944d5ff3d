using System;
using System.Collections;
using System.Collections.Generic;
using MySqlConnector;

namespace framework_business
{
    /// <summary>
    /// The people of calendar events. An event's users are pal_User ids, or, when the calendar's module row links a surface
    /// (entityId), ids of that surface's items, whose name, surname, e-mail and mobile fields (the row's entity*Field ids) give the person.
    /// </summary>
    public static class xCalendar
    {
        private static oCalendarEventModule SurfaceModule(int calendarId)
        {
            foreach (oCalendarEventModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventModule), "calendarId", calendarId.ToString(), "", "pal_", false))
                return module.entityId > 0 ? module : null;
            return null;
        }

        /// <summary>The people of a comma list of ids, in its order; ids that name no one are left out.</summary>
        public static ArrayList GetUsersForCalendar(int calendarId, string users)
        {
            ArrayList list = new ArrayList();
            oCalendarEventModule module = SurfaceModule(calendarId);
            foreach (string part in (users ?? "").Split(','))
            {
                int id;
                if (!int.TryParse(part.Trim(), out id) || id <= 0) continue;
                if (module == null)
                {
                    list.AddRange(xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "recId", id.ToString(), "", "pal_", true));
                    continue;
                }
                if (!xData.VerifyExists("recId", typeof(oSurfaceItem), "recId,surfaceId", id + "," + module.entityId, "", "pal_", false)) continue;
                oUser person = new oUser { recId = id };
                foreach (oSurfaceFieldData data in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", id.ToString(), "", "pal_", false))
                {
                    if (data.surfaceFieldID == module.entityNameField) person.name = data.surfaceFieldValueChar;
                    else if (data.surfaceFieldID == module.entitySurnameField) person.surname = data.surfaceFieldValueChar;
                    else if (data.surfaceFieldID == module.entityEmailField) person.email = data.surfaceFieldValueChar;
                    else if (data.surfaceFieldID == module.entityMobileField) person.tel = data.surfaceFieldValueChar;
                }
                list.Add(person);
            }
            return list;
        }

        /// <summary>The calendar's people (at most 20) whose name, surname, e-mail or mobile holds the text: what the search boxes offer.</summary>
        public static ArrayList FindUsersForCalendar(int calendarId, string text)
        {
            oCalendarEventModule module = SurfaceModule(calendarId);
            List<string> ids = new List<string>();
            using (MySqlConnection connection = xData.OpenConnection())
            using (MySqlCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = module == null
                    ? "SELECT recId FROM pal_User WHERE isActive = 1 AND CONCAT(name, ' ', surname, ' ', email) LIKE @text ORDER BY name LIMIT 20"
                    : "SELECT DISTINCT d.surfaceItemId FROM pal_SurfaceFieldData d JOIN pal_SurfaceItem i ON i.recId = d.surfaceItemId"
                        + " WHERE i.surfaceId = @surface AND d.surfaceFieldID IN (@name, @surname, @email, @mobile) AND d.surfaceFieldValueChar LIKE @text LIMIT 20";
                cmd.Parameters.AddWithValue("@text", "%" + (text ?? "").Trim() + "%");
                if (module != null)
                {
                    cmd.Parameters.AddWithValue("@surface", module.entityId);
                    cmd.Parameters.AddWithValue("@name", module.entityNameField);
                    cmd.Parameters.AddWithValue("@surname", module.entitySurnameField);
                    cmd.Parameters.AddWithValue("@email", module.entityEmailField);
                    cmd.Parameters.AddWithValue("@mobile", module.entityMobileField);
                }
                using (MySqlDataReader reader = cmd.ExecuteReader())
                    while (reader.Read()) ids.Add(Convert.ToString(reader.GetValue(0)));
            }
            return GetUsersForCalendar(calendarId, string.Join(",", ids));
        }
    }
}

