/*
 * Builds a two-level picker on every request and stores what the user opens in it. Each active
 * category becomes a toggle button over a hidden panel of its active diagnoses. Each diagnosis has
 * its own toggle over a hidden panel that holds a primary ICD-10 dropdown and a multi-select list
 * of secondary codes. Page_Init builds the tree first; the click handlers then only flip panel
 * visibility and a "selected" CSS class. ReloadControl rebuilds the tree and opens it from the
 * saved rows, and SaveControlData replaces those rows with one row for each open diagnosis inside
 * an open category.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// Diagnosis picker: categories and their diagnoses are built as nested buttons and hidden panels,
/// and the selected ICD-10 codes are read back from that tree by control IDs.
/// </summary>
public class controls_module_diagnosis : System.Web.UI.UserControl, ISurfaceControlBase
{
    /// <summary>
    /// Root of the generated tree. Its direct children are the category containers from
    /// BuildCategory; LoadCategories clears and refills it, and SaveForm walks it.
    /// </summary>
    protected HtmlGenericControl divDiagnosis;
    protected UpdatePanel upDiagnosis;

    /// <summary>
    /// Rebuilds the tree and then marks the diagnoses already saved for this surface item.
    /// </summary>
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        // Every method here catches its own exceptions, logs them with the session user and
        // redirects to /error with endResponse false. Because of that flag the request is not
        // ended at the redirect, and the rest of the page lifecycle still runs.
        try
        {
            // The tree is rebuilt before PopulateForm, because PopulateForm finds its controls by
            // ID and expects them to exist.
            LoadCategories();

            // Each saved row carries a diagnosisId, the chosen primary code value and a
            // comma-joined string of secondary code values, all read back by PopulateForm.
            ArrayList al = xData.GetTypedByCriteriaSpecific("recId"
                                                    , typeof(oMedicalPatientDiagnosis)
                                                    , "surfaceItemId"
                                                    , controlFieldData.surfaceItemId.ToString()
                                                    , ""
                                                    , "pal_"
                                                    , false);

            // Runs right after the rebuild, which has reset every panel to hidden, so only
            // categories and diagnoses that have saved rows end up open.
            PopulateForm(al);
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
        try
        {
            // A surfaceItemId of 0 still saves rows, but every row saved that way is also put in
            // the not-linked session list at the end of SaveForm.
            SaveForm(_surfaceFieldData.surfaceItemId);
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// The IDs all end in diag.recId; PopulateForm and SaveForm find controls by these exact
    /// prefixes and child positions, so renaming or reordering here breaks both.
    /// </summary>
    private HtmlGenericControl BuildDiagnosis(oMedicalDiagnosis diag, DataTable dtICD)
    {
        // Declared before the try, so the method returns a container even when an exception stops
        // the build part way.
        HtmlGenericControl divCatDiagCol = new HtmlGenericControl();

        try
        {
            //divCatDiagCol
            //-> divDiag
            //     -> btnDiag -> Button
            //     -> divDiagICD -> divDiagRow -> divDiagCol
            //                  -> divPrimaryCol -> divDDPrimary -> ddPrimary -> dropdown ICD Primary
            //                  -> divSecondaryCol -> divDDSecondary -> ddSecondary -> dropdown ICD Secondary

            DropDownList ddlPrimary = new DropDownList();
            // Every ID ends in diag.recId because these divs are not naming containers.
            // FindControl therefore resolves IDs across the whole user control, so each ID must be
            // unique over all categories and diagnoses.
            ddlPrimary.ID = "ddPrimary" + diag.recId;
            ddlPrimary.CssClass = "form-control";
            // All dropdowns bind to the same ICD table, so the item values are ICD-10 recIds,
            // which is what primaryIcd and secondaryIcd store.
            ddlPrimary.DataSource = dtICD;
            ddlPrimary.DataTextField = "CodeDescription";
            ddlPrimary.DataValueField = "recId";
            ddlPrimary.DataBind();
            // The "None selected" item uses value "0", so a saved primary of "0" means no primary
            // code.
            ddlPrimary.Items.Insert(0, new ListItem("None selected", "0"));

            // Preselects the diagnosis' default primary code. If that id is not among the active
            // codes, no item is marked and the dropdown falls back to its first item, "None
            // selected".
            if (ddlPrimary.Items.FindByValue(diag.primaryICD10Id.ToString()) != null)
                ddlPrimary.Items.FindByValue(diag.primaryICD10Id.ToString()).Selected = true;

            HtmlGenericControl divDDPrimary = new HtmlGenericControl();
            divDDPrimary.ID = "divDDPrimary" + diag.recId;
            divDDPrimary.Attributes.Add("class", "col-sm-8");
            divDDPrimary.Controls.Add(ddlPrimary);

            Label lblPrimary = new Label();
            lblPrimary.ID = "lblPrimary" + diag.recId;
            lblPrimary.CssClass = "col-sm-4 control-label";
            lblPrimary.Text = "Primary ICD10";

            HtmlGenericControl divPrimaryCol = new HtmlGenericControl();
            divPrimaryCol.ID = "divPrimaryCol" + diag.recId;
            divPrimaryCol.Attributes.Add("class", "col-sm-6");
            divPrimaryCol.Controls.Add(lblPrimary);
            divPrimaryCol.Controls.Add(divDDPrimary);

            //secondary
            ListBox ddlSecondary = new ListBox();
            // The list starts with nothing selected; only PopulateForm marks the saved secondary
            // codes.
            ddlSecondary.ID = "ddSecondary" + diag.recId;
            ddlSecondary.CssClass = "palette-multiselect";
            // Multiple selection is what lets SaveForm join several values into one
            // comma-separated string.
            ddlSecondary.SelectionMode = ListSelectionMode.Multiple;
            ddlSecondary.DataSource = dtICD;
            ddlSecondary.DataTextField = "CodeDescription";
            ddlSecondary.DataValueField = "recId";
            ddlSecondary.DataBind();

            HtmlGenericControl divDDSecondary = new HtmlGenericControl();
            divDDSecondary.ID = "divDDSecondary" + diag.recId;
            divDDSecondary.Attributes.Add("class", "col-sm-8");
            divDDSecondary.Controls.Add(ddlSecondary);

            Label lblSecondary = new Label();
            lblSecondary.ID = "lblSecondary" + diag.recId;
            lblSecondary.CssClass = "col-sm-4 control-label";
            lblSecondary.Text = "Secondary ICD10";

            HtmlGenericControl divSecondaryCol = new HtmlGenericControl();
            divSecondaryCol.ID = "divSecondaryCol" + diag.recId;
            divSecondaryCol.Attributes.Add("class", "col-sm-6");
            divSecondaryCol.Controls.Add(lblSecondary);
            divSecondaryCol.Controls.Add(divDDSecondary);

            //stitch together
            HtmlGenericControl divDiagCol = new HtmlGenericControl();
            divDiagCol.ID = "divDiagCol" + diag.recId;
            divDiagCol.Attributes.Add("class", "col-sm-12");
            divDiagCol.Controls.Add(divPrimaryCol);
            divDiagCol.Controls.Add(divSecondaryCol);

            HtmlGenericControl divDiagRow = new HtmlGenericControl();
            divDiagRow.ID = "divDiagRow" + diag.recId;
            divDiagRow.Attributes.Add("class", "row");
            divDiagRow.Controls.Add(divDiagCol);

            HtmlGenericControl divDiagICD = new HtmlGenericControl();
            divDiagICD.ID = "divDiagICD" + diag.recId;
            // The panel is hidden until the diagnosis button is toggled. SaveForm only saves
            // diagnoses whose panel is visible.
            divDiagICD.Visible = false;
            divDiagICD.Controls.Add(divDiagRow);

            Button btnDiag = new Button();
            btnDiag.ID = "btnDiag" + diag.recId;
            btnDiag.CssClass = "btn btn-default col-md-3 diagnosisbtn";
            btnDiag.Text = diag.diagnosis;
            // The handler is attached again on every build, which must happen before postback
            // events fire for the click to reach it.
            btnDiag.Click += new EventHandler(btnDiagnosis_Click);

            HtmlGenericControl divDiag = new HtmlGenericControl();
            divDiag.ID = "divDiag" + diag.recId;
            // divDiag keeps the button at child 0 and the ICD panel at child 1, and it is the only
            // child of divCatDiagCol. PopulateForm and SaveForm reach it through Controls[0] of
            // that column.
            divDiag.Controls.Add(btnDiag);
            divDiag.Controls.Add(divDiagICD);

            // SaveForm parses the diagnosis id back out of this ID, e.g. "divCatDiagCol15" gives
            // 15.
            divCatDiagCol.ID = "divCatDiagCol" + diag.recId;
            divCatDiagCol.Attributes.Add("class", "col-sm-11 col-sm-offset-1");
            divCatDiagCol.Controls.Add(divDiag);
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
        return divCatDiagCol;
    }

    /// <summary>
    /// Builds one category: a toggle button at child 0 and a hidden diagnoses panel at child 1.
    /// PopulateForm relies on this order.
    /// </summary>
    private HtmlGenericControl BuildCategory(oMedicalDiagnosisCategory cat, DataTable dtICD)
    {
        HtmlGenericControl divCat = new HtmlGenericControl();
        try
        {
            //divCat
            //-> divCatBtn
            //     -> Button
            //-> divCatDiag
            //     -> divCatDiagRow
            //          -> divCatDiagCol (could be multiple col divs)

            divCat.ID = "divCat" + cat.recId;

            Button btnCat = new Button();
            btnCat.ID = "btnCat" + cat.recId;
            btnCat.Text = cat.category;
            // Wired on each build for the same reason as the diagnosis button.
            btnCat.Click += new EventHandler(btnCategory_Click);
            btnCat.CssClass = "btn btn-default col-md-3 diagnosiscatbtn";

            HtmlGenericControl divCatBtn = new HtmlGenericControl();
            divCatBtn.ID = "divCatBtn" + cat.recId;
            divCatBtn.Attributes.Add("class", "col-md-12");
            divCatBtn.Controls.Add(btnCat);
            // divCatBtn is child 0 of divCat; the panel added at the end becomes child 1.
            divCat.Controls.Add(divCatBtn);

            HtmlGenericControl divCatDiagRow = new HtmlGenericControl();
            divCatDiagRow.ID = "divCatDiagRow" + cat.recId;
            divCatDiagRow.Attributes.Add("class", "row");

            //add the diagnosis' to the category sub
            foreach (oMedicalDiagnosis diag in xData.GetTypedByCriteriaSpecific(
                "recId",
                typeof(oMedicalDiagnosis),
                "isActive,categoryId",
                "1," + cat.recId.ToString(),
                "",
                "pal_",
                false))
            {
                // Each active diagnosis of this category gets one column in the row. A category
                // with no active diagnoses still gets an empty row, so its panel opens but
                // SaveForm finds nothing in it to save.
                divCatDiagRow.Controls.Add(BuildDiagnosis(diag, dtICD));
            }

            HtmlGenericControl divCatDiag = new HtmlGenericControl();
            divCatDiag.ID = "divCatDiag" + cat.recId;
            // Hidden by default. A visible panel is what marks the category as open when saving.
            divCatDiag.Visible = false;
            divCatDiag.Controls.Add(divCatDiagRow);
            divCat.Controls.Add(divCatDiag);
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
        return divCat;
    }

    /// <summary>
    /// Page_Init calls this so the dynamic controls are back in the tree before view state and
    /// postback events are processed; without it, the click handlers and selections would be lost.
    /// </summary>
    private void LoadCategories()
    {
        try
        {
            // One query loads all active ICD-10 codes, and the same table is shared by every
            // dropdown and list box in the tree.
            DataTable dtICD = xData.GetDynamicByCriteriaSpecific("recId", typeof(oMedicalICD10), "isActive", "1", "", "pal_", null, false);
            // This is a computed column, so each row's list text reads like "A00 - description"
            // without extra queries.
            dtICD.Columns.Add("CodeDescription", typeof(string), "icdCode + ' - ' + icdDescription");

            // Clearing first stops ReloadControl from adding a second copy of the tree with
            // duplicate IDs after Page_Init has already built it.
            divDiagnosis.Controls.Clear();
            //load the categories
            foreach (oMedicalDiagnosisCategory cat in xData.GetTypedByCriteriaSpecific(
                "recId",
                typeof(oMedicalDiagnosisCategory),
                "isActive",
                "1",
                "sequence",
                "pal_",
                false))
            {
                // Categories are added in their sequence order, which is also the order SaveForm
                // visits them.
                divDiagnosis.Controls.Add(BuildCategory(cat, dtICD));
            }
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens the category and diagnosis for each saved row and restores its primary and secondary
    /// selections.
    /// </summary>
    private void PopulateForm(ArrayList pdList)
    {
        try
        {
            // Loaded once, so each saved row's diagnosisId can be mapped to its categoryId by the
            // linear search below.
            ArrayList diagnosisList = xData.GetTypedCollection("recId",
                                                                typeof(oMedicalDiagnosis), "",
                                                                "pal_",
                                                                false);

            foreach (oMedicalPatientDiagnosis pd in pdList)
            {
                //find the diagnosis in the collection
                oMedicalDiagnosis diag = new oMedicalDiagnosis();
                // If no diagnosis matches, diag stays a new object, and the ID lookups below use
                // that object's own categoryId and recId.
                foreach (oMedicalDiagnosis d in diagnosisList)
                    if (d.recId == pd.diagnosisId)
                    {
                        diag = d;
                        break;
                    }

                //get the control to manipulate
                HtmlGenericControl divCat = (HtmlGenericControl)divDiagnosis.FindControl("divCat" + diag.categoryId);
                // Each null and count check in this chain skips the row when part of the expected
                // tree is missing, e.g. for a category or diagnosis that was not built because it
                // is inactive.
                if (divCat != null)
                {
                    if (divCat.Controls.Count > 0)
                    {
                        // Child 0 of divCat is divCatBtn, which holds the category button.
                        Button btnCat = (Button)divCat.Controls[0].FindControl("btnCat" + diag.categoryId);
                        if (btnCat != null)
                        {
                            HtmlGenericControl divCatDiag = (HtmlGenericControl)divCat.FindControl("divCatDiag" + diag.categoryId);
                            if (divCatDiag != null)
                            {
                                if (divCatDiag.Controls.Count > 0)
                                {
                                    // Repeats what btnCategory_Click does when opening a category,
                                    // so SaveForm treats this category as open on the next save.
                                    btnCat.AddCssClass("selected");
                                    divCatDiag.Visible = true;

                                    // Controls[0] of divCatDiag is divCatDiagRow, which holds one
                                    // divCatDiagCol per diagnosis.
                                    HtmlGenericControl divCatDiagCol = (HtmlGenericControl)divCatDiag.Controls[0].FindControl("divCatDiagCol" + diag.recId);
                                    if (divCatDiagCol != null)
                                    {
                                        if (divCatDiagCol.Controls.Count > 0)
                                        {
                                            Button btnDiag = (Button)divCatDiagCol.Controls[0].FindControl("btnDiag" + diag.recId);
                                            if (btnDiag != null)
                                            {
                                                HtmlGenericControl divDiagICD = (HtmlGenericControl)divCatDiagCol.Controls[0].FindControl("divDiagICD" + diag.recId);
                                                if (divDiagICD != null)
                                                {
                                                    btnDiag.AddCssClass("selected");
                                                    divDiagICD.Visible = true;

                                                    // These count checks match the layout from
                                                    // BuildDiagnosis (row > col > primary/secondary
                                                    // columns > label, dropdown), so the indexes below
                                                    // stay within range.
                                                    if (divDiagICD.Controls.Count > 0 && divDiagICD.Controls[0].Controls.Count > 0 && divDiagICD.Controls[0].Controls[0].Controls.Count > 1 &&
                                                        divDiagICD.Controls[0].Controls[0].Controls[0].Controls.Count > 1 && divDiagICD.Controls[0].Controls[0].Controls[1].Controls.Count > 1)
                                                    {
                                                        // The path is row, then column, then divPrimaryCol
                                                        // (index 0), then divDDPrimary (index 1).
                                                        DropDownList ddPrimary = (DropDownList)divDiagICD.Controls[0].Controls[0].Controls[0].Controls[1].FindControl("ddPrimary" + diag.recId);
                                                        // If the saved primary value is not in the list, the
                                                        // default chosen in BuildDiagnosis stays selected.
                                                        if (ddPrimary != null && ddPrimary.Items.FindByValue(pd.primaryIcd) != null)
                                                        {
                                                            // Clears the default selected in BuildDiagnosis
                                                            // first, because a DropDownList with two selected
                                                            // items throws when it renders.
                                                            ddPrimary.ClearSelection();
                                                            ddPrimary.Items.FindByValue(pd.primaryIcd).Selected = true;
                                                        }

                                                        // The path is row, then column, then divSecondaryCol
                                                        // (index 1), then divDDSecondary (index 1).
                                                        ListBox ddSecondary = (ListBox)divDiagICD.Controls[0].Controls[0].Controls[1].Controls[1].FindControl("ddSecondary" + diag.recId);
                                                        if (ddSecondary != null)
                                                        {
                                                            // Secondary codes are stored comma-joined, e.g.
                                                            // "12,40"; any value not in the list is ignored.
                                                            if (pd.secondaryIcd != string.Empty)
                                                            {
                                                                // Splitting "12,40" gives "12" and "40", and each is
                                                                // matched against the item values.
                                                                foreach (string s in pd.secondaryIcd.Split(char.Parse(",")))
                                                                {
                                                                    foreach (ListItem li in ddSecondary.Items)
                                                                        if (li.Value == s)
                                                                        {
                                                                            li.Selected = true;
                                                                            break;
                                                                        }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes every saved row for this surface item, then writes one row for each open diagnosis.
    /// Nothing is inserted if the delete reports failure.
    /// </summary>
    private void SaveForm(int surfaceItemId)
    {
        try
        {
            // The delete runs before the walk and rows are keyed only by surfaceItemId, so a
            // diagnosis that was closed since the last save loses its row.
            if (xData.DeleteTyped(
                "surfaceItemId",
                surfaceItemId.ToString(),
                typeof(oMedicalPatientDiagnosis),
                "pal_",
                false))
            {
                // Collects the rows saved with surfaceItemId 0 for the session hand-off at the
                // end.
                ArrayList diagnosisNotLinked = new ArrayList();
                //loop through the control layout looking for selected diagnosis
                foreach (Control c in divDiagnosis.Controls)
                {
                    // The exact-type test matches the divCat containers that LoadCategories adds;
                    // a child of any other type is skipped.
                    if (c.GetType().Equals(typeof(HtmlGenericControl)))
                    {
                        // The category ID comes from the container's own ID, e.g. "divCat7" gives
                        // "divCatDiag7".
                        HtmlGenericControl divCatDiag = (HtmlGenericControl)c.FindControl("divCatDiag" + c.ID.Replace("divCat", ""));
                        if (divCatDiag != null)
                        {
                            if (divCatDiag.Visible)
                            {
                                if (divCatDiag.Controls.Count > 0)
                                {
                                    // Controls[0] is divCatDiagRow, whose children are the
                                    // divCatDiagCol columns, one per diagnosis.
                                    foreach (Control c1 in divCatDiag.Controls[0].Controls)
                                    {
                                        // c1.Controls[0] is divDiag; these count checks keep the
                                        // Controls[0] accesses in range.
                                        if (c1.GetType().Equals(typeof(HtmlGenericControl)) && c1.Controls.Count > 0 && c1.Controls[0].Controls.Count > 0)
                                        {
                                            int diagId = 0;
                                            // A non-numeric suffix leaves diagId at 0, so that
                                            // control is skipped.
                                            Int32.TryParse(c1.ID.Replace("divCatDiagCol", ""), out diagId);

                                            if (diagId > 0)
                                            {
                                                HtmlGenericControl divDiagICD = (HtmlGenericControl)c1.Controls[0].FindControl("divDiagICD" + diagId.ToString());
                                                if (divDiagICD != null)
                                                {
                                                    if (divDiagICD.Visible)
                                                    {
                                                        // This is the same shape check as in PopulateForm.
                                                        // An open diagnosis that fails it produces no row.
                                                        if (divDiagICD.Controls.Count > 0 && divDiagICD.Controls[0].Controls.Count > 0 && divDiagICD.Controls[0].Controls[0].Controls.Count > 1 &&
                                                            divDiagICD.Controls[0].Controls[0].Controls[0].Controls.Count > 1 && divDiagICD.Controls[0].Controls[0].Controls[1].Controls.Count > 1)
                                                        {
                                                            oMedicalPatientDiagnosis pd = new oMedicalPatientDiagnosis();
                                                            pd.dateSaved = DateTime.Now;
                                                            pd.diagnosisId = diagId;
                                                            pd.surfaceItemId = surfaceItemId;

                                                            // With no user in session, the row is saved with
                                                            // userId 0.
                                                            int userId = 0;
                                                            if (utils.verifySession("user"))
                                                                userId = ((oUser)Session["user"]).recId;

                                                            pd.userIdSaved = userId;

                                                            // Controls[0] here is divPrimaryCol. A DropDownList
                                                            // reports its first item as selected when none is
                                                            // marked, so leaving it at "None selected" stores
                                                            // "0".
                                                            DropDownList ddPrimary = (DropDownList)divDiagICD.Controls[0].Controls[0].Controls[0].FindControl("ddPrimary" + diagId.ToString());
                                                            if (ddPrimary != null)
                                                                if (ddPrimary.SelectedItem != null)
                                                                    pd.primaryIcd = ddPrimary.SelectedItem.Value;

                                                            // Controls[1] here is divSecondaryCol.
                                                            ListBox ddSecondary = (ListBox)divDiagICD.Controls[0].Controls[0].Controls[1].FindControl("ddSecondary" + diagId.ToString());
                                                            if (ddSecondary != null)
                                                            {
                                                                // Builds the comma-joined form that PopulateForm
                                                                // splits, e.g. values 12 and 40 give "12,40"; with
                                                                // no selection it stays empty.
                                                                string secIcd = "";
                                                                foreach (ListItem li in ddSecondary.Items)
                                                                    if (li.Selected)
                                                                        if (secIcd == string.Empty)
                                                                            secIcd = li.Value;
                                                                        else
                                                                            secIcd += "," + li.Value;
                                                                pd.secondaryIcd = secIcd;
                                                            }

                                                            // The value SaveTyped returns becomes the row's
                                                            // recId, so the session list holds rows with their
                                                            // new ids.
                                                            pd.recId = xData.SaveTyped("recId",
                                                                                        typeof(oMedicalPatientDiagnosis),
                                                                                        pd,
                                                                                        "pal_",
                                                                                        false);

                                                            // A row saved with surfaceItemId 0 is not linked
                                                            // yet, so it is kept in session for the caller to
                                                            // link later.
                                                            if (pd.surfaceItemId == 0)
                                                                diagnosisNotLinked.Add(pd);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // When no unlinked rows were saved, the session entry is left as it was, not
                // cleared.
                if (diagnosisNotLinked.Count > 0)
                    Session["PatientDiagnosisItemsNotLinked"] = diagnosisNotLinked;
            }
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    protected void Page_Init(object sender, EventArgs e)
    {
        try
        {
            this.LoadCategories();
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// The category panel is found by the same numeric suffix as the button, e.g. "btnCat7" gives
    /// "divCatDiag7". Its visibility is what SaveForm reads.
    /// </summary>
    protected void btnCategory_Click(object sender, EventArgs e)
    {
        try
        {
            // The sender is a generated category button; the number at the end of its ID is the
            // category recId.
            Button btn = (Button)sender;
            if (btn != null)
            {
                // Two levels up from the button is divCat (button, then divCatBtn, then divCat).
                HtmlGenericControl divCatDiag = (HtmlGenericControl)btn.Parent.Parent.FindControl("divCatDiag" + btn.ID.Replace("btnCat", ""));
                if (divCatDiag != null)
                {
                    // The "selected" class tracks the open state, so a second click on an open
                    // category hides its panel. The diagnoses inside keep their own visibility,
                    // but SaveForm skips them while the category is closed.
                    if (btn.CssClass.Contains("selected"))
                    {
                        btn.RemoveCssClass("selected");
                        divCatDiag.Visible = false;
                    }
                    else
                    {
                        btn.AddCssClass("selected");
                        divCatDiag.Visible = true;
                    }
                }
            }
        }
        catch (Exception ERR)
        {
            exception.HandleException("diagnosis:", MethodBase.GetCurrentMethod().Name, ERR, Session["user"]);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Mirrors btnCategory_Click for a single diagnosis by toggling its ICD panel. Exceptions here
    /// are caught without logging or a redirect.
    /// </summary>
    protected void btnDiagnosis_Click(object sender, EventArgs e)
    {
        try
        {
            Button btn = (Button)sender;
            if (btn != null)
            {
                // Two levels up from the button is divCatDiagCol, which holds divDiagICD under
                // divDiag.
                HtmlGenericControl divDiagICD = (HtmlGenericControl)btn.Parent.Parent.FindControl("divDiagICD" + btn.ID.Replace("btnDiag", ""));
                if (divDiagICD != null)
                {
                    // Closing a diagnosis hides its panel, so SaveForm leaves it out and its row
                    // is removed on the next save.
                    if (btn.CssClass.Contains("selected"))
                    {
                        btn.RemoveCssClass("selected");
                        divDiagICD.Visible = false;
                    }
                    else
                    {
                        btn.AddCssClass("selected");
                        divDiagICD.Visible = true;
                    }
                }
            }
        }
        catch (Exception)
        {

        }
    }
}
