/*
 * Serializable calendar data classes derived from oBase, each only public auto-properties with no
 * logic. Every class except oCalendar has a calendarId int beside its recId, which ties it to a
 * calendar by id alone. Only oCalendar and oCalendarEvent record who saved and last updated a row
 * and when.
 */
using System;

// Data of the calendar: calendars, their events, event types, statuses, rooms, users and the modules events link to.

[Serializable]
public class oCalendar : oBase
{
    public int recId { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    /// <summary>
    /// interval is a plain int with no unit stated here; oCalendarEventType has its own interval as
    /// well.
    /// </summary>
    public int interval { get; set; }
    /// <summary>
    /// firstDayOfWeek and defaultView are strings rather than enums, so any text is accepted and
    /// readers have to parse it.
    /// </summary>
    public string firstDayOfWeek { get; set; }
    public string defaultView { get; set; }
    public bool isDoubleBook { get; set; }
    public bool isAccessRestricted { get; set; }
    public int billingModule { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
    /// <summary>
    /// The audit dates are non-nullable and read DateTime.MinValue until set; the user ids read 0.
    /// </summary>
    public int userIdSaved { get; set; }
    public DateTime dateSaved { get; set; }
    public int userIdUpdated { get; set; }
    public DateTime dateUpdated { get; set; }
}

[Serializable]
public class oCalendarEvent : oBase
{
    public int recId { get; set; }
    public int calendarId { get; set; }
    public int calendarEventTypeId { get; set; }
    public int calendarRoomId { get; set; }
    public string calendarRoomOther { get; set; }
    public int customerId { get; set; }
    /// <summary>
    /// start and end are separate DateTimes, and nothing here checks that end comes after start.
    /// </summary>
    public DateTime start { get; set; }
    public DateTime end { get; set; }
    public string subject { get; set; }
    public string recurrenceRule { get; set; }
    /// <summary>
    /// recurrenceParentId is an int, so an event with no parent holds 0 unless set otherwise.
    /// </summary>
    public int recurrenceParentId { get; set; }
    /// <summary>
    /// users is one string, unlike oCalendarUser, which holds a single int userId per row.
    /// </summary>
    public string users { get; set; }
    public int statusId { get; set; }
    public bool isBilled { get; set; }
    public bool isEmailReminder { get; set; }
    public int emailReminderMin { get; set; }
    /// <summary>
    /// The newContact fields are plain strings kept beside customerId, an int, with nothing here
    /// linking the two.
    /// </summary>
    public bool isNewContact { get; set; }
    public string newContactName { get; set; }
    public string newContactSurname { get; set; }
    public string newContactTel { get; set; }
    public string newContactEmail { get; set; }
    public int userIdSaved { get; set; }
    public DateTime dateSaved { get; set; }
    public int userIdUpdated { get; set; }
    public DateTime dateUpdated { get; set; }
}

[Serializable]
public class oCalendarEventType : oBase
{
    public int recId { get; set; }
    public int calendarId { get; set; }
    public string name { get; set; }
    /// <summary>
    /// colour is free text, with no format enforced here.
    /// </summary>
    public string colour { get; set; }
    public int interval { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCalendarStatus : oBase
{
    public int recId { get; set; }
    public int calendarId { get; set; }
    public string status { get; set; }
    public string icon { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCalendarRoom : oBase
{
    public int recId { get; set; }
    public int calendarId { get; set; }
    public string name { get; set; }
    public bool isActive { get; set; }
}

[Serializable]
public class oCalendarUser : oBase
{
    public int recId { get; set; }
    public int calendarId { get; set; }
    public int userId { get; set; }
    public bool isViewOnly { get; set; }
}

[Serializable]
public class oCalendarEventModule : oBase
{
    public int recId { get; set; }
    public int calendarId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    /// <summary>
    /// The four entity field properties are ints, not field names.
    /// </summary>
    public int entityNameField { get; set; }
    public int entitySurnameField { get; set; }
    public int entityEmailField { get; set; }
    public int entityMobileField { get; set; }
}
