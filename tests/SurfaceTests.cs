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
    private class App
    {
        public readonly long Id, Group;
        public readonly string Name = "s" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly Dictionary<string, long> Fields = new Dictionary<string, long>();
        public string Page { get { return "/pages/" + Name; } }

        public App(string set = "")
        {
            Id = Db.Exec("INSERT INTO pal_Surface (surface, name, isActive) VALUES (@0, @1, 1)", "App " + Name, Name);
            if (set != "") Db.Exec("UPDATE pal_Surface SET " + set + " WHERE recId=@0", Id);
            Group = Field(2, "G", "", Field(1, "T", "", 0));
            long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, isActive) VALUES (@0, @0, 1)", Name);
            Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 1, @1, 1, 1)", canvas, Id);
        }

        /// <summary>A field (in group G unless a parent is given) with extra column values (SQL assignments).</summary>
        public long Field(int type, string display, string set = "", long parent = -1)
        {
            string name = type == 1 ? display : type == 2 ? "T_" + display : display == "ParentSurfaceItemId" ? display : "T_G_" + display;
            long id = Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, parentId, surfaceFieldName, surfaceFieldDisplay, sequence, isActive) VALUES (@0, @1, @2, @3, @4, @5, 1)",
                Id, type, parent < 0 ? Group : parent, name, display, Fields.Count + 1);
            if (set != "") Db.Exec("UPDATE pal_SurfaceField SET " + set + " WHERE recId=@0", id);
            Fields[display] = id;
            return id;
        }

        /// <summary>A lookup category with its values; returns the category id.</summary>
        public static long Lookups(params string[] values)
        {
            long category = Db.Exec("INSERT INTO pal_SurfaceLookupCategory (lookupCategory, isActive) VALUES ('c', 1)");
            for (int i = 0; i < values.Length; i++)
                Db.Exec("INSERT INTO pal_SurfaceLookup (categoryId, display, sequence, wantsReason, isActive) VALUES (@0, @1, @2, @3, 1)", category, values[i].TrimEnd('?'), i, values[i].EndsWith("?"));
            return category;
        }

        public static long Lookup(string display)
        {
            return Convert.ToInt64(Db.Scalar("SELECT MAX(recId) FROM pal_SurfaceLookup WHERE display=@0", display));
        }

        /// <summary>An item with values given as field display, value column, value.</summary>
        public long Item(params (string field, string column, object value)[] values)
        {
            long item = Db.Exec("INSERT INTO pal_SurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES (@0, 1, NOW(), 1)", Id);
            foreach (var v in values)
                Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldLookupTypeId, " + v.column + ") VALUES (@0, @1, @2, @3, 1, @4)",
                    Id, item, Fields[v.field], v.field == "ParentSurfaceItemId" ? v.field : "T_G_" + v.field, v.value);
            return item;
        }

        public object Value(long item, string field, string column = "surfaceFieldValueChar")
        {
            return Db.Scalar("SELECT " + column + " FROM pal_SurfaceFieldData WHERE surfaceItemId=@0 AND surfaceFieldID=@1 ORDER BY recId DESC LIMIT 1", item, Fields[field]);
        }

        public long LastItem()
        {
            return Convert.ToInt64(Db.Scalar("SELECT MAX(recId) FROM pal_SurfaceItem WHERE surfaceId=@0", Id));
        }

        public long Count(string where = "1=1")
        {
            return Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceItem WHERE surfaceId=@0 AND " + where, Id));
        }
    }

    private static List<string> Rows(Site site, string column)
    {
        return site.Doc.DocumentNode.SelectNodes("//table//tr/td[" + column + "]")?.Select(n => System.Net.WebUtility.HtmlDecode(n.InnerText).Trim()).ToList() ?? new List<string>();
    }

    [Fact]
    public void GridListsItemsInPagesWithSearchAndColumnFilters()
    {
        long status = App.Lookups("Open", "Closed");
        App app = new App();
        app.Field(3, "Name", "isGrid=1, isFilter=1");
        app.Field(6, "Status", "isGrid=1, isFilter=1, lookupCategory=" + status);
        for (int i = 1; i <= 12; i++)
            app.Item(("Name", "surfaceFieldValueChar", "Person " + i), ("Status", "surfaceFieldLookupID", App.Lookup(i % 3 == 0 ? "Closed" : "Open")));
        Site site = Site.SignedIn().Get(app.Page);

        Assert.Equal("page 1 of 2 (12 items)", site.Text("lblSurfacePage"));
        Assert.Equal(10, Rows(site, "2").Count);
        site.PostBack("lnkPageNext");
        Assert.Equal(new[] { "Person 11", "Person 12" }, Rows(site, "2"));

        site.Set("txbSearchSurface", "Person 1").Click("btnSearchSurface");
        Assert.Equal(new[] { "Person 1", "Person 10", "Person 11", "Person 12" }, Rows(site, "2"));
        Assert.Contains("Closed", site.Doc.GetElementbyId(site.Doc.DocumentNode.Descendants("select").First(n => n.Id.EndsWith("colFilter_T_G_Status")).Id).InnerText);

        site.Set("txbSearchSurface", "").Set("colFilter_T_G_Status", "Closed").Click("btnFilterSurface");
        Assert.Equal(new[] { "Person 3", "Person 6", "Person 9", "Person 12" }, Rows(site, "2"));
        Assert.Equal(new[] { "Closed", "Closed", "Closed", "Closed" }, Rows(site, "3"));
    }

    [Fact]
    public void NewItemIsSavedFromEveryFieldTypeAndListed()
    {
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
        app.Field(29, "Note", "relationalSurface='static', relationalValues='Fixed text'");
        Site site = Site.SignedIn().Get(app.Page).Click("btnNewSurface");
        Assert.Equal("Fixed text", site.Text("lblT_G_NoteValue"));

        site.Click("btnSaveBack");
        Assert.Equal("please complete the required fields.", site.Text("lblResult"));
        Assert.Equal(0, app.Count());

        long blue = App.Lookup("Blue");
        site.Set("T_G_Name", "Ann").Set("T_G_Count", "7").Set("T_G_Price", "12.5").Set("T_G_Born", "14/03/1985")
            .Set("T_G_Size", App.Lookup("Large").ToString()).Set("T_G_Colour", App.Lookup("Red").ToString()).Set("T_G_Sizes", App.Lookup("Small").ToString(), App.Lookup("Large").ToString())
            .Check("T_G_Colours_" + blue).Set("T_G_Colours_" + blue + "Text", "navy").Check("T_G_Member").Set("T_G_Address1", "1 Main Rd").Set("T_G_Address3", "Cape Town").Set("T_G_Code", "AB12")
            .Attach("T_G_PhotoUpload", "me.png", new byte[] { 137, 80, 78, 71 }, "image/png").Click("btnSaveBack");

        long item = app.LastItem();
        Assert.Equal(new[] { "Ann", "7" }, Rows(site, "2").Concat(Rows(site, "3")));
        Assert.Equal(7, Convert.ToInt32(app.Value(item, "Count", "surfaceFieldValueNum")));
        Assert.Equal(12.5m, Convert.ToDecimal(app.Value(item, "Price", "surfaceFieldValueDecimal")));
        Assert.Equal(new DateTime(1985, 3, 14), Convert.ToDateTime(app.Value(item, "Born", "surfaceFieldValueDate")));
        Assert.Equal(App.Lookup("Large"), Convert.ToInt64(app.Value(item, "Size", "surfaceFieldLookupID")));
        Assert.Equal(App.Lookup("Red"), Convert.ToInt64(app.Value(item, "Colour", "surfaceFieldLookupID")));
        Assert.Equal(App.Lookup("Small") + "," + App.Lookup("Large"), app.Value(item, "Sizes"));
        Assert.Equal(blue + "~R~navy", app.Value(item, "Colours"));
        Assert.True(Convert.ToBoolean(app.Value(item, "Member", "surfaceFieldValueBool")));
        Assert.Equal("|1|1 Main Rd~|~|2|~|~|3|Cape Town~|~|4|~|~|5|", app.Value(item, "Address"));
        Assert.Equal("AB12", app.Value(item, "Code"));
        Assert.Equal(item + "_me.png", app.Value(item, "Photo"));
        Assert.Equal("Large, Small", Db.Scalar("SELECT CONCAT(T_G_Size, ', ', T_G_Sizes) FROM qt_" + app.Name + " WHERE itemId=@0", item).ToString().Replace("Small, Large", "Small"));
    }

    [Fact]
    public void EditOpensTheItemInTheFormAndSavesTheChange()
    {
        App app = new App();
        app.Field(3, "Name", "isGrid=1");
        app.Field(5, "Price", "isGrid=1");
        long item = app.Item(("Name", "surfaceFieldValueChar", "Ann"), ("Price", "surfaceFieldValueDecimal", 3.5m));
        Site site = Site.SignedIn().Get(app.Page);

        site.PostBack(site.Targets("lnkEdit")[0]);
        Assert.Equal("Ann", site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$T_G_Name")).GetAttributeValue("value", ""));
        Assert.Equal("3.50", site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$T_G_Price")).GetAttributeValue("value", ""));

        site.Set("T_G_Name", "Anna").Click("btnSave");
        Assert.Equal("your item was saved successfully.", site.Text("lblResult"));
        Assert.Equal("Anna", app.Value(item, "Name"));
        Assert.Equal(1, app.Count());

        site.PostBack("lnkBack");
        Assert.Equal(new[] { "Anna" }, Rows(site, "2"));
    }
}
