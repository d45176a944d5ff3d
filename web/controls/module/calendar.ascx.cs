using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Globalization;
using System.Drawing;
using System.Collections;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using framework_library;
using framework_business;

public class controls_module_calendar : System.Web.UI.UserControl, framework_business.ISurfaceControlBase
{
    protected RadScriptBlock RadScriptBlock1;
    protected Label lblCalendarHeading;
    protected HtmlGenericControl divLabel;
    protected ListBox lstEventStatuses;
    protected HtmlInputText txbSearchPatient;
    protected HiddenField hfcalendarId;
    protected HiddenField hfcalauto;
    protected Button btnPatientSearch;
    protected ListBox lstRooms;
    protected DropDownList ddCalendar;
    protected LinkButton ddCalendarOptions;
    protected LinkButton btnEditCalendar;
    protected LinkButton btnRemoveCalendar;
    protected LinkButton btnNew;
    protected HtmlGenericControl divNew;
    protected HtmlGenericControl divFilter;
    protected Panel pnlFilters;
    protected UpdatePanel upFilters;
    protected Button btnUpdate;
    protected RadSchedulerContextMenu SchedulerAppointmentContextMenu;
    protected RadSchedulerContextMenu SchedulerTimeSlotContextMenu;
    protected RadScheduler radCalendar;
    protected RadToolTipManager toolTipManager;
    protected UpdatePanel upCalendarSchedule;
    protected Label lblCalendarResult;
    protected ValidationSummary sumCalendar;
    protected TextBox txtCalendarName;
    protected RequiredFieldValidator reqCalendarName;
    protected TextBox txtCalendarDescription;
    protected TextBox txtInterval;
    protected RequiredFieldValidator reqInterval;
    protected DropDownList ddfirstDayOfWeek;
    protected DropDownList ddDefaultView;
    protected DropDownList ddSequence;
    protected Button btnLocations;
    protected Button btnStatuses;
    protected Button btnEventTypes;
    protected CheckBox chkIsActive;
    protected CheckBox chkIsDoubleBook;
    protected CheckBox chkIsAccessRestricted;
    protected DropDownList ddCalendarModules;
    protected DropDownList ddCalendarSurface;
    protected DropDownList ddCalenderNameField;
    protected DropDownList ddCalenderSurnameField;
    protected DropDownList ddCalendarEmailField;
    protected DropDownList ddCalendarMobileField;
    protected DropDownList ddBillingModule;
    protected Panel pnlSurfaceModule;
    protected UpdatePanel upSurfaceMod;
    protected RadComboBox rcbCalendarUsers;
    protected Repeater rptCalendarUsers;
    protected Panel pnlCalendarUsers;
    protected Button btnSaveCalendar;
    protected Button btnCancelCalendar;
    protected UpdatePanel upCalendarForm;
    protected controls_module_calendarEventType ucEventType;
    protected controls_module_calendarRoom ucRoom;
    protected controls_module_calendarStatus ucEventStatus;

