/*
 * Gives the surface engine's host, grid and form controls one base. It keeps the item and the
 * parent links in view state, and it caches the field, grid-option and suburb tables for the
 * request. Any control climbs through its surface ancestors to the outermost one (Root), whose
 * formControl and gridControl receive the calls. The grid opens items through Root in the form's
 * OpenItem. Saving reads each value field's control into a value row, then writes the item, its
 * rows and its query-table row, and may then redirect, reload a blank item or go back. Field
 * actions, tabs and wizard steps read MainFieldTable rows and show or hide controls found by ID
 * prefixes such as li_f/tab_f, fld/div and ed/d, while the button handlers log any exception and
 * redirect to /error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using framework_library;

namespace framework_business
{
    /// <summary>A list box whose GetSelectedIndices is empty while it has no items (Mono's ListBox throws then).</summary>
    public class SurfaceListBox : ListBox
    {
        public override int[] GetSelectedIndices()
        {
            // An empty item list answers an empty array without calling the base; otherwise the
            // base's selection comes back unchanged.
            return Items.Count == 0 ? new int[0] : base.GetSelectedIndices();
        }
    }

    /// <summary>
    /// The base of the surface engine's controls: the canvas host (controls_surface_surface, which also renders a surface's
    /// view), its grid (controls_surface_surface_grid) and its form (controls_surface_surface_form). It holds the state they
    /// share (the surface, the item, the parent links, kept in view state) and the work they call on one another: the grid
    /// opens items in the host's form, the form's child grids, saves, tabs and the field actions.
    /// </summary>
    public abstract partial class ISurfaceBase : UserControl
    {
        /// <summary>
        /// BuildControl passes this folder as the place where a surface's controls are written.
        /// </summary>
        public const string surfacePath = "~/controls/surface/";

        /// <summary>
        /// Cached only on this instance and not in view state, so each request queries it again on
        /// first read; PerformSave clears it to force a re-read.
        /// </summary>
        private DataTable mainFieldTable;
        private oSurfaceGridOptions mainGridOptions;
        private DataTable suburbTable;
        /// <summary>
        /// Set only while FindControl searches the loaded form and view, so a search that comes
        /// back to this control stops instead of recursing.
        /// </summary>
        private bool findingInLoaded;

        /// <summary>The controls the canvas host loaded for its surface.</summary>
        protected ISurfaceBase formControl, gridControl, viewControl;

        #region state

        /// <summary>The surface: set by whoever loads the control, on every request, before it joins the page.</summary>
        public oSurface SurfaceApp { get; set; }

        /// <summary>
        /// The whole item object lives in view state, so its type must be one that view state can
        /// serialize.
        /// </summary>
        public oSurfaceItem SurfaceAppItem { get { return ViewState["SurfaceAppItem"] as oSurfaceItem; } set { ViewState["SurfaceAppItem"] = value; } }
        /// <summary>
        /// An unset key reads as 0, which PerformSave takes to mean the item was never saved.
        /// </summary>
        public int SurfaceAppItemId { get { return State<int>("SurfaceAppItemId"); } set { ViewState["SurfaceAppItemId"] = value; } }
        public bool IsClone { get { return State<bool>("IsClone"); } set { ViewState["IsClone"] = value; } }
        /// <summary>
        /// Never null on read: an empty string means no tab is remembered, so MaintainActiveTab and
        /// SetLastTabUsed fall back to the first tab.
        /// </summary>
        public string ActiveTabPanel { get { return State<string>("ActiveTabPanel") ?? ""; } set { ViewState["ActiveTabPanel"] = value; } }
        /// <summary>
        /// GoBack reopens this surface and item when the control is a child; ParentSurfaceItemId is
        /// also written into a child item's ParentSurfaceItemId field on save.
        /// </summary>
        public int ParentSurfaceId { get { return State<int>("ParentSurfaceId"); } set { ViewState["ParentSurfaceId"] = value; } }
        public int ParentSurfaceItemId { get { return State<int>("ParentSurfaceItemId"); } set { ViewState["ParentSurfaceItemId"] = value; } }
        /// <summary>
        /// These are the parent's own parent links: GoBack moves them up one level when it hands
        /// the parent to the next request.
        /// </summary>
        public int ChildParentSurfaceId { get { return State<int>("ChildParentSurfaceId"); } set { ViewState["ChildParentSurfaceId"] = value; } }
        public int ChildParentSurfaceItemId { get { return State<int>("ChildParentSurfaceItemId"); } set { ViewState["ChildParentSurfaceItemId"] = value; } }
        public bool IsChildSurface { get { return State<bool>("IsChildSurface"); } set { ViewState["IsChildSurface"] = value; } }
        public bool IsSubChildSurface { get { return State<bool>("IsSubChildSurface"); } set { ViewState["IsSubChildSurface"] = value; } }

        /// <summary>
        /// Reads a view-state value of type T, or default(T) when the key is missing or holds
        /// another type; for example, a missing IsClone reads as false and a missing string reads
        /// as null.
        /// </summary>
        private T State<T>(string key)
        {
            return ViewState[key] is T ? (T)ViewState[key] : default(T);
        }

        /// <summary>All fields of the surface in sequence (the form reads its rows by column).</summary>
        public DataTable MainFieldTable
        {
            // Loads this surface's fields ordered by sequence on first read; SurfaceApp must
            // already be set by then, because its recId is the criterion.
            get { return mainFieldTable ?? (mainFieldTable = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oSurfaceField), "surfaceId", SurfaceApp.recId.ToString(), "sequence", "pal_", false)); }
        }

        public oSurfaceGridOptions MainGridOptions
        {
            // Loaded once per instance from the surface's recId; SurfaceAppGridEditTypeId reads
            // through it.
            get { return mainGridOptions ?? (mainGridOptions = surfaceHandler.GridOptions(SurfaceApp.recId)); }
        }

        public int SurfaceAppGridEditTypeId
        {
            get { return MainGridOptions.surfaceGridEditTypeId; }
        }

        /// <summary>The suburbs an address offers (the lookups of the category "Suburbs"), column display.</summary>
        public DataTable SuburbTable
        {
            get
            {
                // Built once per instance with a single "display" column; when no category is
                // named Suburbs, the table stays empty but keeps the column.
                if (suburbTable == null)
                {
                    suburbTable = new DataTable();
                    suburbTable.Columns.Add("display");
                    // Every category named Suburbs contributes its active lookups, each category's
                    // lookups in display order, appended one after another.
                    foreach (oSurfaceLookupCategory category in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "lookupCategory", "Suburbs", "", "pal_", false))
                        foreach (oSurfaceLookup lookup in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookup), "categoryId,isActive", category.recId + ",1", "display", "pal_", false))
                            suburbTable.Rows.Add(lookup.display);
                }
                return suburbTable;
            }
        }

        public oUser User
        {
            // A fresh oUser stands in when there is no user, so callers read its members without a
            // null check.
            get { return handler.ReturnUser() ?? new oUser(); }
        }

        public HttpApplication ApplicationInstance
        {
            get { return Context.ApplicationInstance; }
        }

        /// <summary>The canvas host finds the controls of the form and the view it loaded as its own (its panels hold them).</summary>
        protected override Control FindControl(string id, int pathOffset)
        {
            // The normal search runs first; the loaded controls are searched only when it finds
            // nothing and no nested search is already running.
            Control control = base.FindControl(id, pathOffset);
            if (control != null || findingInLoaded)
                return control;
            // Under Mono a loaded control's own search can come back up to the host, so the host looks into them once.
            findingInLoaded = true;
            try
            {
                // The form is searched before the view, so an ID present in both resolves to the
                // form's control; gridControl is not searched here.
                if (formControl != null) control = formControl.FindControl(id);
                if (control == null && viewControl != null) control = viewControl.FindControl(id);
            }
            finally
            {
                // Cleared in finally, so an exception in a nested search cannot leave later
                // searches unable to reach the loaded controls.
                findingInLoaded = false;
            }
            return control;
        }

        /// <summary>The nearest surface control holding this one.</summary>
        protected ISurfaceBase Host
        {
            get
            {
                // Skips the containers that are not surface controls, such as panels and repeater
                // items, and returns null when no surface control is above.
                for (Control c = Parent; c != null; c = c.Parent)
                    if (c is ISurfaceBase) return (ISurfaceBase)c;
                return null;
            }
        }

        /// <summary>The outermost surface control: the canvas host (or this control when it stands alone).</summary>
        protected ISurfaceBase Root
        {
            get
            {
                ISurfaceBase root = this;
                // For a grid inside a form inside a host, the grid's Host is the form and the
                // form's Host is the host, whose Host is null, so the root is the host.
                for (ISurfaceBase host = Host; host != null; host = host.Host) root = host;
                return root;
            }
        }

        protected ISurfaceBase SurfaceForm
        {
            // Null when the root loaded no form; the Edit, Clone and EditChild helpers check for
            // that.
            get { return Root.formControl; }
        }

        /// <summary>Items of a client user are those linked to or created by them when the surface links users.</summary>
        protected int OwnerUserId
        {
            // A value of 0 means no owner restriction; for a client user with recId 42 on a
            // surface that links users, the result is 42, and otherwise it is 0. Both grid queries
            // take it.
            get { return SurfaceApp.linkUser && User.userType == (int)pNums.UserType.Client ? User.recId : 0; }
        }

        #endregion

        #region what the engine's controls do for one another

        /// <summary>Loads the control with an item: the form fills it (new, edit or clone), the view shows it, the grid rebinds.</summary>
        public abstract void ReloadControl(oSurfaceItem surfaceItem, bool isNew, bool isClone, bool readOnly);

        /// <summary>(Re)writes a surface's controls from the SurfaceApp module's template.</summary>
        public static void BuildControl(oSurface surface)
        {
            // Each module record whose recId is the SurfaceApp module's id supplies its control
            // path under ~/controls/ as the template.
            foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", ((int)pNums.Module.SurfaceApp).ToString(), "", "pal_", false))
                surfaceHandler.BuildSurfaceAppTemplate(surface, "~/controls/" + module.control, surfacePath, true);
        }

        /// <summary>The form opens an item (to edit, clone, or as a child item).</summary>
        protected virtual void OpenItem(int itemId, RepeaterItem rptItem, bool isClone, bool isChild)
        {
        }

        /// <summary>The host refreshes its column filters.</summary>
        protected virtual void RefreshFilters(bool retainSelections)
        {
        }

        /// <summary>The host's grid filter (SQL) and search text.</summary>
        protected virtual string GridFilter()
        {
            // An empty string means no filter; the grid reads these through Root, so only the
            // root's override matters.
            return "";
        }

        protected virtual string GridSearch()
        {
            return "";
        }

        /// <summary>What follows a save: the form recalculates aggregates.</summary>
        protected virtual void OnSurfaceItemSaved(oSurfaceItem surfaceItem)
        {
        }

        protected void EditSurface(int itemId, RepeaterItem rptItem)
        {
            // Does nothing when there is no form or when this control is the form itself, so a
            // form never forwards to itself.
            if (SurfaceForm != null && SurfaceForm != this) SurfaceForm.OpenItem(itemId, rptItem, false, false);
        }

        protected void CloneSurface(int itemId)
        {
            if (SurfaceForm != null && SurfaceForm != this) SurfaceForm.OpenItem(itemId, null, true, false);
        }

        /// <summary>
        /// Same as EditSurface, but marked as a child item; rptItem and isClone are optional.
        /// </summary>
        protected void EditChild(int itemId, RepeaterItem rptItem = null, bool isClone = false)
        {
            if (SurfaceForm != null && SurfaceForm != this) SurfaceForm.OpenItem(itemId, rptItem, isClone, true);
        }

        protected void BindSurfaceGridColumnFilters(bool retainSelections)
        {
            // Always sent to the root, whose override refreshes the filters; a standalone
            // control's default does nothing.
            Root.RefreshFilters(retainSelections);
        }

        /// <summary>Shows one of the host's panels (pnlSurfaceGrid, pnlSurfaceForm, pnlSurfaceView) and hides the others.</summary>
        protected void TogglePanels(string panelName)
        {
            // Found through Root so that the host's panels are reached from any nested control; a
            // name outside these three hides all of them, and missing panels are skipped.
            foreach (string name in new[] { "pnlSurfaceGrid", "pnlSurfaceForm", "pnlSurfaceView" })
            {
                Control panel = Root.FindControl(name);
                if (panel != null) panel.Visible = name == panelName;
            }
        }

        /// <summary>Binds a page of the surface grid with the host's search and filters; perPage 0 takes the grid's page size.</summary>
        protected void BindSurfaceGrid(int page, int perPage)
        {
            // The grid control the host loaded, or this control when it is a grid on its own;
            // without rptSurfaceGrid nothing is bound.
            ISurfaceBase grid = Root.gridControl ?? this;
            Repeater rpt = grid.FindControl("rptSurfaceGrid") as Repeater;
            if (rpt == null)
                return;
            DropDownList entries = grid.FindControl("ddSurfaceEntries") as DropDownList;
            // The page size comes from ddSurfaceEntries, whose values must be integers, and is 10
            // when that dropdown is missing.
            if (perPage <= 0) perPage = entries == null ? 10 : int.Parse(entries.SelectedValue);
            string filter = Root.GridFilter(), search = Root.GridSearch();
            int count = xData.GetSurfaceQueryDataCount(SurfaceApp.recId, OwnerUserId, search, filter, false);
            // Rounds up with integer division: 25 items at 10 per page gives (25 + 9) / 10 = 3
            // pages, and 0 items still gives 1 page, so page 0 is always valid.
            int pages = Math.Max(1, (count + perPage - 1) / perPage);
            // Clamps the requested page: page 5 of 3 becomes 2, and -1 becomes 0.
            page = Math.Max(0, Math.Min(page, pages - 1));
            // The offset is page times page size: page 2 at 10 per page skips 20 and returns items
            // 21 to 25 of 25.
            rpt.DataSource = xData.GetSurfaceDataPaged(SurfaceApp.recId, page * perPage, perPage, "", search, User.recId, OwnerUserId, filter, false);
            rpt.DataBind();
            HtmlInputHidden pageNumber = grid.FindControl("txbPageNumber") as HtmlInputHidden;
            // Keeps the clamped, zero-based page in the hidden field that posts back with the
            // form.
            if (pageNumber != null) pageNumber.Value = page.ToString();
            Label pageText = grid.FindControl("lblSurfacePage") as Label;
            // Shown one-based, for example "page 3 of 3 (25 items)".
            if (pageText != null) pageText.Text = "page " + (page + 1) + " of " + pages + " (" + count + " items)";
        }

        /// <summary>Goes back from the form or view: to the grid, or (from a child) to the parent's form, or to the canvas.</summary>
        protected void GoBack()
        {
            // Cleared first so that a later save on this control does not create another copy.
            IsClone = false;
            // Without a mode in the query string, the control sits on the canvas page itself: back
            // shows the grid's first page at its page size and refreshes the filters, keeping
            // their selections.
            if (string.IsNullOrEmpty(Request.QueryString["mode"]))
            {
                TogglePanels("pnlSurfaceGrid");
                BindSurfaceGrid(0, 0);
                BindSurfaceGridColumnFilters(true);
                return;
            }
            // The current URL without its query string, so both redirects return to the same page.
            string path = Request.Url.AbsoluteUri.Split('?')[0];
            // FirstOrDefault gives null when the id is 0 or no record matches, which sends a child
            // back to the plain page.
            oSurface parent = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", ParentSurfaceId.ToString(), "", "pal_", false).Cast<oSurface>().FirstOrDefault();
            oSurfaceItem parentItem = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", ParentSurfaceItemId.ToString(), "", "pal_", false).Cast<oSurfaceItem>().FirstOrDefault();
            if (IsChildSurface && parent != null && parentItem != null)
            {
                // The parcel carries the parent surface and item to the next request through
                // session; the parent's own links come from the Child* values, and
                // IsSubChildSurface becomes its IsChildSurface.
                Session["SurfaceControlParcel"] = new oSurfaceControlParcel
                {
                    SurfaceApp = parent, SurfaceAppItem = parentItem, ParentSurfaceId = ChildParentSurfaceId, ParentSurfaceItemId = ChildParentSurfaceItemId,
                    IsChildSurface = IsSubChildSurface
                };
                // With endResponse false, the response is not ended here, so the rest of the page
                // lifecycle still runs after the redirect is set.
                Response.Redirect(path + "?mode=form", false);
            }
            else
                Response.Redirect(path, false);
        }

        private void ShowResult(string text)
        {
            // Uses this control's FindControl, so a host also reaches the loaded form's pnlResult;
            // nothing is shown when either control is missing.
            Control panel = FindControl("pnlResult");
            Label label = FindControl("lblResult") as Label;
            if (panel == null || label == null)
                return;
            panel.Visible = true;
            label.Text = text;
        }

        #endregion

        #region saving

        /// <summary>
        /// Saves the form's item (a new item, a clone, or the item being edited) with a value row per value field, read from
        /// its control; a disabled or missing control keeps the stored value. A child item gets its parent's id, a new item
        /// the next number of each auto-number field, a field control (ControlLinker) saves its own value. Then the item's
        /// query-table row. Afterwards: a new item (andNew), back (andBack), or stays.
        /// </summary>
        protected bool PerformSave(bool andNew, bool andBack, bool quiet)
        {
            // When required fields are disabled on the surface, validation is skipped entirely.
            if (!SurfaceApp.isDisableRequired)
            {
                Page.Validate();
                if (!Page.IsValid)
                {
                    ShowResult("please complete the required fields.");
                    return false;
                }
            }
            oUser user = User;
            oSurfaceItem item = SurfaceAppItem ?? new oSurfaceItem();
            // An item counts as new when it has no stored id, is being cloned, or has recId 0; for
            // example, item 17 opened as a clone saves as a new item.
            bool isNew = SurfaceAppItemId == 0 || IsClone || item.recId == 0;
            if (isNew)
                item = new oSurfaceItem { surfaceId = SurfaceApp.recId, createdBy = user.recId, dateCreated = DateTime.Now, isActive = true, isWizardCompleted = !IsClone && item.isWizardCompleted };
            item.updatedBy = user.recId;
            item.dateUpdated = DateTime.Now;
            DropDownList userLink = FindControl("ddUserLink") as DropDownList;
            // The user link is set only on surfaces that link users and only when ddUserLink has a
            // selection; its values must be integers.
            if (SurfaceApp.linkUser && userLink != null && userLink.SelectedItem != null)
                item.userLink = int.Parse(userLink.SelectedValue);
            // The item is written first because its new recId is stamped on every value row below.
            if (isNew)
                item.recId = xData.SaveTyped("recId", typeof(oSurfaceItem), item, "pal_", false);
            else
                xData.UpdateTyped("recId", item.recId.ToString(), typeof(oSurfaceItem), item, "pal_", false);

            // A new item starts with no stored rows. An existing item's rows are reused, so the
            // rows keep their recIds and the write updates them instead of adding more.
            List<oSurfaceFieldData> stored = isNew ? new List<oSurfaceFieldData>() : ItemData(item.recId);
            // Editors are looked up under pnlSurfaceForm when present, otherwise under this
            // control.
            Control form = FindControl("pnlSurfaceForm") ?? this;
            ArrayList rows = new ArrayList();
            // Each field object is converted from a row of the cached table, so changing it does
            // not change the table.
            foreach (oSurfaceField field in utils.ConvertDataTableToList(MainFieldTable, typeof(oSurfaceField)))
            {
                // Inactive fields, and types that xData does not count as value fields, get no
                // value row.
                if (!field.isActive || !xData.IsSurfaceValueField(field.surfaceFieldTypeId))
                    continue;
                oSurfaceFieldData d = ValueRow(stored, field, item);
                if (field.surfaceFieldName == "ParentSurfaceItemId")
                {
                    // The parent link is written only for a child surface that has a parent item;
                    // otherwise the row keeps its stored value, which is empty for a new item.
                    if (IsChildSurface && ParentSurfaceItemId > 0) d.surfaceFieldValueNum = ParentSurfaceItemId;
                }
                else if (field.surfaceFieldTypeId == (int)pFieldType.NumericInput && field.isControlled)
                {
                    int number;
                    // An auto-number field keeps its last number in controlledValue: "41" gives
                    // the new item 42 and stores 42 back on the field. Edits and non-numeric
                    // values leave the row's number as stored.
                    if (isNew && int.TryParse(field.controlledValue, out number))
                    {
                        d.surfaceFieldValueNum = number + 1;
                        field.controlledValue = d.surfaceFieldValueNum.ToString();
                        xData.UpdateTyped("recId", field.recId.ToString(), typeof(oSurfaceField), field, "pal_", false);
                        // The field is a copy of the cached table's row: the next fill (save and new) reads the stored number again.
                        mainFieldTable = null;
                    }
                }
                else if (field.surfaceFieldTypeId == (int)pFieldType.RelationalTargetStateListControl)
                {
                    // controlledValue holds a module id; the control that saves its own data is
                    // found by that module's objectName followed by the field name, and it fills
                    // the row through ref.
                    foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", field.controlledValue, "", "pal_", false))
                    {
                        ISurfaceControlBase control = FindControl(module.objectName + field.surfaceFieldName) as ISurfaceControlBase;
                        if (control != null) control.SaveControlData(ref d);
                    }
                }
                else
                    ReadFieldValue(form, field, d, item.recId, false);
                rows.Add(d);
            }
            // Every value row is written, changed or not, before the item is marked as saved.
            xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), rows, "pal_", false);
            LinkFieldRows(item.recId);
            // The saved item and id go into view state before OnSurfaceItemSaved runs, so the
            // aggregates are computed for the new id. The query-table row is built afterwards, so
            // it includes them.
            SurfaceAppItem = item;
            SurfaceAppItemId = item.recId;
            IsClone = false;
            OnSurfaceItemSaved(item);
            xData.SaveSurfaceItemToQueryTable(item.surfaceId, item.recId, false);
            // A form standing in another screen (sales' new contact) tells that screen its contacts changed.
            if (Host == null)
                RaiseBubbleEvent(this, new CommandEventArgs("ReloadContacts", item.recId.ToString()));
            // A surface whose save action is "Surface Save" hands the saved item to the job cards, which start a card from it
            // (not on a wizard's intermediate steps).
            if ((!quiet || andBack) && SurfaceApp.surfaceActionId > 0 && xData.VerifyExists("recId", typeof(oSurfaceAction), "recId,action", SurfaceApp.surfaceActionId + ",Surface Save", "", "pal_", false))
            {
                // Hands the saved id over through session. Returning here skips the andNew reload,
                // the message and the going back. Wizard steps pass quiet without andBack, so only
                // the finish step reaches this branch.
                Session["SaveSurfaceActionItemId"] = item.recId;
                Response.Redirect("/pages/jobcards", false);
                return true;
            }
            if (andNew)
                ReloadControl(new oSurfaceItem { surfaceId = SurfaceApp.recId }, true, false, false);
            if (!quiet) ShowResult("your item was saved successfully.");
            // Runs after the message is set; GoBack may switch panels or redirect.
            if (andBack)
                GoBack();
            return true;
        }

        private static List<oSurfaceFieldData> ItemData(int itemId)
        {
            // Ordered by recId, so when a field has several rows, ValueRow's LastOrDefault picks
            // the newest one.
            return xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", itemId.ToString(), "recId", "pal_", false).Cast<oSurfaceFieldData>().ToList();
        }

        /// <summary>The item's stored value row of a field, or a new one.</summary>
        private static oSurfaceFieldData ValueRow(List<oSurfaceFieldData> stored, oSurfaceField field, oSurfaceItem item)
        {
            // Reuses the newest stored row for the field, or starts a new one when there is none.
            oSurfaceFieldData d = stored.LastOrDefault(x => x.surfaceFieldID == field.recId) ?? new oSurfaceFieldData();
            d.surfaceId = item.surfaceId;
            d.surfaceItemId = item.recId;
            d.surfaceFieldID = field.recId;
            d.surfaceFieldName = field.surfaceFieldName;
            // Every row, stored or new, is restamped with the item, the field and a Parent lookup
            // type that points at the field's recId.
            d.surfaceFieldLookupTypeId = (int)pFieldLookupType.Parent;
            d.surfaceLookupParentRecId = field.recId;
            return d;
        }

        private static string DateFormat(oSurfaceField field)
        {
            // Month-year fields use the full month name and the year, year fields use the
            // four-digit year, and all others use day/month/year.
            return field.surfaceDateTypeId == (int)pDateType.MonthYear ? "MMMM yyyy" : field.surfaceDateTypeId == (int)pDateType.Year ? "yyyy" : "dd/MM/yyyy";
        }

        /// <summary>
        /// Reads a field's control (found by the field's name under the container) into its value row. False when there is
        /// no enabled control, or (filledOnly) when it holds no value, and the row keeps what it had.
        /// </summary>
        protected bool ReadFieldValue(Control container, oSurfaceField field, oSurfaceFieldData d, int itemId, bool filledOnly)
        {
            string n = field.surfaceFieldName;
            Control c = container.FindControl(n);
            // Address and image fields are handled entirely inside the switch; every other type
            // falls through to the checks on the control below.
            switch ((pFieldType)field.surfaceFieldTypeId)
            {
                case pFieldType.AddressInput:
                    List<string> lines = new List<string>();
                    // Reads the address lines n1, n2, and so on, each a text control or a dropdown
                    // named n{i}dd, and stops at the first missing line, up to 49.
                    for (int i = 1; i < 50; i++)
                    {
                        ITextControl line = (container.FindControl(n + i) ?? container.FindControl(n + i + "dd")) as ITextControl;
                        if (line == null) break;
                        // Each line is saved as "|i|text", and a dropdown showing "0" saves empty
                        // text. For example, a street and a suburb give "|1|street~|~|2|suburb".
                        lines.Add("|" + i + "|" + (line is ListControl && ((ListControl)line).SelectedValue == "0" ? "" : line.Text));
                    }
                    // Under filledOnly, entries of at most three characters, such as "|1|", count
                    // as blank; an address with only such entries is skipped.
                    if (lines.Count == 0 || filledOnly && lines.All(l => l.Length <= 3)) return false;
                    d.surfaceFieldValueChar = string.Join("~|~", lines);
                    return true;
                case pFieldType.Image:
                    FileUpload upload = container.FindControl(n + "Upload") as FileUpload;
                    if (upload == null || !upload.HasFile) return false;
                    // Only the file name part of the upload is kept, prefixed with the item id:
                    // item 17 uploading photo.jpg stores "17_photo.jpg".
                    string fileName = itemId + "_" + Path.GetFileName(upload.FileName);
                    string folder = Server.MapPath("~/upload/surface/");
                    utils.validateFolder(folder);
                    upload.SaveAs(Path.Combine(folder, fileName));
                    d.surfaceFieldValueChar = fileName;
                    return true;
            }
            // A missing control, or a disabled web control, leaves the row as it was and returns
            // false.
            if (c == null || c is WebControl && !((WebControl)c).Enabled)
                return false;
            if (c is CheckBox)
            {
                // Under filledOnly, an unchecked box counts as no value, so a bulk update never
                // clears a flag.
                if (filledOnly && !((CheckBox)c).Checked) return false;
                d.surfaceFieldValueBool = ((CheckBox)c).Checked;
            }
            else if (c is CheckBoxList || c is ListBox)
            {
                // Tested before the single-select branch because both types derive from
                // ListControl. Values "3" and "5" save as "3,5" for a list box and as "3~|~5" for
                // a checkbox list.
                List<string> selected = ((ListControl)c).Items.GetSelectedItems().Select(i => i.Value).ToList();
                if (filledOnly && selected.Count == 0) return false;
                d.surfaceFieldValueChar = string.Join(c is ListBox ? "," : "~|~", selected);
            }
            else if (c is ListControl)
            {
                string value = ((ListControl)c).SelectedValue;
                // Under filledOnly, an empty selection and the "0" placeholder both count as no
                // value.
                if (filledOnly && (value == "" || value == "0")) return false;
                TextBox reason = container.FindControl("reason" + n) as TextBox;
                // A relational field stores the selected value as text; any other list stores the
                // value as a lookup id, 0 when it is not numeric.
                if (field.relationalObject.Length > 0 && field.relationalObject != "0")
                    d.surfaceFieldValueChar = value;
                else
                {
                    int lookupId;
                    int.TryParse(value, out lookupId);
                    d.surfaceFieldLookupID = lookupId;
                    // The text part holds the enabled "reason" box's text when the field has one,
                    // and is otherwise cleared.
                    d.surfaceFieldValueChar = reason != null && reason.Enabled ? reason.Text : "";
                }
            }
            else if (c is Panel)
            {
                List<string> lines = new List<string>();
                foreach (Control entry in c.Controls)
                {
                    // Each entry's first child must be a CheckBox; entries without one are
                    // skipped.
                    CheckBox box = entry.Controls.Count > 0 ? entry.Controls[0] as CheckBox : null;
                    if (box == null || !box.Checked) continue;
                    TextBox text = entry.FindControl(box.ID + "Text") as TextBox;
                    // The key is the box ID after the field name and one separator character. For
                    // example, "Symptoms_Cough" with the text "dry" in "Symptoms_CoughText" saves
                    // as "Cough~R~dry".
                    lines.Add(box.ID.Substring(n.Length + 1) + (text != null && text.Text != "" ? "~R~" + text.Text : ""));
                }
                if (filledOnly && lines.Count == 0) return false;
                d.surfaceFieldValueChar = string.Join("~|~", lines);
            }
            else if (c is TextBox)
            {
                string text = ((TextBox)c).Text.Trim();
                if (filledOnly && text == "") return false;
                if (field.surfaceFieldTypeId == (int)pFieldType.NumericInput)
                {
                    decimal number;
                    // Parses in the current culture with any number style; text that does not
                    // parse stores 0.
                    decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out number);
                    // Truncated toward zero: "12.9" stores 12 and "-3.7" stores -3.
                    d.surfaceFieldValueNum = (int)Math.Truncate(number);
                }
                else if (field.surfaceFieldTypeId == (int)pFieldType.NumericDecimalInput)
                {
                    decimal number;
                    decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out number);
                    d.surfaceFieldValueDecimal = number;
                }
                else if (field.surfaceFieldTypeId == (int)pFieldType.DateInput)
                {
                    DateTime date;
                    // Must match DateFormat exactly; text that does not match stores the year-1900
                    // value, which SetFieldValue shows as empty.
                    d.surfaceFieldValueDate = DateTime.TryParseExact(text, DateFormat(field), CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ? date : new DateTime(1900, 1, 1);
                }
                else
                    d.surfaceFieldValueChar = text;
            }
            else
                return false;
            return true;
        }

        /// <summary>Puts a stored value into a field's row editor.</summary>
        private void SetFieldValue(Control container, oSurfaceField field, oSurfaceFieldData d)
        {
            Control c = container.FindControl(field.surfaceFieldName);
            // Fills only checkboxes, single-select lists and text boxes; list boxes, checkbox
            // lists and checkbox panels are left as they are.
            if (c is CheckBox)
                ((CheckBox)c).Checked = d.surfaceFieldValueBool;
            else if (c is ListControl && !(c is ListBox) && !(c is CheckBoxList))
            {
                ListControl list = (ListControl)c;
                // Selects by the lookup id when it is positive, otherwise by the stored text; when
                // nothing matches, the list ends with no selection.
                ListItem selected = list.Items.FindByValue(d.surfaceFieldLookupID > 0 ? d.surfaceFieldLookupID.ToString() : d.surfaceFieldValueChar);
                list.ClearSelection();
                if (selected != null) selected.Selected = true;
            }
            else if (c is TextBox)
                ((TextBox)c).Text = field.surfaceFieldTypeId == (int)pFieldType.NumericInput ? d.surfaceFieldValueNum.ToString()
                    : field.surfaceFieldTypeId == (int)pFieldType.NumericDecimalInput ? utils.returnFormattedDecimal(d.surfaceFieldValueDecimal.ToString(), false)
                    : field.surfaceFieldTypeId == (int)pFieldType.DateInput ? (d.surfaceFieldValueDate.Year <= 1900 ? "" : d.surfaceFieldValueDate.ToString(DateFormat(field)))
                    : d.surfaceFieldValueChar;
        }

        private static List<oSurfaceField> GridFields(int surfaceId)
        {
            // The fields a child grid shows: those marked for the grid that also hold values.
            return surfaceHandler.Fields(surfaceId).Where(f => f.isGrid && xData.IsSurfaceValueField(f.surfaceFieldTypeId)).ToList();
        }

        /// <summary>Switches a child-grid row between its values and its editors (filled with the stored values).</summary>
        protected void ToggleRowEdit(int itemId, oSurfaceItem surfaceItem, bool edit, RepeaterItem rptItem)
        {
            List<oSurfaceFieldData> stored = ItemData(itemId);
            foreach (oSurfaceField field in GridFields(surfaceItem.surfaceId))
            {
                // Each row holds an editor "ed{field}" and a value display "d{field}"; fields
                // without an editor are skipped.
                Control editor = rptItem.FindControl("ed" + field.surfaceFieldName), value = rptItem.FindControl("d" + field.surfaceFieldName);
                if (editor == null) continue;
                editor.Visible = edit;
                if (value != null) value.Visible = !edit;
                // The editor is filled from the newest stored row each time edit starts, so edits
                // left unsaved are discarded.
                if (edit) SetFieldValue(editor, field, ValueRow(stored, field, surfaceItem));
            }
            foreach (string link in new[] { "lnkSaveRowChild", "lnkCancelChild" })
                if (rptItem.FindControl(link) != null) rptItem.FindControl(link).Visible = edit;
            if (rptItem.FindControl("lnkEditChild") != null) rptItem.FindControl("lnkEditChild").Visible = !edit;
        }

        /// <summary>Switches every row of a child grid to its editors (grid edit).</summary>
        protected void ToggleGridEdit(bool edit, Repeater rpt, int itemId, int surfaceId)
        {
            foreach (RepeaterItem row in rpt.Items)
            {
                LinkButton save = row.FindControl("lnkSaveRowChild") as LinkButton;
                if (save == null) continue;
                // The row's item id comes from its save link's CommandArgument; rows without a
                // save link are skipped, and an id with no item toggles nothing.
                foreach (oSurfaceItem rowItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", save.CommandArgument, "", "pal_", false))
                    ToggleRowEdit(rowItem.recId, rowItem, edit, row);
            }
        }

        /// <summary>Reads a child-grid row's editors into the item's value rows.</summary>
        protected void SaveSurfaceRow(ref oSurfaceItem surfaceItem, ref ArrayList surfaceData, RepeaterItem rptItem)
        {
            surfaceItem.updatedBy = User.recId;
            surfaceItem.dateUpdated = DateTime.Now;
            List<oSurfaceFieldData> stored = ItemData(surfaceItem.recId);
            foreach (oSurfaceField field in GridFields(surfaceItem.surfaceId))
            {
                Control editor = rptItem.FindControl("ed" + field.surfaceFieldName);
                oSurfaceFieldData d = ValueRow(stored, field, surfaceItem);
                // Only visible editors are read. With filledOnly false, an emptied editor still
                // writes an empty value; the caller stores the rows it collects.
                if (editor != null && editor.Visible && ReadFieldValue(editor, field, d, surfaceItem.recId, false))
                    surfaceData.Add(d);
            }
        }

        /// <summary>Saves every row of a child grid in grid edit.</summary>
        protected void SaveSurfaceGrid(Repeater rpt, int surfaceId, bool allRows, int onlyItemId)
        {
            foreach (RepeaterItem row in rpt.Items)
            {
                LinkButton save = row.FindControl("lnkSaveRowChild") as LinkButton;
                // && binds before ||: with allRows every row is saved, otherwise only the row
                // whose CommandArgument equals onlyItemId.
                if (save == null || !allRows && save.CommandArgument != onlyItemId.ToString()) continue;
                foreach (oSurfaceItem rowItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", save.CommandArgument, "", "pal_", false))
                {
                    oSurfaceItem saved = rowItem;
                    ArrayList data = new ArrayList();
                    SaveSurfaceRow(ref saved, ref data, row);
                    // The value rows and the query-table row are written only when the item update
                    // reports success.
                    if (xData.UpdateTyped("recId", saved.recId.ToString(), typeof(oSurfaceItem), saved, "pal_", false))
                    {
                        xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), data, "pal_", false);
                        xData.SaveSurfaceItemToQueryTable(saved.surfaceId, saved.recId, false);
                    }
                }
            }
        }

        /// <summary>Applies the bulk-update editors holding a value to an item.</summary>
        protected bool PerformBulkUpdate(oSurfaceItem surfaceItem, ArrayList fields)
        {
            Control panel = FindControl("pnlBulkUpdate");
            List<oSurfaceFieldData> stored = ItemData(surfaceItem.recId);
            ArrayList rows = new ArrayList();
            foreach (oSurfaceField field in fields)
            {
                oSurfaceFieldData d = ValueRow(stored, field, surfaceItem);
                // With filledOnly true, only editors holding a value change the item; every other
                // field keeps its stored value.
                if (ReadFieldValue(panel, field, d, surfaceItem.recId, true)) rows.Add(d);
            }
            surfaceItem.updatedBy = User.recId;
            surfaceItem.dateUpdated = DateTime.Now;
            // Short-circuit: when the item update fails, the value rows are not written; either
            // failure returns false before the query-table row is rebuilt.
            if (!xData.UpdateTyped("recId", surfaceItem.recId.ToString(), typeof(oSurfaceItem), surfaceItem, "pal_", false) || !xData.UpdateTypedCollection("recId", typeof(oSurfaceFieldData), rows, "pal_", false))
                return false;
            xData.SaveSurfaceItemToQueryTable(surfaceItem.surfaceId, surfaceItem.recId, false);
            return true;
        }

        /// <summary>Empties the bulk-update editors.</summary>
        protected void ClearBulkUpdate(ArrayList fields)
        {
            Control panel = FindControl("pnlBulkUpdate");
            // A null list clears nothing. Otherwise pnlBulkUpdate must exist, because each field's
            // editor and its numbered parts 1 to 49 are looked up inside it.
            foreach (oSurfaceField field in fields ?? new ArrayList())
                foreach (Control c in Enumerable.Range(0, 50).Select(i => panel.FindControl(field.surfaceFieldName + (i == 0 ? "" : i.ToString()))).Where(c => c != null))
                {
                    if (c is TextBox) ((TextBox)c).Text = "";
                    else if (c is CheckBox) ((CheckBox)c).Checked = false;
                    else if (c is ListControl) ((ListControl)c).ClearSelection();
                    else foreach (CheckBox box in c.Controls.Cast<Control>().Where(e => e.Controls.Count > 0).Select(e => e.Controls[0]).OfType<CheckBox>()) box.Checked = false;
                }
        }

        #endregion

        #region the form's calculations and field actions

        /// <summary>The age in years from a date field into another field.</summary>
        protected void CalculateAge(string dateOfBirthField, string ageField)
        {
            TextBox dob = FindControl(dateOfBirthField) as TextBox, age = FindControl(ageField) as TextBox;
            DateTime date;
            // Always uses day/month/year, not the field's DateFormat; a date that does not parse
            // leaves the age unchanged.
            if (dob != null && age != null && DateTime.TryParseExact(dob.Text, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                age.Text = utils.FormatAge(date, DateTime.Now).years.ToString();
        }

        /// <summary>Keeps the patient type chosen in a picklist ("Child 0-12" is Child) for the medical controls (Session "PatientType").</summary>
        protected void SetPatientType(string fieldName)
        {
            DropDownList list = FindControl(fieldName) as DropDownList;
            pNums.PatientType type;
            // Parses the first word of the selected text as an enum name, case-sensitively, so
            // "Child 0-12" gives Child; when nothing matches, the session keeps its previous
            // value.
            if (list != null && list.SelectedItem != null && Enum.TryParse(list.SelectedItem.Text.Split(' ')[0], out type))
                Session["PatientType"] = (int)type;
        }

        /// <summary>The band a value falls in, from the band surface named by the field's actionValue (columns *_Bottom, *_Top, *_Lookup).</summary>
        protected string CalculateLookup(DataRow lookupField, decimal sourceValue)
        {
            int bandSurfaceId;
            // actionValue must name a positive surface id; otherwise there is no band.
            if (!int.TryParse(lookupField["actionValue"].ToString(), out bandSurfaceId) || bandSurfaceId <= 0)
                return "";
            DataTable dt = xData.GetSurfaceDataAll(bandSurfaceId, true, false);
            Func<string, DataColumn> column = suffix => dt.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName.EndsWith(suffix));
            // The columns are found by suffix, and the first column ending in each suffix wins;
            // when any of the three is missing, there is no band.
            DataColumn bottom = column("_Bottom"), top = column("_Top"), lookup = column("_Lookup");
            if (bottom == null || top == null || lookup == null)
                return "";
            Func<object, decimal?> number = v => { decimal d; return decimal.TryParse(Convert.ToString(v), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : (decimal?)null; };
            // Bands are sorted by their bottom, read in the invariant culture; a bottom that does
            // not parse sorts first.
            List<DataRow> bands = dt.Rows.Cast<DataRow>().OrderBy(r => number(r[bottom]) ?? decimal.MinValue).ToList();
            // The first band ignores its bottom and the last ignores its top, so out-of-range
            // values land at the ends. With bands 0–18.5, 18.5–25 and 25–30, the value 27 fails
            // the first two and falls in the third; 18.5 falls in the first, because a tie goes to
            // the lower band.
            for (int i = 0; i < bands.Count; i++)
                if ((i == 0 || sourceValue >= number(bands[i][bottom])) && (i == bands.Count - 1 || sourceValue <= number(bands[i][top])))
                    return bands[i][lookup].ToString();
            return "";
        }

        /// <summary>Fills a child grid's aggregate (Sum) columns with each row's sum over its own children.</summary>
        protected void SetAggregates(DataTable dt, int surfaceId)
        {
            // Takes the child surface's active fields whose action type is Decimal: actionValue
            // names the surface to sum and actionSource the column.
            foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,actionType", surfaceId + ",1," + (int)pActionType.Decimal, "", "pal_", false))
            {
                int sumSurfaceId;
                // Skipped when the table lacks the field's column or itemId, or when actionValue
                // is not a number.
                if (!dt.Columns.Contains(field.surfaceFieldName) || !dt.Columns.Contains("itemId") || !int.TryParse(field.actionValue, out sumSurfaceId))
                    continue;
                foreach (DataRow row in dt.Rows)
                    row[field.surfaceFieldName] = xData.GetSurfaceAggregationSum(sumSurfaceId, field.actionSource, Convert.ToInt32(row["itemId"]), false).ToString("0.##", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Rebinds the form's child grids of a child surface after one of its items changed (saved in its row or the grid,
        /// removed): first the form's item takes the new sums, as after a form save.
        /// </summary>
        protected void BindChildGrid(oSurface childSurface)
        {
            // The form's own item is recalculated and its query-table row rebuilt before the grids
            // rebind, so sums shown in the form match the changed children.
            if (SurfaceAppItem != null && SurfaceAppItemId > 0)
            {
                OnSurfaceItemSaved(SurfaceAppItem);
                xData.SaveSurfaceItemToQueryTable(SurfaceApp.recId, SurfaceAppItemId, false);
            }
            foreach (DataRow field in MainFieldTable.Rows)
            {
                // Only grid fields whose relationalSurface equals the child surface's name are
                // rebound.
                if (field.Field<int>("surfaceFieldTypeId") != (int)pFieldType.Grid || field["relationalSurface"].ToString() != childSurface.name)
                    continue;
                string name = field["surfaceFieldName"].ToString();
                // The panel ID joins the surface id and the field name, for example
                // pnlSurfaceGrid_12_Lines; its first repeater holds the rows.
                Panel panel = FindControl("pnlSurfaceGrid_" + SurfaceApp.recId + "_" + name) as Panel;
                Repeater rpt = panel == null ? null : panel.Controls.OfType<Repeater>().FirstOrDefault();
                if (rpt == null)
                    continue;
                int limit;
                // relationalValues gives the row limit, or 0 when it is not a number.
                int.TryParse(field["relationalValues"].ToString(), out limit);
                // isControlled selects the summarized query instead of the plain one.
                DataTable dt = Convert.ToBoolean(field["isControlled"]) ? xData.GetChildSurfaceQueryDataSummarized(childSurface.recId, SurfaceAppItemId, limit) : xData.GetChildSurfaceQueryData(childSurface.recId, SurfaceAppItemId, limit);
                SetAggregates(dt, childSurface.recId);
                rpt.DataSource = dt;
                rpt.DataBind();
                // The "childButtons" session entry is removed after each grid binds.
                utils.disposeSession("childButtons");
                if (Convert.ToBoolean(field["isComparable"]))
                    BindCompareDropdowns(childSurface, name);
            }
        }

        /// <summary>Fills a child field's compare dropdowns with the child items, each column showing the next one.</summary>
        protected void BindCompareDropdowns(oSurface childSurface, string fieldName)
        {
            DataTable dt = xData.GetChildSurfaceQueryData(childSurface.recId, SurfaceAppItemId, 0);
            // Walks ddlCompare1_, ddlCompare2_ and so on for this field until one is missing.
            for (int i = 1; FindControl("ddlCompare" + i + "_" + SurfaceApp.recId + "_" + fieldName) is DropDownList; i++)
            {
                DropDownList list = (DropDownList)FindControl("ddlCompare" + i + "_" + SurfaceApp.recId + "_" + fieldName);
                FillItemList(list, dt);
                // The i-th dropdown selects the i-th item when there are enough items. With three
                // dropdowns and two items, the third keeps the list's default selection.
                if (list.Items.Count >= i) list.SelectedIndex = i - 1;
                ShowCompareItem(list);
            }
        }

        private static void FillItemList(DropDownList list, DataTable dt)
        {
            // The display text comes from the first column that is not an id or flag column, for
            // example "#17 Smith"; with no such column, only "#17" is shown.
            DataColumn text = dt.Columns.Cast<DataColumn>().FirstOrDefault(c => !new[] { "itemId", "surfaceId", "isActive", "ParentSurfaceItemId" }.Contains(c.ColumnName));
            list.Items.Clear();
            foreach (DataRow row in dt.Rows)
                list.Items.Add(new ListItem("#" + row["itemId"] + (text == null ? "" : " " + row[text]), row["itemId"].ToString()));
        }

        private void ShowCompareItem(DropDownList list)
        {
            // The literal's ID is the dropdown's ID with ddlCompare replaced by litCompare.
            Literal show = FindControl(list.ID.Replace("ddlCompare", "litCompare")) as Literal;
            if (show == null || list.SelectedItem == null)
                return;
            oSurfaceItem item = (oSurfaceItem)xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", list.SelectedValue, "", "pal_", false)[0];
            DataTable dt = xData.GetSurfaceItemData(item.surfaceId, item.recId);
            // Each column is labelled by the part after its last underscore ("12_Lines_Total"
            // shows as "Total"), and labels and values are HTML-encoded.
            show.Text = dt.Rows.Count == 0 ? "" : "<dl>" + string.Concat(dt.Columns.Cast<DataColumn>().Where(c => c.ColumnName != "itemId" && c.ColumnName != "surfaceId" && c.ColumnName != "isActive" && c.ColumnName != "ParentSurfaceItemId")
                .Select(c => "<dt>" + HttpUtility.HtmlEncode(c.ColumnName.Substring(c.ColumnName.LastIndexOf('_') + 1)) + "</dt><dd>" + HttpUtility.HtmlEncode(dt.Rows[0][c].ToString()) + "</dd>")) + "</dl>";
        }

        protected void ddlCompare_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                ShowCompareItem((DropDownList)sender);
            }
            catch (Exception ex)
            {
                // Any failure is logged with the user from session, and the response is redirected
                // to /error.
                exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>The item's attachments (rptSurfaceAttachments, module Surface Items).</summary>
        protected void BindSurfaceAttachments(int itemId, bool readOnly)
        {
            Repeater rpt = FindControl("rptSurfaceAttachments") as Repeater;
            if (rpt == null) return;
            // Active attachments of this item under the Surface Items module, in sequence order;
            // readOnly does not change the query.
            rpt.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oAttachment), "moduleId,entityId,isActive", (int)pNums.Module.Surface_Items + "," + itemId + ",1", "sequence", "pal_", false);
            rpt.DataBind();
        }

        /// <summary>The item's notes (rptSurfaceNotes, module Surface Note).</summary>
        protected void BindSurfaceNotes(int itemId, bool readOnly)
        {
            Repeater rpt = FindControl("rptSurfaceNotes") as Repeater;
            if (rpt == null) return;
            // Active notes of this item under the surface note module, newest first.
            rpt.DataSource = xData.GetTypedByCriteriaSpecificTable("recId", typeof(oNote), "moduleId,entityId,isActive", (int)pNums.Module.surfaceNote + "," + itemId + ",1", "dateSaved DESC", "pal_", false);
            rpt.DataBind();
        }

        /// <summary>
        /// The "Visible" actions: a field whose action is Visible shows only while its source field has one of the
        /// ;-separated action values selected (by value or text).
        /// </summary>
        private void ApplyVisibleActions(string sourceName, List<string> selected)
        {
            DataRow source = MainFieldTable.Rows.Cast<DataRow>().FirstOrDefault(r => r["surfaceFieldName"].ToString() == sourceName);
            // The target rows are those of the Hide action type whose action is the "Visible"
            // action and whose actionSource is the source field's recId; without either record,
            // nothing changes.
            oSurfaceAction visible = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType,action", (int)oSurface.ActionType.Hide + ",Visible", "", "pal_", false).Cast<oSurfaceAction>().FirstOrDefault();
            if (source == null || visible == null)
                return;
            foreach (DataRow field in MainFieldTable.Rows.Cast<DataRow>().Where(r => r["actionType"].ToString() == ((int)oSurface.ActionType.Hide).ToString() && r["action"].ToString() == visible.recId.ToString() && r["actionSource"].ToString() == source["recId"].ToString()))
            {
                string name = field["surfaceFieldName"].ToString();
                // The field's container is looked up under the prefixes fld, div, divf and srt, in
                // that order, and the first found is shown or hidden.
                Control c = FindControl("fld" + name) ?? FindControl("div" + name) ?? FindControl("divf" + name) ?? FindControl("srt" + name);
                // Shown when any ;-separated part, trimmed, equals a selected value or text. For
                // example, "Yes; Maybe" with the selection ["1", "Yes"] shows the field.
                if (c != null) c.Visible = field["actionValue"].ToString().Split(';').Any(v => selected.Contains(v.Trim()));
            }
        }

        private static List<string> Selection(ListControl list)
        {
            // Both the value and the text of each selected item are listed, so an action value can
            // name either.
            return list.Items.GetSelectedItems().SelectMany(i => new[] { i.Value, i.Text }).ToList();
        }

        protected void SetToggleViewActionVisibilityPicklist(DropDownList list)
        {
            ApplyVisibleActions(list.ID, Selection(list));
        }

        protected void SetToggleViewActionVisibilityRadioButtonList(RadioButtonList list)
        {
            ApplyVisibleActions(list.ID, Selection(list));
        }

        protected void SetToggleViewActionVisibilityCheckboxList(CheckBox box)
        {
            // A checkbox's ID is the source field's name, an underscore and a key;
            // "Symptoms_Cough" gives the source "Symptoms".
            string source = box.ID.Substring(0, box.ID.LastIndexOf('_'));
            Control panel = FindControl(source);
            // The whole panel is read again, so every checked box's key and text count, not only
            // the box that changed.
            ApplyVisibleActions(source, panel == null ? new List<string>() : panel.Controls.Cast<Control>().Where(e => e.Controls.Count > 0).Select(e => e.Controls[0]).OfType<CheckBox>()
                .Where(b => b.Checked).SelectMany(b => new[] { b.ID.Substring(source.Length + 1), b.Text }).ToList());
        }

        /// <summary>Applies every field's Visible action to the form's current values.</summary>
        protected void SetCustomVisible()
        {
            foreach (DataRow source in MainFieldTable.Rows)
            {
                Control c = FindControl(source["surfaceFieldName"].ToString());
                // List fields pass their own selection. A checkbox panel goes through its first
                // checkbox, because that path reads the whole panel again.
                if (c is ListControl) ApplyVisibleActions(c.ID, Selection((ListControl)c));
                else if (c is Panel && c.Controls.Cast<Control>().Any(e => e.Controls.Count > 0 && e.Controls[0] is CheckBox))
                    SetToggleViewActionVisibilityCheckboxList((CheckBox)c.Controls.Cast<Control>().First(e => e.Controls.Count > 0 && e.Controls[0] is CheckBox).Controls[0]);
            }
        }

        /// <summary>A field posting back on change applies its Visible actions.</summary>
        protected void SurfaceField_Changed(object sender, EventArgs e)
        {
            try
            {
                // Other senders are ignored.
                if (sender is DropDownList) SetToggleViewActionVisibilityPicklist((DropDownList)sender);
                else if (sender is RadioButtonList) SetToggleViewActionVisibilityRadioButtonList((RadioButtonList)sender);
                else if (sender is CheckBox) SetToggleViewActionVisibilityCheckboxList((CheckBox)sender);
            }
            catch (Exception ex)
            {
                exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>A comparable surface's form lists its items to open or clone (ddlCompareSelf).</summary>
        protected void PerformCustomPopulateAddOn()
        {
            DropDownList list = FindControl("ddlCompareSelf") as DropDownList;
            // Lists every item of this surface, with the same "#id text" display the compare
            // dropdowns use.
            if (list != null) FillItemList(list, xData.GetSurfaceDataAll(SurfaceApp.recId, true, false));
        }

        #endregion

        #region tabs and the wizard

        private IEnumerable<oSurfaceField> Tabs(ArrayList tabs)
        {
            // Every element must be an oSurfaceField; Cast throws InvalidCastException on anything
            // else.
            return tabs.Cast<oSurfaceField>();
        }

        /// <summary>Shows the tabs the user's access level allows (li_f/li_v and tab_f/tab_v).</summary>
        protected void SetTabsVisible(ArrayList tabs, bool view)
        {
            // The "f" prefix addresses the form's tabs and "v" the view's; a tab shows when the
            // user's type is at least its access level.
            string p = view ? "v" : "f";
            foreach (oSurfaceField tab in Tabs(tabs))
                foreach (string id in new[] { "li_" + p, "tab_" + p })
                    if (FindControl(id + tab.surfaceFieldName) != null) FindControl(id + tab.surfaceFieldName).Visible = User.userType >= tab.accessLevel;
        }

        protected void SetTabsVisibleNoWizard(ArrayList tabs, bool view)
        {
            SetTabsVisible(tabs, view);
            MaintainActiveTab(tabs, view);
        }

        /// <summary>Marks the active tab (ActiveTabPanel, by name or client id; else the first).</summary>
        protected void MaintainActiveTab(ArrayList tabs, bool view)
        {
            string p = view ? "v" : "f";
            List<oSurfaceField> list = Tabs(tabs).ToList();
            // Matches ActiveTabPanel against the tab name or the client ID of the tab's li, and
            // falls back to the first tab.
            oSurfaceField active = list.FirstOrDefault(t => t.surfaceFieldName == ActiveTabPanel || FindControl("li_" + p + t.surfaceFieldName) != null && FindControl("li_" + p + t.surfaceFieldName).ClientID == ActiveTabPanel) ?? list.FirstOrDefault();
            foreach (oSurfaceField tab in list)
            {
                HtmlGenericControl li = FindControl("li_" + p + tab.surfaceFieldName) as HtmlGenericControl, pane = FindControl("tab_" + p + tab.surfaceFieldName) as HtmlGenericControl;
                // The class attribute is replaced outright, so any other classes set on these
                // elements are lost.
                if (li != null) li.Attributes["class"] = tab == active ? "active" : "";
                if (pane != null) pane.Attributes["class"] = "tab-pane" + (tab == active ? " active" : "");
            }
        }

        /// <summary>The wizard shows one tab at a time: the one last used (ActiveTabPanel), else the first.</summary>
        protected void SetLastTabUsed(ArrayList tabs)
        {
            List<oSurfaceField> list = Tabs(tabs).ToList();
            // A remembered tab that is not found (index -1) becomes the first tab.
            int index = Math.Max(0, list.FindIndex(t => t.surfaceFieldName == ActiveTabPanel));
            for (int i = 0; i < list.Count; i++)
                foreach (string id in new[] { "li_f", "tab_f" })
                    if (FindControl(id + list[i].surfaceFieldName) != null) FindControl(id + list[i].surfaceFieldName).Visible = i == index;
            // Stores the tab actually shown, so a stale name is corrected.
            if (list.Count > 0) ActiveTabPanel = list[index].surfaceFieldName;
            MaintainActiveTab(tabs, false);
            // With three tabs and index 1, previous and next show and finish stays hidden; on the
            // last tab only previous and finish show.
            if (FindControl("btnWizardPrevious") != null) FindControl("btnWizardPrevious").Visible = index > 0;
            if (FindControl("btnWizardNext") != null) FindControl("btnWizardNext").Visible = index < list.Count - 1;
            if (FindControl("btnWizardFinish") != null) FindControl("btnWizardFinish").Visible = index == list.Count - 1;
        }

        /// <summary>Remembers the tab holding a grid, so the form comes back to it.</summary>
        protected void KeepSelectedGridTab(Repeater rpt)
        {
            // Walks up from the repeater, stopping before this control, and remembers the first
            // tab_f ancestor's name without the prefix: "tab_fDetails" gives "Details".
            for (Control c = rpt; c != null && c != this; c = c.Parent)
                if (c.ID != null && c.ID.StartsWith("tab_f"))
                {
                    ActiveTabPanel = c.ID.Substring(5);
                    return;
                }
        }

        private void WizardStep(int step, bool finish)
        {
            // The wizard's steps are the active top-level tabs, ordered by sequence.
            List<string> tabs = MainFieldTable.Rows.Cast<DataRow>().Where(t => t.Field<int>("surfaceFieldTypeId") == (int)pFieldType.Tab && t.Field<bool>("isActive") && t.Field<int>("parentId") == 0)
                .OrderBy(t => t.Field<int>("sequence")).Select(t => t["surfaceFieldName"].ToString()).ToList();
            // Set before the save, so PerformSave carries the completion flag onto the saved item.
            if (finish && SurfaceAppItem != null) SurfaceAppItem.isWizardCompleted = true;
            // Each step saves quietly, and only the finish step goes back; a failed save or the
            // finish ends the step here.
            if (!PerformSave(false, finish, true) || finish)
                return;
            // Moves to the neighbouring tab, clamped to the ends: from B in [A, B, C] a step of +1
            // gives C, -1 from A stays on A, and an unknown tab (-1) plus 1 gives A.
            ActiveTabPanel = tabs.Count == 0 ? "" : tabs[Math.Max(0, Math.Min(tabs.Count - 1, tabs.IndexOf(ActiveTabPanel) + step))];
            // SurfaceAppItem is the item just saved, so the form reopens it as an existing item on
            // the new tab.
            ReloadControl(SurfaceAppItem, false, false, false);
        }

        #endregion

        #region the form's buttons and links

        protected void btnSave_Click(object sender, EventArgs e) { Run(() => PerformSave(false, false, false)); }
        protected void btnSaveAndNew_Click(object sender, EventArgs e) { Run(() => PerformSave(true, false, false)); }
        protected void btnSaveBack_Click(object sender, EventArgs e) { Run(() => PerformSave(false, true, false)); }
        /// <summary>
        /// Reloads the current item, or a blank item of this surface; it counts as new when no id
        /// was saved, and the clone state is kept.
        /// </summary>
        protected void lnkRefresh_Click(object sender, EventArgs e) { Run(() => ReloadControl(SurfaceAppItem ?? new oSurfaceItem { surfaceId = SurfaceApp.recId }, SurfaceAppItemId == 0, IsClone, false)); }
        protected void lnkBack_Click(object sender, EventArgs e) { Run(GoBack); }
        /// <summary>
        /// Previous and next differ only in their step; finish saves with andBack and does not
        /// move.
        /// </summary>
        protected void btnWizardPrevious_Click(object sender, EventArgs e) { Run(() => WizardStep(-1, false)); }
        protected void btnWizardNext_Click(object sender, EventArgs e) { Run(() => WizardStep(1, false)); }
        protected void btnWizardFinish_Click(object sender, EventArgs e) { Run(() => WizardStep(0, true)); }

        private void Run(Action action)
        {
            try
            {
                // Every button and link handler runs through here, so any exception is logged and
                // the response is redirected to /error.
                action();
            }
            catch (Exception ex)
            {
                exception.HandleException("surface:", action.Method.Name, ex, Session["user"], true);
                Response.Redirect("/error", false);
            }
        }

        #endregion

        #region the view

        /// <summary>Shows an item's values (its query-table row) in the view's labels v{field} and images v{field}Div.</summary>
        protected void PopulateSurfaceView(oSurfaceItem surfaceItem, bool isChild)
        {
            // Reads the item's query-table row; when there is none, the view keeps what it showed
            // before.
            DataTable dt = xData.GetSurfaceItemData(surfaceItem.surfaceId, surfaceItem.recId);
            if (dt.Rows.Count == 0)
                return;
            foreach (DataColumn column in dt.Columns)
            {
                // Each column fills the label "v{column}" and the image element "v{column}Div"
                // when present.
                Label value = FindControl("v" + column.ColumnName) as Label;
                HtmlGenericControl image = FindControl("v" + column.ColumnName + "Div") as HtmlGenericControl;
                if (value != null) value.Text = HttpUtility.HtmlEncode(dt.Rows[0][column].ToString());
                // The stored file name becomes a background image under /upload/surface/,
                // path-encoded for the URL.
                if (image != null) image.Style["background-image"] = "url(/upload/surface/" + HttpUtility.UrlPathEncode(dt.Rows[0][column].ToString()) + ")";
            }
        }

        #endregion
    }
}
