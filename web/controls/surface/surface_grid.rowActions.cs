/*
 * Handles postback events from rows of the surface grid and from the bulk-update dialog. Most
 * handlers read a row's surface item id from the clicked LinkButton's CommandArgument. With it
 * they change stored records through xData (toggling flag fields, soft-deleting items, bulk
 * updates), pass the item to another view by putting an oSurfaceControlParcel in session and
 * redirecting with a mode query string, or open a modal through a registered startup script. After
 * a change, the grid is rebound using txbPageNumber and ddSurfaceEntries, so the user stays on the
 * same page. rptSurfaceGrid_ItemCreated attaches the report button of each row to
 * surfaceButton_Click and registers it for full postback, which the PDF download needs.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Hosting;
using System.Security.Cryptography;
using framework_library;
using framework_business;
using Telerik.Web.UI;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

public partial class controls_surface_surface_grid : framework_business.ISurfaceBase
{
    ///
    /// GRID EVENTS
    /// 
    #region
    protected void surfaceButton_Click(object sender, EventArgs e)
    {
        // A single handler serves several buttons and chooses its branch by the control ID. An ID
        // that matches no case falls through and does nothing.
        try
        {
            // The cast throws if the sender is not a LinkButton; the catch below logs the
            // exception and sends the user to /error.
            LinkButton btn = (LinkButton)sender;
            string btnId = btn.ID;
            // CommandArgument holds the surface item id. Each branch converts it to an int, so a
            // non-numeric value throws and ends in the catch.
            string btnArgs = btn.CommandArgument;

            switch (btnId)
            {
                case "ApplicantInformation_ApplicantInformation_SBFCandidateReport":
                    // The report HTML is built from the current surface's recId and the item id
                    // taken from the button.
                    string sbfProfileHtml = xSurfaceCustomMethod.GenerateSBFProfileReport(this.SurfaceApp.recId, Convert.ToInt32(btnArgs));
                    // A 24-hour clock with seconds, so reports made at 09:05 and 21:05 (or twice in one
                    // minute) get names of their own and none overwrites another.
                    string sbfProfileName = "SBF_" + btnArgs + "_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".pdf";
                    // The PDF is written under ~/upload/documents/ on the server, and the browser
                    // is later sent that same file by path.
                    string sbfProfilePath = HttpContext.Current.Server.MapPath("~/upload/documents/");
                    utils.validateFolder(sbfProfilePath);
                    // The file is streamed only when the conversion returns true. Otherwise
                    // nothing is sent and the postback renders the page as usual.
                    if (utils.ConvertHTMLToPDFFile(sbfProfileHtml, sbfProfilePath + sbfProfileName, true, "", "", false))
                    {
                        // Clear drops any page markup already buffered, so the response carries
                        // only the PDF.
                        Response.Clear();
                        Response.ContentType = "Application/pdf";
                        Response.BufferOutput = true;
                        // An attachment disposition makes the browser save the file rather than
                        // render the page. The filename is unquoted, and the name built above
                        // contains no spaces.
                        Response.AppendHeader("Content-Disposition", "attachment; filename=" + sbfProfileName + "");
                        Response.TransmitFile(sbfProfilePath + sbfProfileName);
                        Response.Flush();
                        // SuppressContent and CompleteRequest keep the page from rendering its
                        // HTML after the file, which would add markup to the download.
                        // CompleteRequest skips the remaining pipeline events without the
                        // ThreadAbortException that Response.End raises.
                        Response.SuppressContent = true;
                        this.ApplicationInstance.CompleteRequest();
                    }
                    break;
                // The Dictated and Sent branches do the same work and differ only in the field
                // name they look up. Each flips a boolean flag on this item and recolours the
                // button.
                case "PatientInformation_PatientDetails_Dictated":
                    // The text is set to a space, so the button shows only its colour.
                    btn.Text = " ";
                    // The criteria pass a comma-separated column list and a value list in the same
                    // order. For surface 12 the values read as the boolType number, then "12",
                    // then "PatientProfileHeader_Dictated".
                    foreach (oSurfaceField flagField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldTypeId,surfaceId,surfaceFieldName", Convert.ToInt32(FieldType.boolType).ToString() + "," + this.SurfaceApp.recId.ToString() + ",PatientProfileHeader_Dictated"))
                    {
                        // Finds the stored value of that field for this item, e.g.
                        // "12,345,<fieldId>" for item 345. If no value row exists, nothing is
                        // toggled and the button classes stay unchanged.
                        foreach (oSurfaceFieldData flagData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldId", this.SurfaceApp.recId.ToString() + "," + btnArgs + "," + flagField.recId))
                        {
                            // Flips the stored value, so one click turns true into false and the
                            // next turns it back.
                            flagData.surfaceFieldValueBool = !flagData.surfaceFieldValueBool;
                            xData.UpdateTyped("recId", flagData.recId.ToString(), typeof(oSurfaceFieldData), flagData);
                            // Once the field value is updated, the item is saved to the query
                            // table again, so its row there matches the new flag.
                            xData.SaveSurfaceItemToQueryTable(this.SurfaceApp.recId, Convert.ToInt32(btnArgs));
                            // Both classes are removed before one is added, so the button always
                            // ends with exactly one: btn-success for true and btn-danger for
                            // false.
                            if (flagData.surfaceFieldValueBool)
                            {
                                btn.RemoveCssClass("btn-danger");
                                btn.RemoveCssClass("btn-success");
                                btn.AddCssClass("btn-success");
                            }
                            else
                            {
                                btn.RemoveCssClass("btn-success");
                                btn.RemoveCssClass("btn-danger");
                                btn.AddCssClass("btn-danger");
                            }
                        }
                    }
                    break;
                // Same toggle as the Dictated branch, using the PatientProfileHeader_Sent field.
                case "PatientInformation_PatientDetails_Sent":
                    btn.Text = " ";
                    foreach (oSurfaceField flagField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldTypeId,surfaceId,surfaceFieldName", Convert.ToInt32(FieldType.boolType).ToString() + "," + this.SurfaceApp.recId.ToString() + ",PatientProfileHeader_Sent"))
                    {
                        foreach (oSurfaceFieldData flagData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceId,surfaceItemId,surfaceFieldId", this.SurfaceApp.recId.ToString() + "," + btnArgs + "," + flagField.recId))
                        {
                            flagData.surfaceFieldValueBool = !flagData.surfaceFieldValueBool;
                            xData.UpdateTyped("recId", flagData.recId.ToString(), typeof(oSurfaceFieldData), flagData);
                            xData.SaveSurfaceItemToQueryTable(this.SurfaceApp.recId, Convert.ToInt32(btnArgs));
                            if (flagData.surfaceFieldValueBool)
                            {
                                btn.RemoveCssClass("btn-danger");
                                btn.RemoveCssClass("btn-success");
                                btn.AddCssClass("btn-success");
                            }
                            else
                            {
                                btn.RemoveCssClass("btn-success");
                                btn.RemoveCssClass("btn-danger");
                                btn.AddCssClass("btn-danger");
                            }
                        }
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            // Logs under "surface:" with the method name and the session user. Passing false to
            // Redirect lets the request finish instead of aborting the thread.
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the bulk-update modal with the previous result message cleared.
    /// </summary>
    protected void btnBulkUpdate_Click(object sender, EventArgs e)
    {
        this.TogglePanels("pnlSurfaceGrid");
        this.lblBulkUpdateResult.Text = "";
        this.pnlBulkUpdateResult.Visible = false;
        // The update panel is refreshed so the cleared label and hidden result panel reach the
        // browser on a partial postback.
        this.upBulkUpdate.Update();
        // The script runs on the client after the postback returns and shows the modal.
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showBulkUpdateModal", "$('#modBulkUpdate').modal('show');", true);
    }
    /// <summary>
    /// Applies the bulk-update field values to every checked row, then reports the outcome in the
    /// reopened modal.
    /// </summary>
    protected void btnSaveBulkUpdate_Click(object sender, EventArgs e)
    {
        try
        {
            // With no controls in pnlBulkUpdate there are no fields to apply, so the handler only
            // shows a message.
            if (this.pnlBulkUpdate.Controls.Count <= 0)
            {
                this.TogglePanels("pnlSurfaceGrid");
                pnlBulkUpdateResult.Visible = true;
                lblBulkUpdateResult.Text = "No fields to update.";
                // Any leftover backdrop and the modal-open class are removed before the modal is
                // shown again, so repeated postbacks do not stack backdrops.
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showBulkUpdateModal", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');$('#modBulkUpdate').modal('show');", true);
                return;
            }
            // result holds the outcome of the latest PerformBulkUpdate call. selected turns true
            // once any row's checkbox is checked.
            bool result = false;
            bool selected = false;
            // surfaceFields is loaded on the first selected item and reused for every later one.
            // It uses that item's surfaceId and holds active fields with enableBulkUpdate set, in
            // sequence order.
            ArrayList surfaceFields = null;

            // Only Repeaters that are direct children of pnlSurfaceGrid are scanned.
            foreach (Control control in pnlSurfaceGrid.Controls)
            {
                if (control.GetType() == typeof(Repeater))
                {
                    foreach (RepeaterItem item in ((Repeater)control).Items)
                    {
                        CheckBox chkBulkUpdate = (CheckBox)item.FindControl("chkBulkUpdate");
                        if (chkBulkUpdate != null && chkBulkUpdate.Checked)
                        {
                            selected = true;
                            LinkButton oLinkButton = (LinkButton)item.FindControl("lnkEdit");
                            if (oLinkButton != null)
                            {
                                // The edit link's CommandArgument holds the item id. A non-numeric
                                // value throws and ends in the catch.
                                int surfaceAppItemId = int.Parse(oLinkButton.CommandArgument);
                                if (surfaceAppItemId > 0)
                                {
                                    ArrayList SurfaceAppItems = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceAppItemId.ToString());
                                    foreach (oSurfaceItem oSurfaceAppItem in SurfaceAppItems)
                                    {
                                        if (surfaceFields == null) surfaceFields = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,isActive,enableBulkUpdate", oSurfaceAppItem.surfaceId + ",1,1", "sequence");
                                        result = PerformBulkUpdate(oSurfaceAppItem, surfaceFields);
                                        // Only the first item returned for the id is updated.
                                        break;
                                    }
                                }
                            }
                        }
                        // Once a row has been selected, a false result stops the scan of this
                        // repeater's rows. For example, if rows 1 and 2 are checked and row 2
                        // fails, the loop breaks and "Bulk update failed." is shown while row 1
                        // keeps its update. A checked row with no lnkEdit or an id of 0 also
                        // leaves result false.
                        if (selected && !result)
                        {
                            break;
                        }
                    }
                }
            }
            pnlBulkUpdateResult.Visible = true;
            if (!selected) lblBulkUpdateResult.Text = "No items have been selected.";
            else if (result)
            {
                // ClearBulkUpdate is called only after success, with the same field list that was
                // applied.
                ClearBulkUpdate(surfaceFields);
                lblBulkUpdateResult.Text = "All selected items have been updated successfully.";
            }
            else lblBulkUpdateResult.Text = "Bulk update failed.";

            this.upBulkUpdate.Update();
            // The page number stays 0 when the hidden field is empty or not a number. The
            // items-per-page value must parse, or the handler throws.
            int pageNum = 0;
            int.TryParse(txbPageNumber.Value, out pageNum);
            int itemsPerPage = int.Parse(ddSurfaceEntries.SelectedValue);
            // The grid and its column filters are rebound so the current page shows the updated
            // values.
            BindSurfaceGrid(pageNum, itemsPerPage);
            this.BindSurfaceGridColumnFilters(true);
            this.TogglePanels("pnlSurfaceGrid");
            // The modal is reopened to show the result label that was just set.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "showBulkUpdateModal", "$('.modal-backdrop').remove();  $('body').removeClass('modal-open');$('#modBulkUpdate').modal('show');", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The row is the link's grandparent: the link sits inside one container within the
    /// RepeaterItem. Ids of 0 or below are ignored.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                RepeaterItem ri = (RepeaterItem)((LinkButton)sender).Parent.Parent;
                int surfaceAppItemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (surfaceAppItemId > 0) this.EditSurface(surfaceAppItemId, ri);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The item id is stored in Session["userLinkItemId"] before the userLink control is reloaded.
    /// The modal opened afterwards has the id modUserLinks followed by the surface name.
    /// </summary>
    protected void lnkUserLink_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                RepeaterItem ri = (RepeaterItem)((LinkButton)sender).Parent.Parent;
                int surfaceAppItemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (surfaceAppItemId > 0)
                {
                    this.Session["userLinkItemId"] = surfaceAppItemId;
                    ((IControlBase)this.FindControl("userLink")).ReloadControl();
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myModalUserLink", "$('#modUserLinks" + this.SurfaceApp.name + "').modal();", true);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Same as lnkUserLink_Click, except that here the link's direct parent is cast to the
    /// RepeaterItem.
    /// </summary>
    protected void lnkUserLinkChild_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                RepeaterItem ri = (RepeaterItem)((LinkButton)sender).Parent;
                int surfaceAppItemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (surfaceAppItemId > 0)
                {
                    this.Session["userLinkItemId"] = surfaceAppItemId;
                    ((IControlBase)this.FindControl("userLink")).ReloadControl();
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myModalUserLink", "$('#modUserLinks" + this.SurfaceApp.name + "').modal();", true);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The parcel in session carries the chosen item and the parent, child and clone context of
    /// this surface. It goes to whatever handles mode=form after the redirect.
    /// </summary>
    protected void btnViewEdit_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton btn = (LinkButton)sender;
                int surfaceAppItemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (surfaceAppItemId > 0)
                {
                    ArrayList surfaceAppItems = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceAppItemId.ToString());
                    foreach (oSurfaceItem surfaceAppItem in surfaceAppItems)
                    {
                        // The item is also kept on this control, and the active tab is reset,
                        // before the parcel is built.
                        this.SurfaceAppItem = surfaceAppItem;
                        this.SurfaceAppItemId = surfaceAppItem.recId;
                        this.ActiveTabPanel = String.Empty;
                        oSurfaceControlParcel surfaceControlParcel = new oSurfaceControlParcel();
                        surfaceControlParcel.SurfaceApp = this.SurfaceApp;
                        surfaceControlParcel.SurfaceAppItem = surfaceAppItem;
                        surfaceControlParcel.ParentSurfaceId = ParentSurfaceId;
                        surfaceControlParcel.ParentSurfaceItemId = ParentSurfaceItemId;
                        surfaceControlParcel.ChildParentSurfaceId = ChildParentSurfaceId;
                        surfaceControlParcel.ChildParentSurfaceItemId = ChildParentSurfaceItemId;
                        surfaceControlParcel.IsChildSurface = IsChildSurface;
                        surfaceControlParcel.IsSubChildSurface = IsSubChildSurface;
                        surfaceControlParcel.IsClone = IsClone;
                        this.Session["SurfaceControlParcel"] = surfaceControlParcel;
                        // The query string is dropped and mode=form is appended, so
                        // "/surface?id=5" becomes "/surface?mode=form". Passing false lets the
                        // handler continue after the redirect is set.
                        Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=form", false);
                    }
                }
            }
            // The update panel is refreshed even when a redirect has been queued.
            this.upSurface.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Like btnViewEdit_Click, but the redirect uses mode=view. Afterwards, any enquiryUC control
    /// on this control is loaded embedded for the same item.
    /// </summary>
    protected void lnkView_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int surfaceItemId = int.Parse(((LinkButton)sender).CommandArgument);
                if (surfaceItemId > 0)
                {
                    ArrayList surfaceAppItems = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceItemId.ToString());
                    foreach (oSurfaceItem surfaceAppItem in surfaceAppItems)
                    {
                        this.SurfaceAppItem = surfaceAppItem;
                        this.SurfaceAppItemId = surfaceAppItem.recId;
                        this.ActiveTabPanel = String.Empty;
                        // isWizzard is cleared on the SurfaceApp object that the parcel then
                        // carries.
                        this.SurfaceApp.isWizzard = false;
                        oSurfaceControlParcel surfaceControlParcel = new oSurfaceControlParcel();
                        surfaceControlParcel.SurfaceApp = this.SurfaceApp;
                        surfaceControlParcel.SurfaceAppItem = surfaceAppItem;
                        surfaceControlParcel.ParentSurfaceId = ParentSurfaceId;
                        surfaceControlParcel.ParentSurfaceItemId = ParentSurfaceItemId;
                        surfaceControlParcel.ChildParentSurfaceId = ChildParentSurfaceId;
                        surfaceControlParcel.ChildParentSurfaceItemId = ChildParentSurfaceItemId;
                        surfaceControlParcel.IsChildSurface = IsChildSurface;
                        surfaceControlParcel.IsSubChildSurface = IsSubChildSurface;
                        surfaceControlParcel.IsClone = IsClone;
                        this.Session["SurfaceControlParcel"] = surfaceControlParcel;
                        Response.Redirect(Request.Url.AbsoluteUri.Split('?')[0] + "?mode=view", false);
                    }
                    // This runs after the redirect is queued, because that redirect does not end
                    // the request.
                    object enquiryControl = this.FindControl("enquiryUC");
                    if (enquiryControl != null)
                    {
                        oUser user = new oUser();
                        // When no user is in session, an empty oUser is passed on instead.
                        if (utils.verifySession("user")) user = (oUser)Session["user"];
                        string noteFieldName = "";
                        // Takes the name of the first active action-note field of this surface, or
                        // leaves an empty string when there is none.
                        foreach (object item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId,surfaceFieldTypeId,isActive", this.SurfaceApp.recId + "," + Convert.ToInt32(FieldType.types_actionNote) + ",1"))
                        {
                            noteFieldName = ((oSurfaceField)item).surfaceFieldName;
                            break;
                        }
                        this.Session["noteSurfaceFieldName"] = noteFieldName;
                        // The three session values are set before ReloadControl is called.
                        this.Session["account"] = xDebtors.SetAccountItem(surfaceItemId, this.SurfaceApp.recId, user);
                        this.Session["loadType"] = "Embedded";
                        ((dynamic)enquiryControl).ReloadControl();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Soft-deletes the item by setting isDeleted, after first soft-deleting every item that points
    /// to it through a ParentSurfaceItemId field. Only that one level of children is handled.
    /// </summary>
    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                // Fields named ParentSurfaceItemId are matched across all surfaces, not only this
                // one.
                foreach (oSurfaceField parentLinkField in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceFieldName", "ParentSurfaceItemId"))
                {
                    // surfaceFieldValueNum holds the parent's id. Deleting item 345 finds every
                    // data row whose value is 345, and then the item that row belongs to.
                    foreach (oSurfaceFieldData surfaceFieldData in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceFieldID,surfaceFieldValueNum", parentLinkField.recId + "," + recId.ToString()))
                    {
                        foreach (oSurfaceItem surfaceItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceFieldData.surfaceItemId.ToString()))
                        {
                            surfaceItem.isDeleted = true;
                            // A query-table row is removed only when its isDeleted update
                            // succeeds.
                            if (xData.UpdateTyped("recId", surfaceItem.recId.ToString(), typeof(oSurfaceItem), surfaceItem)) xData.DeleteSurfaceItemFromQueryTable(surfaceItem.surfaceId, surfaceItem.recId);
                        }
                    }
                    
                }
                // The item itself is soft-deleted last. The grid is rebound only when that update
                // succeeds.
                foreach (oSurfaceItem oSurfaceAppItem in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", recId.ToString()))
                {
                    oSurfaceAppItem.isDeleted = true;
                    if (xData.UpdateTyped("recId", oSurfaceAppItem.recId.ToString(), typeof(oSurfaceItem), oSurfaceAppItem))
                    {
                        xData.DeleteSurfaceItemFromQueryTable(oSurfaceAppItem.surfaceId, oSurfaceAppItem.recId);
                        int pageNum = 0;
                        int.TryParse(this.txbPageNumber.Value, out pageNum);
                        int itemsPerPage = int.Parse(this.ddSurfaceEntries.SelectedValue);
                        this.BindSurfaceGrid(pageNum, itemsPerPage);
                        this.BindSurfaceGridColumnFilters(true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    protected void lnkClone_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                RepeaterItem ri = (RepeaterItem)((LinkButton)sender).Parent.Parent;
                int surfaceItemId = int.Parse(((LinkButton)sender).CommandArgument);
                // Ids of 0 or below are ignored, and nothing is cloned.
                if (surfaceItemId > 0) this.CloneSurface(surfaceItemId);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Copies the header checkbox's state to the bulk-update checkbox of each row in the grid's
    /// repeaters. Only the server-side Checked values change, and they show when the page renders.
    /// </summary>
    protected void chkBulkUpdateAll_OnCheckedChanged(object sender, EventArgs e)
    {
        try
        {
            CheckBox bulkUpdateAll = (CheckBox)sender;
            if (bulkUpdateAll != null)
            {
                foreach (Control control in pnlSurfaceGrid.Controls)
                {
                    if (control.GetType() == typeof(Repeater))
                    {
                        foreach (RepeaterItem item in ((Repeater)control).Items)
                        {
                            CheckBox chkBulkUpdate = (CheckBox)item.FindControl("chkBulkUpdate");
                            if (chkBulkUpdate != null)
                                chkBulkUpdate.Checked = bulkUpdateAll.Checked;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surface:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    ///
    /// CALLBACKS
    /// 
    #region
    protected void rptSurfaceGrid_ItemCreated(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
       // ItemCreated runs for each item whenever the repeater is rebuilt, including on postback.
       // The Click handler is therefore attached again on every request, and the button's event
       // can fire. Items without the report button, such as headers, are skipped.
       var sm = ScriptManager.GetCurrent(this.Page);
       var oButton = e.Item.FindControl("ApplicantInformation_ApplicantInformation_SBFCandidateReport") as System.Web.UI.WebControls.LinkButton;
       if (oButton != null)
       {
           oButton.Click += new System.EventHandler(this.surfaceButton_Click);
           // Registering the button for full postback lets surfaceButton_Click replace the whole
           // response with the PDF, which a partial update panel postback could not deliver.
           sm.RegisterPostBackControl(oButton);
       }
    }
    #endregion
}
