/*
 * Builds report fixtures directly in the database and checks the report pages the site renders
 * from them. Surface inserts a surface with a two-level header of fields, gives it a canvas of the
 * same name, and stores its items as one data row per field value; Build then requests its page
 * once. Report inserts a report, its columns and a canvas that holds any given surface apps ahead
 * of the report, and returns the page path. Grid reads the rendered report table back as text
 * rows, which each test compares with totals worked out from the values it inserted. The tests
 * share one database, so names carry random GUID fragments, and the checklist test restores the
 * setup code it changes in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using Xunit;

/// <summary>Reports over surface data: surfaces, items and reports of SQL rows made by each test, a report on its own canvas.</summary>
public class ReportTests
{
    /// <summary>A surface (a tab T with a group G; fields named T_G_{display}) on its own canvas, with items of SQL rows.</summary>
    private class Surface
    {
        /// <summary>
        /// Id is the surface's recId. Group is the recId of the "G" field, which Field uses as the
        /// parent of every later field unless a parent is passed.
        /// </summary>
        public readonly long Id, Group;
        public readonly string Name;
        /// <summary>
        /// Keyed by display text, not by stored name, because Item and Report look fields up by
        /// display. A second field with the same display on one surface replaces the first entry.
        /// </summary>
        public readonly Dictionary<string, long> Fields = new Dictionary<string, long>();

        public Surface(string suffix = "")
        {
            // The name is "r", eight random hex digits, then the suffix. This keeps surface and
            // canvas names unique across tests that share the database.
            Name = "r" + Guid.NewGuid().ToString("N").Substring(0, 8) + suffix;
            Id = Db.Exec("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@0, @0, 1)", Name);
            // The inner call makes field "T" (type 1, parent 0, sequence 1), and the outer call
            // makes "T_G" (type 2, under T, sequence 2). The parent is passed explicitly because
            // Group is still 0 while these two are made.
            Group = Field(2, "G", "", Field(1, "T", "", 0));
            // The canvas carries the surface's Name, the same name Build requests under /pages/.
            // It is linked to the surface through canvas metadata with moduleId 1.
            Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 1, @1, 1, 1)",
                Db.Exec("INSERT INTO pal_Canvas (name, display, isActive) VALUES (@0, @0, 1)", Name), Id);
        }

        /// <summary>
        /// Stored name: type 1 or "ParentSurfaceItemId" keep the display as it is, type 2 becomes
        /// "T_" + display, and anything else becomes "T_G_" + display with spaces removed. So "ID
        /// Copy" becomes T_G_IDCopy and "Score" becomes T_G_Score, the input the edit test fills. A
        /// negative parent means Group, and the sequence is the count so far plus one.
        /// </summary>
        public long Field(int type, string display, string set = "", long parent = -1)
        {
            string name = type == 1 || display == "ParentSurfaceItemId" ? display : (type == 2 ? "T_" : "T_G_") + display.Replace(" ", "");
            long id = Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, parentId, surfaceFieldName, surfaceFieldDisplay, sequence, isGrid, isActive) VALUES (@0, @1, @2, @3, @4, @5, 1, 1)",
                Id, type, parent < 0 ? Group : parent, name, display, Fields.Count + 1);
            // set is pasted unchanged into the SET clause as extra assignments, e.g. "isHidden=1,
            // isReadOnly=1". An empty string skips the update.
            if (set != "") Db.Exec("UPDATE pal_SurfaceField SET " + set + " WHERE recId=@0", id);
            // The assignment's value is the new id, so the dictionary entry and the return value
            // are the same recId.
            return Fields[display] = id;
        }

        /// <summary>An item with its values by field: ints as numbers, decimals as decimals, the rest as text.</summary>
        public long Item(params object[] fieldValues)
        {
            long item = Db.Exec("INSERT INTO pal_SurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES (@0, 1, NOW(), 1)", Id);
            // fieldValues alternates display name and value, so i steps by two. An odd count fails
            // when reading fieldValues[i + 1].
            for (int i = 0; i < fieldValues.Length; i += 2)
            {
                object v = fieldValues[i + 1];
                // The column is picked by runtime type. int and long go to the number column,
                // decimal to the decimal column, and anything else, such as strings, to the text
                // column. That is why callers cast parent ids to int, and why 10m lands among the
                // decimals.
                string column = v is int || v is long ? "surfaceFieldValueNum" : v is decimal ? "surfaceFieldValueDecimal" : "surfaceFieldValueChar";
                // The INSERT … SELECT copies recId and name from the field's own row. recId fills
                // both surfaceFieldID and surfaceLookupParentRecId, and @3 writes the value into
                // the chosen column.
                Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldLookupTypeId, surfaceLookupParentRecId, " + column
                    + ") SELECT @0, @1, recId, surfaceFieldName, 1, recId, @3 FROM pal_SurfaceField WHERE recId=@2", Id, item, Fields[(string)fieldValues[i]], v);
            }
            return item;
        }

        /// <summary>Opens the surface once: the engine builds its files and fills its query table.</summary>
        public Surface Build(Site site)
        {
            // Only the request matters here; its Site result is not kept. Returning this lets
            // Members end with members.Build(site).
            site.Get("/pages/" + Name);
            return this;
        }
    }

    /// <summary>A report (fields: surface, parent surface or null, field, column title, grouped, aggregation 1 Sum, 2 Count, 3 Average) on a new canvas, after the screens given.</summary>
    private static string Report(string name, int createdBy, bool totals, long[] surfaceApps, params (Surface surface, Surface parent, string field, string title, bool grouped, int aggregation)[] fields)
    {
        // totals is stored as enableAggregation and createdBy as given. The report id returned
        // here numbers its columns' rows and its page name.
        long report = Db.Exec("INSERT INTO pal_Report (name, enableAggregation, createdBy) VALUES (@0, @1, @2)", name, totals, createdBy);
        // Each column gets sequence i + 1 in argument order. A null parent is stored as 0, and the
        // field id is looked up by display in that surface's Fields. With no fields given, as in
        // the checklist test, the report has no columns.
        for (int i = 0; i < fields.Length; i++)
            Db.Exec("INSERT INTO pal_ReportField (reportId, reportFieldName, reportFieldTypeId, surfaceId, parentSurfaceId, surfaceFieldId, isGrouped, aggregationType, sequence) VALUES (@0, @1, 1, @2, @3, @4, @5, @6, @7)",
                report, fields[i].title, fields[i].surface.Id, fields[i].parent?.Id ?? 0, fields[i].surface.Fields[fields[i].field], fields[i].grouped, fields[i].aggregation, i + 1);
        // For example, report 42 gets a page named "rpt42" followed by six random hex digits.
        string page = "rpt" + report + Guid.NewGuid().ToString("N").Substring(0, 6);
        long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, isActive) VALUES (@0, @0, 1)", page);
        // Surface apps are linked with moduleId 1 at sequence 1, so they come before the report,
        // which is linked with moduleId 110 at sequence 2.
        foreach (long app in surfaceApps)
            Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 1, @1, 1, 1)", canvas, app);
        Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 110, @1, 2, 1)", canvas, report);
        return "/pages/" + page;
    }

    /// <summary>The report grid's rows (header first, totals last), each cell as its text.</summary>
    private static List<string[]> Grid(Site site, Func<HtmlNode, string> cell = null)
    {
        // Reads site.Doc, the page last loaded. It takes every tr inside a table whose id contains
        // gvReport, and each row's th and td cells in document order. The default cell text is
        // HTML-decoded and trimmed; a test passes cell when it needs more than text.
        return site.Doc.DocumentNode.SelectNodes("//table[contains(@id,'gvReport')]//tr")
            .Select(tr => tr.SelectNodes("th|td").Select(cell ?? (c => WebUtility.HtmlDecode(c.InnerText).Trim())).ToArray()).ToList();
    }

    /// <summary>Teams (a Team name) and their members (Name, Score and a label showing the parent team's name); Ann (5) in Red, Bob (7) in Blue.</summary>
    private static Surface Members(Site site)
    {
        // Only members is built, at the end; teams is used only through its items and its field
        // ids.
        Surface teams = new Surface(), members = new Surface();
        teams.Field(3, "Team");
        members.Field(4, "ParentSurfaceItemId", "isHidden=1, isReadOnly=1");
        members.Field(3, "Name");
        members.Field(4, "Score");
        // The relational field points at the teams surface and its Team field. The members' items
        // store no Team value of their own, so the Red and Blue the reports expect have to be
        // reached through ParentSurfaceItemId.
        members.Field(29, "Team", "relationalSurface='" + teams.Id + "', relationalFields='" + teams.Fields["Team"] + "'");
        // teams.Item returns the team item's recId, which is cast to int so that Item writes it to
        // the number column.
        members.Item("ParentSurfaceItemId", (int)teams.Item("Team", "Red"), "Name", "Ann", "Score", 5);
        members.Item("ParentSurfaceItemId", (int)teams.Item("Team", "Blue"), "Name", "Bob", "Score", 7);
        return members.Build(site);
    }

    /// <summary>
    /// People Red Ann, Red Bob and Blue Cy, each with visits carrying an amount and hours. The
    /// report sums Amount, groups by the people's Team, and both counts and averages Hours.
    /// </summary>
    [Fact]
    public void AReportOfACreatorIsOneQueryJoiningChildSurfacesGroupedWithTotals()
    {
        Site site = Site.SignedIn();
        Surface people = new Surface(), visits = new Surface();
        people.Field(3, "Team");
        people.Field(3, "Person");
        visits.Field(4, "ParentSurfaceItemId");
        visits.Field(5, "Amount");
        visits.Field(4, "Hours");
        long ann = people.Item("Team", "Red", "Person", "Ann"), bob = people.Item("Team", "Red", "Person", "Bob"), cy = people.Item("Team", "Blue", "Person", "Cy");
        visits.Item("ParentSurfaceItemId", (int)ann, "Amount", 10m, "Hours", 2);
        visits.Item("ParentSurfaceItemId", (int)ann, "Amount", 20m, "Hours", 3);
        visits.Item("ParentSurfaceItemId", (int)bob, "Amount", 5m, "Hours", 5);
        visits.Item("ParentSurfaceItemId", (int)cy, "Amount", 7m, "Hours", 1);
        people.Build(site);
        visits.Build(site);
        // The columns are given as Amount, Team, Visits, Average hours, but the asserted header
        // puts the grouped Team column first.
        string page = Report("Visits by team", 1, true, new long[0], (visits, people, "Amount", "Amount", false, 1), (people, null, "Team", "Team", true, 0),
            (visits, people, "Hours", "Visits", false, 2), (visits, people, "Hours", "Average hours", false, 3));

        List<string[]> grid = Grid(site.Get(page));
        Assert.Equal("Visits by team", site.Text("lblReportHeading"));
        Assert.Equal(new[] { "Team", "Amount", "Visits", "Average hours" }, grid[0]);
        // Group order is not asserted, so rows 1 and 2 are sorted as text. Red: 10 + 20 + 5 =
        // 35.00 over 3 visits, with hours 2 + 3 + 5 asserted as average 3. Blue: 7.00, 1 visit,
        // average 1.
        Assert.Equal(new[] { "Blue|7.00|1|1", "Red|35.00|3|3" }, grid.Skip(1).Take(2).Select(r => string.Join("|", r)).OrderBy(r => r));
        // Totals: 35 + 7 = 42.00 and 3 + 1 = 4 visits. All hours, 11 over 4 visits, are asserted
        // as 2.
        Assert.Equal(new[] { "Totals:", "42.00", "4", "2" }, grid[3]);
    }

    /// <summary>
    /// No items at all: the grid still shows a header, one data row and a totals row. The text
    /// column is summed, and Score is both counted and summed.
    /// </summary>
    [Fact]
    public void AReportOfACreatorWithOnlyTotalsOverASurfaceOfNoItemsShowsItsTotals()
    {
        Site site = Site.SignedIn();
        Surface notes = new Surface();
        notes.Field(3, "Note");
        notes.Field(4, "Score");
        notes.Field(5, "Amount");
        notes.Build(site);
        string page = Report("Notes", 1, true, new long[0], (notes, null, "Note", "Note", false, 1), (notes, null, "Score", "Scores", false, 2), (notes, null, "Score", "Score", false, 1), (notes, null, "Amount", "Amount", false, 3));

        List<string[]> grid = Grid(site.Get(page));
        Assert.Equal("Notes", site.Text("lblReportHeading"));
        Assert.Equal(new[] { "Note|Scores|Score|Amount", "|0||0.00", "Totals:  0.00|0|0|0.00" }, grid.Select(r => string.Join("|", r)));
    }

    /// <summary>
    /// Ann scores 5 and Bob 7, so the Score total is 5 + 7 = 12 and the Counted total is 2 rows. On
    /// each row, Counted repeats that row's score.
    /// </summary>
    [Fact]
    public void AReportOfNoCreatorIsBuiltRowByRowWithLabelsFromTheParentAndTotals()
    {
        Site site = Site.SignedIn();
        Surface members = Members(site);
        string page = Report("Members", 0, true, new long[0], (members, null, "Name", "Name", false, 0), (members, null, "Team", "Team", false, 0),
            (members, null, "Score", "Score", false, 1), (members, null, "Score", "Counted", false, 2));

        List<string[]> grid = Grid(site.Get(page));
        Assert.Equal(new[] { "Name|Team|Score|Counted", "Ann|Red|5|5", "Bob|Blue|7|7", "Totals:||12|2" }, grid.Select(r => string.Join("|", r)));
    }

    /// <summary>
    /// The reports page is opened with no report behind it. The heading carries the message, and no
    /// gvReport table is rendered at all.
    /// </summary>
    [Fact]
    public void AReportWithNoReportSaysSo()
    {
        Site site = Site.SignedIn().Get("/pages/reports");
        Assert.Equal("Report could not be loaded.", site.Text("lblReportHeading"));
        Assert.Null(site.Doc.DocumentNode.SelectSingleNode("//table[contains(@id,'gvReport')]"));
    }

    /// <summary>
    /// The members surface app is linked to the report's canvas, so its edit form sits beside the
    /// grid.
    /// </summary>
    [Fact]
    public void AReportBesideASurfaceAppReloadsWithTheChangeSavedThere()
    {
        Site site = Site.SignedIn();
        Surface members = Members(site);
        string page = Report("Scores", 0, true, new[] { members.Id }, (members, null, "Name", "Name", false, 0), (members, null, "Team", "Team", false, 0), (members, null, "Score", "Score", false, 1));
        Assert.Equal("Totals:||12", string.Join("|", Grid(site.Get(page)).Last()));

        // First edit link; T_G_Score is the stored name Field gives to "Score". After saving 9,
        // the total becomes 9 + 7 = 16.
        site.PostBack(site.Targets("lnkEdit")[0]);
        site.Set("T_G_Score", "9").Click("btnSave");
        Assert.Equal(new[] { "Ann|Red|9", "Bob|Blue|7", "Totals:||16" }, Grid(site).Skip(1).Select(r => string.Join("|", r)));
    }

    [Fact]
    public void TheStud1DocumentChecklistShowsEachDocumentAsAnIconUnderTheLegend()
    {
        Site site = Site.SignedIn();
        // The surface name ends with "DocumentChecklist" after the random part.
        Surface checklist = new Surface("DocumentChecklist");
        checklist.Field(3, "ID Copy");
        checklist.Field(3, "Surname");
        checklist.Field(3, "Name");
        checklist.Field(3, "Report Card");
        checklist.Item("Name", "Ann", "Surname", "Lee", "ID Copy", "Yes", "Report Card", "N/A");
        checklist.Item("Name", "Bob", "Surname", "Ray", "ID Copy", "Late", "Report Card", "No");
        checklist.Build(site);
        // The report gets no columns; the grid asserted below comes from the checklist surface's
        // fields.
        string page = Report("Document Checklist", 1, true, new long[0]);
        // STUD-1 is set only around the request. The finally block puts GLOB-1 back even if Get
        // throws, so later tests run under GLOB-1.
        Db.Exec("UPDATE pal_Setup SET code='STUD-1'");
        try
        {
            site.Get(page);
        }
        finally
        {
            Db.Exec("UPDATE pal_Setup SET code='GLOB-1'");
        }

        Assert.Equal("LEGEND: Yes N/A Flag No", string.Join(" ", site.Doc.DocumentNode.SelectNodes("//div[contains(@id,'divLegend')]//div[contains(@class,'grid-legend')]").Select(d => d.InnerText)));
        // Each cell is its text plus the third class token of its i element, if it has one. Cells
        // without an icon keep the text alone, because the trailing space is trimmed.
        List<string[]> grid = Grid(site, c => (WebUtility.HtmlDecode(c.InnerText).Trim() + " " + c.SelectSingleNode("i")?.GetAttributeValue("class", "").Split(' ')[2]).Trim());
        // Status comes first, and Name comes before Surname although the fields were created in
        // the order ID Copy, Surname, Name, Report Card. Cells map Yes to palette-edit, N/A to
        // palette-add, No to palette-remove and Late to palette-back.
        Assert.Equal(new[] { "Status|Name|Surname|ID Copy|Report Card", "Yes palette-edit|Ann|Lee|Yes palette-edit|N/A palette-add", "No palette-remove|Bob|Ray|Late palette-back|No palette-remove" },
            grid.Take(3).Select(r => string.Join("|", r)));
    }
}
