/*
 * Exercises the job card page and the task overlay through a signed-in Site, checking the rendered
 * HTML, the database and the mail files on disk. Db writes fixture rows straight into the
 * database, and the helpers then read nodes back from the page. Each test puts a random Tag into
 * its names and numbers, so rows left by other tests or runs cannot satisfy its assertions. The
 * tests rely on Set, Click, PostBack and Get changing the same Site in place, which is why results
 * of Pick and View are often ignored. Overlay must come before Snapshot, because the version 1 row
 * that Snapshot reads exists only once the overlay has opened.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Xunit;

/// <summary>Job cards on /pages/jobcards and the task overlay on /pages/overlay (for the canvas shown last).</summary>
public class JobCardTests
{
    /// <summary>
    /// These bytes are attached as leak.png; the file test compares only the first four of them
    /// with what the server serves back.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    /// <summary>
    /// The first six hex characters of a fresh Guid; a collision between tests is unlikely but not
    /// impossible.
    /// </summary>
    private static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 6); }

    /// <summary>A card of the default project assigned to and started by the seed user, with its first history row.</summary>
    private static long Card(string number, string name, int status = 1, int type = 4, long assignee = 1, long initiator = 1, string project = "JOBC-1", int category = 4, long canvas = 0, long snapshot = 0)
    {
        // Customer GLOB-1, priority 3 and marker position 200,100 are fixed; canvas and snapshot
        // default to 0 for cards not pinned to an overlay. The value Db.Exec returns is used as
        // the new row's recId, as in the other inserts below.
        long id = Db.Exec("INSERT INTO pal_Task (taskNumber, name, customerCode, projectCode, taskCategoryId, taskTypeId, taskStatusId, taskPriorityId, assigneeUserId, initiatorUserId, canvasId, taskSnapshotId, taskSnapshotPosX, taskSnapshotPosY, createdDate) "
            + "VALUES (@0, @1, 'GLOB-1', @2, @3, @4, @5, 3, @6, @7, @8, @9, 200, 100, NOW())", number, name, project, category, type, status, assignee, initiator, canvas, snapshot);
        // A history row numbered 0 of type ADD matches what saving a new card writes, so tests
        // that add a changeNum 1 row get an ordered sequence.
        Db.Exec("INSERT INTO pal_TaskHistory (taskId, userId, changeDate, changeNum, changeType, name, taskStatusId) VALUES (@0, 1, NOW(), 0, 'ADD', @1, @2)", id, name, status);
        return id;
    }

    private static long User(string name, bool isSetup = false)
    {
        // isSetup decides whether the Projects link is shown; the default gives an ordinary user
        // to act as another assignee or initiator.
        return Db.Exec("INSERT INTO pal_User (name, surname, email, userType, customerCode, isActive, isSetup) VALUES (@0, 'Test', 'user@localhost', 4, 'GLOB-1', 1, @1)", name, isSetup);
    }

    private static HtmlNode Node(Site site, string idSuffix)
    {
        // Matches by id suffix after an underscore because control ids carry their containers'
        // prefixes; the underscore keeps "Task" from matching "divTask". Returns null when nothing
        // matches, which tests use to check that a panel is not rendered.
        return site.Doc.DocumentNode.Descendants().FirstOrDefault(n => n.Id.EndsWith("_" + idSuffix));
    }

    /// <summary>
    /// Gives "" when the attribute is absent, but throws when the node itself is missing, since
    /// Node then returns null.
    /// </summary>
    private static string Value(Site site, string idSuffix) { return Node(site, idSuffix).GetAttributeValue("value", ""); }

    private static string Selected(Site site, string idSuffix)
    {
        // Reads the first option that carries a selected attribute; First throws when no option is
        // marked.
        return Node(site, idSuffix).Descendants("option").First(o => o.Attributes.Contains("selected")).GetAttributeValue("value", "");
    }

    /// <summary>Picks an item of an auto-postback list.</summary>
    private static Site Pick(Site site, string suffix, string value) { return site.Set(suffix, value).PostBack(site.Name(suffix)); }

    /// <summary>Opens the card whose number link the grid shows.</summary>
    private static Site View(Site site, string number)
    {
        // Matches the trimmed link text exactly, so the number must be unique in the grid, which
        // the tag ensures.
        HtmlNode link = site.Doc.DocumentNode.Descendants("a").First(a => a.InnerText.Trim() == number);
        // The href is HTML-decoded first so the quotes match, and the first __doPostBack argument
        // becomes the event target; for example, __doPostBack('grid$ctl02$lnk','') posts back
        // grid$ctl02$lnk.
        return site.PostBack(Regex.Match(WebUtility.HtmlDecode(link.GetAttributeValue("href", "")), @"__doPostBack\('([^']*)'").Groups[1].Value);
    }

    private static string Mail(string text)
    {
        // Walks up from the test binaries to the first folder holding web/Web.config; if there is
        // none, Parent becomes null at the root and the loop fails.
        DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "web", "Web.config"))) d = d.Parent;
        // Drops quoted-printable soft line breaks (= at a line end) so that long subject or body
        // lines match whole. Returns the first message containing the text, or null, which the
        // bad-date test relies on.
        return Directory.GetFiles(Path.Combine(d.FullName, "web", "App_Data", "mail"), "*.eml").Select(f => File.ReadAllText(f).Replace("=\r\n", ""))
            .FirstOrDefault(m => m.Contains(text));
    }

    /// <summary>
    /// Blocks on the download; a non-success status makes GetByteArrayAsync throw.
    /// </summary>
    private static byte[] Download(string path) { return new HttpClient().GetByteArrayAsync(Site.Root + path).Result; }

    /// <summary>The overlay for a new canvas of its own: the canvas is shown, then the overlay opens on it.</summary>
    private static Site Overlay(string tag, out long canvas)
    {
        // The canvas name doubles as its page path, so visiting /pages/ov{tag} makes it the canvas
        // shown last, and opening the overlay then takes the version 1 screenshot.
        canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, sequence, isActive) VALUES (@0, @0, 99, 1)", "ov" + tag);
        return Site.SignedIn().Get("/pages/ov" + tag).Get("/pages/overlay");
    }

    private static long Snapshot(long canvas, int version)
    {
        // Versions count from 1 per canvas; a new snapshot takes the next one.
        return Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_TaskSnapshot WHERE canvasId=@0 AND version=@1", canvas, version));
    }

    [Fact]
    public void ListShowsTheProjectCardsAssignedToTheUserColouredByStatus()
    {
        string tag = Tag();
        Card("A" + tag, "Open " + tag);
        Card("B" + tag, "Done " + tag, status: 5);
        // This card is assigned to a fresh user, so the seed user's list must leave it out.
        Card("C" + tag, "Other's " + tag, assignee: User("Bob" + tag));

        Site site = Site.SignedIn().Get("/pages/jobcards");

        Assert.Contains("Open " + tag, site.Html);
        Assert.DoesNotContain("Other's " + tag, site.Html);
        // Goes from the number link up to its table row, then reads the bgcolor of the row's cell
        // whose id ends in tdStatus.
        Func<string, string> colour = n => site.Doc.DocumentNode.Descendants("a").First(a => a.InnerText.Trim() == n).Ancestors("tr").First()
            .Descendants("td").First(td => td.Id.EndsWith("tdStatus")).GetAttributeValue("bgcolor", "");
        // Status 1 and status 5 must render in different colours.
        Assert.Equal("#FC8D8D", colour("A" + tag));
        Assert.Equal("#8AD173", colour("B" + tag));
    }

    [Fact]
    public void FiltersNarrowTheListByStatusTypeInitiatorAssigneeAndProject()
    {
        string tag = Tag();
        // The first visit comes before the inserts; the Get further down reloads the list so that
        // it includes the new cards.
        Site site = Site.SignedIn().Get("/pages/jobcards");
        long bob = User("Bob" + tag);
        Db.Exec("INSERT INTO pal_Project (name, projectCode, customerCode, categoryId, isActive) VALUES (@0, @1, 'GLOB-1', 4, 1)", "Other " + tag, "OTH" + tag);
        Card("A" + tag, "Repair " + tag);
        Card("B" + tag, "Service " + tag, status: 5, type: 5, initiator: bob);
        Card("C" + tag, "Bobs " + tag, assignee: bob);
        Card("D" + tag, "Elsewhere " + tag, project: "OTH" + tag);
        site.Get("/pages/jobcards");

        Pick(site, "ddFilterStatus", "1");
        Assert.Contains("Repair " + tag, site.Html);
        Assert.DoesNotContain("Service " + tag, site.Html);

        // Filters persist across postbacks, so each step resets the previous filter to 0 before
        // picking the next; with status back at 0, type 5 shows the status-5 card only.
        Pick(site.Set("ddFilterStatus", "0"), "ddFilterType", "5");
        Assert.Contains("Service " + tag, site.Html);
        Assert.DoesNotContain("Repair " + tag, site.Html);

        // The assignee filter is also cleared, so a card initiated by the other user still shows
        // while the card assigned to that user stays out, because its initiator is the seed user.
        Pick(site.Set("ddFilterType", "0").Set("ddFilterAssignee", "0"), "ddFilterInitiator", bob.ToString());
        Assert.Contains("Service " + tag, site.Html);
        Assert.DoesNotContain("Repair " + tag, site.Html);
        Assert.DoesNotContain("Bobs " + tag, site.Html);

        // With both the initiator and assignee filters at 0, the card assigned to the other user
        // appears.
        Pick(site, "ddFilterInitiator", "0");
        Assert.Contains("Bobs " + tag, site.Html);

        // Filtering by a project code leaves only that project's card.
        Pick(site, "ddFilterProject", "OTH" + tag);
        Assert.Contains("Elsewhere " + tag, site.Html);
        Assert.DoesNotContain("Bobs " + tag, site.Html);
    }

    [Fact]
    public void NewJobCardOpensAnEmptyFormWithTheDefaults()
    {
        Site site = Site.SignedIn().Get("/pages/jobcards").Click("btnNew");

        // The form is a panel on the same page, not a separate page.
        Assert.Equal("/pages/jobcards", site.Url);
        Assert.NotNull(Node(site, "pnlTaskForm"));
        Assert.Equal("", Value(site, "txtTaskNumber"));
        Assert.Equal("1", Selected(site, "ddTaskStatus"));
        Assert.Equal("3", Selected(site, "ddTaskPriority"));
        Assert.Equal("1", Selected(site, "ddTaskAssignee"));
        // An unsaved card has no file area; the edit test expects one once a card exists.
        Assert.Null(Node(site, "divfFiles"));
    }

    [Fact]
    public void SavingNumbersTheCardInItsProjectLogsEachChangeAndMailsInitiatorAndAssignee()
    {
        string tag = Tag();
        Site site = Site.SignedIn().Get("/pages/jobcards").Click("btnNew");

        // The due date is typed as dd/MM/yyyy; the query below expects it stored as 2030-03-15.
        site.Set("txtTaskName", "Pump " + tag).Set("txtTaskDueDate", "15/03/2030").Set("edfDescription", "<p>Leaks</p>").Set("ddTaskType", "5").Click("btnSaveTask");

        Assert.Equal("The task has been saved.", site.Text("lblTaskResult"));
        string number = Value(site, "txtTaskNumber");
        // The number is the JOB counter for this customer and project, read after saving; a
        // counter standing at 7 gives JOB-7.
        int last = Convert.ToInt32(Db.Scalar("SELECT lastNumberUsed FROM pal_TaskNumber WHERE custCode='GLOB-1' AND projCode='JOBC-1' AND prefix='JOB'"));
        Assert.Equal("JOB-" + last, number);
        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Task WHERE taskNumber=@0 AND name=@1 AND taskCategoryId=4 AND taskTypeId=5 AND dueDate='2030-03-15'", number, "Pump " + tag));
        Assert.Equal("ADD", Db.Scalar("SELECT changeType FROM pal_TaskHistory WHERE taskId=@0 AND changeNum=0", id));
        string mail = Mail("Pump " + tag);
        // The seed user is both initiator and assignee, so its address is listed twice.
        Assert.Contains("To: admin@localhost, admin@localhost", mail);
        Assert.Contains("Subject: Notification: Task notification", mail);
        Assert.Contains("Job card " + number + " (JOBCARDS 1)", mail);

        // A second save updates the card in place, keeping its number, and history row 1 of type
        // CHANGE holds the name from before the change.
        site.Set("txtTaskName", "Pump 2 " + tag).Click("btnSaveTask");
        Assert.Equal(number, Value(site, "txtTaskNumber"));
        Assert.Equal("Pump 2 " + tag, Db.Scalar("SELECT name FROM pal_Task WHERE recId=@0", id));
        Assert.Equal("Pump " + tag, Db.Scalar("SELECT name FROM pal_TaskHistory WHERE taskId=@0 AND changeType='CHANGE' AND changeNum=1", id));

        // The next new card takes the counter plus one.
        site.Click("btnCancelTask").Click("btnNew").Set("txtTaskName", "Valve " + tag).Click("btnSaveTask");
        Assert.Equal("JOB-" + (last + 1), Value(site, "txtTaskNumber"));
    }

    [Fact]
    public void ABadDateGoesToTheErrorPageWithoutSavingHalfACard()
    {
        string tag = Tag();
        Site site = Site.SignedIn().Get("/pages/jobcards").Click("btnNew");

        // 31 February does not exist.
        site.Set("txtTaskName", "Bad " + tag).Set("txtTaskDueDate", "31/02/2030").Click("btnSaveTask");

        Assert.Equal("/error", site.Url);
        // The failed date leaves neither a task row nor a mail behind.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Task WHERE name=@0", "Bad " + tag)));
        Assert.Null(Mail("Bad " + tag));
    }

    [Fact]
    public void ViewShowsTheCardWithoutLeftoversOfTheCardViewedBefore()
    {
        string tag = Tag();
        long a = Card("A" + tag, "Updated " + tag, status: 3);
        // Card does not set these dates, so they are written here to be shown in dd/MM/yyyy.
        Db.Exec("UPDATE pal_Task SET updatedDate='2024-05-06', dueDate='2024-06-01' WHERE recId=@0", a);
        // Type 99 has no name and this card has no updated date, so viewing it after A checks that
        // A's labels were cleared.
        Card("B" + tag, "Fresh " + tag, type: 99);
        Site site = Site.SignedIn().Get("/pages/jobcards");

        View(site, "A" + tag);
        Assert.Equal("Updated " + tag, site.Text("lblvTaskName"));
        Assert.Equal("Work In Progress", site.Text("lblvTaskStatus"));
        Assert.Equal("Repair", site.Text("lblvTaskType"));
        Assert.Equal("JOBCARDS 1", site.Text("lblvTaskProject"));
        Assert.Equal("06/05/2024", site.Text("lblvTaskUpdatedDate"));
        Assert.Equal("01/06/2024", site.Text("lblvTaskDueDate"));

        View(site.Click("btnCloseTaskView"), "B" + tag);
        Assert.Equal("Fresh " + tag, site.Text("lblvTaskName"));
        Assert.Equal("", site.Text("lblvTaskUpdatedDate"));
        Assert.Equal("", site.Text("lblvTaskType"));
    }

    [Fact]
    public void EditFromTheViewFillsTheFormWithTheCard()
    {
        string tag = Tag();
        Card("E" + tag, "Edit me " + tag, status: 4);
        Site site = View(Site.SignedIn().Get("/pages/jobcards"), "E" + tag);

        site.Click("btnEditTaskView");

        Assert.Equal("Edit me " + tag, Value(site, "txtTaskName"));
        Assert.Equal("E" + tag, Value(site, "txtTaskNumber"));
        Assert.Equal("4", Selected(site, "ddTaskStatus"));
        // Card stamps createdDate with NOW(), so today's date is expected in dd/MM/yyyy.
        Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), Value(site, "txtTaskCreatedDate"));
        // The file area appears for a card that already exists.
        Assert.NotNull(Node(site, "divfFiles"));
    }

    [Fact]
    public void CloseAndCancelReturnToTheList()
    {
        string tag = Tag();
        Card("F" + tag, "Close me " + tag);
        Site site = View(Site.SignedIn().Get("/pages/jobcards"), "F" + tag);

        site.Click("btnCloseTaskView");
        Assert.NotNull(Node(site, "pnlTaskGrid"));
        Assert.Null(Node(site, "pnlTaskView"));

        site.Click("btnNew").Click("btnCancelTask");
        Assert.NotNull(Node(site, "pnlTaskGrid"));
        Assert.Null(Node(site, "pnlTaskForm"));
    }

    [Fact]
    public void HistoryListsTheChangesNewestFirst()
    {
        string tag = Tag();
        long id = Card("H" + tag, "Logged " + tag);
        // Adds a second change, with the name Before and status 3, as if the card had been edited
        // once.
        Db.Exec("INSERT INTO pal_TaskHistory (taskId, userId, changeDate, changeNum, changeType, name, taskStatusId) VALUES (@0, 1, NOW(), 1, 'CHANGE', 'Before', 3)", id);
        Site site = View(Site.SignedIn().Get("/pages/jobcards"), "H" + tag);

        site.Click("btnTaskLog");

        // Skips the header row and joins each row's trimmed cell texts with spaces.
        string[] rows = Node(site, "pnlTaskHistory").Descendants("tr").Skip(1).Select(r => string.Join(" ", r.Descendants("td").Select(td => td.InnerText.Trim()))).ToArray();
        Assert.Equal(2, rows.Length);
        // Newest first: changeNum 1 comes before 0.
        Assert.StartsWith("1 CHANGE", rows[0]);
        // The row shows the seed user as Admin, the stored name and status 3 as Work In Progress.
        Assert.Contains("Admin Before Work In Progress", rows[0]);
        Assert.StartsWith("0 ADD", rows[1]);
        Assert.Equal("Logged " + tag, site.Click("btnTaskHistoryBack").Text("lblvTaskName"));
    }

    [Fact]
    public void AFileIsKeptOnTheLatestChangeListedWithItsUploaderAndMailed()
    {
        string tag = Tag();
        long id = Card("G" + tag, "Photo " + tag);
        // This is the card's newest history row, which the upload must be attached to.
        long history = Db.Exec("INSERT INTO pal_TaskHistory (taskId, userId, changeDate, changeNum, changeType) VALUES (@0, 1, NOW(), 1, 'CHANGE')", id);
        Site site = View(Site.SignedIn().Get("/pages/jobcards"), "G" + tag).Click("btnvAddFile");

        // Attaching the file and closing the modal stores it.
        site.Attach("radUpload", "leak.png", Png, "image/png").Click("btnCloseFileModal");

        // The attachment hangs on the history row (moduleId 13, entityId the history recId) in
        // folder task/{id}, with the file name minus its extension as display.
        string file = (string)Db.Scalar("SELECT fileName FROM pal_Attachment WHERE moduleId=13 AND entityId=@0 AND typeId=1 AND display='leak' AND folderName=@1", history, "task/" + id);
        // Image and thumbnail are both served from the card's folder; only four bytes are
        // compared, so a resized thumbnail of the same format still passes.
        Assert.Equal(Png.Take(4), Download("/upload/task/" + id + "/image/" + file).Take(4));
        Assert.Equal(Png.Take(4), Download("/upload/task/" + id + "/thumb/" + file).Take(4));
        Assert.Contains("leak (Admin - ", Regex.Replace(site.Text("divvTaskAttachments"), @"\s+", " "));
        Assert.NotNull(Mail("Photo " + tag));
    }

    [Fact]
    public void NotesOfAnIdeaCarryTheirViabilityAndOtherNotesDoNot()
    {
        string tag = Tag();
        // Category 2 makes the note form ask for a viability value.
        long idea = Card("I" + tag, "Idea " + tag, category: 2);
        long plain = Card("J" + tag, "Plain " + tag);
        Site site = View(Site.SignedIn().Get("/pages/jobcards"), "I" + tag).Click("btnvAddNotes");
        Assert.Equal("Viability", site.Text("lblNoteTypeCustom"));

        site.Set("radNewNote", "<p>Worth it</p>").Set("ddNoteCustom", "High").Attach("radUploadNotes", "sketch.txt", new byte[] { 65 }, "text/plain").Click("btnSaveNote");
        // The idea's note has typeId 9 and customValue High, and hangs on one of the card's
        // history rows.
        long note = Convert.ToInt64(Db.Scalar("SELECT n.recId FROM pal_Note n JOIN pal_TaskHistory h ON h.recId=n.entityId WHERE n.moduleId=13 AND n.typeId=9 AND n.customValue='High' AND h.taskId=@0", idea));
        // The note's file hangs on the note itself: moduleId 17, entityId the note recId, typeId
        // 2.
        Assert.Equal("sketch", Db.Scalar("SELECT display FROM pal_Attachment WHERE moduleId=17 AND entityId=@0 AND typeId=2", note));
        string notes = Regex.Replace(site.Text("divvTaskNotes"), @"\s+", " ");
        Assert.Contains("Viability: High", notes);
        Assert.Contains("Worth it sketch", notes);

        View(site.Click("btnCloseTaskView"), "J" + tag).Click("btnvAddNotes");
        // A card of another category shows no custom field, and its note below is stored with
        // typeId 3 and an empty customValue.
        Assert.Null(Node(site, "divNoteCustom"));
        site.Set("radNewNote", "<p>Just a note</p>").Click("btnSaveNote");
        Assert.Equal("", Db.Scalar("SELECT customValue FROM pal_Note n JOIN pal_TaskHistory h ON h.recId=n.entityId WHERE n.moduleId=13 AND n.typeId=3 AND h.taskId=@0", plain));
    }

    [Fact]
    public void ANoteAfterACancelledOneWithAFileKeepsItsTextAndFiles()
    {
        string tag = Tag();
        long id = Card("K" + tag, "Cancel " + tag);
        Site site = View(Site.SignedIn().Get("/pages/jobcards"), "K" + tag).Click("btnvAddNotes");
        // Cancelling must discard both the note text and its pending file.
        site.Set("radNewNote", "<p>Dropped</p>").Attach("radUploadNotes", "first.txt", new byte[] { 65 }, "text/plain").Click("btnCancelNote");

        site.Click("btnvAddNotes").Set("radNewNote", "<p>Kept " + tag + "</p>").Attach("radUploadNotes", "second.txt", new byte[] { 66 }, "text/plain").Click("btnSaveNote");

        long note = Convert.ToInt64(Db.Scalar("SELECT n.recId FROM pal_Note n JOIN pal_TaskHistory h ON h.recId=n.entityId WHERE n.moduleId=13 AND h.taskId=@0 AND n.caption LIKE @1", id, "%Kept " + tag + "%"));
        // Only second is expected, so the file attached before the cancel must not carry over into
        // the saved note.
        Assert.Equal("second", Db.Scalar("SELECT display FROM pal_Attachment WHERE moduleId=17 AND entityId=@0", note));
    }

    [Fact]
    public void SnapshotShowsTheCardsCanvasScreenshotWithItsMarker()
    {
        string tag = Tag();
        long canvas;
        Site site = Overlay(tag, out canvas);
        // The card is pinned at 200,100 on version 1.
        long id = Card("S" + tag, "Pinned " + tag, canvas: canvas, snapshot: Snapshot(canvas, 1));

        View(site.Get("/pages/jobcards"), "S" + tag).Click("btnvTaskSnapshot");

        Assert.Equal(Site.Root + "/upload/tasks/canvas" + canvas + "_v1.png", Node(site, "imgOverlay").GetAttributeValue("src", ""));
        HtmlNode marker = Node(site, "divTask" + id);
        Assert.Equal("taskPoint task-tooltip", marker.GetAttributeValue("class", ""));
        // The marker is drawn at 200-35 and 100-5, giving left 165 and top 95; the click test maps
        // 150,90 to 115,85 by the same offsets.
        Assert.Equal("left:165px;top:95px", marker.GetAttributeValue("style", ""));
    }

    [Fact]
    public void ServiceDeskCategoryEscalatesAndLocksAssigneeAndDueDate()
    {
        Site site = Site.SignedIn().Get("/pages/jobcards").Click("btnNew");

        // Choosing category 5 posts back and sets status 8 and priority 7, disables assignee and
        // due date, and cuts the types to Repair and Service.
        Pick(site, "ddTaskCategory", "5");

        Assert.Equal("8", Selected(site, "ddTaskStatus"));
        Assert.Equal("7", Selected(site, "ddTaskPriority"));
        Func<string, bool> disabled = id => Node(site, id).Attributes.Contains("disabled");
        Assert.True(disabled("ddTaskAssignee") && disabled("txtTaskDueDate") && !disabled("ddTaskStatus"));
        Assert.Equal(new[] { "Repair", "Service" }, Node(site, "ddTaskType").Descendants("option").Select(o => o.InnerText.Trim()));
    }

    [Fact]
    public void ProjectsLinkIsForSetupUsersAndItsPageAddsRenamesAndDeactivatesProjects()
    {
        // The seed user is not a setup user, so the link is absent.
        Assert.Null(Node(Site.SignedIn().Get("/pages/jobcards"), "lnkProjects"));
        Site site = Site.SignedIn((int)User("Setup" + Tag(), true)).Get("/pages/jobcards");

        site.PostBack("lnkProjects");

        Assert.Equal("/pages/Admin_Projects.aspx", site.Url);
        Assert.Contains("JOBC-1", site.Doc.DocumentNode.SelectSingleNode("//table[contains(@class,'projects')]").InnerText);

        string tag = Tag();
        site.Set("txtProjectName", "Work " + tag).Click("btnAddProject");
        // The new project's code is WORK- plus the WORK counter for the customer.
        string code = "WORK-" + Db.Scalar("SELECT lastNumberUsed FROM pal_ProjectNumber WHERE custCode='GLOB-1' AND prefix='WORK'");
        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Project WHERE customerCode='GLOB-1' AND categoryId=4 AND isActive=1 AND name=@0 AND projectCode=@1", "Work " + tag, code));
        // Finds the input in the row that shows the code and returns its form name, which serves
        // as the key or event target for that row.
        Func<string, string> row = suffix => site.Doc.DocumentNode.Descendants("tr").First(r => r.InnerText.Contains(code)).Descendants("input")
            .First(n => n.GetAttributeValue("name", "").EndsWith("$" + suffix)).GetAttributeValue("name", "");
        // The job cards number a card by the first three letters of its project's name.
        site.Set("txtProjectName", "QZ").Click("btnAddProject").Set(row("txtName"), "QZ").Click(row("btnRename"));
        // A name of two letters is refused both when adding and when renaming, so the project
        // keeps its name and no project is called QZ.
        Assert.Equal("Work " + tag + "|0", Db.Scalar("SELECT CONCAT_WS('|', name, (SELECT COUNT(*) FROM pal_Project WHERE name='QZ')) FROM pal_Project WHERE recId=@0", id));
        site.Set(row("txtName"), "Yard " + tag).Click(row("btnRename"));
        Assert.Equal("Yard " + tag, Db.Scalar("SELECT name FROM pal_Project WHERE recId=@0", id));
        // Deactivating sets isActive to 0 and drops the row from the list.
        site.Click(row("btnDeactivate"));
        Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT isActive FROM pal_Project WHERE recId=@0", id)));
        Assert.DoesNotContain(code, site.Html);
    }

    [Fact]
    public void TheCustomerGetsOneDefaultJobCardsProject()
    {
        // The second visit must not add a second default project, and the JOBC counter stays at 1.
        Site.SignedIn().Get("/pages/jobcards").Get("/pages/jobcards");

        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Project WHERE customerCode='GLOB-1' AND categoryId=4 AND name='JOBCARDS 1' AND projectCode='JOBC-1' AND isActive=1")));
        Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT lastNumberUsed FROM pal_ProjectNumber WHERE custCode='GLOB-1' AND prefix='JOBC'")));
    }

    [Fact]
    public void OverlayOpensOnAScreenshotOfTheCanvasShownLast()
    {
        string tag = Tag();
        long canvas;
        Site site = Overlay(tag, out canvas);

        Assert.Equal("1", Convert.ToString(Db.Scalar("SELECT COUNT(*) FROM pal_TaskSnapshot WHERE canvasId=@0 AND customerCode='GLOB-1' AND isActive=1 AND createdByUserId=1", canvas)));
        Assert.Equal(Snapshot(canvas, 1).ToString(), Selected(site, "ddSnapshotVersions"));
        // The list text is the canvas name followed by " - v" and the version.
        Assert.Equal("ov" + tag + " - v1", site.Text("ddSnapshotVersions"));
        Assert.Equal(Site.Root + "/upload/tasks/canvas" + canvas + "_v1.png", Node(site, "imgOverlay").GetAttributeValue("src", ""));
        // These are the first four bytes of the PNG signature.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Download("/upload/tasks/canvas" + canvas + "_v1.png").Take(4));
    }

    [Fact]
    public void ClickingTheScreenshotCreatesATaskThereAndCancelReturnsToItsMarker()
    {
        string tag = Tag();
        long canvas;
        Site site = Overlay(tag, out canvas);

        // ClickAt posts the click position, and the task saved there is pinned at 150,90 on
        // version 1.
        site.ClickAt("imgOverlay", 150, 90).Set("txtTaskName", "Here " + tag).Click("btnSaveTask");
        long id = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Task WHERE name=@0 AND canvasId=@1 AND taskSnapshotId=@2 AND taskSnapshotPosX=150 AND taskSnapshotPosY=90", "Here " + tag, canvas, Snapshot(canvas, 1)));

        site.Click("btnCancelTask");
        Assert.Equal("/pages/overlay", site.Url);
        // Cancelling returns to the overlay, with the marker at 150-35 and 90-5.
        Assert.Equal("left:115px;top:85px", Node(site, "divTask" + id).GetAttributeValue("style", ""));
        // Returning to the overlay does not take another screenshot.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_TaskSnapshot WHERE canvasId=@0", canvas)));
    }

    [Fact]
    public void MarkersAreRebuiltOnEachRequestAndOpenTheirTask()
    {
        string tag = Tag();
        long canvas;
        Site site = Overlay(tag, out canvas);
        long id = Card("M" + tag, "Marked " + tag, canvas: canvas, snapshot: Snapshot(canvas, 1));
        // Removing the id from the image's form name leaves its container prefix, e.g.
        // ctl00$main$imgOverlay gives ctl00$main$, under which the marker buttons are named.
        string overlay = site.Name("imgOverlay").Replace("imgOverlay", "");

        // The card was inserted after the page was rendered, so this postback works only because
        // markers are rebuilt on each request.
        site.PostBack(overlay + "btnDivTask" + id);

        Assert.Equal("Marked " + tag, site.Text("lblvTaskName"));
        Assert.NotNull(Node(site, "divTask" + id));
    }

    [Fact]
    public void NewSnapshotAddsTheNextVersionAndSwitchingShowsEachVersionsTasks()
    {
        string tag = Tag();
        long canvas;
        Site site = Overlay(tag, out canvas);
        long v1 = Snapshot(canvas, 1);
        long id = Card("V" + tag, "On v1 " + tag, canvas: canvas, snapshot: v1);

        // Takes version 2 and selects it.
        site.PostBack("btnNewSnapshot");
        long v2 = Snapshot(canvas, 2);
        Assert.Equal(v2.ToString(), Selected(site, "ddSnapshotVersions"));
        Assert.EndsWith("/upload/tasks/canvas" + canvas + "_v2.png", Node(site, "imgOverlay").GetAttributeValue("src", ""));
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Download("/upload/tasks/canvas" + canvas + "_v2.png").Take(4));
        // A task pinned on version 1 is not shown on version 2.
        Assert.Null(Node(site, "divTask" + id));

        Pick(site, "ddSnapshotVersions", v1.ToString());
        Assert.EndsWith("_v1.png", Node(site, "imgOverlay").GetAttributeValue("src", ""));
        Assert.NotNull(Node(site, "divTask" + id));
    }

    [Fact]
    public void CloseReturnsToTheCanvas()
    {
        string tag = Tag();
        long canvas;
        Site site = Overlay(tag, out canvas);

        site.PostBack("btnClose");

        Assert.Equal("/pages/ov" + tag, site.Url);
    }

    [Fact]
    public void OpeningRemovesOldOrOwnSnapshotsWithoutTasks()
    {
        string tag = Tag();
        long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, sequence, isActive) VALUES (@0, @0, 99, 1)", "ov" + tag);
        // created is spliced into the SQL rather than passed as a parameter, so callers pass
        // expressions such as NOW().
        Func<int, long, string, long> snapshot = (version, user, created) => Db.Exec("INSERT INTO pal_TaskSnapshot (canvasId, customerCode, sourcePath, fileName, version, createdByUserId, dateCreated, isActive) "
            + "VALUES (@0, 'GLOB-1', @1, @2, @3, @4, " + created + ", 1)", canvas, Site.Root, "canvas" + canvas + "_v" + version + ".png", version, user);
        // User 99 owns versions 1 to 3 and the seed user owns version 4; only version 3 holds a
        // task.
        snapshot(1, 99, "NOW() - INTERVAL 1 DAY");
        snapshot(2, 99, "NOW()");
        long oldWithTask = snapshot(3, 99, "NOW() - INTERVAL 1 DAY");
        snapshot(4, 1, "NOW()");
        Card("O" + tag, "Keeps v3 " + tag, canvas: canvas, snapshot: oldWithTask);

        Site.SignedIn().Get("/pages/ov" + tag).Get("/pages/overlay");

        // Version 1, which is old, owned by another user and taskless, is removed, while 2 and 3
        // stay; the check fixes which versions exist, not which row holds version 4.
        Assert.Equal("2,3,4", Convert.ToString(Db.Scalar("SELECT GROUP_CONCAT(version ORDER BY version) FROM pal_TaskSnapshot WHERE canvasId=@0", canvas)));
    }
}
