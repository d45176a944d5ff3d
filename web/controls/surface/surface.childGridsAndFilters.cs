/*
 * Binds child-surface data into the current surface's form or view, and builds and refreshes the
 * column filter list boxes for the main grid. BindChildGrid finds each active Child field on
 * SurfaceApp that points at a given surface. It locates that field's containers in whichever of
 * pnlSurfaceForm or pnlSurfaceView is visible, loads child rows through a stored procedure, and
 * shows them as a repeater grid, a compare view or a single-item form. BuildSurfaceGridFilter
 * turns the selected items of the colFilter_ list boxes into an IN-clause string.
 * BindSurfaceGridColumnFilters calls it to narrow the data before refilling each list box, and it
 * must read the selections before rebinding replaces the items. SetActiveTabForChild stores the
 * client id of the tab holding a child field in ActiveTabPanel, and every method logs errors and
 * sets a redirect to /error.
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
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;
using framework_library;
using framework_business;
using System.Reflection;
using System.Linq;
using System.Globalization;
using Telerik.Web.UI;

public partial class controls_surface_surface : ISurfaceBase
{

    /// <summary>
    /// Only Child-type fields of SurfaceApp whose relationalSurface equals the given surface's name
    /// are bound. A child field is processed only if its parent field record (found by parentId)
    /// exists, because all the work sits inside the parent-field loop.
    /// </summary>
    private void BindChildGrid(int surfaceId)
    {
        try
        {
            //get Child Surface, then find container on form
            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false))
            {

                //foreach ff on surface where surfaceFieldTypeId = repeater and is active
                foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", SurfaceApp.recId + ",1," + (int)oSurface.ControlType.Child, "sequence", "pal_", false))
                {

                    // Declared per child field, so an update panel found for one child field is
                    // never refreshed for another.
                    UpdatePanel upRelationalChild = null;
                    //Find Parent Field
                    foreach (oSurfaceField pField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", surfaceField.parentId.ToString(), "", "pal_", false))
                    {
                        //find match on Relational Surface
                        if (surfaceField.relationalSurface == surface.name)
                        {
                            // Only childDiv is required; the other containers may stay null when
                            // FindControl finds nothing, and each later use checks for null first.
                            HtmlGenericControl childDiv = null;
                            Panel gridContainer = null;
                            Panel compareContainer = null;
                            Panel pnlChildForm = null;
                            // The form panel uses plain ids such as "div" + field name, while the
                            // view panel inserts a "v", e.g. "divv" + field name or
                            // "pnlSurfaceGrid_v" + recId + "_" + field name.
                            if (pnlSurfaceForm.Visible)
                            {
                                if (pnlSurfaceForm.FindControl("div" + surfaceField.surfaceFieldName) != null) childDiv = (HtmlGenericControl)pnlSurfaceForm.FindControl("div" + surfaceField.surfaceFieldName);
                                if (pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) gridContainer = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceGrid_" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                                if (pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) compareContainer = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceCompare_" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                                if (pnlSurfaceForm.FindControl("pnlSurfaceForm_" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) pnlChildForm = (Panel)pnlSurfaceForm.FindControl("pnlSurfaceForm_" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                                // The update panel is named after the parent field, not the child
                                // field.
                                if (pnlSurfaceForm.FindControl("up" + pField.surfaceFieldName) != null) upRelationalChild = (UpdatePanel)pnlSurfaceForm.FindControl("up" + pField.surfaceFieldName);
                            }
                            else
                            {
                                if (pnlSurfaceView.FindControl("divv" + surfaceField.surfaceFieldName) != null) childDiv = (HtmlGenericControl)pnlSurfaceView.FindControl("divv" + surfaceField.surfaceFieldName);
                                if (pnlSurfaceView.FindControl("pnlSurfaceGrid_v" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) gridContainer = (Panel)pnlSurfaceView.FindControl("pnlSurfaceGrid_v" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                                if (pnlSurfaceView.FindControl("pnlSurfaceCompare_v" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) compareContainer = (Panel)pnlSurfaceView.FindControl("pnlSurfaceCompare_v" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                                if (pnlSurfaceView.FindControl("pnlSurfaceForm_v" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName) != null) pnlChildForm = (Panel)pnlSurfaceView.FindControl("pnlSurfaceForm_v" + SurfaceApp.recId + "_" + surfaceField.surfaceFieldName);
                                if (pnlSurfaceView.FindControl("upv" + pField.surfaceFieldName) != null) upRelationalChild = (UpdatePanel)pnlSurfaceView.FindControl("upv" + pField.surfaceFieldName);
                            }

                            // When the child div isn't on the page, break leaves the parent-field
                            // loop, so nothing is bound or refreshed for this child field.
                            if (childDiv == null)
                            {
                                break;
                            }

                            DataTable dt = new DataTable();

                            //load surface object
                            int iFound = 0;
                            // The related surface is resolved by name and only the first match is
                            // used; iFound keeps its recId and stays 0 when no surface has that
                            // name, which ends this field.
                            oSurface oRSurface = new oSurface();
                            foreach (oSurface s in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", surfaceField.relationalSurface, "", "pal_", false))
                            {
                                iFound = s.recId;
                                oRSurface = s;
                                break;
                            }
                            if (iFound <= 0)
                            {
                                break;
                            }

                            // relationalValues doubles as the row limit: "5" gives RowLimit 5,
                            // while an empty or non-numeric value leaves iLimit at 0 because
                            // TryParse writes 0 on failure.
                            int iLimit = 0;

                            int.TryParse(surfaceField.relationalValues, out iLimit);

                            // Both branches send the same three parameters (related surface id,
                            // current parent item id, row limit) and differ only in the procedure:
                            // controlled fields read the summarized variant.
                            if (surfaceField.isControlled)
                            {
                                List<oDynamicParam> colParams = new List<oDynamicParam>();
                                oDynamicParam oParam = new oDynamicParam();
                                oParam.paramDisplayName = "SurfaceID";
                                oParam.paramObject = iFound;
                                colParams.Add(oParam);

                                oParam = new oDynamicParam();
                                oParam.paramDisplayName = "ParentSurfaceItemId";
                                oParam.paramObject = SurfaceAppItemId;
                                colParams.Add(oParam);

                                oParam = new oDynamicParam();
                                oParam.paramDisplayName = "RowLimit";
                                oParam.paramObject = iLimit;
                                colParams.Add(oParam);

                                dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceDataSummarized", colParams, "pal_", false);
                            }
                            else
                            {
                                List<oDynamicParam> colParams = new List<oDynamicParam>();
                                oDynamicParam oParam = new oDynamicParam();
                                oParam.paramDisplayName = "SurfaceID";
                                oParam.paramObject = iFound;
                                colParams.Add(oParam);

                                oParam = new oDynamicParam();
                                oParam.paramDisplayName = "ParentSurfaceItemId";
                                oParam.paramObject = SurfaceAppItemId;
                                colParams.Add(oParam);

                                oParam = new oDynamicParam();
                                oParam.paramDisplayName = "RowLimit";
                                oParam.paramObject = iLimit;
                                colParams.Add(oParam);

                                dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", colParams, "pal_", false);

                                //if no data, see if we should pull parent as default
                                if (dt.Rows.Count == 0 && surfaceField.defaultToCurrent)
                                {
                                    int iUserId = 0;
                                    if (utils.verifySession("user"))
                                    {
                                        iUserId = ((oUser)Session["user"]).recId;
                                    }

                                    colParams = new List<oDynamicParam>();
                                    oParam = new oDynamicParam();
                                    oParam.paramDisplayName = "SurfaceID";
                                    oParam.paramObject = surface.recId;
                                    colParams.Add(oParam);

                                    oParam = new oDynamicParam();
                                    oParam.paramDisplayName = "ParentSurfaceItemId";
                                    oParam.paramObject = 0;
                                    colParams.Add(oParam);

                                    dt = xData.GetTypedTableByProc("recId", typeof(oSurfaceFieldData), "sp_GetChildSurfaceData", colParams, "pal_", false);
                                }
                            }

                            // Only direct children of the grid container are checked, and the
                            // exact-type test means only a plain Repeater matches; SetAggregates
                            // runs on dt before each bind.
                            if (gridContainer != null)
                            {
                                Repeater rptItems = null;
                                foreach (Control ctrl in gridContainer.Controls)
                                {
                                    if (ctrl.GetType() == typeof(Repeater))
                                    {
                                        rptItems = (Repeater)ctrl;
                                        SetAggregates(dt, surface.recId);
                                        rptItems.DataSource = dt;
                                        rptItems.DataBind();
                                    }
                                }

                                // A comparable field with a compare container swaps the grid for
                                // the compare dropdowns. Otherwise an editable grid (not
                                // read-only, not controlled) with at least one bound row and an
                                // itemId column may open its first row for editing.
                                if (surfaceField.isComparable && compareContainer != null)
                                {
                                    BindCompareDropdowns(oRSurface, surfaceField.surfaceFieldName);
                                    compareContainer.Visible = true;
                                    gridContainer.Visible = false;
                                }
                                else if (rptItems != null && rptItems.Items.Count > 0 && dt.Rows.Count > 0 && dt.Columns["itemId"] != null && !surfaceField.isReadOnly && !surfaceField.isControlled)
                                {
                                    // Only the first grid-options record of the related surface is
                                    // used: if it disallows editing or its edit type isn't Grid,
                                    // no row is opened.
                                    foreach (oSurfaceGridOptions sgo in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceGridOptions), "surfaceId", oRSurface.recId.ToString(), "", "pal_", false))
                                    {
                                        if (!sgo.allowEdit || sgo.surfaceGridEditTypeId != (int)pNums.SurfaceGridEditType.Grid)
                                        {
                                            break;
                                        }
                                        // Safe to read because the itemId column and at least one
                                        // row were checked above.
                                        int iChildItemId = int.Parse(dt.Rows[0]["itemId"].ToString());

                                        //find RepeaterItem that contains edit button so we can send it to function
                                        RepeaterItem itmEditRow = rptItems.Items[0];

                                        // EditChild gets the first row's item id and the first
                                        // repeater item, which holds that row's edit button.
                                        EditChild(iChildItemId, itmEditRow, false);

                                        break;
                                    }
                                }
                            }


                            //populate child form if needed
                            if (surfaceField.relationalValues == "1" && pnlChildForm != null)
                            {
                                // A relationalValues of exactly "1" marks a single-item child
                                // shown as a form; the panel becomes visible even with no rows,
                                // and only when a row exists is its item loaded and shown.
                                pnlChildForm.Visible = true;

                                if (dt.Rows.Count > 0) {
                                    int itemId = dt.Rows[0].Field<int>("itemID");


                                    // If no item has that recId, an empty oSurfaceItem is passed
                                    // on; with several matches the last one is kept.
                                    oSurfaceItem oSurfaceItemChild = new oSurfaceItem();
                                    foreach (oSurfaceItem soi in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", itemId.ToString(), "", "pal_", false))
                                        oSurfaceItemChild = soi;

                                    // Passes the child item to PopulateSurfaceView with true as
                                    // the second argument.
                                    PopulateSurfaceView(oSurfaceItemChild, true);

                                    // Scans the surface's Image fields and replaces
                                    // upRelationalChild with each panel found as "upv" + surfaceId
                                    // + field name, so the last one found is the one refreshed
                                    // below.
                                    foreach (oSurfaceField csf in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId", surface.recId.ToString() + "," + (int)oSurface.ControlType.Image, "", "pal_", false))
                                    {
                                        if (pnlSurfaceView.FindControl("upv" + surfaceId.ToString() + csf.surfaceFieldName) != null) upRelationalChild = (UpdatePanel)pnlSurfaceView.FindControl("upv" + surfaceId.ToString() + csf.surfaceFieldName);
                                    }
                                }
                            }

                            // Update re-renders this panel during an asynchronous postback; when
                            // no panel was found this step is skipped.
                            if (upRelationalChild != null)
                            {
                                upRelationalChild.Update();
                            }
                            // Only the first parent-field record is used for each child field.
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Logs with the method name and session user, then redirects with endResponse false,
            // so the request keeps running after the redirect is set.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            //error
            Response.Redirect("/error", false);
        }

    }

    /// <summary>
    /// Returns "" when the filter area is hidden or nothing is selected. Each filter field with
    /// selections adds one line "Name IN (...) ", and lines after the first start with " AND ".
    /// Example: Status with "Open" and "O'Neil" selected and Amount with "1,200.5" (en-US) gives
    /// "Status IN ('Open', 'O''Neil') " and " AND Amount IN (1200.5) ".
    /// </summary>
    private string BuildSurfaceGridFilter()
    {
        string sReturn = "";
        try
        {
            if (!divFilterColumns.Visible)
            {
                return sReturn;
            }

            //build toggled fields
            StringBuilder sb = new StringBuilder();
            foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isFilter", SurfaceApp.recId + ",1", "sequence", "pal_", false))
            {
                // The cast gives null when no control has that id, and such fields are skipped.
                ListBox ctrlSurfaceField = ((ListBox)divFilterColumns.FindControl("colFilter_" + surfaceField.surfaceFieldName));

                if (ctrlSurfaceField != null)
                {
                    bool isNumeric = false;
                    // Only the two numeric input types get unquoted values.
                    if (surfaceField.surfaceFieldTypeId == (int)pFieldType.NumericInput || surfaceField.surfaceFieldTypeId == (int)pFieldType.NumericDecimalInput) isNumeric = true;

                    int[] iIndexArray = ctrlSurfaceField.GetSelectedIndices();
                    string sInClause = "";

                    for (var i = 0; i < iIndexArray.Count(); i++)
                    {
                        string val = ctrlSurfaceField.Items[iIndexArray[i]].Value;
                        // "(blank)" is the label BindSurfaceGridColumnFilters shows for empty
                        // values, so it maps back to the empty string literal ''.
                        if (val == "(blank)") val = "";
                        // Year-only date filters list a bare year, so "/01/01" is appended to turn
                        // it into the first day of that year.
                        if (val != "" && surfaceField.surfaceFieldTypeId == (int)oSurface.ControlType.DateTime && surfaceField.surfaceDateTypeId == (int)oSurface.DateType.Year) val += "/01/01";

                        // Numbers that parse under the current culture are written unquoted in
                        // invariant form, so a decimal comma or grouping never reaches the clause.
                        // Every other value, including empty or unparseable numeric entries, is
                        // quoted with its single quotes doubled.
                        bool bQuote = true;
                        if (isNumeric)
                        {
                            decimal dVal;
                            if (decimal.TryParse(val, NumberStyles.Number, CultureInfo.CurrentCulture, out dVal))
                            {
                                val = dVal.ToString(CultureInfo.InvariantCulture);
                                bQuote = false;
                            }
                        }
                        if (bQuote) val = val.Replace("'", "''");

                        if (sInClause == string.Empty)
                            sInClause = (bQuote ? "'" : "") + val + (bQuote ? "'" : "");
                        else
                            sInClause += ", " + (bQuote ? "'" : "") + val + (bQuote ? "'" : "");
                    }

                    if (sInClause != string.Empty)
                    {
                        // Checking the builder's text puts the " AND " prefix on every clause
                        // after the first.
                        if (sb.ToString() == string.Empty)
                            sb.AppendLine(surfaceField.surfaceFieldName + " IN (" + sInClause + ") ");
                        else
                            sb.AppendLine(" AND " + surfaceField.surfaceFieldName + " IN (" + sInClause + ") ");
                    }
                }
            }
            sReturn = sb.ToString();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            //error
            Response.Redirect("/error", false);
        }

        return sReturn;
    }


    /// <summary>
    /// Refills every visible filter list box with the distinct values of its column from the
    /// surface data. With retainSelections, the current selections first become a filter through
    /// BuildSurfaceGridFilter, so each list offers only values consistent with the others, and the
    /// selections are set again after rebinding. Without it, rebinding replaces the items and no
    /// selections remain.
    /// </summary>
    private void BindSurfaceGridColumnFilters(bool retainSelections)
    {
        // Stays false on the early returns, so the finally block hides the filter area when there
        // is no SurfaceApp or filtering isn't allowed.
        bool bHasExtraFilters = false;
        try
        {
            if (SurfaceApp == null)
            {
                return;
            }

            if (!MainGridOptions.allowFilter)
            {
                return;
            }

            //build where clause if toggles is visible
            string sSurfaceFilter = "";
            // Must run before any list box is rebound, because rebinding replaces the items whose
            // selections the filter is built from.
            if (retainSelections)
                sSurfaceFilter = BuildSurfaceGridFilter();

            int iSurfaceOwner = 0;
            oUser user = new oUser();
            if (utils.verifySession("user"))
                user = (oUser)Session["user"];
            // Client users of a user-linked surface see only rows they own; their recId becomes
            // the owner filter, and everyone else passes 0.
            if (SurfaceApp.linkUser && user.userType == (int)pNums.UserType.Client) iSurfaceOwner = user.recId;

            // The count becomes the page size so a single page starting at index 0 holds every
            // matching row; the count call gets no search text, while the paged call also gets the
            // search box text and User.recId.
            int iSurfaceDataLength = xData.GetSurfaceDataCount(SurfaceApp.recId, iSurfaceOwner, sSurfaceFilter, false);
            string sSearch = txbSearchSurface.Value;

            DataTable dt = xData.GetSurfaceDataPaged(SurfaceApp.recId, 0, iSurfaceDataLength, "", sSearch, User.recId, iSurfaceOwner, sSurfaceFilter, false);

            //show/hide fields
            //go get surface actions so that we can hide/show fields
            int actionId = 0;
            // Finds the Hide action whose action value is "Visible"; with several matches the last
            // recId wins, and with none actionId stays 0.
            foreach (oSurfaceAction action in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceAction), "actionType,action", (int)oSurface.ActionType.Hide + ",Visible", "", "pal_", false))
            {
                actionId = action.recId;
            }

            bool bShouldShow = true;
            ArrayList AppSurfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isFilter", SurfaceApp.recId + ",1", "sequence", "pal_", false);
            foreach (oSurfaceField surfaceField in AppSurfaceFields)
            {
                HtmlGenericControl divFilterColumn = (HtmlGenericControl)divFilterColumns.FindControl("divFilter_" + surfaceField.surfaceFieldName);
                ListBox ctrlSurfaceField = ((ListBox)divFilterColumns.FindControl("colFilter_" + surfaceField.surfaceFieldName));

                if (ctrlSurfaceField != null && divFilterColumn != null)
                {
                    bShouldShow = true;

                    // A field tied to that Hide action starts hidden and is shown only if its
                    // source filter has a selected value listed in the field's actionValue.
                    if (surfaceField.actionType == (int)oSurface.ActionType.Hide && surfaceField.action == actionId)
                    {
                        bShouldShow = false;

                        // Each entry is wrapped in pipes, e.g. "A;B" becomes "|A||B|", so a
                        // selected "B" matches "|B|" but a selected "A;B" or a partial value does
                        // not.
                        string actionValues = "";
                        //split
                        foreach (string currentActionVal in surfaceField.actionValue.Split(';'))
                            actionValues += "|" + currentActionVal + "|";

                        //find hide source, see if value it's looking for is selected
                        foreach (oSurfaceField sourceField in AppSurfaceFields)
                        {
                            // Only the field whose recId equals actionSource is checked, and the
                            // loop stops after it whether or not its list box was found.
                            if (sourceField.recId == surfaceField.actionSource)
                            {

                                ListBox sourceList = ((ListBox)divFilterColumns.FindControl("colFilter_" + sourceField.surfaceFieldName));
                                if (sourceList != null)
                                {
                                    foreach (ListItem li in sourceList.Items)
                                    {
                                        if (li.Selected)
                                        {
                                            if (actionValues.Contains("|" + li.Value + "|"))
                                            {
                                                bShouldShow = true;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }

                    if (bShouldShow)
                    {
                        divFilterColumn.Visible = true;
                        // Removing the style undoes an earlier display:none from a previous pass.
                        divFilterColumn.Attributes.Remove("style");
                    }
                    else
                    {
                        // A hidden filter loses its selections and items, so
                        // BuildSurfaceGridFilter adds nothing for it. It is hidden on the client
                        // with display:none while its Visible value is left as it was.
                        ctrlSurfaceField.ClearSelection();
                        ctrlSurfaceField.Items.Clear();
                        divFilterColumn.Attributes.Add("style", "display: none");
                        continue;
                    }

                    // Selected values are captured now because DataBind below replaces the items.
                    int[] iIndexArray = ctrlSurfaceField.GetSelectedIndices();
                    string[] selectedValues = new string[iIndexArray.Count()];

                    //save indexes so we can reapply selection (helps when changing looking against columns)
                    for (var i = 0; i < iIndexArray.Count(); i++)
                        selectedValues[i] = ctrlSurfaceField.Items[iIndexArray[i]].Value;

                    // ToTable with true returns one row per distinct value of this column across
                    // all loaded rows.
                    DataTable distinctValues = dt.DefaultView.ToTable(true, surfaceField.surfaceFieldName);

                    foreach (DataRow dr in distinctValues.Rows)
                    {
                        // Empty or whitespace values are shown as "(blank)", and year-only date
                        // fields show just the year of each parsed date.
                        if (dr[0].ToString().Trim() == string.Empty) dr[0] = "(blank)";
                        if (surfaceField.surfaceFieldTypeId == (int)oSurface.ControlType.DateTime && surfaceField.surfaceDateTypeId == (int)oSurface.DateType.Year)
                        {
                            DateTime date;
                            if (DateTime.TryParse(dr[0].ToString(), out date))
                            {
                                dr[0] = date.Year.ToString();
                            }
                        }
                    }

                    //bind dropdown
                    ctrlSurfaceField.DataSource = distinctValues;
                    // Text and value come from the same column, so a selected value equals its
                    // displayed text.
                    ctrlSurfaceField.DataTextField = surfaceField.surfaceFieldName;
                    ctrlSurfaceField.DataValueField = surfaceField.surfaceFieldName;
                    ctrlSurfaceField.DataBind();

                    // Set only for list boxes that were actually bound, so hidden filters never
                    // keep the filter area visible.
                    bHasExtraFilters = true;

                    //reselect values
                    if (retainSelections)
                    {
                        // Earlier values no longer in the list stay unselected, and every item
                        // whose value matches is selected.
                        foreach (string selectedValue in selectedValues)
                        {
                            foreach (ListItem item in ctrlSurfaceField.Items)
                            {
                                if (item.Value == selectedValue)
                                    item.Selected = true;
                            }
                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            //error
            Response.Redirect("/error", false);
        }
        finally
        {
            // Runs after an exception too, so the filter area's visibility always follows whether
            // any list box was bound.
            if (bHasExtraFilters)
                divFilterColumns.Visible = true;
            else
                divFilterColumns.Visible = false;
        }

    }


    /// <summary>
    /// For the first active Child field of SurfaceApp that points at the given surface, goes two
    /// levels up: first to the child's parent field, then to that field's parent, which names the
    /// tab. ActiveTabPanel is left unchanged when any record or the tab element is missing.
    /// </summary>
    private void SetActiveTabForChild(int surfaceId)
    {
        try
        {
            //get Child Surface, then find container on form
            foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceId.ToString(), "", "pal_", false))
            {
                //foreach ff on surface where surfaceFieldTypeId = repeater
                foreach (oSurfaceField surfaceField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,surfaceFieldTypeId", SurfaceApp.recId + ",1," + (int)oSurface.ControlType.Child, "sequence", "pal_", false))
                {

                    //find match on Relational Surface
                    if (surfaceField.relationalSurface == surface.name)
                    {
                        //set parent tab panel
                        foreach (oSurfaceField pField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", surfaceField.parentId.ToString(), "", "pal_", false))
                        {
                            foreach (oSurfaceField tabField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "recId", pField.parentId.ToString(), "", "pal_", false))
                            {
                                //create tab
                                HtmlGenericControl tabPanelItem = null;
                                // The li prefix is "li_f" when the form panel is visible and
                                // "li_v" otherwise, followed by the tab field's name.
                                if (pnlSurfaceForm.Visible) tabPanelItem = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_f" + tabField.surfaceFieldName);
                                else tabPanelItem = (HtmlGenericControl)pnlSurfaceForm.FindControl("li_v" + tabField.surfaceFieldName);

                                if (tabPanelItem == null)
                                {
                                    break;
                                }


                                // ClientID is the id rendered in the page, so ActiveTabPanel holds
                                // a client-side element id.
                                ActiveTabPanel = tabPanelItem.ClientID;
                                break;
                            }
                            break;
                        }
                        // Only the first matching child field is used, together with its first
                        // parent and tab records.
                        break;
                    }
                }
            }

        }
        catch (Exception ex)
        {
            // Same handling as the other methods: log with the session user, then set a redirect
            // to /error without ending the response.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            //error
            Response.Redirect("/error", false);
        }
    }

}
