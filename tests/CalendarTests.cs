/*
 * Integration tests for the calendar page. Each test writes fixture rows straight into the pal_*
 * tables through Db, opens the page as a signed-in user through Site, and drives it with form
 * values and posted scheduler actions. It then checks both the rendered HTML and the stored rows.
 * The helpers at the top build calendars, types, statuses, rooms, events, users, surfaces and
 * canvases, and read results back; the value Db.Exec returns for an insert is used as the new
 * row's recId throughout. Most names carry a fresh Tag so runs sharing a database find only their
 * own rows, and most dates fall in March 2030, the month Open shows by default.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The calendar on its canvas: calendars, appointments (recurring ones and their occurrences), the appointment form and
/// the tooltip. The scheduler is driven by posting its actions ("insert|..", "edit|id", "move|..", "amenu|id|item", "nav|..").
/// </summary>
public class CalendarTests
{
    /// <summary>
    /// Takes the first eight hex digits of a new Guid in "N" format (32 digits, no hyphens), e.g.
    /// "3f9a0c1b". Tests append it to names and subjects so that queries by name or subject pick
    /// out only rows made in the current run.
    /// </summary>
    private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

    private static long NewCalendar(string name, int billingModule = 0)
    {
        // @0 fills both name and description. `interval` is quoted in backticks because INTERVAL
        // is a MySQL reserved word. The fixed firstDayOfWeek of Monday matters to the counts
        // below, which fit a March 2030 month view running from Monday 25 February to Sunday 7
        // April.
        return Db.Exec("INSERT INTO pal_Calendar (name, description, `interval`, firstDayOfWeek, defaultView, isDoubleBook, isActive, sequence, billingModule) VALUES (@0, @0, 30, 'Monday', 'Month', 1, 1, 1, @1)", name, billingModule);
    }

    private static long Type(long calendar, string name, int interval = 0, string colour = "#336699")
    {
        // The interval defaults to 0. TheEventTypeSetsTheLength passes 45 and 120 to see how a
        // type's interval drives the form's end time.
        return Db.Exec("INSERT INTO pal_CalendarEventType (calendarId, name, colour, `interval`, sequence, isActive) VALUES (@0, @1, @2, @3, 1, 1)", calendar, name, colour, interval);
    }

    private static long Status(long calendar, string status, string icon = "fa-check")
    {
        return Db.Exec("INSERT INTO pal_CalendarStatus (calendarId, status, icon, isActive) VALUES (@0, @1, @2, 1)", calendar, status, icon);
    }

    private static long Room(long calendar, string name)
    {
        return Db.Exec("INSERT INTO pal_CalendarRoom (calendarId, name, isActive) VALUES (@0, @1, 1)", calendar, name);
    }

    private static long Event(long calendar, string subject, string start, int minutes = 60, string users = "", long type = 0, long status = 0, long room = 0, string rule = "", long parent = 0)
    {
        // The end is derived as start plus minutes, so "2030-03-12 09:00" with the default 60
        // gives 10:00, and 16 * 24 * 60 minutes from 18 February ends on 6 March. rule takes the
        // DTSTART/RRULE/EXDATE text built by the series tests, and parent fills recurrenceParentId
        // to mark a row as an edited occurrence of that series.
        DateTime from = DateTime.Parse(start);
        return Db.Exec("INSERT INTO pal_CalendarEvent (calendarId, subject, start, end, users, calendarEventTypeId, statusId, calendarRoomId, recurrenceRule, recurrenceParentId) VALUES (@0, @1, @2, @3, @4, @5, @6, @7, @8, @9)",
            calendar, subject, from, from.AddMinutes(minutes), users, type, status, room, rule, parent);
    }

    /// <summary>A calendar with an event type and a status, as its id; the type and status ids come out.</summary>
    private static long Setup(string name, out long type, out long status, int billingModule = 0)
    {
        long calendar = NewCalendar(name, billingModule);
        // The lone type and status are what the appointment form is expected to fall back to:
        // BooksAnAppointment saves without choosing either and expects the stored event to carry
        // exactly these ids.
        type = Type(calendar, "Checkup");
        status = Status(calendar, "Booked");
        return calendar;
    }

    /// <summary>The calendar page with the calendar chosen and the scheduler showing the month of date.</summary>
    private static Site Open(long calendar, string date = "2030-03-05", int user = 1)
    {
        // Signs in as the given user, 1 by default, whom the tests expect to appear as Admin User
        // with admin@localhost. It loads the page, then selects the calendar in ddCalendar and
        // posts back on that control so the page has switched calendars before navigating.
        Site site = Site.SignedIn(user).Get("/pages/calendar");
        site.Set("ddCalendar", calendar.ToString()).PostBack(site.Name("ddCalendar"));
        // "nav|date|yyyy-MM-dd" moves the scheduler to the month holding that date, so the default
        // 2030-03-05 gives the March 2030 view most tests check against. The Site after this
        // postback is returned.
        return site.PostBack("radCalendar", "nav|date|" + date);
    }

    /// <summary>
    /// Counts literal, non-overlapping occurrences of text in the whole page HTML; Regex.Escape
    /// stops characters in a subject from acting as pattern syntax. Tests use it as an appointment
    /// count, so the same text appearing elsewhere in the markup would be counted too.
    /// </summary>
    private static int Count(Site site, string text) { return Regex.Matches(site.Html, Regex.Escape(text)).Count; }

    private static string Value(Site site, string nameSuffix)
    {
        // Takes the first element whose name attribute ends with "$" plus the suffix, so a suffix
        // such as "ucEventType$txtName" matches the trailing segments of a nested control name.
        HtmlAgilityPack.HtmlNode node = site.Doc.DocumentNode.Descendants().FirstOrDefault(n => n.GetAttributeValue("name", "").EndsWith("$" + nameSuffix));
        // Returns null only when no such element exists; an element without a value attribute
        // yields "" instead. Assert.Null(Value(...)) is therefore used to check that an input is
        // absent from the page, for example the start time while All day is checked.
        return node == null ? null : System.Net.WebUtility.HtmlDecode(node.GetAttributeValue("value", ""));
    }

    /// <summary>
    /// Sets the control to the given values (several for a multi-select) and posts back with that
    /// control as the target, which is how the page reacts to a selection change. RoomsFilter calls
    /// it with no values to choose no room.
    /// </summary>
    private static Site Pick(Site site, string suffix, params string[] values) { return site.Set(suffix, values).PostBack(site.Name(suffix)); }

    private static long User(string tag)
    {
        return Db.Exec("INSERT INTO pal_User (name, surname, email, tel, userType, customerCode, isActive) VALUES ('Pat', @0, @1, '0821234567', 4, 'GLOB-1', 1)", "Person" + tag, tag + "@example.com");
    }

    /// <summary>A surface of people (text fields name, surname, email, mobile) and one of its items; the field ids come out in that order.</summary>
    private static long Person(string tag, out long surface, out long[] fields)
    {
        // The new surface id goes into a local as well as the out parameter because the lambda on
        // the next line cannot capture an out parameter.
        long id = surface = Db.Exec("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@0, @0, 1)", "People" + tag);
        // Creates one field row per name in the fixed order name, surname, email, mobile.
        // LinkSurface relies on that order when it maps fields[0] to fields[3] onto the calendar's
        // name, surname, email and mobile columns.
        fields = new[] { "name", "surname", "email", "mobile" }.Select(f => Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, isActive) VALUES (@0, 3, @1, 1)", id, f)).ToArray();
        long item = Db.Exec("INSERT INTO pal_SurfaceItem (surfaceId, isActive) VALUES (@0, 1)", surface);
        string[] values = { "Anna", "Surname" + tag, "anna" + tag + "@example.com", "0831112222" };
        for (int i = 0; i < 4; i++) Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldValueChar) VALUES (@0, @1, @2, '', @3)", surface, item, fields[i], values[i]);
        return item;
    }

    private static void LinkSurface(long calendar, long moduleId, long surface, long[] fields)
    {
        // Links the calendar to a module and a surface, naming which surface fields hold a
        // person's name, surname, email and mobile. Callers pass module 1 or 8. The events in
        // those tests carry the surface item id in users, and the page is expected to show that
        // item's name.
        Db.Exec("INSERT INTO pal_CalendarEventModule (calendarId, moduleId, entityId, entityNameField, entitySurnameField, entityEmailField, entityMobileField) VALUES (@0, @1, @2, @3, @4, @5, @6)",
            calendar, moduleId, surface, fields[0], fields[1], fields[2], fields[3]);
    }

    private static long Canvas(string name, long moduleId, long entityId)
    {
        // The canvas name doubles as its display text. pal_CanvasMetaData binds the canvas to a
        // module and entity, which is how navigation tests expect the page to find it; a canvas
        // named "People"+tag is expected at /pages/people+tag.
        long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, sequence, isActive) VALUES (@0, @0, 90, 1)", name);
        Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, @1, @2, 1, 1)", canvas, moduleId, entityId);
        return canvas;
    }

    /// <summary>
    /// The column name is spliced into the SQL between backticks because a parameter can stand only
    /// for a value, not an identifier; callers here pass only literal column names. The raw value
    /// is returned, so DateTime and string columns compare directly in Assert.Equal.
    /// </summary>
    private static object Field(string column, long eventId) { return Db.Scalar("SELECT `" + column + "` FROM pal_CalendarEvent WHERE recId=@0", eventId); }

    [Fact]
    public void ShowsTheChosenCalendarWithItsDecoratedAppointments()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Show " + tag, out type, out status);
        // Stored in lower case; the border check below expects it rendered upper-cased as #FF0000.
        Db.Exec("UPDATE pal_CalendarEventType SET colour='#ff0000' WHERE recId=@0", type);
        // With an empty subject, the label is expected to be built from the type and the attendee:
        // type Checkup and user 1 give "Checkup: Admin User".
        long billed = Event(calendar, "", "2030-03-12 09:00", users: "1", type: type, status: status);
        // isBilled is set afterwards because Event has no parameter for it; the page is expected
        // to mark the appointment with the fa fa-money icon.
        Db.Exec("UPDATE pal_CalendarEvent SET isBilled=1 WHERE recId=@0", billed);
        // Dated in May 2030, outside the March view that Open shows, so its subject must be
        // absent.
        Event(calendar, "Other " + tag, "2030-05-12 09:00");

        Site site = Open(calendar);

        Assert.Contains("Checkup: Admin User", site.Html);
        Assert.Contains("border-left:4px solid #FF0000", site.Html);
        Assert.Contains("class=\"fa-check big-icon\"", site.Html);
        Assert.Contains("fa fa-money", site.Html);
        Assert.DoesNotContain("Other " + tag, site.Html);
        // nav|today moves the view to the current date, and a cell with class "today" is expected
        // in it.
        site.PostBack("radCalendar", "nav|today");
        Assert.Contains("class=\"today\"", site.Html);
    }

    [Fact]
    public void BooksAnAppointmentThroughTheInsertForm()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Book " + tag, out type, out status);
        long room = Room(calendar, "Room " + tag);
        Site site = Open(calendar);

        // The insert action carries start and end as yyyyMMddHHmm, then an empty trailing field.
        // 203003051000 is 5 March 2030 10:00, which the form is expected to show as 05/03/2030 and
        // 10:00.
        site.PostBack("radCalendar", "insert|203003051000|203003051100|");
        Assert.Equal("05/03/2030", site.Doc.DocumentNode.SelectSingleNode("//input[contains(@name,'txtStartDate')]").GetAttributeValue("value", ""));
        Assert.Equal("10:00", site.Doc.DocumentNode.SelectSingleNode("//input[contains(@name,'txtStartTime')]").GetAttributeValue("value", ""));
        // Only the subject, the end time and the room are set; the assertions expect the type and
        // status to be Setup's single ones. The end of 11:30 replaces the 11:00 that the slot
        // gave.
        site.Set("txtSubject", "Visit " + tag).Set("txtEndTime", "11:30").Set("ddRoom", room.ToString()).Click("btnSaveInsert");

        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_CalendarEvent WHERE subject=@0", "Visit " + tag));
        Assert.Equal(new DateTime(2030, 3, 5, 11, 30, 0), Field("end", id));
        Assert.Equal(room, Convert.ToInt64(Field("calendarRoomId", id)));
        Assert.Equal(type, Convert.ToInt64(Field("calendarEventTypeId", id)));
        Assert.Equal(status, Convert.ToInt64(Field("statusId", id)));
        // After a save the form is closed, so the subject box is gone from the page.
        Assert.Null(site.Text("txtSubject"));
        Assert.Contains("Visit " + tag, site.Html);
    }

    [Fact]
    public void TheSeededCalendarBooksAnAppointment()
    {
        string subject = "Fresh install booking " + Tag();
        // MIN(recId) picks the oldest calendar named 'Calendar', the seeded one, even when
        // CreatesADefaultCalendar has since added per-user calendars with the same name.
        long calendar = Convert.ToInt64(Db.Scalar("SELECT MIN(recId) FROM pal_Calendar WHERE name='Calendar'"));
        // Moves to December 2030 and opens the insert form for 16 December 09:00 to 10:00.
        Site site = Open(calendar, "2030-12-05").PostBack("radCalendar", "insert|203012160900|203012161000|");

        site.Set("txtSubject", subject).Click("btnSaveInsert");

        // The form supplies the type and status itself; the ids of the seeded calendar's rows are
        // not known here, so the check only asks for positive ids.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEvent WHERE calendarId=@0 AND subject=@1 AND calendarEventTypeId>0 AND statusId>0", calendar, subject)));
        Assert.Contains(subject, site.Html);
    }

    [Fact]
    public void ANoteAddedBeforeTheFirstSaveKeepsOneAppointment()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Early note " + tag, out type, out status);
        Site site = Open(calendar).PostBack("radCalendar", "insert|203003051000|203003051100|");

        // The note is saved while the appointment is still new. The count below expects exactly
        // one row with this subject after the later btnSaveInsert, not one row per save.
        site.Set("txtSubject", "Noted " + tag).PostBack("btnfAddNotes");
        site.Set("radNewNote", "Early " + tag).Click("btnSaveNote").Click("btnSaveInsert");

        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEvent WHERE subject=@0", "Noted " + tag)));
    }

    [Fact]
    public void EditsAnAppointmentThroughTheEditForm()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Edit " + tag, out type, out status);
        long id = Event(calendar, "Before " + tag, "2030-03-07 14:00", type: type, status: status);
        Site site = Open(calendar);

        // "edit|id" opens the form on the stored appointment, prefilled with its subject.
        site.PostBack("radCalendar", "edit|" + id);
        Assert.Equal("Before " + tag, site.Doc.DocumentNode.SelectSingleNode("//input[contains(@name,'txtSubject')]").GetAttributeValue("value", ""));
        // Dates are entered as dd/MM/yyyy. Only the date moves, so the stored start keeps 14:00
        // and becomes 8 March 14:00.
        site.Set("txtSubject", "After " + tag).Set("txtStartDate", "08/03/2030").Set("txtEndDate", "08/03/2030").Click("btnSaveUpdate");

        Assert.Equal("After " + tag, Field("subject", id));
        Assert.Equal(new DateTime(2030, 3, 8, 14, 0, 0), Field("start", id));
        Assert.Contains("After " + tag, site.Html);
    }

    [Fact]
    public void ARecurringAppointmentShowsItsLaterOccurrencesAndOneCanBeEditedAlone()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Series " + tag, out type, out status);
        Site site = Open(calendar);

        long person = User(tag);
        // hfcalauto carries the chosen user id and btnAddPatient adds that user to the
        // appointment; the edited occurrence is later expected to keep this user.
        site.PostBack("radCalendar", "insert|203003040900|203003041000|").Set("hfcalauto", person.ToString()).PostBack("btnAddPatient");
        // Weekly on day 1 with a count of 6 is expected to be stored as
        // RRULE:FREQ=WEEKLY;COUNT=6;INTERVAL=1;BYDAY=MO.
        site.Set("txtSubject", "Weekly " + tag).Check("eventRecurrence$on").Set("eventRecurrence$freq", "Weekly").Set("eventRecurrence$day", "1")
            .Set("eventRecurrence$end", "count").Set("eventRecurrence$count", "6").Click("btnSaveInsert");
        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_CalendarEvent WHERE subject=@0", "Weekly " + tag));
        Assert.Contains("RRULE:FREQ=WEEKLY;COUNT=6;INTERVAL=1;BYDAY=MO", (string)Field("recurrenceRule", id));
        // From Monday 4 March the six dates are 4, 11, 18 and 25 March, 1 April and 8 April. The
        // March view ends on Sunday 7 April, so it shows the first five.
        Assert.Equal(5, Count(site, "Weekly " + tag));

        // The "_2" suffix picks an occurrence by zero-based index, here 18 March. A note is added
        // before the occurrence is saved.
        site.PostBack("radCalendar", "edit|" + id + "_2").PostBack("btnfAddNotes").Set("radNewNote", "Note " + tag).Click("btnSaveNote");
        // An occurrence's changes are saved with btnSaveInsert and are expected to make a new row
        // linked by recurrenceParentId. The series gains EXDATE for 18 March 09:00, while the new
        // row keeps 09:00 on 20 March along with the series' status and patient.
        site.Set("txtSubject", "Moved " + tag).Set("txtStartDate", "20/03/2030").Set("txtEndDate", "20/03/2030").Click("btnSaveInsert");

        long exception = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_CalendarEvent WHERE recurrenceParentId=@0", id));
        Assert.Equal(new DateTime(2030, 3, 20, 9, 0, 0), Field("start", exception));
        Assert.Equal(status, Convert.ToInt64(Field("statusId", exception)));
        Assert.Equal(person.ToString(), Field("users", exception));
        Assert.Contains("EXDATE:20300318T090000Z", (string)Field("recurrenceRule", id));
        // Four occurrences remain (4, 11 and 25 March and 1 April), plus the one moved copy under
        // its new subject.
        Assert.Equal(4, Count(site, "Weekly " + tag));
        Assert.Equal(1, Count(site, "Moved " + tag));
    }

    [Fact]
    public void CreatesADefaultCalendarForAUserWhoMayUseNone()
    {
        string tag = Tag();
        long user = User(tag);
        // Remembers the unrestricted calendars as a comma-separated list of ids and then restricts
        // them all, so the new user may use none. The finally block reopens exactly those ids with
        // FIND_IN_SET even when an assertion fails.
        string open = Convert.ToString(Db.Scalar("SELECT GROUP_CONCAT(recId) FROM pal_Calendar WHERE isAccessRestricted=0"));
        Db.Exec("UPDATE pal_Calendar SET isAccessRestricted=1 WHERE isAccessRestricted=0");
        try
        {
            // Loading the page as that user is expected to create a calendar named 'Calendar' with
            // that user as userIdSaved and to select it in hfcalendarId.
            Site site = Site.SignedIn((int)user).Get("/pages/calendar");

            long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Calendar WHERE name='Calendar' AND userIdSaved=@0", user));
            Assert.Equal(id.ToString(), Value(site, "hfcalendarId"));
            // CONCAT_WS skips NULL arguments, so a NULL column would shift the later parts instead
            // of leaving an empty slot. Expected defaults: Sunday, Month, 30, double booking on,
            // active.
            Assert.Equal("Sunday|Month|30|1|1", Db.Scalar("SELECT CONCAT_WS('|', firstDayOfWeek, defaultView, `interval`, isDoubleBook, isActive) FROM pal_Calendar WHERE recId=@0", id));
        }
        finally
        {
            Db.Exec("UPDATE pal_Calendar SET isAccessRestricted=0 WHERE FIND_IN_SET(recId, @0)", open);
        }
    }

    [Fact]
    public void SwitchingTheCalendarShowsItsOwnAppointments()
    {
        string tag = Tag();
        long first = NewCalendar("First " + tag), second = NewCalendar("Second " + tag);
        Event(first, "In first " + tag, "2030-03-12 09:00");
        Event(second, "In second " + tag, "2030-03-12 09:00");
        Site site = Open(first);
        Assert.Contains("In first " + tag, site.Html);

        // Both events share the same date, so only the chosen calendar decides which one shows;
        // the hidden calendar id must follow the choice.
        Pick(site, "ddCalendar", second.ToString());

        Assert.Contains("In second " + tag, site.Html);
        Assert.DoesNotContain("In first " + tag, site.Html);
        Assert.Equal(second.ToString(), Value(site, "hfcalendarId"));
    }

    [Fact]
    public void RoomsFilterAndGroupTheAppointments()
    {
        string tag = Tag();
        long calendar = NewCalendar("Rooms " + tag);
        long[] rooms = { Room(calendar, "Red " + tag), Room(calendar, "Blue " + tag), Room(calendar, "Green " + tag) };
        // One slot per room at the same time: Slot0 in Red, Slot1 in Blue and Slot2 in Green.
        for (int i = 0; i < 3; i++) Event(calendar, "Slot" + i + " " + tag, "2030-03-12 09:00", room: rooms[i]);
        Site site = Open(calendar);

        // With Red and Blue chosen, Green's slot is filtered out and the lblLocation labels are
        // expected to name just the two chosen rooms. They are sorted in descending order so that
        // "Red …" comes before "Blue …" whatever order the page uses.
        Pick(site, "lstRooms", rooms[0].ToString(), rooms[1].ToString());
        Assert.Contains("Slot0 " + tag, site.Html);
        Assert.Contains("Slot1 " + tag, site.Html);
        Assert.DoesNotContain("Slot2 " + tag, site.Html);
        Assert.Equal(new[] { "Red " + tag, "Blue " + tag }, site.Doc.DocumentNode.SelectNodes("//span[contains(@id,'lblLocation')]").Select(n => n.InnerText).OrderByDescending(t => t).ToArray());

        // Choosing no room is expected to show all three slots again.
        Pick(site, "lstRooms");
        Assert.Contains("Slot2 " + tag, site.Html);
    }

    [Fact]
    public void StatusesFilterTheAppointments()
    {
        string tag = Tag();
        long calendar = NewCalendar("Statuses " + tag);
        long arrived = Status(calendar, "Arrived"), booked = Status(calendar, "Booked");
        Event(calendar, "Came " + tag, "2030-03-12 09:00", status: arrived);
        Event(calendar, "Coming " + tag, "2030-03-13 09:00", status: booked);
        Site site = Open(calendar);

        // Only Booked is chosen, so the Arrived appointment on 12 March is hidden and the Booked
        // one on 13 March stays.
        Pick(site, "lstEventStatuses", booked.ToString());

        Assert.Contains("Coming " + tag, site.Html);
        Assert.DoesNotContain("Came " + tag, site.Html);
    }

    [Fact]
    public void PatientSearchShowsOnlyThatPersonsAppointments()
    {
        string tag = Tag();
        long calendar = NewCalendar("Search " + tag);
        long person = User(tag);
        // Dates are relative to today because the search is expected to look forward from the
        // current date: an appointment 3 days ahead is found and one 40 days ahead is not.
        string soon = DateTime.Today.AddDays(3).ToString("yyyy-MM-dd 10:00");
        Event(calendar, "Mine " + tag, soon, users: person.ToString());
        // The users list holds 5 and then the person's id with a 1 appended; id 42, for example,
        // gives "5,421". The list contains the id's digits without holding the id as an entry, so
        // it must not match.
        Event(calendar, "Lookalike " + tag, soon, users: "5," + person + "1");
        Event(calendar, "Later " + tag, DateTime.Today.AddDays(40).ToString("yyyy-MM-dd 10:00"), users: person.ToString());
        Site site = Open(calendar);

        // The search handler is expected to answer with JSON whose entry has the user id and "Pat
        // Person"+tag as its text.
        string found = Site.SignedIn().Get("/calendarSearch.ashx?calendarId=" + calendar + "&term=Person" + tag).Html;
        Assert.Contains("\"id\":" + person + ",\"text\":\"Pat Person" + tag, found);
        // Setting hfcalauto and clicking btnPatientSearch is expected to list that person's
        // appointments in the agenda view, each labelled with its subject and the patient's name.
        site.Set("hfcalauto", person.ToString()).Click("btnPatientSearch");

        Assert.Contains("Mine " + tag + ": Pat Person" + tag, site.Html);
        Assert.DoesNotContain("Lookalike " + tag, site.Html);
        Assert.DoesNotContain("Later " + tag, site.Html);
        Assert.Contains("rsAgenda", site.Html);
    }

    [Fact]
    public void EditingTheSeriesWithoutRepeatsEndsIt()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Ends " + tag, out type, out status);
        // Daily on 4, 5 and 6 March with 5 March excluded. The next row is the edited copy of 5
        // March at 11:00, linked to the series through parent.
        long series = Event(calendar, "Daily " + tag, "2030-03-04 09:00", type: type, status: status, rule: "DTSTART:20300304T090000Z\r\nDTEND:20300304T100000Z\r\nRRULE:FREQ=DAILY;COUNT=3;INTERVAL=1\r\nEXDATE:20300305T090000Z\r\n");
        long edited = Event(calendar, "Edited " + tag, "2030-03-05 11:00", parent: series);
        // editseries opens the whole series from occurrence index 1; the form is expected to show
        // recurrence switched on.
        Site site = Open(calendar).PostBack("radCalendar", "editseries|" + series + "_1");
        Assert.True(site.Doc.DocumentNode.SelectSingleNode("//input[contains(@name,'eventRecurrence$on')]").Attributes.Contains("checked"));

        // Turning recurrence off and saving is expected to clear the rule and delete the linked
        // edited occurrence, leaving one Daily appointment on 4 March.
        site.Check("eventRecurrence$on", false).Click("btnSaveUpdate");

        Assert.Equal("", Field("recurrenceRule", series));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEvent WHERE recId=@0", edited)));
        Assert.Equal(1, Count(site, "Daily " + tag));
    }

    [Fact]
    public void ASeriesBegunBeforeTheRangeAndALongAppointmentShowInIt()
    {
        string tag = Tag();
        long calendar = NewCalendar("Earlier " + tag);
        // Starts on Monday 7 January, weeks before the view. The view must still expand the series
        // to its Mondays in range (25 February, 4, 11, 18 and 25 March, and 1 April), which gives
        // 6.
        Event(calendar, "Weekly " + tag, "2030-01-07 09:00", rule: "DTSTART:20300107T090000Z\r\nDTEND:20300107T100000Z\r\nRRULE:FREQ=WEEKLY;INTERVAL=1;BYDAY=MO\r\n");
        // Runs 16 days from 18 February to 6 March, so it starts before the view but overlaps it.
        Event(calendar, "Leave " + tag, "2030-02-18 00:00", minutes: 16 * 24 * 60);

        Site site = Open(calendar);

        Assert.Equal(6, Count(site, "Weekly " + tag));
        Assert.Contains("Leave " + tag, site.Html);
    }

    [Fact]
    public void NavigatingShowsTheAppointmentsOfTheNewRange()
    {
        string tag = Tag();
        long calendar = NewCalendar("Navigate " + tag);
        Event(calendar, "March " + tag, "2030-03-20 09:00");
        Event(calendar, "April " + tag, "2030-04-15 09:00");
        Site site = Open(calendar);
        Assert.Contains("March " + tag, site.Html);
        Assert.DoesNotContain("April " + tag, site.Html);

        // nav|next moves to April, whose month view begins on Monday 1 April, so 20 March drops
        // out.
        site.PostBack("radCalendar", "nav|next");
        Assert.Contains("April " + tag, site.Html);
        Assert.DoesNotContain("March " + tag, site.Html);

        // Switching to WeekView keeps the start of the current range, giving 01/04/2030 to
        // 07/04/2030; the 15 April appointment falls outside it.
        site.PostBack("radCalendar", "nav|view|WeekView");
        Assert.Equal("01/04/2030 - 07/04/2030", site.Doc.DocumentNode.SelectSingleNode("//span[@class='btn btn-link btn-sm rsRange']").InnerText);
        Assert.DoesNotContain("April " + tag, site.Html);
    }

    [Fact]
    public void CreatesACalendarAndRefusesASecondOfTheSameName()
    {
        string tag = Tag();
        Site site = Site.SignedIn().Get("/pages/calendar").PostBack("btnNew");

        // Saved through the form, the calendar is expected to store the description, interval 15,
        // Week and userIdSaved 1 (the signed-in user), and to get one pal_CalendarEventModule row.
        site.Set("txtCalendarName", "Clinic " + tag).Set("txtCalendarDescription", "Mornings").Set("txtInterval", "15").Set("ddDefaultView", "Week").Click("btnSaveCalendar");
        Assert.Equal("your calendar was created successfully.", site.Text("lblCalendarResult"));
        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Calendar WHERE name=@0", "Clinic " + tag));
        Assert.Equal("Mornings|15|Week|1", Db.Scalar("SELECT CONCAT_WS('|', description, `interval`, defaultView, userIdSaved) FROM pal_Calendar WHERE recId=@0", id));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEventModule WHERE calendarId=@0", id)));

        // The same name with a trailing space is refused, so the duplicate check is expected to
        // ignore surrounding spaces. The TRIM count confirms that no second row was stored.
        site.Click("btnCancelCalendar").PostBack("btnNew").Set("txtCalendarName", "Clinic " + tag + " ").Set("txtInterval", "30").Click("btnSaveCalendar");
        Assert.Equal("a calendar with this name already exists in the system.", site.Text("lblCalendarResult"));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Calendar WHERE TRIM(name)=@0", "Clinic " + tag)));
    }

    [Fact]
    public void FormsThatCannotBeReadSaveNothing()
    {
        string tag = Tag();
        Site site = Site.SignedIn().Get("/pages/calendar").PostBack("btnNew");
        // A non-numeric interval such as "ten" must stop the save.
        site.Set("txtCalendarName", "Odd " + tag).Set("txtInterval", "ten").Click("btnSaveCalendar");
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Calendar WHERE name=@0", "Odd " + tag)));

        // A calendar without event types: the appointment form has no type to read.
        long calendar = NewCalendar("Untyped " + tag);
        Status(calendar, "Booked");
        // A random offset of up to 500000 minutes (about 347 days) puts the start somewhere in
        // 2031, so the start check below is unlikely to meet a row left by another run.
        DateTime start = new DateTime(2031, 1, 1).AddMinutes(new Random().Next(0, 500000));
        site = Open(calendar).PostBack("radCalendar", "insert|" + start.ToString("yyyyMMddHHmm") + "|" + start.AddHours(1).ToString("yyyyMMddHHmm") + "|");
        site.Set("txtSubject", "Untyped " + tag).Click("btnSaveInsert");
        // A row found at that start or with that subject would fail the check.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEvent WHERE start=@0 OR subject=@1", start, "Untyped " + tag)));
    }

    [Fact]
    public void EditsACalendar()
    {
        string tag = Tag();
        long calendar = NewCalendar("Edit cal " + tag);
        Site site = Open(calendar).PostBack("btnEditCalendar");
        // btnEditCalendar loads the current calendar into the calendar form.
        Assert.Equal("Edit cal " + tag, Value(site, "txtCalendarName"));

        site.Set("txtCalendarDescription", "Afternoons").Set("txtInterval", "20").Set("ddfirstDayOfWeek", "Tuesday").Click("btnSaveCalendar");

        Assert.Equal("your changes were updated successfully.", site.Text("lblCalendarResult"));
        // userIdUpdated is expected to be 1, the user Open signs in by default.
        Assert.Equal("Afternoons|20|Tuesday|1", Db.Scalar("SELECT CONCAT_WS('|', description, `interval`, firstDayOfWeek, userIdUpdated) FROM pal_Calendar WHERE recId=@0", calendar));
    }

    [Fact]
    public void LinksACalendarToTheTextFieldsOfASurface()
    {
        string tag = Tag();
        long surface;
        long[] fields;
        Person(tag, out surface, out fields);
        // Adds a fifth field, of type 7, next to Person's four fields of type 3.
        Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, isActive) VALUES (@0, 7, 'birthday', 1)", surface);
        long calendar = NewCalendar("Linked " + tag);
        Site site = Open(calendar).PostBack("btnEditCalendar");

        Pick(site, "ddCalendarModules", "1");
        Pick(site, "ddCalendarSurface", surface.ToString());
        // The name-field list is expected to hold five options once module 1 and the surface are
        // picked.
        Assert.Equal(5, site.Doc.DocumentNode.SelectNodes("//select[contains(@name,'ddCalenderNameField')]/option").Count);
        site.Set("ddCalenderNameField", fields[0].ToString()).Set("ddCalenderSurnameField", fields[1].ToString()).Set("ddCalendarEmailField", fields[2].ToString())
            .Set("ddCalendarMobileField", fields[3].ToString()).Set("ddBillingModule", "1").Click("btnSaveCalendar");

        // The expected row is module 1, then the surface, then the four field ids in Person's
        // order, joined by '|'.
        Assert.Equal(string.Join("|", new long[] { 1, surface }.Concat(fields)),
            Db.Scalar("SELECT CONCAT_WS('|', moduleId, entityId, entityNameField, entitySurnameField, entityEmailField, entityMobileField) FROM pal_CalendarEventModule WHERE calendarId=@0", calendar));
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT billingModule FROM pal_Calendar WHERE recId=@0", calendar)));
    }

    [Fact]
    public void RestrictedAccessKeepsTheCalendarToTheUsersGranted()
    {
        string tag = Tag();
        long calendar = NewCalendar("Private " + tag);
        long granted = User(tag), other = User(tag + "x");
        // A Site that never signed in can open the calendar form but is refused when it checks the
        // restriction box.
        Site anonymous = new Site().Get("/pages/calendar");
        Pick(anonymous, "ddCalendar", calendar.ToString()).PostBack("btnEditCalendar");
        Pick(anonymous, "chkIsAccessRestricted", "on");
        Assert.Contains("Access restrictions can only be changed by a logged on user", anonymous.Html);

        Site site = Open(calendar).PostBack("btnEditCalendar");
        // Turning the restriction on is expected to put the current user, shown by
        // admin@localhost, on the access list.
        Pick(site, "chkIsAccessRestricted", "on");
        Assert.Contains("admin@localhost", site.Html);
        Pick(site, "rcbCalendarUsers", granted.ToString());
        Assert.Contains(tag + "@example.com", site.Html);
        // Granting the same user a second time is expected to warn instead of adding them again.
        Pick(site, "rcbCalendarUsers", granted.ToString());
        Assert.Contains("has already been granted access", site.Html);
        // The first remove link belongs to the current user, whose removal is refused.
        site.PostBack(site.Targets("lnkRemoveCalendarUser")[0]);
        Assert.Contains("The current user cannot be removed from the access list.", site.Html);
        site.Click("btnSaveCalendar");

        // The access rows are expected in recId order, user 1 and then the granted user. Only the
        // granted user, not the other one, then finds the calendar's name on the page.
        Assert.Equal("1," + granted, Db.Scalar("SELECT GROUP_CONCAT(userId ORDER BY recId) FROM pal_CalendarUser WHERE calendarId=@0", calendar));
        Assert.Contains("Private " + tag, Site.SignedIn((int)granted).Get("/pages/calendar").Html);
        Assert.DoesNotContain("Private " + tag, Site.SignedIn((int)other).Get("/pages/calendar").Html);

        // The second link removes the granted user, and saving leaves only user 1.
        site.PostBack(site.Targets("lnkRemoveCalendarUser")[1]).Click("btnSaveCalendar");
        Assert.Equal("1", Db.Scalar("SELECT GROUP_CONCAT(userId) FROM pal_CalendarUser WHERE calendarId=@0", calendar));
    }

    [Fact]
    public void ManagesTheCalendarsEventTypesRoomsAndStatuses()
    {
        string tag = Tag();
        long calendar = NewCalendar("Lists " + tag);
        Site site = Open(calendar).PostBack("btnEditCalendar").Click("btnEventTypes");

        // The type editor's fields and buttons are addressed by their ucEventType$ path. The type
        // is expected to be stored active with interval 90.
        site.Set("ucEventType$txtName", "Long " + tag).Set("ucEventType$txtColour", "#00aa00").Set("ucEventType$txtInterval", "90").Click("ucEventType$btnSave");
        long type = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_CalendarEventType WHERE calendarId=@0 AND name=@1 AND `interval`=90 AND isActive=1", calendar, "Long " + tag));
        // The calendar has no other type, so the lnkEdit target containing ucEventType belongs to
        // the one just made.
        site.PostBack(site.Targets("lnkEdit").First(t => t.Contains("ucEventType")));
        Assert.Equal("Long " + tag, Value(site, "ucEventType$txtName"));
        site.Set("ucEventType$txtName", "Longer " + tag).Click("ucEventType$btnSave");
        Assert.Equal("Longer " + tag, Db.Scalar("SELECT name FROM pal_CalendarEventType WHERE recId=@0", type));
        // Removal is expected to delete the row outright: the count by recId must be 0.
        site.PostBack(site.Targets("lnkRemove").First(t => t.Contains("ucEventType")));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEventType WHERE recId=@0", type)));

        site.Click("btnLocations").Set("ucRoom$txtName", "Surgery " + tag).Click("ucRoom$btnSave");
        site.Click("btnStatuses").Set("ucEventStatus$txtStatus", "Seen " + tag).Set("ucEventStatus$txtIcon", "fa-eye").Click("ucEventStatus$btnSave");
        Assert.Equal("fa-eye", Db.Scalar("SELECT icon FROM pal_CalendarStatus WHERE calendarId=@0 AND status=@1", calendar, "Seen " + tag));

        // After leaving the editor, the new room and status must appear in the lstRooms and
        // lstEventStatuses filters.
        site.Click("btnCancelCalendar");
        Assert.Contains("Surgery " + tag, site.Doc.DocumentNode.SelectSingleNode("//select[contains(@name,'lstRooms')]").InnerText);
        Assert.Contains("Seen " + tag, site.Doc.DocumentNode.SelectSingleNode("//select[contains(@name,'lstEventStatuses')]").InnerText);
    }

    [Fact]
    public void DeletesOnlyACalendarWithoutAppointments()
    {
        string tag = Tag();
        long busy = NewCalendar("Busy " + tag), idle = NewCalendar("Idle " + tag);
        Event(busy, "Booked " + tag, "2030-03-12 09:00");
        // The access row lets the test check that deleting the calendar also removes its
        // pal_CalendarUser rows.
        Db.Exec("INSERT INTO pal_CalendarUser (calendarId, userId) VALUES (@0, 1)", idle);

        Site site = Open(busy).PostBack("btnRemoveCalendar");
        Assert.Contains("has events linked to it and cannot be deleted", site.Html);
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Calendar WHERE recId=@0", busy)));

        // Switching to the idle calendar and removing it deletes both the calendar and its access
        // row, and the page no longer lists it.
        Pick(site, "ddCalendar", idle.ToString()).PostBack("btnRemoveCalendar");
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Calendar WHERE recId=@0", idle)));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarUser WHERE calendarId=@0", idle)));
        Assert.DoesNotContain("Idle " + tag, site.Html);
    }

    [Fact]
    public void MovesAndResizesAnAppointmentJustBooked()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Move " + tag, out type, out status);
        Site site = Open(calendar).PostBack("radCalendar", "insert|203003051000|203003051100|");
        site.Set("txtSubject", "Mover " + tag).Click("btnSaveInsert");
        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_CalendarEvent WHERE subject=@0", "Mover " + tag));

        // The move action reads id, start, end and room. With only a new start of 8 March 14:00,
        // the one-hour length is kept, so the end becomes 15:00.
        site.PostBack("radCalendar", "move|" + id + "|203003081400||");
        Assert.Equal(new DateTime(2030, 3, 8, 14, 0, 0), Field("start", id));
        Assert.Equal(new DateTime(2030, 3, 8, 15, 0, 0), Field("end", id));

        // With only a new end, the start stays put and the appointment is resized to 14:00 to
        // 16:30.
        site.PostBack("radCalendar", "move|" + id + "||203003081630|");
        Assert.Equal(new DateTime(2030, 3, 8, 14, 0, 0), Field("start", id));
        Assert.Equal(new DateTime(2030, 3, 8, 16, 30, 0), Field("end", id));
    }

    [Fact]
    public void DeletingASeriesDeletesItsEditedOccurrences()
    {
        string tag = Tag();
        long calendar = NewCalendar("Delete " + tag);
        long single = Event(calendar, "Single " + tag, "2030-03-12 09:00");
        long series = Event(calendar, "Series " + tag, "2030-03-04 09:00", rule: "DTSTART:20300304T090000Z\r\nDTEND:20300304T100000Z\r\nRRULE:FREQ=DAILY;COUNT=3;INTERVAL=1\r\nEXDATE:20300305T090000Z\r\n");
        long edited = Event(calendar, "Edited " + tag, "2030-03-05 11:00", parent: series);
        Site site = Open(calendar);
        // The series of 4 to 6 March minus the excluded 5 March shows twice; the edited copy has
        // its own subject.
        Assert.Equal(2, Count(site, "Series " + tag));

        site.PostBack("radCalendar", "delete|" + single);
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEvent WHERE recId=@0", single)));

        // deleteseries from occurrence 0 is expected to remove the series row together with the
        // edited occurrence linked to it.
        site.PostBack("radCalendar", "deleteseries|" + series + "_0");
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEvent WHERE recId IN (@0, @1)", series, edited)));
        Assert.DoesNotContain("Edited " + tag, site.Html);
    }

    [Fact]
    public void DeletingOneOccurrenceLeavesItOutOfTheSeries()
    {
        string tag = Tag();
        long calendar = NewCalendar("Occurrence " + tag);
        long series = Event(calendar, "Daily " + tag, "2030-03-04 09:00", rule: "DTSTART:20300304T090000Z\r\nDTEND:20300304T100000Z\r\nRRULE:FREQ=DAILY;COUNT=4;INTERVAL=1\r\n");
        Site site = Open(calendar);
        Assert.Equal(4, Count(site, "Daily " + tag));

        // Deleting occurrence index 1 (5 March) keeps the series row and adds that date to its
        // EXDATE, leaving 4, 6 and 7 March.
        site.PostBack("radCalendar", "delete|" + series + "_1");

        Assert.Contains("EXDATE:20300305T090000Z", (string)Field("recurrenceRule", series));
        Assert.Equal(3, Count(site, "Daily " + tag));
    }

    [Fact]
    public void TheContextMenuSetsTheStatus()
    {
        string tag = Tag();
        long calendar = NewCalendar("Menu " + tag);
        long arrived = Status(calendar, "Arrived"), booked = Status(calendar, "Booked");
        long id = Event(calendar, "Status " + tag, "2030-03-12 09:00", status: booked);
        Site site = Open(calendar);
        // The page is expected to offer the menu item amenu|id|2.0 for this appointment. Posting
        // it sets the status to Arrived, the first status created.
        Assert.Contains("amenu|" + id + "|2.0", site.Html);

        site.PostBack("radCalendar", "amenu|" + id + "|2.0");

        Assert.Equal(arrived, Convert.ToInt64(Field("statusId", id)));
    }

    [Fact]
    public void TheContextMenuOpensThePersonsRecord()
    {
        string tag = Tag();
        long surface;
        long[] fields;
        long item = Person(tag, out surface, out fields);
        long calendar = NewCalendar("Contact " + tag);
        LinkSurface(calendar, 1, surface, fields);
        long id = Event(calendar, "Visit " + tag, "2030-03-12 09:00", users: item.ToString());
        // The canvas is bound to module 1 and the surface, the same pair LinkSurface gave the
        // calendar.
        Canvas("People" + tag, 1, surface);
        Site site = Open(calendar);
        Assert.Contains("Visit " + tag + ": Anna Surname" + tag, site.Html);

        // Menu item 4 is expected to navigate to that canvas with the appointment's patient item
        // open, showing its surname.
        site.PostBack("radCalendar", "amenu|" + id + "|4");

        Assert.Equal("/pages/people" + tag, site.Url);
        Assert.Equal("Surname" + tag, site.Text("view_vsurname"));
    }

    [Fact]
    public void TheEnquiryViewGoesToTheBillingModulesCanvas()
    {
        string tag = Tag();
        long surface;
        long[] fields;
        long item = Person(tag, out surface, out fields);
        // billingModule 1 and 0 are expected to send menu item 5 to the canvases bound to modules
        // 6 and 7 respectively.
        long debtors = NewCalendar("Debtors " + tag, 1), medirolls = NewCalendar("Medirolls " + tag, 0);
        LinkSurface(debtors, 1, surface, fields);
        LinkSurface(medirolls, 1, surface, fields);
        long first = Event(debtors, "Bill " + tag, "2030-03-12 09:00", users: item.ToString());
        long second = Event(medirolls, "Claim " + tag, "2030-03-12 09:00", users: item.ToString());
        Canvas("debtors" + tag, 6, 0);
        Canvas("medirolls" + tag, 7, 0);

        Assert.Equal("/pages/debtors" + tag, Open(debtors).PostBack("radCalendar", "amenu|" + first + "|5").Url);
        Assert.Equal("/pages/medirolls" + tag, Open(medirolls).PostBack("radCalendar", "amenu|" + second + "|5").Url);
    }

    [Fact]
    public void TheTooltipShowsTheAppointmentAndItsPatient()
    {
        string tag = Tag();
        long surface;
        long[] fields;
        long item = Person(tag, out surface, out fields);
        string[] names = { "PatientNumber", "DateofBirth", "MobileNumber" };
        foreach (string name in names)
        {
            // DateofBirth gets field type 7 and the others type 3. Each data row gets both a char
            // and a date value: PatientNumber holds "P-"+tag and the others 0845556666.
            long field = Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, isActive) VALUES (@0, @1, @2, 1)", surface, name == "DateofBirth" ? 7 : 3, "PatientInformation_PatientDetails_" + name);
            Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar, surfaceFieldValueDate) VALUES (@0, @1, @2, @3, '1980-01-02')", surface, item, field, name == "PatientNumber" ? "P-" + tag : "0845556666");
        }
        long aid = Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, isActive) VALUES (@0, 3, 'PatientInformation_MedicalAidifapplicable_MedicalAidName', 1)", surface);
        Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldValueChar) VALUES (@0, @1, @2, @3)", surface, item, aid, "MS" + tag);
        // Maps the aid code stored for the patient to a scheme name, which the tooltip is expected
        // to show as "Medical Aid: Scheme"+tag.
        Db.Exec("INSERT INTO pal_MedicalScheme (code, name) VALUES (@0, @1)", "MS" + tag, "Scheme " + tag);
        // The item's row in its surface's query table, as the surface engine keeps it when an item is saved.
        Db.Exec("CREATE TABLE qt_People" + tag + " (itemId int PRIMARY KEY, surfaceId int, isActive tinyint(1), ParentSurfaceItemId int, name longtext, surname longtext, email longtext, mobile longtext, PatientInformation_PatientDetails_PatientNumber longtext,"
            + " PatientInformation_PatientDetails_DateofBirth longtext, PatientInformation_PatientDetails_MobileNumber longtext, PatientInformation_MedicalAidifapplicable_MedicalAidName longtext)");
        // The date of birth stored as '1980/01/02' is expected to be shown as 02/01/1980, and the
        // surname and name as "Surname+tag, Anna".
        Db.Exec("INSERT INTO qt_People" + tag + " VALUES (@0, @1, 1, 0, 'Anna', @2, '', '0831112222', @3, '1980/01/02', '0845556666', @4)", item, surface, "Surname" + tag, "P-" + tag, "MS" + tag);
        long type, status;
        long calendar = Setup("Tooltip " + tag, out type, out status);
        Db.Exec("UPDATE pal_CalendarStatus SET icon='fa-star' WHERE recId=@0", status);
        // Module 8 links this calendar to the surface from which the patient details are read.
        LinkSurface(calendar, 8, surface, fields);
        long id = Event(calendar, "Tip " + tag, "2030-03-12 09:00", users: item.ToString(), type: type, status: status, room: Room(calendar, "Room " + tag));
        long walkIn = Event(calendar, "Walk-in " + tag, "2030-03-13 09:00");
        // A walk-in with no patient but with the new-contact fields set; its tooltip is expected
        // to read "Newman, Ben" and the number.
        Db.Exec("UPDATE pal_CalendarEvent SET isNewContact=1, newContactName='Ben', newContactSurname='Newman', newContactTel='0827778888' WHERE recId=@0", walkIn);
        Site site = Open(calendar);

        // Posting the appointment id to toolTipManager fills the tooltip for that appointment.
        site.PostBack("toolTipManager", id.ToString());
        // The label's text runs its parts together without separators. The date is in dd-MM-yyyy
        // form here, while the date of birth uses dd/MM/yyyy.
        Assert.Equal("Location: Room " + tag + "Type: CheckupDate: 12-03-2030Time: 09:00 - 10:00Status: Booked", site.Text("lblEventTitle"));
        Assert.Contains("class=\"fa fa-star big-icon\"", site.Html);
        // Collapses whitespace runs to single spaces so the check does not depend on how the
        // markup is laid out.
        string detail = Regex.Replace(site.Doc.DocumentNode.SelectSingleNode("//div[@class='calendar-tooltip']").InnerText, @"\s+", " ");
        Assert.Contains("Patient Number: P-" + tag + " Patient: Surname" + tag + ", Anna Date of Birth: 02/01/1980 Mobile: 0845556666", detail);
        Assert.Contains("Medical Aid: Scheme " + tag, detail);

        site.PostBack("toolTipManager", walkIn.ToString());
        Assert.Contains("New Contact Contact: Newman, Ben Mobile: 0827778888", Regex.Replace(site.Doc.DocumentNode.SelectSingleNode("//div[@class='calendar-tooltip']").InnerText, @"\s+", " "));
    }

    [Fact]
    public void TheTooltipLeavesOutAnEmptyDateOfBirth()
    {
        string tag = Tag();
        long surface;
        long[] fields;
        long item = Person(tag, out surface, out fields);
        Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, isActive) VALUES (@0, 7, 'PatientInformation_PatientDetails_DateofBirth', 1)", surface);
        Db.Exec("CREATE TABLE qt_People" + tag + " (itemId int PRIMARY KEY, surfaceId int, isActive tinyint(1), ParentSurfaceItemId int, name longtext, surname longtext, email longtext, mobile longtext, PatientInformation_PatientDetails_DateofBirth longtext)");
        // The last column, the date of birth, is stored empty; the tooltip is expected to drop the
        // Date of Birth line but keep the name.
        Db.Exec("INSERT INTO qt_People" + tag + " VALUES (@0, @1, 1, 0, 'Anna', @2, '', '0831112222', '')", item, surface, "Surname" + tag);
        long type, status;
        long calendar = Setup("Undated " + tag, out type, out status);
        LinkSurface(calendar, 8, surface, fields);
        long id = Event(calendar, "Tip " + tag, "2030-03-12 09:00", users: item.ToString(), type: type, status: status);

        Site site = Open(calendar).PostBack("toolTipManager", id.ToString());

        string detail = Regex.Replace(site.Doc.DocumentNode.SelectSingleNode("//div[@class='calendar-tooltip']").InnerText, @"\s+", " ");
        Assert.Contains("Patient: Surname" + tag + ", Anna", detail);
        Assert.DoesNotContain("Date of Birth", detail);
    }

    [Fact]
    public void TheTimeSlotMenuGroupsByRoomAndAMoveCanChangeTheRoom()
    {
        string tag = Tag();
        long calendar = NewCalendar("Group " + tag);
        long red = Room(calendar, "Red " + tag), blue = Room(calendar, "Blue " + tag);
        long id = Event(calendar, "Grouped " + tag, "2030-03-12 09:00", room: red);
        Site site = Open(calendar);
        Pick(site, "lstRooms", red.ToString(), blue.ToString());
        // With two rooms chosen the view is grouped, with one rsGroupHeader per room.
        Assert.Equal(2, Count(site, "rsGroupHeader"));

        // Time-slot menu item 1 is expected to turn grouping off, and item 0 to turn it back on.
        site.PostBack("radCalendar", "tmenu|1|203003050000");
        Assert.Equal(0, Count(site, "rsGroupHeader"));
        site.PostBack("radCalendar", "tmenu|0|203003050000");
        Assert.Equal(2, Count(site, "rsGroupHeader"));

        // The fifth field of the move action names a room: moving to 12 March 10:00 in Blue
        // changes the stored room.
        site.PostBack("radCalendar", "move|" + id + "|203003121000||" + blue);
        Assert.Equal(blue, Convert.ToInt64(Field("calendarRoomId", id)));
    }

    [Fact]
    public void RefreshKeepsTheAppointmentsAndCloseLeavesTheFormUnsaved()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Refresh " + tag, out type, out status);
        long id = Event(calendar, "Kept " + tag, "2030-03-12 09:00");
        Site site = Open(calendar).Click("btnUpdate");
        Assert.Contains("Kept " + tag, site.Html);

        // btnClose discards the changed subject: the form closes and the stored subject stays
        // "Kept".
        site.PostBack("radCalendar", "edit|" + id).Set("txtSubject", "Changed " + tag).Click("btnClose");

        Assert.Null(Value(site, "txtSubject"));
        Assert.Contains("Kept " + tag, site.Html);
        Assert.Equal("Kept " + tag, Field("subject", id));
    }

    [Fact]
    public void TheFormRefusesAnEndBeforeTheStartAndMakesAllDayEventsADayLong()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Times " + tag, out type, out status);
        Site site = Open(calendar).PostBack("radCalendar", "insert|203003051000|203003051100|");
        // An end of 09:00 before the 10:00 start is refused, and nothing is stored.
        site.Set("txtSubject", "Backwards " + tag).Set("txtEndTime", "09:00").Click("btnSaveInsert");
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_CalendarEvent WHERE subject=@0", "Backwards " + tag)));

        // A whole-day slot from 6 March 00:00 to 7 March 00:00 opens the form as all day, with no
        // start-time input.
        site.PostBack("radCalendar", "insert|203003060000|203003070000|");
        Assert.Null(Value(site, "txtStartTime"));
        // The end date entered is the same day, and the stored end is expected to be midnight on 7
        // March, a full day after the start.
        site.Set("txtSubject", "Holiday " + tag).Set("txtEndDate", "06/03/2030").Click("btnSaveInsert");
        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_CalendarEvent WHERE subject=@0", "Holiday " + tag));
        Assert.Equal(new DateTime(2030, 3, 7), Field("end", id));
    }

    [Fact]
    public void PatientsAreAddedAndRemovedWithAReminder()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Patients " + tag, out type, out status);
        long first = User(tag), second = User(tag + "b");
        Site site = Open(calendar).PostBack("radCalendar", "insert|203003051000|203003051100|");

        site.Set("hfcalauto", first.ToString()).PostBack("btnAddPatient");
        Assert.Single(site.Targets("lnkRemoveEventUser"));
        // A freshly opened insert form starts with an empty patient list instead of carrying over
        // the previous form's list.
        site = Open(calendar).PostBack("radCalendar", "insert|203003051000|203003051100|");
        Assert.Empty(site.Targets("lnkRemoveEventUser"));
        site.Set("hfcalauto", first.ToString()).PostBack("btnAddPatient");
        site.Set("hfcalauto", second.ToString()).PostBack("btnAddPatient");
        // Adding the first patient again does not add another link, so two links remain.
        site.Set("hfcalauto", first.ToString()).PostBack("btnAddPatient");
        Assert.Equal(2, site.Targets("lnkRemoveEventUser").Count);
        // Removes the second patient, leaving only the first.
        site.PostBack(site.Targets("lnkRemoveEventUser")[1]);
        Assert.Single(site.Targets("lnkRemoveEventUser"));
        site.Set("txtSubject", "With " + tag).Set("ddEmailReminder", "30").Click("btnSaveInsert");

        // users keeps only the first patient's id, and the 30-minute reminder sets both
        // isEmailReminder and emailReminderMin.
        Assert.Equal(first + "|1|30", Db.Scalar("SELECT CONCAT_WS('|', users, isEmailReminder, emailReminderMin) FROM pal_CalendarEvent WHERE subject=@0", "With " + tag));
    }

    [Fact]
    public void UncheckingAllDayGivesTheDefaultHours()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("All day " + tag, out type, out status);
        Site site = Open(calendar).PostBack("radCalendar", "insert|203003060000|203003070000|");

        // Unchecking All day on a day slot gives 08:00 to 09:00 on 6 March, and checking it again
        // removes the time input.
        site.Check("chkAllDay", false).PostBack(site.Name("chkAllDay"));

        Assert.Equal("08:00", Value(site, "txtStartTime"));
        Assert.Equal("09:00", Value(site, "txtEndTime"));
        Assert.Equal("06/03/2030", Value(site, "txtEndDate"));
        site.Check("chkAllDay").PostBack(site.Name("chkAllDay"));
        Assert.Null(Value(site, "txtStartTime"));
    }

    [Fact]
    public void ANewPatientIsKeptWithTheAppointment()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("New patient " + tag, out type, out status);
        Site site = Open(calendar).PostBack("radCalendar", "insert|203003051000|203003051100|");
        Assert.Null(Value(site, "txtNewPatientName"));

        // The new-patient inputs appear only once chkNewPatient is checked, and the hfcalauto
        // picker then disappears.
        site.Set("txtSubject", "First visit " + tag).Check("chkNewPatient").PostBack(site.Name("chkNewPatient"));
        Assert.Null(Value(site, "hfcalauto"));
        site.Set("txtNewPatientName", "Nia").Set("txtNewPatientSurname", "Nel").Set("txtNewPatientEmail", "nia@example.com").Set("txtNewPatientTel", "0821").Click("btnSaveInsert");

        Assert.Equal("1|Nia|Nel|nia@example.com|0821", Db.Scalar("SELECT CONCAT_WS('|', isNewContact, newContactName, newContactSurname, newContactEmail, newContactTel) FROM pal_CalendarEvent WHERE subject=@0", "First visit " + tag));
    }

    [Fact]
    public void TheEventTypeSetsTheLengthAndTheRoomMayBeAnotherPlace()
    {
        string tag = Tag();
        long calendar = NewCalendar("Types " + tag);
        Status(calendar, "Booked");
        long shortType = Type(calendar, "Short", 45), longType = Type(calendar, "Long", 120);
        Site site = Open(calendar).PostBack("radCalendar", "insert|203003051000|203003051100|");

        // Picking the 120-minute type is expected to leave no end-time input, while the 45-minute
        // type sets the end to 10:00 plus 45 minutes, which is 10:45.
        Pick(site, "ddEventType", longType.ToString());
        Assert.Null(Value(site, "txtEndTime"));
        Pick(site, "ddEventType", shortType.ToString());
        Assert.Equal("10:45", Value(site, "txtEndTime"));
        // Choosing Other for the room is expected to store calendarRoomId 0 and put the typed
        // place in calendarRoomOther.
        Pick(site, "ddRoom", "Other");
        site.Set("txtSubject", "Outside " + tag).Set("txtRoomOther", "Garden").Click("btnSaveInsert");

        Assert.Equal(shortType + "|0|Garden", Db.Scalar("SELECT CONCAT_WS('|', calendarEventTypeId, calendarRoomId, calendarRoomOther) FROM pal_CalendarEvent WHERE subject=@0", "Outside " + tag));

        // A month day's slot ends the next day; a type of 60 minutes or less keeps the appointment on its start day.
        site = Pick(Pick(Open(calendar).PostBack("radCalendar", "insert|203003050000|203003060000|"), "ddEventType", longType.ToString()), "ddEventType", shortType.ToString());
        Assert.Equal("05/03/2030|00:45", Value(site, "txtEndDate") + "|" + Value(site, "txtEndTime"));
    }

    [Fact]
    public void AFileAttachedToANewAppointmentSavesItFirst()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Files " + tag, out type, out status);
        Site site = Open(calendar).PostBack("radCalendar", "insert|203003051000|203003051100|");

        site.Set("txtSubject", "Scanned " + tag).PostBack("btnfAddFile");
        // Attaching to a still unsaved appointment is expected to save it so that the attachment
        // row can point at its id. The stored display is the file name without its .txt ending.
        site.Attach("radUpload", "scan" + tag + ".txt", System.Text.Encoding.UTF8.GetBytes("scanned " + tag), "text/plain").Click("btnCloseFileModal");

        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_CalendarEvent WHERE subject=@0", "Scanned " + tag));
        string file = Convert.ToString(Db.Scalar("SELECT fileName FROM pal_Attachment WHERE moduleId=22 AND entityId=@0 AND typeId=2 AND display=@1", id, "scan" + tag));
        // A fresh, signed-out Site fetches the file from /upload/calendar/{id}/file/{fileName} and
        // must get the same text back.
        Assert.Equal("scanned " + tag, new Site().Get("/upload/calendar/" + id + "/file/" + file).Html);
        Assert.Contains("scan" + tag, site.Text("divfTaskAttachments"));
    }

    [Fact]
    public void NotesWithAttachmentsAreAddedOrCancelled()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Notes " + tag, out type, out status);
        long id = Event(calendar, "Noted " + tag, "2030-03-12 09:00", type: type, status: status);
        Site site = Open(calendar).PostBack("radCalendar", "edit|" + id);

        // The first note is cancelled and must leave no row: only one note is then found for the
        // appointment.
        site.PostBack("btnfAddNotes").Set("radNewNote", "<p>Dropped " + tag + "</p>").Click("btnCancelNote");
        site.PostBack("btnfAddNotes").Set("radNewNote", "<p>Seen " + tag + "</p>")
            .Attach("radUploadNotes", "report.txt", System.Text.Encoding.UTF8.GetBytes("report"), "text/plain").Click("btnSaveNote");

        long note = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Note WHERE moduleId=22 AND entityId=@0 AND typeId=1", id));
        Assert.Equal("<p>Seen " + tag + "</p>", Db.Scalar("SELECT caption FROM pal_Note WHERE recId=@0", note));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Note WHERE moduleId=22 AND entityId=@0", id)));
        // The note's attachment is expected to be filed against the note, with moduleId 17 and
        // display "report" taken from report.txt.
        Assert.Equal("report", Db.Scalar("SELECT display FROM pal_Attachment WHERE moduleId=17 AND entityId=@0", note));
        Assert.Contains("<p>Seen " + tag + "</p>", site.Text("divfTaskNotes"));
        Assert.Contains("report", site.Text("divfTaskNotes"));
    }

    [Fact]
    public void BillingNotesGoToTheFirstPatientAndAreRemovedTogether()
    {
        string tag = Tag();
        long type, status;
        long calendar = Setup("Billing " + tag, out type, out status);
        long person = User(tag);
        long id = Event(calendar, "Billed " + tag, "2030-03-12 09:00", users: person.ToString(), type: type, status: status);
        long alone = Event(calendar, "Alone " + tag, "2030-03-13 09:00", type: type, status: status);
        Site site = Open(calendar).PostBack("radCalendar", "edit|" + id);

        // lnkAddBillingNote is expected to file the note with typeId 10 against the appointment's
        // first patient, not against the appointment.
        site.PostBack("lnkAddBillingNote").Set("radNewNote", "Bill " + tag).Click("btnSaveNote");
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Note WHERE moduleId=22 AND typeId=10 AND entityId=@0", person)));
        Assert.Contains("Bill " + tag, site.Text("divfBillingNotes"));
        // lnkRemoveBillingNotes deletes that patient's billing notes together.
        site.PostBack("lnkRemoveBillingNotes");
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Note WHERE typeId=10 AND entityId=@0", person)));

        site.Click("btnClose").PostBack("radCalendar", "edit|" + alone).PostBack("btnfAddNotes");
        // With no patient on the appointment, a note marked as billing through chkBillingNote is
        // expected to take the appointment id as its entityId.
        site.Set("radNewNote", "Unbilled " + tag).Check("chkBillingNote").Click("btnSaveNote");
        Assert.Equal(alone, Convert.ToInt64(Db.Scalar("SELECT entityId FROM pal_Note WHERE typeId=10 AND caption=@0", "Unbilled " + tag)));
    }
}
