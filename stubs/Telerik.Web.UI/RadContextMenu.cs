// Stands in for the Telerik RadContextMenu, RadSchedulerContextMenu and RadMenuItem: a tree of items (text, value,
// visibility, sub-items) declared in markup or built in code and kept in ViewState. A menu renders nothing itself: the
// scheduler shows its context menus as drop-down lists at the appointments and in its header, and raises their item events.
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadMenuItem
    {
        private readonly RadMenuItemCollection items = new RadMenuItemCollection();

        public string Text { get; set; } = "";
        public string Value { get; set; } = "";
        public bool Visible { get; set; } = true;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadMenuItemCollection Items { get { return items; } }
    }

    public class RadMenuItemCollection : List<RadMenuItem>
    {
    }

    [ParseChildren(true)]
    public class RadContextMenu : Control
    {
        private readonly RadMenuItemCollection items = new RadMenuItemCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadMenuItemCollection Items { get { return items; } }

        /// <summary>The item at a dotted index path ("2.0" is the first sub-item of the third item), or null.</summary>
        public RadMenuItem FindItemByPath(string path)
        {
            RadMenuItemCollection level = items;
            RadMenuItem item = null;
            foreach (string part in path.Split('.'))
            {
                int index;
                if (!int.TryParse(part, out index) || index < 0 || index >= level.Count) return null;
                item = level[index];
                level = item.Items;
            }
            return item;
        }

        private static object[] Save(RadMenuItemCollection list)
        {
            return list.Select(i => (object)new object[] { i.Text, i.Value, i.Visible, Save(i.Items) }).ToArray();
        }

        private static void Load(RadMenuItemCollection list, object[] state)
        {
            list.Clear();
            foreach (object[] s in state)
            {
                RadMenuItem item = new RadMenuItem { Text = (string)s[0], Value = (string)s[1], Visible = (bool)s[2] };
                Load(item.Items, (object[])s[3]);
                list.Add(item);
            }
        }

        protected override object SaveViewState() { return Save(items); }

        protected override void LoadViewState(object savedState)
        {
            if (savedState != null) Load(items, (object[])savedState);
        }

        protected override void Render(HtmlTextWriter writer) { }
    }

    public class RadSchedulerContextMenu : RadContextMenu
    {
    }
}
