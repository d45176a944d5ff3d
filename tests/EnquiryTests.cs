/*
 * Integration tests that seed patient data straight into the database through Db, then drive the
 * web pages through a signed-in Site. They post back controls by name suffix and assert on the
 * rendered HTML, on rows in pal_Account and pal_Note, and on the mail drop folder. Each test seeds
 * its own rows with Surface, Patient and often Line. It then opens the enquiry with FromCalendar
 * or FromGrid and clicks through the dialogs. Names carry a random Tag so each test can find its
 * own rows in a shared database, and invoice numbers come from No, which reads the current
 * maximum.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The patient account enquiry (billing, payments, statements, claims) of a patient of a surface whose items link users and
/// whose fields are named after the account's properties, handed over as the calendar's "enquiry view" does (to the
/// debtors canvas) or as the surface grid does when a row is viewed (to the grid's embedded enquiry).
/// </summary>
public class EnquiryTests
{
    /// <summary>
    /// Fields created on each surface, in the order Patient fills them. The last entry is created
    /// with field type 7 and has no matching value in Patient, so its text value is stored empty;
    /// every field row gets the same date value.
    /// </summary>
    private static readonly string[] Profile = { "title", "initials", "name", "surname", "patientName", "patientSurname", "email", "medAidNumber", "medCode", "medAidName", "planCode", "patientCode", "postalAddress", "birthDate" };

    /// <summary>
    /// Folder where sent mail lands as .eml files, reached by climbing four levels from the test
    /// binaries to the web project's App_Data. The E14 tests read it, so it has to be where the
    /// running site writes mail.
    /// </summary>
    private static readonly string Mail = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web/App_Data/mail"));

    /// <summary>
    /// First eight hex characters of a fresh GUID. They are appended to surface, calendar, user and
    /// surname values so each test's rows and page names differ from every other test's.
    /// </summary>
    private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

    /// <summary>A patient surface on its own canvas (/pages/{name}).</summary>
    private static long Surface()
    {
        // The same string is used as the surface name and the canvas name; FromGrid later reads it
        // back to build the page address.
        string name = "patients" + Tag();
        // The returned value is used as the new row's id. linkUser=1 is set on every surface,
        // which the family tests rely on when Patient is given a userLink.
        long surface = Db.Exec("INSERT INTO pal_Surface (surface, name, linkUser, isActive) VALUES (@0, @0, 1, 1)", name);
        // One field row per Profile entry. The name doubles as the display text and the index as
        // the sequence, so fields keep Profile order.
        for (int i = 0; i < Profile.Length; i++)
            Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, surfaceFieldName, surfaceFieldDisplay, sequence, isActive) VALUES (@0, @1, @2, @2, @3, 1)", surface, i == Profile.Length - 1 ? 7 : 3, Profile[i], i);
        // A canvas of the same name, tied to the surface by the metadata row under module 1, gives
        // the surface its own page.
        long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, isActive) VALUES (@0, @0, 1)", name);
        Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 1, @1, 1, 1)", canvas, surface);
        return surface;
    }

    /// <summary>A patient of the surface (surname and patient surname alike), on a tariff plan that is also the scheme's code.</summary>
    private static long Patient(long surface, string surname, string plan = "DISC", string member = "M100", long userLink = 0, string email = "jane@example.com")
    {
        // userLink 0 leaves the patient unlinked. Passing a Parent id links siblings, so the
        // switch and statement lists offer them together.
        long item = Db.Exec("INSERT INTO pal_SurfaceItem (surfaceId, userLink, isActive) VALUES (@0, @1, 1)", surface, userLink);
        // Values line up with Profile by index. The surname fills both surname and patientSurname,
        // and the plan fills both medCode and planCode. Only the "DISC" plan gets the scheme's own
        // name; any other plan gets "Private".
        string[] values = { "Mr", "J", "John", surname, "Jane", surname, email, member, plan, plan == "DISC" ? "Discovery Health" : "Private", plan, "01", "1 Main Road" };
        // The INSERT … SELECT looks up each field's recId by name on this surface, so Surface must
        // run first; a missing field inserts nothing rather than failing. The 14th Profile entry
        // falls past the 13 values and is stored as "".
        for (int i = 0; i < Profile.Length; i++)
            Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldValueChar, surfaceFieldValueDate) "
                + "SELECT @0, @1, recId, surfaceFieldName, @2, '1980-01-02' FROM pal_SurfaceField WHERE surfaceId=@0 AND surfaceFieldName=@3", surface, item, i < values.Length ? values[i] : "", Profile[i]);
        return item;
    }

    /// <summary>A saved account line of the patient (a billing TI unless another type is given), returning its id.</summary>
    private static long Line(long item, int invoice, string code, decimal amount, string type = "TI", string set = "")
    {
        // unitFee, amount and liableMed all take the given amount, so the scheme is liable for the
        // whole line. claimSend is true only for TI lines, and patientSurname is copied from the
        // patient's profile row.
        long id = Db.Exec("INSERT INTO pal_Account (surfaceItemId, invoiceNo, sequence, procedureType, procedureCode, procedureDescription, qty, unitFee, amount, liableMed, planCode, icd1, placeOfService, "
            + "doctorNo, isVisible, claimSend, dateOfService, patientName, patientSurname) VALUES (@0, @1, 1, @2, @3, 'Line', 1, @4, @4, @4, 'DISC', 'Z00.0', 11, 1, 1, @5, '2030-03-12', 'Jane', "
            + "(SELECT surfaceFieldValueChar FROM pal_SurfaceFieldData WHERE surfaceItemId=@0 AND surfaceFieldName='patientSurname'))", item, invoice, type, code, amount, type == "TI");
        // set is raw SQL assignment text applied after the insert, for columns the insert leaves
        // out (modifiers, runningBal, claimSent, referring doctor). An empty string skips the
        // update.
        if (set != "") Db.Exec("UPDATE pal_Account SET " + set + " WHERE recId=@0", id);
        return id;
    }

    /// <summary>The next invoice number.</summary>
    private static int No()
    {
        // Counted over every account row, not per patient: MAX plus one, with IFNULL giving 1 on
        // an empty table. The number is only read, not reserved, so its line must be inserted
        // before No runs again. In E10, if the max is 40, the first Line gets 41 and the second
        // gets 42, because the first Line runs before the second No.
        return Convert.ToInt32(Db.Scalar("SELECT IFNULL(MAX(invoiceNo), 0) + 1 FROM pal_Account"));
    }

    /// <summary>A user the patients of a family are linked to.</summary>
    private static long Parent()
    {
        // The surname is a Tag so each parent is a distinct user; the returned id becomes
        // Patient's userLink.
        return Db.Exec("INSERT INTO pal_User (name, surname, email, userType, isActive) VALUES ('Parent', @0, 'parent@example.com', 1, 1)", Tag());
    }

    private static object Column(string column, long recId)
    {
        // The column name is spliced into the SQL, so callers pass a literal name. The raw value
        // is returned, and tests compare it with decimals or convert it to bool or string.
        return Db.Scalar("SELECT " + column + " FROM pal_Account WHERE recId=@0", recId);
    }

    /// <summary>Posts back the way the autopostback field whose name ends with the suffix does, after setting it.</summary>
    private static Site Pick(Site site, string suffix, params string[] values)
    {
        // Set fills the control whose name ends with the suffix. Name resolves that suffix to the
        // control's full name, which is then used as the postback target, as the browser's change
        // event would.
        return site.Set(suffix, values).PostBack(site.Name(suffix));
    }

    /// <summary>The enquiry as the calendar's "enquiry view" of the patient's appointment opens it on the debtors canvas.</summary>
    private static Site FromCalendar(long surface, long item)
    {
        // A fresh calendar with billingModule=1 is tied to the surface under module 1, so its
        // appointments refer to items of this surface.
        long calendar = Db.Exec("INSERT INTO pal_Calendar (name, description, `interval`, firstDayOfWeek, defaultView, isDoubleBook, isActive, sequence, billingModule) VALUES (@0, @0, 30, 'Monday', 'Month', 1, 1, 1, 1)", "Billing " + Tag());
        Db.Exec("INSERT INTO pal_CalendarEventModule (calendarId, moduleId, entityId) VALUES (@0, 1, @1)", calendar, surface);
        // users holds the patient item's id as text, which is how the appointment names the
        // patient.
        long appointment = Db.Exec("INSERT INTO pal_CalendarEvent (calendarId, subject, start, end, users) VALUES (@0, 'Visit', '2030-03-12 09:00', '2030-03-12 10:00', @1)", calendar, item.ToString());
        Site site = Site.SignedIn().Get("/pages/calendar");
        // Choosing the calendar in the dropdown posts back so the page shows that calendar.
        site.Set("ddCalendar", calendar.ToString()).PostBack(site.Name("ddCalendar"));
        // The page is first moved to a date before the appointment, then the appointment's menu
        // command is posted with its id. E1 shows this lands on /pages/debtors with a back link.
        return site.PostBack("radCalendar", "nav|date|2030-03-05").PostBack("radCalendar", "amenu|" + appointment + "|5");
    }

    /// <summary>The enquiry embedded in the patient surface's grid, loaded by viewing the patient's row and coming back to the grid.</summary>
    private static Site FromGrid(long surface, long item)
    {
        // The surface's name is its page address, as set up in Surface.
        Site site = Site.SignedIn().Get("/pages/" + Db.Scalar("SELECT name FROM pal_Surface WHERE recId=@0", surface));
        // The row index is the count of this surface's items with a smaller recId, so the grid is
        // taken to list items in recId order. The first Patient of a surface is row 0 and the next
        // is row 1, which E2 relies on.
        int row = Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceItem WHERE surfaceId=@0 AND recId<@1", surface, item));
        // Viewing the row and pressing back leaves the embedded enquiry loaded with that patient.
        // E1 shows no lnkBack on this route.
        return site.PostBack(site.Targets("lnkView")[row]).PostBack("lnkViewBack");
    }

    /// <summary>The claims dialog of a new patient with one claimable invoice (a consultation), whose line id comes out.</summary>
    private static Site Claims(out long line, string member = "M100")
    {
        // A fresh surface per call keeps this patient separate from other tests. member is passed
        // through so E19 can leave the membership number empty.
        long surface = Surface(), item = Patient(surface, "Claim" + Tag(), member: member);
        // A single TI line, so claimSend is set, on a new invoice number is the one claimable
        // invoice.
        line = Line(item, No(), "0190", 400);
        return FromCalendar(surface, item).Click("btnNewClaim");
    }

    private static Site Submit(Site site)
    {
        // Ticks chkId and submits; every claim test queues its claim this way.
        return site.Check("chkId").Click("btnSubmitClaims");
    }

    private static Site Answer(Site site)
    {
        // After submitting, posts back the first force-response target so the claim gets an answer
        // at once. E18 shows there is one such target per submitted claim and that it records
        // Approved.
        return Submit(site).PostBack(site.Targets("btnClaimForceResponse")[0]);
    }

    private static string Value(Site site, string suffix)
    {
        // Finds the element by its full name attribute and HTML-decodes its value, so amounts
        // compare as plain text. A missing value attribute gives "", but a missing element throws,
        // because SelectSingleNode returns null.
        return System.Net.WebUtility.HtmlDecode(site.Doc.DocumentNode.SelectSingleNode("//*[@name='" + site.Name(suffix) + "']").GetAttributeValue("value", ""));
    }

    /// <summary>
    /// A 400 billing and a -150 payment give a balance of 250.00. The line was saved with an old
    /// email, so finding the profile's email on it afterwards shows that loading the enquiry
    /// rewrites account lines from the profile.
    /// </summary>
    [Fact]
    public void E1_TheEnquiryLoadsTheHandedOverPatientAndSyncsItsProfile()
    {
        long surface = Surface(), item = Patient(surface, "Adams" + Tag());
        long line = Line(item, 0, "0190", 400, set: "email='old@example.com'");
        Line(item, 0, "CASH", -150, "PM");

        Site site = FromCalendar(surface, item);

        Assert.StartsWith("/pages/debtors", site.Url);
        Assert.Equal("Mr", Value(site, "txtTitle"));
        Assert.Equal("250.00", Value(site, "txtAccBalance"));
        Assert.NotNull(site.Text("lnkBack"));
        Assert.Equal("jane@example.com", Db.Scalar("SELECT email FROM pal_Account WHERE recId=@0", line));

        // The grid route shows the same patient but no back link, unlike the calendar route.
        site = FromGrid(surface, item);

        Assert.Equal("Mr", Value(site, "txtTitle"));
        Assert.Null(site.Text("lnkBack"));
    }

    /// <summary>
    /// Both patients share the parent's userLink, so the switch list offers both, each labelled
    /// patientName plus surname, in creation order. Only the child has a line (250), so switching
    /// shows 250.00.
    /// </summary>
    [Fact]
    public void E2_SwitchingToALinkedPatientLoadsTheirAccount()
    {
        string tag = Tag();
        long surface = Surface(), parent = Parent(), mother = Patient(surface, "Mother" + tag, userLink: parent), child = Patient(surface, "Child" + tag, userLink: parent);
        Line(child, 0, "0191", 250);
        Site site = FromGrid(surface, mother);
        Assert.Equal(new[] { "Jane Mother" + tag, "Jane Child" + tag }, site.Doc.DocumentNode.SelectNodes("//select[contains(@name,'ddlSwitch')]/option").Select(o => o.InnerText));

        site = Pick(site, "ddlSwitch", child.ToString());

        Assert.Equal("Child" + tag, Value(site, "txtSurname"));
        Assert.Equal("250.00", Value(site, "txtAccBalance"));
    }

    /// <summary>
    /// The referring doctor set on the earlier line is what the new billing dialog prefills. The
    /// note row attached to the patient item supplies the billing note, and both modals are opened
    /// by script in the returned page.
    /// </summary>
    [Fact]
    public void E3_TheNewBillingDialogTakesTheLastReferringDoctorAndShowsTheBillingNote()
    {
        long surface = Surface(), item = Patient(surface, "Cole" + Tag());
        Line(item, 0, "0190", 400, set: "referringDocNo='RD77', referringDoctor='Dr Refer'");
        Db.Exec("INSERT INTO pal_Note (moduleId, entityId, typeId, caption, isActive) VALUES (8, @0, 2, 'Bill the scheme first', 1)", item);

        Site site = FromCalendar(surface, item).Click("btnNewBilling");

        Assert.Equal("RD77", Value(site, "txtRefDocNo"));
        Assert.Equal("Bill the scheme first", site.Text("lblBillingNote"));
        Assert.Contains("$('#modBilling').modal();", site.Html);
        Assert.Contains("$('#modBillingNote').modal();", site.Html);
    }

    /// <summary>
    /// Entering 0190 alone prices it at 400.00. The M01 macro expands to two lines, 1205 at 650 and
    /// C2 at 90, so three lines are saved with one invoice number and the balance is 400 + 650 + 90
    /// = 1140.00.
    /// </summary>
    [Fact]
    public void E4_BillingLinesAreAddedAMacroExpandsAndTheyAreSavedAsOneInvoice()
    {
        long surface = Surface(), item = Patient(surface, "Dunn" + Tag());
        Site site = Pick(FromCalendar(surface, item).Click("btnNewBilling"), "txtBillingCode", "0190");
        Assert.Equal("400.00", Value(site, "txtBillingTotal"));

        site = site.Click("btnAddBilling").Set("txtBillingCode", "M01").Click("btnAddBilling");
        // Only edit targets inside rptBillingLines are counted, since lnkEdit also names the
        // account lines' edit links (see E7).
        Assert.Equal(3, site.Targets("lnkEdit").Count(t => t.Contains("rptBillingLines")));
        site = site.Click("btnSaveBilling");

        Assert.Equal("3 billing line(s) saved.", site.Text("lblResultBilling"));
        Assert.Equal("0190:400.00,1205:650.00,C2:90.00", Db.Scalar("SELECT GROUP_CONCAT(procedureCode, ':', ROUND(amount, 2) ORDER BY sequence) FROM pal_Account WHERE surfaceItemId=@0", item));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(DISTINCT invoiceNo) FROM pal_Account WHERE surfaceItemId=@0 AND invoiceNo>0", item)));
        Assert.Equal("1140.00", Value(site, "txtAccBalance"));
    }

    /// <summary>
    /// Copy opens a draft dated today. Saving writes two lines with a higher invoice number and
    /// today's date, while the original invoice still has its two lines.
    /// </summary>
    [Fact]
    public void E5_AnInvoiceIsCopiedIntoANewDraftAndSavedAsANewInvoice()
    {
        long surface = Surface(), item = Patient(surface, "Eddy" + Tag());
        int invoice = No();
        Line(item, invoice, "0190", 400);
        Line(item, invoice, "3602", 120);

        Site site = FromCalendar(surface, item);
        site = site.PostBack(site.Targets("lnkCopy")[0]);
        Assert.Contains(DateTime.Today.ToString("dd/MM/yyyy"), site.Doc.GetElementbyId("modBilling").InnerText);
        site = site.Click("btnSaveBilling");

        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Account WHERE surfaceItemId=@0 AND invoiceNo>@1 AND DATE(dateOfService)=CURDATE()", item, invoice)));
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Account WHERE invoiceNo=@0", invoice)));
    }

    /// <summary>
    /// claimSent=1 makes the line appear through lnkLocked. Opening it shows the edit dialog with
    /// the code filled in but the input disabled.
    /// </summary>
    [Fact]
    public void E6_ALockedLineIsShownWithItsInputsDisabled()
    {
        long surface = Surface(), item = Patient(surface, "Ford" + Tag());
        Line(item, No(), "0191", 250, set: "claimSent=1");

        Site site = FromCalendar(surface, item);
        site = site.PostBack(site.Targets("lnkLocked")[0]);

        HtmlAgilityPack.HtmlNode code = site.Doc.DocumentNode.SelectSingleNode("//input[contains(@name,'txtEditLineCode')]");
        Assert.Equal("0191", code.GetAttributeValue("value", ""));
        Assert.True(code.Attributes.Contains("disabled"));
        Assert.Contains("$('#modEdit').modal();", site.Html);
    }

    /// <summary>
    /// Quantity 2 at 400 reprices the line to 800.00, and picking S01.8 reveals the external cause
    /// field. On save, qty, amount, liableMed and runningBal (seeded at 400) all become 800, and
    /// the code and cause are stored.
    /// </summary>
    [Fact]
    public void E7_AnEditedLineIsRepricedAndSaved()
    {
        long surface = Surface(), item = Patient(surface, "Gray" + Tag());
        long line = Line(item, No(), "0190", 400, set: "runningBal=400");
        Site site = FromCalendar(surface, item);
        site = Pick(site.PostBack(site.Targets("lnkEdit")[0]), "txtEditLineQty", "2");
        Assert.Equal("800.00", Value(site, "txtEditLineTotal"));
        site = Pick(site, "ddEditLineICD10", "S01.8");
        Assert.NotNull(site.Text("divEditLineExternalCause"));

        site = site.Set("txtEditLineExternalCause", "Fall").Click("btnSaveEdit");

        Assert.Equal("The edit has been applied successfully.", site.Text("lblResultEditLine"));
        Assert.Equal("2.00|800.00|800.00|800.00|S01.8|Fall", Db.Scalar("SELECT CONCAT_WS('|', ROUND(qty, 2), ROUND(amount, 2), ROUND(liableMed, 2), ROUND(runningBal, 2), icd1, externalCause) FROM pal_Account WHERE recId=@0", line));
        Assert.Equal("800.00", Value(site, "txtAccBalance"));
    }

    /// <summary>
    /// 1205 at 525 is the 700 unit fee × 0.75 under modifier 0005. Saving it untouched has to keep
    /// 525 and the modifier rather than reprice it to the full 700.
    /// </summary>
    [Fact]
    public void E7_AMultipleProcedureLineSavedUnchangedKeepsItsModifierAndPrice()
    {
        long surface = Surface(), item = Patient(surface, "Gale" + Tag());
        int invoice = No();
        long line = Line(item, invoice, "1205", 525, set: "unitFee=700, modifier4='0005', runningBal=525");
        Line(item, invoice, "1200", 900, set: "sequence=2, modifier4='0005', runningBal=1425");
        Site site = FromCalendar(surface, item);

        site = site.PostBack(site.Targets("lnkEdit")[0]).Click("btnSaveEdit");

        Assert.Equal("525.00|0005|525.00", Db.Scalar("SELECT CONCAT_WS('|', ROUND(amount, 2), modifier4, ROUND(runningBal, 2)) FROM pal_Account WHERE recId=@0", line));
    }

    /// <summary>
    /// The row is deleted between opening the edit and saving it, so the save must report failure
    /// instead of success.
    /// </summary>
    [Fact]
    public void E7_AnEditOfALineRemovedMeanwhileIsNotReportedAsApplied()
    {
        long surface = Surface(), item = Patient(surface, "Gill" + Tag());
        long line = Line(item, No(), "0190", 400);
        Site site = FromCalendar(surface, item);
        site = site.PostBack(site.Targets("lnkEdit")[0]);
        Db.Exec("DELETE FROM pal_Account WHERE recId=@0", line);

        site = site.Click("btnSaveEdit");

        Assert.Equal("The edit could not be saved.", site.Text("lblResultEditLine"));
    }

    /// <summary>
    /// On the PRIV plan at place 21, 1200 prices at 1,150.00. Modifier 0018 with quantity 2 gives
    /// 3,450.00, i.e. 1,150 × 1.5 × 2. The whole total falls to the patient and none to the scheme,
    /// and C2 prices at 55.00 in the same dialog.
    /// </summary>
    [Fact]
    public void E8_APriceComesFromThePlansRateAtTheSiteWithTheModifierAndThePlanDecidesWhoIsLiable()
    {
        long surface = Surface(), item = Patient(surface, "Hart" + Tag(), "PRIV");
        Site site = Pick(Pick(FromCalendar(surface, item).Click("btnNewBilling"), "ddPlaceOfservice", "21"), "txtBillingCode", "1200");
        Assert.Equal("1,150.00", Value(site, "txtBillingUnitPrice"));

        site = Pick(Pick(site, "ddBillingModifier", "0018"), "txtBillingQty", "2");

        Assert.Equal("3,450.00", Value(site, "txtBillingTotal"));
        Assert.Equal("3,450.00", Value(site, "txtBillingLiablePat"));
        Assert.Equal("0.00", Value(site, "txtBillingLiableScheme"));
        Assert.Equal("55.00", Value(Pick(site, "txtBillingCode", "C2"), "txtBillingUnitPrice"));
    }

    /// <summary>
    /// Both surgical lines carry 0005: 1205 is saved at 525.00 and 1200 at 900.00. The consultation
    /// 0190 keeps 400.00 and no modifier, shown by the empty text after its last colon. Rows are
    /// ordered by recId, so they follow entry order.
    /// </summary>
    [Fact]
    public void E9_TheMultipleProcedureModifierPricesTheSecondSurgicalLineAtThreeQuarters()
    {
        long surface = Surface(), item = Patient(surface, "Ivey" + Tag());
        Site site = Pick(Pick(FromCalendar(surface, item).Click("btnNewBilling"), "txtBillingCode", "1205"), "ddBillingModifier", "0005").Click("btnAddBilling");
        site = Pick(site, "txtBillingCode", "1200").Click("btnAddBilling");
        site = Pick(site, "txtBillingCode", "0190").Click("btnAddBilling").Click("btnSaveBilling");

        Assert.Equal("1205:525.00:0005,1200:900.00:0005,0190:400.00:", Db.Scalar("SELECT GROUP_CONCAT(procedureCode, ':', ROUND(amount, 2), ':', modifier4 ORDER BY recId) FROM pal_Account WHERE surfaceItemId=@0", item));
    }

    /// <summary>
    /// 1200 is entered three times: with 0005, plain, then with 0009. Exactly three rows are saved:
    /// 900, 675 (900 × 0.75) and 180 for the assistant line.
    /// </summary>
    [Fact]
    public void E9_AnAssistantLineOfAProcedureBilledTwiceIsSavedOnce()
    {
        long surface = Surface(), item = Patient(surface, "Iles" + Tag());
        Site site = Pick(Pick(FromCalendar(surface, item).Click("btnNewBilling"), "txtBillingCode", "1200"), "ddBillingModifier", "0005").Click("btnAddBilling");
        site = Pick(site, "txtBillingCode", "1200").Click("btnAddBilling");
        site = Pick(Pick(site, "txtBillingCode", "1200"), "ddBillingModifier", "0009").Click("btnAddBilling").Click("btnSaveBilling");

        Assert.Equal("900.00,675.00,180.00", Db.Scalar("SELECT GROUP_CONCAT(ROUND(amount, 2) ORDER BY amount DESC) FROM pal_Account WHERE surfaceItemId=@0", item));
    }

    /// <summary>
    /// A copied invoice holds a 0005 line, an assistant 0009 line and a plain 9999 line, and 1210
    /// is added with 0005. All four are saved on the new invoice in entry order, and none is
    /// dropped for lacking a procedure or primary line.
    /// </summary>
    [Fact]
    public void E9_UnderTheMultipleProcedureModifierLinesWithoutAProcedureOrPrimaryLineAreSavedToo()
    {
        long surface = Surface(), item = Patient(surface, "Iver" + Tag());
        int invoice = No();
        Line(item, invoice, "1205", 700, set: "unitFee=700, modifier4='0005'");
        Line(item, invoice, "1200", 180, set: "unitFee=900, modifier1='0009'");
        Line(item, invoice, "9999", 100);
        Site site = FromCalendar(surface, item);
        site = site.PostBack(site.Targets("lnkCopy")[0]);

        site = Pick(Pick(site, "txtBillingCode", "1210"), "ddBillingModifier", "0005").Click("btnAddBilling").Click("btnSaveBilling");

        Assert.Equal("4 billing line(s) saved.", site.Text("lblResultBilling"));
        Assert.Equal("1205,1200,9999,1210", Db.Scalar("SELECT GROUP_CONCAT(procedureCode ORDER BY recId) FROM pal_Account WHERE surfaceItemId=@0 AND invoiceNo<>@1", item, invoice));
    }

    /// <summary>
    /// Without a method, the payment is refused with a message. With CASH, 500 first fills the
    /// first ticked billing (400) and puts the remaining 100 on the second. The payment row is
    /// -500, allocated 500, and references both ids comma-separated; the balance is 400 + 250 - 500
    /// = 150.00.
    /// </summary>
    [Fact]
    public void E10_APaymentIsAllocatedToTheTickedBillingsAndNeedsAMethod()
    {
        long surface = Surface(), item = Patient(surface, "Jones" + Tag());
        long first = Line(item, No(), "0190", 400), second = Line(item, No(), "0191", 250);
        Site site = FromCalendar(surface, item);
        site = site.PostBack(site.Targets("lnkNewPayment")[0]);
        Assert.Equal("Please provide a payment method", site.Set("txtPaymentAmount", "500").Click("btnTakePayment").Text("lblResultPayment"));

        site = site.Set("ddPaymentMethod", "CASH").Set("txtPaymentAmount", "500").Set("lstBillings", first.ToString(), second.ToString()).Click("btnTakePayment");

        Assert.Equal("Payment was processed.", site.Text("lblResultPayment"));
        Assert.Equal(400m, Column("allocated", first));
        Assert.Equal(100m, Column("allocated", second));
        Assert.Equal("-500.00|500.00|" + first + "," + second, Db.Scalar("SELECT CONCAT_WS('|', ROUND(amount, 2), ROUND(allocated, 2), allocatedReference) FROM pal_Account WHERE surfaceItemId=@0 AND procedureType='PM'", item));
        Assert.Equal("150.00", Value(site, "txtAccBalance"));
    }

    /// <summary>
    /// Paying 250 against an assistant line of 180 writes two PA rows. The first is -180,
    /// references the line and has a running balance of 0.00; the second is an unallocated -70 with
    /// a running balance of -70.00. The line's allocatedAssist becomes 180.
    /// </summary>
    [Fact]
    public void E11_AnAssistantPaymentIsAllocatedToTheAssistedBilling()
    {
        long surface = Surface(), item = Patient(surface, "Kerr" + Tag());
        long line = Line(item, No(), "1200", 180, set: "modifier1='0009', modifier3='Smith'");
        Site site = FromCalendar(surface, item);
        site = Pick(site.PostBack(site.Targets("lnkNewPayment")[0]), "ddTransactionType", "PA");

        site = site.Set("ddPaymentAssistMethod", "EFT").Set("ddPaymentAssistDoctor", "2").Set("txtPaymentAssistAmount", "250").Set("lstBillingsAssist", line.ToString()).Click("btnTakePayment");

        Assert.Equal("Assistant Payment was processed.", site.Text("lblResultPaymentAssist"));
        Assert.Equal(180m, Column("allocatedAssist", line));
        Assert.Equal("-180.00|" + line + "|0.00,-70.00||-70.00", Db.Scalar("SELECT GROUP_CONCAT(CONCAT_WS('|', ROUND(amount, 2), allocatedAssistReference, ROUND(runningBal, 2)) ORDER BY recId) FROM pal_Account WHERE surfaceItemId=@0 AND procedureType='PA'", item));
    }

    /// <summary>
    /// Both linked patients appear in the statement-for list, in creation order, whichever one the
    /// enquiry was opened for.
    /// </summary>
    [Fact]
    public void E12_TheStatementDialogOffersTheLinkedPatients()
    {
        string tag = Tag();
        long surface = Surface(), parent = Parent(), mother = Patient(surface, "Lamb" + tag, userLink: parent), child = Patient(surface, "Lane" + tag, userLink: parent);
        Line(mother, 0, "0190", 400);
        Line(child, 0, "0191", 250);
        Site site = FromCalendar(surface, mother);

        site = site.PostBack(site.Targets("lnkStatement")[0]);

        Assert.Equal(new[] { "Jane Lamb" + tag, "Jane Lane" + tag }, site.Doc.DocumentNode.SelectNodes("//select[contains(@name,'ddlStatementFor')]/option").Select(o => o.InnerText));
        Assert.Contains("$('#modStatement').modal();", site.Html);
    }

    /// <summary>
    /// The response body is the PDF itself, starting with "%PDF". A "Medical Statement" note is
    /// stored under module 6 for the patient.
    /// </summary>
    [Fact]
    public void E13_AStatementIsDownloadedAsPdfAndNoted()
    {
        long surface = Surface(), item = Patient(surface, "Moss" + Tag());
        Line(item, 0, "0190", 400);
        Site site = FromCalendar(surface, item);

        site = site.PostBack(site.Targets("lnkStatement")[0]).Click("btnCreateStatement");

        Assert.StartsWith("%PDF", site.Html);
        Assert.Equal("Medical Statement", Db.Scalar("SELECT title FROM pal_Note WHERE moduleId=6 AND entityId=@0", item));
    }

    /// <summary>
    /// The invalid patient email yields the account-holder message while the scheme email still
    /// succeeds. The .eml is matched by the text Statement_{item}_ and the scheme's address; Single
    /// fails if none or more than one file matches.
    /// </summary>
    [Fact]
    public void E14_AStatementIsEmailedToEachChosenRecipientWithAValidAddress()
    {
        long surface = Surface(), item = Patient(surface, "Nash" + Tag(), email: "not-an-address");
        Line(item, 0, "0190", 400);
        Site site = FromCalendar(surface, item);

        site = site.PostBack(site.Targets("lnkStatement")[0]).Check("chkEmailPatient").Check("chkEmailMedicalAid").Click("btnEmailStatement");

        Assert.Equal("Invalid email for the account holder, or no email has been provided.", site.Text("lblEmailResultPatient"));
        Assert.Equal("Email to Medical Aid: Successful.", site.Text("lblEmailResultMedical"));
        string mail = Directory.GetFiles(Mail, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Statement_" + item + "_") && m.Contains("claims@scheme.example.com"));
        Assert.Contains("application/pdf", mail);
    }

    /// <summary>
    /// The statement is for the child chosen in the list, so the mail goes to the child's address
    /// and names the child's id. Creating a statement afterwards adds a second note, so the child
    /// ends with two "Medical Statement" notes, one per action.
    /// </summary>
    [Fact]
    public void E14_AStatementForALinkedChildIsEmailedAndNotedForTheChild()
    {
        string tag = Tag();
        long surface = Surface(), parent = Parent(), mother = Patient(surface, "Neal" + tag, userLink: parent), child = Patient(surface, "Neal" + tag, userLink: parent, email: "child@example.com");
        Line(mother, 0, "0190", 400);
        Line(child, 0, "0191", 250);
        Site site = FromCalendar(surface, mother);

        site = site.PostBack(site.Targets("lnkStatement")[0]).Set("ddlStatementFor", child.ToString()).Check("chkEmailPatient").Click("btnEmailStatement");

        Assert.Equal("Email to Account Holder: Successful.", site.Text("lblEmailResultPatient"));
        Assert.Single(Directory.GetFiles(Mail, "*.eml").Select(File.ReadAllText), m => m.Contains("Statement_" + child + "_") && m.Contains("child@example.com"));
        site.Click("btnCreateStatement");
        Assert.Equal(2L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Note WHERE moduleId=6 AND title='Medical Statement' AND entityId=@0", child)));
    }

    /// <summary>
    /// The dialog shows the line's invoice number, an online title on the element whose id ends
    /// with _globe, and the verified label.
    /// </summary>
    [Fact]
    public void E15_TheClaimsDialogListsTheClaimableInvoicesWhileTheSwitchIsOnline()
    {
        long line;
        Site site = Claims(out line);

        Assert.Equal(Column("invoiceNo", line).ToString(), site.Text("lblInvoiceNo"));
        Assert.Equal("Mediswitch Online", site.Doc.DocumentNode.Descendants().First(n => n.Id.EndsWith("_globe")).GetAttributeValue("title", ""));
        Assert.NotNull(site.Text("lblMSVVerified"));
        Assert.Contains("$('#modClaim').modal();", site.Html);
    }

    /// <summary>
    /// Submitting queues the claim, sets claimSent on the line, and adds a "Claim Submitted" note
    /// of type 4 under module 6 for the patient.
    /// </summary>
    [Fact]
    public void E16_ASubmittedClaimIsQueuedAndNoted()
    {
        long line;
        Site site = Submit(Claims(out line));

        Assert.Equal("Queued", site.Text("lblClaimResponse"));
        Assert.True(Convert.ToBoolean(Column("claimSent", line)));
        Assert.Equal("Claim Submitted", Db.Scalar("SELECT title FROM pal_Note WHERE moduleId=6 AND typeId=4 AND entityId=@0", Column("surfaceItemId", line)));
    }

    /// <summary>
    /// Reversing an answered claim clears claimSent, so the same invoice is offered as claimable
    /// again.
    /// </summary>
    [Fact]
    public void E17_AnAnsweredClaimIsReversedAndCanBeClaimedAgain()
    {
        long line;
        Site site = Answer(Claims(out line));

        site = site.PostBack(site.Targets("btnClaimReverse")[0]);

        Assert.Equal("Reversed", site.Text("lblClaimResponse"));
        Assert.False(Convert.ToBoolean(Column("claimSent", line)));
        Assert.Equal(Column("invoiceNo", line).ToString(), site.Text("lblInvoiceNo"));
    }

    /// <summary>
    /// After a submit there is exactly one force-response target; using it records Approved and
    /// removes the button.
    /// </summary>
    [Fact]
    public void E18_ForcingTheResponsesRecordsTheMedicalAidsAnswer()
    {
        long line;
        Site site = Submit(Claims(out line));
        Assert.Single(site.Targets("btnClaimForceResponse"));

        site = site.PostBack(site.Targets("btnClaimForceResponse")[0]);

        Assert.Equal("Approved", site.Text("lblClaimResponse"));
        Assert.Empty(site.Targets("btnClaimForceResponse"));
    }

    /// <summary>
    /// An empty membership number makes the submit fail with an error. The profile's number is then
    /// set to M200 straight in the database, and reopening the claims shows the refused claim.
    /// Resubmitting queues it and copies M200 onto the account line.
    /// </summary>
    [Fact]
    public void E19_AClaimTheSwitchRefusedIsResubmittedOnceTheProfileIsMended()
    {
        long line;
        Site site = Submit(Claims(out line, member: ""));
        Assert.Equal("No membership number given.", site.Text("lblError"));
        long item = Convert.ToInt64(Column("surfaceItemId", line));
        Db.Exec("UPDATE pal_SurfaceFieldData SET surfaceFieldValueChar='M200' WHERE surfaceItemId=@0 AND surfaceFieldName='medAidNumber'", item);

        site = FromCalendar(Convert.ToInt64(Db.Scalar("SELECT surfaceId FROM pal_SurfaceItem WHERE recId=@0", item)), item).Click("btnNewClaim");
        Assert.Equal("Rejected by the switch", site.Text("lblClaimResponse"));
        site = site.PostBack(site.Targets("btnClaimResubmit")[0]);

        Assert.Equal("Queued", site.Text("lblClaimResponse"));
        Assert.Equal("M200", Column("medAidNumber", line));
    }

    /// <summary>
    /// After the forced answer, the history lists the line as paid, the response and a log entry.
    /// The totals put the full 400.00 on the scheme and 0.00 on the patient.
    /// </summary>
    [Fact]
    public void E20_TheClaimHistoryShowsEachLinesAnswerTheLogAndTheResponseTotals()
    {
        long line;
        Site site = Answer(Claims(out line));

        string history = site.Doc.GetElementbyId("modClaim").InnerText;
        Assert.Contains("0190 R400.00: Paid", history);
        Assert.Contains("Response 02/04 Approved", history);
        Assert.Contains("Log ", history);
        Assert.Equal("400.00", site.Text("lblTotalAmount"));
        Assert.Equal("400.00", site.Text("lblTotalMedicalLiable"));
        Assert.Equal("0.00", site.Text("lblTotalPatientLiable"));
    }

    /// <summary>
    /// While the claims dialog is open the line is still offered for editing. Closing it re-renders
    /// the account lines, and the now-sent line is offered only through lnkLocked.
    /// </summary>
    [Fact]
    public void E21_ClosingTheClaimsShowsTheAccountLinesAsTheyNowStand()
    {
        long line;
        Site site = Submit(Claims(out line));
        Assert.Single(site.Targets("lnkEdit"));

        site = site.Click("btnCloseClaims");

        Assert.Empty(site.Targets("lnkEdit"));
        Assert.Single(site.Targets("lnkLocked"));
    }
}
