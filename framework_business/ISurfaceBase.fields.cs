using System;
using System.Collections;
using System.Web.UI.WebControls;

namespace framework_business
{
    public abstract partial class ISurfaceBase
    {
        /// <summary>The session lists of rows the field controls saved before their item existed (surfaceItemId 0).</summary>
        private static readonly string[] notLinkedKeys = { "PatientDiagnosisItemsNotLinked", "PatientBookingItemsNotLinked" };

        /// <summary>Links the rows the field controls saved before the item existed to the saved item.</summary>
        private void LinkFieldRows(int itemId)
        {
            foreach (string key in notLinkedKeys)
            {
                ArrayList rows = Session[key] as ArrayList;
                if (rows == null)
                    continue;
                foreach (dynamic row in rows)
                {
                    row.surfaceItemId = itemId;
                    xData.UpdateTyped("recId", row.recId.ToString(), row.GetType(), row, "pal_", false);
                }
                Session.Remove(key);
            }
        }

        /// <summary>
        /// A field control that saved the item itself (the notes of a new item raise "SaveParentSurfaceItem" with its id):
        /// the form takes that item as its own, so its save updates it.
        /// </summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs command = args as CommandEventArgs;
            if (command == null || command.CommandName != "SaveParentSurfaceItem")
                return base.OnBubbleEvent(source, args);
            foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", command.CommandArgument.ToString(), "", "pal_", false))
            {
                SurfaceAppItem = item;
                SurfaceAppItemId = item.recId;
                IsClone = false;
            }
            return true;
        }
    }
}
