using System;
using System.Collections.Generic;
using System.Reflection;

namespace framework_business
{
    /// <summary>Actions a surface item starts in other modules.</summary>
    public static class xSurfaceCustomAction
    {
        /// <summary>
        /// A new job card for a surface item: its values are those of the item's fields whose own names (the last part of
        /// surfaceFieldName) are the task's property names (text, whole numbers or lookups, dates).
        /// </summary>
        public static oTask SetSurfaceItemJobCard(int surfaceItemId)
        {
            oTask task = new oTask();
            foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceItemId.ToString(), "", "pal_", false))
            {
                Dictionary<int, PropertyInfo> fields = new Dictionary<int, PropertyInfo>();
                foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", item.surfaceId.ToString(), "", "pal_", false))
                {
                    // The designer names a field Tab_Group_Field: the field's own name is the part after the last "_".
                    PropertyInfo p = typeof(oTask).GetProperty(field.surfaceFieldName.Substring(field.surfaceFieldName.LastIndexOf('_') + 1), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (p != null && p.Name != "recId") fields[field.recId] = p;
                }
                foreach (oSurfaceFieldData data in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", surfaceItemId.ToString(), "", "pal_", false))
                {
                    PropertyInfo p;
                    if (!fields.TryGetValue(data.surfaceFieldID, out p)) continue;
                    if (p.PropertyType == typeof(string)) p.SetValue(task, data.surfaceFieldValueChar);
                    else if (p.PropertyType == typeof(DateTime)) p.SetValue(task, data.surfaceFieldValueDate);
                    else p.SetValue(task, data.surfaceFieldValueNum != 0 ? data.surfaceFieldValueNum : data.surfaceFieldLookupID);
                }
            }
            return task;
        }
    }
}
