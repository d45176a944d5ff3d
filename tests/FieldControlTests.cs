/*
 * Integration tests that drive a signed-in browser session (Site) against the running app and
 * check both the rendered page and the database rows. Each test builds a Form, which is a surface
 * with a grid Name field and a ControlLinker field F whose controlledValue picks the control's
 * module, plus one item. It seeds rows straight into pal_ tables through Db, opens the item
 * through the grid's edit link, and then posts back, clicks or sets inputs. Seeding helpers return
 * the new ids, and reading helpers turn the page back into short strings that are compared with
 * expected ones. Random six-character tags keep seeded names distinct from rows other tests leave
 * in the shared tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xunit;

/// <summary>
/// The controls a surface form places for its ControlLinker fields (gallery, notes, diagnosis, medical history, practice
/// extras, subjectives, symptoms, procedure booking, body map, calendar) and the form's field notes: each test sets up a
/// surface (tab T, group G) with the field, opens an item in the form and works the control.
/// </summary>
public class FieldControlTests
{
    /// <summary>
    /// PNG bytes used as upload content wherever the server must accept a real image; the raw byte
    /// arrays elsewhere stand in for non-image files.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR4nGO4GeyPFTEMLQkAKHNeweEut6YAAAAASUVORK5CYII=");

    /// <summary>A surface with a Name field and a ControlLinker field F placing the module's control, and an item "Ann" of it.</summary>
    private class Form
    {
        /// <summary>
        /// Every Form owns its own SurfaceTests.App, and Fields, Item, Page, Id and Name are all
        /// read from it.
        /// </summary>
        public readonly SurfaceTests.App App = new SurfaceTests.App();
        public readonly long Item;

        /// <summary>
        /// The module number goes into controlledValue, and fieldSet is appended after a comma; for
        /// example, Form(90, "alternateView=1") gives "controlledValue='90', alternateView=1".
        /// </summary>
        public Form(int module, string fieldSet = "")
        {
            // Name is shown in the grid (isGrid=1), which gives the grid a row with the edit link
            // that Open posts back.
            App.Field(3, "Name", "isGrid=1");
            App.Field(27, "F", "controlledValue='" + module + "'" + (fieldSet == "" ? "" : ", " + fieldSet));
            // The item's only stored value is Name "Ann", written to the char value column.
            Item = App.Item(("Name", "surfaceFieldValueChar", "Ann"));
        }

        /// <summary>Opens the item in the form (from the grid's edit link).</summary>
        public Site Open()
        {
            // Open takes the first lnkEdit target on the grid page, which is the row of the item
            // made in the constructor.
            Site site = Site.SignedIn().Get(App.Page);
            return site.PostBack(site.Targets("lnkEdit")[0]);
        }

        /// <summary>
        /// This is the id of field F; the server stores it as fieldName on the gallery attachments
        /// and notes it writes, as the tests below assert.
        /// </summary>
        public long Field { get { return App.Fields["F"]; } }
    }

    private static int Count(Site site, string text)
    {
        // Counts literal occurrences in the raw HTML; Regex.Escape makes quotes and dots match as
        // plain text.
        return System.Text.RegularExpressions.Regex.Matches(site.Html, System.Text.RegularExpressions.Regex.Escape(text)).Count;
    }

    private static long Image(long item, string display, bool primary = false)
    {
        // Writes only a gallery attachment row (moduleId 5, typeId 2, empty fieldName, folder
        // imageGallery/<item>, fileName display + ".png") and returns its id; no file is put on
        // disk, so callers check markup only. For example, Image(7, "front") records front.png in
        // imageGallery/7.
        return Db.Exec("INSERT INTO pal_Attachment (moduleId, entityId, folderName, fieldName, display, fileName, typeId, isActive, isPrimary) VALUES (5, @0, @1, '', @2, @3, 2, 1, @4)",
            item, "imageGallery/" + item, display, display + ".png", primary);
    }

    [Fact]
    public void GalleryShowsTheItemsImagesAsThumbnailsAndThreeInTheAlternateView()
    {
        Form form = new Form(90);
        Image(form.Item, "front");
        Image(form.Item, "back");
        Site site = form.Open();

        // The gallery title shows the field's own name.
        Assert.Equal("F", site.Text("lblGalleryTitle"));
        // Thumbnails are served from /upload/<folder>/thumb/<fileName>, and the display text is
        // used as alt.
        Assert.Contains("<img class=\"img-responsive\" src=\"/upload/imageGallery/" + form.Item + "/thumb/front.png\" alt=\"front\">", site.Html);
        // The full-size image path sits under /image/ in the data-image attribute.
        Assert.Contains("data-image=\"/upload/imageGallery/" + form.Item + "/image/back.png\"", site.Html);

        Form small = new Form(90, "alternateView=1");
        for (int i = 0; i < 4; i++) Image(small.Item, "p" + i);
        // Four images are seeded, but with alternateView=1 only three palette-gallery blocks are
        // expected.
        Assert.Equal(3, Count(small.Open(), "class=\"palette-gallery\""));
    }

    [Fact]
    public void AddImageOpensTheDialogAndListsTheItemsAttachments()
    {
        Form form = new Form(90);
        Image(form.Item, "existing");
        Site site = form.Open().PostBack("btnAddGalleryImage");

        // The postback renders a script that opens the gallery dialog.
        Assert.Contains(".modSurfaceImageGallery').modal();", site.Html);
        // The dialog's attachment list holds the images already stored for the item.
        Assert.Contains("existing", site.Doc.DocumentNode.SelectSingleNode("//ul[contains(@class,'attachments')]").InnerText);
    }

    [Fact]
    public void UploadedImageIsSavedWithItsResizedCopyAndThumbnailAndShown()
    {
        Form form = new Form(90);
        Site site = form.Open().PostBack("btnAddGalleryImage");
        // Description, primary flag and file are set on the dialog before a single save.
        site.Set("txtImageDescription", "Scan").Check("chkPrimaryImage").Attach("radUploadSurfaceImageGallery", "scan.png", Png, "image/png").Click("btnSaveGalleryImage");

        // Display comes from the description, isPrimary is 1, the folder is keyed by the item, and
        // fieldName is F's id; the query reads the first matching row.
        Assert.Equal("Scan|1|imageGallery/" + form.Item + "|" + form.Field, Db.Scalar("SELECT CONCAT(display, '|', isPrimary, '|', folderName, '|', fieldName) FROM pal_Attachment WHERE moduleId=5 AND entityId=@0", form.Item));
        string file = Convert.ToString(Db.Scalar("SELECT fileName FROM pal_Attachment WHERE moduleId=5 AND entityId=@0", form.Item));
        // The stored file name starts with the item id and an underscore, not with the uploaded
        // name.
        Assert.StartsWith(form.Item + "_", file);
        // Both the resized copy and the thumbnail must be reachable over HTTP at Site.Root.
        using (HttpClient http = new HttpClient())
            foreach (string folder in new[] { "image", "thumb" })
                Assert.True(http.GetAsync(Site.Root + "/upload/imageGallery/" + form.Item + "/" + folder + "/" + file).Result.IsSuccessStatusCode, folder);
        Assert.Contains("/thumb/" + file, site.Html);
        // After the save, the dialog is closed by the hide script.
        Assert.Contains("modSurfaceImageGallery').modal('hide')", site.Html);
    }

    [Fact]
    public void GalleryRefusesAFileThatIsNoImage()
    {
        Form form = new Form(90);
        Site site = form.Open().PostBack("btnAddGalleryImage");
        site.Attach("radUploadSurfaceImageGallery", "notes.txt", new byte[] { 65, 66 }, "text/plain").Click("btnSaveGalleryImage");

        // A non-image upload ends on the /error page.
        Assert.Equal("/error", site.Url);
        // No attachment row is left behind for the refused file.
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_Attachment WHERE moduleId=5 AND entityId=@0", form.Item)));
    }

    [Fact]
    public void GalleryImageIsMadePrimaryAndDeleted()
    {
        Form form = new Form(90);
        long front = Image(form.Item, "front", true), back = Image(form.Item, "back");
        // An image button posts back click coordinates, so ClickAt sends a point inside the image
        // for the back picture.
        Site site = form.Open().ClickAt("imgBtn" + back, 3, 3);

        // Ordered by recId, front comes first; "0,1" means front lost its primary flag when back
        // gained it.
        Assert.Equal("0,1", Db.Scalar("SELECT GROUP_CONCAT(isPrimary ORDER BY recId) FROM pal_Attachment WHERE entityId=@0 AND moduleId=5", form.Item));
        site.PostBack("lnkDelete" + front);
        // The query counts all rows, active or not, so front's row must be gone entirely and only
        // back's recId remains.
        Assert.Equal(back.ToString(), Convert.ToString(Db.Scalar("SELECT GROUP_CONCAT(recId) FROM pal_Attachment WHERE entityId=@0 AND moduleId=5", form.Item)));
        Assert.DoesNotContain("front.png", site.Html);
        Assert.Contains("/thumb/back.png", site.Html);
    }

    private static long Note(long item, long field, string caption, string saved)
    {
        // Writes a note (moduleId 1, typeId 1, saved by user 1) on the field whose id is given as
        // fieldName, with dateSaved parsed from the text, and returns its id.
        return Db.Exec("INSERT INTO pal_Note (moduleId, entityId, typeId, fieldName, title, caption, isActive, userIdSaved, dateSaved) VALUES (1, @0, 1, @1, 'Surface Item Note', @2, 1, 1, @3)",
            item, field.ToString(), caption, DateTime.Parse(saved));
    }

    private static string Notes(Site site)
    {
        // Joins the trimmed body text of each surface-note panel with "|"; SelectNodes gives null
        // when nothing matches, so a form with no notes yields "".
        return string.Join("|", site.Doc.DocumentNode.SelectNodes("//div[contains(@class,'surface-note')]/div[@class='panel-body']")?.Select(n => n.InnerText.Trim()) ?? new string[0]);
    }

    [Fact]
    public void NotesListTheFieldsNotesNewestFirstAndThreeInTheAlternateView()
    {
        Form form = new Form(91);
        Note(form.Item, form.Field, "first", "2024-01-01");
        Note(form.Item, form.Field, "second", "2024-02-01");
        // A note on the Name field must stay out of F's list.
        Note(form.Item, form.App.Fields["Name"], "other field", "2024-03-01");
        Site site = form.Open();

        Assert.Equal("F", site.Text("lblNoteTitle"));
        // Notes are listed by dateSaved, newest first.
        Assert.Equal("second|first", Notes(site));

        Form small = new Form(91, "alternateView=1");
        // Notes n1 to n4 get rising dates; the alternate view shows the newest three, so the
        // expected result is "n4|n3|n2".
        for (int i = 1; i <= 4; i++) Note(small.Item, small.Field, "n" + i, "2024-01-0" + i);
        Assert.Equal("n4|n3|n2", Notes(small.Open()));
    }

    [Fact]
    public void NewNoteOpensTheDialogAndIsSavedAndCancelClosesIt()
    {
        Form form = new Form(91);
        Site site = form.Open().PostBack("btnNew");
        // btnNew renders the script that opens the note dialog.
        Assert.Contains(".modSurfaceNote').modal();", site.Html);

        site.Set("radSurfaceNote", "<p>Knee better</p>").Click("btnSaveSurfaceNote");
        // The caption keeps its HTML, fieldName is F's id, and moduleId and typeId are both 1.
        Assert.Equal("<p>Knee better</p>|" + form.Field + "|1|1", Db.Scalar("SELECT CONCAT(caption, '|', fieldName, '|', moduleId, '|', typeId) FROM pal_Note WHERE entityId=@0", form.Item));
        // The list shows the note as text, since InnerText drops the paragraph tags.
        Assert.Equal("Knee better", Notes(site));
        Assert.Contains(".modSurfaceNote').modal('hide')", site.Html);

        site.Click("btnCancelSurfaceNote");
        // Cancel toggles the dialog instead of hiding it.
        Assert.Contains(".modSurfaceNote').modal('toggle');", site.Html);
    }

    [Fact]
    public void EditedNoteIsSavedAndShowsItsEditor()
    {
        Form form = new Form(91);
        long note = Note(form.Item, form.Field, "<p>old</p>", "2024-01-01");
        // On the opened item, lnkEdit is the note's own edit link.
        Site site = form.Open().PostBack("lnkEdit");
        // The editor is the textarea whose post name ends with $radSurfaceNote; decoding its inner
        // HTML gives back the stored caption.
        Assert.Equal("<p>old</p>", System.Net.WebUtility.HtmlDecode(site.Doc.DocumentNode.Descendants("textarea").First(n => n.GetAttributeValue("name", "").EndsWith("$radSurfaceNote")).InnerHtml));

        site.Set("radSurfaceNote", "<p>new</p>").Click("btnSaveSurfaceNote");
        // The edit updates the same recId and records userIdUpdated 1.
        Assert.Equal("<p>new</p>|1", Db.Scalar("SELECT CONCAT(caption, '|', userIdUpdated) FROM pal_Note WHERE recId=@0", note));
        Assert.Equal("new", Notes(site));
        // The edit header label appears after the save.
        Assert.NotNull(site.Text("lblNoteHeaderEdit"));
    }

    [Fact]
    public void FilesAttachedToANewNoteAreAllLinkedToItAndListed()
    {
        Form form = new Form(91);
        Site site = form.Open().PostBack("btnNew");
        // Two files, one image and one text, are attached to the same new note before one save.
        site.Set("radSurfaceNote", "<p>scans</p>").Attach("radUploadSurfaceNotes", "xray.png", Png, "image/png").Attach("radUploadSurfaceNotes", "report.txt", new byte[] { 65 }, "text/plain")
            .Click("btnSaveSurfaceNote");

        long note = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Note WHERE entityId=@0", form.Item));
        // Note attachments use moduleId 12 with the note id as entityId; display is the name
        // without its extension, the image gets typeId 1, the text file typeId 2, and both go in
        // surface/<item>.
        Assert.Equal("1:xray:surface/" + form.Item + "|2:report:surface/" + form.Item, Db.Scalar("SELECT GROUP_CONCAT(CONCAT(typeId, ':', display, ':', folderName) ORDER BY recId SEPARATOR '|') FROM pal_Attachment WHERE moduleId=12 AND entityId=@0", note));
        string image = Convert.ToString(Db.Scalar("SELECT fileName FROM pal_Attachment WHERE moduleId=12 AND entityId=@0 AND typeId=1", note));
        using (HttpClient http = new HttpClient())
            Assert.True(http.GetAsync(Site.Root + "/upload/surface/" + form.Item + "/thumb/" + image).Result.IsSuccessStatusCode);
        Assert.Contains("/upload/surface/" + form.Item + "/image/" + image, site.Html);
        // The text file is listed as a link by its display name.
        Assert.Contains("report</a>", site.Html);
    }

    [Fact]
    public void NoteFileNamesAreShownAsTextAndANameWithoutExtensionIsKept()
    {
        Form form = new Form(91);
        Site site = form.Open().PostBack("btnNew");
        // One name carries angle brackets and the other has no extension and no content type.
        site.Set("radSurfaceNote", "<p>files</p>").Attach("radUploadSurfaceNotes", "a<b>c.txt", new byte[] { 65 }, "text/plain").Attach("radUploadSurfaceNotes", "README", new byte[] { 66 })
            .Click("btnSaveSurfaceNote");

        long note = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_Note WHERE entityId=@0", form.Item));
        // Display is stored raw: "a<b>c.txt" loses only its extension, and "README" is kept whole.
        Assert.Equal("a<b>c|README", Db.Scalar("SELECT GROUP_CONCAT(display ORDER BY recId SEPARATOR '|') FROM pal_Attachment WHERE moduleId=12 AND entityId=@0", note));
        // The page HTML-encodes the stored name, so the raw form must not appear anywhere.
        Assert.Contains("a&lt;b&gt;c</a>", site.Html);
        Assert.DoesNotContain("a<b>c", site.Html);
        Assert.Contains("README</a>", site.Html);
    }

    [Fact]
    public void NoteFileWhoseFileIsMissingIsListedWithTheDefaultIcon()
    {
        Form form = new Form(91);
        long note = Note(form.Item, form.Field, "old scan", "2024-01-01");
        // This attachment row has no file on disk behind it.
        Db.Exec("INSERT INTO pal_Attachment (moduleId, entityId, folderName, display, fileName, typeId, isActive) VALUES (12, @0, @1, 'lost', 'lost.txt', 2, 1)", note, "surface/" + form.Item);
        Site site = form.Open();

        // The missing file must not send the page to /error.
        Assert.NotEqual("/error", site.Url);
        Assert.StartsWith("old scan", Notes(site));
        // The row is still listed, with the default doc icon.
        Assert.Contains("src=\"/images/doc.png\" />lost</a>", site.Html);
    }

    [Fact]
    public void NoteOnANewItemSavesTheItemWhichTheFormThenKeeps()
    {
        Form form = new Form(91);
        // The note dialog is opened on a new, unsaved item reached from the grid's new button.
        Site site = Site.SignedIn().Get(form.App.Page).Click("btnNewSurface").PostBack("btnNew");
        site.Set("radSurfaceNote", "<p>intake</p>").Click("btnSaveSurfaceNote");
        // Saving the note creates the item first, so the newest item differs from Ann.
        long item = form.App.LastItem();
        Assert.NotEqual(form.Item, item);
        // The note is tied to that newly created item.
        Assert.Equal(item, Convert.ToInt64(Db.Scalar("SELECT entityId FROM pal_Note WHERE caption='<p>intake</p>' ORDER BY recId DESC LIMIT 1")));

        site.Set("T_G_Name", "Bob").Click("btnSave");
        // The later form save updates the item that the note created instead of adding a third
        // one, so there are two items: Ann and Bob.
        Assert.Equal(2L, form.App.Count());
        Assert.Equal("Bob", form.App.Value(item, "Name"));
    }

    [Fact]
    public void FieldNotesLinkOpensTheFieldsNotes()
    {
        Form form = new Form(33);
        long name = form.App.Fields["Name"];
        Note(form.Item, name, "spelt with one n", "2024-01-01");
        // Each field gets a lnkNote_<fieldId> link; here it is the link for Name.
        Site site = form.Open().PostBack("lnkNote_" + name);

        // The notes dialog id is built from the app's Name.
        Assert.Contains("$('#modNotes" + form.App.Name + "').modal();", site.Html);
        // In this dialog the title label is prefixed with "notes_" and shows the field's name.
        Assert.Equal("Name", site.Text("notes_lblNoteTitle"));
        Assert.Equal("spelt with one n", Notes(site));
    }

    /// <summary>A diagnosis category with one diagnosis (its primary code the first of two new ICD10 codes); the ids come out.</summary>
    private static long Diagnosis(out long diagnosis, out long[] codes)
    {
        // The tag keeps codes, category and diagnosis names unique across runs.
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        // Codes A<tag> and B<tag> are inserted, and their ids are returned in that order.
        codes = new[] { "A" + tag, "B" + tag }.Select(c => Db.Exec("INSERT INTO pal_MedicalICD10 (icdCode, icdDescription, isActive) VALUES (@0, 'code', 1)", c)).ToArray();
        long category = Db.Exec("INSERT INTO pal_MedicalDiagnosisCategory (category, sequence, isActive) VALUES (@0, 1, 1)", "Spine " + tag);
        // The diagnosis' primary code is the first of the two.
        diagnosis = Db.Exec("INSERT INTO pal_MedicalDiagnosis (diagnosis, categoryId, primaryICD10Id, isActive) VALUES (@0, @1, @2, 1)", "Disc " + tag, category, codes[0]);
        return category;
    }

    private static string Selected(Site site, string nameSuffix)
    {
        // Returns the values of the selected options in the select whose post name ends with
        // $suffix, joined by commas; a multi-select with two picks gives something like "5,6".
        return string.Join(",", site.Doc.DocumentNode.Descendants("select").First(n => n.GetAttributeValue("name", "").EndsWith("$" + nameSuffix))
            .Descendants("option").Where(o => o.Attributes.Contains("selected")).Select(o => o.GetAttributeValue("value", "")));
    }

    [Fact]
    public void DiagnosisCategoriesOpenAndCloseOnTheirButtons()
    {
        // The codes are not needed here, so they are discarded.
        long diagnosis, category = Diagnosis(out diagnosis, out _);
        Site site = new Form(92).Open();
        // Site.Text is null for an element that isn't on the page, so categories start shown and
        // their diagnoses hidden.
        Assert.NotNull(site.Text("btnCat" + category));
        Assert.Null(site.Text("btnDiag" + diagnosis));

        // The same category button opens and then closes the diagnosis list.
        site.Click("btnCat" + category);
        Assert.NotNull(site.Text("btnDiag" + diagnosis));
        site.Click("btnCat" + category);
        Assert.Null(site.Text("btnDiag" + diagnosis));
    }

    [Fact]
    public void PickedDiagnosisOffersItsCodesAndIsSavedWithThem()
    {
        long[] codes;
        long diagnosis, category = Diagnosis(out diagnosis, out codes);
        Form form = new Form(92);
        Site site = form.Open().Click("btnCat" + category).Click("btnDiag" + diagnosis);
        // Picking a diagnosis preselects its primary code.
        Assert.Equal(codes[0].ToString(), Selected(site, "ddPrimary" + diagnosis));

        // Set with two values selects both in the secondary multi-select.
        site.Set("ddPrimary" + diagnosis, codes[1].ToString()).Set("ddSecondary" + diagnosis, codes[0].ToString(), codes[1].ToString()).Click("btnSave");
        // The row keeps the chosen primary code id, the secondary ids comma-joined, and
        // userIdSaved 1.
        Assert.Equal(diagnosis + "|" + codes[1] + "|" + codes[0] + "," + codes[1] + "|1", Db.Scalar("SELECT CONCAT(diagnosisId, '|', primaryIcd, '|', secondaryIcd, '|', userIdSaved) FROM pal_MedicalPatientDiagnosis WHERE surfaceItemId=@0", form.Item));

        // Clicking the picked diagnosis again unpicks it, and the save then deletes its row.
        site.Click("btnDiag" + diagnosis).Click("btnSave");
        Assert.Equal(0L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_MedicalPatientDiagnosis WHERE surfaceItemId=@0", form.Item)));
    }

    [Fact]
    public void SavedDiagnosesOpenWithTheirCodesSelected()
    {
        long[] codes;
        long diagnosis, category = Diagnosis(out diagnosis, out codes);
        Form form = new Form(92);
        // The secondary codes are stored as text, here just the first code's id.
        Db.Exec("INSERT INTO pal_MedicalPatientDiagnosis (surfaceItemId, diagnosisId, primaryIcd, secondaryIcd) VALUES (@0, @1, @2, @3)", form.Item, diagnosis, codes[1], codes[0].ToString());
        Site site = form.Open();

        // The category button's id carries a prefix, so it is found by suffix; the category of a
        // saved diagnosis opens marked selected.
        Assert.Contains("selected", site.Doc.GetElementbyId(site.Doc.DocumentNode.Descendants("input").First(n => n.Id.EndsWith("btnCat" + category)).Id).GetAttributeValue("class", ""));
        Assert.Equal(codes[1].ToString(), Selected(site, "ddPrimary" + diagnosis));
        Assert.Equal(codes[0].ToString(), Selected(site, "ddSecondary" + diagnosis));
    }

    private static long Condition(string name, int type, int patientType = 1)
    {
        // The condition column is quoted with backticks because MySQL reserves the word.
        // conditionType decides the section: 1 for the specified list, 2 for the past and current
        // table and 3 for social history, as the history test's seed rows show.
        return Db.Exec("INSERT INTO pal_MedicalCondition (`condition`, conditionType, patientType, sequence, isActive) VALUES (@0, @1, @2, 1, 1)", name, type, patientType);
    }

    /// <summary>The name of the field whose name ends with the suffix in the table row whose markup holds the text.</summary>
    private static string RowField(Site site, string text, string suffix)
    {
        // Finds the first table row whose markup contains the text and returns the full post name
        // of its control ending with $suffix, which Set and Check need.
        return site.Doc.DocumentNode.SelectNodes("//tr").First(r => r.OuterHtml.Contains(text)).Descendants()
            .First(n => n.GetAttributeValue("name", "").EndsWith("$" + suffix)).GetAttributeValue("name", "");
    }

    /// <summary>Whether the input whose id ends with the suffix (in the table row that shows the text, if given) is checked.</summary>
    private static bool Checked(Site site, string id, string rowText = null)
    {
        // The scope is the whole page, or the first row whose text contains rowText; for example,
        // ("optCurrent", "Asthma x") reads the current radio in the Asthma row.
        HtmlAgilityPack.HtmlNode scope = rowText == null ? site.Doc.DocumentNode : site.Doc.DocumentNode.SelectNodes("//tr").First(r => r.InnerText.Contains(rowText));
        return scope.Descendants("input").First(n => n.Id.EndsWith(id)).Attributes.Contains("checked");
    }

    [Fact]
    public void MedicalHistoryOpensWithTheSavedAnswersAndSavesTheChanges()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        long asthma = Condition("Asthma " + tag, 1), fracture = Condition("Fracture " + tag, 2), smoking = Condition("Smoking", 3), alcohol = Condition("Alcohol " + tag, 3);
        Form form = new Form(93);
        // The seed follows the stored formats: "C_<id>" for a current condition, "key_<id>$value"
        // entries joined by "|" for the treatment table (TA_ pairs with txtTreatmentAge, CT_ with
        // txtCareType), and ";"-joined codes for social history.
        Db.Exec("INSERT INTO pal_MedicalPatientHistory (surfaceItemId, specifiedConditions, seriousConditions, familyConditions, familyTreated, hereditaryConditions, pastCurrentConditions, socialConditions) VALUES (@0, @1, 'broken leg', 'Cancer', 'Yes', '', @2, @3)",
            form.Item, "C_" + asthma, "TA_" + fracture + "$12|CT_" + fracture + "$cast|CG_" + fracture + "$mom", "SCT_" + smoking + ";D_" + smoking + ";N_" + alcohol);
        Site site = form.Open();

        Assert.Equal("Have you ever been diagnosed with any of the following conditions below (click on the tick to select):", site.Text("lblConditions"));
        // A current answer shows as optCurrent; 'Cancer' and 'Yes' check familyConditions_2 and
        // familyTreated_0.
        Assert.True(Checked(site, "optCurrent", "Asthma " + tag) && Checked(site, "familyConditions_2") && Checked(site, "familyTreated_0"));
        Assert.Equal("cast", site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "") == RowField(site, "Fracture " + tag, "txtCareType")).GetAttributeValue("value", ""));
        // The alcohol row must not carry the Cigars choice.
        Assert.DoesNotContain("Cigars", site.Doc.DocumentNode.SelectNodes("//tr").First(r => r.InnerText.Contains("Alcohol " + tag)).InnerText);

        // Smoking has no tag, so its row is found by its id-bearing post name; the closing quote
        // stops SocialHistory_5 from also matching SocialHistory_51.
        site.Set("SpecifiedConditions_" + asthma, "optPast").Set(RowField(site, "Fracture " + tag, "txtTreatmentAge"), "14").Set("txtHistoryHereditaryConditions", "gout")
            .Set("SocialHistory_" + alcohol, "optWeekends").Check(RowField(site, "$SocialHistory_" + smoking + "\"", "chkPipe")).Click("btnSave");
        string saved = Convert.ToString(Db.Scalar("SELECT CONCAT(specifiedConditions, '|', pastCurrentConditions, '|', socialConditions, '|', hereditaryConditions, '|', seriousConditions, '|', familyConditions, '|', familyTreated) FROM pal_MedicalPatientHistory WHERE surfaceItemId=@0", form.Item));
        // A ";" is put before the saved text so the first entry matches too. optPast saves as P_,
        // the new age as TA_<id>$14, the pipe tick adds SP_, optWeekends saves as W_, and the
        // untouched fields keep their values.
        foreach (string part in new[] { ";P_" + asthma + "|", "|TA_" + fracture + "$14|CT_" + fracture + "$cast|CG_" + fracture + "$mom|", "SCT_" + smoking + ";SP_" + smoking + ";D_" + smoking, ";W_" + alcohol, "|gout|broken leg|Cancer|Yes" })
            Assert.Contains(part, ";" + saved);
        // The save updates the seeded history row instead of adding another.
        Assert.Equal(1L, Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM pal_MedicalPatientHistory WHERE surfaceItemId=@0", form.Item)));
    }

    /// <summary>A form whose surface has the patient type picklist (PatientType_PatientType_PatientType), its item a patient of the given type.</summary>
    private static Form PatientForm(int module, string type)
    {
        Form form = new Form(module);
        // Three patient-type lookups are created, and the picklist field (type 6) points at their
        // category.
        long types = SurfaceTests.App.Lookups("Adult 18+", "Child 0-12", "YP 13-17");
        form.App.Field(6, "PatientType_PatientType_PatientType", "lookupCategory=" + types);
        // The item's value is the lookup whose display starts with the type and a space, so "YP"
        // picks "YP 13-17".
        Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldLookupTypeId, surfaceLookupParentRecId, surfaceFieldLookupID) VALUES (@0, @1, @2, 'PatientType_PatientType_PatientType', 1, @2, @3)",
            form.App.Id, form.Item, form.App.Fields["PatientType_PatientType_PatientType"], Db.Scalar("SELECT recId FROM pal_SurfaceLookup WHERE categoryId=@0 AND display LIKE @1", types, type + " %"));
        return form;
    }

    [Fact]
    public void MedicalHistoryOfAChildListsChildConditionsWithoutSocialHistory()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        Condition("Colic " + tag, 1, 2);
        Condition("Gout " + tag, 1, 1);
        Site site = PatientForm(93, "Child").Open();

        // For a child, the question is worded for a parent.
        Assert.StartsWith("Has your child ever been diagnosed", site.Text("lblConditions"));
        // Only conditions with patientType 2 are listed for a child, not the patientType 1 ones.
        Assert.Contains("Colic " + tag, site.Html);
        Assert.DoesNotContain("Gout " + tag, site.Html);
        // Social history is left out for a child.
        Assert.Null(site.Text("divSocialHistory"));

        // A new item has no patient type, so the adult wording and conditions come back.
        site.PostBack("lnkBack").Click("btnNewSurface");
        Assert.StartsWith("Have you ever been diagnosed", site.Text("lblConditions"));
        Assert.Contains("Gout " + tag, site.Html);
    }

    private static string Extra(Site site, string text)
    {
        // Returns the post name of the chkActive checkbox whose label, matched by its for
        // attribute, has exactly the given text.
        return site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$chkActive") && site.Doc.DocumentNode.Descendants("label")
            .Any(l => l.GetAttributeValue("for", "") == n.Id && l.InnerText == text)).GetAttributeValue("name", "");
    }

    [Fact]
    public void PracticeExtrasShowTheItemsAndAreTickedAndClearedAtOnce()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        long towel = Db.Exec("INSERT INTO pal_MedicalPracticeExtra (practiceExtra) VALUES (@0)", "Towel " + tag), brace = Db.Exec("INSERT INTO pal_MedicalPracticeExtra (practiceExtra) VALUES (@0)", "Brace " + tag);
        Form form = new Form(94);
        Db.Exec("INSERT INTO pal_MedicalPatientPracticeExtra (surfaceItemId, practiceExtraId, isActive) VALUES (@0, @1, 1)", form.Item, towel);
        Site site = form.Open();
        Assert.True(site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "") == Extra(site, "Towel " + tag)).Attributes.Contains("checked"));

        // Each tick is saved by its own postback, without btnSave.
        site.Check(Extra(site, "Brace " + tag)).PostBack(Extra(site, "Brace " + tag));
        // Check with false clears the tick before the postback.
        site.Check(Extra(site, "Towel " + tag), false).PostBack(Extra(site, "Towel " + tag));
        // Brace was inserted after Towel, so it has the larger id and comes first; clearing sets
        // isActive to 0 and keeps the row.
        Assert.Equal(brace + ":1|" + towel + ":0", Db.Scalar("SELECT GROUP_CONCAT(CONCAT(practiceExtraId, ':', isActive) ORDER BY practiceExtraId DESC SEPARATOR '|') FROM pal_MedicalPatientPracticeExtra WHERE surfaceItemId=@0", form.Item));
        // The new tick survives the postback.
        Assert.True(site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "") == Extra(site, "Brace " + tag)).Attributes.Contains("checked"));
    }

    [Fact]
    public void SubjectivesAreChartedOnEveryScreenSizeAndListedWithTheirNotes()
    {
        Form form = new Form(95);
        // Two dates with two subjectives each give two series of two points.
        foreach (var s in new[] { ("2024-01-01", "Pain", 8, "first visit"), ("2024-01-01", "Sleep", 3, ""), ("2024-02-01", "Pain", 4, "better"), ("2024-02-01", "Sleep", 0, "") })
            Db.Exec("INSERT INTO pal_MedicalPatientSubjective (surfaceItemId, subjectiveDate, subjective, score, note) VALUES (@0, @1, @2, @3, @4)", form.Item, DateTime.Parse(s.Item1), s.Item2, s.Item3, s.Item4);
        Site site = form.Open();

        // A chart is drawn for each of the four screen sizes.
        foreach (string size in new[] { "XS", "SM", "MD", "LG" })
        {
            HtmlAgilityPack.HtmlNode holder = site.Doc.DocumentNode.Descendants("div").First(n => n.Id.EndsWith("HtmlChartHolder" + size));
            // Each chart has one non-empty polyline per subjective.
            Assert.Equal(2, holder.SelectNodes(".//polyline[@points!='']").Count);
            // Sleep has scores 3 and 0, and exactly one circle is expected in its group; the empty
            // fallback lets the assert fail instead of throwing on null.
            Assert.Single(holder.SelectNodes(".//g[@data-name='Sleep']//circle") ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>());
        }
        // Rows without cells, such as the header, join to "" and are dropped.
        var rows = site.Doc.DocumentNode.SelectNodes("//table[contains(@id,'grdSubjectives')]//tr").Select(r => string.Join("|", r.Elements("td").Select(c => c.InnerText.Trim()))).Where(r => r != "").ToList();
        // The first cell is cut off; there is one row per date, newest first, each holding the
        // Pain score, the Sleep score and the note.
        Assert.Equal(new[] { "4|0|better", "8|3|first visit" }, rows.Select(r => r.Substring(r.IndexOf('|') + 1)));
    }

    [Fact]
    public void SymptomsOpenWithTheSavedAnswersAndSaveTheChanges()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        long headache = Db.Exec("INSERT INTO pal_MedicalSymptom (symptom, patientType, isActive) VALUES (@0, 1, 1)", "Headache " + tag);
        long nausea = Db.Exec("INSERT INTO pal_MedicalSymptom (symptom, patientType, isActive) VALUES (@0, 1, 1)", "Nausea " + tag);
        Form form = new Form(96);
        long row = Db.Exec("INSERT INTO pal_MedicalPatientSymptom (surfaceItemId, symptoms, drugsTaken) VALUES (@0, @1, 'aspirin')", form.Item, "C_" + headache);
        Site site = form.Open();

        // Adult wording applies, since no patient type is set.
        Assert.StartsWith("Have you ever", site.Text("lblSymptomHeading"));
        Assert.True(Checked(site, "optCurrent", "Headache " + tag));
        Assert.Equal("aspirin", site.Text("txtDrugsTaken"));
        // The trauma section is absent for an adult.
        Assert.Null(site.Text("divTrauma"));

        // optPast, optNever and the drugs text are saved as P_, N_ and the new text.
        site.Set("Symptoms_" + headache, "optPast").Set("Symptoms_" + nausea, "optNever").Set("txtDrugsTaken", "ibuprofen").Click("btnSave");
        string symptoms = Convert.ToString(Db.Scalar("SELECT CONCAT(symptoms, '|', drugsTaken) FROM pal_MedicalPatientSymptom WHERE recId=@0", row));
        Assert.Contains("P_" + headache, symptoms);
        Assert.Contains("N_" + nausea, symptoms);
        Assert.EndsWith("|ibuprofen", symptoms);
        // Field F's lookup id points at the symptom row, which was updated in place.
        Assert.Equal(row, Convert.ToInt64(form.App.Value(form.Item, "F", "surfaceFieldLookupID")));
    }

    [Fact]
    public void YoungPersonsSymptomsAskAboutTraumaticEvents()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        // Traumatic events are seeded with patientType 3, the young-person type used below.
        long bullying = Db.Exec("INSERT INTO pal_MedicalTraumaticEvent (traumaticEvent, patientType, isActive) VALUES (@0, 3, 1)", "Bullying " + tag);
        Form form = PatientForm(96, "YP");
        Site site = form.Open();
        Assert.StartsWith("Has your child ever", site.Text("lblSymptomHeading"));

        // optYes is stored as Y_<id> in traumaticEvents.
        site.Set("Trauma_" + bullying, "optYes").Click("btnSave");
        Assert.Contains("Y_" + bullying, Convert.ToString(Db.Scalar("SELECT traumaticEvents FROM pal_MedicalPatientSymptom WHERE surfaceItemId=@0", form.Item)));

        site.PostBack("lnkBack").Click("btnNewSurface");
        Assert.StartsWith("Have you ever", site.Text("lblSymptomHeading"));
        // A new item drops back to the adult wording with no trauma section.
        Assert.Null(site.Text("divTrauma"));
    }

    /// <summary>Procedures: the seeded singles 0190 (consultation) and 0005 (once only) and a new group "Knee op" of two 0190 and one 0005 (entries
    /// "recId|qty|rate", as the enquiry reads them); ids in that order.</summary>
    private static long[] Procedures()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        // Codes 0190 and 0005 must already exist in the database; only the group is inserted.
        long consult = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_MedicalProcedure WHERE code='0190'"));
        long once = Convert.ToInt64(Db.Scalar("SELECT recId FROM pal_MedicalProcedure WHERE code='0005'"));
        // macroProcedures holds comma-separated entries, here consult with qty 2 and rate 400, and
        // once with qty 1 and rate 0.
        long group = Db.Exec("INSERT INTO pal_MedicalProcedure (code, description, procedureAbbreviation, codeType, macroProcedures) VALUES ('9000', 'Knee operation', @0, 3, @1)",
            "Knee " + tag, consult + "|2|400," + once + "|1|0");
        return new[] { consult, once, group };
    }

    private static List<string> Bookings(Site site)
    {
        // Returns the first three cells of each booking row (group, procedure, qty) joined by "|",
        // or an empty list when there are no rows.
        return site.Doc.DocumentNode.SelectNodes("//table[contains(@class,'procedure-bookings')]//tr[td]")?.Select(r => string.Join("|", r.Elements("td").Take(3).Select(c => c.InnerText.Trim()))).ToList() ?? new List<string>();
    }

    [Fact]
    public void ProcedureGroupAddsItsProceduresWithTheOnceOnlyCodeOnce()
    {
        long[] p = Procedures();
        Site site = new Form(97).Open();
        string knee = Convert.ToString(Db.Scalar("SELECT procedureAbbreviation FROM pal_MedicalProcedure WHERE recId=@0", p[2])), consult = "0190 - " + Db.Scalar("SELECT description FROM pal_MedicalProcedure WHERE recId=@0", p[0]);
        // The group's button shows its abbreviation.
        Assert.Equal(knee, site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$btnProcedure" + p[2])).GetAttributeValue("value", ""));
        // The single-procedure dropdown lists "code - description".
        Assert.Contains(consult, site.Doc.DocumentNode.Descendants("select").First(n => n.GetAttributeValue("name", "").EndsWith("$ddMacroProcedure")).InnerText);

        // The group is clicked twice.
        site.Click("btnProcedure" + p[2]).Click("btnProcedure" + p[2]);
        // The second click adds only the two consultations again, because 0005 is kept to a single
        // booking.
        Assert.Equal(new[] { knee + "|" + consult + "|2", knee + "|0005 - Multiple procedures|1", knee + "|" + consult + "|2" }, Bookings(site));
        // A group in use is marked selected.
        Assert.Contains("selected", site.Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "").EndsWith("$btnProcedure" + p[2])).GetAttributeValue("class", ""));
    }

    [Fact]
    public void SingleProcedureIsAddedAtLeastOnceAndOnceOnlyCodesOnlyOnce()
    {
        long[] p = Procedures();
        Site site = new Form(97).Open();
        // A quantity that isn't a number becomes 1.
        site.Set("ddMacroProcedure", p[0].ToString()).Set("txtMacroQty", "x").Click("btnAddMacroProcedure");
        site.Set("ddMacroProcedure", p[1].ToString()).Set("txtMacroQty", "5").Click("btnAddMacroProcedure");
        // The second add of 0005 is ignored, and its earlier quantity of 5 was booked as 1.
        site.Set("ddMacroProcedure", p[1].ToString()).Set("txtMacroQty", "2").Click("btnAddMacroProcedure");

        Assert.Equal(new[] { "1", "1" }, Bookings(site).Select(b => b.Split('|')[2]));
        Assert.Equal(2, Bookings(site).Count);
    }

    [Fact]
    public void RemoveTakesTheRowClickedAlsoAfterEarlierRemovals()
    {
        long[] p = Procedures();
        Site site = new Form(97).Open();
        foreach (string qty in new[] { "1", "2", "3" })
            site.Set("ddMacroProcedure", p[0].ToString()).Set("txtMacroQty", qty).Click("btnAddMacroProcedure");
        // Removing the first row leaves quantities 2 and 3.
        site.PostBack(site.Targets("lnkRemoveMacro")[0]);
        // Adding 4 gives 2, 3 and 4.
        site.Set("ddMacroProcedure", p[0].ToString()).Set("txtMacroQty", "4").Click("btnAddMacroProcedure");

        // Removing index 1 must take the row with quantity 3, leaving 2 and 4.
        site.PostBack(site.Targets("lnkRemoveMacro")[1]);
        Assert.Equal(new[] { "2", "4" }, Bookings(site).Select(b => b.Split('|')[2]));
    }

    [Fact]
    public void SavedBookingsOpenAndTheListIsSavedInTheirPlace()
    {
        long[] p = Procedures();
        Form form = new Form(97);
        // A booking with macroProcedureId 0 is a single procedure outside any group.
        Db.Exec("INSERT INTO pal_MedicalPatientProcedureBooking (surfaceItemId, macroProcedureId, procedureId, procedureQty) VALUES (@0, 0, @1, 3)", form.Item, p[0]);
        Site site = form.Open();
        Assert.Single(Bookings(site));
        Assert.EndsWith("|3", Bookings(site)[0]);

        // Remove all empties the list before a group is added.
        site.Click("btnRemoveAll");
        Assert.Empty(Bookings(site));
        site.Click("btnProcedure" + p[2]).Click("btnSave");
        // The save replaces the old qty-3 row with the group's two rows, each carrying the group
        // id, its quantity and userIdSaved 1.
        Assert.Equal(p[2] + ":" + p[0] + ":2:1|" + p[2] + ":" + p[1] + ":1:1", Db.Scalar("SELECT GROUP_CONCAT(CONCAT(macroProcedureId, ':', procedureId, ':', procedureQty, ':', userIdSaved) ORDER BY recId SEPARATOR '|') FROM pal_MedicalPatientProcedureBooking WHERE surfaceItemId=@0", form.Item));
    }

    [Fact]
    public void BodyMapFieldShowsTheBodyMapWithItsStoredParts()
    {
        Form form = new Form(33);
        // Body map parts are stored as a comma list in surfaceFieldValueChar under the name T_G_F.
        Db.Exec("INSERT INTO pal_SurfaceFieldData (surfaceId, surfaceItemId, surfaceFieldID, surfaceFieldName, surfaceFieldLookupTypeId, surfaceLookupParentRecId, surfaceFieldValueChar) VALUES (@0, @1, @2, 'T_G_F', 1, @2, 'head,leftArm')",
            form.App.Id, form.Item, form.Field);
        Site site = form.Open();

        Assert.NotNull(site.Doc.GetElementbyId("bodyLeftArm"));
        // The setup function must be defined before the call that passes the stored parts.
        int defined = site.Html.IndexOf("function SetupBodyParts("), called = site.Html.IndexOf("SetupBodyParts('head,leftArm','1');");
        Assert.True(defined > 0 && called > defined);

        // The hidden field is set directly, the way the page script would set it.
        site.Set("hfBodyParts", "torso,rightLeg").Click("btnSave");
        Assert.Equal("torso,rightLeg", form.App.Value(form.Item, "F"));
        // Going back and opening the item again renders the saved parts.
        Assert.Contains("SetupBodyParts('torso,rightLeg','1');", site.PostBack("lnkBack").PostBack(site.Targets("lnkEdit")[0]).Html);
    }

    [Fact]
    public void CalendarFieldShowsTheItemsAppointments()
    {
        Form form = new Form(40);
        Site site = form.Open();
        // The first option of the calendar dropdown is used as the calendar id.
        string calendar = site.Doc.DocumentNode.Descendants("select").First(n => n.GetAttributeValue("name", "").EndsWith("$ddCalendar")).Descendants("option")
            .Select(o => o.GetAttributeValue("value", "")).First();
        // Both events fall 15 days before today from 9 to 10; users holds the item id for one and
        // the next id for the other.
        foreach (var e in new[] { ("Review of Ann", form.Item.ToString()), ("Someone else", (form.Item + 1).ToString()) })
            Db.Exec("INSERT INTO pal_CalendarEvent (calendarId, subject, start, end, users) VALUES (@0, @1, @2, @3, @4)", calendar, e.Item1, DateTime.Today.AddDays(-15).AddHours(9), DateTime.Today.AddDays(-15).AddHours(10), e.Item2);
        // Refresh reloads the calendar so the inserted events are read.
        site.PostBack("lnkRefresh");

        Assert.Contains("Review of Ann", site.Html);
        // Only the event whose users value matches the item is shown.
        Assert.DoesNotContain("Someone else", site.Html);
    }
}
