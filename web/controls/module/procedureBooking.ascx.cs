/*
 * Lets a user build the list of procedures booked for a surface item, either by clicking a group
 * (Macro) procedure button, which expands into its sub-procedures, or by picking one procedure and
 * a quantity from ddMacroProcedure. The working list lives in Session["BookingProcedures"] as a
 * DataTable with id, macroProcedureId, macroDescription, procedureId, description and quantity
 * columns; each handler reads it, changes it, writes it back and rebinds rptMacroProcedures.
 * ReloadControl fills that table from stored bookings, and SaveControlData replaces the stored
 * bookings with its rows. BindMacroProcedures has to run before PopulateForm and the click
 * handlers, because they look descriptions up by value in the dropdown's items.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using framework_library;
using framework_business;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class controls_module_procedureBooking : System.Web.UI.UserControl, ISurfaceControlBase
{
    /// <summary>
    /// Binds the dropdown first because PopulateForm takes each booking's description from its
    /// items, then loads the item's stored bookings into the session table, and builds the group
    /// buttons last so their selected state reflects that table.
    /// </summary>
    public void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false)
    {
        try
        {
            BindMacroProcedures();
            var bookings = xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPatientProcedureBooking), "surfaceItemId", controlFieldData.surfaceItemId.ToString(), "", "pal_");
            PopulateForm(bookings);
            // Runs after PopulateForm so a group button is marked selected when a stored booking
            // carries that group's recId as macroProcedureId.
            LoadProcedures();
        }
        catch (Exception ex)
        {
            // Each handler in this class follows the same pattern: it logs the error with the
            // method name and session user, then redirects with endResponse false, so the current
            // request is not ended by a ThreadAbortException.
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method

    /// <summary>
    /// The ref parameter is only read here, for its surfaceItemId.
    /// </summary>
    public void SaveControlData(ref oSurfaceFieldData _surfaceFieldData)
    {
        try
        {
            SaveForm(_surfaceFieldData.surfaceItemId);
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
    private void BindMacroProcedures()
    {
        try
        {
            // Page_Init and ReloadControl can both bind the dropdown in one request, so it is
            // emptied first to keep the items from being added twice.
            ddMacroProcedure.Items.Clear();
            ddMacroProcedure.ClearSelection();

            DataTable procedure = xData.GetDynamicTable("recId", typeof(oMedicalProcedure), "code", "pal_");
            // Grouped (Macro) procedures are left out of the single-pick list. The loop runs
            // backwards so RemoveAt does not shift rows it has not yet checked.
            for (int i = procedure.Rows.Count - 1; i >= 0; i--)
                if (procedure.Rows[i]["codeType"].ToString() == ((int)pNums.CodeType.Macro).ToString())
                    procedure.Rows.RemoveAt(i);

            // The DataTable computes this column itself. For example, code "0005" and description
            // "Scan" give "0005 - Scan", and the "0005 -" prefix checks in the click handlers
            // depend on this text format.
            procedure.Columns.Add(new DataColumn("TextField", Type.GetType("System.String"), "code + ' - ' + description"));

            ddMacroProcedure.DataSource = procedure;
            ddMacroProcedure.DataTextField = "TextField";
            // Item values are recId as text, which is why lookups pass procedureId.ToString() to
            // FindByValue.
            ddMacroProcedure.DataValueField = "recId";
            ddMacroProcedure.DataBind();
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
    /// <summary>
    /// The recId goes into every id, so each dynamic button has a unique id, and btnProcedure_Click
    /// parses the recId back out of btnProcedure{recId}. The button shows the abbreviation, or the
    /// description when the abbreviation is empty.
    /// </summary>
    private HtmlGenericControl BuildProcedure(oMedicalProcedure procedure, bool selected)
    {
        HtmlGenericControl divProcedure = new HtmlGenericControl();
        try
        {
            divProcedure.ID = "divProcedure" + procedure.recId;

            Button btn = new Button();
            btn.ID = "btnProcedure" + procedure.recId;
            string procedureAbbreviation = procedure.description;
            if (procedure.procedureAbbreviation != string.Empty) procedureAbbreviation = procedure.procedureAbbreviation;
            btn.Text = procedureAbbreviation;
            btn.Click += new EventHandler(btnProcedure_Click);
            // The "selected" class is the only marker of a chosen group; btnProcedure_Click adds
            // it and LoadProcedures recomputes it from the session table.
            btn.CssClass = "btn btn-default col-md-3 diagnosiscatbtn " + (selected ? "selected" : "");

            HtmlGenericControl divButton = new HtmlGenericControl();
            divButton.ID = "divButton" + procedure.recId;
            divButton.Attributes.Add("class", "col-md-12");
            divButton.Controls.Add(btn);
            divProcedure.Controls.Add(divButton);
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch

        return divProcedure;
    }//end method
    /// <summary>
    /// Rebuilds the group buttons from scratch: each Macro procedure not flagged nonSurgical gets
    /// one, marked selected if any session row has its recId as macroProcedureId. When the session
    /// has no list, the new table has no rows, so no column is ever read from it.
    /// </summary>
    private void LoadProcedures()
    {
        try
        {
            divBooking.Controls.Clear();
            DataTable selectedList = new DataTable();
            if (utils.verifySession("BookingProcedures")) selectedList = (DataTable)Session["BookingProcedures"];
            var groups = xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "codeType", ((int)pNums.CodeType.Macro).ToString(), "", "pal_");
            foreach (oMedicalProcedure one in groups)
                if (!one.nonSurgical)
                {
                    bool selected = false;
                    foreach (DataRow oneSelected in selectedList.Rows)
                        if (oneSelected["macroProcedureId"].ToString() == one.recId.ToString())
                        {
                            selected = true;
                            break;
                        }

                    divBooking.Controls.Add(BuildProcedure(one, selected));
                }
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }
    /// <summary>
    /// Builds a fresh table from stored bookings and replaces the session list with it. Because the
    /// table starts empty, ids run 0, 1, 2 and so on; with two bookings they are 0 and 1, and
    /// NextRowId then gives 2.
    /// </summary>
    private void PopulateForm(ArrayList bookingList)
    {
        try
        {
            // Each booking's group is looked up among the Macro procedures. If no group
            // matches, the row gets the empty recId and abbreviation of a new oMedicalProcedure.
            ArrayList macroList = xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "codeType", ((int)pNums.CodeType.Macro).ToString(), "", "pal_");

            DataTable selectedList = new DataTable();
            selectedList.Columns.Add("id");
            selectedList.Columns.Add("macroProcedureId");
            selectedList.Columns.Add("macroDescription");
            selectedList.Columns.Add("procedureId");
            selectedList.Columns.Add("description");
            selectedList.Columns.Add("quantity");
            foreach (oMedicalPatientProcedureBooking one in bookingList)
            {
                oMedicalProcedure procedureMacro = new oMedicalProcedure();
                foreach (oMedicalProcedure oneMacro in macroList)
                    if (oneMacro.recId == one.macroProcedureId)
                    {
                        procedureMacro = oneMacro;
                        break;
                    }

                string procedureDescription = "";
                // Macro procedures were removed from the dropdown, so a procedureId that is not a
                // plain procedure finds no item and its description stays empty.
                if (ddMacroProcedure.Items.FindByValue(one.procedureId.ToString()) != null) procedureDescription = ddMacroProcedure.Items.FindByValue(one.procedureId.ToString()).Text;

                DataRow rowData = selectedList.NewRow();
                rowData["id"] = selectedList.Rows.Count;
                rowData["macroProcedureId"] = procedureMacro.recId;
                rowData["macroDescription"] = procedureMacro.procedureAbbreviation;
                rowData["procedureId"] = one.procedureId;
                rowData["description"] = procedureDescription;
                rowData["quantity"] = one.procedureQty;
                selectedList.Rows.Add(rowData);
            }

            rptMacroProcedures.DataSource = selectedList;
            rptMacroProcedures.DataBind();
            Session["BookingProcedures"] = selectedList;
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
    /// <summary>
    /// Saving deletes the old bookings and inserts one booking per session row. If the delete by
    /// surfaceItemId returns false, nothing is inserted; on the unlinked path deleted stays true,
    /// so the insert always runs.
    /// </summary>
    private void SaveForm(int surfaceItemId)
    {
        try
        {
            // An item not saved yet (0) shares that id with other users' and patients' unlinked bookings, so only the
            // ones this session saved for it before are deleted.
            bool deleted = true;
            if (surfaceItemId > 0)
                deleted = xData.DeleteTyped("surfaceItemId", surfaceItemId.ToString(), typeof(oMedicalPatientProcedureBooking), "pal_");
            else if (Session["PatientBookingItemsNotLinked"] is ArrayList)
                foreach (oMedicalPatientProcedureBooking notLinked in (ArrayList)Session["PatientBookingItemsNotLinked"])
                    xData.DeleteTyped("recId", notLinked.recId.ToString(), typeof(oMedicalPatientProcedureBooking), "pal_");
            if (deleted)
            {
                ArrayList notLinkedList = new ArrayList();

                if (utils.verifySession("BookingProcedures"))
                {
                    DataTable selectedList = (DataTable)Session["BookingProcedures"];
                    if (selectedList != null)
                        foreach (DataRow one in selectedList.Rows)
                        {
                            // Rows added from the dropdown have an empty macroProcedureId, so the
                            // parse fails and the booking stores 0.
                            int macroProcedureId = 0; int.TryParse(one["macroProcedureId"].ToString(), out macroProcedureId);
                            int procedureId = 0; int.TryParse(one["procedureId"].ToString(), out procedureId);
                            int quantity = 0; int.TryParse(one["quantity"].ToString(), out quantity);
                            // Rows whose procedureId is missing, unparsable or 0 are skipped
                            // rather than saved.
                            if (procedureId > 0)
                            {
                                oMedicalPatientProcedureBooking oneBooking = new oMedicalPatientProcedureBooking();
                                oneBooking.dateSaved = DateTime.Now;
                                oneBooking.macroProcedureId = macroProcedureId;
                                oneBooking.procedureId = procedureId;
                                oneBooking.surfaceItemId = surfaceItemId;
                                int userIdSaved = 0;
                                // When no user is in the session, the booking is saved with user
                                // id 0.
                                if (utils.verifySession("user")) userIdSaved = ((oUser)Session["user"]).recId;
                                oneBooking.userIdSaved = userIdSaved;
                                // For example, an empty or "0" quantity parses to 0 and is saved
                                // as 1.
                                oneBooking.procedureQty = (quantity < 1) ? 1 : quantity;
                                // The returned recId is kept on the object because the unlinked
                                // list is later used to delete these bookings by recId.
                                oneBooking.recId = xData.SaveTyped("recId", typeof(oMedicalPatientProcedureBooking), oneBooking, "pal_");

                                // Only bookings saved without an item id are remembered, for the
                                // delete branch of the next save.
                                if (surfaceItemId == 0) notLinkedList.Add(oneBooking);
                            }
                        }
                }

                // The session key is replaced only when something was saved without an item id; a
                // save with no such rows leaves the earlier list in place.
                if (notLinkedList.Count > 0) Session["PatientBookingItemsNotLinked"] = notLinkedList;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
    /// <summary>
    /// Dynamic buttons have to be recreated on every request, during Init, for ASP.NET to route a
    /// postback click to btnProcedure_Click; binding the dropdown here also lets its posted
    /// selection be restored.
    /// </summary>
    protected void Page_Init(Object sender, EventArgs e)
    {
        try
        {
            BindMacroProcedures();
            LoadProcedures();
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
    protected void Page_Load(object sender, EventArgs e)
    {
    }//end method
    /// <summary>
    /// Marks the clicked group button selected, parses its recId from the id (for example
    /// "btnProcedure42" gives 42), and appends that group's sub-procedures to the session list.
    /// </summary>
    protected void btnProcedure_Click(object sender, EventArgs e)
    {
        try
        {
            Button btn = (Button)sender;
            if (btn != null)
            {
                if (!btn.CssClass.Contains("selected")) btn.AddCssClass("selected");

                int procedureId = 0;
                int.TryParse(btn.ID.Replace("btnProcedure",""), out procedureId);
                // This is the button's text, the abbreviation or the description, and it is stored
                // as macroDescription on every row the group adds.
                string procedureDescription = btn.Text;

                if (procedureId > 0)
                {
                    DataTable selectedList = new DataTable();
                    if (utils.verifySession("BookingProcedures")) selectedList = (DataTable)Session["BookingProcedures"];

                    // A list that was not yet in the session has no columns, so the same six
                    // columns PopulateForm uses are added before any row.
                    if (selectedList.Columns.Count <= 0)
                    {
                        selectedList.Columns.Add("id");
                        selectedList.Columns.Add("macroProcedureId");
                        selectedList.Columns.Add("macroDescription");
                        selectedList.Columns.Add("procedureId");
                        selectedList.Columns.Add("description");
                        selectedList.Columns.Add("quantity");
                    }

                    var matches = xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "recId", procedureId.ToString(), "", "pal_");
                    foreach (oMedicalProcedure one in matches)
                    {
                        // Only grouped (Macro) procedures expand. The query matches a single
                        // recId, so the loop ends after the first record either way.
                        if (one.codeType != (int)pNums.CodeType.Macro) break;

                        // The macroProcedures field holds "id|qty|rate" entries separated by commas, as
                        // the enquiry reads them. For example, "12|2|400,15|1|90" adds procedure 12 with
                        // quantity 2 and procedure 15 with quantity 1 (the rate is the enquiry's). An
                        // entry with no '|' or with '|' first is skipped.
                        string[] macroProcedures = one.macroProcedures.Split(',');
                        foreach (string entry in macroProcedures)
                        {
                            int listIndex = entry.IndexOf("|");
                            if (listIndex > 0)
                            {
                                string subProcedureId = entry.Substring(0, listIndex);
                                // Only the part between the first and second '|' is kept. For
                                // "12|2|400" that is "2"; for "12|" it is an empty string, which
                                // SaveForm later turns into quantity 1.
                                string subProcedureQty = entry.Substring(listIndex + 1).Split('|')[0];

                                string subProcedureDescription = "";
                                // A sub-procedure not in the dropdown gets an empty description,
                                // so the single-entry rule below can never match it.
                                if (ddMacroProcedure.Items.FindByValue(subProcedureId) != null) subProcedureDescription = ddMacroProcedure.Items.FindByValue(subProcedureId).Text;

                                bool alreadyListed = false;
                                // Procedures whose description starts with one of these codes may
                                // be in the list only once. If an entry with the same procedureId
                                // is already there, the sub-procedure is not added again.
                                if (subProcedureDescription.StartsWith("0005 -") || subProcedureDescription.StartsWith("0018 -") || subProcedureDescription.StartsWith("0011 -") || subProcedureDescription.StartsWith("0014 -") || subProcedureDescription.StartsWith("0009 -") || subProcedureDescription.StartsWith("0008 -"))
                                {
                                    foreach (DataRow oneSelected in selectedList.Rows)
                                        if (oneSelected["procedureId"].ToString() == subProcedureId)
                                        {
                                            alreadyListed = true;
                                            break;
                                        }
                                }

                                if (!alreadyListed)
                                {
                                    DataRow rowData = selectedList.NewRow();
                                    // The id is one above the highest id in the list, so it stays
                                    // unique after removals. The remove link passes it back through
                                    // CommandArgument to find the row.
                                    rowData["id"] = NextRowId(selectedList);
                                    // Setting the group's recId ties the row to its group, so
                                    // LoadProcedures keeps the button selected and SaveForm stores
                                    // the group on the booking.
                                    rowData["macroProcedureId"] = procedureId;
                                    rowData["macroDescription"] = procedureDescription;
                                    rowData["procedureId"] = subProcedureId;
                                    rowData["description"] = subProcedureDescription;
                                    // The quantity is stored as text and parsed only by SaveForm.
                                    rowData["quantity"] = subProcedureQty;
                                    selectedList.Rows.Add(rowData);
                                }
                            }
                            
                        }//end loop
                        break;
                    }

                    Session["BookingProcedures"] = selectedList;
                    rptMacroProcedures.DataSource = selectedList;
                    rptMacroProcedures.DataBind();
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
    /// <summary>
    /// Adds one procedure picked from the dropdown. The quantity comes from txtMacroQty, and any
    /// value that does not parse or is zero or less becomes 1. No macroProcedureId is set, so no
    /// group button is marked selected for the row, and it is saved with group 0.
    /// </summary>
    protected void btnAddMacroProcedure_Click(object sender, EventArgs e)
    {
        try
        {
            if (ddMacroProcedure.SelectedItem != null)
            {
                DataTable selectedList = new DataTable();
                if (utils.verifySession("BookingProcedures")) selectedList = (DataTable)Session["BookingProcedures"];

                if (selectedList.Columns.Count <= 0)
                {
                    selectedList.Columns.Add("id");
                    selectedList.Columns.Add("macroProcedureId");
                    selectedList.Columns.Add("macroDescription");
                    selectedList.Columns.Add("procedureId");
                    selectedList.Columns.Add("description");
                    selectedList.Columns.Add("quantity");
                }


                string procedureId = ddMacroProcedure.SelectedItem.Value;
                string procedureDescription = ddMacroProcedure.SelectedItem.Text;
                int procedureQty = 0; int.TryParse(txtMacroQty.Text, out procedureQty);
                procedureQty = (procedureQty <= 0) ? 1 : procedureQty;
                bool alreadyListed = false;
                if (procedureDescription.StartsWith("0005 -") || procedureDescription.StartsWith("0018 -") || procedureDescription.StartsWith("0011 -") || procedureDescription.StartsWith("0014 -") || procedureDescription.StartsWith("0009 -") || procedureDescription.StartsWith("0008 -"))
                {
                    // Among the single-entry codes only "0011 -" keeps the typed quantity. A
                    // quantity of 3 for a "0005 - ..." item becomes 1, but for a "0011 - ..." item
                    // it stays 3.
                    if (!procedureDescription.StartsWith("0011 -")) procedureQty = 1;

                    foreach (DataRow one in selectedList.Rows)
                        if (one["procedureId"].ToString() == procedureId)
                        {
                            alreadyListed = true;
                            break;
                        }
                }

                // A duplicate of a single-entry code is silently ignored; the list is still stored
                // and rebound below.
                if (!alreadyListed)
                {
                    DataRow rowData = selectedList.NewRow();
                    rowData["id"] = NextRowId(selectedList);
                    rowData["procedureId"] = procedureId;
                    rowData["description"] = procedureDescription;
                    rowData["quantity"] = procedureQty;
                    selectedList.Rows.Add(rowData);
                }

                Session["BookingProcedures"] = selectedList;
                rptMacroProcedures.DataSource = selectedList;
                rptMacroProcedures.DataBind();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
    /// <summary>
    /// CommandArgument holds the row id bound by the repeater. A value that is not a number makes
    /// int.Parse throw, which the catch handles. The scan runs from the end, so the last row with
    /// that id is removed.
    /// </summary>
    protected void lnkRemoveMacro_Click(object sender, EventArgs e)
    {
        try
        {
            LinkButton btn = (LinkButton)sender;
            if (btn != null)
            {
                int id = int.Parse(btn.CommandArgument);

                if (utils.verifySession("BookingProcedures"))
                {
                    DataTable selectedList = (DataTable)Session["BookingProcedures"];
                    if (selectedList != null)
                        for (int i = selectedList.Rows.Count - 1; i >= 0; i--)
                            if (selectedList.Rows[i]["id"].ToString() == id.ToString())
                            {
                                selectedList.Rows.RemoveAt(i);
                                break;
                            }

                    Session["BookingProcedures"] = selectedList;
                    rptMacroProcedures.DataSource = selectedList;
                    rptMacroProcedures.DataBind();

                    // Buttons are rebuilt so a group loses its selected mark once none of its rows
                    // remain, and keeps it while any row still does.
                    LoadProcedures();
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
    /// <summary>
    /// The id of a new row: one above the highest id in the list (the row count could repeat the id of a
    /// row still listed after a removal, and the remove link would then take the last row with that id).
    /// </summary>
    private static int NextRowId(DataTable selectedList)
    {
        // For ids 0, 1 and 2 with 1 removed, this returns 3, where the row count would return 2,
        // an id still in the list.
        return selectedList.Rows.Count == 0 ? 0 : selectedList.AsEnumerable().Max(r => Convert.ToInt32(r["id"])) + 1;
    }

    /// <summary>
    /// Empties only the working list; stored bookings are not touched until SaveControlData
    /// replaces them.
    /// </summary>
    protected void btnRemoveAll_Click(object sender, EventArgs e)
    {
        try
        {
            if (utils.verifySession("BookingProcedures"))
            {
                DataTable selectedList = (DataTable)Session["BookingProcedures"];
                // Clear removes rows but keeps the columns.
                selectedList.Clear();

                Session["BookingProcedures"] = selectedList;
                rptMacroProcedures.DataSource = selectedList;
                rptMacroProcedures.DataBind();
            }

            // PopulateForm with an empty list sets a new empty table in the session and rebinds,
            // whether or not a list was there before.
            PopulateForm(new ArrayList());
            // Rebuilds the group buttons so none keeps its selected mark.
            LoadProcedures();
        }
        catch (Exception ex)
        {
            exception.HandleException("booking:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }//end try-catch
    }//end method
}//end class
