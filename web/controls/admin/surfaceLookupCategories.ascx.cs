/*
 * Lets an admin list, add, edit and delete surface lookup categories, switching between a list
 * panel (rptPicklist) and an edit form panel (pnlCategory). The session keys "categoryId" and
 * "category" carry the current edit across postbacks. New and Cancel clear them, Edit fills them,
 * and Save reads "category" to choose between update and insert. After a data change,
 * BindCategoryData reloads the repeater. Every handler catches its own errors, logs them and
 * redirects to /error without ending the request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

public partial class controls_admin_surfaceLookupCategories : System.Web.UI.UserControl
{

    /// <summary>
    /// Rebinds the repeater from the database on every call. Save, delete, cancel and the dropdown
    /// handler each call it so the list shows the current rows.
    /// </summary>
    private void BindCategoryData()
    {
        try
        {
            // This empty list is replaced by the lookup result on the next line, so it only
            // matters for the declared type.
            ArrayList _data = new ArrayList();
            // Loads every category with no filter, sorted by lookupCategory.
            _data = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "", "", "lookupCategory", "pal_", false);
            rptPicklist.DataSource = _data;
            rptPicklist.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex,
                                      Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Copies only the category text and active flag into the form. The error handler passes 0
    /// instead of the session user.
    /// </summary>
    private void PopulatePageFormValues(ref oSurfaceLookupCategory _lookup)
    {
        try
        {
            txtCategory.Value = _lookup.lookupCategory;
            chkActiveCategory.Checked = _lookup.isActive;

        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, 0,
                                      true);
            Response.Redirect("/error", false);

        }
    }

    /// <summary>
    /// Writes only the two form fields onto the passed object and leaves its other members, such as
    /// recId, unchanged. An object taken from session therefore keeps its id for UpdateTyped.
    /// </summary>
    private void SavePageFormValues(ref oSurfaceLookupCategory _lookup)
    {
        try
        {
            _lookup.lookupCategory = txtCategory.Value;
            _lookup.isActive = chkActiveCategory.Checked;

        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, 0,
                                      true);
            Response.Redirect("/error", false);
        }
    }

    #region Panel Control

    /// <summary>
    /// Shows exactly one of the two panels for a known name. Any other name leaves both panels as
    /// they are.
    /// </summary>
    private void TogglePanels(string panelName)
    {
        switch (panelName)
        {
            case ("pnlCategory"):
                pnlCategory.Visible = true;
                pnlCategoryList.Visible = false;
                break;
            case ("pnlCategoryList"):
                pnlCategory.Visible = false;
                pnlCategoryList.Visible = true;
                break;
        }
        // The result message is hidden on every switch, so a message from an earlier save or
        // delete does not stay on the next view.
        pnlResult.Visible = false;
    }

    #endregion

    #region Events

    #region Category List
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The list is bound only on the first request. On a postback, only the handlers that
            // change data rebind it.
            if (!Page.IsPostBack)
                BindCategoryData();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region New Category
    protected void btnNewCategory_Click(object sender, EventArgs e)
    {
        try
        {
            TogglePanels("pnlCategory");
            // Id 0 and the absence of a "category" session object mark the form as a new entry.
            // btnSave_Click relies on that.
            Session["categoryId"] = 0;
            utils.disposeSession("category");
            // Fills the form from a fresh object, which clears the fields left from an earlier
            // edit.
            oSurfaceLookupCategory _lookup = new oSurfaceLookupCategory();
            PopulatePageFormValues(ref _lookup);
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

    }
    #endregion

    #region Data Commands (Add Delete Edit)
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        //Get and bind the field based on the slected id
        oSurfaceLookupCategory _lookup = new oSurfaceLookupCategory();
        ArrayList _data = new ArrayList();

        try
        {
            // Acts only when raised by a LinkButton. Any other sender does nothing. A non-numeric
            // CommandArgument makes int.Parse throw, which goes to the catch.
            if (sender.GetType() == typeof(LinkButton))
            {
                int recordId = int.Parse(((LinkButton)sender).CommandArgument);
                // Ids of 0 or less are ignored, and the panels do not change.
                if (recordId > 0)
                {
                    Session["categoryId"] = recordId;
                    // Uses the first match and stops. If nothing matches, the form and the
                    // "category" session entry keep their earlier values, while categoryId is
                    // already set and the form panel is still shown.
                    foreach (object item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceLookupCategory), "recId", recordId.ToString(), "", "pal_", false))
                    {
                        _lookup = (oSurfaceLookupCategory)item;
                        PopulatePageFormValues(ref _lookup);
                        // The loaded object is kept in session so that Save can update it instead
                        // of inserting a new one.
                        Session["category"] = _lookup;
                        break;
                    }
                    TogglePanels("pnlCategory");
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }


    protected void lnkRemove_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                int recordId = int.Parse(((LinkButton)sender).CommandArgument);
                // The list and the message are refreshed only when the delete reports success.
                if (xData.DeleteTyped("recId", recordId.ToString(), typeof(oSurfaceLookupCategory), "pal_", false))
                {
                    BindCategoryData();
                    pnlResult.Visible = true;
                    lblResult.Text = "the selected item was deleted successfully.";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }

    }
    #endregion

    #region Cancel
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        try
        {
            // Resets the same state that New Category sets up, so a Save after reopening the form
            // is treated as an insert.
            Session["categoryId"] = 0;
            utils.disposeSession("category");
            BindCategoryData();
            TogglePanels("pnlCategoryList");
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region Save
    protected void btnSave_Click(object sender, EventArgs e)
    {
        oSurfaceLookupCategory _lookup = new oSurfaceLookupCategory();
        try
        {
            // If a category is held in session, this is an edit. The duplicate-name check runs
            // only for new entries, so renaming one category to an existing name is not blocked.
            if (utils.verifySession("category"))
            {
                // The form values are written onto the stored object, so its recId picks the row
                // that UpdateTyped changes. If the update reports failure, no message is shown.
                _lookup = (oSurfaceLookupCategory)Session["category"];
                SavePageFormValues(ref _lookup);
                if (xData.UpdateTyped("recId", _lookup.recId.ToString(), typeof(oSurfaceLookupCategory), _lookup, "pal_", false))
                {
                    Session["categoryId"] = _lookup.recId;
                    // After an insert, the new object is placed in session, so a second Save on
                    // the same form updates that record instead of inserting again.
                    Session["category"] = _lookup;
                    BindCategoryData();
                    pnlResult.Visible = true;
                    lblResult.Text = "your changes were updated successfully.";
                }
            }
            else
            {
                // A new category is inserted only when no record already has the same
                // lookupCategory text.
                bool categoryExists = xData.VerifyExists("recId", typeof(oSurfaceLookupCategory), "lookupCategory", txtCategory.Value, "", "pal_", false);
                // For example, if "Colours" already exists, saving a new "Colours" shows the
                // duplicate message and inserts nothing.
                if (!categoryExists)
                {
                    SavePageFormValues(ref _lookup);
                    // SaveTyped's return value is taken as the new id. A result of 0 or less
                    // counts as failure, and no message is shown.
                    _lookup.recId = xData.SaveTyped("recId", typeof(oSurfaceLookupCategory), _lookup, "pal_", false);
                    if (_lookup.recId > 0)
                    {
                        Session["categoryId"] = _lookup.recId;
                        Session["category"] = _lookup;
                        BindCategoryData();
                        pnlResult.Visible = true;
                        lblResult.Text = "your item was created successfully.";
                    }
                }
                else
                {
                    // The form stays open with the entered values, so the user can change the name
                    // and save again.
                    pnlResult.Visible = true;
                    lblResult.Text = "A item with this name already exists on the system";
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
    #endregion

    /// <summary>
    /// Rebinds the full, unfiltered list. The selected value is not read here.
    /// </summary>
    protected void ddCategorySelect_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindCategoryData();
        }
        catch (Exception ex)
        {
            exception.HandleException("surfaceLookupCategories", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

}