    protected System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; } }
    protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)this.Context.ApplicationInstance; } }
    private const string ProviderSessionKey = "SchedulerContextMenuCSharp";
    private XmlSchedulerProvider Provider
    {
        get
        {
            XmlSchedulerProvider provider = (XmlSchedulerProvider)Session[ProviderSessionKey];

            // The session provider is replaced on every first load, so state kept in it lasts only
            // across postbacks of one page visit.
            if ((Session[ProviderSessionKey] == null) || (!IsPostBack))
            {
                provider = new XmlSchedulerProvider();

                Session[ProviderSessionKey] = provider;
            }

            return provider;
        }
    }

    /// <summary>
    /// Binds the calendars a user has access to to the dropdown control
    /// </summary>
    /// <returns>A Boolean value indicating success, or not, of binding the calendars</returns>
    private bool BindCalendarList()
    {
        try
        {
            /*
            * Here we are getting the calendars.
            */
            int userId = 0;
            if (utils.verifySession("user")) { userId = ((oUser)Session["user"]).recId; }

            List<oDynamicParam> paramList = new List<oDynamicParam>();
            oDynamicParam userParamId = new oDynamicParam();
            userParamId.paramDisplayName = "userId"; userParamId.paramObject = userId;
            paramList.Add(userParamId);

            ArrayList calendars = xData.GetTypedCollectionByProc("recId", typeof(oCalendar), "sp_CalendarAccess", paramList, "pal_", false);

            ddCalendar.DataSource = calendars;
            ddCalendar.DataTextField = "name";
            ddCalendar.DataValueField = "recId";
            ddCalendar.DataBind();

            if (calendars != null && calendars.Count > 0)
            {
                radCalendar.ReadOnly = false;
                return true;
            }
            else { return false; }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            return false;
        }
    }

    /// <summary>
    /// Binds a calendar events onto a given calendar created previously
    /// </summary>
    /// <param name="calendarId">The ID of the calendar who's events will be loaded</param>
    /// <param name="isPatientSearch">A flag indicating whether or not a patient search has been performed</param>
    private void BindCalendar(int calendarId, bool isPatientSearch = false, SchedulerViewType schedulerViewType = SchedulerViewType.AgendaView)
    {
        try
        {
            string locations = string.Empty;
            // Saved room filters are reapplied to the list box so the selection survives a rebind
            // of the rooms list.
            if (utils.verifySession("eventLocations"))
            {
                locations = Session["eventLocations"].ToString();
                string[] locationsList = locations.Split(char.Parse(","));
                foreach (string item in locationsList)
                {
                    foreach (ListItem listItem in lstRooms.Items)
                    {
                        if (listItem.Value == item)
                        {
                            listItem.Selected = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                //Include all by default
                var locationItems = lstRooms.Items.GetSelectedItems();
                locations = string.Join(",", locationItems.Select(x => x.Value).ToArray());
            }

            string eventStatuses = string.Empty;
            if (utils.verifySession("eventStatuses"))
            {
                eventStatuses = Session["eventStatuses"].ToString();
                string[] statusList = eventStatuses.Split(char.Parse(","));
                foreach (string item in statusList)
                {
                    foreach (ListItem listItem in lstEventStatuses.Items)
                    {
                        if (listItem.Value == item)
                        {
                            listItem.Selected = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                //Include all by default
                var statusItems = lstEventStatuses.Items.GetSelectedItems();
                eventStatuses = string.Join(",", statusItems.Select(x => x.Value).ToArray());
            }

            /*
            * Here we are getting the calendar events.
            */
            DateTime visibleCalendarStart = radCalendar.VisibleRangeStart;
            DateTime visibleCalendarEnd = radCalendar.VisibleRangeEnd;

            // The status and room lists come from session and posted values, so both are cut down
            // to whole numbers before being placed into the SQL text below. For example, "3, 7,x"
            // becomes "3,7".
            eventStatuses = SanitizeIdList(eventStatuses);
            locations = SanitizeIdList(locations);

            StringBuilder query = new StringBuilder();
            query.Append("SELECT * FROM [dbo].[pal_CalendarEvent] ");
            query.Append("Where calendarID = " + calendarId + " ");
            // A patient search drops the date bounds so that every matching event of the calendar
            // is returned, whatever the visible range.
            if (!isPatientSearch)
            {
                // The range is widened by a day on each side, and an event is loaded when it
                // overlaps it, so one that began earlier or ends later still shows. For example,
                // a visible week of 3 to 9 March asks for events starting before 11 March 00:00
                // and ending after 2 March 00:00. A recurring series that started before the
                // range is loaded too, as its later occurrences may fall in the range.
                query.Append("AND (([start] < @rangeEnd ANd [end] > @rangeStart) OR ([recurrenceRule] <> '' AND [start] < @rangeEnd))  ");
            }
            if (eventStatuses != string.Empty) { query.Append("ANd statusID IN(" + eventStatuses + ") "); }
            if (locations != string.Empty) { query.Append("AND calendarRoomId IN(" + locations + ") "); }
            // User holds the filter text from the autocomplete field; it must be a whole id of
            // the comma list, so "12" does not match a list holding "112".
            if (User != string.Empty) { query.Append("AND FIND_IN_SET(@user, Users) > 0 "); }

            List<oDynamicParam> queryParams = new List<oDynamicParam>
            {
                new oDynamicParam { paramDisplayName = "rangeStart", paramObject = visibleCalendarStart.AddDays(-1).Date },
                new oDynamicParam { paramDisplayName = "rangeEnd", paramObject = visibleCalendarEnd.AddDays(1).Date },
                new oDynamicParam { paramDisplayName = "user", paramObject = User }
            };
            DataTable calendarEvents = xData.GetCustomTypedTable(query.ToString(), false, queryParams);
            // Zero parent IDs become null so the scheduler treats those rows as masters rather
            // than as exceptions of a record with ID 0.
            calendarEvents = utils.ChangeDataTableColumnZerosToNull(calendarEvents, "recurrenceParentId");

            //Bind rooms to calendar resources
            if (locations != string.Empty)
            {
                DataTable items = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCalendarRoom), "recId", "~()" + locations.Replace(",", "|"), "", "pal_", false);
                radCalendar.ResourceTypes[0].DataSource = items;
                radCalendar.GroupBy = "Date,Location";
            }
            else { radCalendar.GroupBy = ""; }

            radCalendar.DataSource = calendarEvents;
            radCalendar.DataBind();

            //Set goto to patient default settings
            if (isPatientSearch)
            {
                radCalendar.SelectedView = schedulerViewType;
                radCalendar.SelectedDate = DateTime.Now.AddDays(-15);
                radCalendar.AgendaView.NumberOfDays = 30;
                hfcalauto.Value = null;
                txbSearchPatient.Value = "";
            }
            else { radCalendar.AgendaView.NumberOfDays = 7; }

            // The hidden field carries the chosen calendar to client script.
            hfcalendarId.Value = ddCalendar.SelectedValue;
            upFilters.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Configures the default schedule settings of a calendar from a given calendar ID
    /// </summary>
    /// <param name="calendarId">The ID of the calendar to load the default settings from</param>
    private void configureScheduleDefaults(int calendarId)
    {
        try
        {
            /*
            * Check calendar configuration for schedule of events that should be displayed
            */
            foreach (oCalendarEventModule c in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventModule), "calendarId", calendarId.ToString(), "", "pal_", false))
            {
                if (c.moduleId == pNums.Module.SURFACES.GetHashCode())
                {
                    // Indexes 3 to 6 are positional; reordering the context menu items in markup
                    // changes which items these lines show or hide.
                    SchedulerAppointmentContextMenu.Items[3].Visible = true;  //Admit
                    SchedulerAppointmentContextMenu.Items[4].Visible = true;  //Customer view
                    SchedulerAppointmentContextMenu.Items[5].Visible = true;  //Enquiry view
                    SchedulerAppointmentContextMenu.Items[6].Visible = true;  //Patient view
                }
                else
                {
                    SchedulerAppointmentContextMenu.Items[3].Visible = false;  //Admit
                    SchedulerAppointmentContextMenu.Items[4].Visible = false;  //Customer view
                    SchedulerAppointmentContextMenu.Items[5].Visible = false;  //Enquiry view
                    SchedulerAppointmentContextMenu.Items[6].Visible = false;  //Patient view
                }
            }

            /*
             * Check calendar configuration for default viers
             */
            foreach (oCalendar oCal in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendar), "recId", calendarId.ToString(), "", "pal_", false))
            {
                // Interval is the number of minutes per scheduler row; 30 gives two rows per hour.
                radCalendar.MinutesPerRow = oCal.interval;
                radCalendar.NumberOfHoveredRows = 1;
                // An unknown or empty view name leaves the view set by the caller.
                switch (oCal.defaultView.ToLower())
                {
                    case "day":
                        radCalendar.SelectedView = SchedulerViewType.DayView;
                        break;
                    case "multi-day":
                        radCalendar.SelectedView = SchedulerViewType.MultiDayView;
                        break;
                    case "week":
                        radCalendar.SelectedView = SchedulerViewType.WeekView;
                        break;
                    case "month":
                        radCalendar.SelectedView = SchedulerViewType.MonthView;
                        break;
                    case "timeline":
                        radCalendar.SelectedView = SchedulerViewType.TimelineView;
                        break;
                    case "agenda":
                        radCalendar.SelectedView = SchedulerViewType.AgendaView;
                        break;
                }
                switch (oCal.firstDayOfWeek.ToLower())
                {
                    case "sunday":
                        radCalendar.FirstDayOfWeek = System.DayOfWeek.Sunday;
                        break;
                    case "monday":
                        radCalendar.FirstDayOfWeek = System.DayOfWeek.Monday;
                        break;
                    case "tuesday":
                        radCalendar.FirstDayOfWeek = System.DayOfWeek.Tuesday;
                        break;
                    case "wednesday":
                        radCalendar.FirstDayOfWeek = System.DayOfWeek.Wednesday;
                        break;
                    case "thursday":
                        radCalendar.FirstDayOfWeek = System.DayOfWeek.Thursday;
                        break;
                    case "friday":
                        radCalendar.FirstDayOfWeek = System.DayOfWeek.Friday;
                        break;
                    case "saturday":
                        radCalendar.FirstDayOfWeek = System.DayOfWeek.Saturday;
                        break;
                }
            }

            /*
             * Populate status dropdowns into calendar context menu
             */
            ArrayList oStatusList = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarStatus), "isActive,calendarId", "1," + ddCalendar.SelectedValue, "status", "pal_", false);
            // Index 2 is the status submenu; it is emptied first so a calendar change does not add
            // to the previous calendar's statuses.
            SchedulerAppointmentContextMenu.Items[2].Items.Clear();
            // A throwaway menu is used only as a holder for building items before they are added
            // in one range.
            RadContextMenu items = new RadContextMenu();
            foreach (oCalendarStatus oStatus in oStatusList)
            {
                RadMenuItem item = new RadMenuItem();
                item.Text = oStatus.status;
                item.Value = "status:" + oStatus.recId;
                items.Items.Add(item);
            }
            SchedulerAppointmentContextMenu.Items[2].Items.AddRange(items.Items.ToArray());
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #region utilities

    /// <summary>
    /// Keeps only the numeric IDs of a comma separated list.
    /// </summary>
    /// <param name="ids">The comma separated list of IDs</param>
    /// <returns>A comma separated list holding only numeric IDs</returns>
    private static string SanitizeIdList(string ids)
    {
        List<string> safeIds = new List<string>();
        // A null list is treated as empty; empty, blank or non-numeric parts are dropped, and each
        // kept part is written back in canonical form, so " 05" becomes "5".
        foreach (string id in (ids ?? string.Empty).Split(','))
        {
            int value;
            if (int.TryParse(id.Trim(), out value)) { safeIds.Add(value.ToString()); }
        }
        return string.Join(",", safeIds.ToArray());
    }

    /// <summary>
    /// Binds the sequence range.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            // Offers sequence values 0 to 19, replacing any earlier ones.
            ddSequence.Items.Clear();
            for (int i = 0; i < 20; i++)
            { ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString())); }
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the all system users to the users combo
    /// </summary>
    /// <param name="combo">The control that users will be bound to (e.g. RadComboBox)</param>
    private void BindUsers(RadComboBox combo)
    {
        try
        {
            oSetup oSetup = new oSetup();
            // Only the first setup record is used; with none, a blank setup is kept and its code
            // goes into the filter as it is.
            foreach (oSetup mOSetup in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            { oSetup = mOSetup; break; }

            DataTable ds = new DataTable();
            ds.Columns.Add("recId");
            ds.Columns.Add("TextField");

            // Only active users sharing the setup's customer code are offered, ordered by name.
            foreach (ovUserShared item in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "isActive,customerCode", "1," + oSetup.code, "name", "pal_", false))
            {
                DataRow dr = ds.NewRow();
                dr["recId"] = item.recId;
                dr["TextField"] = item.name + " " + item.surname + " (" + item.email + ")";
                ds.Rows.Add(dr);
            }

            combo.DataSource = ds;
            combo.DataTextField = "TextField";
            combo.DataValueField = "recId";
            combo.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds a collection of users who have access to the calendar
    /// </summary>
    /// <param name="_calendarUsers">A collection of users who have access to the calendar</param>
    private void BindTempRestrictedAccessUsers(ArrayList _calendarUsers)
    {
        try
        {
            oSetup oSetup = new oSetup();
            foreach (oSetup mOSetup in xData.GetTypedCollection("recId", typeof(oSetup), "", "pal_", false))
            { oSetup = mOSetup; break; }

            ArrayList users = xData.GetTypedByCriteriaSpecific("recId", typeof(oUser), "isActive,customerCode", "1," + oSetup.code, "name", "pal_", true);

            DataTable ds = new DataTable();
            ds.Columns.Add("userId");
            ds.Columns.Add("UserEmail");

            // Keeps the order of the access list, and skips entries whose user is not an active
            // user of this customer.
            foreach (oCalendarUser calendarUser in _calendarUsers)
            {
                foreach (oUser user in users)
                {
                    if (calendarUser.userId == user.recId)
                    {
                        DataRow dr = ds.NewRow();
                        dr["userId"] = calendarUser.userId;
                        dr["UserEmail"] = user.email;
                        ds.Rows.Add(dr);
                        break;
                    }
                }
            }

            rptCalendarUsers.DataSource = ds;
            rptCalendarUsers.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds all the event statuses to a ListBox
    /// </summary>
    private void BindEventStatuses()
    {
        try
        {
            DataTable items = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCalendarStatus), "isActive, calendarId", "1," + ddCalendar.SelectedValue, "status", "pal_", false);

            lstEventStatuses.DataSource = items;
            lstEventStatuses.DataTextField = "status";
            lstEventStatuses.DataValueField = "recId";
            lstEventStatuses.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds all the room locations to a ListBox
    /// </summary>
    private void BindRooms()
    {
        try
        {
            DataTable items = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCalendarRoom), "isActive, calendarId", "1," + ddCalendar.SelectedValue, "name", "pal_", false);

            lstRooms.DataSource = items;
            lstRooms.DataTextField = "name";
            lstRooms.DataValueField = "recId";
            lstRooms.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Toggles (hide/show) calendar and calendarform panels
    /// </summary>
    /// <param name="panel">The panel to show</param>
    private void TogglePanels(string panel)
    {
        switch (panel)
        {
            case "pnlCalendar":
                {
                    pnlFilters.Visible = true; upFilters.Update();
                    divLabel.Visible = false;
                    divNew.Visible = true;
                    // The modal is shown or hidden by client script registered under a fixed key,
                    // so only one such script of each kind runs per response.
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "hideCalForm", "$('#modCalendar').modal('hide');", true);
                    break;
                }
            case "pnlCalendarForm":
                {
                    pnlFilters.Visible = false; upFilters.Update();
                    divLabel.Visible = true;
                    divNew.Visible = false;
                    upCalendarForm.Update();
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showCalForm", "$('#modCalendar').modal();", true);
                    break;
                }
        }
    }

    /// <summary>
    /// Populates the calendar form with the calendar values
    /// </summary>
    /// <param name="_calendar">The calendar to populate the form with</param>
    /// <param name="_calendarUsers">A list of userst hat have access to the listed calendar</param>
    private void PopulateCalendarFormValues(oCalendar _calendar, ArrayList _calendarUsers)
    {
        try
        {
            txtCalendarName.Text = _calendar.name;
            txtCalendarDescription.Text = _calendar.description;
            txtInterval.Text = _calendar.interval.ToString();

            // Empty view or weekday values leave the dropdown's current selection, so a new
            // calendar keeps the form defaults.
            if (_calendar.firstDayOfWeek != string.Empty)
            { ddfirstDayOfWeek.SelectedValue = _calendar.firstDayOfWeek; }
            if (_calendar.defaultView != string.Empty)
            { ddDefaultView.SelectedValue = _calendar.defaultView; }

            chkIsActive.Checked = _calendar.isActive;
            chkIsDoubleBook.Checked = _calendar.isDoubleBook;
            chkIsAccessRestricted.Checked = _calendar.isAccessRestricted;

            // This throws if the billing value is not one of the dropdown items.
            ddBillingModule.SelectedValue = _calendar.billingModule.ToString();
            // A sequence of 0 or less keeps the current dropdown selection.
            if (_calendar.sequence > 0)
            { ddSequence.SelectedValue = _calendar.sequence.ToString(); }

            // The user list is bound only for restricted calendars; for open ones the panel keeps
            // its last visibility.
            if (_calendar.isAccessRestricted)
            {
                BindUsers(rcbCalendarUsers);
                BindTempRestrictedAccessUsers(_calendarUsers);
                pnlCalendarUsers.Visible = true;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the form values from the calendarform into a calendar
    /// </summary>
    /// <param name="calendar">Reference to the calendar being created or updated</param>
    private void SaveCalendarFormValues(ref oCalendar calendar)
    {
        try
        {
            calendar.name = txtCalendarName.Text.Trim();
            calendar.description = txtCalendarDescription.Text.Trim();
            // Throws on a non-numeric interval; the required validator on the form is what keeps
            // it filled in.
            calendar.interval = int.Parse(txtInterval.Text);
            calendar.firstDayOfWeek = ddfirstDayOfWeek.SelectedItem.Value.ToString();
            calendar.defaultView = ddDefaultView.SelectedItem.Value.ToString();
            calendar.isDoubleBook = chkIsDoubleBook.Checked;
            calendar.isAccessRestricted = chkIsAccessRestricted.Checked;

            int userId = 0;
            if (utils.verifySession("user")) { userId = ((oUser)Session["user"]).recId; }
            // A positive record ID means an existing calendar, so only the update stamps change;
            // otherwise the saved stamps are set.
            if (calendar.recId > 0)
            {
                calendar.dateUpdated = DateTime.Now;
                calendar.userIdUpdated = userId;
            }
            else
            {
                calendar.dateSaved = DateTime.Now;
                calendar.userIdSaved = userId;
            }

            // An empty billing choice keeps the calendar's earlier billing value.
            if (ddBillingModule.SelectedValue != null && ddBillingModule.SelectedValue != string.Empty)
            { calendar.billingModule = int.Parse(ddBillingModule.SelectedValue); }
            calendar.sequence = int.Parse(ddSequence.SelectedItem.Value);
            calendar.isActive = chkIsActive.Checked;
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            // Rethrown so the caller does not save a calendar the form could not fill.
            throw;
        }
    }

    /// <summary>
    /// Binds the available calendar modules
    /// </summary>
    private void BindCalendarModules()
    {
        try
        {
            DataTable items = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "isCalendar", "1", "module", "pal_", false);

            ddCalendarModules.DataSource = items;
            ddCalendarModules.DataTextField = "module";
            ddCalendarModules.DataValueField = "recId";
            ddCalendarModules.DataBind();

            // The "select..." entry with value 0 stands for no selection and stays first.
            ddCalendarModules.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the calendar's surfaces
    /// </summary>
    private void BindCalendarSurfaces()
    {
        try
        {
            DataTable items = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "surface", "pal_", false);

            ddCalendarSurface.DataSource = items;
            ddCalendarSurface.DataTextField = "surface";
            ddCalendarSurface.DataValueField = "recId";
            ddCalendarSurface.DataBind();

            ddCalendarSurface.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds surface field options for calendar event config
    /// </summary>
    /// <param name="surfaceId">The ID of the surface to populate the fields with</param>
    private void BindCalendarSurfaceFieldOptions(int surfaceId)
    {
        try
        {
            // Only text fields of the chosen surface can be picked as name, surname, email or
            // mobile.
            DataTable items = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", surfaceId.ToString() + "," + pNums.FieldType.TEXT.GetHashCode().ToString(), "surfaceFieldName", "pal_", false);
            // Each dropdown gets its own copy of the table so the four bindings do not share one
            // data source.
            DataTable items1 = items.Copy();
            DataTable items2 = items.Copy();
            DataTable items3 = items.Copy();

            ddCalenderNameField.DataSource = items;
            ddCalenderNameField.DataTextField = "surfaceFieldName";
            ddCalenderNameField.DataValueField = "recId";
            ddCalenderNameField.DataBind();
            ddCalenderNameField.Items.Insert(0, new ListItem("select...", "0"));

            ddCalenderSurnameField.DataSource = items1;
            ddCalenderSurnameField.DataTextField = "surfaceFieldName";
            ddCalenderSurnameField.DataValueField = "recId";
            ddCalenderSurnameField.DataBind();
            ddCalenderSurnameField.Items.Insert(0, new ListItem("select...", "0"));

            ddCalendarEmailField.DataSource = items2;
            ddCalendarEmailField.DataTextField = "surfaceFieldName";
            ddCalendarEmailField.DataValueField = "recId";
            ddCalendarEmailField.DataBind();
            ddCalendarEmailField.Items.Insert(0, new ListItem("select...", "0"));

            ddCalendarMobileField.DataSource = items3;
            ddCalendarMobileField.DataTextField = "surfaceFieldName";
            ddCalendarMobileField.DataValueField = "recId";
            ddCalendarMobileField.DataBind();
            ddCalendarMobileField.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the calendar config.
    /// </summary>
    /// <param name="_calendar">The _calendar.</param>
    /// <returns>System.Boolean.</returns>
    private bool SaveCalenderConfig(oCalendar _calendar)
    {
        bool success = false;
        try
        {
            oCalendarEventModule calendarEventModule = new oCalendarEventModule();
            // Only the first linked module row of the calendar is updated; without one, a new row
            // is saved.
            foreach (oCalendarEventModule mCalendarEventModule in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventModule), "calendarId", _calendar.recId.ToString(), "", "pal_", false))
            { calendarEventModule = mCalendarEventModule; break; }

            calendarEventModule.calendarId = _calendar.recId;
            calendarEventModule.moduleId = int.Parse(ddCalendarModules.SelectedValue);
            // Surface details are set only when the chosen module is surfaces; for other modules,
            // values from an earlier surface link stay on the row.
            if (calendarEventModule.moduleId == pNums.Module.SURFACES.GetHashCode())
            {
                calendarEventModule.entityId = int.Parse(ddCalendarSurface.SelectedValue);
                calendarEventModule.entityNameField = int.Parse(ddCalenderNameField.SelectedValue);
                calendarEventModule.entitySurnameField = int.Parse(ddCalenderSurnameField.SelectedValue);
                calendarEventModule.entityEmailField = int.Parse(ddCalendarEmailField.SelectedValue);
                calendarEventModule.entityMobileField = int.Parse(ddCalendarMobileField.SelectedValue);
            }

            if (calendarEventModule.recId > 0)
            { success = xData.UpdateTyped("recId", calendarEventModule.recId.ToString(), typeof(oCalendarEventModule), calendarEventModule, "pal_", false); }
            else
            {
                calendarEventModule.recId = xData.SaveTyped("recId", typeof(oCalendarEventModule), calendarEventModule, "pal_", false);
                if (calendarEventModule.recId > 0) { success = true; }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
        return success;
    }

    /// <summary>
    /// Saves the access list kept in session as the calendar's pal_CalendarUser rows, replacing its earlier ones.
    /// </summary>
    /// <param name="_calendar">The calendar the list belongs to</param>
    private void SaveCalendarUsers(oCalendar _calendar)
    {
        xData.DeleteTyped("calendarId", _calendar.recId.ToString(), typeof(oCalendarUser), "pal_", false);
        if (!utils.verifySession("tempRestrictedAccessUsers")) { return; }
        foreach (oCalendarUser calendarUser in (ArrayList)Session["tempRestrictedAccessUsers"])
        {
            calendarUser.recId = 0;
            calendarUser.calendarId = _calendar.recId;
            calendarUser.recId = xData.SaveTyped("recId", typeof(oCalendarUser), calendarUser, "pal_", false);
        }
    }

    /// <summary>
    /// Populates the calendar configuration with the calendar values
    /// </summary>
    /// <param name="_calendar">The calendar to populate the form with</param>
    private void PopulateCalendarConfig(oCalendar _calendar)
    {
        try
        {
            oCalendarEventModule calendarEventModule = new oCalendarEventModule();
            foreach (oCalendarEventModule mCalendarEventModule in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventModule), "calendarId", _calendar.recId.ToString(), "", "pal_", false))
            { calendarEventModule = mCalendarEventModule; break; }

            // With no saved link the form keeps whatever the module dropdowns already show.
            if (calendarEventModule.recId > 0)
            {
                // Each saved ID is applied only if it is still in the list, since setting a
                // missing value on a dropdown throws.
                if (ddCalendarModules.Items.FindByValue(calendarEventModule.moduleId.ToString()) != null)
                { ddCalendarModules.SelectedValue = calendarEventModule.moduleId.ToString(); }

                if (calendarEventModule.moduleId == pNums.Module.SURFACES.GetHashCode())
                {
                    //calendar surface details
                    BindCalendarSurfaces();
                    pnlSurfaceModule.Visible = true;

                    if (ddCalendarSurface.Items.FindByValue(calendarEventModule.entityId.ToString()) != null)
                    { ddCalendarSurface.SelectedValue = calendarEventModule.entityId.ToString(); }

                    // SelectedValue is never null here; with no match it is the "select..." value
                    // 0, which binds an empty field list.
                    if (ddCalendarSurface.SelectedValue != null)
                    {
                        BindCalendarSurfaceFieldOptions(int.Parse(ddCalendarSurface.SelectedValue));

                        if (ddCalenderNameField.Items.FindByValue(calendarEventModule.entityNameField.ToString()) != null)
                        { ddCalenderNameField.SelectedValue = calendarEventModule.entityNameField.ToString(); }
                        if (ddCalenderSurnameField.Items.FindByValue(calendarEventModule.entitySurnameField.ToString()) != null)
                        { ddCalenderSurnameField.SelectedValue = calendarEventModule.entitySurnameField.ToString(); }
                        if (ddCalendarEmailField.Items.FindByValue(calendarEventModule.entityEmailField.ToString()) != null)
                        { ddCalendarEmailField.SelectedValue = calendarEventModule.entityEmailField.ToString(); }
                        if (ddCalendarMobileField.Items.FindByValue(calendarEventModule.entityMobileField.ToString()) != null)
                        { ddCalendarMobileField.SelectedValue = calendarEventModule.entityMobileField.ToString(); }
                    }
                    if (ddBillingModule.Items.FindByValue(_calendar.billingModule.ToString()) != null)
                    { ddBillingModule.SelectedValue = _calendar.billingModule.ToString(); }
                }
                else
                {
                    pnlSurfaceModule.Visible = false;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region IControlHelper method implementations

    /// <summary>
    /// Reloads the control.
    /// </summary>
    /// <param name="controlFieldData">The control field data.</param>
    /// <param name="alternateView">if set to <c>true</c> [alternate view].</param>
    /// <param name="readOnly">if set to <c>true</c> [read only].</param>
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        try
        {
            // As a field on a surface, the control builds itself here instead of in Page_Load,
            // then limits events to the host record.
            SetupCalendar();
            // The host record's ID becomes the user filter, matched as a whole id of each event's
            // comma-separated users column.
            User = controlFieldData.surfaceItemId.ToString();
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
            // The alternate view is read-only: no header, date picker, insert, edit or delete.
            if (alternateView)
            {
                pnlFilters.Visible = false;
                radCalendar.ShowHeader = false;
                radCalendar.EnableDatePicker = false;
                radCalendar.AllowDelete = false;
                radCalendar.AllowEdit = false;
                radCalendar.AllowInsert = false;

                radCalendar.AgendaView.DateColumnWidth = Unit.Pixel(150);
                radCalendar.AgendaView.TimeColumnWidth = Unit.Pixel(150);
                BindCalendar(calendarId, true, schedulerViewType: SchedulerViewType.AgendaView);
            }
            else { BindCalendar(calendarId, true, schedulerViewType: SchedulerViewType.MonthView); }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the control data.
    /// </summary>
    /// <param name="_surfaceFieldData">The surface field data.</param>
    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
        try
        {
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region event handlers

    private void Page_Init(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Raises the <see cref="E:System.Web.UI.Control.PreRender" /> event.
    /// </summary>
    /// <param name="e">An <see cref="System.EventArgs" /> object that contains the event data.</param>
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
    }

    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!IsPostBack)
            {
                LoadCalendar();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void LoadCalendar()
    {
        // The control builds itself on first load only when the routed canvas holds a module other
        // than surfaces; on surface canvases ReloadControl does it instead.
        string title = handler.GetRoutedData("canvas-title");
        foreach (oCanvas canvas in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "name", title, "", "pal_", false))
        {
            foreach (oCanvasMetaData md in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "canvasId", canvas.recId.ToString(), "", "pal_", false))
            {
                if (md.moduleId != pNums.Module.SURFACES.GetHashCode())
                {
                    SetupCalendar();
                    return;
                }
            }
        }
    }

    private void SetupCalendar()
    {
        /*
         * Bind properties to controls
         */
        BindUsers(rcbCalendarUsers);
        BindSequence();

        /*
         * Here we bind the list of calendar, and load current events for first one.
         * It will only bind if the current user has one or more calendars.
         */
        if (!BindCalendarList())
        {
            oCalendar calendar = new oCalendar();
            calendar.name = "Calendar";
            calendar.description = "Calendar";
            calendar.interval = 30;
            calendar.firstDayOfWeek = "Sunday";
            calendar.defaultView = "Month";
            calendar.isDoubleBook = true;
            calendar.isAccessRestricted = false;
            calendar.dateSaved = DateTime.Now;
            int userId = 0;
            if (utils.verifySession("user")) { userId = ((oUser)Session["user"]).recId; }
            calendar.userIdSaved = userId;
            calendar.sequence = 1;
            calendar.isActive = true;
            calendar.recId = xData.SaveTyped("recId", typeof(oCalendar), calendar, "pal_", false);

            ddCalendar.Items.Insert(0, new ListItem(calendar.name, calendar.recId.ToString()));
        }

        // The posted autocomplete value wins over the stored filter; this pattern repeats before
        // each rebind so the user filter survives postbacks.
        if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
        BindEventStatuses();
        BindRooms();
        // Rooms and statuses must be bound before the events, since BindCalendar reads their
        // selections.
        BindCalendar(int.Parse(ddCalendar.SelectedItem.Value), schedulerViewType: SchedulerViewType.MonthView);
        BindCalendarModules();

        /*
         * Fix default settings
         */
        configureScheduleDefaults(int.Parse(ddCalendar.SelectedItem.Value));
    }

    /// <summary>
    /// Create new calendar: Opens up the calendarform to create a new calendar and events
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void btnNew_Click(object sender, EventArgs e)
    {
        try
        {
            lblCalendarResult.Text = ""; lblCalendarResult.Visible = false;
            // Clearing the stored calendar makes the save handler insert a new record instead of
            // updating one.
            utils.disposeSession("calendar");
            utils.disposeSession("tempRestrictedAccessUsers");

            oCalendar calendar = new oCalendar();
            calendar.recId = 0;
            calendar.interval = 30;
            calendar.isActive = true;
            calendar.isDoubleBook = true;

            ArrayList newCalendarUsers = new ArrayList();
            PopulateCalendarFormValues(calendar, newCalendarUsers);
            PopulateCalendarConfig(calendar);
            TogglePanels("pnlCalendarForm");
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Save calendar: Saves the changes made to the calendar through the calendarform
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void btnSaveCalendar_Click(object sender, EventArgs e)
    {
        try
        {
            oCalendar calendar = new oCalendar();
            // A calendar kept in session means edit mode; without one the form creates a new
            // calendar.
            if (utils.verifySession("calendar"))
            {
                calendar = (oCalendar)Session["calendar"];
                SaveCalendarFormValues(ref calendar);

                if (xData.UpdateTyped("recId", calendar.recId.ToString(), typeof(oCalendar), calendar, "pal_", false))
                {
                    Session["calendar"] = calendar;
                    SaveCalenderConfig(calendar);
                    SaveCalendarUsers(calendar);

                    /*
                     * Re-load calendar list and bind first one to scheduler
                     */
                    BindCalendarList();

                    // The list is rebound before this, so the first calendar, not the edited one,
                    // is shown, with its own rooms, statuses and settings.
                    ddCalendar_SelectedIndexChanged(sender, e);

                    lblCalendarResult.Visible = true;
                    lblCalendarResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                // Names must be unique across all calendars, so creation stops when the name is
                // already taken.
                if (!xData.VerifyExists("recId", typeof(oCalendar), "name", txtCalendarName.Text.Trim(), "", "pal_", false))
                {
                    SaveCalendarFormValues(ref calendar);
                    calendar.recId = xData.SaveTyped("recId", typeof(oCalendar), calendar, "pal_", false);
                    if (calendar.recId > 0)
                    {
                        Session["calendar"] = calendar;
                        SaveCalenderConfig(calendar);
                        SaveCalendarUsers(calendar);

                        /*
                         * Re-load calendar list and bind first one to scheduler
                         */
                        BindCalendarList();

                        ddCalendar_SelectedIndexChanged(sender, e);

                        lblCalendarResult.Visible = true;
                        lblCalendarResult.Text = "your calendar was created successfully.";
                    }
                }
                else
                {
                    lblCalendarResult.Visible = true;
                    lblCalendarResult.Text = "a calendar with this name already exists in the system.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Cancel saving calendar: Toggles the previously loaded calendarform panels
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void btnCancelCalendar_Click(object sender, EventArgs e)
    {
        BindRooms();
        BindEventStatuses();
        TogglePanels("pnlCalendar");
    }

    /// <summary>
    /// Calendar is private: Toggles the user settings panel visibility
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void chkIsAccessRestricted_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            if (!utils.verifySession("user"))
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myAlert", "alert('Access restrictions can only be changed by a logged on user. Please log in and try again.');", true);
                // The box is flipped back so the form does not show a change that was refused.
                chkIsAccessRestricted.Checked = !chkIsAccessRestricted.Checked;
                return;
            }

            if (chkIsAccessRestricted.Checked)
            {
                //Setup session to hold current restricted user list
                int calendarId = 0;
                if (utils.verifySession("calendar")) { calendarId = ((oCalendar)Session["calendar"]).recId; }

                oUser user = (oUser)Session["user"];
                ArrayList alTempCalendarUsers = new ArrayList();
                if (utils.verifySession("tempRestrictedAccessUsers")) { alTempCalendarUsers = (ArrayList)Session["tempRestrictedAccessUsers"]; }

                bool foundUser = false;
                foreach (oCalendarUser useritem in alTempCalendarUsers)
                {
                    if (useritem.userId == user.recId)
                    {
                        foundUser = true;
                        break;
                    }
                }

                // The editing user is always added to the access list so a restricted calendar is
                // never saved without them.
                if (!foundUser)
                {
                    oCalendarUser curEditUser = new oCalendarUser();
                    curEditUser.calendarId = calendarId;
                    curEditUser.userId = user.recId;
                    curEditUser.isViewOnly = false;
                    alTempCalendarUsers.Add(curEditUser);
                    Session["tempRestrictedAccessUsers"] = alTempCalendarUsers;
                }

                BindTempRestrictedAccessUsers(alTempCalendarUsers);
                BindUsers(rcbCalendarUsers);
                pnlCalendarUsers.Visible = true;
            }
            else { pnlCalendarUsers.Visible = false; }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Select user to grant calendar access
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void rcbCalendarUsers_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
    {
        try
        {
            //Setup session to hold current restricted user list
            int calendarId = 0;
            if (utils.verifySession("calendar")) { calendarId = ((oCalendar)Session["calendar"]).recId; }

            ArrayList alTempCalendarUsers = new ArrayList();
            if (utils.verifySession("tempRestrictedAccessUsers")) { alTempCalendarUsers = (ArrayList)Session["tempRestrictedAccessUsers"]; }

            oCalendarUser curEditUser = new oCalendarUser();
            curEditUser.calendarId = calendarId;
            curEditUser.userId = int.Parse(e.Value);
            curEditUser.isViewOnly = false;

            bool foundUser = false;
            foreach (oCalendarUser useritem in alTempCalendarUsers)
            {
                if (useritem.userId == curEditUser.userId)
                {
                    foundUser = true;
                    break;
                }
            }

            // The combo is cleared so the same user can be picked again and raise the change
            // event.
            rcbCalendarUsers.ClearSelection();
            rcbCalendarUsers.Text = "";
            if (!foundUser)
            {
                alTempCalendarUsers.Add(curEditUser);
                Session["tempRestrictedAccessUsers"] = alTempCalendarUsers;
                BindTempRestrictedAccessUsers(alTempCalendarUsers);
            }
            else
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myAlert1", "alert('The selected user has already been granted access to this calendar.');", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Remove selected user: Removes the selected user from the calendar access list
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void lnkRemoveCalendarUser_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                if (!utils.verifySession("user"))
                {
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myAlert2", "alert('User access can only be changed by a logged on user. Please log in and try again.');", true);
                    return;
                }
                int userId = int.Parse(((LinkButton)sender).CommandArgument);

                oUser user = (oUser)Session["user"];
                // The current user may not remove themselves, which keeps at least one person able
                // to reach the calendar.
                if (userId == user.recId)
                {
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myAlert2", "alert('The current user cannot be removed from the access list.');", true);
                    return;
                }

                if (utils.verifySession("tempRestrictedAccessUsers"))
                {
                    ArrayList alTempCalendarUsers = (ArrayList)Session["tempRestrictedAccessUsers"];
                    // The loop runs backwards so RemoveAt does not skip the entry after a removed
                    // one; duplicates of the user are all removed.
                    for (int i = alTempCalendarUsers.Count - 1; i >= 0; i--)
                    {
                        if (((oCalendarUser)alTempCalendarUsers[i]).userId == userId)
                        { alTempCalendarUsers.RemoveAt(i); }
                    }
                    Session["tempRestrictedAccessUsers"] = alTempCalendarUsers;
                    BindTempRestrictedAccessUsers(alTempCalendarUsers);
                }
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Edit calendar: Allows editing of selected calendar which opens up the calendarform
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void btnEditCalendar_Click(object sender, EventArgs e)
    {
        try
        {
            lblCalendarResult.Text = ""; lblCalendarResult.Visible = false;
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
            ArrayList calendars = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendar), "recId", calendarId.ToString(), "", "pal_", false);
            if (calendars == null || calendars.Count <= 0) { throw new Exception("Calendar " + calendarId + " not found."); }
            oCalendar curEdit = (oCalendar)calendars[0];

            ArrayList alCurrCalendarUsers = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarUser), "calendarId", curEdit.recId.ToString(), "", "pal_", false);
            // The stored access list is kept in session so later add and remove postbacks edit it
            // without touching the database.
            Session["tempRestrictedAccessUsers"] = alCurrCalendarUsers;
            Session["calendar"] = curEdit;
            PopulateCalendarFormValues(curEdit, alCurrCalendarUsers);
            PopulateCalendarConfig(curEdit);
            TogglePanels("pnlCalendarForm");
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Remove selected calendar: Removes the selected calendar from the dropdown, if all event have been removed
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void btnRemoveCalendar_Click(object sender, EventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
            ArrayList calendars = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendar), "recId", calendarId.ToString(), "", "pal_", false);
            if (calendars == null || calendars.Count <= 0) { throw new Exception("Calendar " + calendarId + " not found."); }
            oCalendar curCalendar = (oCalendar)calendars[0];

            ArrayList events = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "calendarId", curCalendar.recId.ToString(), "", "pal_", false);
            // A calendar with any events cannot be deleted; the events must be removed first.
            if (events != null && events.Count > 0)
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "removeAlert", "alert('The selected calendar has events linked to it and cannot be deleted.');", true);
                return;
            }

            // Access rows are removed only after the calendar row is deleted, so a failed delete
            // leaves the access list whole.
            if (xData.DeleteTyped("recId", curCalendar.recId.ToString(), typeof(oCalendar), "pal_", false))
            {
                foreach (oCalendarUser calendarUser in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarUser), "calendarId", curCalendar.recId.ToString(), "", "pal_", false))
                {
                    xData.DeleteTyped("recId", calendarUser.recId.ToString(), typeof(oCalendarUser), "pal_", false);
                }


                // With no calendars left, a placeholder "None" with ID 0 keeps the dropdown
                // bindable and the scheduler is made read-only.
                if (!BindCalendarList())
                {
                    ddCalendar.Items.Add(new ListItem("None", "0"));
                    radCalendar.ReadOnly = true;
                }

                // The first calendar left is shown with its own rooms, statuses and settings.
                ddCalendar_SelectedIndexChanged(sender, e);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads calendar details
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void ddCalendar_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            // Room and status filters belong to one calendar, so they are dropped on a calendar
            // change before its lists are rebound.
            utils.disposeSession("eventLocations");
            utils.disposeSession("eventStatuses");
            BindRooms();
            BindEventStatuses();
            BindCalendar(int.Parse(ddCalendar.SelectedItem.Value), schedulerViewType: SchedulerViewType.MonthView);
            configureScheduleDefaults(int.Parse(ddCalendar.SelectedItem.Value));
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads selected event locations
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void lstRooms_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);

            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            // No rooms selected clears the stored filter, which then makes every selected room
            // count, that is none.
            if (lstRooms.Items.GetSelectedItems().Any())
            {
                var eventLocations = lstRooms.Items.GetSelectedItems();
                Session["eventLocations"] = string.Join(",", eventLocations.Select(x => x.Value).ToArray());
            }
            else { utils.disposeSession("eventLocations"); }
            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads selected event types
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void lstEventTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);

            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads selected event statuses
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void lstEventStatuses_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);

            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            // Unlike rooms, clearing every status keeps the last stored status filter.
            if (lstEventStatuses.Items.GetSelectedItems().Any())
            {
                var eventStatuses = lstEventStatuses.Items.GetSelectedItems();
                Session["eventStatuses"] = string.Join(",", eventStatuses.Select(x => x.Value).ToArray());
            }
            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Handles the Click event of the btnPatientSearch control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected void btnPatientSearch_Click(object sender, EventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);

            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            BindCalendar(calendarId, true, schedulerViewType: SchedulerViewType.AgendaView);
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// loads the selected module panel for the calendar's config
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void ddCalendarModules_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddCalendarModules.SelectedValue != null)
            {
                if (int.Parse(ddCalendarModules.SelectedValue) == pNums.Module.SURFACES.GetHashCode())
                {
                    BindCalendarSurfaces();
                    pnlSurfaceModule.Visible = true;
                }
                else { pnlSurfaceModule.Visible = false; }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the calendar's surface fields for the calendar's config
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void ddCalendarSurface_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddCalendarSurface.SelectedValue != null)
            { BindCalendarSurfaceFieldOptions(int.Parse(ddCalendarSurface.SelectedValue)); }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Handles the Click event of the btnEventTypes control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected void btnEventTypes_Click(object sender, EventArgs e)
    {
        try
        {
            oCalendar calendar = new oCalendar();
            if (utils.verifySession("calendar"))
            {
                calendar = (oCalendar)Session["calendar"];

                // Each of these buttons works only for a calendar held in session, that is while
                // one is being edited.
                controls_module_calendarEventType ucEventType = (controls_module_calendarEventType)this.FindControl("ucEventType");
                ucEventType.ReloadControl(calendar.recId);
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modalEventTypes", "$('#modCalendarEventType').modal('show');", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Handles the Click event of the btnLocations control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected void btnLocations_Click(object sender, EventArgs e)
    {
        try
        {
            oCalendar calendar = new oCalendar();
            if (utils.verifySession("calendar"))
            {
                calendar = (oCalendar)Session["calendar"];

                ((controls_module_calendarRoom)this.FindControl("ucRoom")).ReloadControl(calendar.recId);
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modalRooms", "$('#modCalendarRoom').modal('show');", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Handles the Click event of the btnStatuses control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected void btnStatuses_Click(object sender, EventArgs e)
    {
        try
        {
            oCalendar calendar = new oCalendar();
            if (utils.verifySession("calendar"))
            {
                calendar = (oCalendar)Session["calendar"];

                ((controls_module_calendarStatus)this.FindControl("ucEventStatus")).ReloadControl(calendar.recId);
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modalStatuses", "$('#modCalendarEventStatuses').modal('show');", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Handles the Click event of the btnUpdate control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        upCalendarSchedule.Update();
    }

    /// <summary>
    /// Raised when an add or update [calendar] event form is created
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_FormCreated(object sender, SchedulerFormCreatedEventArgs e)
    {
        try
        {
            if (e.Container.Mode == SchedulerFormMode.AdvancedEdit)
            {
                pnlFilters.Visible = false; upFilters.Update();

                oCalendarEvent oCalEvent = new oCalendarEvent();

                /*
                 * Check if it's a recurrence exception
                 */
                if (e.Appointment.ID == null)
                {
                    if (e.Appointment.RecurrenceParentID == null) { throw new Exception("Parent ID of recurring event is null."); }
                    string parentId = e.Appointment.RecurrenceParentID.ToString();

                    // this is a master event occurrence, so create a clone
                    ArrayList alEvents = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", parentId, "", "pal_", false);
                    if (alEvents == null || alEvents.Count <= 0) { throw new Exception("Event with parent ID " + parentId + " could not be found."); }
                    oCalendarEvent oMasterCalEvent = (oCalendarEvent)alEvents[0];


                    oCalEvent.calendarEventTypeId = oMasterCalEvent.calendarEventTypeId;
                    oCalEvent.calendarId = oMasterCalEvent.calendarId;
                    oCalEvent.calendarRoomId = oMasterCalEvent.calendarRoomId;
                    oCalEvent.calendarRoomOther = oMasterCalEvent.calendarRoomOther;
                    oCalEvent.customerId = oMasterCalEvent.customerId;
                    oCalEvent.dateSaved = oMasterCalEvent.dateSaved;
                    oCalEvent.dateUpdated = oMasterCalEvent.dateUpdated;
                    oCalEvent.emailReminderMin = oMasterCalEvent.emailReminderMin;
                    oCalEvent.end = e.Appointment.End;
                    oCalEvent.isEmailReminder = oMasterCalEvent.isEmailReminder;
                    oCalEvent.recurrenceParentId = oMasterCalEvent.recId;
                    oCalEvent.start = e.Appointment.Start;
                    oCalEvent.subject = oMasterCalEvent.subject;
                    oCalEvent.userIdSaved = oMasterCalEvent.userIdSaved;
                    oCalEvent.userIdUpdated = oMasterCalEvent.userIdUpdated;
                    oCalEvent.users = oMasterCalEvent.users;
                    oCalEvent.statusId = oMasterCalEvent.statusId;
                    oCalEvent.isBilled = oMasterCalEvent.isBilled;
                    oCalEvent.isNewContact = oMasterCalEvent.isNewContact;
                    oCalEvent.newContactName = oMasterCalEvent.newContactName;
                    oCalEvent.newContactSurname = oMasterCalEvent.newContactSurname;
                    oCalEvent.newContactTel = oMasterCalEvent.newContactTel;
                    oCalEvent.newContactEmail = oMasterCalEvent.newContactEmail;
                }
                else
                {
                    string eventId = e.Appointment.ID.ToString();
                    ArrayList alEvents = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", eventId, "", "pal_", false);
                    if (alEvents == null || alEvents.Count <= 0) { throw new Exception("Event with ID " + eventId + " could not be found."); }
                    oCalEvent = (oCalendarEvent)alEvents[0];
                }

                // The edit form is a user control inside the scheduler template, reached through
                // dynamic binding; Reloaded stops it being reset on later postbacks of the same
                // form.
                dynamic ucUpdateEvent = e.Container.FindControl("ucUpdateEvent");
                ucUpdateEvent.CalendarId = int.Parse(ddCalendar.SelectedItem.Value);
                if (!ucUpdateEvent.Reloaded) { ucUpdateEvent.Event = oCalEvent; ucUpdateEvent.ReloadControl(); }
            }
            else if (e.Container.Mode == SchedulerFormMode.AdvancedInsert)
            {
                pnlFilters.Visible = false; upFilters.Update();
                dynamic ucInsertEvent = e.Container.FindControl("ucInsertEvent");
                ucInsertEvent.CalendarId = int.Parse(ddCalendar.SelectedItem.Value);
                oCalendarEvent oCalEvent = new oCalendarEvent();
                oCalEvent.start = e.Appointment.Start;
                oCalEvent.end = e.Appointment.End;
                // An insert started in a grouped room column takes that room as its default.
                if (e.Appointment.Resources.Count > 0 && e.Appointment.Resources[0].Key != null) { oCalEvent.calendarRoomId = int.Parse(e.Appointment.Resources[0].Key.ToString()); }

                if (!ucInsertEvent.Reloaded) { ucInsertEvent.Event = oCalEvent; ucInsertEvent.ReloadControl(); }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised when an add or update [calendar] event form is about to be opened.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>  
    protected void radCalendar_FormCreating(object sender, SchedulerFormCreatingEventArgs e)
    {
        if (e.Mode == SchedulerFormMode.AdvancedInsert)
        {
            // Users and values picked for a previous insert are dropped so a new form starts with
            // an empty list.
            utils.disposeSession("tempUsers");
            utils.disposeSession("eventPersist");
        }
    }

    /// <summary>
    /// Raised when a new [calendar] event is created using the provided dialog.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_AppointmentInsert(object sender, AppointmentInsertEventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);

            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);

            // Saving is done by the insert form itself; the scheduler's own insert is cancelled
            // and the view is rebound from the database. The form's save flag is meant for the
            // update only, so it is cleared here for the next drag or resize.
            utils.disposeSession("eventUpdated");
            e.Cancel = true;
            pnlFilters.Visible = true; upFilters.Update();
            radCalendar.Rebind();
        }
        catch (Exception ex)
        {
            e.Cancel = true;
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }


    /// <summary>
    /// Raised when an edited [calendar] event is saved using the provided dialog.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_AppointmentUpdate(object sender, AppointmentUpdateEventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
            int eventId = int.Parse(e.Appointment.ID.ToString());

            // When the edit form has already saved the event it sets this flag, and the drag or
            // resize values must not overwrite it; the flag is cleared after one use.
            if (!utils.verifySession("eventUpdated"))
            {
                foreach (oCalendarEvent oCalEvent in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", eventId.ToString(), "", "pal_", false))
                {
                    oCalEvent.start = e.ModifiedAppointment.Start;
                    oCalEvent.end = e.ModifiedAppointment.End;
                    // A move between rooms in a grouped view carries the new room as the first
                    // resource.
                    if (e.ModifiedAppointment.Resources.Count > 0) { oCalEvent.calendarRoomId = int.Parse(e.ModifiedAppointment.Resources[0].Key.ToString()); }

                    xData.UpdateTyped("recId", oCalEvent.recId.ToString(), typeof(oCalendarEvent), oCalEvent, "pal_", false);
                    break;
                }
            }
            else { utils.disposeSession("eventUpdated"); }

            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);

            e.Cancel = true;
            pnlFilters.Visible = true; upFilters.Update();
            radCalendar.Rebind();
        }
        catch (Exception ex)
        {
            e.Cancel = true;
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised when an [calendar] event is deleted from the scheduler UI.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_AppointmentDelete(object sender, AppointmentDeleteEventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
            int eventId = int.Parse(e.Appointment.ID.ToString());

            xData.DeleteTyped("recId", eventId.ToString(), typeof(oCalendarEvent), "pal_", false);
            // The series' edited occurrences (its exception rows) are deleted with it.
            xData.DeleteTyped("recurrenceParentId", eventId.ToString(), typeof(oCalendarEvent), "pal_", false);

            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);

            e.Cancel = true;
            radCalendar.Rebind();
            upCalendarSchedule.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised when an [calendar] occurrence deletion is requested from the scheduler UI.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_OccurrenceDelete(object sender, OccurrenceDeleteEventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
            int eventId = int.Parse(e.Appointment.ID.ToString());

            ArrayList masterEvents = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", eventId.ToString(), "", "pal_", false);
            if (masterEvents == null || masterEvents.Count <= 0) { throw new Exception("Master event with ID " + eventId + " could not be found."); }
            oCalendarEvent masterEvent = (oCalendarEvent)masterEvents[0];

            // add the current occurrence to the exception list
            RecurrenceRule rule;
            // The master's rule is parsed and extended with an exception for the deleted
            // occurrence instead of deleting any row.
            RecurrenceRule.TryParse(masterEvent.recurrenceRule, out rule);

            // this is necessary for the Q1 2011 release (and previous) - otherwise this property is populated from the recurrence rule
            rule.Range.Start = masterEvent.start;
            rule.Range.EventDuration = (masterEvent.end - masterEvent.start);

            // Exception dates are matched by their start, marked as UTC so the rule compares them
            // without shifting the time.
            DateTime key = DateTime.SpecifyKind(e.OccurrenceAppointment.Start, DateTimeKind.Utc);

            rule.Exceptions.Add(key);
            masterEvent.recurrenceRule = rule.ToString();

            xData.UpdateTyped("recId", masterEvent.recId.ToString(), typeof(oCalendarEvent), masterEvent, "pal_", false);

            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);

            // the target event will be removed, so we do not need to update it
            e.Cancel = true;
            radCalendar.Rebind();
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised after the [calendar] scheduler has finished binding, but before it is rendered.
    ///	Depending on current calendar view we can introduce additional scheduler customizations
    ///	such as diplaying long appointment text, using custom css etc.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e"></param>
    protected void radCalendar_AppointmentDataBound(object sender, SchedulerEventArgs e)
    {
        try
        {
            string eventId = e.Appointment.ID.ToString();

            // Occurrence IDs carry a suffix after "_", so only the part before it is the master
            // record ID.
            if (eventId.IndexOf("_") > 0) { eventId = eventId.Substring(0, eventId.IndexOf("_")); }
            foreach (oCalendarEvent oCalEvent in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", eventId, "", "pal_", false))
            {
                string eventType = "";
                foreach (oCalendarEventType oCalEventType in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventType), "recId", oCalEvent.calendarEventTypeId.ToString(), "", "pal_", false))
                {
                    e.Appointment.BorderColor = ColorTranslator.FromHtml(oCalEventType.colour);
                    eventType = oCalEventType.name;
                    break;
                }

                //Get Users for the current event
                string attendeeNames = "";
                if (oCalEvent.users != string.Empty)
                {
                    foreach (oUser user in xCalendar.GetUsersForCalendar(oCalEvent.calendarId, oCalEvent.users))
                    {
                        if (attendeeNames == "") { attendeeNames += user.name + ' ' + user.surname; }
                        else { attendeeNames += ", " + user.name + ' ' + user.surname; }
                    }
                }
                else if (oCalEvent.isNewContact) { attendeeNames = oCalEvent.newContactName + ' ' + oCalEvent.newContactSurname; }

                // An empty subject falls back to the event type name, and the users or new contact
                // are added after a colon, for example "Checkup: Ann Lee".
                if (e.Appointment.Subject == "") { e.Appointment.Subject = eventType; }
                if (attendeeNames != "") { e.Appointment.Subject += ": " + attendeeNames; }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised before a context menu for a time slot (table cell element) is shown
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_TimeSlotCreated(object sender, TimeSlotCreatedEventArgs e)
    {
        try
        {
            if (radCalendar.SelectedView == SchedulerViewType.WeekView || radCalendar.SelectedView == SchedulerViewType.MonthView)
            {
                //Do the math and check the time...
                if (e.TimeSlot.Start.Date.ToString("yyyy-MM-dd") == DateTime.Now.ToString("yyyy-MM-dd"))
                { e.TimeSlot.CssClass = "today"; }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// A scheduler event was created. Use this event if you need to customize the html element
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_AppointmentCreated(object sender, AppointmentCreatedEventArgs e)
    {
        HtmlGenericControl statusIcon = (HtmlGenericControl)e.Container.FindControl("apptIcon");
        HtmlGenericControl billedIcon = (HtmlGenericControl)e.Container.FindControl("apptBilledIcon");

        if (statusIcon != null)
        {
            // Occurrence IDs do not parse as whole numbers, so their status and billed icons are
            // left as rendered.
            int eventId = 0; int.TryParse(e.Appointment.ID.ToString(), out eventId);
            if (eventId > 0)
            {
                foreach (oCalendarEvent oCalEvent in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", eventId.ToString(), "", "pal_", false))
                {
                    if (oCalEvent.statusId > 0)
                    {
                        foreach (oCalendarStatus oCalEventStatus in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarStatus), "recId", oCalEvent.statusId.ToString(), "", "pal_", false))
                        {
                            statusIcon.Attributes.Remove("class");
                            statusIcon.Attributes.Add("class", oCalEventStatus.icon + " big-icon");
                            break;
                        }
                    }
                    if(oCalEvent.isBilled) { billedIcon.Visible = true; }
                    else { billedIcon.Visible = false; }
                }
            }
        }
        // Each appointment's DOM elements are registered once for tooltips; the agenda view gets
        // none.
        if (e.Appointment.Visible && !IsAppointmentRegisteredForTooltip(e.Appointment) && radCalendar.SelectedView != SchedulerViewType.AgendaView)
        {
            string appointmentID = e.Appointment.ID.ToString();
            foreach (string targetControlID in e.Appointment.DomElements)
                toolTipManager.TargetControls.Add(targetControlID, appointmentID, true);
        }
    }

    /// <summary>
    /// An event in the [calendar] scheduler should be edited. Use this event if the nagivation to another page is desired.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_AppointmentCommand(object sender, AppointmentCommandEventArgs e)
    {
        try
        {
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised before a context menu item for a [calendar] time slot (table cell element) is clicked.
    /// Use this event to find the clicked item in the Item collection and enable/disable/customize it.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_TimeSlotContextMenuItemClicking(object sender, TimeSlotContextMenuItemClickingEventArgs e)
    {
        // Appointments are grouped by their room, the scheduler's one resource type.
        if (e.MenuItem.Value == "EnableGrouping")
            radCalendar.GroupBy = "Location";
        else if (e.MenuItem.Value == "DisableGrouping")
            radCalendar.GroupBy = "";
    }

    /// <summary>
    /// Raised after content in [calendar] has been changed as a result of navigating to a new date/time period (week/month/day etc.)
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_NavigationComplete(object sender, SchedulerNavigationCompleteEventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
            if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }

            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);

        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised after an item in the ResourceTypes is preparing to show custom tooltips
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_ResourceHeaderCreated(object sender, ResourceHeaderCreatedEventArgs e)
    {
        try
        {
            Label lblLocation = (Label)e.Container.FindControl("lblLocation");
            if (lblLocation.Text != null && e.Container.Resource.Key != null)
            {
                int locId = 0; int.TryParse(e.Container.Resource.Key.ToString(), out locId);
                if (locId > 0)
                {
                    foreach (oCalendarRoom oNRoom in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarRoom), "recId", locId.ToString(), "", "pal_", false))
                    {
                        lblLocation.Text = oNRoom.name;
                        break;
                    }
                }

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Raised when a context menu item for a [editor] event is clicked through the SchedulerAppointmentContextMenu of the control.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_AppointmentContextMenuItemClicked(object sender, AppointmentContextMenuItemClickedEventArgs e)
    {
        try
        {
            oSetup oSetup = handler.ReturnSetup();
            // Status items carry a "status:" prefix and ID; the rest are matched by fixed values.
            if (e.MenuItem.Value != null && e.MenuItem.Value.Contains("status:"))
            {
                //Check which item was selected and perform action.
                foreach (oCalendarEvent oCalEvent in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", e.Appointment.ID.ToString(), "", "pal_", false))
                {
                    oCalEvent.statusId = int.Parse(e.MenuItem.Value.Replace("status:", ""));
                    xData.UpdateTyped("recId", oCalEvent.recId.ToString(), typeof(oCalendarEvent), oCalEvent, "pal_", false);

                    int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
                    if (Request.Form[hfcalauto.UniqueID] != null) { User = Request.Form[hfcalauto.UniqueID]; }
                    BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);
                    break;
                }
            }
            else if (e.MenuItem.Value != null && e.MenuItem.Value.ToLower().Equals("contactview"))
            {
                foreach (oCalendarEvent oCalEvent in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", e.Appointment.ID.ToString(), "", "pal_", false))
                {
                    //Get calendarEventModules
                    foreach (oCalendarEventModule oCalEventModule in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventModule), "calendarId", oCalEvent.calendarId.ToString(), "", "pal_", false))
                    {
                        //Get Users for the current event
                        foreach (oUser oUser in xCalendar.GetUsersForCalendar(oCalEvent.calendarId, oCalEvent.users))
                        {
                            // The linked user's ID is left in session so the target page can open
                            // that record.
                            Session["referItem"] = oUser.recId;
                            foreach (oCanvasMetaData oNCanvasMetaDataItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "isActive,moduleId,entityId", "1," + pNums.Module.SURFACES.GetHashCode() + "," + oCalEventModule.entityId.ToString(), "", "pal_", false))
                            {
                                string canvasName = string.Empty;
                                //get the relevant canvas to route to
                                foreach (oCanvas oCanvasItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", oNCanvasMetaDataItem.canvasId.ToString(), "sequence", "pal_", false))
                                {
                                    canvasName = oCanvasItem.name.ToLower();break;
                                }
                                if (canvasName != string.Empty)
                                { Response.Redirect(oSetup.securePath + "/pages/" + canvasName, false); }
                            }
                            break;
                        }
                    }
                    break;
                }
            }
            else if (e.MenuItem.Value != null && e.MenuItem.Value.Equals("enquiryview"))
            {
                foreach (oCalendarEvent oCalEvent in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent), "recId", e.Appointment.ID.ToString(), "", "pal_", false))
                {
                    //get calendar
                    foreach (oCalendar oCalendarItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendar), "recId", oCalEvent.calendarId.ToString(), "", "pal_", false))
                    {
                        //Get Users for the current event
                        foreach (oUser oUser in xCalendar.GetUsersForCalendar(oCalEvent.calendarId, oCalEvent.users))
                        {
                            Session["referItem"] = oUser.recId;

                            int moduleId = 0;
                            // Billing module 1 routes to the debtors canvas and sets up an account
                            // first; any other value routes to the medirolls canvas.
                            if (oCalendarItem.billingModule == 1)
                            {
                                moduleId = pNums.Module.DEBTORS.GetHashCode();
                                //check for account 
                                foreach (oCalendarEventModule oCalEventModule in xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventModule), "calendarId", oCalEvent.calendarId.ToString(), "", "pal_", false))
                                {
                                    bool isLogged = utils.verifySession("user");
                                    // Without a logged user no account is set, but the redirect
                                    // below still happens.
                                    if (!isLogged)
                                    { break; }
                                    else
                                    {
                                        oUser user = (oUser)Session["user"];
                                        Session["account"] = xDebtors.SetAccountItem(oUser.recId, oCalEventModule.entityId, user);
                                        Session["loadType"] = "Redirected";
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                moduleId = pNums.Module.MEDIROLLS.GetHashCode();
                            }


                            foreach (oCanvasMetaData oNCanvasMetaDataItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvasMetaData), "isActive,moduleId", "1," + moduleId.ToString(), "", "pal_", false))
                            {
                                string canvasName = string.Empty;
                                //get the relevant canvas to route to
                                foreach (oCanvas oCanvasItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oCanvas), "recId", oNCanvasMetaDataItem.canvasId.ToString(), "sequence", "pal_", false))
                                {
                                    canvasName = oCanvasItem.name.ToLower();break;
                                }
                                if (canvasName != string.Empty)
                                { Response.Redirect(oSetup.securePath + "/pages/" + canvasName, false); }
                            }
                        }
                    }

                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised when the editing of the [appointment] is cancelled.
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_AppointmentCancelingEdit(object sender, AppointmentCancelingEditEventArgs e)
    {
        try
        {
            int calendarId = int.Parse(ddCalendar.SelectedItem.Value);
            BindCalendar(calendarId, schedulerViewType: SchedulerViewType.MonthView);
            upCalendarSchedule.Update();
            pnlFilters.Visible = true; upFilters.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Raised when a [myCalendar] control has been bound to data.
    /// Similarly to AppointmentDataBound you can introduce data related customizations, such as
    /// adding tooltips to the corresponding HTML elements
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="e">The event loggin parameters</param>
    protected void radCalendar_DataBound(object sender, EventArgs e)
    {
        try
        {
            // Tooltip targets are rebuilt on every bind, so the old list is cleared and any open
            // tooltip is closed.
            toolTipManager.TargetControls.Clear();
            ScriptManager.RegisterStartupScript(this, typeof(Page), "HideToolTip", "hideActiveToolTip();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private bool IsAppointmentRegisteredForTooltip(Appointment apt)
    {
        foreach (ToolTipTargetControl tttc in toolTipManager.TargetControls)
        {
            if (apt.DomElements.Contains(tttc.TargetControlID))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Handles the AjaxUpdate event of the toolTipManager control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="ToolTipUpdateEventArgs"/> instance containing the event data.</param>
    protected void toolTipManager_AjaxUpdate(object sender, ToolTipUpdateEventArgs e)
    {
        try
        {
            int eId;
            Appointment appointment;

            // Numeric IDs are looked up as numbers, others such as occurrence IDs as strings,
            // since the scheduler keeps them in those forms.
            if (!Int32.TryParse(e.Value, out eId))
                appointment = radCalendar.Appointments.FindByID(e.Value);
            else
                appointment = radCalendar.Appointments.FindByID(eId);

            controls_module_calendarEventToolTip ucEventToolTip = (controls_module_calendarEventToolTip)this.LoadControl("~/controls/module/calendarEventToolTip.ascx");
            ucEventToolTip.ID = "ucEventToolTip";
            ucEventToolTip.TargetAppointment = appointment;
            e.UpdatePanel.ContentTemplateContainer.Controls.Add(ucEventToolTip);

        }
        catch (Exception ex)
        {
            exception.HandleException("Calendar:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region properties

    /// <summary>
    /// Gets or sets the user.
    /// </summary>
    /// <value>The user.</value>
    public string User
    {
        get
        {
            // Kept in view state so the filter lasts across postbacks of this page but not beyond
            // it; empty means no user filter.
            if (ViewState["user"] == null) return string.Empty;
            else
                return ViewState["user"].ToString();
        }
        set { ViewState["user"] = value; }
    }

    #endregion

}
