/*
 * Event handlers for the sales screen's transaction form, line-edit form and statement form. The
 * lines being captured are kept in Session["transactionLines"] as an ArrayList of oSales. The
 * handlers here add, import, edit, move or remove those lines and then call BindTransactionLines
 * to show them again. SaveTransaction passes the lines to PostReceiptLine or FinaliseTransaction,
 * depending on the transaction type. The edit modal works on the line held in
 * Session["salesEdit"], and for an unsaved line also on its row index in Session["editIndex"]. The
 * statement form reads the chosen contact's account line from ViewState["SendStatement"], which is
 * set when a contact is picked and read by the create and email buttons.
 */
using framework_business;
using framework_library;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;

public partial class controls_module_sales : ICanvasBase, IControlBase
{
    /// <summary>
    /// Reprices a line after its quantity changes, taking the unit price from the box (includePrice
    /// false), so a price the user overwrote is kept. The same handler serves the new-item form and
    /// the edit form, which it tells apart by the sender's ID.
    /// </summary>
    protected void txtBillingQty_TextChanged(Object sender, EventArgs e)
    {
        try
        {
            // The check is on the exact type, so a sender whose type only derives from TextBox is
            // ignored.
            if (sender.GetType() == typeof(TextBox))
            {
                TextBox tb = (TextBox)sender;
                string id = tb.ID;

                if (id == "txtEditLineQty")
                    CalculateAmountEditLine(false);
                else
                    CalculateAmount(false);

                upTransaction.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// An item was picked in either item list. The code, the details text (code - description, plus
    /// " - comments" when there are comments) and the item's price are filled in. The AddItemLoaded
    /// flag is cleared so that Page_Load stops loading the add-new item control again on later
    /// postbacks.
    /// </summary>
    protected void rcbDescription_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string selectedVal = "";
            string radControlID = "";
            utils.disposeSession("AddItemLoaded");

            if (sender.GetType() == typeof(RadComboBox))
            {
                RadComboBox dd = (RadComboBox)sender;
                selectedVal = dd.SelectedValue;
                radControlID = dd.ID;
                // Looks the item up by the list's selected code. Because of the break, only the
                // first match is used, and a code with no match leaves the form as it was.
                foreach (oSalesItem oIt in xData.GetTypedByCriteriaSpecific("recId", typeof(oSalesItem), "code,isDeleted", selectedVal + ",0", "", "pal_", false))
                {
                    if (radControlID == "rcbEditLineDescription")
                    {
                        // CalculateLine takes the price from the list's SelectedValue rather than
                        // from the code box, so it does not matter that the edit code is set only
                        // after pricing.
                        CalculateAmountEditLine(true);
                        txtEditLineCode.Text = oIt.code;
                        txtEditDetails.Text = oIt.code + " - " + oIt.description;
                        if (oIt.comments != string.Empty)
                            txtEditDetails.Text += " - " + oIt.comments;
                    }
                    else
                    {
                        txtBillingCode.Text = oIt.code;
                        CalculateAmount(true);
                        txtDetails.Text = oIt.code + " - " + oIt.description;
                        if (oIt.comments != string.Empty)
                            txtDetails.Text += " - " + oIt.comments;
                    }
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Removes one line from the capture. A CommandArgument of "0" marks an unsaved line, which is
    /// found by its repeater row index; this works because BindTransactionLines binds the session
    /// list in its own order. Any other value is the recId of a saved line.
    /// </summary>
    protected void lnkRemoveBilling_Click(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                string cmdArg = lnk.CommandArgument;
                if (cmdArg == "0")
                {
                    //new, unsaved line delete directly from session
                    if (utils.verifySession("transactionLines"))
                    {
                        ArrayList newLines = (ArrayList)Session["transactionLines"];
                        // lnk.Parent.Parent is the repeater row the link sits in; if it is not a
                        // RepeaterItem, nothing is removed.
                        if (newLines != null && newLines.Count > 0 && lnk.Parent.Parent.GetType() == typeof(RepeaterItem))
                        {
                            RepeaterItem rptItem = ((RepeaterItem)lnk.Parent.Parent);
                            // Guards against a row index that is beyond the list's current length.
                            if (newLines.Count > rptItem.ItemIndex)
                                newLines.RemoveAt(rptItem.ItemIndex);

                            Session["transactionLines"] = newLines;
                        }
                    }
                }
                else
                {
                    //created line delete directly from data as well as session
                    if (ddTransactionType.SelectedValue == "TI")
                        xData.DeleteTyped("recId", cmdArg, typeof(oSales), "pal_", false);

                    if (utils.verifySession("transactionLines"))
                    {
                        ArrayList tempLines = (ArrayList)Session["transactionLines"];
                        ArrayList updLines = new ArrayList();
                        // Every captured line with the same recId is dropped, not just the first
                        // one.
                        foreach (oSales oSa in tempLines)
                            if (oSa.recId.ToString() != cmdArg)
                                updLines.Add(oSa);

                        Session["transactionLines"] = updLines;
                    }
                }

                BindTransactionLines();
                BindSalesData();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Handles a code typed into either form. Once the text has two or more characters, each stock
    /// item with that code selects itself in the matching list, sets the price from its record and
    /// fills the details text. Shorter text, or a code that matches nothing, changes nothing.
    /// </summary>
    protected void txtBillingCode_TextChanged(Object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(TextBox))
            {
                TextBox tb = (TextBox)sender;
                if (tb.Text.Length >= 2)
                {
                    foreach (oSalesItem oCode in xData.GetTypedByCriteriaSpecific("recId", typeof(oSalesItem), "code,isDeleted", tb.Text + ",0", "", "pal_", false))
                    {
                        string tbId = tb.ID;
                        // The edit-form branch runs only when the sender's ID is
                        // "txtEditLineCode".
                        if (tbId == "txtEditLineCode")
                        {
                            BindItemsEdit(tb.Text, "");
                            CalculateAmountEditLine(true);
                            txtEditDetails.Text = oCode.code + " - " + oCode.description;
                            if (oCode.comments != string.Empty)
                                txtEditDetails.Text += " - " + oCode.comments;
                        }
                        else
                        {
                            BindItemsNew(tb.Text, "");
                            CalculateAmount(true);
                            txtDetails.Text = oCode.code + " - " + oCode.description;
                            if (oCode.comments != string.Empty)
                                txtDetails.Text += " - " + oCode.comments;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Saves the captured transaction as final. A contact must be selected; a missing, unreadable,
    /// zero or negative value shows "Please select a Contact." and nothing is saved.
    /// </summary>
    protected void btnFinaliseBill_Click(Object sender, EventArgs e)
    {
        string selOption = "";

        // REQUIREMENT: select contact first
        if (rcbSalesContacts.SelectedItem != null)
            selOption = rcbSalesContacts.SelectedItem.Value;

        int selContactId = 0;
        int.TryParse(selOption, out selContactId);
        if (selContactId <= 0)
        {
            lblResultBilling.Text = "Please select a Contact.";
            pnlResultBilling.Visible = true;
            return;
        }

        // retrieve acc by selecting data
        oSales oAcc = xSales.SetSalesContact(selContactId);
        // SetSalesContact supplies the account whose surfaceItemId, email and emailCC
        // FinaliseTransaction copies onto every line it saves.
        SaveTransaction(false, oAcc);
    }
    /// <summary>
    /// Routes the save by transaction type: PM, A, AC and CN go to PostReceiptLine, and any other
    /// type (invoice or quote) goes to FinaliseTransaction. After a successful save it resets the
    /// form, updates the contact's running balances, rebinds the lists and stores the next document
    /// numbers in the active setup row.
    /// </summary>
    private void SaveTransaction(bool isDraft, oSales acc)
    {
        try
        {
            bool saveResult = false;

            switch (ddTransactionType.SelectedValue)
            {
                case "PM":
                    saveResult = PostReceiptLine(isDraft, acc, ddTransactionType.SelectedValue);
                    break;
                case "A":
                    saveResult = PostReceiptLine(isDraft, acc, ddTransactionType.SelectedValue);
                    break;
                case "AC":
                    saveResult = PostReceiptLine(isDraft, acc, ddTransactionType.SelectedValue);
                    break;
                case "CN":
                    saveResult = PostReceiptLine(isDraft, acc, ddTransactionType.SelectedValue);
                    break;
                default:
                    saveResult = FinaliseTransaction(isDraft, acc);
                    break;
            }

            // When the save fails, the form and the captured lines are left as they are so the
            // user can correct them and try again.
            if (saveResult)
            {
                txtPaymentAmount.Value = "0.00";
                ddPaymentMethod.Focus();
                pnlResultBilling.Visible = true;
                lblResultBilling.Text = ddTransactionType.SelectedItem.Text + " was successfully saved.";
                // The capture is cleared before BindTransactionLines so that the grid shows empty.
                Session["transactionLines"] = null;
                txtExtraNote.Text = "";
                BindTransactionLines();
                // Runs after the save so that the lines just saved are included when each account
                // line's running balance is worked out again.
                UpdateRunningTotals(acc.surfaceItemId.ToString());
                BindSalesData();
                txtBillingCode.Text = string.Empty;
                txtBillingUnitPrice.Text = "0.00";
                txtReference.Value = "";
                CalculateAmount(false);
                BindItemsNew("", "");
                txtBillingCode.Focus();

                // With includeAccepted false, only the contact's open quotes are offered. The call
                // returns at once unless the form is on invoice type.
                BindQuotesToImport(acc.surfaceItemId.ToString(), false);

                //update next trans nos after posting of any doc type
                oSetup setup = handler.ReturnSetup(false);
                // Reads the first active setup row directly and sets all four next-number fields
                // from the number generators, so they follow the numbers just used. If there is no
                // active row, the [0] index throws and the catch redirects to /error.
                setup = (oSetup)xData.GetTypedByCriteriaSpecific("recId", typeof(oSetup), "isActive", "1", "", "pal_", false)[0];
                setup.saleQTENextNum = xData.GetQuoteNoSales(false);
                setup.saleINVNextNum = xData.GetInvoiceNoSales("TI", false);
                setup.saleRCTNextNum = xData.GetNextRecNoSales(false);
                setup.saleCRNNextNum = xData.GetInvoiceNoSales("CN", false);
                xData.UpdateTyped("recId", setup.recId.ToString(), typeof(oSetup), setup, "pal_", false);

                // The transaction modal is closed only when the save succeeded.
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myCloseTransModal", "$('#modTransaction').modal('hide');", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Works like btnFinaliseBill_Click but passes isDraft true, so invoice and quote lines are
    /// saved with isDraft set. The same contact check applies.
    /// </summary>
    protected void btnSaveDraft_Click(Object sender, EventArgs e)
    {
        try
        {
            string selOption = "";

            // REQUIREMENT: select contact first
            if (rcbSalesContacts.SelectedItem != null)
                selOption = rcbSalesContacts.SelectedItem.Value;
            int selContactId = 0;
            int.TryParse(selOption, out selContactId);
            if (selContactId <= 0)
            {
                lblResultBilling.Text = "Please select a Contact.";
                pnlResultBilling.Visible = true;
                return;
            }
            // retrieve acc by selecting data
            oSales oAcc = xSales.SetSalesContact(selContactId);
            SaveTransaction(true, oAcc);
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Replaces the capture with the lines of the one document chosen in ddRelatedTo. An invoice
    /// imports the chosen quote's lines; PM and A import the chosen invoice's lines; CN imports
    /// only those lines of the chosen invoice that have nothing allocated. Any other type, AC
    /// included, imports nothing and leaves the capture empty.
    /// </summary>
    protected void ddRelatedTo_SelectedIndexChanged(object sender, EventArgs e)
    {
        string docNoToImport = ddRelatedTo.SelectedValue;
        ArrayList newSales = new ArrayList();

        try
        {
            string contactId = "";
            if (rcbSalesContacts.SelectedItem != null)
                contactId = rcbSalesContacts.SelectedItem.Value;
            // A contact value of "0" is treated the same as no contact.
            if (contactId == "0")
                contactId = "";
            string transType = ddTransactionType.SelectedValue;
            string importType = string.Empty;
            ArrayList toImport = new ArrayList();

            switch (transType)
            {
                case "TI":
                    importType = "QT";
                    toImport = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "surfaceItemId,itemType,invoiceNo", contactId + "," + importType + "," + docNoToImport, "sequence", "pal_", false);
                    break;
                case "PM":
                    importType = "TI";
                    toImport = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "surfaceItemId,itemType,invoiceNo", contactId + "," + importType + "," + docNoToImport, "sequence", "pal_", false);
                    break;
                case "A":
                    importType = "TI";
                    toImport = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "surfaceItemId,itemType,invoiceNo", contactId + "," + importType + "," + docNoToImport, "sequence", "pal_", false);
                    break;
                case "CN":
                    importType = "TI";
                    toImport = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "surfaceItemId,itemType,invoiceNo,allocated", contactId + "," + importType + "," + docNoToImport + ",0", "sequence", "pal_", false);
                    break;
            }

            foreach(oSales oSal in toImport)
            {
                //create clone to be distinctive and to reset any key values but also reset internals
                oSales oSalNew = (oSales)utils.CloneObject(oSal);
                // Quote lines get recId 0, so FinaliseTransaction inserts them as new invoice rows
                // instead of updating the quote's rows.
                if (transType == "TI")
                    oSalNew.recId = 0;
                // For a credit note, allocatedReference keeps the recId of the invoice line being
                // credited, and the clone is then cleared to recId 0 so it is saved as a new row.
                if (transType == "CN")
                {
                    oSalNew.allocatedReference = oSalNew.recId.ToString();
                    oSalNew.recId = 0;
                }
                // A credit-note clone keeps the invoice line's itemType ("TI"); every other type
                // takes the form's transaction type.
                if (transType != "CN")
                    oSalNew.itemType = transType;

                // The service date is the form's dd/MM/yyyy transaction date plus the current time
                // of day, to the second.
                oSalNew.dateOfService = utils.formatStringToDate(txtTransactionDate.Value);
                TimeSpan ts = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                oSalNew.dateOfService = oSalNew.dateOfService.Add(ts);
                oSalNew.dateOfCapture = DateTime.Now;
                oSalNew.isVisible = true;
                // Clearing emailSent marks the new document as not yet sent.
                oSalNew.emailSent = false;
                decimal runningBal = 0.00M;
                foreach (oSales sal in newSales)
                    runningBal += sal.amount;

                oSalNew.runningBal += (oSalNew.amount + runningBal);
                // invoiceNo is cleared here; FinaliseTransaction gives every line the document's
                // new number when it saves them.
                oSalNew.invoiceNo = 0;
                newSales.Add(oSalNew);
            }
            //job done - refresh session and bind
            Session["transactionLines"] = newSales;
            BindTransactionLines();
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Handles several open invoices chosen at once for a receipt (PM), an allocation (A, AC) or a
    /// credit note. Every line of the chosen invoices that belongs to the selected contact and is
    /// not yet fully allocated is cloned into the capture, which replaces what was there before.
    /// </summary>
    protected void lstRelatedTo_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string invoiceNosToImport = string.Empty;
            // The selected invoice numbers are joined into one "in list" criteria value (~()a|b) for the
            // single "invoiceNo" field, so the lines of every chosen invoice are fetched.
            foreach (ListItem item in lstRelatedTo.Items)
                if (item.Selected && item.Value != string.Empty)
                    if (invoiceNosToImport == string.Empty)
                        invoiceNosToImport = "~()" + item.Value;
                    else
                        invoiceNosToImport += "|" + item.Value;

            ArrayList newSales = new ArrayList();
            int cid = 0;
            if (rcbSalesContacts.SelectedItem != null)
                int.TryParse(rcbSalesContacts.SelectedItem.Value, out cid);
            string transType = ddTransactionType.SelectedValue;
            string importType = string.Empty;
            ArrayList toImport = new ArrayList();

            switch (transType)
            {
                case "PM":
                    // With invoices 12 and 15 selected, the criteria value is "TI,~()12|15".
                    toImport = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,invoiceNo", "TI," + invoiceNosToImport, "sequence", "pal_", false);
                    break;
                case "A":
                    toImport = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,invoiceNo", "TI," + invoiceNosToImport, "sequence", "pal_", false);
                    break;
                case "AC":
                    toImport = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,invoiceNo", "TI," + invoiceNosToImport, "sequence", "pal_", false);
                    break;
                case "CN":
                    toImport = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,invoiceNo", "TI," + invoiceNosToImport, "sequence", "pal_", false);
                    break;
            }

            // Lines of another contact are skipped, and so are lines whose allocated amount has
            // reached their amount. For example, a line with an amount of 100 and 100 allocated is
            // left out.
            foreach (oSales oSal in toImport)
            {
                //remove PM for wrong contact - allocation allowed only for contact
                if (oSal.surfaceItemId == cid && oSal.allocated < oSal.amount)
                {
                    //create clone to be distinctive and to reset any key values but also reset internals
                    oSales oSalNew = (oSales)utils.CloneObject(oSal);
                    oSalNew.dateOfService = utils.formatStringToDate(txtTransactionDate.Value);
                    TimeSpan ts = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    oSalNew.dateOfService = oSalNew.dateOfService.Add(ts);
                    oSalNew.dateOfCapture = DateTime.Now;
                    oSalNew.isVisible = true;
                    decimal runningBal = 0.00M;
                    foreach (oSales sal in newSales)
                        runningBal += sal.amount;

                    oSalNew.runningBal += (oSalNew.amount + runningBal);
                    oSalNew.invoiceNo = 0;
                    newSales.Add(oSalNew);
                }
            }

            // The draft button is hidden while invoice lines are imported, and shown again when
            // the selection yields no lines.
            if (newSales.Count > 0)
                btnSaveDraft.Visible = false;
            else
                btnSaveDraft.Visible = true;
            //job done - refresh session and bind
            Session["transactionLines"] = newSales;
            BindTransactionLines();
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Rebuilds the allocated-so-far total from zero each time out of every allocation box in the
    /// invoice list. Unreadable, zero and negative entries add nothing, so the entries 100, -20 and
    /// "abc" give 100.00.
    /// </summary>
    protected void txbAllocateAmount_TextChanged(object sender, EventArgs e)
    {
        try
        {
            decimal allocateSoFar = 0.00M;
            PopulateAllocatedSoFarTotal(ref allocateSoFar);
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Setting AddContactLoaded makes Page_Load add the contact form again on each postback so that
    /// its events fire. LoadAddNewContactControl resets the form to a new contact of the contact
    /// surface before the modal opens.
    /// </summary>
    protected void btnAddContact_Click(object sender, EventArgs e)
    {
        //open modal for account maintenance with new account fields only
        try
        {
            Session["AddContactLoaded"] = "true";
            LoadAddNewContactControl();
            upAddNewContact.Update();

            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myAddNewContactModal", "$('#modAddNewContact').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Handles commands bubbled up from child controls. "ReloadItems" rebinds the new-item list,
    /// and "ReloadContacts" rebinds both contact lists. Returning true stops the bubbling for any
    /// command, including unknown ones. Event args that are not CommandEventArgs make the cast
    /// throw; the error is logged and false is returned.
    /// </summary>
    protected override bool OnBubbleEvent(object source, EventArgs args)
    {
        try
        {
            var e = (CommandEventArgs)args;
            if (e.CommandName == "ReloadItems")
            {
                // Only the new-item list is rebound. The edit list keeps its items, and its
                // selection is set again to the edit form's code when that code is among them.
                BindItemsNew("", "");

                if (rcbEditLineDescription.Items.FindItemByValue(txtEditLineCode.Text) != null)
                {
                    rcbEditLineDescription.ClearSelection();
                    rcbEditLineDescription.Items.FindItemByValue(txtEditLineCode.Text).Selected = true;
                }

                upEdit.Update();
                upItem.Update();

                return true;
            }
            else if (e.CommandName == "ReloadContacts")
            {
                BindSalesToPicklists();

                upTransaction.Update();

                return true;
            }
            return true;
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            return false;
        }
    }
    /// <summary>
    /// Opens the edit modal on a saved document line found by its recId. Session["editIndex"] is
    /// not set here, because btnSaveEdit_Click saves a line with a recId through the update path,
    /// which does not use the index. A CommandArgument that is not a number makes int.Parse throw.
    /// </summary>
    protected void lnkEditFinal_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                int recId = int.Parse(lnk.CommandArgument);
                foreach (oSales found in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "recId", recId.ToString(), "", "pal_", false))
                {
                    oSales oSa = found;
                    Session["salesEdit"] = oSa;
                    BindItemsEdit("", "");

                    //populate fields
                    PopulateEditLineValues(ref oSa);

                    upEdit.Update();

                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myEditFinalModal", "$('#modEdit').modal();", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "editFinalPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the edit modal on a row of the capture. An unsaved row ("0") is taken from the session
    /// list by its row index; a saved row is loaded by its recId. The row index is stored in
    /// Session["editIndex"] so that btnSaveEdit_Click can put the edited unsaved line back in the
    /// same place.
    /// </summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType() == typeof(LinkButton))
            {
                LinkButton lnk = (LinkButton)sender;
                if (lnk != null && lnk.Parent.Parent.GetType() == typeof(RepeaterItem))
                {
                    RepeaterItem rptItem = ((RepeaterItem)lnk.Parent.Parent);
                    string cmdArg = lnk.CommandArgument;
                    oSales oSa = new oSales();
                    if (cmdArg == "0")
                    {
                        //new, unsaved line edit directly from session (single state object approach)
                        if (utils.verifySession("transactionLines"))
                        {
                            ArrayList newLines = (ArrayList)Session["transactionLines"];
                            // If the index is past the end of the list, oSa stays a new, empty
                            // oSales and the form opens blank.
                            if (newLines != null && newLines.Count > rptItem.ItemIndex)
                                oSa = (oSales)newLines[rptItem.ItemIndex];
                        }
                    }
                    else
                    {
                        ArrayList results = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "recId", cmdArg, "", "pal_", false);
                        // A saved line that can no longer be found throws; the catch logs it and
                        // redirects to /error.
                        if (results == null || results.Count <= 0)
                            throw new Exception("Sales line with ID " + cmdArg + " not found.");
                        oSa = (oSales)results[0];
                    }
                    Session["editIndex"] = rptItem.ItemIndex;
                    Session["salesEdit"] = oSa;
                    BindItemsEdit("", "");

                    //populate fields
                    PopulateEditLineValues(ref oSa);

                    upEdit.Update();

                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myEditLineModal", "$('#modEdit').modal();", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "editLinePicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Applies the edit form to the line in Session["salesEdit"]. A saved line is updated in the
    /// table, its allocations are undone, and matching lines in the capture are replaced. An
    /// unsaved line replaces the capture entry at Session["editIndex"]. The edited line is then
    /// stored back as salesEdit so that further saves from the same modal build on it.
    /// </summary>
    protected void btnSaveEdit_Click(object sender, EventArgs e)
    {
        ArrayList newLines = new ArrayList();
        try
        {
            oSales oNew = (oSales)Session["salesEdit"];

            //populate values to object
            SaveEditLineValues(ref oNew);

            if (oNew.recId > 0)
            {
                // Undoing allocations and rebinding happen only when UpdateTyped reports success.
                if (xData.UpdateTyped("recId", oNew.recId.ToString(), typeof(oSales), oNew, "pal_", false))
                {
                    //clear for reposting
                    if (oNew.itemType == "TI")
                        RemoveInvoiceReceipts(oNew.invoiceNo, oNew.surfaceItemId);
                    if (oNew.itemType == "PM")
                        UnAllocateReceipt(oNew.receiptNo, oNew.surfaceItemId);

                    //if credit note unallocate all TI allocation
                    if (oNew.itemType == "CN")
                        UnAllocateCreditNote(oNew.invoiceNo, oNew.surfaceItemId);

                    if (utils.verifySession("transactionLines"))
                    {
                        ArrayList tempLines = (ArrayList)Session["transactionLines"];
                        ArrayList updLines = new ArrayList();
                        foreach (oSales oSa in tempLines)
                            if (oSa.recId != oNew.recId)
                                updLines.Add(oSa);
                            else
                                updLines.Add(oNew);

                        Session["transactionLines"] = updLines;
                        BindTransactionLines();
                    }

                    BindSalesData();
                    upTransaction.Update();
                }
            }
            else
            {
                if (utils.verifySession("transactionLines"))
                    newLines = (ArrayList)Session["transactionLines"];

                // Without a stored edit index, nothing in the capture is replaced.
                if (utils.verifySession("editIndex"))
                {
                    int editIndex = int.Parse(Session["editIndex"].ToString());
                    int idx = 0;
                    ArrayList updLines = new ArrayList();
                    foreach (oSales oSa in newLines)
                    {
                        if (editIndex == idx)
                        {
                            // The replacement line is forced visible so that it is listed and
                            // saved as visible.
                            oNew.isVisible = true;
                            updLines.Add(oNew);
                        }
                        else
                            updLines.Add(oSa);

                        idx++;
                    }

                    Session["transactionLines"] = updLines;
                    BindTransactionLines();
                    upTransaction.Update();
                }
            }

            //populate edit form
            Session["salesEdit"] = oNew;

            pnlResultEditLine.Visible = true;
            lblResultEditLine.Text = "The edit has been applied successfully.";
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Moves the row one place up. For the first row the target index is -1, so MoveTransactionLine
    /// leaves the order unchanged.
    /// </summary>
    protected void lnkMoveUp_Click(object sender, EventArgs e)
    {
        MoveTransactionLine(sender, -1);
    }
    /// <summary>
    /// Moves the row one place down. For the last row the target index equals the count, so nothing
    /// moves.
    /// </summary>
    protected void lnkMoveDown_Click(object sender, EventArgs e)
    {
        MoveTransactionLine(sender, 1);
    }

    /// <summary>
    /// Prepares the statement for the chosen contact. The staged account is the contact's sales
    /// line with the highest recId, or SetSalesContact's account when the contact has no lines. The
    /// e-mail body is built from the first template named "Sales Statement E-mail Template" and is
    /// empty when there is none.
    /// </summary>
    protected void ddStatementContacts_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            int cid = 0;
            if (ddStatementContacts.SelectedItem != null)
                int.TryParse(ddStatementContacts.SelectedItem.Value, out cid);
            oSales oAcc = null;
            foreach (oSales sal in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "surfaceItemId", cid.ToString(), "recId DESC", "pal_", false))
            {
                oAcc = sal;
                break;
            }

            // SetSalesContact is called only for a positive contact id; otherwise oAcc can stay
            // null, and the create button then reports "Sales account not found."
            if (oAcc == null && cid > 0)
                oAcc = xSales.SetSalesContact(cid);

            lblResultStatement.Text = string.Empty;
            pnlResultStatement.Visible = false;
            oSetup oSet = handler.ReturnSetup(false);
            edStatementEmailBody.Content = string.Empty;
            foreach (oTemplate template in xData.GetTypedByCriteriaSpecific("recId", typeof(oTemplate), "templateName", "Sales Statement E-mail Template", "", "pal_", false))
            {
                edStatementEmailBody.Content = xSales.BuildEmailTemplate(template.templateContent, oAcc, oSet, ConfigurationManager.AppSettings["WebAddy"]);
                break;
            }

            string initilisationTo = "";
            string initilisationCc = ConfigurationManager.AppSettings["admin"];
            string initilisationBcc = ConfigurationManager.AppSettings["bcc"];
            if (oAcc != null)
            {
                initilisationTo = oAcc.email;
                // When the admin setting is empty, only the contact's Cc is used. Otherwise the
                // two are joined, so an admin value "a" and a contact Cc "b" give "a;b".
                if (initilisationCc == string.Empty)
                    initilisationCc = oAcc.emailCC;
                else
                    initilisationCc += ";" + oAcc.emailCC;
            }
            txtStatementEmailTo.Value = initilisationTo;
            txtStatementEmailCc.Value = initilisationCc;
            txtStatementEmailBcc.Value = initilisationBcc;

            // The visible button follows the current mode: create for print, email while the email
            // panel is shown.
            if (pnlEmailStatement.Visible)
            {
                btnCreateStatement.Visible = false;
                btnEmailStatement.Visible = true;
            }
            else
            {
                btnCreateStatement.Visible = true;
                btnEmailStatement.Visible = false;
            }
            upStatement.Update();

            // Stored last; the create and email buttons read this entry on later postbacks.
            ViewState["SendStatement"] = oAcc;
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// "Print" hides the email panel and shows the create button. Any other choice shows the email
    /// panel and the email button.
    /// </summary>
    protected void rblStatementAction_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (rblStatementAction.SelectedItem.Value == "Print")
        {
            pnlEmailStatement.Visible = false;
            btnEmailStatement.Visible = false;
            btnCreateStatement.Visible = true;
        }
        else
        {
            pnlEmailStatement.Visible = true;
            btnEmailStatement.Visible = true;
            btnCreateStatement.Visible = false;
        }
        upStatement.Update();
    }

    /// <summary>
    /// Builds the statement PDF for the staged account and sends it as a download. The ViewState
    /// entry is removed straight away, so a second click without picking the contact again
    /// redirects to /home. Each empty date field defaults to today; filled fields are read as
    /// dd/MM/yyyy.
    /// </summary>
    protected void btnCreateStatement_Click(object sender, EventArgs e)
    {
        try
        {
            string fileName = string.Empty;
            string fullPath = string.Empty;
            if (ViewState["SendStatement"] == null)
            {
                Response.Redirect("/home", false);
                return;
            }
            oSales oAcc = (oSales)ViewState["SendStatement"];
            ViewState.Remove("SendStatement");

            DateTime? startDate = DateTime.Now.Date;
            DateTime? endDate = DateTime.Now.Date;
            if (txtStatementDateFrom.Value != "")
                startDate = utils.formatStringToDate(txtStatementDateFrom.Value);
            if (txtStatementDateTo.Value != "")
                endDate = utils.formatStringToDate(txtStatementDateTo.Value);

            if (oAcc != null)
            {
                //acc account billing
                if (xSales.CreateSalesDocument(oAcc, ConfigurationManager.AppSettings["WebAddy"], DateTime.Now.Date, startDate, endDate, ref fullPath, ref fileName, pNums.DocumentType.StatementSales, ""))
                {
                    pnlResultStatement.Visible = true;
                    lblResultStatement.Text = "Statement successful.";
                    upStatement.Update();

                    // The response is cleared and the file written, then content is suppressed and
                    // the request completed, so no page markup follows the PDF bytes.
                    Response.Clear();
                    Response.ContentType = "Application/pdf";
                    Response.AppendHeader("Content-Disposition", "attachment; filename=" + fileName);
                    Response.TransmitFile(fullPath + fileName);
                    Response.Flush();
                    Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();

                    int userId = 0;
                    if (utils.verifySession("user"))
                        userId = ((oUser)Session["user"]).recId;

                    // The statement note is added after the file has been sent. It records the
                    // path and file name under NotesFieldName, with user id 0 when no user is in
                    // the session.
                    xSales.AddCreateStatementNote(oAcc.surfaceItemId, "Sales Statement", "A statement was created.", fullPath, fileName, userId, NotesFieldName);
                }
                else
                {
                    pnlResultStatement.Visible = true;
                    lblResultStatement.Text = "Statement failed.";
                    upStatement.Update();
                }
            }
            else
            {
                pnlResultStatement.Visible = true;
                lblResultStatement.Text = "Sales account not found.";
                upStatement.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Emails the statement; a session user and a staged account are both required, otherwise it
    /// redirects to /home. Each address box is split on ';' and blank entries are dropped. The
    /// first invalid address in a box stops checking that box and adds its message; the messages
    /// add up, for example "Invalid email: To. Invalid email: Bcc. ", and nothing is sent.
    /// </summary>
    protected void btnEmailStatement_Click(object sender, EventArgs e)
    {
        try
        {
            if (!utils.verifySession("user"))
            {
                Response.Redirect("/home", false);
                return;
            }
            int userId = ((oUser)Session["user"]).recId;

            if (ViewState["SendStatement"] == null)
            {
                Response.Redirect("/home", false);
                return;
            }
            oSales oAcc = (oSales)ViewState["SendStatement"];

            DateTime? startDate = DateTime.Now.Date;
            DateTime? endDate = DateTime.Now.Date;
            if (txtStatementDateFrom.Value != "")
                startDate = utils.formatStringToDate(txtStatementDateFrom.Value);
            // The statement's posting date is always today; only the start and end dates come from
            // the form.
            DateTime posDate = DateTime.Now.Date;
            if (txtStatementDateTo.Value != "")
                endDate = utils.formatStringToDate(txtStatementDateTo.Value);
            string emailSubject = txtStatementEmailSubject.Value;
            string toList = "";
            string ccList = "";
            string bccList = "";
            string body = edStatementEmailBody.Content;
            string invalidEmail = "";

            foreach (string str in txtStatementEmailTo.Value.Split(';'))
            {
                if (str.Trim() != string.Empty)
                {
                    if (!utils.validateEmail(str))
                    {
                        invalidEmail = "Invalid email: To. ";
                        break;
                    }
                    if (toList == string.Empty)
                        toList = str;
                    else
                        toList += ";" + str;
                }
            }
            foreach (string str in txtStatementEmailCc.Value.Split(';'))
            {
                if (str.Trim() != string.Empty)
                {
                    if (!utils.validateEmail(str))
                    {
                        invalidEmail += "Invalid email: Cc. ";
                        break;
                    }
                    if (ccList == string.Empty)
                        ccList = str;
                    else
                        ccList += ";" + str;
                }
            }
            foreach (string str in txtStatementEmailBcc.Value.Split(';'))
            {
                if (str.Trim() != string.Empty)
                {
                    if (!utils.validateEmail(str))
                    {
                        invalidEmail += "Invalid email: Bcc. ";
                        break;
                    }
                    if (bccList == string.Empty)
                        bccList = str;
                    else
                        bccList += ";" + str;
                }
            }

            if (invalidEmail != string.Empty)
            {
                pnlResultStatement.Visible = true;
                lblResultStatement.Text = invalidEmail;
                upStatement.Update();
                return;
            }
            // Removed only once the addresses passed, so a refused send can be corrected and sent again.
            ViewState.Remove("SendStatement");

            oSetup oSet = handler.ReturnSetup(false);

            // The statement is sent from the setup's communicationEmail under its
            // sendingEmailName. The result label shows success or failure according to the
            // returned flag.
            if (xSales.EmailSalesDocument(oAcc, oSet.communicationEmail, emailSubject, toList, ccList, bccList, body,
                ConfigurationManager.AppSettings["WebAddy"], userId, posDate, startDate, endDate, pNums.DocumentType.StatementSales,
                "", oSet.sendingEmailName, NotesFieldName))
            {
                pnlResultStatement.Visible = true;
                lblResultStatement.Text = "Email to Sales Holder: Successful.";
            }
            else
            {
                pnlResultStatement.Visible = true;
                lblResultStatement.Text = "Email sending failed.";
            }
            upStatement.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"]);
            Response.Redirect("/error", false);
        }
    }
}
