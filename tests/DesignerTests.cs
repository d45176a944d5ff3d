/*
 * Drives the surface designer page through a signed-in Site session and checks both what it
 * renders and the rows it writes. Static helpers seed surfaces, fields, items, field data and
 * picklists straight into the database through Db, so each test starts from a known layout under a
 * fresh tag. Other helpers read the rendered HTML to find postback targets in table rows, option
 * lists, input values and selected options. A test usually opens a surface with Edit, acts through
 * Set, Check, Click and PostBack, and then compares messages and stored columns. Dialogs are
 * detected by the modal script text that the page emits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The surface designer on /pages/designer: surface apps, their fields, picklists and grid options, import and export.</summary>
public class DesignerTests
{
    private const string Designer = "/pages/designer";

    /// <summary>
    /// Each call yields d followed by eight lowercase hex characters, so the rows, generated form
    /// files and qt_App tables made under it do not clash with those of other tests or earlier
    /// runs.
    /// </summary>
    private static string Tag() { return "d" + Guid.NewGuid().ToString("N").Substring(0, 8); }

    /// <summary>A surface of SQL rows named by the tag (display "App tag"), with extra column values.</summary>
    private static long Surface(string tag, string set = "")
    {
        // The display gets a space and the name does not: tag d12345678 gives display App
        // d12345678 and name Appd12345678. The designer list shows the display, while the form
        // file and the surface app dropdowns use the name.
        long id = Db.Exec("INSERT INTO pal_Surface (surface, name, isActive, dateCreated) VALUES (@0, @1, 1, NOW())", "App " + tag, "App" + tag);
        // The optional set text is spliced into the SET clause as written, so it must hold
        // complete assignments such as isLinkedSurface=1.
        if (set != "") Db.Exec("UPDATE pal_Surface SET " + set + " WHERE recId=@0", id);
        return id;
    }

    private static long Field(long surface, int type, string name, long parent = 0, string set = "")
    {
        // The name fills both surfaceFieldName and surfaceFieldDisplay, and parent 0 stores a
        // field with no parent, as the tab in TabAndGroup has.
        long id = Db.Exec("INSERT INTO pal_SurfaceField (surfaceId, surfaceFieldTypeId, parentId, surfaceFieldName, surfaceFieldDisplay, isActive) VALUES (@0, @1, @2, @3, @3, 1)", surface, type, parent, name);
        if (set != "") Db.Exec("UPDATE pal_SurfaceField SET " + set + " WHERE recId=@0", id);
        return id;
    }

    /// <summary>The postback target of the link (id suffix) in the table row holding a cell with the text.</summary>
    private static string Link(Site site, string cellText, string suffix)
    {
        // Matches the first row that has a cell whose decoded, trimmed text equals cellText
        // exactly, and First throws when no row matches, which fails the test.
        var row = site.Doc.DocumentNode.SelectNodes("//tr").First(tr => tr.Elements("td").Any(td => System.Net.WebUtility.HtmlDecode(td.InnerText).Trim() == cellText));
        // Pulls the first argument of each __doPostBack call, whether its quote is written as
        // &#39; or as a literal quote. It keeps the one ending in $ plus the suffix, for example a
        // target ending in $lnkEdit for the suffix lnkEdit.
        return Regex.Matches(row.InnerHtml, @"__doPostBack\((?:&#39;|')([^'&]+)").Cast<Match>().Select(m => m.Groups[1].Value).First(t => t.EndsWith("$" + suffix));
    }

    /// <summary>The designer signed in, with the surface open for editing.</summary>
    private static Site Edit(string tag)
    {
        Site site = Site.SignedIn().Get(Designer);
        return site.PostBack(Link(site, "App " + tag, "lnkEdit"));
    }

    /// <summary>Sets an auto-postback field and posts back as its change does.</summary>
    private static Site Change(Site site, string suffix, params string[] value)
    {
        // site.Name gives the control's posted name, so the postback looks like that control's
        // change event. The value is params so that a multi-select list can take several values.
        return site.Set(suffix, value).PostBack(site.Name(suffix));
    }

    private static List<string> Options(Site site, string idSuffix)
    {
        // Matches the select by client id, whose parts are joined with underscores, and returns
        // the decoded option texts in page order, prompts included.
        return site.Doc.DocumentNode.Descendants("select").First(n => n.Id.EndsWith("_" + idSuffix)).Descendants("option").Select(o => System.Net.WebUtility.HtmlDecode(o.InnerText)).ToList();
    }

    private static string Input(Site site, string nameSuffix)
    {
        // Matches the input by its posted name, whose parts are joined with $, and returns an
        // empty string when the input has no value attribute.
        return site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$" + nameSuffix)).GetAttributeValue("value", "");
    }

    private static string Selected(Site site, string idSuffix)
    {
        // Returns the value of the first option that carries a selected attribute, or null when
        // none does.
        return site.Doc.DocumentNode.Descendants("select").First(n => n.Id.EndsWith("_" + idSuffix)).Descendants("option").Where(o => o.Attributes.Contains("selected")).Select(o => o.GetAttributeValue("value", "")).FirstOrDefault();
    }

    /// <summary>A tab "Main" holding a group "Main_G" on the surface; returns the group.</summary>
    private static long TabAndGroup(long surface)
    {
        // The inner Field call runs first, so the tab is inserted before its group. The group is
        // created as Main_G and only its display is then changed to G, so its name stays Main_G.
        return Field(surface, 2, "Main_G", Field(surface, 1, "Main"), "surfaceFieldDisplay='G'");
    }

    private static long Item(long surface, long field, string column, object value)
    {
        long item = Db.Exec("INSERT INTO pal_SurfaceItem (surfaceId, createdBy, dateCreated, isActive) VALUES (@0, 1, NOW(), 1)", surface);
        Value(item, field, column, value);
        return item;
    }

    private static void Value(long item, long field, string column, object value)
    {
        // Copies surfaceId and surfaceFieldName from the field row, so the value is stored under
        // the field's current name. The column argument picks the typed value column, such as
        // surfaceFieldValueChar or surfaceFieldLookupID. A field id that does not exist selects no
        // rows, so nothing is inserted.
        Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldLookupTypeId, surfaceLookupParentRecId, " + column
            + ") SELECT surfaceId, @0, recId, surfaceFieldName, 1, recId, @1 FROM pal_SurfaceField WHERE recId=@2", item, value, field);
    }

    private static long Lookups(string category, params string[] values)
    {
        long id = Db.Exec("INSERT INTO pal_SurfaceLookupCategory (lookupCategory, isActive) VALUES (@0, 1)", category);
        // Each value's sequence is its index, so North, South and East get 0, 1 and 2 and are
        // listed in that order.
        for (int i = 0; i < values.Length; i++)
            Db.Exec("INSERT INTO pal_SurfaceLookup (categoryId, display, sequence, isActive) VALUES (@0, @1, @2, 1)", id, values[i], i);
        return id;
    }

    /// <summary>The surface's generated form.</summary>
    private static string Form(string tag)
    {
        // The generated form is read from web/controls/surface, four folders above the test output
        // folder, under the surface name plus _form.ascx.
        return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web/controls/surface/App" + tag + "_form.ascx"));
    }

    private static object Col(string table, long id, string column)
    {
        return Db.Scalar("SELECT " + column + " FROM " + table + " WHERE recId=@0", id);
    }

    [Fact]
    public void NewSurfaceIsSavedListedAndItsNameRefusedTwice()
    {
        string tag = Tag();
        Site site = Site.SignedIn().Get(Designer).Click("btnNewSurface");
        // The stored name drops the space and the parentheses of the display, so Stock ( tag ) is
        // saved as Stock followed by the tag.
        site.Set("txtSurface", "Stock (" + tag + ")").Check("chkActive").Check("chkModal").Click("btnSave");

        Assert.Equal("your surface app was created successfully.", site.Text("lblResult"));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Surface WHERE name=@0 AND isActive=1 AND isModal=1", "Stock" + tag)));
        site.Click("btnCancel");
        Assert.Contains("Stock (" + tag + ")", site.Text("pnlSurfaceList"));

        // Stock, a space and the tag reduce to the same stored name, so this second save is
        // refused.
        site.Click("btnNewSurface").Set("txtSurface", "Stock " + tag).Click("btnSave");
        Assert.Equal("A surface app with this name already exists on the system", site.Text("lblResult"));
    }

    /// <summary>
    /// A new field through the field form: its type chosen first (the form follows it), then display text, parent and the
    /// other inputs ("suffix=value", or a checkbox's suffix to tick it).
    /// </summary>
    private static Site NewField(Site site, int type, string display, long parent = 0, params string[] inputs)
    {
        // The type is changed first through a postback because the form's inputs follow the chosen
        // type and would otherwise not be there to set.
        Change(site.Click("btnNewField"), "ddFieldTypes", type.ToString());
        site.Set("txtDisplay", display).Check("chkActiveField");
        foreach (string input in inputs)
            if (input.Contains("=")) site.Set(input.Split('=')[0], input.Substring(input.IndexOf('=') + 1));
            else site.Check(input);
        // The parent is set after the other inputs and only when it is positive; otherwise the
        // form's default parent stays in place.
        if (parent > 0) site.Set("ddParentFields", parent.ToString());
        return site.Click("btnSaveSurfaceField");
    }

    private static long FieldId(long surface, string name)
    {
        return Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_SurfaceField WHERE surfaceId=@0 AND surfaceFieldName=@1", surface, name));
    }

    [Fact]
    public void SurfaceMadeInTheDesignerOpensAsAnApp()
    {
        string tag = Tag();
        Site site = Site.SignedIn().Get(Designer).Click("btnNewSurface").Set("txtSurface", "Contacts " + tag).Check("chkActive").Click("btnSave");
        long surface = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Surface WHERE name=@0", "Contacts" + tag));
        NewField(site, 1, "Main");
        Assert.Equal("your surface field was created successfully.", site.Text("lblResultSurfaceField"));
        // A stored name joins the parent's name and the display with an underscore and drops
        // spaces, giving Main, then Main_Details, then Main_Details_FullName.
        NewField(site, 2, "Details", FieldId(surface, "Main"));
        NewField(site, 3, "Full Name", FieldId(surface, "Main_Details"), "chkGridActive");
        Assert.Equal("your surface field was created successfully.", site.Text("lblResultSurfaceField"));
        site.Click("btnCancelSurfaceField");
        Assert.Contains("Main_Details_FullName", site.Text("pnlSurfaceFields"));
        // Exactly one field-type label is expected, and it reads Text for the type 3 field.
        Assert.Equal(new[] { "Text" }, site.Doc.DocumentNode.Descendants("span").Where(n => n.Id.EndsWith("_lblFieldType")).Select(n => n.InnerText));

        long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, isActive) VALUES (@0, @0, 1)", tag);
        // A canvas row with moduleId 1 and entityId set to the surface makes /pages/ plus the tag
        // open the surface as an app whose inputs are named by field name.
        Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 1, @1, 1, 1)", canvas, surface);
        site.Get("/pages/" + tag).Click("btnNewSurface").Set("Main_Details_FullName", "Ann Lee").Click("btnSaveBack");
        Assert.Equal("Ann Lee", Db.Scalar("SELECT surfaceFieldValueChar FROM pal_SurfaceFieldData WHERE surfaceFieldID=@0", FieldId(surface, "Main_Details_FullName")));
        Assert.Contains("Ann Lee", site.Html);
    }

    [Fact]
    public void EditSavesTheSurfaceWithItsLinksAndRemoveDeactivatesIt()
    {
        string a = Tag(), b = Tag();
        long idA = Surface(a), idB = Surface(b);
        Site site = Edit(a);
        Assert.Equal("App " + a, Input(site, "txtSurface"));
        site.Check("chkIsLinkedSurface").PostBack(site.Name("chkIsLinkedSurface"));
        // The linked-surfaces list leaves out the surface being edited.
        Assert.DoesNotContain("App " + a, Options(site, "lstLinkedSurfaces"));
        site.Set("lstLinkedSurfaces", idB.ToString()).Click("btnSave");
        Assert.Equal("your changes were updated successfully.", site.Text("lblResult"));
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceLink WHERE surfaceId=@0 AND linkedSurfaceId=@1", idA, idB)));

        // Unticking and ticking again rebuilds the list, which must then preselect the link saved
        // above.
        site.Check("chkIsLinkedSurface", false).PostBack(site.Name("chkIsLinkedSurface"));
        site.Check("chkIsLinkedSurface").PostBack(site.Name("chkIsLinkedSurface"));
        Assert.Equal(idB.ToString(), Selected(site, "lstLinkedSurfaces"));

        // Removing a surface deactivates it rather than deleting its row.
        site.Get(Designer).PostBack(Link(site, "App " + b, "lnkRemove"));
        Assert.Equal("the selected Surface was deactivated successfully.", site.Text("lblResult"));
        Assert.False(Convert.ToBoolean(Col("pal_Surface", idB, "isActive")));
    }

    [Fact]
    public void ComparableSurfaceSavesItsColumnCountAndABadCountSavesNothing()
    {
        string a = Tag(), b = Tag();
        long id = Surface(a);
        Surface(b);
        Site site = Edit(a);
        Assert.Null(site.Text("divColumnCount"));
        site.Check("chkIsComparable").PostBack(site.Name("chkIsComparable"));
        // A non-numeric count sends the site to /error and leaves isComparable unset, so none of
        // that save is stored.
        site.Set("txtColumnCount", "three").Click("btnSave");
        Assert.Equal("/error", site.Url);
        Assert.False(Convert.ToBoolean(Col("pal_Surface", id, "isComparable")));

        site = Edit(a);
        site.Check("chkIsComparable").PostBack(site.Name("chkIsComparable"));
        site.Set("txtColumnCount", "3").Click("btnSave");
        Assert.Equal(3, Convert.ToInt32(Col("pal_Surface", id, "columnCount")));
        site = Edit(a);
        Assert.Equal("3", Input(site, "txtColumnCount"));
        // Editing another surface after cancelling must hide the count box again, so the
        // comparable state does not carry over from the previous surface.
        site.PostBack(Link(site.Click("btnCancel"), "App " + b, "lnkEdit"));
        Assert.Null(site.Text("divColumnCount"));
    }

    [Fact]
    public void LinkFiltersKeepTheChosenValuesOfALinkedSurface()
    {
        string a = Tag(), b = Tag();
        long idA = Surface(a, "isLinkedSurface=1"), idB = Surface(b);
        long region = Field(idB, 6, "Region", 0, "lookupCategory=" + Lookups("Regions", "North", "South", "East"));
        // The link starts with filterField 0 and an empty filterValue, so the filter dialog opens
        // with nothing chosen.
        long link = Db.Exec("INSERT INTO pal_SurfaceLink (surfaceId, linkedSurfaceId, filterField, filterValue) VALUES (@0, @1, 0, '')", idA, idB);
        Site site = Edit(a);
        site.PostBack(site.Targets("lnkLinkFilter")[0]);
        Assert.Contains("$('#modLinkFilters').modal();", site.Html);
        Assert.Contains("App " + b, site.Text("grdLinkFilters"));

        Change(site, "ddlLinkedFilterField", region.ToString());
        Assert.Equal(new[] { "North", "South", "East" }, Options(site, "lstLinkedFilterValue"));
        site.Set("lstLinkedFilterValue", "North", "East").Click("btnSaveLinkFilters");
        Assert.Equal(region, Convert.ToInt64(Col("pal_SurfaceLink", link, "filterField")));
        // The chosen values are stored quoted and comma-joined in list order, so North and East
        // become 'North','East'.
        Assert.Equal("'North','East'", Col("pal_SurfaceLink", link, "filterValue"));
    }

    [Fact]
    public void FieldListFiltersByTabThenGroup()
    {
        string tag = Tag();
        long id = Surface(tag), one = Field(id, 1, "One"), two = Field(id, 1, "Two"), b = Field(id, 2, "Two_B", two);
        Field(id, 3, "One_A_X", Field(id, 2, "One_A", one));
        Field(id, 3, "Two_B_Y", b);
        Site site = Edit(tag);
        Assert.Contains("One_A_X", site.Text("pnlSurfaceFields"));

        // Choosing tab Two limits the group list to that tab's groups after the prompt. The list
        // then shows Two_B but not the fields under it until that group is chosen.
        Change(site, "ddTabs", two.ToString());
        Assert.Equal(new[] { "groups..", "Two_B" }, Options(site, "ddGroups"));
        Assert.Contains("Two_B", site.Text("pnlSurfaceFields"));
        Assert.DoesNotContain("Two_B_Y", site.Text("pnlSurfaceFields"));
        Change(site, "ddGroups", b.ToString());
        Assert.Contains("Two_B_Y", site.Text("pnlSurfaceFields"));
        Assert.DoesNotContain("One_A_X", site.Text("pnlSurfaceFields"));
    }

    [Fact]
    public void FieldSaveRefusesEachBrokenRule()
    {
        string tag = Tag();
        long id = Surface(tag), group = TabAndGroup(id);
        Site site = Edit(tag);
        Func<string> result = () => site.Text("lblResultSurfaceField");
        // Each call posts a new field that breaks one rule, and the message it leaves is checked
        // before the next call.
        NewField(site, 3, "Name");
        Assert.Equal("Parent cannot be \"None\".", result());
        NewField(site, 3, "Name", group);
        // The first Name save succeeds as Main_G_Name, and the repeat is refused as a duplicate.
        NewField(site, 3, "Name", group);
        Assert.Equal("A surface field with this name already exists on this surface app.", result());
        // A 125-character display under Main_G_ gives a 132-character name, which is over the 128
        // limit.
        NewField(site, 3, new string('x', 125), group);
        Assert.StartsWith("The total surface field name cannot exceed 128 characters.", result());
        // A type 25 field is refused when it names a surface app but no field of that app is
        // chosen.
        NewField(site, 25, "Ref", group, "ddSurfaceApps=App" + tag);
        Assert.Equal("Please select a Surface Field.", result());
        // A grid field may not point at the surface it is being added to.
        NewField(site, 28, "Lines", group, "ddSurfaceApps=App" + tag);
        Assert.Equal("The surface app App" + tag + " cannot be added as a grid field to the surface app App" + tag + ".", result());
        // Only the seeded tab and group and the one accepted field exist, in insert order, so none
        // of the refused saves wrote a row.
        Assert.Equal(new[] { "Main", "Main_G", "Main_G_Name" }, Db.Scalar("SELECT GROUP_CONCAT(surfaceFieldName ORDER BY recId) FROM pal_SurfaceField WHERE surfaceId=@0", id).ToString().Split(','));
    }

    [Fact]
    public void EditedFieldKeepsItsSequenceAndTakesAnImageMapAndDeleteRemovesIt()
    {
        string tag = Tag();
        long id = Surface(tag), group = TabAndGroup(id);
        long field = Field(id, 27, "Main_G_Map", group, "surfaceFieldDisplay='Map', sequence=5, controlledValue='3'");
        Site site = Edit(tag);
        site.PostBack(Link(site, "Map", "lnkEditField"));
        Assert.Equal("Map", Input(site, "txtDisplay"));
        Assert.Equal("5", Selected(site, "ddSequence"));
        // Saving without an image is refused even though only the display changed.
        site.Set("txtDisplay", "Floor Plan").Click("btnSaveSurfaceField");
        Assert.Equal("Please upload an image.", site.Text("lblResultSurfaceField"));
        site.Attach("radImageMapUpload", "plan.png", new byte[] { 137, 80, 78, 71 }, "image/png").Click("btnSaveSurfaceField");
        Assert.Equal("your changes were updated successfully.", site.Text("lblResultSurfaceField"));
        // The name is rebuilt from the new display without spaces, sequence 5 is kept, and the
        // uploaded file name is stored as the placeholder.
        Assert.Equal("Main_G_FloorPlan|5|plan.png", Db.Scalar("SELECT CONCAT_WS('|', surfaceFieldName, sequence, placeholder) FROM pal_SurfaceField WHERE recId=@0", field));

        site.Click("btnNewField");
        // The form for a new field starts at sequence 0 rather than keeping the value of the field
        // just edited.
        Assert.Equal("0", Selected(site, "ddSequence"));
        site.Click("btnCancelSurfaceField").PostBack(Link(site, "Floor Plan", "lnkRemoveField"));
        Assert.Equal("the selected field was deleted successfully.", site.Text("lblResultSurfaceField"));
        // Unlike a surface, a removed field's row is deleted, and the regenerated form no longer
        // names it.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceField WHERE recId=@0", field)));
        Assert.DoesNotContain("FloorPlan", Form(tag));
    }

    [Fact]
    public void FieldTypeShowsItsOptionRowsAndModals()
    {
        string tag = Tag(), other = Tag();
        // A plain field on a second surface gives the type 25 field list something to offer.
        Field(Surface(other), 3, "Code");
        Surface(tag);
        Site site = Edit(tag).Click("btnNewField");
        Change(site, "ddFieldTypes", "6").Click("btnClosePicklist").Click("btnClosePicklist");
        Assert.Contains("select...", Options(site, "ddLookupCategory"));
        Assert.Single(Options(site, "ddModuleLookup"), "select...");
        site.PostBack(site.Targets("btnManagePicklists")[0]);
        Assert.Contains("$('#modLoookups').modal();", site.Html);
        Change(site, "ddFieldTypes", "28");
        // Each type change swaps the option rows shown: type 28 shows the surface app row and
        // hides the default date, which type 7 shows.
        Assert.NotNull(site.Text("surfaceApp"));
        Assert.Null(site.Text("dtDefaultDate"));
        Change(site, "ddFieldTypes", "7");
        Assert.NotNull(site.Text("dtDefaultDate"));
        Change(Change(site, "ddFieldTypes", "25"), "ddSurfaceApps", "App" + other);
        // Choosing another surface app lists that app's fields after the prompt, here its single
        // field Code.
        Assert.Equal(new[] { "Select Surface Field", "Code" }, Options(site, "ddSurfaceAppFields"));
        Change(Change(site, "ddFieldTypes", "27"), "ddControls", "3");
        Assert.NotNull(site.Text("controlsImageMapGroup"));
        Change(Change(site, "ddFieldTypes", "29"), "ddLabelSurface", "static");
        Assert.NotNull(site.Text("labelStaticGroup"));
        Change(site, "ddFieldTypes", "26").PostBack(site.Targets("btnMapFields")[0]);
        Assert.Contains("$('#modMapFields').modal();", site.Html);
        site.Click("btnClose");
    }

    [Fact]
    public void ActionListsFollowTheActionTypeAndAction()
    {
        string tag = Tag();
        long id = Surface(tag), group = TabAndGroup(id);
        Field(id, 7, "Main_G_Born", group);
        Site site = Edit(tag).Click("btnNewField");
        // Action type 1 lists actions such as Age, and choosing Age then offers the surface's
        // fields, Main_G_Born among them, as its source.
        Change(Change(site, "ddFieldTypes", "11"), "ddActionTypes", "1");
        Assert.Contains("Age", Options(site, "ddActions"));
        Change(site, "ddActions", Db.Scalar("SELECT recId FROM pal_SurfaceAction WHERE action='Age'").ToString());
        Assert.Contains("Main_G_Born", Options(site, "ddActionSource"));
        Change(site, "ddActionTypes", "2");
        Assert.NotNull(site.Text("actionValueGroup"));

        // Saving a type 5 field with action type 7 stores it as controlled.
        NewField(site, 5, "Total", group, "ddActionTypes=7");
        Assert.True(Convert.ToBoolean(Db.Scalar("SELECT isControlled FROM pal_SurfaceField WHERE surfaceId=@0 AND surfaceFieldName='Main_G_Total' AND actionType=7", id)));
    }

    [Fact]
    public void PicklistCategoriesAreAddedEditedDeletedAndTheirNameRefusedTwice()
    {
        string tag = Tag();
        Site site = Site.SignedIn().Get(Designer).Click("btnLookCat");
        Assert.Contains("$('#modLookupCategories').modal();", site.Html);
        // Controls inside the category dialog carry the surfaceLookupCategories1 prefix, followed
        // by $ in posted names and by _ in ids.
        Func<string> result = () => site.Text("surfaceLookupCategories1_lblResult");
        site.Click("surfaceLookupCategories1$btnNewCategory").Set("txtCategory", "Regions " + tag).Check("chkActiveCategory").Click("surfaceLookupCategories1$btnSave");
        Assert.Equal("your item was created successfully.", result());
        // Saving the same name a second time is refused, this time with the active box left
        // unticked.
        site.Click("surfaceLookupCategories1$btnCancel").Click("surfaceLookupCategories1$btnNewCategory").Set("txtCategory", "Regions " + tag).Click("surfaceLookupCategories1$btnSave");
        Assert.Equal("A item with this name already exists on the system", result());

        site.Click("surfaceLookupCategories1$btnCancel").PostBack(Link(site, "Regions " + tag, "lnkEdit"));
        site.Set("txtCategory", "Areas " + tag).Click("surfaceLookupCategories1$btnSave");
        Assert.Equal("your changes were updated successfully.", result());
        // Closing the category dialog returns to the picklist dialog, whose category list already
        // holds the new name.
        site.Click("btnCloseCategory");
        Assert.Contains("Areas " + tag, Options(site, "surfaceLookups1_ddLookupCategory"));
        Assert.Contains("$('#modLoookups').modal();", site.Html);

        site.Click("surfaceLookupCategories1$btnCancel").PostBack(Link(site, "Areas " + tag, "lnkRemove"));
        Assert.Equal("the selected item was deleted successfully.", result());
        // Removing deletes the category row, so no category name ending in the tag remains.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceLookupCategory WHERE lookupCategory LIKE @0", "%" + tag)));
    }

    [Fact]
    public void PicklistItemsOfACategoryAreAddedEditedAndDeleted()
    {
        string tag = Tag();
        long category = Lookups("Sizes " + tag), id = Surface(tag);
        Field(id, 6, "Main_G_Size", TabAndGroup(id), "lookupCategory=" + category);
        Site site = Edit(tag).Click("btnSave");
        // The category list is addressed by its full posted name because it sits inside
        // surfaceLookups1.
        Change(site, "surfaceLookups1$ddLookupCategory", category.ToString());
        site.Set("txtLookupDisplay", "Small").Set("txtLookupSequence", "2").Check("chkLookupActive").Click("btnSaveLookup");
        // The display, sequence and active flag are stored as entered: Small, 2 and 1.
        Assert.Equal("Small|2|1", Db.Scalar("SELECT CONCAT_WS('|', display, sequence, isActive) FROM pal_SurfaceLookup WHERE categoryId=@0", category));
        site.PostBack(Link(site, "Small", "lnkEditLookup")).Set("txtLookupDisplay", "Tiny").Click("btnSaveLookup");
        Assert.Equal("Tiny", Db.Scalar("SELECT GROUP_CONCAT(display) FROM pal_SurfaceLookup WHERE categoryId=@0", category));
        // Renaming an item rewrites the generated form, which now carries the new text.
        Assert.Contains("Text=\"Tiny\"", Form(tag));
        site.PostBack(Link(site, "Tiny", "lnkRemoveLookup"));
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_SurfaceLookup WHERE categoryId=@0", category)));
        site.Click("btnClosePicklist");
        Assert.Equal(Designer, site.Url);
    }

    [Fact]
    public void ADialogIsShownAgainAfterAPostFromInsideItAndClosedByItsCloseButton()
    {
        Site site = Site.SignedIn().Get(Designer);
        // hfModals holds the id of the open dialog, and a postback from inside the dialog must
        // keep that id so the page shows the dialog again.
        Change(site.Set("hfModals", "modLoookups"), "surfaceLookups1$ddLookupCategory", Lookups("Sizes " + Tag()).ToString());
        Assert.Equal("modLoookups", site.Doc.GetElementbyId("hfModals").GetAttributeValue("value", null));
        site.Click("btnClosePicklist");
        // The close button clears the field, so no dialog reopens on the next load.
        Assert.Equal("", site.Doc.GetElementbyId("hfModals").GetAttributeValue("value", ""));
    }

    [Fact]
    public void GridFieldGivesItsChildSurfaceTheParentLinkOnce()
    {
        string tag = Tag(), child = Tag();
        long id = Surface(tag), childId = Surface(child);
        TabAndGroup(childId);
        Site site = Edit(tag);
        NewField(site, 28, "Lines", TabAndGroup(id), "ddSurfaceApps=App" + child, "txtRowLimit=5");
        Assert.Equal("your surface field was created successfully.", site.Text("lblResultSurfaceField"));
        // Saving the grid field a second time must not add another parent link field to the child.
        site.Click("btnSaveSurfaceField");
        // The child holds exactly one ParentSurfaceItemId field, which is hidden and read-only and
        // names the parent's surface name as its relational surface.
        Assert.Equal("1|1|1|App" + tag, Db.Scalar("SELECT CONCAT_WS('|', COUNT(*), MIN(isHidden), MIN(isReadOnly), MIN(relationalSurface)) FROM pal_SurfaceField WHERE surfaceId=@0 AND surfaceFieldName='ParentSurfaceItemId'", childId));
        site.Click("btnCancelSurfaceField");
        Assert.Contains("Grid", site.Text("pnlSurfaceFields"));
    }

    [Fact]
    public void GridOptionsAreSavedForTheSurface()
    {
        string tag = Tag();
        long id = Surface(tag);
        TabAndGroup(id);
        Site site = Edit(tag);
        site.PostBack(site.Targets("btnGrid")[0]);
        Assert.Contains("$('#modGridOptions').modal();", site.Html);
        // Only the edit type, the remove access and the allow-remove box change, so allowEdit is
        // expected to stay 1.
        site.Set("ddSurfaceGridEditTypeId", "3").Set("ddRemoveAccessType", "4").Check("chkAllowRemove", false).Click("btnSaveGridOptions");
        Assert.Equal("the grid options were saved.", site.Text("surfaceGrids1_lblResult"));
        Assert.Equal("3|1|0|4", Db.Scalar("SELECT CONCAT_WS('|', surfaceGridEditTypeId, allowEdit, allowRemove, removeAccessType) FROM pal_SurfaceGridOptions WHERE surfaceId=@0", id));
        site.Click("btnCloseGridOptions");
    }

    [Fact]
    public void PreviewShowsTheGeneratedGridInTheModal()
    {
        string tag = Tag();
        long id = Surface(tag);
        // isGrid=1 makes the field a grid column, so its value shows in the preview.
        Item(id, Field(id, 3, "Main_G_Name", TabAndGroup(id), "isGrid=1"), "surfaceFieldValueChar", "Zed " + tag);
        Site site = Edit(tag);
        site.PostBack(site.Targets("lnkPreview")[0]);
        Assert.Contains("$('#modPreview').modal();", site.Html);
        Assert.Contains("Zed " + tag, site.Doc.GetElementbyId("modPreview").InnerText);
    }

    [Fact]
    public void ExportedDataImportsBackAsNewItems()
    {
        string tag = Tag();
        long id = Surface(tag), group = TabAndGroup(id);
        long name = Field(id, 3, "Main_G_Name", group), count = Field(id, 4, "Main_G_Count", group), born = Field(id, 7, "Main_G_Born", group);
        long size = Field(id, 6, "Main_G_Size", group, "lookupCategory=" + Lookups("Sizes", "Small", "Large"));
        long item = Item(id, name, "surfaceFieldValueChar", "Ann");
        Value(item, count, "surfaceFieldValueNum", 7);
        Value(item, born, "surfaceFieldValueDate", new DateTime(1985, 3, 14));
        // The Sizes category name carries no tag, so other runs leave more rows displayed as
        // Large, and MAX picks the one just inserted.
        Value(item, size, "surfaceFieldLookupID", Db.Scalar("SELECT MAX(recId) FROM pal_SurfaceLookup WHERE display='Large'"));
        // The import below reads the workbook that the export leaves at this path, which is named
        // by the surface name.
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../web/upload/temp/App" + tag + ".xlsx");
        Site site = Edit(tag).Click("btnSave");
        site.PostBack(site.Targets("lnkExportTemplate")[0]);
        // Both exports answer with an xlsx workbook, which is a zip package and so starts with PK.
        Assert.StartsWith("PK", site.Html);
        site = Edit(tag);
        site.PostBack(site.Targets("lnkExport")[0]);
        Assert.StartsWith("PK", site.Html);

        // Uploading the exported data adds it as a new item rather than updating the original one.
        site = Edit(tag).Attach("radDataUpload", "data.xlsx", File.ReadAllBytes(file), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        site.PostBack(site.Targets("lnkUpload")[0]);
        Assert.Equal("Data imported sucessfully.", site.Text("lblResultExport"));
        // The seeded item and the imported one carry the same four values, each read as name,
        // count, date and picklist display.
        Assert.Equal(new[] { "Ann|7|1985/03/14|Large", "Ann|7|1985/03/14|Large" }, new[] { Row(tag, 0), Row(tag, 1) });
    }

    private static string Row(string tag, int index)
    {
        // Reads one row of the generated qt_App plus tag table in itemId order, so index 0 is the
        // seeded item and index 1 the imported one.
        return Convert.ToString(Db.Scalar("SELECT CONCAT_WS('|', Main_G_Name, Main_G_Count, Main_G_Born, Main_G_Size) FROM qt_App" + tag + " ORDER BY itemId LIMIT 1 OFFSET " + index));
    }

    [Fact]
    public void SurfaceSaveActionHandsTheSavedItemToTheJobCards()
    {
        string tag = Tag();
        long id = Surface(tag);
        Field(id, 3, "Main_G_name", TabAndGroup(id));
        Site site = Edit(tag);
        site.Check("chkActive").Check("chkCustomActionOnSave").Click("btnSave");
        // Ticking the on-save custom action stores the id of the action named Surface Save on the
        // surface.
        Assert.Equal(Db.Scalar("SELECT recId FROM pal_SurfaceAction WHERE action='Surface Save'"), Col("pal_Surface", id, "surfaceActionId"));

        long canvas = Db.Exec("INSERT INTO pal_Canvas (name, display, isActive) VALUES (@0, @0, 1)", tag);
        Db.Exec("INSERT INTO pal_CanvasMetaData (canvasId, moduleId, entityId, sequence, isActive) VALUES (@0, 1, @1, 1, 1)", canvas, id);
        // Saving an item on the surface's canvas then lands on the job cards page, with the task
        // name filled from the saved Main_G_name value.
        site.Get("/pages/" + tag).Click("btnNewSurface").Set("Main_G_name", "Fix the pump").Click("btnSave");
        Assert.Equal("/pages/jobcards", site.Url);
        Assert.Equal("Fix the pump", Input(site, "txtTaskName"));
    }
}
