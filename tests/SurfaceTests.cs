/*
 * End-to-end tests of the surface engine. Each test builds its own surface app as SQL rows through
 * App: the surface, a tab T with group G, fields, lookup categories, items with field-data rows,
 * and a canvas whose page is /pages/{Name}. Each test then drives the running site with a
 * signed-in Site session and checks both the rendered HTML and the database rows. Child builds a
 * child surface tied to a parent by a grid field, and Action, Input and Rows read ids and page
 * values. Several tests GET the child's page before the parent's so the child's query table exists
 * before the parent form reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>The surface engine: surface apps made of SQL rows by each test, on their own canvases, as grid, form and view.</summary>
public class SurfaceTests
{
    /// <summary>
    /// A surface of SQL rows on a canvas /pages/{name}: a tab T holding a group G (field names T_G_{display}), its fields,
    /// lookups and items (with their query-table rows built when the engine first opens the surface).
    /// </summary>
    internal class App
    {
        /// <summary>
        /// Id is the pal_Surface recId. Group is the id of field G, which Field uses as the parent
        /// when no parent is given.
        /// </summary>
        public readonly long Id, Group;
        /// <summary>
        /// Eight random hex characters make the page path, the canvas name and the qt_ table name
        /// unique to this App, so tests that share one database don't see each other's surfaces.
        /// </summary>
        public readonly string Name = "s" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Keyed by display text. A later Field with the same display replaces the entry, so Item
        /// and Value then use the newer field id.
        /// </summary>
        public readonly Dictionary<string, long> Fields = new Dictionary<string, long>();
        public string Page { get { return "/pages/" + Name; } }

        /// <summary>
        /// set is raw SQL assignments spliced into an UPDATE of the new surface row, such as
        /// "isComparable=1, linkUser=1". An empty string skips the UPDATE.
        /// </summary>
        public App(string set = "")
        {
            Id = Db.Exec("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@0, @1, 1)", "App " + Name, Name);
            if (set != "") Db.Exec("UPDATE pal_Surface SET " + set + " WHERE recId=@0", Id);
            // The inner call runs first and creates tab T with parentId 0; its id becomes G's
            // parent. Both land in Fields, so the first field a test adds gets sequence 3.
            Group = Field(2, "G", "", Field(1, "T", "", 0));
            // The canvas takes Name as both name and display (@0 is used twice), matching the path
            // in Page. The metadata row points the canvas at this surface's Id.
            long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, isActive) VALUES (@0, @0, 1)", Name);
            Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 1, @1, 1, 1)", canvas, Id);
        }

        /// <summary>A field (in group G unless a parent is given) with extra column values (SQL assignments).</summary>
        public long Field(int type, string display, string set = "", long parent = -1)
        {
            // Displays with an underscore, the literal ParentSurfaceItemId, and tabs (type 1) keep
            // the display as the name. Type 2 gets "T_" and every other type gets "T_G_". For
            // example, Field(3, "Name") gives T_G_Name, Field(2, "G") gives T_G, and Field(3,
            // "U_H_Second") stays U_H_Second. A field outside group G must therefore spell out its
            // full prefix.
            string name = display.Contains("_") || display == "ParentSurfaceItemId" || type == 1 ? display : type == 2 ? "T_" + display : "T_G_" + display;
            // A negative parent means group G. Zero is passed through, which puts a tab at the
            // top. The sequence is Fields.Count + 1 taken before this field is stored, so it
            // follows creation order.
            long id = Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, parentId, surfaceFieldName, surfaceFieldDisplay, sequence, isActive) VALUES (@0, @1, @2, @3, @4, @5, 1)",
                Id, type, parent < 0 ? Group : parent, name, display, Fields.Count + 1);
            // Column values are applied in a second statement after the insert. Strings must carry
            // their own quotes, as in "controlledValue='41'".
            if (set != "") Db.Exec("UPDATE pal_SurfaceField SET " + set + " WHERE recId=@0", id);
            Fields[display] = id;
            return id;
        }

        /// <summary>A lookup category with its values; returns the category id.</summary>
        public static long Lookups(params string[] values)
        {
            // Every call makes a new category, all with the same fixed name, so lookups are told
            // apart only by display and recId.
            long category = Db.Exec("INSERT INTO pal_SurfaceLookupCategory (lookupCategory, isActive) VALUES ('c', 1)");
            // A trailing '?' sets wantsReason and is stripped from the display. For example,
            // Lookups("Red", "Blue?") stores Red with sequence 0 and Blue with sequence 1 and
            // wantsReason true.
            for (int i = 0; i < values.Length; i++)
                Db.Exec("INSERT INTO pal_SurfaceLookup (categoryId, display, sequence, wantsReason, isActive) VALUES (@0, @1, @2, @3, 1)", category, values[i].TrimEnd('?'), i, values[i].EndsWith("?"));
            return category;
        }

        public static long Lookup(string display)
        {
            // Several tests create lookups with the same display, such as Open and Closed.
            // MAX(recId) takes the newest one, which is this test's own because tests run one at a
            // time. With no match the query yields DBNull and Convert.ToInt64 throws.
            return Convert.ToInt64(Db.Scalar("SELECT MAX(recId) FROM pal_SurfaceLookup WHERE display=@0", display));
        }

        /// <summary>An item with values given as field display, value column, value.</summary>
        public long Item(params (string field, string column, object value)[] values)
        {
            // createdBy 1 is the same user id that Site.SignedIn uses by default.
            long item = Db.Exec("INSERT INTO pal_SurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES (@0, 1, NOW(), 1)", Id);
            // Writes one field-data row per value, with v.column spliced in as the target column.
            // The field name is copied from the field row by a nested query on its own connection.
            // @2, the field id, also fills surfaceLookupParentRecId. For example, ("Price",
            // "surfaceFieldValueDecimal", 3.5m) writes 3.5 into surfaceFieldValueDecimal.
            foreach (var v in values)
                Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldLookupTypeId, surfaceLookupParentRecId, " + v.column + ") VALUES (@0, @1, @2, @3, 1, @2, @4)",
                    Id, item, Fields[v.field], Db.Scalar("SELECT surfaceFieldName FROM pal_SurfaceField WHERE recId=@0", Fields[v.field]), v.value);
            return item;
        }

        public object Value(long item, string field, string column = "surfaceFieldValueChar")
        {
            // Reads the newest data row for this item and field, so if several exist the latest
            // wins. The result is null when there is no row and DBNull when the column is empty.
            // column is spliced into the SQL and defaults to the text column.
            return Db.Scalar("SELECT " + column + " FROM pal_SurfaceFieldData WHERE surfaceItemId=@0 AND surfaceFieldID=@1 ORDER BY recId DESC LIMIT 1", item, Fields[field]);
        }

        public long LastItem()
        {
            // The highest recId of this surface's items, which the tests treat as the item just
            // saved. It throws when the surface has no items.
            return Convert.ToInt64(Db.Scalar("SELECT MAX(recId) FROM pal_SurfaceItem WHERE surfaceId=@0", Id));
        }

        public long Count(string where = "1=1")
        {
            // where is spliced in unchanged, so callers pass complete SQL conditions such as
            // "isDeleted=1 AND recId=" + id.
            return Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceItem WHERE surfaceId=@0 AND " + where, Id));
        }
    }

    /// <summary>A child surface (ParentSurfaceItemId and an Amount column) with its grid options, and a grid field for it on the parent.</summary>
    private static App Child(App parent, string gridField, string editTypeEditViewRemoveClone, string fieldSet = "")
    {
        // The child is a separate surface with its own page and query table.
        App child = new App();
        // ParentSurfaceItemId keeps its name unprefixed. The tests store the parent item's id in
        // its numeric column, and that value ties a child row to its parent.
        child.Field(4, "ParentSurfaceItemId", "isHidden=1, isReadOnly=1");
        child.Field(5, "Amount", "isGrid=1");
        // editTypeEditViewRemoveClone is spliced in as the last five VALUES, in column order. For
        // example, "2,1,1,1,1" gives edit type 2 with edit, view, remove and clone all allowed. In
        // these tests type 2 edits a row in place and type 3 opens editors on every row.
        Db.Exec("INSERT INTO pal_SurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit, allowView, allowRemove, allowClone) VALUES (@0, " + editTypeEditViewRemoveClone + ")", child.Id);
        // The parent's grid field names the child surface. fieldSet adds more assignments, such as
        // a parentId that moves the grid into another group.
        parent.Field(28, gridField, "relationalSurface='" + child.Name + "'" + (fieldSet == "" ? "" : ", " + fieldSet));
        return child;
    }

    private static long Action(string name)
    {
        // With no matching action the query returns null and Convert.ToInt64 gives 0 without
        // throwing, so a misspelt action name fails only later, in the page.
        return Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_SurfaceAction WHERE action=@0", name));
    }

    private static string Input(Site site, string nameSuffix)
    {
        // Unlike Site.Name, only a "$" + suffix ending matches, not an exact name. It throws when
        // no input matches and returns "" when the input has no value attribute.
        return site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$" + nameSuffix)).GetAttributeValue("value", "");
    }

    private static List<string> Rows(Site site, string column)
    {
        // column is a 1-based XPath cell index, passed as text. Rows that contain any td carrying
        // an id are skipped. When SelectNodes finds nothing it returns null, which becomes an
        // empty list. In these tests column 2 holds the first field of a main grid and column 1
        // the first field of a child grid.
        return site.Doc.DocumentNode.SelectNodes("//table//tr[not(td[@id])]/td[" + column + "]")?.Select(n => System.Net.WebUtility.HtmlDecode(n.InnerText).Trim()).ToList() ?? new List<string>();
    }

    [Fact]
    public void GridListsItemsInPagesWithSearchAndColumnFilters()
    {
        // Items where i % 3 == 0 are Closed (3, 6, 9 and 12); the other eight are Open.
        long status = App.Lookups("Open", "Closed");
        App app = new App();
        app.Field(3, "Name", "isGrid=1, isFilter=1");
        app.Field(6, "Status", "isGrid=1, isFilter=1, lookupCategory=" + status);
        for (int i = 1; i <= 12; i++)
            app.Item(("Name", "surfaceFieldValueChar", "Person " + i), ("Status", "surfaceFieldLookupID", App.Lookup(i % 3 == 0 ? "Closed" : "Open")));
        Site site = Site.SignedIn().Get(app.Page);

        // Twelve items at ten per page give two pages, so page 1 shows 10 rows and page 2 shows
        // rows 11 and 12.
        Assert.Equal("page 1 of 2 (12 items)", site.Text("lblSurfacePage"));
        Assert.Equal(10, Rows(site, "2").Count);
        site.PostBack("lnkPageNext");
        Assert.Equal(new[] { "Person 11", "Person 12" }, Rows(site, "2"));

        site.Set("txbSearchSurface", "Person 1").Click("btnSearchSurface");
        // The search matches by substring, so "Person 1" also finds Person 10, 11 and 12.
        Assert.Equal(new[] { "Person 1", "Person 10", "Person 11", "Person 12" }, Rows(site, "2"));
        Assert.Contains("Closed", site.Doc.GetElementbyId(site.Doc.DocumentNode.Descendants("select").First(n => n.Id.EndsWith("colFilter_T_G_Status")).Id).InnerText);

        // The search box is cleared first. Otherwise the form would post back whatever the box was
        // rendered with, and the filter result would be narrowed by the old search.
        site.Set("txbSearchSurface", "").Set("colFilter_T_G_Status", "Closed").Click("btnFilterSurface");
        Assert.Equal(new[] { "Person 3", "Person 6", "Person 9", "Person 12" }, Rows(site, "2"));
        Assert.Equal(new[] { "Closed", "Closed", "Closed", "Closed" }, Rows(site, "3"));
    }

    [Fact]
    public void NewItemIsSavedFromEveryFieldTypeAndListed()
    {
        // "Blue?" makes Blue ask for a reason, which the test later fills with the Text box next
        // to Blue's checkbox.
        long colours = App.Lookups("Red", "Blue?"), sizes = App.Lookups("Small", "Large");
        App app = new App();
        app.Field(3, "Name", "isGrid=1, required=1");
        app.Field(4, "Count", "isGrid=1");
        app.Field(5, "Price");
        app.Field(7, "Born");
        app.Field(6, "Size", "lookupCategory=" + sizes);
        app.Field(9, "Colour", "lookupCategory=" + colours);
        app.Field(16, "Sizes", "lookupCategory=" + sizes);
        app.Field(17, "Colours", "lookupCategory=" + colours);
        app.Field(30, "Member");
        app.Field(33, "Address");
        app.Field(32, "Code", "length=4");
        app.Field(12, "Photo");
        // With relationalSurface 'static', the field shows relationalValues as fixed label text on
        // the form.
        app.Field(29, "Note", "relationalSurface='static', relationalValues='Fixed text'");
        Site site = Site.SignedIn().Get(app.Page).Click("btnNewSurface");
        Assert.Equal("Fixed text", site.Text("lblT_G_NoteValue"));

        // With the required Name still empty, the save must be refused, and no item is written.
        site.Click("btnSaveBack");
        Assert.Equal("please complete the required fields.", site.Text("lblResult"));
        Assert.Equal(0, app.Count());

        long blue = App.Lookup("Blue");
        // The date is typed as dd/MM/yyyy. The multi-select takes two values, and Colours is a set
        // of checkboxes named by lookup id. Only address parts 1 and 3 are filled. The upload goes
        // with the same post, so the save is sent as multipart.
        site.Set("T_G_Name", "Ann").Set("T_G_Count", "7").Set("T_G_Price", "12.5").Set("T_G_Born", "14/03/1985")
            .Set("T_G_Size", App.Lookup("Large").ToString()).Set("T_G_Colour", App.Lookup("Red").ToString()).Set("T_G_Sizes", App.Lookup("Small").ToString(), App.Lookup("Large").ToString())
            .Check("T_G_Colours_" + blue).Set("T_G_Colours_" + blue + "Text", "navy").Check("T_G_Member").Set("T_G_Address1", "1 Main Rd").Set("T_G_Address3", "Cape Town").Set("T_G_Code", "AB12")
            .Attach("T_G_PhotoUpload", "me.png", new byte[] { 137, 80, 78, 71 }, "image/png").Click("btnSaveBack");

        long item = app.LastItem();
        // Column 2 of the grid gives the name and column 3 the count. The grid shows the new item
        // once the save returns to it.
        Assert.Equal(new[] { "Ann", "7" }, Rows(site, "2").Concat(Rows(site, "3")));
        Assert.Equal(7, Convert.ToInt32(app.Value(item, "Count", "surfaceFieldValueNum")));
        Assert.Equal(12.5m, Convert.ToDecimal(app.Value(item, "Price", "surfaceFieldValueDecimal")));
        Assert.Equal(new DateTime(1985, 3, 14), Convert.ToDateTime(app.Value(item, "Born", "surfaceFieldValueDate")));
        Assert.Equal(App.Lookup("Large"), Convert.ToInt64(app.Value(item, "Size", "surfaceFieldLookupID")));
        Assert.Equal(App.Lookup("Red"), Convert.ToInt64(app.Value(item, "Colour", "surfaceFieldLookupID")));
        Assert.Equal(App.Lookup("Small") + "," + App.Lookup("Large"), app.Value(item, "Sizes"));
        // A checked option with a reason is stored as id~R~reason and appears in the query table
        // as "Blue (navy)".
        Assert.Equal(blue + "~R~navy", app.Value(item, "Colours"));
        Assert.True(Convert.ToBoolean(app.Value(item, "Member", "surfaceFieldValueBool")));
        // The address is stored in five numbered parts, and the empty parts 2, 4 and 5 are kept as
        // empty slots.
        Assert.Equal("|1|1 Main Rd~|~|2|~|~|3|Cape Town~|~|4|~|~|5|", app.Value(item, "Address"));
        Assert.Equal("AB12", app.Value(item, "Code"));
        // The stored photo name is the item id, an underscore and the uploaded file name.
        Assert.Equal(item + "_me.png", app.Value(item, "Photo"));
        // The query table's columns are named after the field names. It holds display text rather
        // than ids, and dates appear as yyyy/MM/dd.
        Assert.Equal("Large|Small, Large|Blue (navy)|1985/03/14|Yes|1 Main Rd, Cape Town", Db.Scalar("SELECT CONCAT_WS('|', T_G_Size, T_G_Sizes, T_G_Colours, T_G_Born, T_G_Member, T_G_Address) FROM qt_" + app.Name + " WHERE itemId=@0", item));
    }

    [Fact]
    public void EditOpensTheItemInTheFormAndSavesTheChange()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        app.Field(5, "Price", "isGrid=1");
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"), ("Price", "surfaceFieldValueDecimal", 3.5m));
        Site site = Site.SignedIn().Get(app.Page);

        // Targets lists postback targets in page order, so [0] is the first row's edit link.
        site.PostBack(site.Targets("lnkEdit")[0]);
        Assert.Equal("Ann", site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$T_G_Name")).GetAttributeValue("value", ""));
        // The decimal 3.5 comes back formatted with two places.
        Assert.Equal("3.50", site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$T_G_Price")).GetAttributeValue("value", ""));

        site.Set("T_G_Name", "Anna").Click("btnSave");
        Assert.Equal("your item was saved successfully.", site.Text("lblResult"));
        Assert.Equal("Anna", app.Value(item, "Name"));
        // The edit changes the existing item in place rather than adding one.
        Assert.Equal(1, app.Count());

        site.PostBack("lnkBack");
        Assert.Equal(new[] { "Anna" }, Rows(site, "2"));
    }

    [Fact]
    public void CalculatedFieldsShowAutoNumberCodeAgeBandAndChildSum()
    {
        // Band rows map ranges to labels: up to 10 is Low, 11 to 20 is Mid, and 21 or more is
        // High. The first row has no Bottom and the last has no Top.
        App band = new App();
        band.Field(4, "Bottom");
        band.Field(4, "Top");
        band.Field(3, "Lookup");
        band.Item(("Top", "surfaceFieldValueNum", 10), ("Lookup", "surfaceFieldValueChar", "Low"));
        band.Item(("Bottom", "surfaceFieldValueNum", 11), ("Top", "surfaceFieldValueNum", 20), ("Lookup", "surfaceFieldValueChar", "Mid"));
        band.Item(("Bottom", "surfaceFieldValueNum", 21), ("Lookup", "surfaceFieldValueChar", "High"));
        // Opening the band page builds its query table, which the Lookup action on Band reads
        // from.
        Site site = Site.SignedIn().Get(band.Page);
        App app = new App();
        // A controlled field shows controlledValue + 1 on a new form, and saving writes that
        // number back (checked at the 42 assertions).
        app.Field(4, "Number", "isControlled=1, controlledValue='41'");
        app.Field(11, "Code", "actionType=3");
        long born = app.Field(7, "Born");
        app.Field(11, "Age", "actionType=1, action=" + Action("Age") + ", actionSource=" + born);
        long score = app.Field(4, "Score");
        app.Field(11, "Band", "actionType=1, action=" + Action("Lookup") + ", actionValue='" + band.Id + "', actionSource=" + score);
        App child = Child(app, "Lines", "1,1,1,1,1");
        app.Field(4, "Total", "isGrid=1, actionType=4, action=" + Action("Sum") + ", actionValue='" + child.Id + "', actionSource=" + child.Fields["Amount"]);

        site.Get(app.Page).Click("btnNewSurface");
        Assert.Equal("42", Input(site, "T_G_Number"));
        Assert.Matches("^AU\\d{4}$", Input(site, "T_G_Code"));
        // Born is set to thirty years and one day ago, so the age is exactly 30. A score of 15
        // falls in the 11 to 20 band, Mid.
        site.Set("T_G_Born", DateTime.Today.AddYears(-30).AddDays(-1).ToString("dd/MM/yyyy")).Set("T_G_Score", "15").Click("btnSave");
        long item = app.LastItem();
        Assert.Equal(42, Convert.ToInt32(app.Value(item, "Number", "surfaceFieldValueNum")));
        Assert.Equal("42", Db.Scalar("SELECT controlledValue FROM pal_SurfaceField WHERE recId=@0", app.Fields["Number"]));
        // The child rows are written straight to the database after the save, so the parent's
        // Total changes only when the form is recalculated.
        child.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", -1.2m));
        child.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", -2.5m));

        site.PostBack("lnkRefresh");
        Assert.Equal("30", Input(site, "T_G_Age"));
        Assert.Equal("Mid", Input(site, "T_G_Band"));
        // The child amounts sum to -1.2 + -2.5 = -3.7. The test expects -3, with the fraction
        // dropped rather than rounded to -4.
        Assert.Equal("-3", Input(site, "T_G_Total"));
        site.Click("btnSave");
        Assert.Equal(-3, Convert.ToInt32(app.Value(item, "Total", "surfaceFieldValueNum")));
        // The first save-and-new saves the open item and shows 43 on the new form. The second
        // saves that new item with 43, so the next form shows 44.
        site.Click("btnSaveAndNew").Click("btnSaveAndNew");
        Assert.Equal("44", Input(site, "T_G_Number"));
    }

    [Fact]
    public void CloneKeepsTheCloneableValuesInANewItem()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1, isCloneable=1");
        app.Field(3, "Secret");
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"), ("Secret", "surfaceFieldValueChar", "x"));
        Site site = Site.SignedIn().Get(app.Page);

        // A clone copies only the fields marked isCloneable, so Secret starts empty.
        site.PostBack(site.Targets("lnkClone")[0]);
        Assert.Equal("Ann", Input(site, "T_G_Name"));
        Assert.Equal("", Input(site, "T_G_Secret"));
        site.Set("T_G_Secret", "y").Click("btnSaveBack");

        Assert.Equal(2, app.Count());
        // The original item keeps its own Secret, so the clone is a separate item.
        Assert.Equal("x", app.Value(item, "Secret"));
        Assert.Equal("y", app.Value(app.LastItem(), "Secret"));
        Assert.Equal(new[] { "Ann", "Ann" }, Rows(site, "2"));
    }

    [Fact]
    public void ViewShowsTheValuesAndTheChildGrids()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        App child = Child(app, "Lines", "1,1,1,1,1");
        // A second grid on the same child surface. With relationalValues '1' it lists one row, the
        // 4.00 one, after the full Lines grid.
        app.Field(28, "Latest", "relationalSurface='" + child.Name + "', relationalValues='1'");
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"));
        child.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", 4m));
        child.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", 6m));
        // The child page is opened first so its query table exists before the parent's view reads
        // the child rows.
        Site site = Site.SignedIn().Get(child.Page).Get(app.Page);

        site.PostBack(site.Targets("lnkView")[0]);
        // The view stays on the app's own page, and view labels carry a "v" prefix in their ids.
        Assert.EndsWith(app.Name, site.Url);
        Assert.Equal("Ann", site.Text("vT_G_Name"));
        Assert.Equal(new[] { "4.00", "6.00", "4.00" }, Rows(site, "1"));
        Assert.Equal("4.00", site.Text("vT_G_Amount"));

        site.PostBack("lnkViewBack");
        Assert.Equal(new[] { "Ann" }, Rows(site, "2"));
    }

    [Fact]
    public void OpenInFormModeSavesAndGoesBackToTheGrid()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"));
        Site site = Site.SignedIn().Get(app.Page);

        // btnViewEdit is a postback target on the grid row. It opens the item in form mode, where
        // the test expects no New button.
        site.PostBack(site.Targets("btnViewEdit")[0]);
        Assert.Equal("Ann", Input(site, "T_G_Name"));
        Assert.Null(site.Text("btnNewSurface"));
        site.Set("T_G_Name", "Bea").Click("btnSaveBack");

        Assert.Equal("Bea", app.Value(item, "Name"));
        Assert.Equal(new[] { "Bea" }, Rows(site, "2"));
    }

    [Fact]
    public void RemoveDeletesTheItemWithItsChildren()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        App child = Child(app, "Lines", "1,1,1,1,1");
        long first = app.Item(("Name", "surfaceFieldValueChar", "Ann")), second = app.Item(("Name", "surfaceFieldValueChar", "Bea"));
        long line = child.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", first), ("Amount", "surfaceFieldValueDecimal", 4m));
        Site site = Site.SignedIn().Get(app.Page);

        // Removes the first row, whose item has one child line.
        site.PostBack(site.Targets("lnkRemove")[0]);

        Assert.Equal(new[] { "Bea" }, Rows(site, "2"));
        // The item and its child line are both flagged isDeleted rather than dropped, so the two
        // counts add up to 2.
        Assert.Equal(2, app.Count("isDeleted=1 AND recId=" + first) + child.Count("isDeleted=1 AND recId=" + line));
        // The removed item's row leaves the query table, so only the other item's row remains.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM qt_" + app.Name)));
    }

    [Fact]
    public void BulkUpdateAppliesTheFilledFieldsToTheSelectedRows()
    {
        long status = App.Lookups("Open", "Closed");
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        app.Field(6, "Status", "isGrid=1, enableBulkUpdate=1, lookupCategory=" + status);
        for (int i = 0; i < 3; i++)
            app.Item(("Name", "surfaceFieldValueChar", "P" + i), ("Status", "surfaceFieldLookupID", App.Lookup("Open")));
        Site site = Site.SignedIn().Get(app.Page).Click("btnBulkUpdate");

        // Nothing has been ticked yet, so saving is refused with a message.
        site.Click("btnSaveBulkUpdate");
        Assert.Equal("No items have been selected.", site.Text("lblBulkUpdateResult"));

        // Ticking the select-all box and posting back with its full name as the target acts as its
        // auto postback. After that the page renders every row's box as checked.
        site.Check("chkBulkUpdateAll").PostBack(site.Name("chkBulkUpdateAll"));
        Assert.Equal(3, site.Doc.DocumentNode.Descendants("input").Count(n => n.GetAttributeValue("name", "").EndsWith("$chkBulkUpdate") && n.Attributes.Contains("checked")));
        site.Set("T_G_Status", App.Lookup("Closed").ToString()).Click("btnSaveBulkUpdate");

        Assert.Equal("All selected items have been updated successfully.", site.Text("lblBulkUpdateResult"));
        Assert.Equal(new[] { "Closed", "Closed", "Closed" }, Rows(site, "3"));
        Assert.Equal(3L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceFieldData WHERE surfaceFieldID=@0 AND surfaceFieldLookupID=@1", app.Fields["Status"], App.Lookup("Closed"))));

        App plain = new App();
        plain.Field(3, "Name", "isGrid=1");
        plain.Item(("Name", "surfaceFieldValueChar", "Q"));
        // This surface has no bulk-update field, so the save reports that there is nothing to
        // update.
        site.Get(plain.Page).Click("btnSaveBulkUpdate");
        Assert.Equal("No fields to update.", site.Text("lblBulkUpdateResult"));
    }

    [Fact]
    public void ChildItemsAreAddedEditedClonedViewedAndRemovedFromTheParentForm()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        long tab = app.Field(1, "U", "", 0);
        // The grid field is placed in group U_H on the second tab, U, through fieldSet. That group
        // is created while the argument string is being built, before Child runs.
        App child = Child(app, "Lines", "1,1,1,1,1", "parentId=" + app.Field(2, "U_H", "", tab));
        // After this change to the grid options the test expects an Edit column header but no
        // Remove one.
        Db.Exec("UPDATE pal_SurfaceGridOptions SET removeAccessType=5 WHERE surfaceId=@0", child.Id);
        Db.Exec("UPDATE pal_SurfaceField SET isCloneable=1 WHERE recId=@0", child.Fields["Amount"]);
        app.Field(5, "Total", "isGrid=1, actionType=4, action=" + Action("Sum") + ", actionValue='" + child.Id + "', actionSource=" + child.Fields["Amount"]);
        // The item is given a Total of 0 so that later sums can be checked against the query
        // table.
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"), ("Total", "surfaceFieldValueDecimal", 0m));
        Site site = Site.SignedIn().Get(app.Page);
        site.PostBack(site.Targets("lnkEdit")[0]);
        Assert.NotNull(site.Text("thEdit"));
        Assert.Null(site.Text("thRemove"));

        // The child's new-item target joins the child surface id with the grid field name.
        site.PostBack("btnNewChild_" + child.Id + "_T_G_Lines");
        Assert.Equal("", Input(site, "T_G_Amount"));
        site.Set("T_G_Amount", "5").Click("btnSaveBack");
        Assert.Equal(new[] { "5.00" }, Rows(site, "1"));
        // After saving back, the parent form reopens on tab U, which holds the grid.
        Assert.Equal("active", site.Doc.DocumentNode.Descendants("li").First(n => n.Id.EndsWith("li_fU")).GetAttributeValue("class", ""));
        long line = child.LastItem();
        Assert.Equal(item, Convert.ToInt64(child.Value(line, "ParentSurfaceItemId", "surfaceFieldValueNum")));

        site.PostBack(site.Targets("lnkEditChild")[0]);
        Assert.Equal("5.00", Input(site, "T_G_Amount"));
        site.Set("T_G_Amount", "6").Click("btnSaveBack");
        Assert.Equal(new[] { "6.00" }, Rows(site, "1"));

        site.PostBack(site.Targets("lnkCloneChild")[0]);
        site.Click("btnSaveBack");
        Assert.Equal(new[] { "6.00", "6.00" }, Rows(site, "1"));
        Assert.Equal(2, child.Count("isDeleted=0"));

        site.PostBack(site.Targets("lnkViewChild")[0]);
        Assert.Equal("6.00", site.Text("vT_G_Amount"));
        site.PostBack("lnkViewBack");

        // The target has no "$", so PostBack resolves it through Targets and takes the first
        // remove link.
        site.PostBack("lnkRemoveChild", "");
        Assert.Equal("the selected item was deleted successfully.", site.Text("lblResult"));
        Assert.Single(Rows(site, "1"));
        // After the remove, the parent's Total in the query table is the sum of the single
        // remaining 6.00 line.
        Assert.Equal("6.00", Db.Scalar("SELECT T_G_Total FROM qt_" + app.Name + " WHERE itemId=@0", item));
    }

    [Fact]
    public void ChildCloneLinksOpenACloneInTheFormWhenTheGridEditsInTheRow()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        // isComparable on the grid field opens the parent form in compare view. In that view the
        // per-pane links carry a number, as in lnkClone1_.
        App child = Child(app, "Lines", "2,1,1,1,1", "isComparable=1");
        Db.Exec("UPDATE pal_SurfaceField SET isCloneable=1 WHERE recId=@0", child.Fields["Amount"]);
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"));
        long line = child.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", 4m));
        Site site = Site.SignedIn().Get(child.Page).Get(app.Page);
        site.PostBack(site.Targets("lnkEdit")[0]);
        string x = app.Id + "_T_G_Lines";

        // Clones the item in compare pane 1, the only line (4.00). The clone is then saved with 5.
        site.PostBack("lnkClone1_" + x);
        Assert.Equal("4.00", Input(site, "T_G_Amount"));
        site.Set("T_G_Amount", "5").Click("btnSaveBack");
        // Switches the child grid to grid view, then clones the first row, which is still the
        // original 4.00 line.
        site.PostBack("btnGridViewChild_" + x).PostBack(site.Targets("lnkCloneChild")[0]);
        Assert.Equal("4.00", Input(site, "T_G_Amount"));
        site.Set("T_G_Amount", "6").Click("btnSaveBack");

        // The child query table ends with the original line and two clones, in item order: 4, 5
        // and 6. The original line's value is unchanged.
        Assert.Equal(new[] { 4m, 5m, 6m }, Db.Scalar("SELECT GROUP_CONCAT(T_G_Amount ORDER BY itemId) FROM qt_" + child.Name).ToString().Split(',').Select(decimal.Parse));
        Assert.Equal(4m, Convert.ToDecimal(child.Value(line, "Amount", "surfaceFieldValueDecimal")));
    }

    [Fact]
    public void ChildRowsAreEditedInTheRowAndInTheWholeGrid()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        App rows = Child(app, "Lines", "2,1,1,1,1");
        app.Field(5, "Total", "isGrid=1, actionType=4, action=" + Action("Sum") + ", actionValue='" + rows.Id + "', actionSource=" + rows.Fields["Amount"]);
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"), ("Total", "surfaceFieldValueDecimal", 4m));
        long line = rows.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", 4m));
        Site site = Site.SignedIn().Get(rows.Page).Get(app.Page);
        site.PostBack(site.Targets("lnkEdit")[0]);

        site.PostBack(site.Targets("lnkEditChild")[0]);
        Assert.Equal("4.00", Input(site, "T_G_Amount"));
        // Cancelling closes the row editor without saving, so no Amount input is left.
        site.PostBack(site.Targets("lnkCancelChild")[0]);
        Assert.Empty(site.Doc.DocumentNode.Descendants("input").Where(n => n.GetAttributeValue("name", "").EndsWith("$T_G_Amount")));
        site.PostBack(site.Targets("lnkEditChild")[0]);
        // Saving the row writes the line and recalculates the parent's Total, 9 here from the
        // single line.
        site.Set("T_G_Amount", "9").PostBack(site.Targets("lnkSaveRowChild")[0]);
        Assert.Equal(9m, Convert.ToDecimal(rows.Value(line, "Amount", "surfaceFieldValueDecimal")));
        Assert.Equal(9m, Convert.ToDecimal(app.Value(item, "Total", "surfaceFieldValueDecimal")));
        Assert.Equal(new[] { "9.00" }, Rows(site, "1"));

        App grid = new App();
        grid.Field(3, "Name", "isGrid=1");
        App lines = Child(grid, "Lines", "3,1,1,1,1");
        grid.Field(5, "Total", "isGrid=1, actionType=4, action=" + Action("Sum") + ", actionValue='" + lines.Id + "', actionSource=" + lines.Fields["Amount"]);
        item = grid.Item(("Name", "surfaceFieldValueChar", "Bea"), ("Total", "surfaceFieldValueDecimal", 3m));
        long a = lines.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", 1m));
        long b = lines.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", 2m));
        site.Get(lines.Page).Get(grid.Page);
        site.PostBack(site.Targets("lnkEdit")[0]);
        // In whole-grid edit every row has its own editor. They are told apart by full name, which
        // Site.Set accepts as an exact match.
        List<string> editors = site.Doc.DocumentNode.Descendants("input").Select(n => n.GetAttributeValue("name", "")).Where(n => n.EndsWith("$T_G_Amount")).ToList();
        Assert.Equal(2, editors.Count);
        // The first row's save link writes both editors. The parent's Total becomes 11 + 12 = 23.
        site.Set(editors[0], "11").Set(editors[1], "12").PostBack(site.Targets("lnkSaveRowChild")[0]);
        Assert.Equal(11m, Convert.ToDecimal(lines.Value(a, "Amount", "surfaceFieldValueDecimal")));
        Assert.Equal(12m, Convert.ToDecimal(lines.Value(b, "Amount", "surfaceFieldValueDecimal")));
        Assert.Equal(23m, Convert.ToDecimal(grid.Value(item, "Total", "surfaceFieldValueDecimal")));
    }

    [Fact]
    public void MainGridEditsInTheRowOrTheWholeGridAsItsOptionsSay()
    {
        // Each surface gets grid options that set only the edit type and allowEdit.
        Func<int, App> withEditType = type =>
        {
            App a = new App();
            a.Field(3, "Name", "isGrid=1");
            Db.Exec("INSERT INTO pal_SurfaceGridOptions (surfaceId, surfaceGridEditTypeId, allowEdit) VALUES (@0, @1, 1)", a.Id, type);
            return a;
        };
        App row = withEditType(2), grid = withEditType(3);
        long ann = row.Item(("Name", "surfaceFieldValueChar", "Ann")), x = grid.Item(("Name", "surfaceFieldValueChar", "X")), y = grid.Item(("Name", "surfaceFieldValueChar", "Y"));
        row.Item(("Name", "surfaceFieldValueChar", "Bea"));
        Site site = Site.SignedIn().Get(row.Page);

        site.PostBack(site.Targets("lnkEdit")[0]);
        Assert.Equal("Ann", Input(site, "T_G_Name"));
        site.Set("T_G_Name", "Anna").PostBack(site.Targets("lnkSaveRowChild")[0]);
        Assert.Equal("Anna", row.Value(ann, "Name"));
        Assert.Equal(new[] { "Anna", "Bea" }, Rows(site, "2"));

        site.Get(grid.Page).PostBack(site.Targets("lnkEdit")[0]);
        List<string> editors = site.Doc.DocumentNode.Descendants("input").Select(n => n.GetAttributeValue("name", "")).Where(n => n.EndsWith("$T_G_Name")).ToList();
        // Posting the second row's save link still saves both rows.
        site.Set(editors[0], "Cy").Set(editors[1], "Di").PostBack(site.Targets("lnkSaveRowChild")[1]);
        Assert.Equal("Cy|Di", grid.Value(x, "Name") + "|" + grid.Value(y, "Name"));
    }

    [Fact]
    public void CompareViewShowsChildItemsSideBySideAndOpensThem()
    {
        // A user row for the item link. The item's userLink then points at this user.
        long user = Db.Exec("INSERT INTO pal_User (name, surname, email, userType, customerCode, isActive) VALUES ('Sys', 'User', @0, 2, 'GLOB-1', 1)", "sys" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@x");
        App app = new App("isComparable=1, linkUser=1");
        app.Field(3, "Name", "isGrid=1");
        App child = Child(app, "Lines", "1,1,1,1,1", "isComparable=1");
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann")), other = app.Item(("Name", "surfaceFieldValueChar", "Bea"));
        Db.Exec("UPDATE pal_SurfaceItem SET userLink=@0 WHERE recId=@1", user, item);
        child.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", 4m));
        long b = child.Item(("ParentSurfaceItemId", "surfaceFieldValueNum", item), ("Amount", "surfaceFieldValueDecimal", 6m));
        Site site = Site.SignedIn().Get(child.Page).Get(app.Page);
        site.PostBack(site.Targets("lnkEdit")[0]);

        string x = app.Id + "_T_G_Lines";
        // The second compare pane's dropdown starts on the newest line (b), while the first pane
        // shows the older 4.00 line.
        Assert.Equal(b.ToString(), site.Doc.DocumentNode.Descendants("select").First(n => n.Id.EndsWith("ddlCompare2_" + x)).Descendants("option").First(o => o.Attributes.Contains("selected")).GetAttributeValue("value", ""));
        Assert.Contains("<dt>Amount</dt><dd>4.00</dd>", site.Html);
        Assert.Contains("<dt>Amount</dt><dd>6.00</dd>", site.Html);
        site.PostBack("btnGridViewChild_" + x);
        // In grid view the compare panel is no longer rendered.
        Assert.Null(site.Text("pnlSurfaceCompare_" + x));
        Assert.Equal(new[] { "4.00", "6.00" }, Rows(site, "1"));
        site.PostBack("btnCompareViewChild_" + x);
        // After switching back to compare view, pane 1's edit link opens the 4.00 line.
        site.PostBack("lnkEdit1_" + x);
        Assert.Equal("4.00", Input(site, "T_G_Amount"));

        site.Get(app.Page);
        // On the app's own form, the chain clones for self-compare, picks the other item in
        // ddlCompareSelf and opens it for editing.
        site.PostBack(site.Targets("lnkEdit")[0]).PostBack("lnkCloneSelf").Set("ddlCompareSelf", other.ToString()).PostBack("lnkEditSelf");
        Assert.Equal("Bea", Input(site, "T_G_Name"));
        site.Set("T_G_Name", "Bee").Click("btnSave");
        Assert.Equal(2, app.Count());
        // Saving edits the chosen item in place (the count stays 2). Its userLink stays 0, because
        // only the first item was linked.
        Assert.Equal("Bee|0", Db.Scalar("SELECT CONCAT_WS('|', T_G_Name, userLink) FROM qt_" + app.Name + " q JOIN pal_SurfaceItem i ON i.recId=q.itemId WHERE itemId=@0", other));
    }

    [Fact]
    public void LinkedUserIsChosenFromTheSystemUsers()
    {
        long user = Db.Exec("INSERT INTO pal_User (name, surname, email, userType, customerCode, isActive) VALUES ('Sys', 'User', @0, 2, 'GLOB-1', 1)", "sys" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@x");
        App app = new App("linkUser=1");
        app.Field(3, "Name", "isGrid=1");
        Site site = Site.SignedIn().Get(app.Page).Click("btnNewSurface");
        // The test expects the user it just inserted among the user-link options on the new-item
        // form.
        Assert.Contains(site.Doc.DocumentNode.Descendants("option"), o => o.GetAttributeValue("value", "") == user.ToString());

        site.Set("T_G_Name", "Ann").Set("ddUserLink", user.ToString()).Click("btnSave");

        Assert.Equal(user, Convert.ToInt64(Db.Scalar("SELECT userLink FROM pal_SurfaceItem WHERE recId=@0", app.LastItem())));
    }

    [Fact]
    public void GridLinksARowToAUserInItsModal()
    {
        long user = Db.Exec("INSERT INTO pal_User (name, surname, email, userType, customerCode, isActive) VALUES ('Sys', 'User', @0, 2, 'GLOB-1', 1)", "sys" + Guid.NewGuid().ToString("N").Substring(0, 6) + "@x");
        App app = new App("linkUser=1");
        app.Field(3, "Name", "isGrid=1");
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"));
        Site site = Site.SignedIn().Get(app.Page);

        // The link's postback page carries the script that opens the modal named after the
        // surface.
        site.PostBack("lnkUserLink");
        Assert.Contains("$('#modUserLinks" + app.Name + "').modal();", site.Html);
        site.Set("ddUser", user.ToString()).Click("btnSaveUserLink");

        Assert.Equal("The user link was saved.", site.Text("lblResult"));
        Assert.Equal(user, Convert.ToInt64(Db.Scalar("SELECT userLink FROM pal_SurfaceItem WHERE recId=@0", item)));
    }

    [Fact]
    public void DictatedButtonTogglesTheHeaderFlag()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        // These displays contain underscores, so they keep their exact names without the T_G_
        // prefix.
        app.Field(30, "PatientInformation_PatientDetails_Dictated", "isGrid=1");
        app.Field(30, "PatientProfileHeader_Dictated");
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"), ("PatientProfileHeader_Dictated", "surfaceFieldValueBool", false));
        Site site = Site.SignedIn().Get(app.Page);

        // Posting back the grid row's Dictated link sets the header flag on that item.
        site.PostBack(site.Targets("PatientInformation_PatientDetails_Dictated")[0]);

        Assert.True(Convert.ToBoolean(app.Value(item, "PatientProfileHeader_Dictated", "surfaceFieldValueBool")));
        Assert.Contains("btn-success", site.Doc.DocumentNode.Descendants("a").First(n => n.Id.EndsWith("PatientInformation_PatientDetails_Dictated")).GetAttributeValue("class", ""));
        site.Get(app.Page);
        // The button stays green on a fresh GET, so its class comes from the stored flag.
        Assert.Contains("btn-success", site.Doc.DocumentNode.Descendants("a").First(n => n.Id.EndsWith("PatientInformation_PatientDetails_Dictated")).GetAttributeValue("class", ""));
    }

    [Fact]
    public void SbfCandidateReportDownloadsAsPdf()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        app.Field(31, "ApplicantInformation_ApplicantInformation_SBFCandidateReport", "isGrid=1");
        app.Item(("Name", "surfaceFieldValueChar", "Ann"));
        Site site = Site.SignedIn().Get(app.Page);

        // Posting back the row's report link returns the file as the response body.
        site.PostBack(site.Targets("ApplicantInformation_ApplicantInformation_SBFCandidateReport")[0]);

        // Site keeps the body as text, which is enough to check that it starts with %PDF.
        Assert.StartsWith("%PDF", site.Html);
    }

    [Fact]
    public void WizardSavesTabByTabAndFinishes()
    {
        // isWizzard is used as the column is spelt.
        App app = new App("isWizzard=1");
        app.Field(3, "First", "isGrid=1");
        long tab = app.Field(1, "U", "", 0);
        // Builds a second tab, U, with group U_H holding the field. The field display carries its
        // full prefix, so it is named U_H_Second.
        app.Field(3, "U_H_Second", "", app.Field(2, "U_H", "", tab));
        Site site = Site.SignedIn().Get(app.Page).Click("btnNewSurface");
        Assert.NotNull(site.Text("li_fT"));
        Assert.Null(site.Text("li_fU"));
        // During the wizard only tab T is shown and there is no Save button.
        Assert.Null(site.Text("btnSave"));

        site.Set("T_G_First", "one").Click("btnWizardNext");
        Assert.Null(site.Text("li_fT"));
        Assert.NotNull(site.Text("li_fU"));
        // Next saves the item with the wizard marked as not completed and moves on to tab U.
        Assert.Equal(1, app.Count("isWizardCompleted=0"));

        site.Set("U_H_Second", "two").Click("btnWizardFinish");
        Assert.Equal(1, app.Count("isWizardCompleted=1"));
        Assert.Equal("two", app.Value(app.LastItem(), "U_H_Second"));
        Assert.Equal(new[] { "one" }, Rows(site, "2"));

        site.PostBack(site.Targets("lnkEdit")[0]);
        // Once the wizard is complete, editing shows all tabs and the plain Save button.
        Assert.NotNull(site.Text("li_fU"));
        Assert.NotNull(site.Text("btnSave"));
    }

    [Fact]
    public void PicklistShowsTheFieldItsValueMakesVisible()
    {
        long kinds = App.Lookups("Person", "Company");
        App app = new App();
        long kind = app.Field(6, "Kind", "isAutoPostback=1, lookupCategory=" + kinds);
        // The Visible action shows Company only when Kind's value matches the text in actionValue.
        app.Field(3, "Company", "actionType=1, action=" + Action("Visible") + ", actionSource=" + kind + ", actionValue='Company'");
        Site site = Site.SignedIn().Get(app.Page).Click("btnNewSurface");
        Assert.Null(site.Text("fldT_G_Company"));

        // Setting Kind and posting back with its full name acts as the field's auto postback.
        site.Set("T_G_Kind", App.Lookup("Company").ToString()).PostBack(site.Name("T_G_Kind"));

        Assert.NotNull(site.Text("fldT_G_Company"));
    }

    [Fact]
    public void BodyMapFieldSetsUpItsPartsFromTheStoredValue()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        app.Field(27, "Map", "controlledValue='33'");
        app.Item(("Name", "surfaceFieldValueChar", "Ann"), ("Map", "surfaceFieldValueChar", "head"));
        Site site = Site.SignedIn().Get(app.Page);

        site.PostBack(site.Targets("lnkEdit")[0]);

        // The edit form sets up the body map parts from the stored "head" value.
        Assert.Contains("SetupBodyParts('head','1');", site.Html);
    }
}
