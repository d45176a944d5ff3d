using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

using framework_business;
using framework_library;

public partial class controls_module_sales : ICanvasBase, IControlBase
{
    /// <summary>The notes field of the host's surface that the sales notes are filed under.</summary>
    public string NotesFieldName
    {
        get { return (string)ViewState["NotesFieldName"] ?? ""; }
        set { ViewState["NotesFieldName"] = value; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (!Page.IsPostBack)
            {
                if (utils.verifySession("noteSurfaceFieldName"))
                {
                    NotesFieldName = Session["noteSurfaceFieldName"].ToString();
                    utils.disposeSession("noteSurfaceFieldName");
                }

                ReloadControl();
            }

            // The add-new controls are loaded again on every postback while they are open, so that their own events fire.
            if (utils.verifySession("AddItemLoaded"))
                LoadAddNewItemControl();
            if (utils.verifySession("AddContactLoaded"))
                NewContactForm();
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #region IControlBase
    /// <summary>Starts the screen afresh: no lines in capture, the lists bound again.</summary>
    public void ReloadControl()
    {
        Session["transactionLines"] = null;
        Session["AllocPayment"] = null;
        Session["EditReceipt"] = null;
        utils.disposeSession("AddItemLoaded");
        utils.disposeSession("AddContactLoaded");

        txtTransactionDate.Value = DateTime.Now.ToString("dd/MM/yyyy");

        BindSalesToPicklists();
        BindItemsNew("", "");
        BindItemsEdit("", "");
        ToggleTransactionType(ddTransactionType.SelectedValue, "");
        BindTransactionLines();
        BindSalesData();
    }

    /// <summary>Each sales document is saved by its own button, so the host has nothing to save here.</summary>
    public void SaveControlData()
    {
    }
    #endregion

    #region Binding
    private string SelectedContactId()
    {
        return rcbSalesContacts.SelectedItem != null ? rcbSalesContacts.SelectedItem.Value : "";
    }

    /// <summary>The contacts (items of the contact surface) in the contact lists, keeping the contacts chosen.</summary>
    private void BindSalesToPicklists()
    {
        string selected = SelectedContactId();
        rcbSalesContacts.Items.Clear();
        ddStatementContacts.Items.Clear();
        ddStatementContacts.Items.Add(new ListItem("select a contact...", "0"));
        oSurface surface = xSales.ContactSurface();
        if (surface != null)
            foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "surfaceId,isDeleted", surface.recId + ",0", "", "pal_", false))
            {
                string name = xSales.ContactName(item.recId);
                rcbSalesContacts.Items.Add(new RadComboBoxItem(name, item.recId.ToString()) { Selected = item.recId.ToString() == selected });
                ddStatementContacts.Items.Add(new ListItem(name, item.recId.ToString()));
            }
    }

    /// <summary>The contact's name for the list of documents.</summary>
    protected string ContactName(object surfaceItemId)
    {
        RadComboBoxItem item = rcbSalesContacts.Items.FindItemByValue(Convert.ToString(surfaceItemId));
        return item != null ? item.Text : "";
    }

