/*
 * Edits forms ("surfaces") and their fields for an admin page: a list of forms, one form's
 * settings and linked forms, and each field's type-dependent options, actions and layout. The form
 * and field being edited live in Session["surface"] and Session["surfaceField"], and a save
 * updates the record when that entry exists and inserts a new one otherwise. Lookup lists are
 * bound once on first load, ToggleFieldTypes decides which option rows show, and the save methods
 * read several rows only while visible. Form and field saves regenerate the preview control
 * through BuildControl, and form data can be exported to and imported from Excel.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using framework_business;
using framework_library;
using System.Data.Odbc;
using System.Reflection;
using Telerik.Web.UI;
using System.IO;
using System.Web.Profile;

public partial class controls_admin_surface : System.Web.UI.UserControl
{
    /// <summary>
    /// Folder of the module controls. BuildControl joins it with the SurfaceApp module's control
    /// file name to get the template that generated form controls are built from.
    /// </summary>
    private const string controlPath = "~/controls/";
    /// <summary>
    /// Folder where generated form controls are written and loaded from. The preview looks for
    /// "&lt;form name&gt;.ascx.cs" here and loads "&lt;form name&gt;.ascx", so a form's stored name
    /// decides its file names.
    /// </summary>
    private const string surfacePath = "~/controls/surface/";
    /// <summary>
    /// Export folder. Each export writes "&lt;display text stripped of characters and
    /// spaces&gt;.xlsx" here, deleting an earlier file with that name first, and then sends that
    /// file to the browser.
    /// </summary>
    private const string tempPath = "~/upload/temp/";

    #region Surface

    /// <summary>
    /// Fills the form list repeater. Unlike the other form lists in this control, the query passes
    /// no isActive criterion, so deactivated forms are still returned and shown.
    /// </summary>
    private void BindSurfaceData()
    {
        try
        {
            ArrayList _surface = xData.GetTypedCollection("recId", typeof(oSurface), "surface", "pal_", false);
            rptSurfaceList.DataSource = _surface;
            rptSurfaceList.DataBind();
        }
        catch (Exception exc)
        {
            // Every handler in this control follows this pattern: the error is logged with the
            // session user and turned into a redirect to /error. Redirect is called with false, so
            // the rest of the request still runs, which is why the save handlers check
            // Response.RedirectLocation.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies a form record into the form settings inputs and only reads it. btnNewSurface_Click
    /// passes a new, empty oSurface to clear the inputs, and lnkEdit_Click passes the stored record
    /// it loaded.
    /// </summary>
    private void PopulatePageFormValues(ref oSurface _Surface)
    {
        try
        {
            txtSurface.Value = _Surface.surface;
            chkActive.Checked = _Surface.isActive;
            chkModal.Checked = _Surface.isModal;
            chkPublished.Checked = _Surface.isPublished;
            chkDefaultToForm.Checked = _Surface.isDefaultToForm;
            chkIsWizzard.Checked = _Surface.isWizzard;
            chkIsComparable.Checked = _Surface.isComparable;
            // The column count shows for comparable surfaces only, so another surface does not keep the last one's box.
            divColumnCount.Visible = chkIsComparable.Checked;
            if (chkIsComparable.Checked)
            {
                txtColumnCount.Text = _Surface.columnCount.ToString();
                divColumnCount.Visible = true;
            }
            chkIsLinkedSurface.Checked = _Surface.isLinkedSurface;
            
            chkIsDisableRequired.Checked = _Surface.isDisableRequired;
            // Rebinds the linked-form list for this form's id, leaving the form itself out and
            // preselecting its stored links. A new, empty form has id 0, so no link is
            // preselected.
            BindLinkedSurfaces(_Surface.recId);
            divLinkedSurfaces.Visible = chkIsLinkedSurface.Checked;

            chkLinkUser.Checked = _Surface.linkUser;
            chkCapitalize.Checked = _Surface.isCapitalizeInput;

            // Starts unticked so that a form whose action id matches no "Surface Save" action,
            // such as a new form, does not keep the tick left from the form shown before.
            chkCustomActionOnSave.Checked = false;
            // The custom save checkbox is ticked when the form's action is "Surface Save".
            var actions = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "recId", _Surface.surfaceActionId.ToString(), "", "pal_", false);
            foreach (oSurfaceAction sa in actions)
            {
                if (sa.action == "Surface Save")
                    chkCustomActionOnSave.Checked = true;
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the form settings inputs back into the record passed by ref and stores nothing
    /// itself. Its callers save afterwards, but first check Response.RedirectLocation, because an
    /// error here is caught and turned into a redirect instead of being thrown to them.
    /// </summary>
    private void SavePageFormValues(ref oSurface _Surface)
    {
        try
        {
            _Surface.surface = txtSurface.Value;
            _Surface.isActive = chkActive.Checked;
            // The internal name is the display name with characters stripped and spaces removed.
            // It is used for the uniqueness check and for generated file names.
            _Surface.name = utils.stripCharacters(txtSurface.Value).Replace(" ", "");
            _Surface.isModal = chkModal.Checked;
            _Surface.isPublished = chkPublished.Checked;
            _Surface.isDefaultToForm = chkDefaultToForm.Checked;
            _Surface.isWizzard = chkIsWizzard.Checked;
            _Surface.isComparable = chkIsComparable.Checked;
            // The column count is saved only while its input is shown. Otherwise the earlier value
            // is kept. Non-numeric text throws and goes to the error page, and the save stops.
            if (divColumnCount.Visible)
                _Surface.columnCount = Convert.ToInt32(txtColumnCount.Text);
            _Surface.isLinkedSurface = chkIsLinkedSurface.Checked;
            _Surface.isDisableRequired = chkIsDisableRequired.Checked;
            _Surface.linkUser = chkLinkUser.Checked;
            _Surface.isCapitalizeInput = chkCapitalize.Checked;
            // The action id is reset to 0 and set again only when the custom save option is
            // ticked. It then takes the first action named "Surface Save".
            _Surface.surfaceActionId = 0;


            if (chkCustomActionOnSave.Checked)
            {
                //Surface Save action
                var sa = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "action", "Surface Save", "", "pal_", false);
                // Only the first row named "Surface Save" is used. If no such action exists, the
                // id stays 0 even though the box is ticked.
                foreach (oSurfaceAction action in sa)
                {
                    _Surface.surfaceActionId = action.recId;
                    break;
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Switches between the form list and the form editor. Any other panel name leaves both panels
    /// as they are, but the result message is still hidden, so an old message never carries over to
    /// the next view.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case "pnlSurfaceApp":
                pnlSurfaceApp.Visible = true;
                pnlSurfaceList.Visible = false;
                break;
            case "pnlSurfaceList":
                pnlSurfaceApp.Visible = false;
                pnlSurfaceList.Visible = true;
                break;
        }
        pnlResult.Visible = false;
    }

    /// <summary>
    /// Regenerates the form's control files from the SurfaceApp module's template into surfacePath.
    /// It runs after each form save, field save, field deletion and import, so the preview reflects
    /// the stored form. It is static and uses no page state.
    /// </summary>
    private static void BuildControl(oSurface surface)
    {
        // Only the SurfaceApp module entry is used. Its control path is the template for
        // generating the form's preview control.
        var module = xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", ((int)pNums.Module.SurfaceApp).ToString(), "", "pal_", false);
        foreach (oModule mod in module)
        {
            // If no SurfaceApp module row is found, the loop body never runs and no control is
            // generated, without any error.
            surfaceHandler.BuildSurfaceAppTemplate(surface, controlPath + mod.control, surfacePath, true);
        }
    }

    /// <summary>
    /// Fills the tab filter with the form's tab fields in sequence order. Without a form in session
    /// the list is left exactly as it was.
    /// </summary>
    private void BindFilterTabs()
    {
        oSurface _surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                _surface = (oSurface)Session["surface"];

                //load tab
                int tabId = (int)pNums.FieldType.Tab;

                DataTable surfaceTables;
                surfaceTables = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _surface.recId + "," + tabId, "sequence", "pal_", false);

                ddTabs.DataSource = surfaceTables;
                ddTabs.DataTextField = "surfaceFieldDisplay";
                ddTabs.DataValueField = "recId";
                ddTabs.DataBind();
                // The prompt is inserted after DataBind so the bind does not replace it. Its value
                // "0" is what BindFilterGroups and BindSurfaceFields treat as no tab chosen.
                ddTabs.Items.Insert(0, new ListItem("tabs..", "0"));
            }
        }
        catch (Exception e)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, e, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the group filter with the form's groups and sketches, narrowed to direct children of
    /// the selected tab when one is chosen. It runs when the tab filter changes and after field
    /// saves, always before BindSurfaceFields, which reads this list's selection.
    /// </summary>
    private void BindFilterGroups()
    {
        oSurface _surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                _surface = (oSurface)Session["surface"];

                // Group and sketch type ids are joined with '|' to form the alternatives in the
                // query criteria.
                string fieldTypes = ((int)pNums.FieldType.Group) + "|" + (int)pNums.FieldType.Sketch;
                // 0 stands for no tab. TryParse also leaves it 0 for a non-numeric value, which
                // falls back to listing all groups and sketches of the form.
                int tabId = 0;

                if (ddTabs.SelectedValue != null && ddTabs.SelectedValue != "0")
                    int.TryParse(ddTabs.SelectedValue, out tabId);

                DataTable surfaceGroups = new DataTable();
                // With a tab selected, only groups and sketches directly under that tab are
                // listed.
                if (tabId > 0)
                    //load parent groups only containing id of selected tab
                    surfaceGroups = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,parentId", _surface.recId + ",~()" + fieldTypes + "," + tabId, "sequence", "pal_", false);
                else
                    //load parent groups only
                    surfaceGroups = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _surface.recId + ",~()" + fieldTypes, "sequence", "pal_", false);

                ddGroups.DataSource = surfaceGroups;
                ddGroups.DataTextField = "surfaceFieldDisplay";
                ddGroups.DataValueField = "recId";
                ddGroups.DataBind();
                // Value "0" makes BindSurfaceFields fall back to the tab filter.
                ddGroups.Items.Insert(0, new ListItem("groups..", "0"));
            }
        }
        catch (Exception e)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, e, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the field type list with active types in id order and then runs ToggleFieldTypes,
    /// which reads the selected type. A drop-down list with items always reports a selection, so
    /// the first type is in effect; with no active type, the empty value fails to parse inside
    /// ToggleFieldTypes and the error page is shown.
    /// </summary>
    private void BindFieldTypes()
    {
        try
        {
            DataTable surfaceTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldType), "isActive", "1", "recId", "pal_", false);
            ddFieldTypes.DataSource = surfaceTypes;
            ddFieldTypes.DataTextField = "surfaceFieldType";
            ddFieldTypes.DataValueField = "recId";
            ddFieldTypes.DataBind();

            ToggleFieldTypes();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Active date types in id order. No prompt is inserted, so PopulateFieldFormValues falls back
    /// to the first entry when a date field's stored type is not listed.
    /// </summary>
    private void BindSurfaceDateTypes()
    {
        try
        {
            DataTable surfaceDateTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceDateType), "isActive", "1", "recId", "pal_", false);
            ddSurfaceDateType.DataSource = surfaceDateTypes;
            ddSurfaceDateType.DataTextField = "surfaceDateType";
            ddSurfaceDateType.DataValueField = "recId";
            ddSurfaceDateType.DataBind();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists active modules flagged isSurfaceField, the modules a control linker field may host.
    /// The module id is the item value, and SaveFieldFormValues stores it as text in
    /// controlledValue.
    /// </summary>
    private void BindControls()
    {
        try
        {
            DataTable controls = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "isActive,isSurfaceField", "1,1", "recId", "pal_", false);
            ddControls.DataSource = controls;
            ddControls.DataTextField = "module";
            ddControls.DataValueField = "recId";
            ddControls.DataBind();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the parent list with fields of the form in session whose types may hold the selected
    /// field type, with "None" (0) first. It parses ddFieldTypes.SelectedValue, so the type list
    /// must be bound and set before this runs; ToggleFieldTypes and PopulateFieldFormValues both
    /// call it after the type is set.
    /// </summary>
    private void BindParentFields()
    {
        oSurface _surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                _surface = (oSurface)Session["surface"];

                string fieldTypes = ((int)pNums.FieldType.Group) + "|" + (int)pNums.FieldType.Sketch;
                // Valid parents depend on the field type: groups and sketches may sit under a
                // tab, tabs under a group, and other fields under any group or sketch.
                if (int.Parse(ddFieldTypes.SelectedValue) == ((int)pNums.FieldType.Group) || int.Parse(ddFieldTypes.SelectedValue) == ((int)pNums.FieldType.Sketch))
                    fieldTypes = ((int)pNums.FieldType.Tab).ToString();
                else if (int.Parse(ddFieldTypes.SelectedValue) == ((int)pNums.FieldType.Tab))
                    fieldTypes = ((int)pNums.FieldType.Group).ToString();

                DataTable surfaceFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _surface.recId + ",~()" + fieldTypes, "sequence", "pal_", false);
                ddParentFields.DataSource = surfaceFields;
                ddParentFields.DataTextField = "surfaceFieldDisplay";
                ddParentFields.DataValueField = "recId";
                ddParentFields.DataBind();
                ddParentFields.Items.Insert(0, new ListItem("None", "0"));
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds both picklist sources: lookup categories by id and picklist modules by object name,
    /// each headed by "select..." with value 0. It runs on first load and again when the picklist
    /// and category dialogs close, so entries added there become choosable.
    /// </summary>
    private void BindLookupCategories()
    {
        try
        {
            DataTable _categories = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookupCategory), "isActive", "1", "lookupCategory", "pal_", false);
            ddLookupCategory.DataSource = _categories;
            ddLookupCategory.DataValueField = "recId";
            ddLookupCategory.DataTextField = "lookupCategory";
            ddLookupCategory.DataBind();
            ddLookupCategory.Items.Insert(0, new ListItem("select...", "0"));

            DataTable picklistModules = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oModule), "isActive,isPicklist", "1,1", "module", "pal_", false);
            // Cleared first because the module items are added one by one rather than by DataBind,
            // so a second call would otherwise append every module again.
            ddModuleLookup.Items.Clear();
            foreach (DataRow dr in picklistModules.Rows)
            {
                // Picklist modules are stored by object name, not id, so a field's
                // relationalObject holds that name.
                ddModuleLookup.Items.Add(new ListItem(dr["module"].ToString(), dr["objectName"].ToString()));
            }
            ddModuleLookup.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the field repeater for the form in session, filtered by the selected group or tab, and
    /// empties it when no form is in session. The grid options button and its separator show only
    /// when at least one row was bound, and the update panel is refreshed because this runs from
    /// partial postbacks.
    /// </summary>
    private void BindSurfaceFields()
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface _surface = (oSurface)Session["surface"];
                ArrayList surfaceFields = new ArrayList();

                //Check if a group or sub group is select, if so filter by that
                int parentId = 0;
                // A selected group takes priority over a selected tab, and with neither selected,
                // every field of the form is listed.
                if (ddGroups.SelectedValue != null && ddGroups.SelectedValue != "0")
                    int.TryParse(ddGroups.SelectedValue, out parentId);
                else if (ddTabs.SelectedValue != null && ddTabs.SelectedValue != "0")
                    int.TryParse(ddTabs.SelectedValue, out parentId);

                // The parentId criterion matches direct children only. With just a tab selected,
                // fields nested inside that tab's groups are not listed; they appear once their
                // group is selected.
                if (parentId > 0)
                    surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId, parentId", _surface.recId + "," + parentId, "sequence,parentId", "pal_", false);
                else
                    surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", _surface.recId.ToString(), "sequence,parentId", "pal_", false);
                
                rptSurfaceFields.DataSource = surfaceFields;
                rptSurfaceFields.DataBind();
            }
            else
            {
                rptSurfaceFields.DataSource = null;
                rptSurfaceFields.DataBind();
            }
            lblPipe.Visible = (rptSurfaceFields.Items.Count > 0);
            btnGrid.Visible = (rptSurfaceFields.Items.Count > 0);
            upSurface.Update();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Active forms in id order for a "Sum" aggregation's source form, with "select..." as 0. The
    /// chosen id is stored in actionValue and later parsed back with int.Parse by
    /// SetActionFieldValues and ddAggregationSurface_SelectedIndexChanged.
    /// </summary>
    private void BindAggregationSurface()
    {
        try
        {
            DataTable surfaces = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "recId", "pal_", false);
            ddAggregationSurface.DataSource = surfaces;
            ddAggregationSurface.DataTextField = "surface";
            ddAggregationSurface.DataValueField = "recId";
            ddAggregationSurface.DataBind();
            ddAggregationSurface.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists active forms by numeric id for a label source field and then appends three keyword
    /// entries. Because ids and keywords share one list, code reading the selection checks for the
    /// keywords before treating the value as a form id.
    /// </summary>
    private void BindLabelSourceSurface()
    {
        try
        {
            DataTable surfaces = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "recId", "pal_", false);
            ddLabelSurface.DataSource = surfaces;
            ddLabelSurface.DataTextField = "surface";
            ddLabelSurface.DataValueField = "recId";
            ddLabelSurface.DataBind();
            ddLabelSurface.Items.Insert(0, new ListItem("select...", "0"));

            //manually added
            ddLabelSurface.Items.Add(new ListItem("Logged User", "user"));
            ddLabelSurface.Items.Add(new ListItem("Logged Date", "date"));
            ddLabelSurface.Items.Add(new ListItem("Static Label", "static"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists the active fields of the given form whose types hold one showable value, as sources
    /// for a label. The id string comes from ddLabelSurface, so both callers skip this for the
    /// keyword entries.
    /// </summary>
    private void BindLabelSourceFields(string surfaceId)
    {
        try
        {
            // Picture, Grid, Surface, Group, Tab and the other layout or linking types are not in
            // this list, so none of them can be chosen as a label's source.
            string fitlerString = ((int)pNums.FieldType.Text).ToString() + "|" + ((int)pNums.FieldType.Integer).ToString() + "|" +
                                        ((int)pNums.FieldType.Decimal).ToString() + "|" + ((int)pNums.FieldType.ComboBox).ToString() + "|" +
                                        ((int)pNums.FieldType.Date).ToString() + "|" + ((int)pNums.FieldType.Time).ToString() + "|" +
                                        ((int)pNums.FieldType.RadioButton).ToString() + "|" + ((int)pNums.FieldType.Calendar).ToString() + "|" +
                                        ((int)pNums.FieldType.Computed).ToString() + "|" + ((int)pNums.FieldType.Image).ToString() + "|" +
                                        ((int)pNums.FieldType.Money).ToString() + "|" + ((int)pNums.FieldType.Password).ToString() + "|" +
                                        ((int)pNums.FieldType.MultiSelect).ToString() + "|" + ((int)pNums.FieldType.CheckboxList).ToString() + "|" +
                                        ((int)pNums.FieldType.AutoCompleteBox).ToString();

            // The fields are ordered by record id, not by their sequence in the form.
            DataTable fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceId,surfaceFieldTypeId", "1," + surfaceId + ",~()" + fitlerString, "recId", "pal_", false);
            // The computed column shows the display text and name together, for example "Home
            // Phone (Contact_HomePhone)".
            fields.Columns.Add("NameWithDisplay", typeof(string), "surfaceFieldDisplay + ' (' + surfaceFieldName+')'");

            //get surface source
            ddLabelSource.DataSource = fields;
            ddLabelSource.DataTextField = "NameWithDisplay";
            ddLabelSource.DataValueField = "recId";
            ddLabelSource.DataBind();
            ddLabelSource.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Active validation types with "none" as 0. SaveFieldFormValues stores the selected id only
    /// while the validation type row is visible, which ToggleFieldTypes turns on for text fields
    /// alone.
    /// </summary>
    private void BindValidationTypes()
    {
        try
        {
            DataTable valTypes = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceFieldValidationType), "isActive", "1", "recId", "pal_", false);
            ddlValidationType.DataSource = valTypes;
            ddlValidationType.DataTextField = "validationType";
            ddlValidationType.DataValueField = "recId";
            ddlValidationType.DataBind();
            ddlValidationType.Items.Insert(0, new ListItem("none", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Active action types in id order with "select..." as 0. SetActionProperties treats index 0 as
    /// no action type chosen and keeps every row below it hidden.
    /// </summary>
    private void BindActionTypes()
    {
        try
        {
            DataTable types = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceActionType), "isActive", "1", "recId", "pal_", false);
            ddActionTypes.DataSource = types;
            ddActionTypes.DataTextField = "actionType";
            ddActionTypes.DataValueField = "recId";
            ddActionTypes.DataBind();
            ddActionTypes.Items.Insert(0, new ListItem("select...", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Lists the active actions of one type, with the type id passed as a string. This method only
    /// ever shows the action row, never hides it, so callers that need it hidden, such as
    /// PopulateFieldFormValues, hide it first.
    /// </summary>
    private void BindActions(string actionTypeId)
    {
        try
        {
            DataTable actions = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceAction), "isActive,actionType", "1," + actionTypeId, "recId", "pal_", false);
            ddActions.DataSource = actions;
            ddActions.DataTextField = "action";
            ddActions.DataValueField = "recId";
            ddActions.DataBind();
            ddActions.Items.Insert(0, new ListItem("select...", "0"));

            // The action row is shown only when at least one action exists beyond the prompt.
            if (ddActions.Items.Count > 1)
                actionGroup.Visible = true;
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds the same field list into both source lists, showing field names with field ids as
    /// values and no prompt. The first list's row is shown when it has items but not hidden when it
    /// has none.
    /// </summary>
    private void BindActionSource(string fieldTypeIds, int surfaceId = 0)
    {
        try
        {
            DataTable fields = new DataTable();
            // A form id of 0 means no form filter, so fields of matching types from every active
            // form are listed.
            if (surfaceId == 0)
                fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceFieldTypeId", "1,~()" + fieldTypeIds, "recId", "pal_", false);
            else
                fields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceId,surfaceFieldTypeId", "1," + surfaceId + ",~()" + fieldTypeIds, "recId", "pal_", false);

            ddActionSource.DataSource = fields;
            ddActionSource.DataTextField = "surfaceFieldName";
            ddActionSource.DataValueField = "recId";
            ddActionSource.DataBind();
            if (ddActionSource.Items.Count > 0)
                actionSourceGroup.Visible = true;

            // The second list receives the same fields for Divide's divisor. The Ranking case
            // rebinds it afterwards with group-by fields, and its row's visibility is left to the
            // callers.
            ddActionSource2.DataSource = fields;
            ddActionSource2.DataTextField = "surfaceFieldName";
            ddActionSource2.DataValueField = "recId";
            ddActionSource2.DataBind();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Active forms in id order for a Lookup action, with no prompt. The chosen id is saved in
    /// actionValue when the field's action type is Value.
    /// </summary>
    private void BindLookupCalcSurface()
    {
        try
        {
            DataTable surface = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive", "1", "recId", "pal_", false);
            ddLookupCalcSurface.DataSource = surface;
            ddLookupCalcSurface.DataTextField = "surface";
            ddLookupCalcSurface.DataValueField = "recId";
            ddLookupCalcSurface.DataBind();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["admin"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills both sequence lists once, on first load. Items are added rather than bound, so a
    /// second call would append another run of the same numbers.
    /// </summary>
    private void BindSequence()
    {
        try
        {
            // Sequence choices run from 0 to 99.
            for (int i = 0; i < 100; i++)
            {
                // Text and value are the same number, so reading either on save gives the same
                // result.
                ddSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
                ddGridSequence.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Active user types in their own sequence order, valued by id, with no prompt entry.
    /// </summary>
    private void BindAccessLevel()
    {
        try
        {
            DataTable types = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oUserType), "isActive", "1", "sequence", "pal_", false);
            ddAccessLevel.DataSource = types;
            ddAccessLevel.DataTextField = "userType";
            ddAccessLevel.DataValueField = "recId";
            ddAccessLevel.DataBind();
        }
        catch (Exception exc)
        {
            exception.HandleException("Content:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Switches between the field list and the field editor; an unknown panel name changes neither,
    /// and the field result message is hidden every time.
    /// </summary>
    private void TogglePanelsSurfaceFields(string panelName)
    {
        switch (panelName)
        {
            case "pnlSurfaceField":
                pnlSurfaceField.Visible = true;
                pnlSurfaceFields.Visible = false;
                break;
            case "pnlSurfaceFields":
                pnlSurfaceField.Visible = false;
                pnlSurfaceFields.Visible = true;
                break;
        }
        pnlResultSurfaceField.Visible = false;
    }

    /// <summary>
    /// Loads a field record into the field editor; a new oSurfaceField clears it. All lookup lists
    /// must already be bound, which Page_Load does on first load. The edit and new-field handlers
    /// then run ToggleFieldTypes, which resets most option rows again from the type and the
    /// selections made here.
    /// </summary>
    private void PopulateFieldFormValues(ref oSurfaceField _SurfaceField)
    {
        try
        {
            chkActiveField.Checked = _SurfaceField.isActive;
            chkGridActive.Checked = _SurfaceField.isGrid;
            chkIsGrouped.Checked = _SurfaceField.isGrouped;
            chkFilter.Checked = _SurfaceField.isFilter;
            chkRequired.Checked = _SurfaceField.required;
            chkIsAutoPostback.Checked = _SurfaceField.isAutoPostback;
            chkDefaultCurrent.Checked = _SurfaceField.defaultToCurrent;
            dtDefaultDate.Text = _SurfaceField.defaultValue;
            chkHiddenField.Checked = _SurfaceField.isHidden;
            chkHiddenWizzard.Checked = _SurfaceField.isHiddenFromWizzard;
            chkHiddenView.Checked = _SurfaceField.isHiddenFromView;
            chkHiddenForm.Checked = _SurfaceField.isHiddenFromForm;
            chkReadOnlyField.Checked = _SurfaceField.isReadOnly;
            chkUnique.Checked = _SurfaceField.isUnique;
            chkComparable.Checked = _SurfaceField.isComparable;
            chkAlternateView.Checked = _SurfaceField.alternateView;
            chkLabelHidden.Checked = _SurfaceField.isLabelHidden;
            chkGroupDefaultCollapsed.Checked = false;
            // Groups reuse isControlled to mean "collapsed by default", so it is read only for
            // groups.
            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Group))
                chkGroupDefaultCollapsed.Checked = _SurfaceField.isControlled;
            chkNewLine.Checked = _SurfaceField.isOnNewLine;
            chkBottomBorder.Checked = _SurfaceField.hasBottomBorder;
            chkFullBorder.Checked = _SurfaceField.hasFullBorder;
            
            txtLength.Value = _SurfaceField.length.ToString();
            txtDisplay.Value = _SurfaceField.surfaceFieldDisplay;
            txtPlaceholder.Value = _SurfaceField.placeholder;

            // The row limit input shows relationalValues, the column grid fields use for their row
            // limit and label sources for their static text.
            txtRowLimit.Value = _SurfaceField.relationalValues;

            // The type is selected only when it is listed, so an inactive stored type leaves the
            // previous selection, and BindParentFields just below uses whatever type is selected.
            if (ddFieldTypes.Items.FindByValue(_SurfaceField.surfaceFieldTypeId.ToString()) != null)
                ddFieldTypes.SelectedValue = _SurfaceField.surfaceFieldTypeId.ToString();
            // Rebound after the type is set, because which fields may be a parent depends on the
            // type.
            BindParentFields();
            // If the stored parent is not a valid parent for this type, or is 0, "None" as the
            // first item stays selected.
            if (ddParentFields.Items.FindByValue(_SurfaceField.parentId.ToString()) != null)
                (ddParentFields.Items.FindByValue(_SurfaceField.parentId.ToString())).Selected = true;

            // The field's sequences are selected (0 for a new field); the save step reads the number back from the item text.
            if (ddSequence.Items.FindByValue(_SurfaceField.sequence.ToString()) != null)
                ddSequence.SelectedValue = _SurfaceField.sequence.ToString();

            // The grid sequence is restored the same way and read back from its item text on save.
            if (ddGridSequence.Items.FindByValue(_SurfaceField.gridSequence.ToString()) != null)
                ddGridSequence.SelectedValue = _SurfaceField.gridSequence.ToString();

            // A level of 0, or one no longer listed, leaves the list on its current item, which
            // may be the one from the field shown before, and SaveFieldFormValues saves that item.
            if (_SurfaceField.accessLevel > 0)
                if (ddAccessLevel.Items.FindByValue(_SurfaceField.accessLevel.ToString()) != null)
                    ddAccessLevel.SelectedValue = _SurfaceField.accessLevel.ToString();

            // This assumes the stored category exists in the list. SelectedValue throws otherwise,
            // and the error page is shown.
            ddLookupCategory.SelectedValue = _SurfaceField.lookupCategory.ToString();

            // A module is chosen only when one is stored and listed. Otherwise the list keeps its
            // current item, and on save relationalObject is written only when that item is not the
            // prompt.
            if (_SurfaceField.relationalObject.ToString().Length > 0)
                if (ddModuleLookup.Items.FindByValue(_SurfaceField.relationalObject.ToString()) != null)
                    ddModuleLookup.SelectedValue = _SurfaceField.relationalObject.ToString();

            //label source field
            if (_SurfaceField.relationalSurface.ToString().Length > 0)
                if (ddLabelSurface.Items.FindByValue(_SurfaceField.relationalSurface.ToString()) != null)
                {
                    ddLabelSurface.SelectedValue = _SurfaceField.relationalSurface.ToString();
                    // The keywords "user", "date" and "static" are not form ids, so source fields
                    // are loaded only for real forms. Static labels show the stored text instead.
                    if (!(ddLabelSurface.SelectedValue == "user" || ddLabelSurface.SelectedValue == "date" || ddLabelSurface.SelectedValue == "static"))
                    {
                        BindLabelSourceFields(ddLabelSurface.SelectedValue);
                        labelSourceGroup.Visible = true;
                        labelStaticGroup.Visible = false;
                    }
                    if (ddLabelSurface.SelectedValue == "static")
                    {
                        labelSourceGroup.Visible = false;
                        labelStaticGroup.Visible = true;
                        txtStaticLabel.Text = _SurfaceField.relationalValues;
                        
                    }
                }
            // The stored source field is selected in this second pass, after the branch above has
            // bound ddLabelSource for the stored form. For keyword sources the list still holds
            // whatever it held before.
            if (_SurfaceField.relationalSurface.ToString().Length > 0)
                if (ddLabelSurface.Items.FindByValue(_SurfaceField.relationalSurface.ToString()) != null)
                    if (_SurfaceField.relationalFields.ToString().Length > 0)
                        if (ddLabelSource.Items.FindByValue(_SurfaceField.relationalFields.ToString()) != null)
                            ddLabelSource.SelectedValue = _SurfaceField.relationalFields.ToString();
            
            // Defaults used when no size is stored: 6 for the control and 4 for the label.
            ddFieldSize.SelectedValue = "6";
            // A stored size that is not among the list's options keeps the default just set.
            if (_SurfaceField.surfaceFieldSize > 0)
                if (ddFieldSize.Items.FindByValue(_SurfaceField.surfaceFieldSize.ToString()) != null)
                    ddFieldSize.SelectedValue = _SurfaceField.surfaceFieldSize.ToString();

            ddLabelSize.SelectedValue = "4";
            if (_SurfaceField.labelSize > 0)
                if (ddLabelSize.Items.FindByValue(_SurfaceField.labelSize.ToString()) != null)
                    ddLabelSize.SelectedValue = _SurfaceField.labelSize.ToString();

            //surface app field
            if (ddSurfaceApps.Items.FindByValue(_SurfaceField.relationalSurface) != null)
            {
                // A stored name found in the form list selects it and loads that form's fields, so
                // the stored field can be selected just below.
                ddSurfaceApps.SelectedValue = _SurfaceField.relationalSurface;
                BindSurfaceAppFields(_SurfaceField.relationalSurface);
            }
            else
            {
                // Any other value, including a label source's id or keyword sharing this column,
                // resets the form list to the prompt and leaves only the field prompt.
                ddSurfaceApps.SelectedValue = "0";
                BindSurfaceAppFields("0");
            }
            // Relational fields store the chosen field id as text in relationalFields. An id that
            // is not listed falls back to "0", which the save handler refuses for relational
            // fields.
            if (ddSurfaceAppFields.Items.FindByValue(_SurfaceField.relationalFields) != null)
                ddSurfaceAppFields.SelectedValue = _SurfaceField.relationalFields;
            else
                ddSurfaceAppFields.SelectedValue = "0";

            //Content
            if (_SurfaceField.contentId != 0)
            {
                // contentId holds a content id for content fields and a composite's canvas id for
                // composite fields. Assigning SelectedValue an id that is not listed throws, which
                // sends the editor to the error page.
                if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Content)
                    ddContent.SelectedValue = _SurfaceField.contentId.ToString();
                if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Composite)
                    ddComposite.SelectedValue = _SurfaceField.contentId.ToString();
            }
            // The checkbox takes isControlled for every type here. For a confidential notes linker
            // it is cleared again below, because there the flag holds the confidential setting.
            chkIsControlled.Checked = _SurfaceField.isControlled;
            if (chkIsControlled.Checked)
                controlledValue.Visible = true;
            else
                controlledValue.Visible = false;
            txtControlledValue.Value = _SurfaceField.controlledValue;
            txtControlText.Value = _SurfaceField.controlText;

            //computed value
            actionTypeGroup.Visible = false;
            actionGroup.Visible = false;
            actionSourceGroup.Visible = false;
            actionValueGroup.Visible = false;
            actionSourceGroup2.Visible = false;
            lookupCalcSurfaceGroup.Visible = false;
            stylingTextColourGroup.Visible = false;
            // Action settings are loaded only for types that can carry an action. Layout, media
            // and relational types skip them.
            if ((_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Picture) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Composite) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Content) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Diagram) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Group) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Sketch) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Image) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.EmailAddress) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Password) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.MoneyNoDecimal) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Surface) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Tab) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.ImageMap) &&
                (_SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.ControlLinker))
            {
                SetActionFieldValues(_SurfaceField);
            }

            //surface mapping
            mapFieldsGroup.Visible = false;
            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.ImageMap) ||
                (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Diagram)))
            {
                mapFieldsGroup.Visible = true;
            }
            
            //Controls
            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.ControlLinker))
            {
                // A control linker keeps its module id as text in controlledValue, and the module
                // list is searched for it by value.
                controlsGroup.Visible = true;
                if (ddControls.Items.FindByValue(_SurfaceField.controlledValue) != null)
                {
                    ddControls.SelectedValue = _SurfaceField.controlledValue;
                    
                    // Module ids are compared as strings because controlledValue stores the id as
                    // text.
                    if (_SurfaceField.controlledValue == ((int)pNums.Module.ImageMap).ToString())
                    {
                        //set image map attributes
                        controlsImageMapGroup.Visible = true;
                        if (_SurfaceField.placeholder != string.Empty)
                        {
                            // The image map's picture file name is stored in placeholder, so the
                            // preview is shown from the image upload folder only when a name is
                            // stored.
                            imgImageMapPreview.ImageUrl = "~/upload/image/" + _SurfaceField.placeholder;
                            imgImageMapPreview.Visible = true;
                        }
                        else
                            imgImageMapPreview.Visible = false;
                    }
                    else
                        controlsImageMapGroup.Visible = false;
                    
                    //confidential notes
                    if (_SurfaceField.controlledValue == ((int)pNums.Module.ConfidentialImageNotes).ToString())
                    {
                        // The confidential flag moves to its own checkbox, and the controlled
                        // checkbox is cleared and its row hidden, since for this module
                        // isControlled does not mean "controlled".
                        divConfidentialNotes.Visible = true;
                        chkIsConfidential.Checked = _SurfaceField.isControlled;
                        chkIsControlled.Checked = false;
                        isControlled.Visible = false;
                    }
                    else
                        divConfidentialNotes.Visible = false;
                }
                else
                {
                    ddControls.SelectedValue = "0";
                    controlsImageMapGroup.Visible = false;
                }
            }

            //Date field type
            if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Date)
            {
                // The date type row is only turned on here; hiding it for other types is left to
                // ToggleFieldTypes.
                dateTypeGroup.Visible = true;

                if (ddSurfaceDateType.Items.FindByValue(_SurfaceField.surfaceDateTypeId.ToString()) != null)
                    ddSurfaceDateType.SelectedValue = _SurfaceField.surfaceDateTypeId.ToString();
                else
                    ddSurfaceDateType.SelectedIndex = 0;
            }

            //Text field type
            ddlValidationType.SelectedValue = "0";
            // Reset to "none" first, so a non-text field, or a text field whose stored type is not
            // listed, shows none rather than the previous field's type.
            if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Text)
                if (ddlValidationType.Items.FindByValue(_SurfaceField.validationType.ToString()) != null)
                    ddlValidationType.SelectedValue = _SurfaceField.validationType.ToString();

            chkBulkUpdate.Checked = _SurfaceField.enableBulkUpdate;
            chkCurrency.Checked = _SurfaceField.isCurrency;
            chkVerticalHeader.Checked = _SurfaceField.isVerticalHeader;

            chkSummaryGrid.Checked = false;
            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Grid))
                chkSummaryGrid.Checked = _SurfaceField.isControlled;
            // Grids reuse isControlled to mean "summary grid".
            chkIsCloneable.Checked = _SurfaceField.isCloneable;
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// This rebuilds the action inputs from a stored field in dependency order: the type, then
    /// actions of that type, then the sources for the chosen action, and finally the selected
    /// source.
    /// </summary>
    private void SetActionFieldValues(oSurfaceField _SurfaceField)
    {
        // Nothing is restored when the stored action type is not in the list, for example a field
        // saved without an action. The action rows then stay hidden from the caller's reset.
        if (ddActionTypes.Items.FindByValue((_SurfaceField.actionType).ToString()) != null)
        {
            ddActionTypes.SelectedValue = (_SurfaceField.actionType).ToString();
            // The actions of the type must be bound before the stored action can be found and
            // selected in that list.
            BindActions((_SurfaceField.actionType).ToString());
            // Text and static label types take a free-text value, so their value row shows; every
            // other type hides it.
            if (_SurfaceField.actionType == ((int)pNums.ActionType.Text) || _SurfaceField.actionType == ((int)pNums.ActionType.Static_Label))
                actionValueGroup.Visible = true;
            else
                actionValueGroup.Visible = false;
            actionSourceGroup2.Visible = false;

            if (ddActions.Items.FindByValue((_SurfaceField.action).ToString()) != null)
            {
                ddActions.SelectedValue = (_SurfaceField.action).ToString();
                // The switch matches the action's display text, not its id, so an action renamed
                // in the data no longer reaches its case. Each case rebinds the source lists to
                // the field types that action may read and restores any extra input kept in
                // actionValue.
                switch (ddActions.SelectedItem.Text)
                {
                    case "Copy":
                        // Copy reads the type now selected in the type list, which
                        // PopulateFieldFormValues set from the stored field, and passes no form
                        // id, so matching fields of every form are listed.
                        string fieldTypeId = ddFieldTypes.SelectedValue;
                        BindActionSource(fieldTypeId);
                        txtActionValue.Text = _SurfaceField.actionValue;
                        break;
                    case "Visible":
                        // "Visible" may depend only on choice-style fields or grids in the same
                        // form.
                        string typeVisible = (int)pNums.FieldType.CheckboxList + "|" + 
                                                (int)pNums.FieldType.RadioButton + "|" + 
                                                (int)pNums.FieldType.ComboBox + "|" + 
                                                (int)pNums.FieldType.Grid;
                        BindActionSource(typeVisible, _SurfaceField.surfaceId);
                        txtActionValue.Text = _SurfaceField.actionValue;
                        break;
                    case "Divide":
                        string typeDivide = (int)pNums.FieldType.Text + "|" +
                                                (int)pNums.FieldType.Integer + "|" +
                                                (int)pNums.FieldType.Decimal;
                        // Divide keeps its divisor field id in actionValue and shows it in the
                        // second source list, which BindActionSource filled with the same fields.
                        BindActionSource(typeDivide, _SurfaceField.surfaceId);
                        actionSourceGroup2.Visible = true;
                        if (ddActionSource2.Items.FindByValue(_SurfaceField.actionValue) != null)
                            ddActionSource2.Items.FindByValue(_SurfaceField.actionValue).Selected = true;
                        break;
                    case "Lookup":
                        string typeLookup = (int)pNums.FieldType.Text + "|" +
                                                (int)pNums.FieldType.Integer + "|" +
                                                (int)pNums.FieldType.Decimal + "|" +
                                                (int)pNums.FieldType.Computed;
                        // Lookup keeps the looked-up form's id in actionValue, which is restored
                        // into the lookup form list after that list is bound.
                        BindActionSource(typeLookup, _SurfaceField.surfaceId);
                        BindLookupCalcSurface();
                        lookupCalcSurfaceGroup.Visible = true;
                        if (ddLookupCalcSurface.Items.FindByValue(_SurfaceField.actionValue) != null)
                            ddLookupCalcSurface.Items.FindByValue(_SurfaceField.actionValue).Selected = true;
                        break;
                    // VAT, Age and Gender pass no form id, so their sources come from the matching
                    // fields of every form.
                    case "VAT":
                        int vatType = (int)pNums.FieldType.Decimal;
                        BindActionSource(vatType.ToString());
                        break;
                    case "Age":
                        string ageTypes = (int)pNums.FieldType.Date + "|" + (int)pNums.FieldType.Text;
                        BindActionSource(ageTypes);
                        break;
                    case "Gender":
                        int genderType = (int)pNums.FieldType.Text;
                        BindActionSource(genderType.ToString());
                        break;
                    case "Sum":
                        // "Sum" pulls values from another form only for the aggregation action
                        // type. actionValue then holds that form's id, and int.Parse fails if it
                        // is not numeric.
                        if (_SurfaceField.actionType == (int)pNums.ActionType.Calc_Aggregation)
                        {
                            actionSourceGroup.Visible = false;
                            actionSourceGroup2.Visible = false;
                            BindAggregationSurface();
                            aggregationSurfaceGroup.Visible = true;
                            if (ddAggregationSurface.Items.FindByValue(_SurfaceField.actionValue) != null)
                            {
                                ddAggregationSurface.Items.FindByValue(_SurfaceField.actionValue).Selected = true;

                                string typeAggregation = (int)pNums.FieldType.Integer + "|" + (int)pNums.FieldType.Decimal;
                                BindActionSource(typeAggregation, int.Parse(_SurfaceField.actionValue));

                                if (ddActionSource.Items.FindByValue(_SurfaceField.actionSource.ToString()) != null)
                                    ddActionSource.Items.FindByValue(_SurfaceField.actionSource.ToString()).Selected = true;
                            }
                        }
                        break;
                    case "Text Colour":
                        stylingTextColourGroup.Visible = true;

                        // The three inputs are cleared first, so a stored value with fewer parts
                        // leaves the rest empty instead of showing the previous field's settings.
                        ddStylingTextColourRule.ClearSelection();
                        txtStylingTextColourValue.Text = "";
                        ddStylingTextColourColour.ClearSelection();

                        if (_SurfaceField.actionValue != string.Empty)
                        {
                            int cnt = 0;
                            // Reads the "rule|value|colour" string written on save, by position.
                            string[] actValSplit = _SurfaceField.actionValue.Split('|');
                            string val = "";
                            for(int i=0; i<actValSplit.Length; i++)
                            {
                                val = actValSplit[i];
                                // Position 0 is the rule, 1 the comparison value and 2 the colour.
                                // For "<|10|Red" the rule becomes "Less Than", the value "10" and
                                // the colour "Red" if the colour list has it. Only "<" is
                                // recognised as a rule, matching what the save side writes.
                                if (cnt == 0)
                                {
                                    if (val == "<")
                                        if (ddStylingTextColourRule.Items.FindByValue("Less Than") != null)
                                            ddStylingTextColourRule.Items.FindByValue("Less Than").Selected = true;
                                }
                                else if (cnt == 1)
                                {
                                    txtStylingTextColourValue.Text = val;
                                }
                                else if (cnt == 2)
                                {
                                    if (ddStylingTextColourColour.Items.FindByValue(val) != null)
                                        ddStylingTextColourColour.Items.FindByValue(val).Selected = true;
                                }
                                cnt = cnt + 1;
                            }
                        }
                        break;
                    // For field aggregation, actionValue lists field ids separated by '|'. Empty
                    // entries from the trailing separator match nothing.
                    case "Average":
                        if (_SurfaceField.actionType == (int)pNums.ActionType.Calc_FieldAggregation)
                        {
                            fieldAggregationGroup.Visible = true;
                            // The list of the form's number fields is bound before the stored ids
                            // are looked up in it.
                            BindFieldAggregationList();
                            if (_SurfaceField.actionValue != string.Empty)
                            {
                                string[] selectItems = _SurfaceField.actionValue.Split('|');
                                string val;
                                for (int i = 0; i < selectItems.Length; i++)
                                {
                                    val = selectItems[i];
                                    if (lstFieldAggregation.Items.FindByValue(val) != null)
                                        lstFieldAggregation.Items.FindByValue(val).Selected = true;
                                }
                            }
                        }
                        break;
                    case "Ranking":
                        string typeRanking = (int)pNums.FieldType.Computed + "|" +
                                                (int)pNums.FieldType.Integer + "|" +
                                                (int)pNums.FieldType.Decimal;
                        BindActionSource(typeRanking, _SurfaceField.surfaceId);
                        // "Ranking" groups by any active field of the same form, or of all forms
                        // when the form id is 0.
                        DataTable surfaceFields = new DataTable();
                        if (_SurfaceField.surfaceId == 0)
                            surfaceFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive", "1", "recId", "pal_", false);
                        else
                            surfaceFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceId", "1," + _SurfaceField.surfaceId, "recId", "pal_", false);

                        ddActionSource2.DataSource = surfaceFields;
                        ddActionSource2.DataTextField = "surfaceFieldName";
                        ddActionSource2.DataValueField = "recId";
                        ddActionSource2.DataBind();
                        // The label is set here because Divide shows the same list under the label
                        // "Divide By".
                        lblddActionSource2.Text = "Group By";
                        actionSourceGroup2.Visible = true;
                        break;
                    case "Distinction Count":
                        // Distinction Count restores its stored field ids exactly as Average does.
                        if (_SurfaceField.actionType == (int)pNums.ActionType.Calc_FieldAggregation)
                        {
                            fieldAggregationGroup.Visible = true;
                            BindFieldAggregationList();
                            if (_SurfaceField.actionValue != string.Empty)
                            {
                                string[] selectItems = _SurfaceField.actionValue.Split('|');
                                string val;
                                for (int i = 0; i < selectItems.Length; i++)
                                {
                                    val = selectItems[i];
                                    if (lstFieldAggregation.Items.FindByValue(val) != null)
                                        lstFieldAggregation.Items.FindByValue(val).Selected = true;
                                }
                            }
                        }
                        break;
                }

                // The saved source is selected last, after the action-specific code has bound the
                // source list.
                if (ddActionSource.Items.FindByValue(_SurfaceField.actionSource.ToString()) != null)
                    ddActionSource.SelectedValue = _SurfaceField.actionSource.ToString();
            }
        }
    }

    /// <summary>
    /// Makes sure the child form of a grid field holds a hidden ParentSurfaceItemId integer field.
    /// SaveFieldFormValues calls it while collecting a grid field's values. It throws when the
    /// child form name is unknown, the child form has no active group, or no form is in session;
    /// SaveFieldFormValues then redirects, so its callers stop before saving.
    /// </summary>
    private void SaveGridFieldSurfaceLink(string gridSurfaceName)
    {
        // Grid fields refer to their child form by its name, not its id, so the name has to
        // resolve to a form before the link field can be created.
        ArrayList gridSurfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", gridSurfaceName, "", "pal_", false);
        // A grid saved with its form list on the prompt reaches this query with the name "0".
        if (gridSurfaces == null || gridSurfaces.Count <= 0)
            throw new Exception("Grid field linked surface could not be determined.");

        // When several forms share the name, the first one returned is used.
        oSurface gridSurface = (oSurface)gridSurfaces[0];
        // If the child form already has a ParentSurfaceItemId field, nothing is created. This
        // keeps repeated saves of the same grid field from adding duplicate link fields.
        ArrayList linkFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldDisplay", gridSurface.recId + ",ParentSurfaceItemId", "", "pal_", false);
        if (linkFields != null && linkFields.Count > 0)
            return;

        if (utils.verifySession("surface"))
        {
            oSurface parentSurface = (oSurface)Session["surface"];
            // A grid of the form itself is refused on save, so it gets no link field.
            if (parentSurface.recId == gridSurface.recId)
                return;
            // The link field is placed under the first active group of the child form, ordered by
            // sequence. A child form with no group cannot take the link, so this throws.
            ArrayList groups = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", gridSurface.recId + ",1," + (int)pNums.FieldType.Group, "sequence", "pal_", false);
            if (groups == null || groups.Count <= 0)
                throw new Exception("Group surface field for grid surface could not be determined.");

            oSurfaceField group = (oSurfaceField)groups[0];
            // Only the columns set below are filled; every other column keeps the new
            // oSurfaceField's defaults.
            oSurfaceField linkField = new oSurfaceField();
            linkField.defaultToCurrent = false;
            linkField.isActive = true;
            linkField.isAutoPostback = false;
            linkField.isControlled = false;
            linkField.isFilter = false;
            linkField.isGrid = false;
            // The link field is hidden and read-only because it only holds the parent record id
            // for grid rows. It is not meant for data entry.
            linkField.isHidden = true;
            linkField.isReadOnly = true;
            linkField.length = 0;
            linkField.lookupCategory = 0;
            linkField.parentId = group.recId;
            // The parent form is recorded by name, matching how the grid field itself stores its
            // relational form.
            linkField.relationalSurface = parentSurface.name;
            linkField.sequence = 0;
            // Display text and name are both "ParentSurfaceItemId", which is exactly what the
            // existence check above searches for by display text, so later saves of the same grid
            // find this field.
            linkField.surfaceFieldDisplay = "ParentSurfaceItemId";
            linkField.surfaceFieldName = "ParentSurfaceItemId";
            linkField.surfaceFieldTypeId = (int)pNums.FieldType.Integer;
            linkField.surfaceId = group.surfaceId;
            linkField.recId = xData.SaveTyped("recId", typeof(oSurfaceField), linkField, "pal_", false);
            return;
        }

        // This is reached only when no form is held in session, so the parent of the grid cannot
        // be known.
        throw new Exception("Grid field parent surface could not be determined.");
    }

    /// <summary>
    /// Saves each uploaded image for an image map linker into ~/upload/image/ and records its name
    /// in the field's placeholder, which PopulateFieldFormValues uses for the preview. Without an
    /// upload the placeholder keeps the text read from the placeholder input, and an empty one
    /// makes the edit save ask for an image.
    /// </summary>
    private void UploadImageMapControlImage(ref oSurfaceField _field)
    {
        try
        {
            // A count of 0 means no file came with this postback, so nothing is saved and the
            // placeholder is not touched.
            if (radImageMapUpload.UploadedFiles.Count > 0)
            {
                foreach (UploadedFile f in radImageMapUpload.UploadedFiles)
                {
                    ////Client File Name
                    string strFileName = Path.GetFileName(f.FileName);
                    
                    string strFolder = Server.MapPath("~/upload/image/");
                    framework_library.utils.validateFolder(strFolder);

                    // The base path is normalised and given a trailing separator so that the
                    // prefix test below cannot match a sibling folder that only shares the same
                    // leading characters.
                    string strBase = Path.GetFullPath(strFolder);
                    if (!strBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        strBase += Path.DirectorySeparatorChar;
                    // For example, "map.png" resolves to the image folder plus "map.png" and
                    // passes the check below, while a bare ".." resolves to the parent folder and
                    // is skipped.
                    string strFullPath = Path.GetFullPath(Path.Combine(strBase, strFileName));
                    // The file is saved only when the combined path still lies inside the image
                    // folder and names a file rather than the folder. An empty name, or one with
                    // ".." that escapes the folder, is skipped without error.
                    if (string.IsNullOrEmpty(strFileName) || !strFullPath.StartsWith(strBase, StringComparison.OrdinalIgnoreCase) || strFullPath.Length == strBase.Length)
                        continue;

                    // The stored placeholder is the bare client file name. Each accepted upload
                    // overwrites it, so after several uploads the field points at the last one
                    // saved.
                    _field.placeholder = strFileName;
                    f.SaveAs(strFullPath);
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("Promotions:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies the field editor into the record passed by ref without storing it, except that a grid
    /// field may create its child form's link field and an image map linker saves its upload.
    /// Errors become a redirect that callers detect through Response.RedirectLocation. Several
    /// options are read only while their rows are visible, so ToggleFieldTypes must have run for
    /// the selected type.
    /// </summary>
    private void SaveFieldFormValues(ref oSurfaceField _SurfaceField)
    {
        try
        {
            _SurfaceField.isActive = chkActiveField.Checked;
            _SurfaceField.isFilter = chkFilter.Checked;
            _SurfaceField.isGrid = chkGridActive.Checked;
            _SurfaceField.isGrouped = chkIsGrouped.Checked;
            _SurfaceField.required = chkRequired.Checked;
            _SurfaceField.isAutoPostback = chkIsAutoPostback.Checked;
            _SurfaceField.isHidden = chkHiddenField.Checked;
            _SurfaceField.isHiddenFromWizzard = chkHiddenWizzard.Checked;
            _SurfaceField.isHiddenFromView = chkHiddenView.Checked;
            _SurfaceField.isHiddenFromForm = chkHiddenForm.Checked;
            _SurfaceField.isReadOnly = chkReadOnlyField.Checked;
            _SurfaceField.isUnique = chkUnique.Checked;
            _SurfaceField.isComparable = chkComparable.Checked;
            _SurfaceField.alternateView = chkAlternateView.Checked;
            _SurfaceField.isLabelHidden = chkLabelHidden.Checked;
            _SurfaceField.isOnNewLine = chkNewLine.Checked;
            _SurfaceField.hasBottomBorder = chkBottomBorder.Checked;
            _SurfaceField.hasFullBorder = chkFullBorder.Checked;

            int length = 0;
            // A blank or non-numeric length saves as 0, because TryParse sets the result to 0 on
            // failure.
            int.TryParse(txtLength.Value, out length);
            _SurfaceField.length = length;

            int accessLevel = 0;
            int.TryParse(ddAccessLevel.SelectedValue, out accessLevel);
            _SurfaceField.accessLevel = accessLevel;

            int parentId = 0;
            // The parent comes from the list value. "None" gives 0, which the new-field save
            // refuses for every type except tabs and sketches.
            int.TryParse(ddParentFields.SelectedValue, out parentId);
            _SurfaceField.parentId = parentId;

            int sequence = 0;
            int.TryParse(ddSequence.SelectedItem.Text, out sequence);
            _SurfaceField.sequence = sequence;

            int gridSequence = 0;
            int.TryParse(ddGridSequence.SelectedItem.Text, out gridSequence);
            _SurfaceField.gridSequence = gridSequence;

            _SurfaceField.surfaceFieldDisplay = txtDisplay.Value;
            _SurfaceField.placeholder = txtPlaceholder.Value;

            int surfaceFieldTypeId = 0;
            int.TryParse(ddFieldTypes.SelectedValue, out surfaceFieldTypeId);
            _SurfaceField.surfaceFieldTypeId = surfaceFieldTypeId;

            // Field types are compared as strings because the selected value is the list's text
            // value.
            if (ddFieldTypes.SelectedValue != ((int)pNums.FieldType.Tab).ToString())
            {
                // Ordinary fields take this branch. Groups and sketches take the inner else, named
                // from their parent, a tab, and their display text only: a group "Contact" under
                // tab "Details" becomes "Details_Contact".
                if (ddFieldTypes.SelectedValue != ((int)pNums.FieldType.Group).ToString() &&
                    ddFieldTypes.SelectedValue != ((int)pNums.FieldType.Sketch).ToString())
                {
                    int parentFieldId = 0;
                    string fieldPrefix = string.Empty;
                    if (ddParentFields.SelectedValue != null)
                    {
                        // This parses the parent id straight from the list. A "None" parent gives
                        // 0, which finds no row, so no prefix is added.
                        parentFieldId = int.Parse(ddParentFields.SelectedValue);
                        ArrayList parentFieldArray = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", parentFieldId.ToString(), "", "pal_", false);
                        foreach (oSurfaceField parentField in parentFieldArray)
                        {
                            // When the parent is a group, that group's own parent supplies the
                            // prefix; under a sketch no prefix is added.
                            if (parentField.surfaceFieldTypeId != (int)pNums.FieldType.Sketch)
                            {
                                ArrayList grandParentFieldArray = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", parentField.parentId.ToString(), "", "pal_", false);
                                foreach (oSurfaceField grandParentField in grandParentFieldArray)
                                {
                                    fieldPrefix = utils.stripCharacters(grandParentField.surfaceFieldDisplay).Replace(" ", "") + "_";
                                }
                            }
                        }
                    }
                    // Field names are built from the parent's display text, with the grandparent's
                    // display text in front unless the parent is a sketch. For example,
                    // grandparent "Patient Info", parent "Contact" and display "Home Phone" give
                    // "PatientInfo_Contact_HomePhone".
                    _SurfaceField.surfaceFieldName = fieldPrefix + utils.stripCharacters(ddParentFields.SelectedItem.Text).Replace(" ", "") + "_" + utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
                }
                else
                    _SurfaceField.surfaceFieldName = utils.stripCharacters(ddParentFields.SelectedItem.Text).Replace(" ", "") + "_" + utils.stripCharacters(txtDisplay.Value).Replace(" ", "");
            }
            else
                _SurfaceField.surfaceFieldName = utils.stripCharacters(txtDisplay.Value).Replace(" ", "");

            // The category list's prompt has value "0", so a field with no category chosen saves
            // category 0 rather than failing to parse.
            _SurfaceField.lookupCategory = int.Parse(ddLookupCategory.SelectedValue);

            // Index 0 is the prompt. Leaving it there keeps any earlier relationalObject instead
            // of clearing it.
            if (ddModuleLookup.SelectedIndex > 0)
                _SurfaceField.relationalObject = ddModuleLookup.SelectedValue;

            string relationalSurface = "";
            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Grid) ||
                (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Surface)))
            {
                // For grid and relational fields this is the chosen form's name, the list's value
                // field, or "0" while the prompt is selected.
                relationalSurface = ddSurfaceApps.SelectedValue;
                if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Grid))
                {
                    // The grid link field is created while values are still being collected,
                    // before the grid field itself is saved. A missing child form or group
                    // therefore throws out of this method, and the save stops.
                    SaveGridFieldSurfaceLink(relationalSurface);

                    // Grids reuse defaultToCurrent for "copy from master" and relationalValues for
                    // their row limit.
                    _SurfaceField.defaultToCurrent = chkDefaultCurrent.Checked;
                    _SurfaceField.relationalValues = txtRowLimit.Value;
                }
            }

            // A relational form name is kept only for grid and relational fields. Every other type
            // is saved with an empty one, and label sources overwrite it just below.
            _SurfaceField.relationalSurface = relationalSurface;
            


            // Both sizes are saved whether or not their rows are visible, so types that hide them
            // still store the sizes last shown in the lists.
            _SurfaceField.surfaceFieldSize = Convert.ToInt32(ddFieldSize.SelectedValue);
            _SurfaceField.labelSize = Convert.ToInt32(ddLabelSize.SelectedValue);

            // relationalFields is set from the relational field list for every type; label sources
            // overwrite it just below with their source field id.
            _SurfaceField.relationalFields = ddSurfaceAppFields.SelectedValue;

            // Label sources reuse the relational columns: form or keyword ("user", "date",
            // "static"), source field id, and static text.
            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.LabelSource))
            {
                _SurfaceField.relationalSurface = ddLabelSurface.SelectedValue;
                _SurfaceField.relationalFields = ddLabelSource.SelectedValue;
                _SurfaceField.relationalValues = txtStaticLabel.Text;
            }

            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Content))
            {
                int contentId = 0;
                int.TryParse(ddContent.SelectedValue, out contentId);
                _SurfaceField.contentId = contentId;
            }

            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Date))
            {
                // Date fields reuse defaultToCurrent for "default to current" and keep an explicit
                // default in defaultValue.
                _SurfaceField.defaultToCurrent = chkDefaultCurrent.Checked;

                // The date type is written only when the list has a selection; otherwise the
                // earlier value stays on the record.
                if (ddSurfaceDateType.SelectedItem != null)
                    _SurfaceField.surfaceDateTypeId = int.Parse(ddSurfaceDateType.SelectedValue);

                _SurfaceField.defaultValue = dtDefaultDate.Text;
            }

            // isControlled and controlledValue are reset first and then reused with a different
            // meaning per type: the controlled flag on integers, default-collapsed on groups,
            // summary grid on grids, and always true on summary fields (by the action type chosen).
            _SurfaceField.isControlled = false;
            _SurfaceField.controlledValue = "";
            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Integer))
            {
                _SurfaceField.isControlled = chkIsControlled.Checked;
                _SurfaceField.controlledValue = txtControlledValue.Value;
            }
            else if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Group))
            {
                _SurfaceField.isControlled = chkGroupDefaultCollapsed.Checked;
            }
            else if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.Grid))
            {
                //Summary grid
                if (divSummaryGrid.Visible)
                    _SurfaceField.isControlled = chkSummaryGrid.Checked;
            }
            else if (actionTypeGroup.Visible && ddActionTypes.SelectedValue == ((int)pNums.ActionType.Summary_Field).ToString())
            {
                //Summary field
                _SurfaceField.isControlled = true;
            }

            // On control linkers, controlledValue holds the chosen module id. For confidential
            // notes, isControlled holds the confidential flag.
            if (_SurfaceField.surfaceFieldTypeId == ((int)pNums.FieldType.ControlLinker))
            {
                int moduleId = 0;
                int.TryParse(ddControls.SelectedValue, out moduleId);
                _SurfaceField.controlledValue = moduleId.ToString();

                // The upload happens while values are being collected, so the image is written to
                // disk even if a later check in the save handler refuses the field.
                if (moduleId == (int)pNums.Module.ImageMap)
                    UploadImageMapControlImage(ref _SurfaceField);
                if (moduleId == (int)pNums.Module.ConfidentialImageNotes)
                    _SurfaceField.isControlled = chkIsConfidential.Checked;
            }
            // Control text is saved from its input for every field type.
            _SurfaceField.controlText = txtControlText.Value;

            if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Composite)
            {
                int composite = 0;
                int.TryParse(ddComposite.SelectedValue, out composite);
                _SurfaceField.contentId = composite;
            }

            // Action settings are read only from groups that are currently visible. Hidden groups
            // save as 0 or empty, so changing the field type or action drops the earlier action
            // settings.
            if (actionSourceGroup.Visible && ddActionSource.SelectedValue != null && ddActionSource.SelectedValue != "")
                _SurfaceField.actionSource = Convert.ToInt32(ddActionSource.SelectedValue);
            else
                _SurfaceField.actionSource = 0;
            // An action id is kept only while the action row shows, which BindActions turns on
            // when the chosen type has at least one action.
            if (actionGroup.Visible && ddActions.SelectedValue != null && ddActions.SelectedValue != "")
                _SurfaceField.action = Convert.ToInt32(ddActions.SelectedValue);
            else
                _SurfaceField.action = 0;
            if (actionTypeGroup.Visible && ddActionTypes.SelectedValue != null && ddActionTypes.SelectedValue != "")
            {
                _SurfaceField.actionType = Convert.ToInt32(ddActionTypes.SelectedValue);
                // The action value is cleared first, then filled from whichever input applies to
                // the action type. Later branches below can overwrite an earlier one.
                _SurfaceField.actionValue = "";
                
                // Only one value input applies: free text for text and static label types, the
                // lookup form for the Value type with Lookup, or else the second source list for
                // the Value type.
                if (actionValueGroup.Visible &&
                    (_SurfaceField.actionType == ((int)pNums.ActionType.Text) || _SurfaceField.actionType == ((int)pNums.ActionType.Static_Label)))
                {
                    _SurfaceField.actionValue = txtActionValue.Text;
                }
                else if (lookupCalcSurfaceGroup.Visible && ddLookupCalcSurface.SelectedItem != null &&
                    _SurfaceField.actionType == ((int)pNums.ActionType.Value))
                {
                    _SurfaceField.actionValue = ddLookupCalcSurface.SelectedItem.Value.ToString();
                }
                else if (actionSourceGroup2.Visible && ddActionSource2.SelectedItem != null &&
                    _SurfaceField.actionType == (int)pNums.ActionType.Value)
                    _SurfaceField.actionValue = ddActionSource2.SelectedItem.Value;
                
                // Aggregation stores the chosen form's id from its list, and that is "0" when the
                // prompt is still selected.
                if (_SurfaceField.actionType == (int)pNums.ActionType.Calc_Aggregation && ddAggregationSurface.SelectedItem != null)
                    _SurfaceField.actionValue = ddAggregationSurface.SelectedItem.Value;
                else if (_SurfaceField.actionType == (int)pNums.ActionType.Styling_Textcolour && stylingTextColourGroup.Visible)
                {
                    string ddStylingTextColourRuleVal = "";
                    if (ddStylingTextColourRule.SelectedItem != null)
                        if (ddStylingTextColourRule.SelectedItem.Value == "Less Than")
                            ddStylingTextColourRuleVal = "<";
                    string txtStylingTextColourValueVal = txtStylingTextColourValue.Text;
                    string ddStylingTextColourColourVal = "";
                    if (ddStylingTextColourColour.SelectedItem != null)
                        ddStylingTextColourColourVal = ddStylingTextColourColour.SelectedItem.Value;
                    // Text colour rules are stored as "rule|value|colour", for example "<|10|Red"
                    // for "Less Than 10 in Red". Only "Less Than" maps to a symbol; any other rule
                    // is stored empty.
                    _SurfaceField.actionValue = ddStylingTextColourRuleVal + "|" + txtStylingTextColourValueVal + "|" + ddStylingTextColourColourVal;
                }
                else if (_SurfaceField.actionType == (int)pNums.ActionType.Calc_FieldAggregation 
                    && lstFieldAggregation.SelectedItem != null)
                {
                    string ddFieldAggregationVal = "";
                    // Aggregated field ids are stored with a trailing separator, for example
                    // "12|15|", and read back by splitting on '|'.
                    foreach (ListItem item in lstFieldAggregation.Items.GetSelectedItems())
                    {
                        if (item.Selected)
                            ddFieldAggregationVal = ddFieldAggregationVal + item.Value.ToString() + "|";
                    }
                    _SurfaceField.actionValue = ddFieldAggregationVal;
                }
            }
            else
            {
                _SurfaceField.actionType = 0;
                _SurfaceField.actionValue = "";
            }
            
            // The validation type is kept for the types that show it ("none" clears it); the others have none.
            _SurfaceField.validationType = validationTypeGroup.Visible ? Convert.ToInt32(ddlValidationType.SelectedValue) : 0;

            // Options whose checkbox row is hidden for the current type are saved as false
            // whatever the checkbox shows.
            _SurfaceField.enableBulkUpdate = false;
            if (divBulkUpdate.Visible)
                _SurfaceField.enableBulkUpdate = chkBulkUpdate.Checked;

            _SurfaceField.isCurrency = false;
            if (divCurrency.Visible)
                _SurfaceField.isCurrency = chkCurrency.Checked;

            // The vertical header flag is saved from its checkbox regardless of row visibility.
            _SurfaceField.isVerticalHeader = chkVerticalHeader.Checked;
            _SurfaceField.isCloneable = false;
            if (divIsCloneable.Visible)
                _SurfaceField.isCloneable = chkIsCloneable.Checked;
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows the option rows that apply to the selected field type. All rows are reset to defaults,
    /// the parent list is rebound for the type, and the switch adjusts rows per type, calling
    /// SetActionProperties for types that can carry actions. It reads checkbox and list selections,
    /// so those must be set before it runs.
    /// </summary>
    private void ToggleFieldTypes()
    {
        try
        {
            lookupGroup.Visible = false;
            moduleLookupGroup.Visible = false;
            validationGroup.Visible = true;
            lengthGroup.Visible = true;
            controlSizeGroup.Visible = true;
            labelSizeGroup.Visible = true;
            //surface app fields
            surfaceApp.Visible = false;
            surfaceAppFields.Visible = false;
            //ckeEditor
            content.Visible = false;
            //data field fields
            defaultDataCurrent.Visible = false;
            // The date input is visible by default and hidden only for grids, which reuse the
            // default row as "copy from master".
            dtDefaultDate.Visible = true;
            isControlled.Visible = false;
            divConfidentialNotes.Visible = false;
            controlledValue.Visible = false;
            controlText.Visible = true;
            isAutoPostback.Visible = false;
            parentGroup.Visible = true;

            // The current parent is remembered across the rebind, because the list of valid
            // parents changes with the field type.
            string parentId = "0";
            if (ddParentFields.SelectedItem != null)
                parentId = ddParentFields.SelectedItem.Value;
            BindParentFields();
            if (ddParentFields.Items.FindByValue(parentId) != null)
                (ddParentFields.Items.FindByValue(parentId)).Selected = true;

            //enable these checkboxes by default
            divGridActive.Visible = true;
            divIsGrouped.Visible = true;
            divFilter.Visible = true;
            divComparable.Visible = true;
            divHiddenField.Visible = true;
            // The wizard, view and form hiding options are off by default and turned on for tabs
            // only.
            divHiddenWizzard.Visible = false;
            divHiddenView.Visible = false;
            divHiddenForm.Visible = false;
            divReadOnlyField.Visible = true;
            divIsCloneable.Visible = true;
            //other
            divAlternateView.Visible = false;
            divNewLine.Visible = true;
            divBottomBorder.Visible = true;
            divFullBorder.Visible = true;
            placeholderGroup.Visible = false;
            compositeGroup.Visible = false;
            divUnique.Visible = false;
            //Actions
            actionTypeGroup.Visible = false;
            actionGroup.Visible = false;
            actionSourceGroup.Visible = false;
            actionValueGroup.Visible = false;
            actionSourceGroup2.Visible = false;
            //Surface Mapping
            mapFieldsGroup.Visible = false;
            controlsGroup.Visible = false;
            controlsImageMapGroup.Visible = false;
            //Date field type
            dateTypeGroup.Visible = false;
            //Label Source
            labelSurfaceGroup.Visible = false;
            labelSourceGroup.Visible = false;
            rowLimitGroup.Visible = false;
            // Reset here because image fields relabel the length row as "Max Height".
            lblMaxLength.Text = "Max Length";

            divLabelHidden.Visible = true;
            divGroupDefaultCollapsed.Visible = false;
            validationTypeGroup.Visible = false;
            divBulkUpdate.Visible = false;
            divCurrency.Visible = false;
            divSummaryGrid.Visible = false;

            // All rows of options are first reset to their defaults, then the selected type turns
            // its own rows on or off. Any new type must be handled in this switch, or it shows
            // only the defaults.
            switch ((pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), int.Parse(ddFieldTypes.SelectedValue)))
            {
                // Tabs hold no value, so sizing, validation, grid, filter and action rows are
                // hidden. The parent row stays, offering groups, and the new-field save lets a tab
                // keep "None".
                case pNums.FieldType.Tab:
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    controlSizeGroup.Visible = false;
                    labelSizeGroup.Visible = false;
                    divGridActive.Visible = false;
                    divIsGrouped.Visible = false;
                    divFilter.Visible = false;
                    divComparable.Visible = false;
                    divHiddenField.Visible = false;
                    divReadOnlyField.Visible = true;
                    divHiddenWizzard.Visible = true;
                    divHiddenView.Visible = true;
                    divHiddenForm.Visible = true;
                    divLabelHidden.Visible = false;
                    actionTypeGroup.Visible = false;
                    actionGroup.Visible = false;
                    actionSourceGroup.Visible = false;
                    actionValueGroup.Visible = false;
                    actionSourceGroup2.Visible = false;
                    divNewLine.Visible = false;
                    divBottomBorder.Visible = false;
                    divFullBorder.Visible = false;
                    isAutoPostback.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                // Groups show the "collapsed by default" option, stored in isControlled, and keep
                // the hidden option but not the read-only one.
                case pNums.FieldType.Group:
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    controlSizeGroup.Visible = false;
                    labelSizeGroup.Visible = false;
                    divGridActive.Visible = false;
                    divIsGrouped.Visible = false;
                    divLabelHidden.Visible = false;
                    divFilter.Visible = false;
                    divComparable.Visible = false;
                    divHiddenField.Visible = true;
                    divReadOnlyField.Visible = false;
                    actionTypeGroup.Visible = false;
                    actionGroup.Visible = false;
                    actionSourceGroup.Visible = false;
                    actionValueGroup.Visible = false;
                    actionSourceGroup2.Visible = false;
                    divNewLine.Visible = false;
                    divBottomBorder.Visible = false;
                    divFullBorder.Visible = false;
                    divGroupDefaultCollapsed.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                // Sketches hide the parent row, yet SaveFieldFormValues still reads whatever the
                // parent list holds; the new-field save allows a sketch without a parent.
                case pNums.FieldType.Sketch:
                    parentGroup.Visible = false;
                    validationGroup.Visible = false;
                    lengthGroup.Visible = false;
                    controlSizeGroup.Visible = false;
                    labelSizeGroup.Visible = false;
                    divGridActive.Visible = false;
                    divIsGrouped.Visible = false;
                    divFilter.Visible = false;
                    divLabelHidden.Visible = false;
                    divComparable.Visible = false;
                    divHiddenField.Visible = true;
                    divReadOnlyField.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                // Text fields add the placeholder, unique and validation type rows, and can carry
                // actions.
                case pNums.FieldType.Text:
                    isAutoPostback.Visible = true;
                    placeholderGroup.Visible = true;
                    divUnique.Visible = true;
                    SetActionProperties();
                    validationTypeGroup.Visible = true;
                    break;
                // The controlled value input shows only while the controlled box is ticked;
                // chkIsControlled_CheckedChanged keeps it in step after that.
                case pNums.FieldType.Integer:
                    isAutoPostback.Visible = true;
                    isControlled.Visible = true;
                    if (chkIsControlled.Checked)
                        controlledValue.Visible = true;
                    divUnique.Visible = true;
                    SetActionProperties();
                    divCurrency.Visible = true;
                    divBulkUpdate.Visible = true;
                    break;
                case pNums.FieldType.Decimal:
                    isAutoPostback.Visible = true;
                    SetActionProperties();
                    divCurrency.Visible = true;
                    divBulkUpdate.Visible = true;
                    break;
                // Choice fields take their items from a lookup category or a picklist module, so
                // the lookup rows replace the length row, and the label says which kind of
                // category is meant.
                case pNums.FieldType.ComboBox:
                    lookupGroup.Visible = true;
                    moduleLookupGroup.Visible = true;
                    lblLookupCat.Text = "Picklist Category";
                    lengthGroup.Visible = false;
                    isAutoPostback.Visible = true;
                    SetActionProperties();
                    divBulkUpdate.Visible = true;
                    break;
                case pNums.FieldType.AutoCompleteBox:
                    lookupGroup.Visible = true;
                    moduleLookupGroup.Visible = true;
                    divAlternateView.Visible = true;
                    lblLookupCat.Text = "Picklist Category";
                    lengthGroup.Visible = false;
                    isAutoPostback.Visible = true;
                    SetActionProperties();
                    break;
                // Date fields reuse the default row as "Default: Current" and add the date type
                // row.
                case pNums.FieldType.Date:
                    isAutoPostback.Visible = true;
                    lengthGroup.Visible = false;
                    lblDefaultCurrent.Text = "Default";
                    chkDefaultCurrent.Text = "Current";
                    defaultDataCurrent.Visible = true;
                    dateTypeGroup.Visible = true;
                    SetActionProperties();
                    break;
                case pNums.FieldType.Time:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    isAutoPostback.Visible = true;
                    SetActionProperties();
                    break;
                case pNums.FieldType.RadioButton:
                    isAutoPostback.Visible = true;
                    lookupGroup.Visible = true;
                    lblLookupCat.Text = "RadioButtonList Category";
                    lengthGroup.Visible = false;
                    SetActionProperties();
                    divAlternateView.Visible = true;
                    break;
                case pNums.FieldType.Picture:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    validationGroup.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                // Grids show the child form list, the row limit and the summary grid option, and
                // reuse the default row as "Copy from master" without the date input.
                case pNums.FieldType.Grid:
                    lengthGroup.Visible = false;
                    surfaceApp.Visible = true;
                    validationGroup.Visible = false;
                    lblDefaultCurrent.Text = "Default Data";
                    chkDefaultCurrent.Text = "Copy from master";
                    dtDefaultDate.Visible = false;
                    defaultDataCurrent.Visible = true;
                    rowLimitGroup.Visible = true;
                    SetActionProperties();
                    //Summary grid
                    divSummaryGrid.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Calendar:
                    lengthGroup.Visible = false;
                    SetActionProperties();
                    divIsCloneable.Visible = false;
                    break;
                // Relational fields show both the form list and its field list; the save handler
                // refuses one without a chosen field.
                case pNums.FieldType.Surface:     //Relational
                    lengthGroup.Visible = false;
                    surfaceApp.Visible = true;
                    surfaceAppFields.Visible = true;
                    validationGroup.Visible = false;
                    divAlternateView.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Computed:
                    SetActionProperties();
                    break;
                case pNums.FieldType.Content:
                    content.Visible = true;
                    lengthGroup.Visible = false;
                    validationGroup.Visible = false;
                    break;
                case pNums.FieldType.MoneyNoDecimal:
                    lengthGroup.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Money:
                    isAutoPostback.Visible = false;
                    placeholderGroup.Visible = true;
                    SetActionProperties();
                    divBulkUpdate.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Password:
                    lengthGroup.Visible = false;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Diagram:
                    lengthGroup.Visible = false;
                    mapFieldsGroup.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.EmailAddress:
                    lengthGroup.Visible = false;
                    controlText.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.Composite:
                    lengthGroup.Visible = false;
                    compositeGroup.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                case pNums.FieldType.MultiSelect:
                    SetActionProperties();
                    break;
                case pNums.FieldType.CheckboxList:
                    isAutoPostback.Visible = true;
                    lookupGroup.Visible = true;
                    lblLookupCat.Text = "CheckboxList Category";
                    lengthGroup.Visible = false;
                    divAlternateView.Visible = true;
                    SetActionProperties();
                    break;
                case pNums.FieldType.ImageMap:
                    lengthGroup.Visible = false;
                    mapFieldsGroup.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                // The image map and confidential notes rows follow the selected module. With no
                // module selected, both keep the hidden state from the reset above.
                case pNums.FieldType.ControlLinker:
                    divAlternateView.Visible = true;
                    divIsCloneable.Visible = false;
                    controlsGroup.Visible = true;
                    if (ddControls.SelectedItem != null)
                        if (ddControls.SelectedItem.Value == ((int)pNums.Module.ImageMap).ToString())
                            controlsImageMapGroup.Visible = true;
                        else
                            controlsImageMapGroup.Visible = false;

                    if (ddControls.SelectedItem != null)
                        if (ddControls.SelectedItem.Value == ((int)pNums.Module.ConfidentialImageNotes).ToString())
                            divConfidentialNotes.Visible = true;
                        else
                            divConfidentialNotes.Visible = false;
                    break;
                // Label sources show the source form and source field rows. The static text row is
                // left to ddLabelSurface_SelectedIndexChanged and PopulateFieldFormValues, which
                // switch between it and the source field row.
                case pNums.FieldType.LabelSource:
                    validationGroup.Visible = false;
                    labelSurfaceGroup.Visible = true;
                    labelSourceGroup.Visible = true;
                    divIsCloneable.Visible = false;
                    break;
                // Image fields keep the length row but relabel it, so their length holds a maximum
                // height.
                case pNums.FieldType.Image:
                    lblMaxLength.Text = "Max Height";
                    break;
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only makes the action rows visible. The lists are bound by the type and action change
    /// handlers.
    /// </summary>
    private void SetActionProperties()
    {
        // The value and second source rows are hidden first and shown again only when the current
        // selections need them.
        actionValueGroup.Visible = false;
        actionSourceGroup2.Visible = false;

        actionTypeGroup.Visible = true;
        // Index 0 is the "select..." prompt, so nothing below the action type shows until a type
        // is chosen.
        if (ddActionTypes.SelectedIndex > 0)
        {
            //action value
            if (ddActionTypes.SelectedValue == ((int)pNums.ActionType.Text).ToString())
            {
                actionValueGroup.Visible = true;
            }
            else if (ddActionTypes.SelectedValue == ((int)pNums.ActionType.Static_Label).ToString())
            {
                actionValueGroup.Visible = true;
                // Static label types relabel the value input; a text type leaves the label as it
                // currently is.
                lblActionValue.InnerText = "Copy Button Text";
            }

            actionGroup.Visible = true;
            if (ddActions.SelectedIndex > 0)
            {
                // Summary and text colour actions take no source field.
                if (ddActionTypes.SelectedValue == ((int)pNums.ActionType.Summary_Field).ToString() ||
                    ddActionTypes.SelectedValue == ((int)pNums.ActionType.Styling_Textcolour).ToString())
                    actionSourceGroup.Visible = false;
                else
                    actionSourceGroup.Visible = true;
                //additional fields required
                if (ddActions.SelectedItem.Text == "Ranking" || ddActions.SelectedItem.Text == "Divide")
                    actionSourceGroup2.Visible = true;
            }
        }
    }

    /// <summary>
    /// Active forms by display name, valued by name, with a prompt of "0". It also adds the field
    /// list's prompt, so before any form is chosen the field list holds only that entry.
    /// </summary>
    private void BindSurfaceApps()
    {
        try
        {
            ArrayList surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "isActive", "1", "surface", "pal_", false);
            ddSurfaceApps.DataSource = surfaces;
            ddSurfaceApps.DataTextField = "surface";
            // Forms are identified by name in this list, matching how relational and grid fields
            // store them.
            ddSurfaceApps.DataValueField = "name";
            ddSurfaceApps.DataBind();
            ddSurfaceApps.Items.Insert(0, new ListItem("Select Surface", "0"));
            ddSurfaceAppFields.Items.Insert(0, new ListItem("Select Surface Field", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebinds the relational field list for the form of the given name, valued by field id as
    /// text. It runs when the form list changes and when a field is loaded into the editor.
    /// </summary>
    private void BindSurfaceAppFields(string surfaceName)
    {
        try
        {
            // The list is emptied first, so a name that matches no form (the prompt) leaves only the prompt.
            ddSurfaceAppFields.Items.Clear();
            ArrayList surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", surfaceName, "", "pal_", false);
            foreach (oSurface surface in surfaces)
            {
                // The same form name can match more than one form; in that case the last one bound
                // wins. Each bind replaces the list, so the prompt is added again afterwards.
                ArrayList surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", surface.recId + ",1,~>2", "", "pal_", false);
                ddSurfaceAppFields.DataSource = surfaceFields;
                ddSurfaceAppFields.DataTextField = "surfaceFieldDisplay";
                ddSurfaceAppFields.DataValueField = "recId";
                ddSurfaceAppFields.DataBind();
            }
            ddSurfaceAppFields.Items.Insert(0, new ListItem("Select Surface Field", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("canvas:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Active content items by title, valued by id, for content fields; the chosen id is saved in
    /// contentId.
    /// </summary>
    private void BindContent()
    {
        try
        {
            ArrayList contents = xData.GetTypedByCriteriaSpecific("recId", typeof(oContent), "isActive", "1", "title", "pal_", false);
            ddContent.DataSource = contents;
            ddContent.DataTextField = "title";
            ddContent.DataValueField = "recId";
            ddContent.DataBind();
            ddContent.Items.Insert(0, new ListItem("Select Content", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// No criteria are passed, unlike the other lists here, so every composite record is listed,
    /// ordered by its name.
    /// </summary>
    private void BindComposite()
    {
        try
        {
            ArrayList composites = xData.GetTypedByCriteriaSpecific("recId", typeof(oComposite), "", "", "composite", "pal_", false);
            ddComposite.DataSource = composites;
            ddComposite.DataTextField = "composite";
            // The value stored for a composite is its canvas id, saved in contentId.
            ddComposite.DataValueField = "canvasId";
            ddComposite.DataBind();
            ddComposite.Items.Insert(0, new ListItem("Select Composite", "0"));
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    /// <summary>
    /// BindFieldTypes runs ToggleFieldTypes before the control and action lists are filled. With
    /// those lists still empty, the rows that depend on their selections simply stay hidden on the
    /// first load.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Lookup lists are bound only on the first load and are kept across postbacks by view
            // state.
            if (!Page.IsPostBack)
            {
                BindSurfaceData();
                BindFieldTypes();
                BindSurfaceDateTypes();
                BindControls();
                BindSequence();
                BindLookupCategories();
                BindSurfaceApps();
                BindContent();
                BindComposite();
                BindActionTypes();
                BindLabelSourceSurface();
                BindAggregationSurface();
                BindAccessLevel();
                BindValidationTypes();
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Fills the linked-form list with every other active form and selects those already linked
    /// from this form through oSurfaceLink rows; SaveLinkedSurfaces later compares the selection
    /// against the same rows.
    /// </summary>
    private void BindLinkedSurfaces(int surfaceId)
    {
        try
        {
            // A form cannot link to itself, so its own id is left out of the choices.
            DataTable dataSurfaces = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurface), "isActive,recId", "1,~<>" + surfaceId.ToString(), "surface", "pal_", false);
            lstLinkedSurfaces.DataSource = dataSurfaces;
            lstLinkedSurfaces.DataTextField = "surface";
            lstLinkedSurfaces.DataValueField = "recId";
            lstLinkedSurfaces.DataBind();

            var linkedSurfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLink), "surfaceId", surfaceId.ToString(), "", "pal_", false);
            foreach (oSurfaceLink link in linkedSurfaces)
            {
                // A link to a form that is no longer active has no item, so it is not shown, and a
                // later save deletes it because it is not among the selected items.
                ListItem linkedItem = lstLinkedSurfaces.Items.FindByValue(link.linkedSurfaceId.ToString());
                if (linkedItem != null)
                    linkedItem.Selected = true;
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    #region ControlEvents

    #region Surface

    /// <summary>
    /// Shows the form in session in a modal on the master page: its control is generated if the
    /// code file is missing, loaded from surfacePath, given the form and placed in the master's
    /// preview placeholder. A master page without plcPreview or upPreview gives a null reference
    /// and the error page.
    /// </summary>
    protected void lnkPreview_Click(object sender, System.EventArgs e)
    {
        oSurface _surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                _surface = (oSurface)Session["surface"];
                // The preview control reads the form from this separate session key.
                Session["surfaceApp"] = _surface;
                PlaceHolder plcPreview = (PlaceHolder)this.Page.Master.FindControl("plcPreview");
                UpdatePanel updatePanel = (UpdatePanel)this.Page.Master.FindControl("upPreview");

                //check if control exist, if not create file
                if (!File.Exists(Server.MapPath(surfacePath + _surface.name + ".ascx.cs")))
                    BuildControl(_surface);

                //clear and load the new control
                plcPreview.Controls.Clear();
                // The file name comes from the form's stored name, which SavePageFormValues
                // derives from the display text, so a renamed form is previewed from new files
                // after its next save.
                ISurfaceBase previewControl = (ISurfaceBase)this.LoadControl(surfacePath + _surface.name + ".ascx");
                previewControl.SurfaceApp = _surface;
                plcPreview.Controls.Add((Control)previewControl);
                updatePanel.Update();
                // The modal is opened by client script registered for this response, after the
                // update panel has been refreshed with the new control.
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myModalPreview", "$('#modPreview').modal();", true);
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Opens a blank form editor: session state is cleared, an empty form fills the inputs, and the
    /// field list, now finding no form in session, is emptied along with the filters.
    /// </summary>
    protected void btnNewSurface_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlSurfaceApp");
            // The form and field session state is cleared so that the next save creates a new form
            // instead of updating the last one edited.
            Session["surfaceId"] = 0;
            utils.disposeSession("surface");

            oSurface _Surface = new oSurface();
            PopulatePageFormValues(ref _Surface);

            Session["surfaceFieldId"] = 0;
            utils.disposeSession("surfaceField");
            BindSurfaceFields();
            BindFilterTabs();
            BindFilterGroups();
            TogglePanelsSurfaceFields("pnlSurfaceFields");
            upSurfaceFields.Update();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the form whose id is the link's CommandArgument into the editor and into
    /// Session["surface"], which every field handler reads, then lists its fields and filters. A
    /// non-numeric argument is sent to the error page; an id of 0 or less does nothing.
    /// </summary>
    protected void lnkEdit_Click(object sender, System.EventArgs e)
    {
        oSurface _surface = new oSurface();
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                //Get Primary Key
                int recId = int.Parse(((LinkButton)sender).CommandArgument);

                if (recId > 0)
                {
                    Session["surfaceId"] = recId;
                    //Get record
                    ArrayList _surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", recId.ToString(), "", "pal_", false);
                    // Only the first matching record is loaded and stored in session.
                    foreach (oSurface _Surface in _surfaces)
                    {
                        _surface = _Surface;
                        PopulatePageFormValues(ref _surface);
                        Session["surface"] = _surface;
                        break;
                    }

                    TogglePanels("pnlSurfaceApp");

                    BindSurfaceFields();
                    BindFilterTabs();
                    BindFilterGroups();
                    TogglePanelsSurfaceFields("pnlSurfaceFields");
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deactivates the form named by the link's argument and refreshes the list. Session["surface"]
    /// is not cleared, so a form open in the editor stays there.
    /// </summary>
    protected void lnkRemove_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                //Get Primary Key
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                ArrayList _surfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", recId.ToString(), "", "pal_", false);
                foreach (oSurface _Surface in _surfaces)
                {
                    // Removing a form deactivates it rather than deleting it, so its fields and
                    // data remain.
                    _Surface.isActive = false;
                    //Update Record
                    xData.UpdateTyped("recId", _Surface.recId.ToString(), typeof(oSurface), _Surface, "pal_", false);
                    BindSurfaceData();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected Surface was deactivated successfully.";
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Returns to the form list and clears the form session, so the next form save or new field
    /// starts a new form.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            Session["surfaceId"] = 0;
            utils.disposeSession("surface");
            BindSurfaceData();
            TogglePanels("pnlSurfaceList");
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the form settings: with a form in session its record is updated; without one, a new
    /// form is created unless a form with the same stripped name exists. After a successful save,
    /// links are synchronised, the control is regenerated and the session holds the saved record.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oSurface _surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                _surface = (oSurface)Session["surface"];
                SavePageFormValues(ref _surface);
                // A form value that fails to read has sent the user to the error page: nothing is saved (Mono clears
                // IsRequestBeingRedirected once Redirect returns, so the redirect is seen by its location).
                if (Response.RedirectLocation != null)
                    return;
                // An existing form is updated in place. The preview control is rebuilt after links
                // are saved, so the generated code reflects the new settings.
                if (xData.UpdateTyped("recId", _surface.recId.ToString(), typeof(oSurface), _surface, "pal_", false))
                {
                    //update links
                    SaveLinkedSurfaces(_surface.recId);
                    BuildControl(_surface);
                    Session["surfaceId"] = _surface.recId;
                    Session["surface"] = _surface;
                    BindSurfaceData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else if (!xData.VerifyExists("recId", typeof(oSurface), "name", utils.stripCharacters(txtSurface.Value).Replace(" ", ""), "", "pal_", false))
            {
                // New forms start active with the current time as their creation date;
                // SavePageFormValues then overwrites isActive from the checkbox.
                _surface.isActive = true;
                _surface.dateCreated = DateTime.Now;
                SavePageFormValues(ref _surface);
                if (Response.RedirectLocation != null)
                    return;
                _surface.recId = xData.SaveTyped("recId", typeof(oSurface), _surface, "pal_", false);

                // SaveTyped returns the new id. A value of 0 or less means nothing was stored, and
                // then no message is shown at all.
                if (_surface.recId > 0)
                {
                    //update links
                    SaveLinkedSurfaces(_surface.recId);
                    BuildControl(_surface);
                    Session["surfaceId"] = _surface.recId;
                    Session["surface"] = _surface;
                    BindSurfaceData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your surface app was created successfully.";
                }
            }
            else
            {
                pnlResult.Visible = true;
                lblResult.Text = "A surface app with this name already exists on the system";
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Links are synchronised with the selected list items. Stored links that are no longer
    /// selected are deleted, and selected items with no stored link are added, so saving twice adds
    /// no duplicates.
    /// </summary>
    private void SaveLinkedSurfaces(int recId)
    {
        try
        {
            //remove unlinked
            var linkedSurfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLink), "surfaceId", recId.ToString(), "", "pal_", false);
            foreach (oSurfaceLink link in linkedSurfaces)
            {
                bool linked = false;
                foreach (ListItem item in lstLinkedSurfaces.Items.GetSelectedItems())
                {
                    if (item.Value.ToString() == link.linkedSurfaceId.ToString())
                        linked = true;
                }

                if (!linked)
                {
                    xData.DeleteTyped("recId", link.recId.ToString(), typeof(oSurfaceLink), "pal_", false);
                }
            }

            foreach (ListItem item in lstLinkedSurfaces.Items.GetSelectedItems())
            {
                bool found = false;
                var link = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLink), "surfaceId,linkedSurfaceId", recId.ToString() + "," + item.Value.ToString(), "", "pal_", false);
                foreach (oSurfaceLink l in link)
                {
                    found = true;
                }
                //add link
                if (!found)
                {
                    oSurfaceLink surfaceLink = new oSurfaceLink();
                    surfaceLink.surfaceId = recId;
                    // The list values are form ids as text, so Convert.ToInt32 turns them back
                    // into the link's target id.
                    surfaceLink.linkedSurfaceId = Convert.ToInt32(item.Value.ToString());
                    xData.SaveTyped("recId", typeof(oSurfaceLink), surfaceLink, "pal_", false);
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebinds the picklist sources after the picklist dialog closes, so entries added there can be
    /// chosen, and refreshes the field panel.
    /// </summary>
    protected void btnClosePicklist_Click(object sender, EventArgs e)
    {
        try
        {
            BindLookupCategories();
            upSurfaceFields.Update();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Does the same as btnClosePicklist_Click.
    /// </summary>
    protected void btnClose_Click(object sender, EventArgs e)
    {
        try
        {
            BindLookupCategories();
            upSurfaceFields.Update();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebinds the categories after the category dialog closes, reloads the picklist control so it
    /// sees them, and reopens the picklist modal.
    /// </summary>
    protected void btnCloseCategory_Click(object sender, EventArgs e)
    {
        try
        {
            BindLookupCategories();
            surfaceLookups1.ReloadControl();
            upSurfaceFields.Update();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myPicklistModal", "$('#modLoookups').modal();", true);
        }
        catch (Exception exc)
        {
            exception.HandleException("surfaceLookups", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only opens the picklist modal on the client; nothing changes on the server.
    /// </summary>
    protected void btnManagePicklists_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myPicklistModal", "$('#modLoookups').modal();", true);
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only opens the lookup category modal on the client.
    /// </summary>
    protected void btnLookCat_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myCatModal", "$('#modLookupCategories').modal();", true);
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnGrid_Click(object sender, EventArgs e)
    {
        try
        {
            // The form is saved before the grid options open, so they work on stored data.
            btnSave_Click(sender, e);
            // The grid options control is reloaded after the save so it reads the form as just
            // stored.
            surfaceGrids1.ReloadControl();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myGridOptionsModal", "$('#modGridOptions').modal();", true);
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only refreshes the field panel once the grid options modal closes.
    /// </summary>
    protected void btnCloseGridOptions_Click(object sender, EventArgs e)
    {
        try
        {
            upSurfaceFields.Update();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Stores an uploaded spreadsheet as upload/data/data.xlsx, relative to the current request
    /// path, replacing any earlier one; lnkUpload_Click later imports from that fixed file. Nothing
    /// is stored without a form in session, and all forms share the one file name, so the last
    /// upload wins.
    /// </summary>
    protected void radDataUpload_FileUploaded(object sender, FileUploadedEventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                //delete file if it already exists
                if (File.Exists(Server.MapPath("upload/data/data.xlsx")))
                    File.Delete(Server.MapPath("upload/data/data.xlsx"));

                oSurface _surface = (oSurface)Session["surface"];

                utils.validateFolder(Server.MapPath("upload/data/"));
                radDataUpload.TargetFolder = Server.MapPath("upload/data/");

                string name = "data.xlsx";
                // The second argument asks the upload's SaveAs to overwrite a file that already
                // exists.
                e.File.SaveAs(radDataUpload.TargetFolder + name, true);
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Imports the shared upload file into the form in session through
    /// surfaceHandler.ImportDataToSurface. With no file, no rows, or a false result from the
    /// import, no message is shown.
    /// </summary>
    protected void lnkUpload_Click(object sender, EventArgs e)
    {
        DataTable dt = new DataTable();
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface _surface = (oSurface)Session["surface"];
                if (File.Exists(Server.MapPath("upload/data/data.xlsx")))
                {
                    dt = utils.getDataTableFromExcel(Server.MapPath("upload/data/data.xlsx"));

                    // Import runs only when the sheet has rows. The preview control is rebuilt
                    // afterwards because importing may change the form.
                    if (dt.Rows.Count > 0)
                        if (surfaceHandler.ImportDataToSurface(dt, _surface.recId))
                        {
                            BuildControl(_surface);
                            pnlResultExport.Visible = true;
                            lblResultExport.Text = "Data imported sucessfully.";
                        }
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Sends an empty workbook with the form's data columns as a download. The full data query
    /// supplies the columns, its rows are cleared, the bookkeeping columns are dropped and
    /// underscores are renamed.
    /// </summary>
    protected void lnkExportTemplate_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface _surface = (oSurface)Session["surface"];
                // The query must return itemID, surfaceId and isActive columns, because
                // DataColumnCollection.Remove throws for a column that is not there, sending the
                // request to the error page.
                DataTable Results = xData.GetSurfaceDataAll(_surface.recId, false, false);
                // The template keeps only the column layout of the full data query. Its rows are
                // cleared before export.
                Results.Clear();
                //delete file if it already exists
                if (File.Exists(Server.MapPath(tempPath + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx")))
                    File.Delete(Server.MapPath(tempPath + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx"));
                //remove unwanted columns
                Results.Columns.Remove("itemID");
                Results.Columns.Remove("surfaceId");
                Results.Columns.Remove("isActive");
                //workaround, "_" doesnt show as _ when saving to excel
                foreach (DataColumn c in Results.Columns)
                {
                    // Underscores in column names are replaced with "-:-" so they survive the
                    // Excel export. An import has to reverse this mapping.
                    c.ColumnName = c.ColumnName.Replace("_", "-:-");
                }
                //copy to temp folder and save xlsx
                utils.ExportDataTabletoExcel(Results, Server.MapPath(tempPath + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx"));

                //clear any previous output
                Response.Clear();
                //set MIME-type
                Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                //set name for new file
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx");
                // The download is offered under the stripped display name, the same name as the
                // file just written to the export folder.
                Response.TransmitFile(Server.MapPath(tempPath + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx"));
                Response.Flush();
                // The file is sent directly to the response, and the rest of the page output is
                // suppressed. The result label set afterwards never reaches the browser.
                Response.SuppressContent = true;
                // CompleteRequest skips the remaining pipeline without aborting the thread, so the
                // lines after it still run.
                ApplicationInstance.CompleteRequest();

                pnlResultExport.Visible = true;
                lblResultExport.Text = "Template exported sucessfully.";
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Sends the same workbook as the template export, but with the data rows kept.
    /// </summary>
    protected void lnkExport_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface _surface = (oSurface)Session["surface"];
                DataTable Results = xData.GetSurfaceDataAll(_surface.recId, false, false);
                //delete file if it already exists
                if (File.Exists(Server.MapPath(tempPath + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx")))
                    File.Delete(Server.MapPath(tempPath + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx"));
                //remove unwanted columns
                Results.Columns.Remove("itemID");
                Results.Columns.Remove("surfaceId");
                Results.Columns.Remove("isActive");
                //workaround, "_" doesnt show as _ when saving to excel
                foreach (DataColumn c in Results.Columns)
                {
                    // The same mapping as the template, so both files share column names;
                    // "Contact_HomePhone" becomes "Contact-:-HomePhone".
                    c.ColumnName = c.ColumnName.Replace("_", "-:-");
                }
                //copy to temp folder and save xlsx
                utils.ExportDataTabletoExcel(Results, Server.MapPath(tempPath + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx"));

                //clear any previous output
                Response.Clear();
                //set MIME-type
                Response.ContentType = "Application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                //set name for new file
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx");
                Response.TransmitFile(Server.MapPath(tempPath + utils.stripCharacters(_surface.surface).Replace(" ", "") + ".xlsx"));
                Response.Flush();
                Response.SuppressContent = true;
                ApplicationInstance.CompleteRequest();

                pnlResultExport.Visible = true;
                lblResultExport.Text = "Data exported sucessfully.";
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region SurfaceFields

    /// <summary>
    /// Keeps the column count row in step with the comparable box, which decides whether
    /// SavePageFormValues reads the count.
    /// </summary>
    protected void chkIsComparable_CheckedChanged(Object sender, EventArgs e)
    {
        divColumnCount.Visible = chkIsComparable.Checked;
        upSurface.Update();
    }

    /// <summary>
    /// Groups are rebound for the newly chosen tab before the field list, which reads the group
    /// selection before the tab selection.
    /// </summary>
    protected void ddTabs_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindFilterGroups();
            BindSurfaceFields();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Only the field list depends on the group filter, so only it is rebound.
    /// </summary>
    protected void ddGroups_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindSurfaceFields();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void rptSurfaceFields_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            // ItemIndex is -1 for header and footer items, which have no type label to rename.
            if (e.Item.ItemIndex != -1)
            {
                Label lblFieldType = (Label)e.Item.FindControl("lblFieldType");
                // The label arrives holding the numeric type id and is replaced with a readable
                // name. Two types are shown under names that differ from their enum names.
                pNums.FieldType type = (pNums.FieldType)Enum.ToObject(typeof(pNums.FieldType), int.Parse(lblFieldType.Text));

                switch (type)
                {
                    case pNums.FieldType.Surface:
                        lblFieldType.Text = "Relational Field";
                        break;
                    case pNums.FieldType.EmailAddress:
                        lblFieldType.Text = "Mediswitch MSV";
                        break;
                    // An id outside the enum still converts, and its ToString then shows the
                    // number itself.
                    default:
                        lblFieldType.Text = type.ToString();
                        break;
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region SurfaceField

    /// <summary>
    /// Opens a blank field editor. Without a form in session it first creates the form from the
    /// settings inputs, with the same duplicate-name check as btnSave_Click, so a field always
    /// belongs to a stored form. That path saves no links and does not regenerate the control.
    /// </summary>
    protected void btnNewField_Click(object sender, System.EventArgs e)
    {
        oSurface _surface = new oSurface();
        try
        {
            if (utils.verifySession("surface"))
            {
                TogglePanelsSurfaceFields("pnlSurfaceField");
                Session["surfaceFieldId"] = 0;
                utils.disposeSession("surfaceField");
                oSurfaceField _field = new oSurfaceField();
                PopulateFieldFormValues(ref _field);
                // Runs after the blank field is loaded, so the rows match the type left selected
                // in the type list.
                ToggleFieldTypes();
            }
            else if (!xData.VerifyExists("recId", typeof(oSurface), "name", utils.stripCharacters(txtSurface.Value).Replace(" ", ""), "", "pal_", false))
            {
                _surface.isActive = true;
                _surface.dateCreated = DateTime.Now;
                SavePageFormValues(ref _surface);
                if (Response.RedirectLocation != null)
                    return;
                _surface.recId = xData.SaveTyped("recId", typeof(oSurface), _surface, "pal_", false);

                if (_surface.recId > 0)
                {
                    Session["surfaceId"] = _surface.recId;
                    Session["surface"] = _surface;
                    BindSurfaceData();
                    TogglePanelsSurfaceFields("pnlSurfaceField");
                    Session["surfaceFieldId"] = 0;
                    utils.disposeSession("surfaceField");
                    oSurfaceField _field = new oSurfaceField();
                    PopulateFieldFormValues(ref _field);
                }
            }
            else
            {
                pnlResult.Visible = true;
                lblResult.Text = "A surface app with this name already exists on the system";
            }
            upSurfaceFields.Update();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Saves the field editor into the form in session. With a field in session it is updated;
    /// otherwise a new field is inserted after the length, parent and name checks. Both paths
    /// refuse a grid of its own form and a relational field without a chosen field, regenerate the
    /// control on success, and rebind the filters and list.
    /// </summary>
    protected void btnSaveSurfaceField_Click(object sender, System.EventArgs e)
    {
        oSurfaceField _SurfaceField = new oSurfaceField();
        oSurface _surface = new oSurface();
        try
        {
            // oSurface - parent Surface, this is the container of oSurfaceField
            if (utils.verifySession("surface"))
            {
                _surface = (oSurface)Session["surface"];
                //edit field
                if (utils.verifySession("surfaceField"))
                {
                    _SurfaceField = (oSurfaceField)Session["surfaceField"];
                    // The session holds the field as it was loaded, so every column the editor
                    // does not touch keeps its stored value.
                    SaveFieldFormValues(ref _SurfaceField);
                    if (Response.RedirectLocation != null)
                        return;

                    // A grid may not embed the form it belongs to. The comparison is by form name,
                    // the same way grids store their child form.
                    if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Grid && _surface.name == _SurfaceField.relationalSurface)
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "The surface app " + _surface.name + " cannot be added as a grid field to the surface app " + _surface.name + ".";
                    }
                    else if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Surface && _SurfaceField.relationalFields == "0")
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "Please select a Surface Field.";
                    }
                    else if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.ControlLinker &&
                             _SurfaceField.controlledValue == ((int)pNums.Module.ImageMap).ToString() && _SurfaceField.placeholder == string.Empty)
                    {
                        //prompt for image if not selected
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "Please upload an image.";
                    }
                    else if (xData.UpdateTyped("recId", _SurfaceField.recId.ToString(), typeof(oSurfaceField), _SurfaceField, "pal_", false))
                    {
                        //Build Control
                        BuildControl(_surface);

                        // The session keeps the saved object, so the next save updates the same
                        // record again.
                        Session["surfaceFieldId"] = _SurfaceField.recId;
                        Session["surfaceField"] = _SurfaceField;
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "your changes were updated successfully.";
                    }
                }
                else
                {
                    // A new field starts from a fresh record, so columns the editor does not set
                    // take oSurfaceField's defaults.
                    SaveFieldFormValues(ref _SurfaceField);
                    if (Response.RedirectLocation != null)
                        return;
                    // The 128-character limit applies to the generated name, including the parent
                    // and grandparent prefixes, not just the display text.
                    if (_SurfaceField.surfaceFieldName.Length > 128)
                    {
                        pnlResultSurfaceField.Visible = true;
                        lblResultSurfaceField.Text = "The total surface field name cannot exceed 128 characters. Please choose a shorter Name, use Display Text to display a longer value.";
                    }
                    else
                    {
                        // Every field except tabs and sketches needs a parent, because its
                        // generated name and its place in the form both depend on it.
                        if (_SurfaceField.parentId == 0 &&
                            _SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Tab &&
                            _SurfaceField.surfaceFieldTypeId != (int)pNums.FieldType.Sketch)
                        {
                            pnlResultSurfaceField.Visible = true;
                            lblResultSurfaceField.Text = "Parent cannot be \"None\".";
                        }
                        else
                        {
                            // Names must be unique within one form. The check uses the generated
                            // name, so the same display text under different parents is allowed.
                            if (!xData.VerifyExists("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldName", _surface.recId + "," + _SurfaceField.surfaceFieldName, "", "pal_", false))
                            {
                                if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Grid && _surface.name == _SurfaceField.relationalSurface)
                                {
                                    pnlResultSurfaceField.Visible = true;
                                    lblResultSurfaceField.Text = "The surface app " + _surface.name + " cannot be added as a grid field to the surface app " + _surface.name + ".";
                                }
                                else if (_SurfaceField.surfaceFieldTypeId == (int)pNums.FieldType.Surface && _SurfaceField.relationalFields == "0")
                                {
                                    pnlResultSurfaceField.Visible = true;
                                    lblResultSurfaceField.Text = "Please select a Surface Field.";
                                }
                                else
                                {
                                    // The form id is assigned only here, for new fields. Edited
                                    // fields keep the form id they were loaded with.
                                    _SurfaceField.surfaceId = _surface.recId;
                                    _SurfaceField.recId = xData.SaveTyped("recId", typeof(oSurfaceField), _SurfaceField, "pal_", false);

                                    if (_SurfaceField.recId > 0)
                                    {
                                        //Build Control
                                        BuildControl(_surface);

                                        // With the new id in session, a second click on save
                                        // updates this field instead of inserting another.
                                        Session["surfaceFieldId"] = _SurfaceField.recId;
                                        Session["surfaceField"] = _SurfaceField;
                                        pnlResultSurfaceField.Visible = true;
                                        lblResultSurfaceField.Text = "your surface field was created successfully.";
                                    }
                                }
                            }
                            else
                            {
                                pnlResultSurfaceField.Visible = true;
                                lblResultSurfaceField.Text = "A surface field with this name already exists on this surface app.";
                            }
                        }
                    }
                }

                // After a save, the filters are rebound and move to the saved item: a new tab
                // becomes the selected tab, and a new group or sketch becomes the selected group.
                BindFilterTabs();
                if (ddFieldTypes.SelectedValue == ((int)pNums.FieldType.Tab).ToString())
                {
                    // After a failed save the record id is 0, which selects the "tabs.." entry.
                    ddTabs.SelectedValue = _SurfaceField.recId.ToString();
                    // Rebound after the tab is selected, so the group filter lists that tab's
                    // groups.
                    BindFilterGroups();
                }
                else if (ddFieldTypes.SelectedValue == ((int)pNums.FieldType.Group).ToString() ||
                         ddFieldTypes.SelectedValue == ((int)pNums.FieldType.Sketch).ToString())
                {
                    // Rebound first, so a newly saved group or sketch is in the list before it is
                    // selected.
                    BindFilterGroups();
                    if (ddGroups.Items.FindByValue(_SurfaceField.recId.ToString()) != null)
                        ddGroups.SelectedValue = _SurfaceField.recId.ToString();
                }
                else
                {
                    if (ddGroups.Items.FindByValue(_SurfaceField.recId.ToString()) != null)
                        ddGroups.SelectedValue = _SurfaceField.recId.ToString();
                }
                // Rebound last, reading the tab and group selections just made.
                BindSurfaceFields();            
            }

        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnCancelSurfaceField_Click(object sender, EventArgs e)
    {
        try
        {
            // Clearing the field session means the next save creates a new field.
            Session["surfaceFieldId"] = 0;
            utils.disposeSession("surfaceField");
            BindSurfaceFields();
            TogglePanelsSurfaceFields("pnlSurfaceFields");
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Loads the field whose id is the link's argument into the editor and Session["surfaceField"],
    /// then lets ToggleFieldTypes show the rows for its type. An id of 0 or less does nothing; a
    /// non-numeric one is sent to the error page.
    /// </summary>
    protected void lnkEditField_Click(object sender, System.EventArgs e)
    {
        oSurfaceField _field = new oSurfaceField();
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                //Get Primary Key
                int recId = int.Parse(((LinkButton)sender).CommandArgument);

                if (recId > 0)
                {
                    Session["surfaceFieldId"] = recId;
                    //Get record
                    ArrayList _fields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", recId.ToString(), "", "pal_", false);
                    foreach (oSurfaceField _Field in _fields)
                    {
                        _field = _Field;
                        PopulateFieldFormValues(ref _field);
                        Session["surfaceField"] = _field;
                        break;
                    }

                    TogglePanelsSurfaceFields("pnlSurfaceField");
                    ToggleFieldTypes();
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Deletes the field named by the link's argument and, on success, regenerates the control of
    /// the form in session and refreshes the field list.
    /// </summary>
    protected void lnkRemoveField_Click(object sender, System.EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                //Get Primary Key
                int recId = int.Parse(((LinkButton)sender).CommandArgument);

                // Unlike forms, fields are deleted outright.
                if (xData.DeleteTyped("recId", recId.ToString(), typeof(oSurfaceField), "pal_", false))
                {
                    BuildControl((oSurface)Session["surface"]);
                    BindSurfaceFields();
                    pnlResultSurfaceField.Visible = true;
                    lblResultSurfaceField.Text = "the selected field was deleted successfully.";
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// A type change only redraws the rows; the record changes on save, where several rows hidden
    /// for the new type save as empty.
    /// </summary>
    protected void ddFieldTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleFieldTypes();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows the controlled value input while the box is ticked; the value itself is saved only for
    /// integer fields.
    /// </summary>
    protected void chkIsControlled_CheckedChanged(Object sender, EventArgs e)
    {
        if (chkIsControlled.Checked)
            controlledValue.Visible = true;
        else
            controlledValue.Visible = false;
    }

    /// <summary>
    /// Passes the chosen form's name on, so the relational field list shows that form's fields.
    /// </summary>
    protected void ddSurfaceApps_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string surfaceName = ((DropDownList)sender).SelectedValue.ToString();
            BindSurfaceAppFields(surfaceName);
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Resets the rows tied to one action type and rebinds the actions of the new type. The source
    /// rows are not reset here and keep their state until an action is chosen.
    /// </summary>
    protected void ddActionTypes_SelectedIndexChanged(object sender, EventArgs e)
    {
        lookupCalcSurfaceGroup.Visible = false;
        fieldAggregationGroup.Visible = false;

        string actionTypeId = ddActionTypes.SelectedValue.ToString();

        // Changing the type clears the free-text value and hides the rows tied to a specific type
        // before the action list is rebound.
        actionValueGroup.Visible = (actionTypeId == ((int)pNums.ActionType.Text).ToString() || actionTypeId == ((int)pNums.ActionType.Static_Label).ToString()) ? true : false;
        aggregationSurfaceGroup.Visible = (actionTypeId == ((int)pNums.ActionType.Calc_Aggregation).ToString()) ? true : false;
        // The field aggregation list is bound as soon as that type is picked, because its actions
        // take their fields from this list rather than the source lists.
        if (actionTypeId == ((int)pNums.ActionType.Calc_FieldAggregation).ToString())
        {
            fieldAggregationGroup.Visible = true;
            BindFieldAggregationList();
        }
        stylingTextColourGroup.Visible = false;
        txtActionValue.Text = "";

        BindActions((ddActionTypes.SelectedValue.ToString()));
    }

    /// <summary>
    /// Lists the form's integer, decimal and computed fields by name, valued by id; these ids are
    /// what a field aggregation stores as "id|id|". No isActive criterion is passed, so inactive
    /// fields are listed too.
    /// </summary>
    private void BindFieldAggregationList()
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                oSurface _surface = (oSurface)Session["surface"];

                DataTable surfaceFields = xData.GetTypedByCriteriaSpecificTable("recId",
                    typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", _surface.recId + ",~()" + (int)pNums.FieldType.Integer 
                                                                                    + "|" + (int)pNums.FieldType.Decimal 
                                                                                    + "|" + (int)pNums.FieldType.Computed, "surfaceFieldName", "pal_", false);

                lstFieldAggregation.DataSource = surfaceFields;
                lstFieldAggregation.DataTextField = "surfaceFieldName";
                lstFieldAggregation.DataValueField = "recId";
                lstFieldAggregation.DataBind();
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Rebinds the source lists for the action just chosen. Every case here also appears in
    /// SetActionFieldValues, which rebuilds the same lists for a stored field, so a new action
    /// needs a case in both.
    /// </summary>
    protected void ddActions_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The prompt "select..." matches no case and leaves the source lists as they were.
        string actionName = ddActions.SelectedItem.Text;
        actionSourceGroup2.Visible = false;
        lookupCalcSurfaceGroup.Visible = false;

        // With no form in session, the id is 0, and the source lists fall back to fields from all
        // forms.
        oSurface _surface = new oSurface();
        if (utils.verifySession("surface"))
            _surface = (oSurface)Session["surface"];

        switch (actionName)
        {
            case "Copy":
                // "Copy" sources must have the same type as the field being edited.
                string fieldTypeId = ddFieldTypes.SelectedValue;
                BindActionSource(fieldTypeId);
                break;
            case "Visible":
                string typeVisible = (int)pNums.FieldType.CheckboxList + "|" +
                                        (int)pNums.FieldType.RadioButton + "|" +
                                        (int)pNums.FieldType.ComboBox + "|" +
                                        (int)pNums.FieldType.Grid;
                BindActionSource(typeVisible, _surface.recId);
                break;
            case "Divide":
                string typeDivide = (int)pNums.FieldType.Text + "|" +
                                        (int)pNums.FieldType.Integer + "|" +
                                        (int)pNums.FieldType.Decimal;
                BindActionSource(typeDivide, _surface.recId);
                actionSourceGroup2.Visible = true;
                lblddActionSource2.Text = "Divide By";
                break;
            case "Lookup":
                string typeLookup = (int)pNums.FieldType.Text + "|" +
                                        (int)pNums.FieldType.Integer + "|" +
                                        (int)pNums.FieldType.Decimal + "|" +
                                        (int)pNums.FieldType.Computed;
                BindActionSource(typeLookup, _surface.recId);
                BindLookupCalcSurface();
                lookupCalcSurfaceGroup.Visible = true;
                break;
            case "VAT":
                int vatType = (int)pNums.FieldType.Decimal;
                BindActionSource(vatType.ToString());
                break;
            case "Age":
                string ageTypes = (int)pNums.FieldType.Date + "|" + (int)pNums.FieldType.Text;
                BindActionSource(ageTypes);
                break;
            case "Gender":
                int genderType = (int)pNums.FieldType.Text;
                BindActionSource(genderType.ToString());
                break;
            // Text Colour takes no source field; its three inputs are cleared for a fresh rule.
            case "Text Colour":
                stylingTextColourGroup.Visible = true;

                ddStylingTextColourRule.ClearSelection();
                txtStylingTextColourValue.Text = "";
                ddStylingTextColourColour.ClearSelection();
                break;
            case "Ranking":
                string typeRanking = (int)pNums.FieldType.Computed + "|" +
                                        (int)pNums.FieldType.Integer + "|" +
                                        (int)pNums.FieldType.Decimal;
                BindActionSource(typeRanking, _surface.recId);
                DataTable surfaceFields = new DataTable();
                if (_surface.recId == 0)
                    surfaceFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive", "1", "recId", "pal_", false);
                else
                    surfaceFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "isActive,surfaceId", "1," + _surface.recId, "recId", "pal_", false);

                ddActionSource2.DataSource = surfaceFields;
                ddActionSource2.DataTextField = "surfaceFieldName";
                ddActionSource2.DataValueField = "recId";
                ddActionSource2.DataBind();
                lblddActionSource2.Text = "Group By";
                actionSourceGroup2.Visible = true;
                break;
        }
    }

    /// <summary>
    /// Only opens the map fields modal on the client.
    /// </summary>
    protected void btnMapFields_Click(object sender, EventArgs e)
    {
        try
        {
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modMapFields", "$('#modMapFields').modal();", true);
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Shows the image map and confidential notes rows for the module now chosen, the same rule
    /// ToggleFieldTypes applies to control linkers.
    /// </summary>
    protected void ddControls_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            DropDownList ddControls = (DropDownList)sender;
            if (ddControls != null && ddControls.SelectedItem != null)
            {
                if (ddControls.SelectedItem.Value == ((int)pNums.Module.ImageMap).ToString())
                    controlsImageMapGroup.Visible = true;
                else
                    controlsImageMapGroup.Visible = false;

                if (ddControls.SelectedItem.Value == ((int)pNums.Module.ConfidentialImageNotes).ToString())
                    divConfidentialNotes.Visible = true;
                else
                    divConfidentialNotes.Visible = false;
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// A form id loads that form's fields as sources, and "static" shows the text box instead.
    /// "user" and "date" match neither branch and leave the rows as they were.
    /// </summary>
    protected void ddLabelSurface_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (!(ddLabelSurface.SelectedValue == "user" || ddLabelSurface.SelectedValue == "date" || ddLabelSurface.SelectedValue == "static"))
        {
            BindLabelSourceFields(ddLabelSurface.SelectedValue);
            labelSourceGroup.Visible = true;
            labelStaticGroup.Visible = false;
        }
        if (ddLabelSurface.SelectedValue == "static")
        {
            labelSourceGroup.Visible = false;
            labelStaticGroup.Visible = true;
        }
    }
    /// <summary>
    /// Lists the integer and decimal fields of the chosen form as sources. The prompt parses to 0,
    /// which lists matching fields of every form.
    /// </summary>
    protected void ddAggregationSurface_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (sender is DropDownList)
            {
                DropDownList ddAggregationSurface = (DropDownList)sender;
                if (ddAggregationSurface != null && ddAggregationSurface.SelectedItem != null)
                {
                    string typeAggregation = (int)pNums.FieldType.Integer + "|" + (int)pNums.FieldType.Decimal;
                    BindActionSource(typeAggregation, int.Parse(ddAggregationSurface.SelectedItem.Value));
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    protected void chkIsLinkedSurface_CheckedChanged(object sender, EventArgs e)
    {
        // The list is rebound for the form in session (a new form has id 0), keeping its stored links selected.
        BindLinkedSurfaces(utils.verifySession("surface") ? ((oSurface)Session["surface"]).recId : 0);
        divLinkedSurfaces.Visible = chkIsLinkedSurface.Checked;
    }
    /// <summary>
    /// Binds the link filter grid for the form in session and opens its modal.
    /// </summary>
    protected void lnkLinkFilter_Click(object sender, System.EventArgs e)
    {
        try
        {
            //load link
            BindLinkedSurfaceFilters();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modLinkFilters", "$('#modLinkFilters').modal();", true);
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Binds one grid row per oSurfaceLink of this form, and grdLinkFilters_RowDataBound fills each
    /// row's controls. Without a form in session the grid keeps its previous rows.
    /// </summary>
    private void BindLinkedSurfaceFilters()
    {
        try
        {
            if (utils.verifySession("surface"))
            {
                int surfaceId = ((oSurface)Session["surface"]).recId;

                DataTable dataLinkFilters = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLink), "surfaceId", surfaceId.ToString(), "", "pal_", false);
                grdLinkFilters.DataSource = dataLinkFilters;
                grdLinkFilters.DataBind();
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Fills one link row: the link id into lblId, which btnSaveLinkFilters_Click reads back, the
    /// linked form's name, its combo box fields as filter fields, and the stored filter field and
    /// values preselected.
    /// </summary>
    protected void grdLinkFilters_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView drv = (DataRowView)e.Row.DataItem;

                Label lblId = (Label)e.Row.FindControl("lblId");
                lblId.Text = drv["recId"].ToString();
                //get linked surface name
                Label lblLinkedSurface = (Label)e.Row.FindControl("lblLinkedSurface");
                ArrayList linkedSurfaces = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", drv["linkedSurfaceId"].ToString(), "", "pal_", false);
                // This assumes the linked form still exists. An empty result throws and goes to
                // the error page.
                lblLinkedSurface.Text = ((oSurface)linkedSurfaces[0]).surface;

                //existing filter values
                DropDownList ddlLinkedFilterField = (DropDownList)e.Row.FindControl("ddlLinkedFilterField");                
                ListBox lstLinkedFilterValue = (ListBox)e.Row.FindControl("lstLinkedFilterValue");

                //bind linked surface fields
                DataTable dtLinkedSurfaceFields = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", 
                                                                drv["linkedSurfaceId"].ToString() + "," + (int)pNums.FieldType.ComboBox , "", "pal_", false);
                // Only combo box fields are offered; the filter values below come from the chosen
                // field's lookup category.
                ddlLinkedFilterField.DataSource = dtLinkedSurfaceFields;
                ddlLinkedFilterField.DataTextField = "surfaceFieldName";
                ddlLinkedFilterField.DataValueField = "recId";
                ddlLinkedFilterField.DataBind();
                ddlLinkedFilterField.Items.Insert(0, new ListItem("select...", "0"));
                var filterFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLink), "recId", drv["recId"].ToString(), "", "pal_", false);
                foreach (oSurfaceLink sl in filterFields)
                {
                    if (ddlLinkedFilterField.Items.FindByValue(sl.filterField.ToString()) != null)
                        ddlLinkedFilterField.SelectedValue = sl.filterField.ToString();
                    // If the stored filter field is not found, category 0 is queried for the value
                    // list.
                    int categoryId = 0;

                    var vFilterField = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", sl.filterField.ToString(), "", "pal_", false);
                    foreach (oSurfaceField sf in vFilterField)
                    {
                        categoryId = sf.lookupCategory;
                    }
                    DataTable dtLinkedCategory = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId,isActive", categoryId.ToString() + ",1", "sequence", "pal_", false);
                    lstLinkedFilterValue.DataSource = dtLinkedCategory;
                    lstLinkedFilterValue.DataTextField = "display";
                    // Both text and value are the lookup's display text, which is also what the
                    // stored filter value holds.
                    lstLinkedFilterValue.DataValueField = "display";
                    lstLinkedFilterValue.DataBind();

                    // Filter values are stored as a comma list of quoted values, for example
                    // "'A','B'". The quotes are removed before matching list items.
                    string[] filterValues = sl.filterValue.Split(',');
                    for (int filterIndex = 0; filterIndex < filterValues.Length; filterIndex++)
                    {
                        string value = filterValues[filterIndex];
                        if (lstLinkedFilterValue.Items.FindByValue(value.Replace("'", "")) != null)
                            lstLinkedFilterValue.Items.FindByValue(value.Replace("'", "")).Selected = true;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Rebinds the value list in the same grid row when its filter field changes. Parent.Parent is
    /// the grid row when the list sits directly in a template cell, so the value list is found in
    /// that row.
    /// </summary>
    protected void ddlLinkedFilterField_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            DropDownList ddlLinkedFilterField = sender as DropDownList;
            string ddlVal = ddlLinkedFilterField.SelectedValue;            
            ListBox lstLinkedFilterValue = (ListBox)ddlLinkedFilterField.Parent.Parent.FindControl("lstLinkedFilterValue");

            // The first matching field is taken. A value of "0" matches nothing and throws into
            // the handler.
            int lookupCategory = ((oSurfaceField)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", ddlVal, "", "pal_", false)[0]).lookupCategory;

            DataTable dt = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceLookup), "categoryId,isActive", lookupCategory.ToString() + ",1", "sequence", "pal_", false);
            lstLinkedFilterValue.DataSource = dt;
            lstLinkedFilterValue.DataTextField = "display";
            lstLinkedFilterValue.DataValueField = "display";
            // The prompt is inserted before DataBind, so whether it survives depends on
            // AppendDataBoundItems on the list box.
            lstLinkedFilterValue.Items.Insert(0, new ListItem("select..."));
            lstLinkedFilterValue.DataBind();
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Writes each grid row's filter back to its link: the chosen field id and the selected values
    /// as a comma list of quoted values. The modal is then opened again.
    /// </summary>
    protected void btnSaveLinkFilters_Click(object sender, EventArgs e)
    {
        try
        {
            foreach (GridViewRow row in grdLinkFilters.Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    Label lblId = (Label)row.FindControl("lblId");
                    Label lblLinkedSurface = (Label)row.FindControl("lblLinkedSurface");
                    DropDownList ddlLinkedFilterField = (DropDownList)row.FindControl("ddlLinkedFilterField");
                    ListBox lstLinkedFilterValue = (ListBox)row.FindControl("lstLinkedFilterValue");
                    var filterFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLink), "recId", lblId.Text.ToString(), "", "pal_", false);
                    foreach (oSurfaceLink sl in filterFields)
                    {
                        // Rows with no filter field chosen are left unchanged rather than cleared.
                        if (ddlLinkedFilterField.SelectedValue != "0")
                        {
                            sl.filterField = Convert.ToInt32(ddlLinkedFilterField.SelectedValue);
                            // The value is rebuilt from scratch: selections A and B give
                            // "'A','B'," and the trailing comma is cut, leaving "'A','B'". With
                            // nothing selected the filter value stays empty.
                            sl.filterValue = "";
                            foreach (ListItem item in lstLinkedFilterValue.Items.GetSelectedItems())
                            {
                                if (item.Selected)
                                    sl.filterValue = sl.filterValue + "'" + item.Value.ToString() + "',";
                            }
                            if (sl.filterValue.Length > 0)
                                sl.filterValue = sl.filterValue.Substring(0, sl.filterValue.Length - 1);

                            // A row with a field chosen but no value selected is written with an
                            // empty filter value.
                            xData.UpdateTyped("recId", sl.recId.ToString(), typeof(oSurfaceLink), sl, "pal_", false);
                        }
                    }
                }                
            }
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "modLinkFilters", "$('#modLinkFilters').modal();", true);
        }
        catch (Exception exc)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, exc, 0, true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #endregion
}
