/*
 * Edits a single calendar event. It fills a form from an oCalendarEvent, writes the form back onto
 * that event, and inserts or updates it through xData, together with its attendees, notes, billing
 * notes and uploaded files. The event and the calendar id are kept in ViewState. The chosen
 * attendees ("tempUsers") and an unsaved draft ("eventPersist") are kept in Session, so postbacks
 * from list and checkbox changes keep what the user typed. ReloadControl binds the lookup lists
 * before PopulateFormValues, so that saved selections can be matched. SaveEvent runs
 * SaveFormValues, checks the times and saves; the upload and note handlers call it first when the
 * event has no id yet. Most handlers log failures and redirect to the error page.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using framework_library;
using framework_business;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using Telerik.Web.UI;
using System.Configuration;

public class controls_module_calendarEvent : System.Web.UI.UserControl
{
    #region "Controls"
    protected Label lblHeading;
    protected Label lblEventResult;
    protected ValidationSummary sumEvent;
    protected TextBox txtSubject;
    protected HtmlInputText txtStartDate;
    protected RequiredFieldValidator reqStartDate;
    protected TextBox txtStartTime;
    protected RequiredFieldValidator reqStartTime;
    protected RegularExpressionValidator valStartTime;
    protected HtmlInputText txtEndDate;
    protected RequiredFieldValidator reqEndDate;
    protected TextBox txtEndTime;
    protected RequiredFieldValidator reqEndTime;
    protected RegularExpressionValidator valEndTime;
    protected CheckBox chkNewPatient;
    protected CheckBox chkAllDay;
    protected RadSchedulerRecurrenceEditor eventRecurrence;
    protected DropDownList ddEventType;
    protected DropDownList ddRoom;
    protected DropDownList ddStatuses;
    protected TextBox txtRoomOther;
    protected Panel pnlRoomOther;
    protected HtmlInputText txbSearchPatient;
    /// <summary>
    /// Written from CalendarId whenever the form is filled or a draft is persisted, so the value
    /// posted back always matches the calendar being edited.
    /// </summary>
    protected HiddenField hfcalendarId;
    /// <summary>
    /// Holds the user id picked in the patient search; btnAddPatient_Click reads it from the raw
    /// posted form by its UniqueID rather than from the control's Value.
    /// </summary>
    protected HiddenField hfcalauto;
    protected LinkButton btnAddPatient;
    protected Repeater rptEventUsers;
    protected Panel pnlPatient;
    protected TextBox txtNewPatientName;
    protected TextBox txtNewPatientSurname;
    protected TextBox txtNewPatientEmail;
    protected TextBox txtNewPatientTel;
    protected Panel pnlNewPatient;
    protected DropDownList ddEmailReminder;
    protected Panel pnlReminder;
    protected LinkButton lnkAddBillingNote;
    protected LinkButton lnkRemoveBillingNotes;
    protected HtmlGenericControl divfBillingNotes;
    protected HtmlGenericControl divBilingNotes;
    protected LinkButton btnfAddFile;
    protected HtmlGenericControl divfTaskAttachments;
    protected HtmlGenericControl divfFiles;
    protected LinkButton btnfAddNotes;
    protected HtmlGenericControl divfTaskNotes;
    protected HtmlGenericControl divfNotes;
    protected Button btnSaveInsert;
    protected Button btnSaveUpdate;
    protected Button btnClose;
    protected Panel pnlEvent;
    protected RadAsyncUpload radUpload;
    protected RadProgressManager radProgress;
    protected Panel pnlFiles;
    protected Button btnCloseFileModal;
    protected RadEditor radNewNote;
    protected RadAsyncUpload radUploadNotes;
    protected RadProgressManager radProgressNotes;
    protected Panel pnlNoteAttachments;
    protected CheckBox chkBillingNote;
    protected Label lblNoteTypeCustom;
    protected DropDownList ddNoteCustom;
    protected HtmlGenericControl divNoteCustom;
    protected Panel pnlNotes;
    protected UpdatePanel upNotesAdd;
    protected Button btnCancelNote;
    protected Button btnSaveNote;
    #endregion

    #region "Properties"
    /// <summary>
    /// Typed views of the request's profile and application object; nothing else in this class
    /// reads them.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile { get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; } }
    protected ASP.global_asax ApplicationInstance { get { return (ASP.global_asax)this.Context.ApplicationInstance; } }
    
    /// <summary>
    /// ViewState flag that ReloadControl raises once the form has been filled; it reads false until
    /// then.
    /// </summary>
    public bool Reloaded
    {
        get
        {
            if (ViewState["reloaded"] == null)
            { return false; }
            else
            { return (bool)ViewState["reloaded"]; }
        }
        set { ViewState["reloaded"] = true; }
    }

    /// <summary>
    /// Calendar whose event types, rooms and statuses are listed and to which saved events belong.
    /// It reads 0 when never set, and the lookup queries then ask for calendarId 0.
    /// </summary>
    public int CalendarId
    {
        get
        {
            if (ViewState["calendarId"] == null)
            { return 0; }
            else
            { return (int)ViewState["calendarId"]; }
        }
        set { ViewState["calendarId"] = value; }
    }

    /// <summary>
    /// Event being edited, kept in ViewState so it round-trips with the page. When nothing is
    /// stored, a fresh instance is returned that is not written back, so changes to it are lost
    /// unless the whole object is assigned to Event again.
    /// </summary>
    public oCalendarEvent Event
    {
        get
        {
            if (ViewState["event"] == null)
            { return new oCalendarEvent(); }
            else
            { return (oCalendarEvent)ViewState["event"]; }
        }
        set { ViewState["event"] = value; }
    }

    #endregion

    #region "Event Properties"

    /// <summary>
    /// Saves the current form into the Session draft "eventPersist" so a postback caused by a list
    /// or checkbox change keeps the user's edits; ReloadControl later restores that draft when its
    /// recId matches.
    /// </summary>
    private void PersistEvent()
    {
        // A fresh draft carries only the event id and calendar id; the form values are added to it
        // below.
        oCalendarEvent persist = new oCalendarEvent();
        persist.recId = Event.recId;
        persist.calendarId = CalendarId;
        hfcalendarId.Value = CalendarId.ToString();

        // An existing draft replaces the fresh one entirely, and the form values are then written
        // onto it.
        if (utils.verifySession("eventPersist"))
        { persist = (oCalendarEvent)Session["eventPersist"]; }

        // SaveFormValues rethrows on failure, so an invalid event type or time here ends in the
        // calling handler's catch, and no draft is stored.
        SaveFormValues(ref persist);

        Session["eventPersist"] = persist;
    }

    /// <summary>
    /// Fills the whole form for Event and CalendarId: lookup lists first, then attendees, the save
    /// buttons, the saved attachments and notes, and finally the field values.
    /// </summary>
    public void ReloadControl()
    {
        try
        {
            // Lists must be bound before PopulateFormValues, which only selects a saved type, room
            // or reminder when that value is already present in its list.
            BindEventTypes();
            BindRooms();
            BindStatuses();

            ArrayList existingUsers = new ArrayList();

            // Attendees picked during this session are the default, but when the event already
            // stores user ids those are loaded instead, replacing the session list.
            if (utils.verifySession("tempUsers"))
            { existingUsers = (ArrayList)Session["tempUsers"]; }

            if (Event.users != string.Empty)
            { existingUsers = xCalendar.GetUsersForCalendar(CalendarId, Event.users); }

            // A recId of 0 or below means the event has not been saved, so only the insert button
            // is shown and there are no attachments or notes to list yet.
            if (Event.recId <= 0)
            {
                btnSaveInsert.Visible = true;
                btnSaveUpdate.Visible = false;
            }
            else
            {
                btnSaveInsert.Visible = false;
                btnSaveUpdate.Visible = true;

                BindAttachments(Event.recId, divfTaskAttachments);
                BindNotes(Event.recId, divfTaskNotes, false);
                // Billing notes are stored against the first attendee's user id rather than the
                // event. For users "12,30" the billing notes of user 12 are shown; an empty users
                // string splits to one empty entry and is skipped.
                string[] bUsers = Event.users.Split(char.Parse(","));
                if (bUsers.Length > 0 && bUsers[0] != "")
                {
                    divBilingNotes.Visible = true;
                    BindNotes(int.Parse(bUsers[0]), divfBillingNotes, true);
                }

            }
            // A draft is restored only when it belongs to this same event, so the draft of another
            // event left in Session is not applied here.
            if (utils.verifySession("eventPersist"))
            {

                oCalendarEvent _event = (oCalendarEvent)Session["eventPersist"];
                if (_event.recId == this.Event.recId)
                {
                    Event = (oCalendarEvent)Session["eventPersist"];
                }
            }


            // Saved or restored values are written last, after the lists and buttons are ready;
            // PopulateFormValues also stores existingUsers back into Session.
            PopulateFormValues(this.Event, existingUsers);

            Reloaded = true;
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    //*****************************UTILITY FUNCTIONS*****************************

    private void HandleEventTypeDisplay()
    {
        try
        {
            // An unselected or non-numeric choice leaves typeId at 0, which matches no type, so
            // nothing on the form changes.
            int typeId = 0;

            if (this.ddEventType.SelectedItem != null)
            {
                int.TryParse(this.ddEventType.SelectedItem.Value, out typeId);
            }
            ArrayList _types = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEventType),
                "recId", typeId.ToString(), "", "pal_", false);

            foreach (oCalendarEventType item in _types)
            {
                if (item.interval > 0)
                {
                    if (item.interval > 60)
                    {
                        this.chkAllDay.Checked = true;
                        this.txtStartTime.Visible = false;
                        this.txtEndTime.Visible = false;
                    }
                    else
                    {
                        this.chkAllDay.Checked = false;
                        this.txtStartTime.Visible = true;
                        this.txtEndTime.Visible = true;

                        //Handle End Time
                        DateTime _time = new DateTime();

                        // Example: start 09:15 with a 30-minute interval gives end 09:45. When the
                        // start time does not parse as HH:mm, the end time is left alone, but the
                        // end date is still copied.
                        if (DateTime.TryParseExact(this.txtStartTime.Text, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out _time))
                        {
                            this.txtEndTime.Text = _time.AddMinutes(item.interval).ToString("HH:mm");
                        }
                        // Short typed events are kept within one day by giving them the start date
                        // as their end date.
                        this.txtEndDate.Value = this.txtStartDate.Value;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows the attendee list, and shows the email reminder choice only while there is at least
    /// one attendee, since reminders are only saved when users exist.
    /// </summary>
    private void BindTempUsers(ArrayList _list)
    {
        try
        {
            this.rptEventUsers.DataSource = _list;
            this.rptEventUsers.DataBind();

            if (_list.Count > 0)
            { this.pnlReminder.Visible = true; }
            else
            { this.pnlReminder.Visible = false; }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists the active event types of this calendar in their configured sequence; the criteria
    /// values "1,&lt;calendarId&gt;" pair in order with the fields "isActive, calendarId".
    /// </summary>
    private void BindEventTypes()
    {
        try
        {
            this.ddEventType.Items.Clear();

            DataTable RsltTable = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCalendarEventType),
                "isActive, calendarId", "1," + this.CalendarId, "sequence", "pal_", false);

            this.ddEventType.DataSource = RsltTable;
            this.ddEventType.DataTextField = "name";
            this.ddEventType.DataValueField = "recId";
            this.ddEventType.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists the active statuses of this calendar. SaveFormValues parses the selected value as an
    /// int, so this list needs a selection when saving.
    /// </summary>
    private void BindStatuses()
    {
        try
        {
            this.ddStatuses.Items.Clear();

            DataTable RsltTable = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCalendarStatus),
                "isActive, calendarId", "1," + this.CalendarId, "", "pal_", false);

            this.ddStatuses.DataSource = RsltTable;
            this.ddStatuses.DataTextField = "status";
            this.ddStatuses.DataValueField = "recId";
            this.ddStatuses.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists the active rooms of this calendar by id. SaveFormValues treats the value "Other" as
    /// free text and any other value as a room id.
    /// </summary>
    private void BindRooms()
    {
        try
        {
            DataTable RsltTable = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oCalendarRoom),
                "isActive, calendarId", "1," + this.CalendarId, "", "pal_", false);

            this.ddRoom.DataSource = RsltTable;
            this.ddRoom.DataTextField = "name";
            this.ddRoom.DataValueField = "recId";
            this.ddRoom.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Converts "HH:mm" text by fixed positions: characters 0-1 are the hours and 3-4 are the
    /// minutes, so "08:30" gives 8 hours 30 minutes and the separator is not checked. On bad input
    /// the error is logged, a redirect to the error page is queued, and a zero span is returned.
    /// </summary>
    private TimeSpan ConvertStringToTimeSpan(string time)
    {
        try
        {
            return new TimeSpan(int.Parse(time.Substring(0, 2)), int.Parse(time.Substring(3, 2)), 0);
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
            return new TimeSpan();
        }
    }

    /// <summary>
    /// Removes every event stored as an exception of this series, meaning every event whose
    /// recurrenceParentId is the master's recId. Any failure is swallowed, so the caller carries
    /// on, and events not yet deleted remain.
    /// </summary>
    private void DeleteRecurrenceExceptions(oCalendarEvent masterEvent)
    {
        try
        {
            ArrayList _exceptions = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent),
                    "recurrenceParentId", masterEvent.recId.ToString(), "", "pal_", false);

            foreach (oCalendarEvent _exception in _exceptions)
            {
                xData.DeleteTyped("recId", _exception.recId.ToString(), typeof(oCalendarEvent), "pal_", false);

            }
        }
        catch { }
    }

    /// <summary>
    /// Copies the form onto the given event: start and end, type, room, status, new-contact
    /// details, recurrence rule, attendee ids and email reminder. The event is passed by ref so
    /// PersistEvent and SaveEvent can hand in their own instance. It throws on an invalid event
    /// type, and it rethrows any other error after logging it.
    /// </summary>
    private void SaveFormValues(ref oCalendarEvent _event)
    {
        try
        {

            // Only the first oSetup record is read; its recId becomes the event's customerId, or 0
            // when no setup record exists.
            oSetup _setup = new oSetup();
            foreach (object _item in xData.GetTypedCollection("recId",
                typeof(oSetup), "", "pal_", false))
            {
                _setup = (oSetup)_item;
                break;
            }
            DateTime tsEventStart = utils.formatStringToDate(this.txtStartDate.Value);
            DateTime tsEventEnd = utils.formatStringToDate(this.txtEndDate.Value);

            // Timed events add the typed times to their dates. All-day events keep midnight, and a
            // one-day all-day event, whose start and end dates are equal, ends at midnight of the
            // following day, so its length is one full day.
            if (!this.chkAllDay.Checked)
            {
                tsEventStart = tsEventStart.Add(ConvertStringToTimeSpan(this.txtStartTime.Text));
                tsEventEnd = tsEventEnd.Add(ConvertStringToTimeSpan(this.txtEndTime.Text));
            }
            else
            {
                if (tsEventStart == tsEventEnd)
                { tsEventEnd = tsEventEnd.AddDays(1); }
            }
            int typeId = 0;
            // Non-numeric entries such as "Manage" or "Separator", or no selection at all, fall
            // back to the first item in the list. An empty list leaves SelectedItem null, and the
            // following parse then throws into the catch.
            if (this.ddEventType.SelectedItem == null || this.ddEventType.SelectedItem.Value == "Manage" || this.ddEventType.SelectedItem.Value == "Separator")
            {
                this.ddEventType.ClearSelection();
                this.ddEventType.SelectedIndex = 0;
            }
            int.TryParse(this.ddEventType.SelectedItem.Value, out typeId);

            // Saving without a real type is refused by throwing, which the catch below rethrows to
            // the caller.
            if (typeId <= 0)
            { throw new Exception("Invalid Event Type " + this.ddEventType.SelectedItem.Value); }

            _event.calendarEventTypeId = typeId;

            int roomId = 0;
            string roomOther = string.Empty;
            // Choosing "Other" saves the typed room name with room id 0; any other choice saves
            // the parsed room id with an empty name. When nothing is selected, both are empty.
            if (this.ddRoom.SelectedItem != null)
            {
                if (this.ddRoom.SelectedItem.Value == "Other")
                    roomOther = this.txtRoomOther.Text.Trim();
                else
                    int.TryParse(this.ddRoom.SelectedItem.Value, out roomId);
            }
            _event.calendarRoomId = roomId;
            _event.calendarRoomOther = roomOther;
            _event.calendarId = this.CalendarId;
            _event.customerId = _setup.recId;
            _event.end = tsEventEnd;
            // Throws when the status list has no selection, which ends in the catch below.
            _event.statusId = int.Parse(this.ddStatuses.SelectedValue);
            _event.isNewContact = this.chkNewPatient.Checked;
            _event.newContactName = this.txtNewPatientName.Text;
            _event.newContactSurname = this.txtNewPatientSurname.Text;
            _event.newContactTel = this.txtNewPatientTel.Text;
            _event.newContactEmail = this.txtNewPatientEmail.Text;

            // The existing rule is read against the event's stored start, because _event.start is
            // only overwritten further down, after this block.
            if (_event.recurrenceRule != null && _event.recurrenceRule != string.Empty)
            {
                //SORT OUT recurrence here
                RecurrenceRule existingRecurrence;
                RecurrenceRule.TryParse(_event.recurrenceRule, out existingRecurrence);
                existingRecurrence.Range.Start = _event.start;
                existingRecurrence.Range.EventDuration = (_event.end - _event.start);

                // The editor no longer holds a rule, so the series ends. Its stored exception
                // events are deleted and the rule is cleared.
                if (this.eventRecurrence == null || this.eventRecurrence.RecurrenceRule == null)
                {
                    //JUST DELETE ALL CHILD REOCCURANCE EVENTS, AND THE RULE
                    DeleteRecurrenceExceptions(_event);
                    _event.recurrenceRule = "";
                }
                else
                {
                    //The recurrence changed and still exists, so just set the recurrence rule, and let the scheduler create your recurrence instances at the defined dates
                    RecurrenceRule newRecurrence;
                    RecurrenceRule.TryParse(this.eventRecurrence.RecurrenceRule.ToString(), out newRecurrence);
                    newRecurrence.Range.Start = tsEventStart;
                    newRecurrence.Range.EventDuration = (tsEventEnd - tsEventStart);

                    // Each excluded date is moved to the new start time so it still matches an
                    // occurrence. For example, an exception on a given day at 09:00 becomes that
                    // day at 10:30 when the event now starts at 10:30, and it is marked as UTC.
                    foreach (DateTime _exception in existingRecurrence.Exceptions)
                    {
                        var instance = DateTime.SpecifyKind(_exception.Date + tsEventStart.TimeOfDay, DateTimeKind.Utc);
                        newRecurrence.Exceptions.Add(instance);
                    }
                    _event.recurrenceRule = newRecurrence.ToString();

                }
            }
            else if (this.eventRecurrence != null && this.eventRecurrence.RecurrenceRule != null)
            {
                //CREATE NEW RULE
                RecurrenceRule newRecurrence;
                RecurrenceRule.TryParse(this.eventRecurrence.RecurrenceRule.ToString(), out newRecurrence);
                newRecurrence.Range.Start = tsEventStart;
                newRecurrence.Range.EventDuration = (tsEventEnd - tsEventStart);

                _event.recurrenceRule = newRecurrence.ToString();

            }
            // An empty string rather than null is stored, because PopulateFormValues compares the
            // rule with "".
            if (_event.recurrenceRule == null)
                _event.recurrenceRule = "";
            _event.start = tsEventStart;
            _event.subject = txtSubject.Text;
            // Attendee ids are joined from the Session list in order. Users 4 and 7 give "4,7",
            // and no list gives "", which also turns the reminder off below.
            string tempUsers = "";
            if (utils.verifySession("tempUsers"))
            {
                foreach (oUser _tUser in (ArrayList)Session["tempUsers"])
                {
                    if (tempUsers == "")
                    { tempUsers = _tUser.recId.ToString(); }
                    else
                    { tempUsers += "," + _tUser.recId; }
                }
            }
            _event.users = tempUsers;
            _event.isEmailReminder = false;
            _event.emailReminderMin = 0;
            // A reminder is saved only when there are attendees and a choice other than "None";
            // the chosen value is parsed as a count of minutes.
            if (_event.users != "" && ddEmailReminder.SelectedItem != null)
            {
                if (ddEmailReminder.SelectedItem.Value != "None")
                {
                    _event.isEmailReminder = true;
                    _event.emailReminderMin = int.Parse(ddEmailReminder.SelectedItem.Value);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            // Rethrown so the caller does not save an event the form could not fill.
            throw;
        }
    }

    /// <summary>
    /// Marks one occurrence of the parent series as an exception, so the series no longer generates
    /// it, and stores the updated rule on the parent. Nothing changes when no event with the
    /// recurrenceParentId is found.
    /// </summary>
    private void SaveRecurrenceException(oCalendarEvent _event, DateTime occurrenceStart)
    {
        try
        {
            ArrayList _parents = xData.GetTypedByCriteriaSpecific("recId", typeof(oCalendarEvent),
                "recId", _event.recurrenceParentId.ToString(), "", "pal_", false);

            if (_parents != null && _parents.Count > 0)
            {
                oCalendarEvent _parent = (oCalendarEvent)_parents[0];

                //EXCEPTION EVENT - ADD TO PARENT 
                RecurrenceRule existingRecurrence;
                // The parent's own start and end set the rule's range, so the excluded instance
                // uses the parent's time of day.
                RecurrenceRule.TryParse(_parent.recurrenceRule, out existingRecurrence);
                existingRecurrence.Range.Start = _parent.start;
                existingRecurrence.Range.EventDuration = (_parent.end - _parent.start);


                // The occurrence left out is the one edited, on its own date, wherever the edit moved it.
                var instance = DateTime.SpecifyKind(occurrenceStart.Date + _parent.start.TimeOfDay, DateTimeKind.Utc);

                existingRecurrence.Exceptions.Add(instance);
                _parent.recurrenceRule = existingRecurrence.ToString();

                // Only the parent's record is rewritten; the edited occurrence itself was already
                // saved by SaveEvent.
                xData.UpdateTyped("recId", _parent.recId.ToString(), typeof(oCalendarEvent), _parent, "pal_", false);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Writes an event into the form using the same formats that SaveFormValues reads back: dates
    /// as dd/MM/yyyy and times as HH:mm. It also stores the given users as the Session attendee
    /// list.
    /// </summary>
    private void PopulateFormValues(oCalendarEvent _event, ArrayList _users)
    {
        try
        {
            this.txtSubject.Text = _event.subject;
            this.txtStartDate.Value = _event.start.ToString("dd/MM/yyyy");
            this.txtEndDate.Value = _event.end.ToString("dd/MM/yyyy");
            this.txtStartTime.Text = _event.start.ToString("HH:mm");
            this.txtEndTime.Text = _event.end.ToString("HH:mm");

            // Midnight for both start and end is read as an all-day event. This matches how
            // SaveFormValues stores all-day events, so such events reopen with the time fields
            // hidden.
            if (this.txtStartTime.Text == "00:00" && this.txtEndTime.Text == "00:00")
            {
                this.chkAllDay.Checked = true;
                this.txtStartTime.Visible = false;
                this.txtEndTime.Visible = false;
            }
            else
            {
                this.chkAllDay.Checked = false;
                this.txtStartTime.Visible = true;
                this.txtEndTime.Visible = true;
            }

            if (_event.statusId > 0)
                this.ddStatuses.SelectedValue = _event.statusId.ToString();

            // An event stored as an exception of a series cannot edit the recurrence; only the
            // series' own event shows and edits the rule.
            if (_event.recurrenceParentId != 0)
            { this.eventRecurrence.Enabled = false; }
            else
            {
                if (_event.recurrenceRule != "")
                {
                    RecurrenceRule outputRecurrence;
                    RecurrenceRule.TryParse(_event.recurrenceRule, out outputRecurrence);

                    // The editor needs the rule's range tied to this event's start and length to
                    // show the pattern correctly.
                    outputRecurrence.Range.Start = _event.start;
                    outputRecurrence.Range.EventDuration = (_event.end - _event.start);

                    eventRecurrence.RecurrenceRule = outputRecurrence;

                }
            }
            // Each saved id is selected only when that value is present in its list, so an
            // inactive type or room leaves the default selection.
            if (this.ddEventType.Items.FindByValue(_event.calendarEventTypeId.ToString()) != null)
                this.ddEventType.SelectedValue = _event.calendarEventTypeId.ToString();
            // A free-text room selects the "Other" entry when the list has one and shows the text
            // box; otherwise the saved room id is selected and the text box is hidden.
            if (_event.calendarRoomOther != "")
            {
                this.txtRoomOther.Text = _event.calendarRoomOther;
                this.pnlRoomOther.Visible = true;
                if (this.ddRoom.Items.FindByValue("Other") != null)
                {
                    this.ddRoom.ClearSelection();
                    this.ddRoom.Items.FindByValue("Other").Selected = true;
                }
            }
            else
            {
                if (this.ddRoom.Items.FindByValue(_event.calendarRoomId.ToString()) != null)
                {
                    this.pnlRoomOther.Visible = false;
                    this.ddRoom.SelectedValue = _event.calendarRoomId.ToString();
                }
            }

            // Storing the list makes these attendees the working list, which later adds, removals
            // and SaveFormValues change.
            Session["tempUsers"] = _users;
            BindTempUsers(_users);

            if (_users != null)
            {
                // The reminder minutes are selected only when the event has attendees and a
                // reminder set, and only if that minute value is one of the list's options.
                if (_users.Count > 0 && _event.isEmailReminder)
                {
                    this.pnlReminder.Visible = true;
                    if (this.ddEmailReminder.Items.FindByValue(_event.emailReminderMin.ToString()) != null)
                        this.ddEmailReminder.SelectedValue = _event.emailReminderMin.ToString();
                }
            }

            this.chkNewPatient.Checked = _event.isNewContact;
            this.txtNewPatientName.Text = _event.newContactName;
            this.txtNewPatientSurname.Text = _event.newContactSurname;
            this.txtNewPatientTel.Text = _event.newContactTel;
            this.txtNewPatientEmail.Text = _event.newContactEmail;
            this.hfcalendarId.Value = this.CalendarId.ToString();

            // Runs last, so the patient panels match the restored checkbox.
            ToggleNewPatient();
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private bool SaveEvent()
    {
        bool _result = false;
        oCalendarEvent _calendarEvent = new oCalendarEvent();
        try
        {
            if (this.Event.recId > 0)
            {
                _calendarEvent = this.Event;
                SaveFormValues(ref _calendarEvent);

                if (_calendarEvent.end < _calendarEvent.start)
                {
                    this.lblEventResult.Text = "Event cannot end before it starts.";
                    this.lblEventResult.Visible = true;
                    return false;
                }
                _calendarEvent.dateUpdated = System.DateTime.Now;

                if (utils.verifySession("user"))
                { _calendarEvent.userIdUpdated = ((oUser)Session["user"]).recId; }

                if (xData.UpdateTyped("recId",
                    _calendarEvent.recId.ToString(), typeof(oCalendarEvent), _calendarEvent, "pal_", false))
                {
                    this.Event = _calendarEvent;
                    _result = true;

                }
            }
            else
            {
                _calendarEvent = this.Event;
                DateTime occurrenceStart = _calendarEvent.start;
                SaveFormValues(ref _calendarEvent);
                if (_calendarEvent.end < _calendarEvent.start)
                {
                    this.lblEventResult.Text = "Event cannot end before it starts.";
                    this.lblEventResult.Visible = true;
                    return false;
                }

                _calendarEvent.dateSaved = System.DateTime.Now;
                if (utils.verifySession("user"))
                { _calendarEvent.userIdSaved = ((oUser)Session["user"]).recId; }

                _calendarEvent.recId = xData.SaveTyped("recId", typeof(oCalendarEvent), _calendarEvent, "pal_", false);

                if (_calendarEvent.recId > 0)
                {
                    this.Event = _calendarEvent;
                    _result = true;
                }

                if (_calendarEvent.recurrenceParentId > 0)
                {
                    this.SaveRecurrenceException(_calendarEvent, occurrenceStart);
                }

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
        return _result;
    }
    #endregion

    #region "Event methods"

    /// <summary>
    /// Shows either the new-contact fields or the existing patient search, never both, according to
    /// the checkbox.
    /// </summary>
    private void ToggleNewPatient()
    {
        try
        {
            if (this.chkNewPatient.Checked)
            {
                this.pnlNewPatient.Visible = true;
                this.pnlPatient.Visible = false;
            }
            else
            {
                this.pnlNewPatient.Visible = false;
                this.pnlPatient.Visible = true;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Hides the time boxes for all-day events. Unchecking gives an event still at midnight the
    /// default times 08:00 to 09:00, and sets the end date to the start date so the event fits in
    /// one day.
    /// </summary>
    protected void chkAllDay_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            CheckBox _chk = (CheckBox)sender;
            if (_chk != null)
            {
                if (_chk.Checked){
                    this.txtStartTime.Visible = false;
                    this.txtEndTime.Visible = false;
                }
                else
                {
                    if (this.txtStartTime.Text == "00:00")
                    {
                        this.txtStartTime.Text = "08:00";
                        this.txtEndTime.Text = "09:00";
                    }
                    this.txtEndDate.Value = this.txtStartDate.Value;
                    this.txtStartTime.Visible = true;
                    this.txtEndTime.Visible = true;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Adds the patient chosen in the search to the Session attendee list. The id must be a
    /// positive number and must resolve, through xCalendar for this calendar, to a user with a
    /// recId above 0; otherwise nothing changes.
    /// </summary>
    protected void btnAddPatient_Click(object sender, EventArgs e)
    {
        try
        {
            string userId = string.Empty;
            if (Request.Form[hfcalauto.UniqueID] != null)
            {
                userId = Request.Form[hfcalauto.UniqueID];
            }
            if (userId != string.Empty)
            {
                int _userId = 0;
                int.TryParse(userId, out _userId);
                if (_userId > 0)
                {
                    ArrayList _tempUsers = new ArrayList();
                    if (utils.verifySession("tempUsers"))
                    { _tempUsers = (ArrayList)Session["tempUsers"]; }
                    bool exists = false;

                    // Duplicates are detected by recId. A user already in the list is not added
                    // again, but the list is still rebound and the billing notes area is shown.
                    foreach (object _item in _tempUsers)
                    {
                        if (((oUser)_item).recId == _userId)
                        {
                            exists = true;
                            break;
                        }
                    }

                    oUser _user = new oUser();

                    foreach (object _item in xCalendar.GetUsersForCalendar(this.CalendarId, _userId.ToString()))
                    {
                        _user = (oUser)_item;
                        break;
                    }
                    if (_user.recId > 0)
                    {
                        if (!exists)
                            _tempUsers.Add(_user);
                        Session["tempUsers"] = _tempUsers;
                        BindTempUsers(_tempUsers);
                        this.divBilingNotes.Visible = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Removes the attendee whose id is the link's CommandArgument. Walking backwards keeps the
    /// remaining indexes valid while items are removed, and every entry with that id is dropped.
    /// </summary>
    protected void lnkRemoveEventUser_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int userId = int.Parse(((LinkButton)sender).CommandArgument);

                if (utils.verifySession("tempUsers"))
                {
                    ArrayList _users = (ArrayList)Session["tempUsers"];

                    for (int i = _users.Count - 1; i >= 0; i--)
                    {
                        if (((oUser)_users[i]).recId == userId)
                        {
                            _users.RemoveAt(i);
                        }
                    }

                    Session["tempUsers"] = _users;
                    BindTempUsers(_users);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The draft is saved before the type's interval changes the times, so edits typed before this
    /// postback survive.
    /// </summary>
    protected void ddEventType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            PersistEvent();
            HandleEventTypeDisplay();

        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The free-text room box is shown only while "Other" is chosen; the draft then stores the new
    /// choice.
    /// </summary>
    protected void ddRoom_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            this.pnlRoomOther.Visible = false;

            if (((DropDownList)sender).SelectedItem.Value == "Other")
            { this.pnlRoomOther.Visible = true; }

            PersistEvent();
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            // The form's lists end with its own save, not with the save a note or file makes first.
            if (SaveEvent())
            {
                // After a successful save, the attendee list and draft are cleared so they do not
                // carry over to the next event opened, and "eventUpdated" is set in Session.
                utils.disposeSession("tempUsers");
                utils.disposeSession("eventPersist");

                Session["eventUpdated"] = 1;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Closing discards the unsaved draft and attendee list without saving anything.
    /// </summary>
    protected void btnClose_Click(object sender, EventArgs e)
    {
        utils.disposeSession("eventPersist");
        utils.disposeSession("tempUsers");
    }

    /// <summary>
    /// The draft is saved first so the other typed values survive the postback that switches the
    /// patient panels.
    /// </summary>
    protected void chkNewPatient_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            PersistEvent();
            ToggleNewPatient();
        }
        catch (Exception ex)
        {
            exception.HandleException("CalendarEvent:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
                Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region "Attachment Methods"

    /// <summary>
    /// Turns the icon associated with a file on the server's disk into an inline PNG data URI.
    /// "/images/doc.png" is returned only when no icon is returned, and any error is rethrown with
    /// its message, ending in the caller's catch.
    /// </summary>
    private string GetFileTypeImage(string fileLocation)
    {
        string _Icon = "/images/doc.png";
        try
        {
            System.Drawing.Icon _cIcon = System.Drawing.Icon.ExtractAssociatedIcon(fileLocation);
            if (_cIcon != null)
            {
                Byte[] imageData = new byte[0];
                using (_cIcon)
                using (System.Drawing.Image _img = _cIcon.ToBitmap())
                using (MemoryStream ms = new MemoryStream())
                {

                    _img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    // MemoryStream.ToArray still returns the written bytes after Close, so reading
                    // the data here works.
                    ms.Close();
                    imageData = ms.ToArray();
                }
                string base64Image = Convert.ToBase64String(imageData);
                _Icon = string.Format("data:image/png;base64,{0}", base64Image);
            }

            return _Icon;
        }
        catch (Exception ex)
        {
            throw new Exception("Icon conversion to image failed. " + ex.Message);
        }
    }

    /// <summary>
    /// Builds the HTML list of the event's attachments, newest first, from moduleId 22 and the
    /// event id. Nothing is rendered when there are none, and the control is then emptied.
    /// </summary>
    private void BindAttachments(int eventId, HtmlGenericControl parentControl)
    {
        try
        {
            handler.ReturnSetup(false);
            StringBuilder sb = new StringBuilder();
            ArrayList _attachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId",
                22 + "," + eventId.ToString(), "dateSaved DESC", "pal_", false);

            if (_attachments.Count > 0)
            {
                sb.AppendLine("<div class=\"list-group\">");

                foreach (oAttachment _attachment in _attachments)
                {
                    string user = "";

                    // Only the first matching user name is used; an uploader who is not found
                    // leaves the name blank in the caption.
                    foreach (object ouser in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", _attachment.userIdSaved.ToString(), string.Empty, "pal_", false))
                    {
                        user = ((ovUserShared)ouser).name;
                        break;
                    }
                    string msg = "(" + user + " - " + utils.fixDate(_attachment.dateSaved) + ")";
                    string FileLocation = "";
                    string FilePath = "";
                    string attachment = "";

                    // Plain files link to their stored path in a new tab. Images open a preview
                    // modal, with their title, caption and path passed in encoded data attributes.
                    if (_attachment.typeId == (int)pNums.AttachmentType.File)
                    {
                        FileLocation = Server.MapPath("~/upload/" + _attachment.folderName + "/file/" + _attachment.fileName);
                        FilePath = _attachment.sourcePath + "/upload/" + _attachment.folderName + "/file/" + _attachment.fileName;

                        attachment = "<a class=\"list-group-item\" href=\"" + Server.HtmlEncode(FilePath) + "\" target=\"_blank\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(FileLocation) + "\" />" + Server.HtmlEncode(_attachment.display) + "</a>";
                    }
                    else
                    {
                        FileLocation = Server.MapPath("~/upload/" + _attachment.folderName + "/image/" + _attachment.fileName);
                        FilePath = _attachment.sourcePath + "/upload/" + _attachment.folderName + "/image/" + _attachment.fileName;
                        attachment = "<a class=\"palette-preview list-group-item\" href=\"#\" data-toggle=\"modal\" data-title=\"" + Server.HtmlEncode(_attachment.display) + "\" data-caption=\"" + Server.HtmlEncode(msg) + "\" data-target=\"#image-preview\" data-image=\"" + Server.HtmlEncode(FilePath) + "\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(FileLocation) + "\" />" + Server.HtmlEncode(_attachment.display) + "</a>";
                    }
                    sb.AppendLine(attachment);
                }
                sb.AppendLine("</div>");
            }

            parentControl.InnerHtml = sb.ToString();

        }
        catch (Exception ex)
        {
            exception.HandleException("Task:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);

            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region "Notes Methods"
    /// <summary>
    /// Renders notes for one entity as collapsible panels, newest first. With isBilling the entity
    /// is an attendee's user id and only typeId 10 notes are shown; otherwise every note of the
    /// event except typeId 10.
    /// </summary>
    private void BindNotes(int entityId, HtmlGenericControl parentControl, bool isBilling)
    {
        try
        {
            // Cleared first, so an entity without notes ends with an empty area rather than the
            // previous list.
            parentControl.InnerHtml = "";
            ArrayList notes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote),
                "moduleId,entityId", 22 + "," + entityId.ToString(), "", "pal_", false);
            if (isBilling)
            {
                ArrayList remNotes = new ArrayList();
                foreach (oNote _note in notes)
                {
                    if (_note.typeId == 10)
                        remNotes.Add(_note);

                }
                notes = remNotes;
            }
            else
            {
                ArrayList remNotes = new ArrayList();
                foreach (oNote _note in notes)
                {
                    if (_note.typeId != 10)
                        remNotes.Add(_note);

                }
                notes = remNotes;
            }
            if (notes != null && notes.Count > 0)
            {

                oNote[] sortedNotes = notes.OfType<oNote>().OrderByDescending(n => n.dateSaved).ToArray();
                StringBuilder sb = new StringBuilder();
                bool first = true;
                foreach (oNote _note in sortedNotes)
                {
                    sb.Append("<div style=\"margin-bottom:5px\" class=\"panel panel-success\" runat=\"server\" id=\"divfNote" + _note.recId + "\" > ");
                    sb.AppendLine("<div style=\"padding:0px 0px 0px 5px\" class=\"panel-heading\">");
                    sb.AppendLine(Server.HtmlEncode(_note.title));
                    sb.AppendLine("<a role=\"button\" data-toggle=\"collapse\" class=\"pull-right\" data-parent=\"#accordion\" ");
                    sb.AppendLine(" href=\"#tog" + _note.recId + "\" aria-expanded=\"true\" aria-controls=\"tog" + _note.recId + "\">");
                    sb.AppendLine("<span class=\"glyphicon glyphicon-resize-vertical\" aria-hidden=\"true\"></span>");
                    sb.AppendLine("</a>");
                    sb.AppendLine("</div>");
                    // Only the newest note starts expanded; the "in" class opens it.
                    if (first)
                    {
                        sb.AppendLine("<div id=\"tog" + _note.recId + "\" class=\"panel-collapse collapse in\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");
                        first = false;
                    }
                    else
                        sb.AppendLine("<div id=\"tog" + _note.recId + "\" class=\"panel-collapse collapse\" role=\"tabpanel\" aria-labelledby=\"headingOne\">");

                    sb.AppendLine("<div class=\"panel-body\">");
                    sb.AppendLine("<div class=\"row\">");
                    sb.AppendLine("<div class=\"col-md-12\">");
                    sb.AppendLine("<div class=\"form-horizontal\">");
                    sb.AppendLine("<div class=\"row\">");
                    //CUSTOM
                    if (_note.customValue != string.Empty)
                    {
                        sb.AppendLine("<div style=\"padding:0px 0px 0px 10px\">");
                        // A custom value is labelled with the customItem of the note's type. When
                        // that type is not found, the value is shown without a label.
                        foreach (oNoteType _typ in xData.GetTypedByCriteriaSpecific(
                            "recId", typeof(oNoteType), "recId", _note.typeId.ToString(), string.Empty,
                            "pal_", false))
                            sb.AppendLine("<b>" + Server.HtmlEncode(_typ.customItem) + ": ");
                        sb.AppendLine(Server.HtmlEncode(_note.customValue) + "</b></div>");
                    }
                    sb.AppendLine("<div style=\"padding:0px 0px 0px 10px\">" + Server.HtmlEncode(_note.caption) + "</div>");
                    // Each note's files are stored against the note itself, under the REF_NOTE
                    // module, not against the event.
                    ArrayList attachments = xData.GetTypedByCriteriaSpecific("recId", typeof(oAttachment), "moduleId,entityId",
                    (int)pNums.Final.REF_NOTE + "," + _note.recId.ToString(), "", "pal_", false);
                    if (attachments.Count > 0)
                    {
                        sb.AppendLine("<div class=\"list-group\">");
                        foreach (oAttachment _attachment in attachments)
                        {
                            string user = "";

                            foreach (object ouser in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", _attachment.userIdSaved.ToString(), string.Empty, "pal_", false))
                            {
                                user = ((ovUserShared)ouser).name;
                                break;
                            }
                            string msg = "(" + user + " - " + utils.fixDate(_attachment.dateSaved) + ")";
                            string FileLocation = "";
                            string FilePath = "";
                            string attachment = "";
                            if (_attachment.typeId == (int)pNums.AttachmentType.File)
                            {
                                FileLocation = Server.MapPath("~/upload/" + _attachment.folderName + "/file/" + _attachment.fileName);
                                FilePath = _attachment.sourcePath + "/upload/" + _attachment.folderName + "/file/" + _attachment.fileName;
                                attachment = "<a class=\"list-group-item\" href=\"" + Server.HtmlEncode(FilePath) + "\" target=\"_blank\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(FileLocation) + "\" />" + Server.HtmlEncode(_attachment.display) + "</a>";
                            }
                            else
                            {
                                FileLocation = Server.MapPath("~/upload/" + _attachment.folderName + "/image/" + _attachment.fileName);
                                FilePath = _attachment.sourcePath + "/upload/" + _attachment.folderName + "/image/" + _attachment.fileName;
                                attachment = "<a class=\"palette-preview list-group-item\" href=\"#\" data-toggle=\"modal\" data-title=\"" + Server.HtmlEncode(_attachment.display) + "\" data-caption=\"" + Server.HtmlEncode(msg) + "\" data-target=\"#image-preview\" data-image=\"" + Server.HtmlEncode(FilePath) + "\"><img  height=\"20px\" width=\"20px\" src=\"" + GetFileTypeImage(FileLocation) + "\" />" + Server.HtmlEncode(_attachment.display) + "</a>";
                            }
                            sb.AppendLine(attachment);
                        }
                        sb.AppendLine("</div>");
                    }

                    sb.AppendLine("</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("</div>");
                }

                parentControl.InnerHtml = sb.ToString();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("Task:",
                System.Reflection.MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);

            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region "Attachments & Notes logic"
    /// <summary>
    /// Opens the file upload modal in the browser after this postback.
    /// </summary>
    protected void btnfAddFile_Click(object sender, EventArgs e)
    {
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfFileModal", "$('#modAddFile').modal(); ", true);
    }

    /// <summary>
    /// Resets the note modal for an ordinary event note, which can take attachments, then refreshes
    /// its update panel so the cleared fields reach the browser.
    /// </summary>
    protected void btnfAddNotes_Click(object sender, EventArgs e)
    {
        this.lblNoteTypeCustom.Text = string.Empty;
        this.divNoteCustom.Visible = false;
        this.chkBillingNote.Checked = false;
        this.radNewNote.Content = "";
        this.pnlNoteAttachments.Visible = true;
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfNoteModal", "$('#modAddNote').modal();", true);
        upNotesAdd.Update();
    }
    /// <summary>
    /// Same reset as for an ordinary note, but it marks the note as billing, which
    /// btnSaveNote_Click reads, and hides note attachments.
    /// </summary>
    protected void lnkAddBillingNote_Click(object sender, EventArgs e)
    {
        this.lblNoteTypeCustom.Text = string.Empty;
        this.divNoteCustom.Visible = false;
        this.chkBillingNote.Checked = true;
        this.radNewNote.Content = "";
        this.pnlNoteAttachments.Visible = false;
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfNoteModal", "$('#modAddNote').modal();", true);
        upNotesAdd.Update();
    }
    /// <summary>
    /// Deletes every billing note (typeId 10, moduleId 22) of the first attendee and redraws that
    /// list. Events without attendees are left untouched.
    /// </summary>
    protected void lnkRemoveBillingNotes_Click(object sender, EventArgs e)
    {
        string[] bUsers = Event.users.Split(char.Parse(","));
        if (bUsers.Length > 0 && bUsers[0] != "")
        {
            xData.DeleteTyped("moduleId,entityId,typeId", "22," + bUsers[0] + ",10", typeof(oNote), "pal_", false);
            BindNotes(int.Parse(bUsers[0]), divfBillingNotes, true);
        }
    }

    /// <summary>
    /// Stores one uploaded file against the event, saving the event first when it has no id.
    /// Without a logged-in user, or when that first save fails, nothing is stored.
    /// </summary>
    protected void radUpload_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        oAttachment _attachment = new oAttachment();
        try
        {
            oUser _user = new oUser();
            if (utils.verifySession("user"))
            { _user = (oUser)Session["user"]; }
            else
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }

            if (this.Event.recId == 0)
            {
                if (!this.SaveEvent())
                { return; }
            }

            int entityId = this.Event.recId;

            _attachment.entityId = entityId;
            _attachment.moduleId = 22;
            _attachment.isActive = true;
            // A content type beginning with "image" decides whether the file is kept as an image
            // or as a plain file.
            _attachment.typeId = e.File.ContentType.StartsWith("image") ? (int)pNums.AttachmentType.Image : (int)pNums.AttachmentType.File;
            String saveFolder = "calendar/";

            // Files go under calendar/<event id>, so each event has its own upload folders.
            saveFolder += Event.recId.ToString();

            _attachment.folderName = saveFolder;
            int userId = _user.recId;

            if (_attachment.recId > 0)
            {
                _attachment.userIdUpdated = userId;
                _attachment.dateUpdated = System.DateTime.Now;
            }
            else
            {
                _attachment.userIdSaved = userId;
                _attachment.dateSaved = System.DateTime.Now;
            }

            // A name without an extension keeps all of it as its display and adds no extension.
            int extensionStart = e.File.FileName.LastIndexOf(".");
            if (extensionStart < 0) { extensionStart = e.File.FileName.Length; }
            // Example: "scan.pdf" on event 42 gives the display "scan" and a file name of 42_
            // followed by nine random characters and ".pdf"; the random part keeps names with the
            // same display apart.
            _attachment.display = e.File.FileName.Substring(0, extensionStart);
            _attachment.fileName = _attachment.entityId + "_" + utils.RandomString(9, true) + e.File.FileName.Substring(extensionStart);

            String Im = Server.MapPath("~/upload/" + _attachment.folderName + "/image/");
            String Th = Server.MapPath("~/upload/" + _attachment.folderName + "/thumb/");
            String uTemp = Server.MapPath("~/upload/" + _attachment.folderName + "/temp/");
            String Fl = Server.MapPath("~/upload/" + _attachment.folderName + "/file/");

            // All four folders are prepared before any file is written.
            utils.validateFolder(Im);
            utils.validateFolder(Th);
            utils.validateFolder(uTemp);
            utils.validateFolder(Fl);
            // The "WebAddy" setting is stored as the base of the public link that BindAttachments
            // builds.
            _attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
            if (_attachment.typeId == pNums.AttachmentType.Image.GetHashCode())
            {
                // Images are first saved to temp, then written as a 383 by 264 thumbnail and as a
                // resized image of 400.
                e.File.SaveAs(uTemp + _attachment.fileName);
                utils.ResizeCropImagePrecise(uTemp + _attachment.fileName, Th, _attachment.fileName, 383, 264, false);
                utils.ResizeImage(uTemp + _attachment.fileName, Im, _attachment.fileName, 400, true, true);
            }
            else
            {
                e.File.SaveAs(Fl + _attachment.fileName);
            }

            if (_attachment.recId > 0)
            {
                xData.UpdateTyped("recId", _attachment.recId.ToString(), typeof(oAttachment), _attachment, "pal_", false);
                utils.disposeSession("Attachment");
            }
            else
            {
                _attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), _attachment, "pal_", false);
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:",
               System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
               Session["user"], true);

            Response.Redirect("/error", false);
        }

    }
    /// <summary>
    /// Redraws the attachment and note lists so new uploads appear, then removes the modal backdrop
    /// left behind by the closed dialog.
    /// </summary>
    protected void btnCloseFileModal_Click(object sender, EventArgs e)
    {
        BindAttachments(Event.recId, divfTaskAttachments);
        BindNotes(Event.recId, divfTaskNotes, false);
        string[] bUsers = Event.users.Split(char.Parse(","));
        if (bUsers.Length > 0 && bUsers[0] != "")
            BindNotes(int.Parse(bUsers[0]), divfBillingNotes, true);

        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfFileModalClose", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');", true);
    }

    /// <summary>
    /// Attaches an uploaded file to the note being written. When no note exists yet in ViewState,
    /// one is created from the editor content, saving the event first if needed, so all files of
    /// one note share a single note record.
    /// </summary>
    protected void radUploadNotes_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        oAttachment _attachment = new oAttachment();
        try
        {
            oUser _user = new oUser();
            if (utils.verifySession("user"))
            { _user = (oUser)Session["user"]; }
            else
            {
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "userAlert", "alert('No user login detected. Operation aborted.');", true);
                return;
            }
            oNote _note = new oNote();
            int EntityId;
            if (this.ViewState["newNote"] == null)
            {
                if (this.Event.recId == 0)
                {
                    if (!this.SaveEvent())
                    { return; }
                }
                EntityId = this.Event.recId;
                _note.caption = this.radNewNote.Content;
                _note.dateSaved = System.DateTime.Now;
                _note.entityId = EntityId;
                _note.isActive = true;
                _note.moduleId = 22;
                _note.title = _user.name + " (" + utils.fixDate(System.DateTime.Now) + ")";
                _note.typeId = (int)pNums.NoteType.note;
                _note.userIdSaved = _user.recId;
                if (this.ddNoteCustom.SelectedItem != null)
                    _note.customValue = ddNoteCustom.SelectedItem.Text;
                _note.recId = xData.SaveTyped("recId", typeof(oNote), _note,
                    "pal_", false);
                // Kept so later files and btnSaveNote_Click reuse this note instead of creating
                // another one.
                this.ViewState["newNote"] = _note;
            }
            else
                _note = (oNote)this.ViewState["newNote"];
            _attachment.entityId = _note.recId;
            // The file belongs to the note (REF_NOTE module, note id) but is stored in the event's
            // folder.
            _attachment.moduleId = (int)pNums.Final.REF_NOTE;
            _attachment.isActive = true;
            _attachment.typeId = e.File.ContentType.StartsWith("image") ? (int)pNums.AttachmentType.Image : (int)pNums.AttachmentType.File;

            String saveFolder = "calendar/";

            saveFolder += Event.recId.ToString();

            _attachment.folderName = saveFolder;
            int userId = _user.recId;

            if (_attachment.recId > 0)
            {
                _attachment.userIdUpdated = userId;
                _attachment.dateUpdated = System.DateTime.Now;
            }
            else
            {
                _attachment.userIdSaved = userId;
                _attachment.dateSaved = System.DateTime.Now;
            }

            // A name without an extension keeps all of it as its display and adds no extension.
            int extensionStart = e.File.FileName.LastIndexOf(".");
            if (extensionStart < 0) { extensionStart = e.File.FileName.Length; }
            _attachment.display = e.File.FileName.Substring(0, extensionStart);
            _attachment.fileName = _attachment.entityId + "_" + utils.RandomString(9, true) + e.File.FileName.Substring(extensionStart);

            String Im = Server.MapPath("~/upload/" + _attachment.folderName + "/image/");
            String Th = Server.MapPath("~/upload/" + _attachment.folderName + "/thumb/");
            String uTemp = Server.MapPath("~/upload/" + _attachment.folderName + "/temp/");
            String Fl = Server.MapPath("~/upload/" + _attachment.folderName + "/file/");

            utils.validateFolder(Im);
            utils.validateFolder(Th);
            utils.validateFolder(uTemp);
            utils.validateFolder(Fl);
            _attachment.sourcePath = ConfigurationManager.AppSettings["WebAddy"];
            if (_attachment.typeId == pNums.AttachmentType.Image.GetHashCode())
            {
                // Note images are resized first, and the thumbnail is cropped from that resized
                // copy, not from the temp original.
                e.File.SaveAs(uTemp + _attachment.fileName);
                utils.ResizeImage(uTemp + _attachment.fileName, Im, _attachment.fileName, 400, true);
                utils.ResizeCropImagePrecise(Im + _attachment.fileName, Th, _attachment.fileName, 383, 264, false);
            }
            else
            {
                e.File.SaveAs(Fl + _attachment.fileName);
            }

            if (_attachment.recId > 0)
            {
                xData.UpdateTyped("recId", _attachment.recId.ToString(), typeof(oAttachment), _attachment, "pal_", false);
                utils.disposeSession("Attachment");
            }
            else
            {
                _attachment.recId = xData.SaveTyped("recId", typeof(oAttachment), _attachment, "pal_", false);
            }

        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:",
               System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
               Session["user"], true);

            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Redraws the event's attachments and removes the modal backdrop; no note is saved.
    /// </summary>
    protected void btnCancelNote_Click(object sender, EventArgs e)
    {
        BindAttachments(Event.recId, divfTaskAttachments);

        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfNoteModalClose", "$('.modal-backdrop').remove();$('body').removeClass('modal-open');", true);
    }
    /// <summary>
    /// Saves the note typed in the modal, unless an upload already created it. In that case only
    /// the ViewState marker is cleared so the next note starts fresh. All three lists are then
    /// redrawn.
    /// </summary>
    protected void btnSaveNote_Click(object sender, EventArgs e)
    {
        try
        {

            oUser _user = new oUser();

            // Attendee ids are read before any save, then read again when a new event is saved,
            // because SaveFormValues fills its users from the Session list.
            string[] bUsers = Event.users.Split(char.Parse(","));
            if (utils.verifySession("user"))
            { _user = (oUser)Session["user"]; }
            else
            {
                Response.Redirect("/home", false);
                return;
            }
            if (this.ViewState["newNote"] == null)
            {
                if (this.Event.recId == 0)
                {
                    if (!this.SaveEvent())
                    { return; }
                    bUsers = Event.users.Split(char.Parse(","));
                }
                int EntityId = this.Event.recId;
                oNote _anote = new oNote();
                _anote.caption = this.radNewNote.Content;
                _anote.dateSaved = System.DateTime.Now;
                _anote.isActive = true;
                _anote.title = _user.name + " (" + utils.fixDate(System.DateTime.Now) + ")";
                _anote.userIdSaved = _user.recId;
                // A billing note is stored against the first attendee, or against the event when
                // there are no attendees, with typeId 10 so BindNotes shows it among the billing
                // notes.
                if (this.chkBillingNote.Checked)
                {//BILLING NOTE ENTRY
                    _anote.moduleId = 22;
                    if (bUsers.Length > 0 && bUsers[0] != "")
                        _anote.entityId = int.Parse(bUsers[0]);
                    else
                        _anote.entityId = EntityId;
                    _anote.typeId = 10;
                }
                else
                {
                    _anote.moduleId = 22;
                    _anote.entityId = EntityId;
                    _anote.typeId = (int)pNums.NoteType.note;
                }
                _anote.recId = xData.SaveTyped("recId", typeof(oNote), _anote,
                    "pal_", false);
            }
            else
                this.ViewState["newNote"] = null;
            BindAttachments(Event.recId, divfTaskAttachments);
            BindNotes(Event.recId, divfTaskNotes, false);
            if (bUsers.Length > 0 && bUsers[0] != "")
                BindNotes(int.Parse(bUsers[0]), divfBillingNotes, true);
            // The modal backdrop is removed unless the routed "canvas-title" is "overlay".
            if (handler.GetRoutedData("canvas-title") != "overlay")
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myfNoteModalSave", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');", true);


        }
        catch (Exception ex)
        {
            exception.HandleException("Attachments:",
               System.Reflection.MethodBase.GetCurrentMethod().Name, ex,
               Session["user"], true);

            Response.Redirect("/error", false);
        }

    }
    #endregion

}
