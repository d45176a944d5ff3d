// Stands in for the Telerik RadScheduler and its parts (Appointment, resources, time slots, the advanced insert/edit
// form, the event arguments). Appointments are bound from DataSource by the Data*Field names; a recurring one is expanded
// from its RecurrenceRule (its exceptions left out) into occurrences with ids "{id}_{n}". The selected view (day, multi-day,
// week, month, timeline or agenda) is rendered as plain HTML, split into one section per resource when GroupBy names a
// resource type. Every action posts back to the scheduler with an argument "verb|...", from which it raises the server event:
//   insert|start|end|resourceKey         opens the advanced insert form (FormCreating, FormCreated)
//   edit|id, editseries|id               opens the advanced edit form; an occurrence opens as a new exception (ID null, RecurrenceParentID = series)
//   move|id|start|end|resourceKey        AppointmentUpdate with the moved/resized copy (an empty start or end keeps it / the duration)
//   delete|id, deleteseries|id           AppointmentDelete, or OccurrenceDelete for one occurrence
//   amenu|id|itemPath, tmenu|itemPath|start   the appointment / time-slot context menu items (Command* values are the built-in edit and delete)
//   nav|prev, nav|next, nav|today, nav|view|WeekView, nav|date|yyyy-MM-dd   NavigationComplete
// Buttons of the form bubble the commands Insert, Update and Cancel (AppointmentInsert, AppointmentUpdate,
// AppointmentCancelingEdit), which close it. The bound appointments, the resources and the open form are kept in ViewState,
// so a postback that does not rebind still shows and finds them; FormCreated is raised again on each postback while the form is open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum SchedulerViewType
    {
        DayView,
        WeekView,
        MonthView,
        TimelineView,
        MultiDayView,
        AgendaView
    }

    public enum SchedulerFormMode
    {
        Hidden,
        AdvancedInsert,
        AdvancedEdit
    }

    public class Resource
    {
        public Resource(string type, object key, string text) { Type = type; Key = key; Text = text; }
        public string Type { get; private set; }
        public object Key { get; private set; }
        public string Text { get; private set; }
    }

    public class ResourceCollection : List<Resource>
    {
    }

    public class ResourceType
    {
        public string Name { get; set; }
        public string ForeignKeyField { get; set; }
        public string KeyField { get; set; }
        public string TextField { get; set; }
        public object DataSource { get; set; }
    }

    public class ResourceTypeCollection : List<ResourceType>
    {
    }

    public class Appointment
    {
        public object ID { get; set; }
        public object RecurrenceParentID { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; } = "";
        public string RecurrenceRule { get; set; } = "";
        public Color BorderColor { get; set; }
        public bool Visible { get; set; } = true;
        public List<string> DomElements { get; } = new List<string>();
        public ResourceCollection Resources { get; } = new ResourceCollection();
        public RadScheduler Owner { get; set; }
        internal bool IsOccurrence { get; set; }

        internal Appointment Copy(object id, DateTime start, DateTime end)
        {
            Appointment a = new Appointment { ID = id, RecurrenceParentID = RecurrenceParentID, Start = start, End = end, Subject = Subject, RecurrenceRule = RecurrenceRule, BorderColor = BorderColor, Owner = Owner };
            a.Resources.AddRange(Resources);
            return a;
        }
    }

    public class AppointmentCollection : List<Appointment>
    {
        public Appointment FindByID(object id)
        {
            return Find(a => a.ID != null && a.ID.ToString() == Convert.ToString(id, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>A cell of a view: the time it covers and the resource of its section.</summary>
    public class TimeSlot
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public Resource Resource { get; set; }
        public string CssClass { get; set; } = "";
    }

    public class AgendaViewSettings
    {
        private readonly StateBag state;
        internal AgendaViewSettings(StateBag state) { this.state = state; }
        public int NumberOfDays { get { return (int)(state["agendaDays"] ?? 7); } set { state["agendaDays"] = value; } }
        public Unit DateColumnWidth { get { return (Unit)(state["agendaDateWidth"] ?? Unit.Empty); } set { state["agendaDateWidth"] = value; } }
        public Unit TimeColumnWidth { get { return (Unit)(state["agendaTimeWidth"] ?? Unit.Empty); } set { state["agendaTimeWidth"] = value; } }
    }

    public class SchedulerFormContainer : Control, INamingContainer
    {
        public SchedulerFormMode Mode { get; internal set; }
        public Appointment Appointment { get; internal set; }
    }

    public class SchedulerAppointmentContainer : Control, INamingContainer, IDataItemContainer
    {
        public Appointment Appointment { get; internal set; }
        public object DataItem { get { return Appointment; } }
        public int DataItemIndex { get; internal set; }
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    public class ResourceHeaderContainer : Control, INamingContainer, IDataItemContainer
    {
        public Resource Resource { get; internal set; }
        public object DataItem { get { return Resource; } }
        public int DataItemIndex { get; internal set; }
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    /// <summary>The calendar keeps one in session and never uses it.</summary>
    public class XmlSchedulerProvider
    {
    }

    #region Event arguments

    public class SchedulerCancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public Appointment Appointment { get; protected set; }
    }

    public class SchedulerEventArgs : SchedulerCancelEventArgs { public SchedulerEventArgs(Appointment a) { Appointment = a; } }
    public class AppointmentInsertEventArgs : SchedulerCancelEventArgs { public AppointmentInsertEventArgs(Appointment a) { Appointment = a; } }
    public class AppointmentDeleteEventArgs : SchedulerCancelEventArgs { public AppointmentDeleteEventArgs(Appointment a) { Appointment = a; } }
    public class AppointmentCancelingEditEventArgs : SchedulerCancelEventArgs { public AppointmentCancelingEditEventArgs(Appointment a) { Appointment = a; } }

    public class AppointmentUpdateEventArgs : SchedulerCancelEventArgs
    {
        public AppointmentUpdateEventArgs(Appointment a, Appointment modified) { Appointment = a; ModifiedAppointment = modified; }
        public Appointment ModifiedAppointment { get; private set; }
    }

    public class OccurrenceDeleteEventArgs : SchedulerCancelEventArgs
    {
        public OccurrenceDeleteEventArgs(Appointment master, Appointment occurrence) { Appointment = master; OccurrenceAppointment = occurrence; }
        public Appointment OccurrenceAppointment { get; private set; }
    }

    public class SchedulerFormCreatingEventArgs : SchedulerCancelEventArgs
    {
        public SchedulerFormCreatingEventArgs(SchedulerFormMode mode, Appointment a) { Mode = mode; Appointment = a; }
        public SchedulerFormMode Mode { get; private set; }
    }

    public class SchedulerFormCreatedEventArgs : SchedulerCancelEventArgs
    {
        public SchedulerFormCreatedEventArgs(SchedulerFormContainer container) { Container = container; Appointment = container.Appointment; }
        public SchedulerFormContainer Container { get; private set; }
    }

    public class AppointmentCreatedEventArgs : SchedulerCancelEventArgs
    {
        public AppointmentCreatedEventArgs(Appointment a, SchedulerAppointmentContainer container) { Appointment = a; Container = container; }
        public SchedulerAppointmentContainer Container { get; private set; }
    }

    public class AppointmentCommandEventArgs : SchedulerCancelEventArgs
    {
        public AppointmentCommandEventArgs(Appointment a, CommandEventArgs command) { Appointment = a; CommandName = command.CommandName; CommandArgument = command.CommandArgument; }
        public string CommandName { get; private set; }
        public object CommandArgument { get; private set; }
    }

    public class AppointmentContextMenuItemClickedEventArgs : SchedulerCancelEventArgs
    {
        public AppointmentContextMenuItemClickedEventArgs(Appointment a, RadMenuItem item) { Appointment = a; MenuItem = item; }
        public RadMenuItem MenuItem { get; private set; }
    }

    public class TimeSlotContextMenuItemClickingEventArgs : SchedulerCancelEventArgs
    {
        public TimeSlotContextMenuItemClickingEventArgs(RadMenuItem item, TimeSlot slot) { MenuItem = item; TimeSlot = slot; }
        public RadMenuItem MenuItem { get; private set; }
        public TimeSlot TimeSlot { get; private set; }
    }

    public class TimeSlotCreatedEventArgs : EventArgs
    {
        public TimeSlotCreatedEventArgs(TimeSlot slot) { TimeSlot = slot; }
        public TimeSlot TimeSlot { get; private set; }
    }

    public class ResourceHeaderCreatedEventArgs : EventArgs
    {
        public ResourceHeaderCreatedEventArgs(ResourceHeaderContainer container) { Container = container; }
        public ResourceHeaderContainer Container { get; private set; }
    }

    public class SchedulerNavigationCompleteEventArgs : EventArgs
    {
    }

    public delegate void SchedulerFormCreatedEventHandler(object sender, SchedulerFormCreatedEventArgs e);
    public delegate void SchedulerFormCreatingEventHandler(object sender, SchedulerFormCreatingEventArgs e);
    public delegate void AppointmentInsertEventHandler(object sender, AppointmentInsertEventArgs e);
    public delegate void AppointmentUpdateEventHandler(object sender, AppointmentUpdateEventArgs e);
    public delegate void AppointmentDeleteEventHandler(object sender, AppointmentDeleteEventArgs e);
    public delegate void OccurrenceDeleteEventHandler(object sender, OccurrenceDeleteEventArgs e);
    public delegate void AppointmentDataBoundEventHandler(object sender, SchedulerEventArgs e);
    public delegate void AppointmentCreatedEventHandler(object sender, AppointmentCreatedEventArgs e);
    public delegate void AppointmentCommandEventHandler(object sender, AppointmentCommandEventArgs e);
    public delegate void AppointmentCancelingEditEventHandler(object sender, AppointmentCancelingEditEventArgs e);
    public delegate void AppointmentContextMenuItemClickedEventHandler(object sender, AppointmentContextMenuItemClickedEventArgs e);
    public delegate void TimeSlotContextMenuItemClickingEventHandler(object sender, TimeSlotContextMenuItemClickingEventArgs e);
    public delegate void TimeSlotCreatedEventHandler(object sender, TimeSlotCreatedEventArgs e);
    public delegate void ResourceHeaderCreatedEventHandler(object sender, ResourceHeaderCreatedEventArgs e);
    public delegate void SchedulerNavigationCompleteEventHandler(object sender, SchedulerNavigationCompleteEventArgs e);

    #endregion

    [ParseChildren(true), PersistChildren(false)]
    public class RadScheduler : WebControl, INamingContainer, IPostBackEventHandler
    {
        private const string Stamp = "yyyyMMddHHmm";
        private readonly ResourceTypeCollection resourceTypes = new ResourceTypeCollection();
        private readonly List<RadSchedulerContextMenu> appointmentMenus = new List<RadSchedulerContextMenu>();
        private readonly List<RadSchedulerContextMenu> timeSlotMenus = new List<RadSchedulerContextMenu>();
        private SchedulerFormContainer form;
        private Control view;
        private List<object> parts = new List<object>();

        public event SchedulerFormCreatedEventHandler FormCreated;
        public event SchedulerFormCreatingEventHandler FormCreating;
        public event AppointmentInsertEventHandler AppointmentInsert;
        public event AppointmentUpdateEventHandler AppointmentUpdate;
        public event AppointmentDeleteEventHandler AppointmentDelete;
        public event OccurrenceDeleteEventHandler OccurrenceDelete;
        public event AppointmentDataBoundEventHandler AppointmentDataBound;
        public event AppointmentCreatedEventHandler AppointmentCreated;
        public event AppointmentCommandEventHandler AppointmentCommand;
        public event AppointmentCancelingEditEventHandler AppointmentCancelingEdit;
        public event AppointmentContextMenuItemClickedEventHandler AppointmentContextMenuItemClicked;
        public event TimeSlotContextMenuItemClickingEventHandler TimeSlotContextMenuItemClicking;
        public event TimeSlotCreatedEventHandler TimeSlotCreated;
        public event ResourceHeaderCreatedEventHandler ResourceHeaderCreated;
        public event SchedulerNavigationCompleteEventHandler NavigationComplete;
        public event EventHandler DataBound;

        public RadScheduler() { AgendaView = new AgendaViewSettings(ViewState); }

        #region Properties

        private T Get<T>(string key, T fallback) { object v = ViewState[key]; return v == null ? fallback : (T)v; }

        public string DataKeyField { get { return Get("DataKeyField", ""); } set { ViewState["DataKeyField"] = value; } }
        public string DataSubjectField { get { return Get("DataSubjectField", ""); } set { ViewState["DataSubjectField"] = value; } }
        public string DataStartField { get { return Get("DataStartField", ""); } set { ViewState["DataStartField"] = value; } }
        public string DataEndField { get { return Get("DataEndField", ""); } set { ViewState["DataEndField"] = value; } }
        public string DataRecurrenceField { get { return Get("DataRecurrenceField", ""); } set { ViewState["DataRecurrenceField"] = value; } }
        public string DataRecurrenceParentKeyField { get { return Get("DataRecurrenceParentKeyField", ""); } set { ViewState["DataRecurrenceParentKeyField"] = value; } }
        public SchedulerViewType SelectedView { get { return Get("SelectedView", SchedulerViewType.DayView); } set { ViewState["SelectedView"] = value; } }
        public DateTime SelectedDate { get { return Get("SelectedDate", DateTime.Today); } set { ViewState["SelectedDate"] = value.Date; } }
        public int MinutesPerRow { get { return Get("MinutesPerRow", 30); } set { ViewState["MinutesPerRow"] = value; } }
        public int NumberOfHoveredRows { get { return Get("NumberOfHoveredRows", 2); } set { ViewState["NumberOfHoveredRows"] = value; } }
        public DayOfWeek FirstDayOfWeek { get { return Get("FirstDayOfWeek", DayOfWeek.Sunday); } set { ViewState["FirstDayOfWeek"] = value; } }
        public bool ShowHeader { get { return Get("ShowHeader", true); } set { ViewState["ShowHeader"] = value; } }
        public bool EnableDatePicker { get { return Get("EnableDatePicker", true); } set { ViewState["EnableDatePicker"] = value; } }
        public bool AllowInsert { get { return Get("AllowInsert", true); } set { ViewState["AllowInsert"] = value; } }
        public bool AllowEdit { get { return Get("AllowEdit", true); } set { ViewState["AllowEdit"] = value; } }
        public bool AllowDelete { get { return Get("AllowDelete", true); } set { ViewState["AllowDelete"] = value; } }
        public bool ReadOnly { get { return Get("ReadOnly", false); } set { ViewState["ReadOnly"] = value; } }
        /// <summary>Comma list of "Date" and resource type names; appointments are grouped by the resource type it names.</summary>
        public string GroupBy { get { return Get("GroupBy", ""); } set { ViewState["GroupBy"] = value; } }
        public AgendaViewSettings AgendaView { get; private set; }
        public object DataSource { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ResourceTypeCollection ResourceTypes { get { return resourceTypes; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadSchedulerContextMenu> AppointmentContextMenus { get { return appointmentMenus; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadSchedulerContextMenu> TimeSlotContextMenus { get { return timeSlotMenus; } }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(SchedulerFormContainer)), Browsable(false)]
        public ITemplate AdvancedEditTemplate { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(SchedulerFormContainer)), Browsable(false)]
        public ITemplate AdvancedInsertTemplate { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(SchedulerAppointmentContainer)), Browsable(false)]
        public ITemplate AppointmentTemplate { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(ResourceHeaderContainer)), Browsable(false)]
        public ITemplate ResourceHeaderTemplate { get; set; }

        private int Days
        {
            get
            {
                switch (SelectedView)
                {
                    case SchedulerViewType.DayView: return 1;
                    // Fixed at four days here. The real RadScheduler takes this count from its
                    // MultiDayView settings, which this stub does not offer.
                    case SchedulerViewType.MultiDayView: return 4;
                    case SchedulerViewType.MonthView: return 42;
                    case SchedulerViewType.AgendaView: return Math.Max(1, AgendaView.NumberOfDays);
                    default: return 7;
                }
            }
        }

        private DateTime WeekStart(DateTime day) { return day.AddDays(-(((int)day.DayOfWeek - (int)FirstDayOfWeek + 7) % 7)); }

        public DateTime VisibleRangeStart
        {
            get
            {
                DateTime day = SelectedDate.Date;
                if (SelectedView == SchedulerViewType.WeekView) return WeekStart(day);
                if (SelectedView == SchedulerViewType.MonthView) return WeekStart(new DateTime(day.Year, day.Month, 1));
                return day;
            }
        }

        public DateTime VisibleRangeEnd { get { return VisibleRangeStart.AddDays(Days); } }

        /// <summary>No time-zone offset is set: times show as they are stored.</summary>
        public DateTime UtcToDisplay(DateTime value) { return value; }

        /// <summary>The appointments of the visible range: the bound ones, with each series expanded into its occurrences.</summary>
        public AppointmentCollection Appointments
        {
            get
            {
                AppointmentCollection list = new AppointmentCollection();
                DateTime from = VisibleRangeStart, to = VisibleRangeEnd;
                foreach (object[] row in Rows)
                {
                    Appointment a = Load(row);
                    RecurrenceRule rule;
                    if (a.RecurrenceParentID != null || !RecurrenceRule.TryParse(a.RecurrenceRule, out rule))
                    {
                        list.Add(a);
                        continue;
                    }
                    rule.Range.Start = a.Start;
                    int n = 0;
                    foreach (DateTime start in rule.Occurrences.TakeWhile(s => s < to))
                    {
                        Appointment o = a.Copy(a.ID + "_" + n++, start, start + (a.End - a.Start));
                        o.RecurrenceParentID = a.ID;
                        o.IsOccurrence = true;
                        if (o.End > from) list.Add(o);
                    }
                }
                return list;
            }
        }

        #endregion

        #region Data and state

        private object[] Rows { get { return (object[])ViewState["apts"] ?? new object[0]; } }
        private object[] Resources { get { return (object[])ViewState["res"] ?? new object[0]; } }

        private static object Field(object item, string field)
        {
            if (string.IsNullOrEmpty(field)) return null;
            object value = DataBinder.Eval(item, field);
            return value == DBNull.Value ? null : value;
        }

        private static IEnumerable Items(object source)
        {
            if (source is IListSource) source = ((IListSource)source).GetList();
            return source as IEnumerable ?? new object[0];
        }

        private Resource FindResource(string type, object key)
        {
            foreach (object[] r in Resources)
                if ((string)r[0] == type && Convert.ToString(r[1]) == Convert.ToString(key)) return new Resource(type, r[1], (string)r[2]);
            return null;
        }

        private Appointment Load(object[] row)
        {
            Appointment a = new Appointment { ID = row[0], Subject = (string)row[1], Start = (DateTime)row[2], End = (DateTime)row[3], RecurrenceRule = (string)row[4], RecurrenceParentID = row[5], Owner = this };
            if (row[6] != null) a.BorderColor = Color.FromArgb((int)row[6]);
            foreach (object[] key in (object[])row[7])
            {
                Resource r = FindResource((string)key[0], key[1]);
                if (r != null) a.Resources.Add(r);
            }
            return a;
        }

        /// <summary>Reads the resources and appointments from their data sources, raising AppointmentDataBound for each, then DataBound.</summary>
        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            List<object> resources = Resources.Where(r => resourceTypes.All(t => t.DataSource == null || t.Name != (string)((object[])r)[0])).ToList();
            foreach (ResourceType type in resourceTypes.Where(t => t.DataSource != null))
                foreach (object item in Items(type.DataSource))
                    resources.Add(new object[] { type.Name, Field(item, type.KeyField), Convert.ToString(Field(item, type.TextField)) });
            ViewState["res"] = resources.ToArray();
            List<object> rows = new List<object>();
            foreach (object item in Items(DataSource))
            {
                Appointment a = new Appointment
                {
                    ID = Field(item, DataKeyField), Subject = Convert.ToString(Field(item, DataSubjectField)), Start = Convert.ToDateTime(Field(item, DataStartField)),
                    End = Convert.ToDateTime(Field(item, DataEndField)), RecurrenceRule = Convert.ToString(Field(item, DataRecurrenceField)),
                    RecurrenceParentID = Field(item, DataRecurrenceParentKeyField), Owner = this
                };
                List<object> keys = new List<object>();
                foreach (ResourceType type in resourceTypes)
                {
                    object key = Field(item, type.ForeignKeyField);
                    Resource r = FindResource(type.Name, key);
                    if (r != null) a.Resources.Add(r);
                    keys.Add(new object[] { type.Name, key });
                }
                if (AppointmentDataBound != null) AppointmentDataBound(this, new SchedulerEventArgs(a));
                rows.Add(new object[] { a.ID, a.Subject, a.Start, a.End, a.RecurrenceRule, a.RecurrenceParentID, a.BorderColor.IsEmpty ? null : (object)a.BorderColor.ToArgb(), keys.ToArray() });
            }
            ViewState["apts"] = rows.ToArray();
            if (DataBound != null) DataBound(this, EventArgs.Empty);
        }

        public void Rebind() { DataBind(); }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            foreach (RadSchedulerContextMenu menu in appointmentMenus.Concat(timeSlotMenus)) Controls.Add(menu);
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            if (ViewState["form"] != null) CreateForm();
        }

        /// <summary>An open form is created again from its state on each postback (LoadViewState), and FormCreated raised here.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (form != null && FormCreated != null) FormCreated(this, new SchedulerFormCreatedEventArgs(form));
        }

        private void CreateForm()
        {
            object[] f = (object[])ViewState["form"];
            // The form's appointment is rebuilt from only the mode, ID, parent ID, times and first
            // resource kept in ViewState. Its Subject, RecurrenceRule and BorderColor are left
            // empty, whereas the real RadScheduler gives the advanced form the full appointment.
            Appointment a = new Appointment { ID = f[1], RecurrenceParentID = f[2], Start = (DateTime)f[3], End = (DateTime)f[4], Owner = this };
            if (f[5] != null) a.Resources.Add(FindResource((string)f[6], f[5]) ?? new Resource((string)f[6], f[5], ""));
            form = new SchedulerFormContainer { ID = "Form", Mode = (SchedulerFormMode)f[0], Appointment = a };
            ITemplate template = form.Mode == SchedulerFormMode.AdvancedInsert ? AdvancedInsertTemplate : AdvancedEditTemplate;
            if (template != null) template.InstantiateIn(form);
            Controls.Add(form);
        }

        private void OpenForm(SchedulerFormMode mode, Appointment a)
        {
            SchedulerFormCreatingEventArgs creating = new SchedulerFormCreatingEventArgs(mode, a);
            if (FormCreating != null) FormCreating(this, creating);
            if (creating.Cancel) return;
            CloseForm();
            Resource r = a.Resources.FirstOrDefault();
            ViewState["form"] = new object[] { (int)mode, a.ID, a.RecurrenceParentID, a.Start, a.End, r == null ? null : r.Key, r == null ? null : r.Type };
            CreateForm();
            if (FormCreated != null) FormCreated(this, new SchedulerFormCreatedEventArgs(form));
        }

        private void CloseForm()
        {
            ViewState["form"] = null;
            if (form != null) Controls.Remove(form);
            form = null;
        }

        #endregion

        #region Postbacks

        private static DateTime ParseStamp(string value) { return DateTime.ParseExact(value, Stamp, CultureInfo.InvariantCulture); }

        private Appointment Master(Appointment a)
        {
            foreach (object[] row in Rows)
                if (a.RecurrenceParentID != null && Convert.ToString(row[0]) == a.RecurrenceParentID.ToString()) return Load(row);
            return a;
        }

        private Resource ResourceOf(string key)
        {
            ResourceType type = GroupType;
            return type == null || key == "" ? null : FindResource(type.Name, key) ?? new Resource(type.Name, key, "");
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] p = (eventArgument ?? "").Split('|');
            string verb = p[0];
            bool editing = !ReadOnly && (verb == "insert" ? AllowInsert : verb.StartsWith("delete") ? AllowDelete : verb == "edit" || verb == "editseries" || verb == "move" ? AllowEdit : true);
            if (!editing) return;
            Appointment a = p.Length > 1 && verb != "insert" && verb != "nav" && verb != "tmenu" ? Appointments.FindByID(p[1]) : null;
            if (verb == "amenu" && a != null)
            {
                // Only the first appointment context menu is searched. The real RadScheduler can
                // hold several menus and picks one per appointment by its ContextMenuID.
                RadMenuItem item = appointmentMenus.Count > 0 ? appointmentMenus[0].FindItemByPath(p[2]) : null;
                if (item == null) return;
                if (item.Value == "CommandEdit" || item.Value == "CommandDelete") verb = item.Value == "CommandEdit" ? "edit" : "delete";
                else if (AppointmentContextMenuItemClicked != null) AppointmentContextMenuItemClicked(this, new AppointmentContextMenuItemClickedEventArgs(a, item));
            }
            switch (verb)
            {
                case "insert":
                    Appointment n = new Appointment { Start = ParseStamp(p[1]), End = ParseStamp(p[2]), Owner = this };
                    Resource r = ResourceOf(p.Length > 3 ? p[3] : "");
                    if (r != null) n.Resources.Add(r);
                    OpenForm(SchedulerFormMode.AdvancedInsert, n);
                    break;
                case "edit":
                    if (a == null) break;
                    if (a.IsOccurrence) a = a.Copy(null, a.Start, a.End);
                    OpenForm(SchedulerFormMode.AdvancedEdit, a);
                    break;
                case "editseries":
                    if (a != null) OpenForm(SchedulerFormMode.AdvancedEdit, Master(a));
                    break;
                case "delete":
                    if (a != null && a.IsOccurrence) { if (OccurrenceDelete != null) OccurrenceDelete(this, new OccurrenceDeleteEventArgs(Master(a), a)); }
                    else if (a != null && AppointmentDelete != null) AppointmentDelete(this, new AppointmentDeleteEventArgs(a));
                    break;
                case "deleteseries":
                    if (a != null && AppointmentDelete != null) AppointmentDelete(this, new AppointmentDeleteEventArgs(Master(a)));
                    break;
                case "move":
                    if (a == null || a.IsOccurrence) break;
                    DateTime start = p[2] != "" ? ParseStamp(p[2]) : a.Start;
                    Appointment m = a.Copy(a.ID, start, p[3] != "" ? ParseStamp(p[3]) : start + (a.End - a.Start));
                    Resource moved = ResourceOf(p.Length > 4 ? p[4] : "");
                    if (moved != null)
                    {
                        m.Resources.Clear();
                        m.Resources.Add(moved);
                    }
                    if (AppointmentUpdate != null) AppointmentUpdate(this, new AppointmentUpdateEventArgs(a, m));
                    break;
                case "tmenu":
                    RadMenuItem slotItem = timeSlotMenus.Count > 0 ? timeSlotMenus[0].FindItemByPath(p[1]) : null;
                    if (slotItem != null && TimeSlotContextMenuItemClicking != null)
                        TimeSlotContextMenuItemClicking(this, new TimeSlotContextMenuItemClickingEventArgs(slotItem, new TimeSlot { Start = ParseStamp(p[2]), End = ParseStamp(p[2]).AddMinutes(MinutesPerRow) }));
                    break;
                case "nav":
                    if (p[1] == "prev" || p[1] == "next")
                    {
                        int step = p[1] == "prev" ? -1 : 1;
                        SelectedDate = SelectedView == SchedulerViewType.MonthView ? SelectedDate.AddMonths(step) : SelectedDate.AddDays(step * Days);
                    }
                    else if (p[1] == "today") SelectedDate = DateTime.Today;
                    else if (p[1] == "view") SelectedView = (SchedulerViewType)Enum.Parse(typeof(SchedulerViewType), p[2]);
                    else if (p[1] == "date") SelectedDate = DateTime.ParseExact(p[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    if (NavigationComplete != null) NavigationComplete(this, new SchedulerNavigationCompleteEventArgs());
                    break;
            }
        }

        /// <summary>The form's buttons bubble Insert, Update and Cancel; each raises its event and closes the form.</summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs command = args as CommandEventArgs;
            if (command == null || form == null) return false;
            Appointment a = form.Appointment;
            switch (command.CommandName)
            {
                case "Insert":
                    if (AppointmentInsert != null) AppointmentInsert(this, new AppointmentInsertEventArgs(a));
                    break;
                case "Update":
                    // The modified appointment is an unchanged copy of the form's appointment, and
                    // nothing is read back from the template's controls. The real RadScheduler
                    // fills it from the form's two-way bound fields, so a handler here must read
                    // edited values from the form container itself.
                    if (AppointmentUpdate != null) AppointmentUpdate(this, new AppointmentUpdateEventArgs(a, a.Copy(a.ID, a.Start, a.End)));
                    break;
                case "Cancel":
                    if (AppointmentCancelingEdit != null) AppointmentCancelingEdit(this, new AppointmentCancelingEditEventArgs(a));
                    break;
                default:
                    if (AppointmentCommand != null) AppointmentCommand(this, new AppointmentCommandEventArgs(a, command));
                    return true;
            }
            CloseForm();
            return true;
        }

        #endregion

        #region Rendering

        private ResourceType GroupType
        {
            get { return resourceTypes.FirstOrDefault(t => GroupBy.Split(',').Any(g => g.Trim() == t.Name)); }
        }

        private string Post(string argument)
        {
            return HttpUtility.HtmlAttributeEncode("__doPostBack('" + UniqueID + "','" + HttpUtility.JavaScriptStringEncode(argument) + "')");
        }

        private void Lit(string html) { parts.Add(html); }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        /// <summary>Builds the view (raising ResourceHeaderCreated, TimeSlotCreated and AppointmentCreated) unless the form is open.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, "");
            if (view != null) Controls.Remove(view);
            view = new Control { ID = "v", EnableViewState = false };
            Controls.Add(view);
            parts = new List<object>();
            if (form != null) return;
            if (ShowHeader) BuildHeader();
            DateTime from = VisibleRangeStart, to = VisibleRangeEnd;
            List<Appointment> all = Appointments.Where(a => a.Start < to && a.End > from).OrderBy(a => a.Start).ToList();
            ResourceType type = GroupType;
            List<Resource> groups = type == null ? new List<Resource>() : Resources.Cast<object[]>().Where(r => (string)r[0] == type.Name).Select(r => new Resource(type.Name, r[1], (string)r[2])).ToList();
            if (groups.Count == 0) groups.Add(null);
            foreach (Resource group in groups)
            {
                if (group != null)
                {
                    ResourceHeaderContainer header = new ResourceHeaderContainer { ID = "h" + view.Controls.Count, Resource = group };
                    if (ResourceHeaderTemplate != null) ResourceHeaderTemplate.InstantiateIn(header);
                    else header.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(group.Text)));
                    view.Controls.Add(header);
                    header.DataBind();
                    if (ResourceHeaderCreated != null) ResourceHeaderCreated(this, new ResourceHeaderCreatedEventArgs(header));
                    Lit("<h4 class=\"rsGroupHeader\">");
                    parts.Add(header);
                    Lit("</h4>");
                }
                List<Appointment> apts = group == null ? all : all.Where(a => a.Resources.Any(r => r.Type == group.Type && Convert.ToString(r.Key) == Convert.ToString(group.Key))).ToList();
                if (SelectedView == SchedulerViewType.AgendaView) BuildAgenda(apts);
                else if (SelectedView == SchedulerViewType.MonthView || SelectedView == SchedulerViewType.TimelineView) BuildGrid(apts, group);
                else BuildDays(apts, group);
            }
        }

        private void BuildHeader()
        {
            Lit("<div class=\"rsHeader btn-toolbar\" style=\"margin-bottom:6px\"><div class=\"btn-group\">");
            Lit("<a class=\"btn btn-default btn-sm\" href=\"javascript:" + Post("nav|prev") + "\">&lsaquo;</a><a class=\"btn btn-default btn-sm\" href=\"javascript:" + Post("nav|today")
                + "\">today</a><a class=\"btn btn-default btn-sm\" href=\"javascript:" + Post("nav|next") + "\">&rsaquo;</a></div>");
            Lit("<span class=\"btn btn-link btn-sm rsRange\">" + VisibleRangeStart.ToString("dd/MM/yyyy") + " - " + VisibleRangeEnd.AddDays(-1).ToString("dd/MM/yyyy") + "</span>");
            if (EnableDatePicker) Lit("<input type=\"date\" class=\"input-sm\" value=\"" + SelectedDate.ToString("yyyy-MM-dd") + "\" onchange=\"" + Post("nav|date|").Replace("&#39;)", "&#39;+this.value)") + "\" />");
            Lit("<div class=\"btn-group pull-right\">");
            foreach (SchedulerViewType v in new[] { SchedulerViewType.DayView, SchedulerViewType.WeekView, SchedulerViewType.MonthView, SchedulerViewType.TimelineView, SchedulerViewType.AgendaView })
                Lit("<a class=\"btn btn-default btn-sm" + (v == SelectedView ? " active" : "") + "\" href=\"javascript:" + Post("nav|view|" + v) + "\">" + v.ToString().Replace("View", "") + "</a>");
            if (timeSlotMenus.Count > 0) Lit(Menu(timeSlotMenus[0].Items, "", p => "tmenu|" + p + "|" + SelectedDate.ToString(Stamp)));
            Lit("</div></div>");
        }

        /// <summary>A drop-down of the visible items (sub-items under their parent's name), each posting its argument.</summary>
        private string Menu(RadMenuItemCollection items, string path, Func<string, string> argument)
        {
            string html = path == "" ? "<span class=\"dropdown\"><a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\"><span class=\"caret\"></span></a><ul class=\"dropdown-menu\">" : "";
            for (int i = 0; i < items.Count; i++)
            {
                RadMenuItem item = items[i];
                if (!item.Visible || (item.Value == "CommandEdit" && !AllowEdit) || (item.Value == "CommandDelete" && !AllowDelete)) continue;
                string itemPath = path + i;
                html += item.Items.Count > 0 ? "<li class=\"dropdown-header\">" + HttpUtility.HtmlEncode(item.Text) + "</li>" + Menu(item.Items, itemPath + ".", argument)
                    : "<li><a href=\"javascript:" + Post(argument(itemPath)) + "\">" + HttpUtility.HtmlEncode(item.Text) + "</a></li>";
            }
            return path == "" ? html + "</ul></span>" : html;
        }

        private void AddAppointment(Appointment a)
        {
            SchedulerAppointmentContainer c = new SchedulerAppointmentContainer { ID = "a" + view.Controls.Count, Appointment = a, DataItemIndex = view.Controls.Count };
            if (AppointmentTemplate != null) AppointmentTemplate.InstantiateIn(c);
            else c.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(a.Subject)));
            view.Controls.Add(c);
            c.DataBind();
            a.DomElements.Add(c.ClientID);
            if (AppointmentCreated != null) AppointmentCreated(this, new AppointmentCreatedEventArgs(a, c));
            if (!a.Visible) return;
            string id = a.ID.ToString();
            bool edit = !ReadOnly && AllowEdit;
            Lit("<div id=\"" + c.ClientID + "\" class=\"rsApt\" style=\"border-left:4px solid " + (a.BorderColor.IsEmpty ? "#999" : ColorTranslator.ToHtml(a.BorderColor)) + ";padding-left:3px;margin:2px 0\""
                + (edit && !a.IsOccurrence ? " draggable=\"true\" ondragstart=\"event.dataTransfer.setData('text','" + HttpUtility.JavaScriptStringEncode(id) + "')\"" : "") + ">"
                + "<small>" + a.Start.ToString("HH:mm") + "</small> " + (edit ? "<a href=\"javascript:" + Post("edit|" + id) + "\">" : "<span>"));
            parts.Add(c);
            Lit((edit ? "</a>" : "</span>") + (ReadOnly || appointmentMenus.Count == 0 ? "" : Menu(appointmentMenus[0].Items, "", p => "amenu|" + id + "|" + p)));
            if (a.IsOccurrence && edit)
                Lit(" <a href=\"javascript:" + Post("editseries|" + id) + "\" title=\"edit the series\">&#8635;</a>" + (AllowDelete ? " <a href=\"javascript:" + Post("deleteseries|" + id) + "\" title=\"delete the series\">&times;</a>" : ""));
            Lit("</div>");
        }

        /// <summary>A cell: its slot raised through TimeSlotCreated, a double click inserting, a drop moving an appointment there.</summary>
        private void AddCell(DateTime start, DateTime end, Resource group, IEnumerable<Appointment> apts, string label)
        {
            TimeSlot slot = new TimeSlot { Start = start, End = end, Resource = group };
            if (TimeSlotCreated != null) TimeSlotCreated(this, new TimeSlotCreatedEventArgs(slot));
            string key = group == null ? "" : Convert.ToString(group.Key);
            Lit("<td class=\"" + HttpUtility.HtmlAttributeEncode(slot.CssClass) + "\"");
            if (!ReadOnly && AllowInsert) Lit(" ondblclick=\"" + Post("insert|" + start.ToString(Stamp) + "|" + end.ToString(Stamp) + "|" + key) + "\"");
            if (!ReadOnly && AllowEdit)
                Lit(" ondragover=\"event.preventDefault()\" ondrop=\"" + Post("move|@|" + start.ToString(Stamp) + "||" + key).Replace("|@|", "|&#39;+event.dataTransfer.getData(&#39;text&#39;)+&#39;|") + "\"");
            Lit(">" + label);
            foreach (Appointment a in apts) AddAppointment(a);
            Lit("</td>");
        }

        private static bool IsAllDay(Appointment a) { return (a.End - a.Start).TotalDays >= 1 || (a.Start.TimeOfDay == TimeSpan.Zero && a.End.TimeOfDay == TimeSpan.Zero && a.End > a.Start); }

        /// <summary>Day, multi-day and week views: a column per day, an all-day row, then a row per MinutesPerRow.</summary>
        private void BuildDays(List<Appointment> apts, Resource group)
        {
            DateTime from = VisibleRangeStart;
            int step = Math.Max(5, MinutesPerRow), first = 8 * 60, last = 18 * 60;
            List<Appointment> timed = apts.Where(a => !IsAllDay(a)).ToList();
            foreach (Appointment a in timed)
            {
                first = Math.Min(first, (int)a.Start.TimeOfDay.TotalMinutes / step * step);
                last = Math.Max(last, a.End.Date > a.Start.Date ? 24 * 60 : (int)a.End.TimeOfDay.TotalMinutes);
            }
            Lit("<table class=\"table table-bordered table-condensed rsDays\"><tr><th></th>");
            for (int d = 0; d < Days; d++) Lit("<th>" + from.AddDays(d).ToString("ddd dd/MM") + "</th>");
            Lit("</tr><tr><th>all day</th>");
            for (int d = 0; d < Days; d++)
            {
                DateTime day = from.AddDays(d);
                AddCell(day, day.AddDays(1), group, apts.Where(a => IsAllDay(a) && a.Start < day.AddDays(1) && a.End > day), "");
            }
            Lit("</tr>");
            for (int m = first; m < last; m += step)
            {
                Lit("<tr><th>" + from.AddMinutes(m).ToString("HH:mm") + "</th>");
                for (int d = 0; d < Days; d++)
                {
                    DateTime s = from.AddDays(d).AddMinutes(m), e = s.AddMinutes(step);
                    AddCell(s, e, group, timed.Where(a => a.Start >= s && a.Start < e), "");
                }
                Lit("</tr>");
            }
            Lit("</table>");
        }

        /// <summary>Month view (six weeks of days) and timeline view (a row of seven days).</summary>
        private void BuildGrid(List<Appointment> apts, Resource group)
        {
            DateTime from = VisibleRangeStart;
            bool month = SelectedView == SchedulerViewType.MonthView;
            Lit("<table class=\"table table-bordered table-condensed rs" + SelectedView + "\"><tr>");
            for (int d = 0; d < 7; d++) Lit("<th>" + from.AddDays(d).ToString(month ? "dddd" : "ddd dd/MM") + "</th>");
            Lit("</tr>");
            for (int w = 0; w < Days / 7; w++)
            {
                Lit("<tr>");
                for (int d = 0; d < 7; d++)
                {
                    DateTime day = from.AddDays(7 * w + d);
                    AddCell(day, day.AddDays(1), group, apts.Where(a => a.Start < day.AddDays(1) && a.End > day), month ? "<div class=\"rsDate\">" + day.Day + "</div>" : "");
                }
                Lit("</tr>");
            }
            Lit("</table>");
        }

        private void BuildAgenda(List<Appointment> apts)
        {
            Func<Unit, string> width = u => u.IsEmpty ? "" : " style=\"width:" + u + "\"";
            Lit("<table class=\"table table-condensed rsAgenda\"><tr><th" + width(AgendaView.DateColumnWidth) + ">Date</th><th" + width(AgendaView.TimeColumnWidth) + ">Time</th><th>Appointment</th></tr>");
            foreach (Appointment a in apts)
            {
                Lit("<tr><td>" + a.Start.ToString("ddd dd/MM/yyyy") + "</td><td>" + (IsAllDay(a) ? "all day" : a.Start.ToString("HH:mm") + " - " + a.End.ToString("HH:mm")) + "</td><td>");
                AddAppointment(a);
                Lit("</td></tr>");
            }
            Lit("</table>");
        }

        /// <summary>
        /// The real RadScheduler renders through its client-side script and web resources. This
        /// stub writes only the plain HTML tables and postback links collected in OnPreRender, or
        /// the open form alone.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (form != null)
            {
                form.RenderControl(writer);
                return;
            }
            foreach (object part in parts)
            {
                if (part is Control) ((Control)part).RenderControl(writer);
                else writer.Write((string)part);
            }
        }

        #endregion
    }
}