    /// <summary>The saved document lines of the chosen contact (of every contact while none is chosen), newest first.</summary>
    private void BindSalesData()
    {
        string cid = SelectedContactId();
        rptSales.DataSource = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), cid == "" ? "isVisible" : "isVisible,surfaceItemId", cid == "" ? "1" : "1," + cid,
            "dateOfService DESC,invoiceNo DESC,receiptNo DESC,sequence", "pal_", false);
        rptSales.DataBind();
        upSales.Update();
    }

    /// <summary>The lines in capture; their amounts are shown excluding VAT, as the edit form shows prices.</summary>
    private void BindTransactionLines()
    {
        ArrayList lines = utils.verifySession("transactionLines") ? (ArrayList)Session["transactionLines"] : new ArrayList();
        oSetup setup = handler.ReturnSetup();
        decimal vat = setup.vatRegistered && setup.vatRate > 0 ? setup.vatRate : 0;
        rptBillingAccounts.DataSource = lines.Cast<oSales>().Select(l => new { l.recId, l.itemCode, l.itemDescription, l.qty, l.allocated, amount = (100M / (100M + vat) * l.amount).ToString("0.00") }).ToList();
        rptBillingAccounts.DataBind();
    }

    /// <summary>The stock items in an item list; the one with the code given (or else the description given) is selected.</summary>
    private void BindItems(RadComboBox list, string code, string description)
    {
        list.Items.Clear();
        foreach (oSalesItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSalesItem), "isDeleted", "0", "code", "pal_", false))
            list.Items.Add(new RadComboBoxItem(item.code + " - " + item.description, item.code) { Selected = code != "" ? item.code == code : description != "" && item.description == description });
    }

    private void BindItemsNew(string code, string description)
    {
        BindItems(rcbDescription, code, description);
    }

    private void BindItemsEdit(string code, string description)
    {
        BindItems(rcbEditLineDescription, code, description);
    }

    /// <summary>
    /// Sets the form up for a transaction type of the contact: an invoice can be made from its quotes; a receipt, an
    /// allocation or a credit note relates to its invoices still open, which a receipt or allocation allocates to.
    /// </summary>
    private void ToggleTransactionType(string type, string surfaceItemId)
    {
        if (ddTransactionType.Items.FindByValue(type) != null)
            ddTransactionType.SelectedValue = type;
        ddRelatedTo.Items.Clear();
        ddRelatedTo.Items.Add(new ListItem("", ""));
        lstRelatedTo.Items.Clear();
        btnSaveDraft.Visible = true;

        var open = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "surfaceItemId,itemType,isVisible,isDraft", surfaceItemId + ",TI,1,0", "invoiceNo", "pal_", false)
            .Cast<oSales>().GroupBy(l => l.invoiceNo).Select(g => new { invoiceNo = g.Key, outstanding = g.Sum(l => l.amount - l.allocated) }).Where(i => i.outstanding > 0).ToList();
        bool receipt = type == "PM" || type == "A" || type == "AC";
        if (receipt || type == "CN")
            foreach (var invoice in open)
            {
                string text = "Invoice " + invoice.invoiceNo + " - R " + utils.returnFormattedDecimal(invoice.outstanding.ToString());
                ddRelatedTo.Items.Add(new ListItem(text, invoice.invoiceNo.ToString()));
                lstRelatedTo.Items.Add(new ListItem(text, invoice.invoiceNo.ToString()));
            }
        else
            BindQuotesToImport(surfaceItemId, true);

        rptInvoiceLines.DataSource = receipt ? open : null;
        rptInvoiceLines.DataBind();
        lblAllocatedSoFar.Text = "0.00";
        upTransaction.Update();
    }

    /// <summary>
    /// For an invoice, the contact's quotes it can be made from in ddRelatedTo: the open ones, and the accepted ones too with
    /// includeAccepted. Declined quotes are left out.
    /// </summary>
    private void BindQuotesToImport(string surfaceItemId, bool includeAccepted)
    {
        if (ddTransactionType.SelectedValue != "TI")
            return;
        ddRelatedTo.Items.Clear();
        ddRelatedTo.Items.Add(new ListItem("", ""));
        foreach (int quoteNo in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "surfaceItemId,itemType,isVisible", surfaceItemId + ",QT,1", "invoiceNo", "pal_", false).Cast<oSales>()
            .Where(q => q.statusId == 0 || (includeAccepted && q.statusId == (int)pNums.SalesSatus.Accepted)).Select(q => q.invoiceNo).Distinct())
            ddRelatedTo.Items.Add(new ListItem("Quote " + quoteNo, quoteNo.ToString()));
    }

    /// <summary>The amounts allocated so far to the open invoices, shown under them.</summary>
    private void PopulateAllocatedSoFarTotal(ref decimal allocatedSoFar)
    {
        foreach (RepeaterItem row in rptInvoiceLines.Items)
        {
            decimal amount = 0;
            decimal.TryParse(((TextBox)row.FindControl("txbAllocateAmount")).Text, out amount);
            if (amount > 0)
                allocatedSoFar += amount;
        }
        lblAllocatedSoFar.Text = utils.returnFormattedDecimal(allocatedSoFar.ToString());
        upTransaction.Update();
    }
    #endregion

    #region Item lines
    /// <summary>Empties the item form for the next line of the contact.</summary>
    private void ClearPostings(string contactId)
    {
        txtBillingCode.Text = string.Empty;
        txtDetails.Text = string.Empty;
        txtBillingQty.Text = "1";
        txtBillingUnitPrice.Text = "0.00";
        txtBillingTotal.Value = "0.00";
        pnlResultItem.Visible = false;
        BindItemsNew("", "");
        upItem.Update();
    }

    /// <summary>
    /// Prices a line form: with includePrice the unit price (excluding VAT) is the price of the item chosen in its list,
    /// otherwise the price typed; a quantity of zero or less, or unreadable, becomes 1.
    /// </summary>
    private void CalculateLine(TextBox qtyBox, TextBox priceBox, HtmlInputText totalBox, RadComboBox items, bool includePrice)
    {
        decimal qty = 0, price = 0;
        decimal.TryParse(qtyBox.Text, out qty);
        if (includePrice)
        {
            foreach (oSalesItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSalesItem), "code,isDeleted", items.SelectedValue + ",0", "", "pal_", false))
            {
                price = item.price;
                break;
            }
            priceBox.Text = utils.returnFormattedDecimal(price.ToString(), false);
        }
        else
            decimal.TryParse(priceBox.Text, out price);
        if (qty <= 0)
        {
            qty = 1;
            qtyBox.Text = "1";
        }
        totalBox.Value = utils.returnFormattedDecimal((price * qty).ToString());
    }

    private void CalculateAmount(bool includePrice)
    {
        CalculateLine(txtBillingQty, txtBillingUnitPrice, txtBillingTotal, rcbDescription, includePrice);
    }

    private void CalculateAmountEditLine(bool includePrice)
    {
        CalculateLine(txtEditLineQty, txtEditLineUnitPrice, txtEditLineTotal, rcbEditLineDescription, includePrice);
    }

    /// <summary>
    /// Adds the item form's line to the lines in capture: the item of the code typed, its details, the quantity and the unit
    /// price with VAT added when the setup is VAT registered. An unknown code adds nothing.
    /// </summary>
    private bool PostTransactionLine(oSales acc)
    {
        bool returnFlag = false;
        try
        {
            if (!xData.VerifyExists("recId", typeof(oSalesItem), "code,isDeleted", txtBillingCode.Text + ",0", "", "pal_", false))
            {
                lblResultItem.Text = "Please provide a valid item code.";
                pnlResultItem.Visible = true;
                return false;
            }
            CalculateAmount(false);
            oSetup setup = handler.ReturnSetup();
            oSales line = (oSales)utils.CloneObject(acc);
            decimal qty = 0, price = 0;
            decimal.TryParse(txtBillingQty.Text, out qty);
            decimal.TryParse(txtBillingUnitPrice.Text, out price);

            line.itemType = ddTransactionType.SelectedValue;
            line.itemCode = txtBillingCode.Text;
            line.itemDescription = txtDetails.Text;
            line.qty = qty;
            line.vatRate = setup.vatRegistered && setup.vatRate > 0 ? setup.vatRate : 0;
            line.unitFee = price + price / 100 * line.vatRate;
            line.amount = line.qty * line.unitFee;
            line.dateOfService = utils.formatStringToDate(txtTransactionDate.Value) + DateTime.Now.TimeOfDay;
            line.dateOfCapture = DateTime.Now;
            line.isVisible = true;

            ArrayList lines = utils.verifySession("transactionLines") ? (ArrayList)Session["transactionLines"] : new ArrayList();
            line.runningBal = lines.Cast<oSales>().Sum(l => l.amount) + line.amount;
            lines.Add(line);
            Session["transactionLines"] = lines;
            returnFlag = true;
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return returnFlag;
    }

    /// <summary>Moves a line in capture one place up (step -1) or down (step 1); the order is the order it is saved in.</summary>
    private void MoveTransactionLine(object sender, int step)
    {
        try
        {
            LinkButton lnk = sender as LinkButton;
            if (lnk != null && lnk.Parent.Parent is RepeaterItem && utils.verifySession("transactionLines"))
            {
                ArrayList lines = (ArrayList)Session["transactionLines"];
                int from = ((RepeaterItem)lnk.Parent.Parent).ItemIndex, to = from + step;
                if (to >= 0 && to < lines.Count)
                {
                    object line = lines[from];
                    lines[from] = lines[to];
                    lines[to] = line;
                    Session["transactionLines"] = lines;
                }
                BindTransactionLines();
                upTransaction.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region Saving
    /// <summary>
    /// Saves the lines in capture as an invoice or a quote (final or draft) with the next number of its series, all dated
    /// on the transaction date in their order, with its extra note and a note on the contact.
    /// </summary>
    private bool FinaliseTransaction(bool isDraft, oSales acc)
    {
        bool returnFlag = false;
        try
        {
            ArrayList lines = utils.verifySession("transactionLines") ? (ArrayList)Session["transactionLines"] : new ArrayList();
            if (lines.Count == 0)
            {
                pnlResultBilling.Visible = true;
                lblResultBilling.Text = "Please add the items first.";
                return false;
            }
            string type = ddTransactionType.SelectedValue;
            int number = type == "QT" ? xData.GetQuoteNoSales(false) : xData.GetInvoiceNoSales(type);
            ViewState["num"] = number;
            DateTime date = utils.formatStringToDate(txtTransactionDate.Value) + DateTime.Now.TimeOfDay;
            foreach (oSales line in lines)
            {
                line.itemType = type;
                line.invoiceNo = number;
                line.surfaceItemId = acc.surfaceItemId;
                line.email = acc.email;
                line.emailCC = acc.emailCC;
                line.isDraft = isDraft;
                line.isVisible = true;
                line.dateOfService = date;
                line.dateOfCapture = DateTime.Now;
                line.sequence = xData.GetNextSequence(date, acc.surfaceItemId);
                if (line.recId == 0)
                    line.recId = xData.SaveTyped("recId", typeof(oSales), line, "pal_");
                else
                    xData.UpdateTyped("recId", line.recId.ToString(), typeof(oSales), line, "pal_");
            }
            SaveExtraNote((int)(type == "QT" ? pNums.DocumentType.Quote : pNums.DocumentType.Invoice), number);

            oNote n = new oNote();
            n.moduleId = (int)pNums.Module.Sales;
            n.typeId = (int)pNums.NoteType.AccountTransaction;
            n.entityId = acc.surfaceItemId;
            n.title = ddTransactionType.SelectedItem.Text + " " + number;
            n.caption = n.title + " was saved to the value of R " + utils.returnFormattedDecimal(lines.Cast<oSales>().Sum(l => l.amount).ToString());
            n.fieldName = NotesFieldName;
            n.dateSaved = DateTime.Now;
            n.userIdSaved = ((oUser)Session["user"]).recId;
            n.isActive = true;
            xData.SaveTyped("recId", typeof(oNote), n, "pal_");
            returnFlag = true;
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
        return returnFlag;
    }

    /// <summary>Running balances of the contact's account lines, in date order.</summary>
    private void UpdateRunningTotals(string surfaceItemId)
    {
        decimal balance = 0;
        foreach (oSales line in xSales.AccountLines(int.Parse(surfaceItemId)))
        {
            balance += line.amount;
            if (line.runningBal != balance)
            {
                line.runningBal = balance;
                xData.UpdateTyped("recId", line.recId.ToString(), typeof(oSales), line, "pal_");
            }
        }
    }

    /// <summary>
    /// Takes the entries of key out of a line's allocatedReference ("id" or "id:amount", comma separated) and returns the
    /// amounts they held.
    /// </summary>
    private static decimal TakeReference(oSales line, string key)
    {
        decimal taken = 0;
        List<string> kept = new List<string>();
        foreach (string entry in line.allocatedReference.Split(','))
        {
            string[] part = entry.Split(':');
            decimal amount = 0;
            if (part[0] == key)
            {
                if (part.Length > 1 && decimal.TryParse(part[1], out amount))
                    taken += amount;
            }
            else if (entry != "" && entry != "0")
                kept.Add(entry);
        }
        line.allocatedReference = string.Join(",", kept);
        return taken;
    }

    /// <summary>Undoes what a receipt or credit note allocated: its amounts come off the lines it names, and it is left unallocated.</summary>
    private void UnAllocate(string itemType, string numberField, int number, int surfaceItemId)
    {
        foreach (oSales doc in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,surfaceItemId," + numberField, itemType + "," + surfaceItemId + "," + number, "", "pal_", false))
        {
            foreach (string id in doc.allocatedReference.Split(',').Where(id => id != "" && id != "0" && id != doc.recId.ToString()).Distinct())
                foreach (oSales line in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "recId", id, "", "pal_", false))
                {
                    line.allocated -= TakeReference(line, doc.recId.ToString());
                    xData.UpdateTyped("recId", line.recId.ToString(), typeof(oSales), line, "pal_");
                }
            doc.allocated = 0;
            doc.allocatedReference = "";
            xData.UpdateTyped("recId", doc.recId.ToString(), typeof(oSales), doc, "pal_");
        }
    }

    private void UnAllocateReceipt(int receiptNo, int surfaceItemId)
    {
        UnAllocate("PM", "receiptNo", receiptNo, surfaceItemId);
    }

    private void UnAllocateCreditNote(int invoiceNo, int surfaceItemId)
    {
        UnAllocate("CN", "invoiceNo", invoiceNo, surfaceItemId);
    }

    /// <summary>Takes the receipts and credit notes off an invoice's lines, for it to be allocated again.</summary>
    private void RemoveInvoiceReceipts(int invoiceNo, int surfaceItemId)
    {
        foreach (oSales line in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,surfaceItemId,invoiceNo", "TI," + surfaceItemId + "," + invoiceNo, "", "pal_", false))
        {
            foreach (string entry in line.allocatedReference.Split(','))
            {
                string[] part = entry.Split(':');
                decimal amount = 0;
                if (part.Length > 1 && decimal.TryParse(part[1], out amount))
                    foreach (oSales doc in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "recId", part[0], "", "pal_", false))
                    {
                        TakeReference(doc, line.recId.ToString());
                        doc.allocated -= amount;
                        xData.UpdateTyped("recId", doc.recId.ToString(), typeof(oSales), doc, "pal_");
                    }
            }
            line.allocated = 0;
            line.allocatedReference = "";
            xData.UpdateTyped("recId", line.recId.ToString(), typeof(oSales), line, "pal_");
        }
    }
    #endregion

    #region Events
    /// <summary>The contact or the transaction type changed: the form is set up for them.</summary>
    protected void ddTransactionType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            ToggleTransactionType(ddTransactionType.SelectedValue, SelectedContactId());
            BindSalesData();
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Opens the transaction form empty, with no receipt staged for editing or allocation.</summary>
    protected void btnNewTransaction_Click(object sender, EventArgs e)
    {
        try
        {
            Session["transactionLines"] = null;
            Session["AllocPayment"] = null;
            Session["EditReceipt"] = null;
            rcbSalesContacts.Enabled = true;
            pnlResultBilling.Visible = false;
            txtPaymentAmount.Value = "";
            txtReference.Value = "";
            txtExtraNote.Text = "";
            txtTransactionDate.Value = DateTime.Now.ToString("dd/MM/yyyy");
            ToggleTransactionType(ddTransactionType.SelectedValue, SelectedContactId());
            BindTransactionLines();
            OpenTransaction();
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    private void OpenTransaction()
    {
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myinvoiceModal", "$('#modTransaction').modal();", true);
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "invoicePicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
    }

    /// <summary>
    /// A listed receipt (or credit note) in the transaction form: "Edit" stages it to be posted again (Session EditReceipt),
    /// "Allocate" stages what it has not allocated yet to be allocated (Session AllocPayment).
    /// </summary>
    protected void lnkReceipt_Click(object sender, EventArgs e)
    {
        try
        {
            LinkButton lnk = (LinkButton)sender;
            foreach (oSales sale in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "recId", lnk.CommandArgument, "", "pal_", false))
            {
                Session["transactionLines"] = null;
                Session["AllocPayment"] = null;
                Session["EditReceipt"] = null;
                Session[lnk.CommandName == "Allocate" ? "AllocPayment" : "EditReceipt"] = sale;
                rcbSalesContacts.Enabled = true;
                rcbSalesContacts.SelectedValue = sale.surfaceItemId.ToString();
                ToggleTransactionType(sale.itemType, sale.surfaceItemId.ToString());
                txtTransactionDate.Value = sale.dateOfService.ToString("dd/MM/yyyy");
                txtPaymentAmount.Value = utils.returnFormattedDecimal((Math.Abs(sale.amount) - (lnk.CommandName == "Allocate" ? sale.allocated : 0)).ToString(), false);
                txtReference.Value = sale.reference;
                if (ddPaymentMethod.Items.FindByValue(sale.itemCode) != null)
                    ddPaymentMethod.SelectedValue = sale.itemCode;
                pnlResultBilling.Visible = false;
                BindTransactionLines();
                OpenTransaction();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>A listed quote: "Accept", "Invoice" (accept and make the invoice) or "Decline".</summary>
    protected void lnkQuote_Click(object sender, EventArgs e)
    {
        try
        {
            LinkButton lnk = (LinkButton)sender;
            foreach (oSales quote in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "recId", lnk.CommandArgument, "", "pal_", false))
            {
                if (lnk.CommandName == "Invoice")
                    AcceptQuoteAndInvoice(quote.invoiceNo, quote.surfaceItemId);
                else if (lnk.CommandName == "Decline")
                    DeclineQuote(quote.invoiceNo, quote.surfaceItemId);
                else
                    AcceptQuote(quote.invoiceNo, quote.surfaceItemId);
                BindSalesData();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>A listed document to send: it is kept in ViewState["SendSale"] and the send form is filled for its contact.</summary>
    protected void lnkSendDocument_Click(object sender, EventArgs e)
    {
        try
        {
            foreach (oSales sale in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "recId", ((LinkButton)sender).CommandArgument, "", "pal_", false))
            {
                ViewState["SendSale"] = sale;
                oSales contact = xSales.SetSalesContact(sale.surfaceItemId) ?? sale;
                ListItem type = ddTransactionType.Items.FindByValue(sale.itemType);
                txtField1.Text = (type != null ? type.Text : sale.itemType) + " " + (sale.itemType == "PM" ? sale.receiptNo : sale.invoiceNo);
                txtField2.Value = contact.email;
                txtField3.Value = contact.emailCC;
                txtField4.Value = "";
                pnlSendDocumentResult.Visible = false;
                upSendDocument.Update();
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "mySendDocumentModal", "$('#modSendDocument').modal();", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region Add new item and contact
    private void LoadAddNewItemControl()
    {
        if (plcAddNewItem.Controls.Count > 0)
            return;
        Control item = LoadControl("~/controls/module/salesItem.ascx");
        item.ID = "ucAddNewItem";
        plcAddNewItem.Controls.Add(item);
    }

    /// <summary>
    /// The new-contact form: the surface engine's form of the contact surface, its generated control
    /// ~/controls/surface/{surface name}_form.ascx (written from the SurfaceApp module's template when missing), given the
    /// surface as its SurfaceApp. A save in it bubbles "ReloadContacts" up to this screen (OnBubbleEvent).
    /// </summary>
    private ISurfaceBase NewContactForm()
    {
        if (plcAddNewContact.Controls.Count > 0)
            return (ISurfaceBase)plcAddNewContact.Controls[0];
        oSurface surface = xSales.ContactSurface();
        if (surface == null)
            return null;
        foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", ((int)pNums.Module.SurfaceApp).ToString(), "", "pal_", false))
            surfaceHandler.BuildSurfaceAppTemplate(surface, "~/controls/" + module.control, ISurfaceBase.surfacePath, false);
        ISurfaceBase form = (ISurfaceBase)LoadControl(ISurfaceBase.surfacePath + surface.name + "_form.ascx");
        form.SurfaceApp = surface;
        form.ID = "ucAddNewContact";
        plcAddNewContact.Controls.Add(form);
        return form;
    }

    /// <summary>Opens the new-contact form on a new contact.</summary>
    private void LoadAddNewContactControl()
    {
        ISurfaceBase form = NewContactForm();
        if (form != null)
            form.ReloadControl(new oSurfaceItem { surfaceId = form.SurfaceApp.recId }, true, false, false);
    }
    #endregion
}
