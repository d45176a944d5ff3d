/*
 * Exercises the campaigns page end to end through signed-in Site sessions, seeding rows straight
 * into the database with Db and then checking both the rendered HTML and the rows the page wrote.
 * Campaigns are found in the list by their first cell, and their links are driven by pulling the
 * postback target out of each href and posting it back. Titles carry a random tag and campaigns
 * get a random day, so tests that share one database keep apart by title and by time slot.
 * Recipient tests share one lazily built contact surface and reach the recipient grid through
 * Picker, which selects surface, fields and filter in the order the page needs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Xunit;

/// <summary>
/// Campaigns on /pages/campaigns: e-mail and SMS campaigns, their tests (mail pickup folder, the SMS gateway stand-in on
/// 127.0.0.1:9200) and recipients taken from a contact surface of SQL rows (name, mobile number, region picklist).
/// </summary>
public class CampaignTests
{
    /// <summary>
    /// Random is not safe for concurrent use, so Day locks on this instance before each draw.
    /// </summary>
    private static readonly Random random = new Random();
    /// <summary>
    /// Lazy's default mode runs the factory once even if several tests ask at the same moment, so
    /// every recipient test sees the same surface, fields and three contacts.
    /// </summary>
    private static readonly Lazy<Contacts> contacts = new Lazy<Contacts>(() => new Contacts());

    /// <summary>A contact surface on its own canvas, its items' query-table rows built by opening it once.</summary>
    private class Contacts
    {
        /// <summary>
        /// Key of the inserted surface row; it becomes the surfaceId of every field, item and data
        /// row below and the entityId that binds the canvas to the surface.
        /// </summary>
        public readonly long Id;
        /// <summary>
        /// Field initializers run before the constructor body, so Tag already exists when Surface
        /// and the field names are built from it; Name, Mobile and Region keep the field names,
        /// which the picker dropdowns take as values.
        /// </summary>
        public readonly string Tag = Tag8(), Surface, Name, Mobile, Region;

        public Contacts()
        {
            Surface = "Contacts " + Tag;
            // The internal name "c" + Tag is reused below as the canvas name and as the page path
            // opened at the end.
            Id = Db.Exec("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@0, @1, 1)", Surface, "c" + Tag);
            // The tab sits at the top (parent 0) and the group under it; the data fields are then
            // created under the group.
            long tab = Field(1, "T", "T", 0, ""), group = Field(2, "T_G", "G", tab, "");
            // The three regions get sequences 0 to 2, which is the order the filter value list
            // shows them in the picker test.
            long category = Db.Exec("INSERT INTO pal_SurfaceLookupCategory (lookupCategory, isActive) VALUES ('Regions', 1)");
            string[] regions = { "North", "South", "East" };
            for (int i = 0; i < regions.Length; i++)
                Db.Exec("INSERT INTO pal_SurfaceLookup (categoryId, display, sequence, isActive) VALUES (@0, @1, @2, 1)", category, regions[i], i);
            // The assignments inside the arguments store each field name on the instance while
            // passing it on; only the mobile field gets the extra validation setting.
            long name = Field(3, Name = "Name" + Tag, "Name", group, ""), mobile = Field(3, Mobile = "Mobile" + Tag, "Mobile", group, ", validationType=1");
            // The extra clause ties the region field to the lookup category created above, which
            // makes it a picklist.
            long region2 = Field(6, Region = "Region" + Tag, "Region", group, ", lookupCategory=" + category);
            // Two contacts are in North, one in South and none in East, so a North and East filter
            // yields exactly Ann and Ben.
            foreach (string[] c in new[] { new[] { "Ann", "0821110001", "North" }, new[] { "Ben", "0821110002", "North" }, new[] { "Cas", "0821110003", "South" } })
            {
                long item = Db.Exec("INSERT INTO pal_SurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES (@0, 1, NOW(), 1)", Id);
                Value(item, name, Name, "surfaceFieldValueChar", c[0]);
                Value(item, mobile, Mobile, "surfaceFieldValueChar", c[1]);
                // Regions are stored as the lookup row's recId in the lookup column, not as text,
                // so the id is looked up by category and display.
                Value(item, region2, Region, "surfaceFieldLookupID", Db.Scalar("SELECT recId FROM pal_SurfaceLookup WHERE categoryId=@0 AND display=@1", category, c[2]));
            }
            long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, isActive) VALUES (@0, @0, 1)", "c" + Tag);
            Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 1, @1, 1, 1)", canvas, Id);
            // The page is requested only for its side effect, building the items' query-table
            // rows; the returned page is dropped.
            Site.SignedIn().Get("/pages/c" + Tag);
        }

        private long Field(int type, string name, string display, long parent, string set)
        {
            long id = Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, parentId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, isActive) VALUES (@0, @1, @2, @3, @4, @1, 1, 1)", Id, type, parent, name, display);
            Db.Exec("UPDATE pal_SurfaceField SET isActive=1" + set + " WHERE recId=@0", id);
            return id;
        }

        /// <summary>
        /// The column name is spliced into the SQL, so the caller decides whether the value goes to
        /// the text column or to the lookup-id column.
        /// </summary>
        private void Value(long item, long field, string name, string column, object value)
        {
            Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, " + column + ") VALUES (@0, @1, @2, @3, @4)", Id, item, field, name, value);
        }
    }

    /// <summary>
    /// Format "N" gives 32 hex digits without hyphens, and the first eight keep titles and names
    /// apart between tests and runs.
    /// </summary>
    private static string Tag8() { return Guid.NewGuid().ToString("N").Substring(0, 8); }

    /// <summary>A date of its own for each campaign, so time slots of different tests never clash.</summary>
    private static DateTime Day() { lock (random) return new DateTime(2031, 1, 1).AddDays(random.Next(20000)); }

    /// <summary>
    /// Every campaign starts at 09:00 on its own random day, with the fixed values in the INSERT.
    /// The optional set text is appended raw, e.g. "lastSent=NOW(), `interval`=3"; interval needs
    /// backticks because it is a reserved word in MySQL.
    /// </summary>
    private static long Campaign(string title, string set = "")
    {
        long id = Db.Exec("INSERT INTO pal_Campaign (campaignTitle, campaignType, messageType, campaignBody, `interval`, nextSend, isActive) VALUES (@0, 2, 2, 'Hello', 1, @1, 1)", title, Day().AddHours(9));
        // An empty set is skipped because "SET  WHERE" would not be valid SQL.
        if (set != "") Db.Exec("UPDATE pal_Campaign SET " + set + " WHERE recId=@0", id);
        return id;
    }

    /// <summary>
    /// Each call opens a fresh signed-in session on the list, so state from an earlier page never
    /// carries over.
    /// </summary>
    private static Site Page() { return Site.SignedIn().Get("/pages/campaigns"); }

    /// <summary>Clicks a link (edit, clone, recipients, delete) of the listed campaign with this title.</summary>
    private static Site Row(Site site, string title, string link)
    {
        // Matches the row whose first cell equals the title, and an anchor whose href contains "$"
        // plus the link id, since postback targets join control ids with '$'. A title containing a
        // single quote would break the XPath.
        HtmlNode a = site.Doc.DocumentNode.SelectSingleNode("//tr[td[1]='" + title + "']//a[contains(@href,'$" + link + "')]");
        // The href is HTML-decoded first because quotes may arrive as entities. The regex takes
        // the first __doPostBack argument, e.g. "ctl00$Main$grd$ctl02$lnkEdit". If no row matches,
        // a is null and the test fails right here.
        return site.PostBack(Regex.Match(WebUtility.HtmlDecode(a.GetAttributeValue("href", "")), @"__doPostBack\('([^']*)'").Groups[1].Value);
    }

    /// <summary>
    /// Sets the value, then posts back with the control's own name as event target, which is what a
    /// dropdown that posts back on change would send.
    /// </summary>
    private static Site Pick(Site site, string suffix, params string[] value) { return site.Set(suffix, value).PostBack(site.Name(suffix)); }

    /// <summary>
    /// Client ids carry their containers' ids joined by '_', so matching on "_" + suffix finds the
    /// control wherever it sits; null means the control was not rendered, which several tests
    /// assert.
    /// </summary>
    private static HtmlNode Node(Site site, string idSuffix) { return site.Doc.DocumentNode.Descendants().FirstOrDefault(n => n.Id.EndsWith("_" + idSuffix)); }

    private static string Value(Site site, string idSuffix) { return Node(site, idSuffix).GetAttributeValue("value", ""); }

    /// <summary>
    /// Returns the trimmed option texts; with selectedOnly, only options rendered with a selected
    /// attribute count, i.e. the choice the server restored.
    /// </summary>
    private static string[] Options(Site site, string idSuffix, bool selectedOnly = false)
    {
        return Node(site, idSuffix).Descendants("option").Where(o => !selectedOnly || o.Attributes.Contains("selected")).Select(o => o.InnerText.Trim()).ToArray();
    }

    /// <summary>Name, number and ticked state of each row of the recipient grid.</summary>
    private static string[] Grid(Site site)
    {
        // Cells 2 and 3 (zero-based) hold the name and number, and the row's checkbox adds " +"
        // when checked and " -" when not, e.g. "Ann 0821110001 -"; only tbody rows are read, so
        // the header is left out.
        return Node(site, "grdRecipients").SelectNodes(".//tbody/tr").Select(tr => tr.SelectNodes("td")[2].InnerText.Trim() + " " + tr.SelectNodes("td")[3].InnerText.Trim()
            + (tr.SelectSingleNode(".//input[@type='checkbox']").Attributes.Contains("checked") ? " +" : " -")).ToArray();
    }

    /// <summary>
    /// The column is wrapped in backticks so `interval` can be read. The raw database value is
    /// returned, so tests compare it with a DateTime or call ToString.
    /// </summary>
    private static object Col(long id, string column) { return Db.Scalar("SELECT `" + column + "` FROM pal_Campaign WHERE recId=@0", id); }

    /// <summary>
    /// Also used to read a single recId, because it just converts the first value to long.
    /// </summary>
    private static long Count(string sql, params object[] args) { return Convert.ToInt64(Db.Scalar(sql, args)); }

    /// <summary>The recipient picker of a new campaign, with the contact surface and its fields chosen and a region filter.</summary>
    private static Site Picker(string title, out long id, params string[] regions)
    {
        // Forces the contact surface to exist before the picker lists the surfaces.
        Contacts c = contacts.Value;
        id = Campaign(title);
        Site site = Row(Page(), title, "lnkEdit").PostBack("lnkRecipients");
        // The surface must post back first because the number and name dropdowns are filled from
        // its fields; those two need no postback, so they are only set.
        site = Pick(site, "ddRecipientSurface", c.Id.ToString()).Set("ddRecipientNumber", c.Mobile).Set("ddRecipientName", c.Name);
        // Picking the filter field posts back to fill the value list; the regions are then set as
        // a multiple choice before Generate builds the grid.
        return Pick(site, "ddRecipientFilter", c.Region).Set("lstRecipientFilterValue", regions).Click("btnGenerate");
    }

    /// <summary>
    /// Returns the SMS gateway's record of received messages as raw text; .Result blocks until the
    /// request completes.
    /// </summary>
    private static string Messages() { using (HttpClient client = new HttpClient()) return client.GetStringAsync("http://127.0.0.1:9200/messages").Result; }

    [Fact]
    public void ListShowsCampaignsCreditsAndCampaignTemplates()
    {
        string title = "List " + Tag8();
        Campaign(title);
        Site site = Page();
        Assert.NotNull(site.Doc.DocumentNode.SelectSingleNode("//tr[td[1]='" + title + "']"));
        Assert.Equal(Db.Scalar("SELECT availableBalance FROM pal_SMSCredit WHERE customerCode='GLOB-1'").ToString(), site.Text("lblTotalAvailable"));
        Assert.Equal("500", site.Text("lblTotalCredits"));
    }

    [Fact]
    public void NewOpensAnEmptyFormWithNoMessagePanel()
    {
        Site site = Page().PostBack("btnNewCampaign");
        Assert.Equal("", Value(site, "txtTitle"));
        Assert.Equal(new[] { "Appointment reminder", "General" }, Options(site, "ddCampaignType"));
        Assert.Null(Node(site, "edEmailMessage"));
        Assert.Null(Node(site, "txbMessageSMS"));
        Assert.Null(Node(site, "divCurrentState"));
    }

    [Fact]
    public void EditFillsTheFormWithStateAndRecipients()
    {
        string title = "Edit " + Tag8();
        long id = Campaign(title, "lastSent=NOW(), `interval`=3, campaignBody='Sale on'");
        Db.Exec("INSERT INTO pal_CampaignRecipient (campaignId, recipientName, recipientNumber, isIncluded) VALUES (@0, 'A', '0820000001', 1), (@0, 'B', '0820000002', 1), (@0, 'C', '0820000003', 0)", id);
        Site site = Row(Page(), title, "lnkEdit");
        Assert.Equal(title, Value(site, "txtTitle"));
        Assert.Equal("Sent", site.Text("lblCurrentState"));
        Assert.Equal(new[] { "Weekly" }, Options(site, "ddInterval", true));
        Assert.Equal("Sale on", site.Text("txbMessageSMS"));
        Assert.Equal("Number of Recipients: 2", site.Text("lblRecipientCount"));
    }

    [Fact]
    public void CloneFillsACopyThatIsWrittenOnlyOnSave()
    {
        string title = "Clone " + Tag8();
        Campaign(title);
        Site site = Row(Page(), title, "lnkClone");
        Assert.Equal(title + " (Cloned)", Value(site, "txtTitle"));
        Assert.Equal(0, Count("SELECT COUNT(*) FROM pal_Campaign WHERE campaignTitle=@0", title + " (Cloned)"));
        // Moving the copy to another random day keeps it out of the original's 09:00 slot, which
        // Save checks.
        site.Set("txbStartDate", Day().ToString("dd/MM/yyyy")).Click("btnSave");
        Assert.Equal("the Campaign was created successfully.", site.Text("lblResult"));
        Assert.Equal("Hello", Db.Scalar("SELECT campaignBody FROM pal_Campaign WHERE campaignTitle=@0", title + " (Cloned)"));
    }

    [Fact]
    public void DeleteRemovesTheCampaign()
    {
        string title = "Delete " + Tag8();
        long id = Campaign(title);
        Site site = Row(Page(), title, "lnkRemove");
        Assert.Equal("the selected Campaign was deleted successfully.", site.Text("lblResult"));
        Assert.Equal(0, Count("SELECT COUNT(*) FROM pal_Campaign WHERE recId=@0", id));
        Assert.Null(site.Doc.DocumentNode.SelectSingleNode("//tr[td[1]='" + title + "']"));
    }

    [Fact]
    public void SaveWritesAPublishedCampaign()
    {
        string title = "Save " + Tag8();
        DateTime day = Day();
        Site site = Pick(Page().PostBack("btnNewCampaign"), "ddMessageType", "2");
        site.Set("txtTitle", title).Set("ddCampaignType", "2").Set("ddInterval", "4").Set("txbStartDate", day.ToString("dd/MM/yyyy")).Set("txbTime", "14:30")
            .Set("txbMessageSMS", "Our sale starts").Check("chkActive").Click("btnSave");
        Assert.Equal("the Campaign was created successfully.", site.Text("lblResult"));
        long id = Count("SELECT recId FROM pal_Campaign WHERE campaignTitle=@0", title);
        Assert.Equal(day.AddHours(14.5), Col(id, "nextSend"));
        Assert.Equal("Our sale starts|2|4|True|False|True|1", string.Join("|", new[] { "campaignBody", "messageType", "interval", "isRecurring", "isDraft", "isActive", "createdBy" }.Select(c => Col(id, c))));
        Assert.Equal("Pending", site.Text("lblCurrentState"));
    }

    [Fact]
    public void SaveRefusesATimeSlotClashAndADuplicateTitle()
    {
        string title = "Slot " + Tag8();
        DateTime day = Day();
        Campaign(title, "nextSend='" + day.AddHours(10).ToString("yyyy-MM-dd HH:mm") + "'");
        Site site = Page().PostBack("btnNewCampaign").Set("txtTitle", "Other " + title).Set("txbStartDate", day.ToString("dd/MM/yyyy")).Set("txbTime", "10:10").Click("btnSave");
        Assert.Equal("Campaign (" + title + " - " + day.ToString("dd/MM/yyyy") + " 10:00 AM) already exists for that time slot", site.Text("lblResult"));
        site.Set("txbTime", "10:15").Click("btnSave");
        Assert.Equal("the Campaign was created successfully.", site.Text("lblResult"));
        // The title is refused even on a different random day, and the count proving no second row
        // was written stays at 1.
        site = Page().PostBack("btnNewCampaign").Set("txtTitle", title).Set("txbStartDate", Day().ToString("dd/MM/yyyy")).Click("btnSave");
        Assert.Equal("A campaign with this title already exists on the system", site.Text("lblResult"));
        Assert.Equal(1, Count("SELECT COUNT(*) FROM pal_Campaign WHERE campaignTitle=@0", title));
    }

    [Fact]
    public void DraftSavesWithoutTheTimeSlotCheckAndUpdates()
    {
        string title = "Draft " + Tag8();
        DateTime day = Day();
        Campaign("Taken " + title, "nextSend='" + day.AddHours(8).ToString("yyyy-MM-dd HH:mm") + "'");
        Site site = Page().PostBack("btnNewCampaign").Set("txtTitle", title).Set("txbStartDate", day.ToString("dd/MM/yyyy")).Set("txbTime", "08:00").Click("btnDraft");
        long id = Count("SELECT recId FROM pal_Campaign WHERE campaignTitle=@0", title);
        Assert.Equal("True", Col(id, "isDraft").ToString());
        Assert.Equal("Draft", site.Text("lblCurrentState"));
        // A second Draft on the same form updates the same row (the "updated" message) instead of
        // inserting, and nextSend moves to 08:05.
        site.Set("txbTime", "08:05").Click("btnDraft");
        Assert.Equal("your changes were updated successfully.", site.Text("lblResult"));
        Assert.Equal(day.AddHours(8).AddMinutes(5), Col(id, "nextSend"));
    }

    [Fact]
    public void AnUnreadableTimeSavesNothing()
    {
        string title = "Time " + Tag8();
        long id = Campaign(title);
        Row(Page(), title, "lnkEdit").Set("txtTitle", "Changed " + title).Set("txbTime", "25:00").Click("btnDraft");
        Assert.Equal(title, Col(id, "campaignTitle"));
        Page().PostBack("btnNewCampaign").Set("txtTitle", "New " + title).Set("txbStartDate", Day().ToString("dd/MM/yyyy")).Set("txbTime", "25:00").Click("btnDraft");
        Assert.Equal(0, Count("SELECT COUNT(*) FROM pal_Campaign WHERE campaignTitle=@0", "New " + title));
    }

    [Fact]
    public void CancelGoesBackToTheList()
    {
        string title = "Cancel " + Tag8();
        Campaign(title);
        Site site = Row(Page(), title, "lnkEdit").Set("txtTitle", "Changed").Click("btnCancel");
        Assert.Null(Node(site, "txtTitle"));
        Assert.NotNull(site.Doc.DocumentNode.SelectSingleNode("//tr[td[1]='" + title + "']"));
        Assert.Equal("the Campaign was created successfully.", site.PostBack("btnNewCampaign").Set("txtTitle", "New " + title).Set("txbStartDate", Day().ToString("dd/MM/yyyy")).Click("btnSave").Text("lblResult"));
    }

    [Fact]
    public void AppointmentReminderTypePrefillsTheSmsText()
    {
        Site site = Pick(Pick(Page().PostBack("btnNewCampaign"), "ddMessageType", "2"), "ddCampaignType", "2");
        Assert.Equal("", site.Text("txbMessageSMS"));
        site = Pick(site, "ddCampaignType", "1");
        Assert.Equal("Dear {name}, this is just a reminder of your appointment with {customer} tomorrow, {startDate} at {startTime}.See you then.", site.Text("txbMessageSMS"));
    }

    [Fact]
    public void MessageTypeShowsItsOwnPanel()
    {
        Site site = Pick(Page().PostBack("btnNewCampaign"), "ddMessageType", "1");
        Assert.NotNull(Node(site, "edEmailMessage"));
        Assert.Null(Node(site, "txbMessageSMS"));
        site = Pick(site, "ddMessageType", "2");
        Assert.Null(Node(site, "edEmailMessage"));
        Assert.NotNull(Node(site, "txbMessageSMS"));
        Assert.Null(Node(Pick(site, "ddMessageType", "0"), "txbMessageSMS"));
    }

    [Fact]
    public void TemplateLoadsIntoTheEditor()
    {
        Site site = Pick(Page().PostBack("btnNewCampaign"), "ddMessageType", "1");
        Assert.Equal(new[] { "None Selected", "Campaign newsletter" }, Options(site, "ddEmailTemplate"));
        // The template's recId is read from the database because it is not known in advance.
        string template = Db.Scalar("SELECT recId FROM pal_Template WHERE templateTypeId=3").ToString();
        Assert.Contains("Our news of the month", Pick(site, "ddEmailTemplate", template).Text("edEmailMessage"));
    }

    [Fact]
    public void TestEmailIsWrittenWithSiteAddresses()
    {
        string title = "Mail " + Tag8();
        Site site = Pick(Page().PostBack("btnNewCampaign"), "ddMessageType", "1").Set("txtTitle", title)
            .Set("edEmailMessage", "<p><img src=\"/images/a.png\" /><a href=\"{WebAddress}/home\">home</a></p>").Set("txtTestEmails", "client@example.com").PostBack("lnkSendEmailTest");
        Assert.Equal("Email Test message was sent successfully.", site.Text("lblResultEmailTest"));
        DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "web", "Web.config"))) d = d.Parent;
        // Removing "=\r\n" soft line breaks and turning "=3D" back into "=" undoes enough
        // quoted-printable encoding to match the attributes; Single needs exactly one mail
        // carrying this run's title.
        string mail = Directory.GetFiles(Path.Combine(d.FullName, "web", "App_Data", "mail"), "*.eml").Select(f => File.ReadAllText(f).Replace("=\r\n", "").Replace("=3D", "="))
            .Single(m => m.Contains(title));
        Assert.Contains("To: client@example.com", mail);
        // The relative image path and the {WebAddress} placeholder must both come out as absolute
        // addresses on the site's host.
        Assert.Contains("src=\"http://127.0.0.1:8080/images/a.png\"", mail);
        Assert.Contains("href=\"http://127.0.0.1:8080/home\"", mail);
    }

    [Fact]
    public void TestSmsGoesThroughTheGatewayAndARefusedNumberShowsWhy()
    {
        string text = "Test " + Tag8();
        Site site = Pick(Page().PostBack("btnNewCampaign"), "ddMessageType", "2").Set("txbMessageSMS", text).Set("txtMobileNumbers", "0821234567").PostBack("lnkSendTextSMS");
        Assert.Equal("SMS Test message was sent successfully.", site.Text("lblResultSMSTest"));
        site.Set("txtMobileNumbers", "0821234568, +27821234569").PostBack("lnkSendTextSMS");
        Assert.Equal("SMS Test message was sent successfully.", site.Text("lblResultSMSTest"));
        string sent = Messages();
        foreach (string number in new[] { "0821234567", "0821234568", "+27821234569" })
            Assert.Contains("\"to\": \"" + number + "\", \"message\": \"" + text + "\"", sent);
        // One bad number fails the whole send: the text still occurs only three times, so even the
        // valid first number was not sent again.
        site.Set("txtMobileNumbers", "0821234567,08212x").PostBack("lnkSendTextSMS");
        Assert.Equal("SMS Failed: a mobile number is not valid.", site.Text("lblResultSMSTest"));
        Assert.Equal(3, Regex.Matches(Messages(), Regex.Escape(text)).Count);
    }

    [Fact]
    public void RecipientPickerOffersActiveSurfacesAndTheContactFields()
    {
        Contacts c = contacts.Value;
        string title = "Pick " + Tag8();
        Campaign(title);
        Site site = Row(Page(), title, "lnkEdit").PostBack("lnkRecipients");
        Assert.Contains(c.Surface, Options(site, "ddRecipientSurface"));
        site = Pick(site, "ddRecipientSurface", c.Id.ToString());
        Assert.Equal(new[] { "select...", "Mobile" }, Options(site, "ddRecipientNumber"));
        Assert.Equal(new[] { "select...", "Mobile", "Name" }, Options(site, "ddRecipientName"));
        Assert.Equal(new[] { "select...", "Region" }, Options(site, "ddRecipientFilter"));
        Assert.Equal(new[] { "select...", "North", "South", "East" }, Options(Pick(site, "ddRecipientFilter", c.Region), "lstRecipientFilterValue"));
    }

    [Fact]
    public void GenerateListsTheFilteredContactsAndKeepsTheChoice()
    {
        Contacts c = contacts.Value;
        long id;
        Site site = Picker("Generate " + Tag8(), out id, "North", "East");
        Assert.Equal(new[] { "Ann 0821110001 -", "Ben 0821110002 -" }, Grid(site));
        Assert.Equal("Recipient Count: 0", site.Text("lblRecipientIncludedCount"));
        Assert.NotNull(Node(site, "grdRecipients").SelectSingleNode("thead/tr/th//a[contains(@id,'lnkIncludeAll')]"));
        Assert.Equal(c.Id + "|" + c.Mobile + "|" + c.Name + "|" + c.Region + "|'North','East'",
            string.Join("|", new[] { "contactSourceSurface", "contactNumberField", "contactNameField", "filterField", "filterValue" }.Select(col => Col(id, col))));
    }

    [Fact]
    public void TickingANewRecipientIncludesThatOne()
    {
        long id;
        Site site = Picker("Tick " + Tag8(), out id, "North", "South");
        // XPath positions start at 1, so td[3] is the same name cell that Grid reads as index 2.
        HtmlNode ben = Node(site, "grdRecipients").SelectSingleNode(".//tr[td[3]='Ben']//input[@type='checkbox']");
        // The checkbox is ticked and then posted back under its own name, as a checkbox that posts
        // back on change would be.
        site = site.Check(ben.GetAttributeValue("name", "")).PostBack(ben.GetAttributeValue("name", ""));
        Assert.Equal(new[] { "Ann 0821110001 -", "Ben 0821110002 +", "Cas 0821110003 -" }, Grid(site));
        Assert.Equal("Recipient Count: 1", site.Text("lblRecipientIncludedCount"));
    }

    [Fact]
    public void IncludeAllTogglesEveryRecipient()
    {
        long id;
        Site site = Picker("All " + Tag8(), out id, "North", "South").PostBack("lnkIncludeAll");
        Assert.Equal(new[] { "Ann 0821110001 +", "Ben 0821110002 +", "Cas 0821110003 +" }, Grid(site));
        Assert.Equal("exclude all", site.Text("lnkIncludeAll"));
        site = site.PostBack("lnkIncludeAll");
        Assert.Equal("Recipient Count: 0", site.Text("lblRecipientIncludedCount"));
        Assert.Equal("include all", site.Text("lnkIncludeAll"));
    }

    [Fact]
    public void SavedRecipientsAreKeptWhenTheListIsReopenedFromTheCampaignList()
    {
        string title = "Keep " + Tag8();
        long id;
        Picker(title, out id, "North").PostBack("lnkIncludeAll").Click("btnRecipientSave");
        Assert.Equal("Ann,Ben", Db.Scalar("SELECT GROUP_CONCAT(recipientName ORDER BY recipientName) FROM pal_CampaignRecipient WHERE campaignId=@0 AND isIncluded=1", id));
        // The same session then holds a second picker with a South filter and unsaved state;
        // reopening the first campaign from the list must show its saved recipients and restored
        // filter, not that other state, and saving again leaves the stored names unchanged.
        Site other = Picker("Other " + title, out _, "South").PostBack("lnkIncludeAll");
        Site site = Row(other.Get("/pages/campaigns"), title, "lnkRecipientList");
        Assert.Equal(new[] { "Ann 0821110001 +", "Ben 0821110002 +" }, Grid(site));
        Assert.Equal("Region|North", Options(site, "ddRecipientFilter", true)[0] + "|" + string.Join(",", Options(site, "lstRecipientFilterValue", true)));
        site.Click("btnRecipientSave");
        Assert.Equal("Ann,Ben", Db.Scalar("SELECT GROUP_CONCAT(recipientName ORDER BY recipientName) FROM pal_CampaignRecipient WHERE campaignId=@0 AND isIncluded=1", id));
    }

    [Fact]
    public void SaveIsDisabledWhenRecipientsPassTheAvailableCredits()
    {
        long id;
        // The balance row is shared with other tests, so it is dropped to 2 only inside try, and
        // finally puts back 500 even when an assertion fails.
        Db.Exec("UPDATE pal_SMSCredit SET availableBalance=2 WHERE customerCode='GLOB-1'");
        try
        {
            // Three included recipients against a balance of 2 disable the Save button and colour
            // the recipient count red.
            Site site = Picker("Credit " + Tag8(), out id, "North", "South").PostBack("lnkIncludeAll").Click("btnRecipientSave");
            Assert.Equal("Recipient Count: 3", site.Text("lblRecipientCount"));
            Assert.True(Node(site, "btnSave").Attributes.Contains("disabled"));
            Assert.Contains("color:Red", Node(site, "lblRecipientCount").GetAttributeValue("style", ""));
        }
        finally
        {
            Db.Exec("UPDATE pal_SMSCredit SET availableBalance=500 WHERE customerCode='GLOB-1'");
        }
    }
}
