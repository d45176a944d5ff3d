/*
 * Posts customer account receipts and credit notes on the sales page and allocates them against
 * invoice lines. It also edits single sales lines and sets the status of quotes. PostReceiptLine
 * builds or reloads a negative-amount line from the form and session state, then saves it together
 * with an account-transaction note. It then walks the invoice or billing repeater, marking
 * outstanding amounts as allocated on both sides, and splits any unallocated remainder off into a
 * new line. Each invoice line records "lineRecId:amount" pairs in allocatedReference, while the
 * receipt or credit note keeps a comma list of the invoice line recIds it paid. Every method
 * catches exceptions, logs them and redirects to the error page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Reflection;
using System.Data.OleDb;
using Telerik.Web.UI;

using framework_business;
using framework_library;

public partial class controls_module_sales : ICanvasBase, IControlBase
{
    // Only for Accounts (Payment and Credit Note)
    private bool PostReceiptLine(bool isDraft, oSales acc, string type)
    {
        // Returns true only when a line with a recId above 0 reached the allocation step. It stays
        // false when acc is null, when the allocation check fails, or when an exception is caught.
        var returnFlag = false;

        //set to something so that it is not null
        var paymentUpdateNote = new oNote();
        // recId 0 here means no note was created in this call. The caption update at the end runs
        // only after this is replaced by a saved note, so a line taken from the "AllocPayment"
        // session never gets its caption updated.
        paymentUpdateNote.recId = 0;

        try
        {
            oSetup setup = handler.ReturnSetup();

            if (acc != null)
            {
                // Filled only for credit notes, as the VAT-inclusive outstanding total of the
                // billing rows.
                decimal runningBalanceTotal = 0;
                decimal balanceAllocatedSofar = 0;

                bool readyForAction = true;

                // Credit notes and "AC" skip the check that the allocations entered do not exceed
                // the typed payment amount.
                if (type != "CN" && type != "AC")
                {
                    // PopulateAllocatedSoFarTotal fills the sum by reference. The check runs only
                    // when that sum is above 0, so posting with no allocations is never blocked
                    // here.
                    PopulateAllocatedSoFarTotal(ref balanceAllocatedSofar);
                    if (balanceAllocatedSofar > 0)
                    {
                        decimal paymentAmount = 0;
                        decimal.TryParse(this.txtPaymentAmount.Value, out paymentAmount);

                        // Example: a payment of 200 with 250 allocated stops here with a message
                        // and nothing is saved, while equal amounts pass. An unparsable payment
                        // counts as 0, so any positive allocation blocks it.
                        if (balanceAllocatedSofar > paymentAmount)
                        {
                            readyForAction = false;

                            this.pnlResultBilling.Visible = true;
                            this.lblResultBilling.Text = "You have allocated more than the total receipt amount, please adjust your allocations?";
                        }
                    }
                }

                if (readyForAction)
                {
                    oSales newAcc = new oSales();
                    // A pending "AllocPayment" line is an already saved receipt or credit note
                    // awaiting allocation. It is not rebuilt or saved again, and ViewState["num"]
                    // gets its receipt number for PM, or its invoice number otherwise.
                    if (utils.verifySession("AllocPayment"))
                    {
                        newAcc = (oSales)Session["AllocPayment"];

                        if (newAcc.itemType == "PM")
                            ViewState["num"] = newAcc.receiptNo;
                        else
                            ViewState["num"] = newAcc.invoiceNo;
                    }
                    else
                    {
                        // Editing reuses the line held in "EditReceipt". A new entry starts as a
                        // clone of acc.
                        if (Session["EditReceipt"] != null)
                            newAcc = (oSales)Session["EditReceipt"];
                        else
                            newAcc = (oSales)utils.CloneObject(acc);

                        // Without a payment method nothing is built or saved on this path. The
                        // message is shown and execution still continues to the recId check below.
                        if (ddPaymentMethod.SelectedValue != null && ddPaymentMethod.SelectedValue != string.Empty)
                        {
                            newAcc.reference = this.txtReference.Value;
                            string subject = string.Empty;
                            if (type == "CN")
                            {
                                newAcc.itemCode = "CN";
                                newAcc.itemDescription = "Credit Note";
                                newAcc.itemType = "CN";

                                // Only a new credit note takes a fresh number; an edited one keeps
                                // its invoiceNo.
                                if (newAcc.recId == 0)
                                    newAcc.invoiceNo = xData.GetInvoiceNoSales("CN");


                                ViewState["num"] = newAcc.invoiceNo;

                                // get oustanding amount
                                foreach (RepeaterItem row in rptBillingAccounts.Items)
                                {
                                    // Rows without an lblAmount label add nothing to the total.
                                    var lblAmount = row.FindControl("lblAmount") as Label;
                                    if (lblAmount != null)
                                    {
                                        var hfAllocated = row.FindControl("hfAllocated") as HiddenField;

                                        decimal hfAmount = 0;
                                        // hfAllocated is expected on every row that has lblAmount.
                                        // Text that fails to parse counts as 0.
                                        decimal.TryParse(hfAllocated.Value, out hfAmount);

                                        decimal rowAmount = 0;
                                        decimal.TryParse(lblAmount.Text, out rowAmount);

                                        if (setup.vatRegistered)
                                        {
                                            if (setup.vatRate > 0)
                                            {
                                                // VAT is added to the label amount of each row.
                                                // Example: 100 at 15% becomes 115, and with 15
                                                // already allocated the row adds 100 to the total.
                                                rowAmount += ((rowAmount / 100) * setup.vatRate);
                                            }
                                        }

                                        runningBalanceTotal += (rowAmount - hfAmount);
                                    }
                                }

                                // The credit note is stored negative, so an outstanding total of
                                // 100 gives an amount of -100.
                                newAcc.amount = runningBalanceTotal * -1;

                                if (setup.vatRegistered && setup.vatRate > 0)
                                    newAcc.vatRate = setup.vatRate;
                                else
                                    newAcc.vatRate = 0;

                                subject = "A credit note was passed to the value of R " + utils.returnFormattedDecimal(newAcc.amount.ToString());
                            }
                            else // Payment
                            {
                                decimal paymentAmount = 0;
                                decimal.TryParse(this.txtPaymentAmount.Value, out paymentAmount);
                                // The typed amount is written back formatted; an unparsable entry
                                // becomes 0.
                                this.txtPaymentAmount.Value = utils.returnFormattedDecimal(Convert.ToString(paymentAmount));

                                newAcc.itemCode = ddPaymentMethod.SelectedValue;
                                subject = "A payment was receipted to the value of R " + utils.returnFormattedDecimal((paymentAmount * -1).ToString());
                                newAcc.itemDescription = "Receipt - " + ddPaymentMethod.SelectedItem.Text;
                                newAcc.itemType = "PM";
                                newAcc.vatRate = 0;

                                // Payments are stored negative like credit notes, so 200 received
                                // becomes -200.
                                newAcc.amount = paymentAmount * -1;

                                // Only a new receipt draws a receipt number; an edited receipt
                                // keeps its own.
                                if (newAcc.recId == 0)
                                    newAcc.receiptNo = xData.GetNextRecNoSales();

                                ViewState["num"] = newAcc.receiptNo;
                            }

                            newAcc.qty = 1; //only one row for account transaction - running balance added later

                            newAcc.dateOfService = utils.formatStringToDate(this.txtTransactionDate.Value);

                            // The date field carries only a date, so the current time of day is
                            // added. Lines posted on the same date then sort by capture time in
                            // queries ordered by dateOfService.
                            TimeSpan _ts = new TimeSpan(DateTime.Now.Hour,
                                                        DateTime.Now.Minute,
                                                        DateTime.Now.Second);
                            newAcc.dateOfService += _ts;
                            newAcc.dateOfCapture = DateTime.Now;

                            newAcc.isVisible = true;

                            // Adds this line's negative amount to the balance carried on the
                            // source line, e.g. 500 + (-200) = 300.
                            newAcc.runningBal = newAcc.runningBal + newAcc.amount;

                            // The sequence is drawn for the transaction date and contact. The
                            // allocation lookups below order lines by dateOfService, then
                            // sequence.
                            newAcc.sequence = xData.GetNextSequence(utils.formatStringToDate(this.txtTransactionDate.Value), newAcc.surfaceItemId);

                            newAcc.isDraft = isDraft;

                            // A new line is inserted and gets its recId back. An existing line
                            // first has its earlier allocations undone, so they can be applied
                            // again from the current form.
                            if (newAcc.recId == 0)
                                newAcc.recId = xData.SaveTyped("recId", typeof(oSales), newAcc, "pal_");
                            else
                            {
                                if (newAcc.itemType == "PM")
                                    this.UnAllocateReceipt(newAcc.receiptNo, newAcc.surfaceItemId);
                                else if (newAcc.itemType == "CN")
                                    this.UnAllocateCreditNote(newAcc.invoiceNo, newAcc.surfaceItemId);

                                //update the text before allocation - exceptions are Payments and Credit Notes to which nothings gets allocated for this moment
                                newAcc.allocatedReference = "";
                                // Resetting both allocation fields matches the undone allocations,
                                // and the loops below rebuild them.
                                newAcc.allocated = 0;

                                xData.UpdateTyped("recId", newAcc.recId.ToString(), typeof(oSales), newAcc, "pal_");

                                // Clearing "EditReceipt" ends the edit, so the next post creates a
                                // new line.
                                Session["EditReceipt"] = null;
                            }

                            //Create note
                            oNote n = new oNote();
                            n.moduleId = (int)pNums.Module.Sales;
                            n.typeId = (int)pNums.NoteType.AccountTransaction;
                            // The note is tied to the account through the surfaceItemId of acc.
                            n.entityId = acc.surfaceItemId;
                            // The title is the line description before allocation. The caption
                            // update at the end strips this text back out of the grown
                            // description.
                            n.title = newAcc.itemDescription;
                            n.caption = subject;

                            n.dateSaved = DateTime.Now;
                            n.userIdSaved = ((oUser)Session["user"]).recId;
                            n.isActive = true;
                            n.recId = xData.SaveTyped("recId", typeof(oNote), n, "pal_");

                            // Keeping the saved note lets the end of the method append the
                            // allocated items to its caption.
                            paymentUpdateNote = n;
                        }
                        else
                        {
                            this.pnlResultBilling.Visible = true;
                            this.lblResultBilling.Text = "Please provide a payment method";
                        }
                    }

                    // Allocation runs for any line that has a recId, including a line taken from
                    // the "AllocPayment" session.
                    if (newAcc.recId > 0)
                    {
                        bool isLineSaved = false;
                        decimal payment = 0;

                        // payment holds what the line still has to allocate. Item types other than
                        // PM and CN leave it at 0 and isLineSaved false, so only the final update
                        // runs for them.
                        payment = 0;

                        switch (newAcc.itemType)
                        {
                            case "PM":
                                // The text of txtExtraNote is stored under the receipt number
                                // before allocating.
                                this.SaveExtraNote((int)pNums.DocumentType.Receipt, newAcc.receiptNo);
                                // payment starts at what the receipt has not allocated yet and each
                                // allocation is taken off it. A leftover above 0 can then trigger
                                // the split below.
                                payment = Math.Abs(newAcc.amount) - newAcc.allocated;

                                foreach (RepeaterItem row in rptInvoiceLines.Items)
                                {
                                    // Rows without hfInvoice are skipped.
                                    var hfInvoice = row.FindControl("hfInvoice") as HiddenField;

                                    if (hfInvoice != null)
                                    {
                                        var txbAllocateAmount = row.FindControl("txbAllocateAmount") as TextBox;

                                        int invoiceNo = 0;
                                        int.TryParse(hfInvoice.Value, out invoiceNo);

                                        decimal allocateAmount = 0;
                                        decimal.TryParse(txbAllocateAmount.Text, out allocateAmount);

                                        // Rows where either value fails to parse or is not above 0
                                        // are ignored.
                                        if (allocateAmount > 0 && invoiceNo > 0)
                                        {
                                            // payment drops by the full typed amount before the
                                            // lookup, even if the invoice lines absorb less than
                                            // that.
                                            payment -= allocateAmount;

                                            // Visits the "TI" lines with this invoice number,
                                            // oldest first. Example: allocating 150 to lines with
                                            // 100 and 80 outstanding closes the first line with
                                            // pair "R:100", where R is this line's recId. The
                                            // remaining 50 goes to the second line as "R:50".
                                            foreach (oSales acc2 in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,invoiceNo", "TI," + invoiceNo.ToString(), "dateOfService,sequence", "pal_"))
                                            {
                                                // An allocation used up leaves the later lines of the invoice as they are.
                                                if (allocateAmount == 0)
                                                    break;

                                                //get outstanding
                                                decimal indOutstanding = acc2.amount - acc2.allocated;

                                                // Exact match: the invoice line becomes fully
                                                // allocated and the whole allocation is used.
                                                if (indOutstanding == allocateAmount)
                                                {
                                                    acc2.allocated = acc2.amount;
                                                    // An empty or "0" reference is started fresh;
                                                    // otherwise another "recId:amount" pair is appended
                                                    // after a comma.
                                                    if (acc2.allocatedReference == string.Empty || acc2.allocatedReference == "0")
                                                        acc2.allocatedReference = newAcc.recId + ":" + Convert.ToString(indOutstanding);
                                                    else
                                                        acc2.allocatedReference += "," + newAcc.recId + ":" + Convert.ToString(indOutstanding);

                                                    // newAcc's totals change only after the invoice line
                                                    // is saved. If UpdateTyped fails, allocateAmount is
                                                    // kept and the next line of the invoice is tried.
                                                    if (xData.UpdateTyped("recId", acc2.recId.ToString(), typeof(oSales), acc2, "pal_"))
                                                    {
                                                        if (newAcc.allocatedReference == string.Empty || newAcc.allocatedReference == "0")
                                                        {
                                                            newAcc.allocatedReference = acc2.recId.ToString();
                                                            newAcc.allocated += indOutstanding;
                                                        }
                                                        else
                                                        {
                                                            newAcc.allocatedReference += "," + acc2.recId.ToString();
                                                            newAcc.allocated += indOutstanding;
                                                        }

                                                        // Setting this to zero stops the loop over the other
                                                        // lines of the same invoice, so each allocation is
                                                        // applied once. This happens only when the update
                                                        // succeeds.
                                                        allocateAmount = 0;
                                                    }
                                                }
                                                else if (indOutstanding > allocateAmount)
                                                {
                                                    //balancing row <invoice> - allocation
                                                    acc2.allocated += allocateAmount;
                                                    // Partial case: the line has more outstanding than
                                                    // the allocation, so it absorbs all of it and stays
                                                    // partly open.
                                                    if (acc2.allocatedReference == string.Empty || acc2.allocatedReference == "0")
                                                        acc2.allocatedReference = newAcc.recId + ":" + Convert.ToString(allocateAmount);
                                                    else
                                                        acc2.allocatedReference += "," + newAcc.recId + ":" + Convert.ToString(allocateAmount);

                                                    if (xData.UpdateTyped("recId", acc2.recId.ToString(), typeof(oSales), acc2, "pal_"))
                                                    {
                                                        if (newAcc.allocatedReference == string.Empty || newAcc.allocatedReference == "0")
                                                        {
                                                            newAcc.allocatedReference = acc2.recId.ToString();
                                                            newAcc.allocated += allocateAmount;
                                                        }
                                                        else
                                                        {
                                                            newAcc.allocatedReference += "," + acc2.recId.ToString();
                                                            newAcc.allocated += allocateAmount;
                                                        }

                                                        allocateAmount = 0;
                                                    }
                                                }
                                                else if (allocateAmount > indOutstanding)
                                                {
                                                    // Over-allocation: the line is closed with its
                                                    // outstanding amount and the rest moves on to the
                                                    // next line. A line with nothing outstanding also
                                                    // lands here and gets a ":0" pair.
                                                    acc2.allocated = acc2.amount;
                                                    if (acc2.allocatedReference == string.Empty || acc2.allocatedReference == "0")
                                                        acc2.allocatedReference = newAcc.recId + ":" + Convert.ToString(indOutstanding);
                                                    else
                                                        acc2.allocatedReference += "," + newAcc.recId + ":" + Convert.ToString(indOutstanding);

                                                    if (xData.UpdateTyped("recId", acc2.recId.ToString(), typeof(oSales), acc2, "pal_"))
                                                    {
                                                        if (newAcc.allocatedReference == string.Empty || newAcc.allocatedReference == "0")
                                                        {
                                                            newAcc.allocatedReference = acc2.recId.ToString();
                                                            newAcc.allocated += indOutstanding;
                                                        }
                                                        else
                                                        {
                                                            newAcc.allocatedReference += "," + acc2.recId.ToString();
                                                            newAcc.allocated += indOutstanding;
                                                        }
                                                        // Whatever is left after the invoice's last line is
                                                        // not carried anywhere else.
                                                        allocateAmount -= indOutstanding;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The loop stops early once the receipt has been used up by
                                    // the allocations.
                                    if (payment == 0)
                                        break;
                                }
                                // Set after the row loop whatever the outcome of the individual
                                // updates.
                                isLineSaved = true;
                                break;

                            case "CN":
                                // The extra note of a credit note is stored under its invoice
                                // number.
                                this.SaveExtraNote((int)pNums.DocumentType.CreditNote, newAcc.invoiceNo);
                                // For a credit note just built here, allocated is 0, so payment
                                // equals the full VAT-inclusive outstanding total.
                                payment = Math.Abs(newAcc.amount) - newAcc.allocated;

                                foreach (RepeaterItem row in rptBillingAccounts.Items)
                                {
                                    // Once payment has been used up, the remaining rows are passed
                                    // over.
                                    if (payment > 0)
                                    {
                                        var hfRecId = (HiddenField)row.FindControl("hfRecId");
                                        if (hfRecId != null)
                                        {
                                            // int.Parse throws on an empty or non-numeric value,
                                            // which ends in the catch and the error redirect.
                                            int creditedLineId = int.Parse(hfRecId.Value.ToString());
                                            // A line imported through "Related to" has recId 0 and names
                                            // the invoice line it credits in its allocatedReference.
                                            if (creditedLineId == 0)
                                                int.TryParse(((oSales)((System.Collections.IList)Session["transactionLines"])[row.ItemIndex]).allocatedReference, out creditedLineId);

                                            // A row with no stored line behind it is handled in the
                                            // else branch by adding its VAT-inclusive outstanding
                                            // amount straight onto the credit note.
                                            if (creditedLineId > 0)
                                            {
                                                // The lookup is by recId, naming the one credited
                                                // line. Its outstanding amount is settled against
                                                // payment in the same three cases used for receipts,
                                                // and its description is appended to the credit
                                                // note's.
                                                foreach (oSales RI in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "recId", creditedLineId.ToString(), "dateOfService,sequence", "pal_"))
                                                {
                                                    //get outstanding
                                                    decimal indOutstanding = RI.amount - RI.allocated;

                                                    if (indOutstanding == payment)
                                                    {
                                                        RI.allocated = RI.amount;
                                                        if (RI.allocatedReference == string.Empty || RI.allocatedReference == "0")
                                                            RI.allocatedReference = newAcc.recId + ":" + Convert.ToString(indOutstanding);
                                                        else
                                                            RI.allocatedReference += "," + newAcc.recId + ":" + Convert.ToString(indOutstanding);

                                                        if (xData.UpdateTyped("recId", RI.recId.ToString(), typeof(oSales), RI, "pal_"))
                                                        {
                                                            if (newAcc.allocatedReference == string.Empty || newAcc.allocatedReference == "0")
                                                            {
                                                                newAcc.allocatedReference = RI.recId.ToString();
                                                                newAcc.allocated += indOutstanding;
                                                            }
                                                            else
                                                            {
                                                                newAcc.allocatedReference += "," + RI.recId.ToString();
                                                                newAcc.allocated += indOutstanding;
                                                            }

                                                            // Example: "Credit Note" crediting a line described
                                                            // "Consultation" becomes "Credit Note-Consultation".
                                                            newAcc.itemDescription += "-" + RI.itemDescription;
                                                            payment = 0;
                                                        }
                                                    }
                                                    else if (indOutstanding > payment)
                                                    {
                                                        //balancing row <invoice> - allocation
                                                        RI.allocated += payment;
                                                        if (RI.allocatedReference == string.Empty || RI.allocatedReference == "0")
                                                            RI.allocatedReference = newAcc.recId + ":" + Convert.ToString(payment);
                                                        else
                                                            RI.allocatedReference += "," + newAcc.recId + ":" + Convert.ToString(payment);

                                                        if (xData.UpdateTyped("recId", RI.recId.ToString(), typeof(oSales), RI, "pal_"))
                                                        {
                                                            if (newAcc.allocatedReference == string.Empty || newAcc.allocatedReference == "0")
                                                            {
                                                                newAcc.allocatedReference = RI.recId.ToString();
                                                                newAcc.allocated += payment;
                                                            }
                                                            else
                                                            {
                                                                newAcc.allocatedReference += "," + RI.recId.ToString();
                                                                newAcc.allocated += payment;
                                                            }

                                                            newAcc.itemDescription += "-" + RI.itemDescription;

                                                            payment = 0;
                                                        }
                                                    }
                                                    else if (payment > indOutstanding)
                                                    {
                                                        RI.allocated = RI.amount;
                                                        if (RI.allocatedReference == string.Empty || RI.allocatedReference == "0")
                                                            RI.allocatedReference = newAcc.recId + ":" + Convert.ToString(indOutstanding);
                                                        else
                                                            RI.allocatedReference += "," + newAcc.recId + ":" + Convert.ToString(indOutstanding);

                                                        if (xData.UpdateTyped("recId", RI.recId.ToString(), typeof(oSales), RI, "pal_"))
                                                        {
                                                            if (newAcc.allocatedReference == string.Empty || newAcc.allocatedReference == "0")
                                                            {
                                                                newAcc.allocatedReference = RI.recId.ToString();
                                                                newAcc.allocated += indOutstanding;
                                                            }
                                                            else
                                                            {
                                                                newAcc.allocatedReference += "," + RI.recId.ToString();
                                                                newAcc.allocated += indOutstanding;
                                                            }

                                                            newAcc.itemDescription += "-" + RI.itemDescription;

                                                            payment -= indOutstanding;
                                                        }
                                                    }

                                                }

                                                // Set once a stored line id was looked up, whether
                                                // or not its update succeeded.
                                                isLineSaved = true;
                                            }
                                            else
                                            {
                                                // With no stored invoice line to name, the credit
                                                // note lists its own recId.
                                                if (newAcc.allocatedReference == string.Empty || newAcc.allocatedReference == "0")
                                                    newAcc.allocatedReference = newAcc.recId.ToString();
                                                else
                                                    newAcc.allocatedReference += "," + newAcc.recId.ToString();

                                                row.FindControl("lblItemCode");

                                                var lblItemDescription = row.FindControl("lblItemDescription") as Label;
                                                // The row's label text stands in for the description
                                                // of a stored line.
                                                if (lblItemDescription != null)
                                                    newAcc.itemDescription += "-" + lblItemDescription.Text;

                                                var lblAmount = row.FindControl("lblAmount") as Label;
                                                if (lblAmount != null)
                                                {
                                                    var hfAllocated = row.FindControl("hfAllocated") as HiddenField;

                                                    decimal hfAmount = 0;
                                                    decimal.TryParse(hfAllocated.Value, out hfAmount);

                                                    decimal rowAmount = 0;
                                                    decimal.TryParse(lblAmount.Text, out rowAmount);

                                                    if (setup.vatRegistered)
                                                    {
                                                        if (setup.vatRate > 0)
                                                        {
                                                            // Same VAT step as the total above. The row's
                                                            // VAT-inclusive outstanding amount is taken off
                                                            // payment and counted as allocated, so a credit note
                                                            // made only of such rows ends with payment at or
                                                            // near 0.
                                                            rowAmount += ((rowAmount / 100) * setup.vatRate);
                                                        }
                                                    }

                                                    payment -= (rowAmount - hfAmount);
                                                    newAcc.allocated += (rowAmount - hfAmount);
                                                }

                                                // Only a successful update marks the line as saved
                                                // here.
                                                if (xData.UpdateTyped("recId", newAcc.recId.ToString(), typeof(oSales), newAcc, "pal_"))
                                                    isLineSaved = true;
                                            }
                                        }

                                    }
                                }
                                break;
                        }

                        // decimal.Round rounds to a whole number with ties to even, so a remainder
                        // of 0.50 or less is not split off and the line's amount stays as it is.
                        if (decimal.Round(payment) > 0 && isLineSaved)
                        {
                            // The original line keeps only the allocated part. Example: a receipt
                            // of -500 with 300 allocated leaves payment at 200, so this line
                            // becomes -300 and the copy holds -200.
                            newAcc.amount = ((Math.Abs(newAcc.amount) - payment) * -1);

                            //additional Payment - Credit Note
                            if (xData.UpdateTyped("recId", newAcc.recId.ToString(), typeof(oSales), newAcc, "pal_"))
                            {
                                // The copy becomes a fresh, unallocated line with its own receipt
                                // or credit note number, open for later allocation.
                                oSales newAccCopy = (oSales)utils.CloneObject(newAcc);

                                newAccCopy.recId = 0;
                                newAccCopy.allocatedReference = "";
                                newAccCopy.amount = payment * -1;
                                newAccCopy.allocated = 0;

                                if (newAccCopy.itemType == "PM")
                                    newAccCopy.receiptNo = xData.GetNextRecNoSales();
                                else
                                    newAccCopy.invoiceNo = xData.GetInvoiceNoSales("CN");

                                // The new row follows the original line: the next sequence, and not yet
                                // e-mailed.
                                newAccCopy.sequence += 1;

                                newAccCopy.emailSent = false;
                                // The copy is inserted as a new row because its recId was reset to
                                // 0.
                                newAccCopy.recId = xData.SaveTyped("recId", typeof(oSales), newAccCopy, "pal_");

                                //new row here
                                oNote n = new oNote();
                                n.moduleId = (int)pNums.Module.Sales;
                                n.typeId = (int)pNums.NoteType.AccountTransaction;
                                n.entityId = acc.surfaceItemId;
                                // The title is the description after allocation, including any
                                // appended item descriptions.
                                n.title = newAcc.itemDescription;
                                // The caption names the split remainder held by the new row, in the
                                // wording of its document type.
                                n.caption = (newAccCopy.itemType == "CN" ? "A credit note was passed to the value of R " : "A payment was receipted to the value of R ") + utils.returnFormattedDecimal((newAccCopy.amount * -1).ToString());

                                n.dateSaved = DateTime.Now;
                                n.userIdSaved = ((oUser)Session["user"]).recId;
                                n.isActive = true;
                                n.recId = xData.SaveTyped("recId", typeof(oNote), n, "pal_");
                            }
                        }
                        else
                        {
                            // No split: the allocation fields are saved. For a line created in
                            // this call, the note's caption also gets the allocated items.
                            if (xData.UpdateTyped("recId", newAcc.recId.ToString(), typeof(oSales), newAcc, "pal_"))
                            {
                                if (paymentUpdateNote.recId > 0)
                                {
                                    // Replace strips the title, which is the description as first
                                    // saved, leaving only the appended parts. For example, "Credit
                                    // Note-Consultation" adds "<br/>Items -Consultation". A
                                    // receipt's description does not grow, so it adds just
                                    // "<br/>Items ".
                                    paymentUpdateNote.caption = paymentUpdateNote.caption + "<br/>Items " + newAcc.itemDescription.Replace(paymentUpdateNote.title, "");
                                    xData.UpdateTyped("recId", paymentUpdateNote.recId.ToString(), typeof(oNote), paymentUpdateNote, "pal_");
                                }
                                
                            }
                        }

                        // Success is reported once the final step ran, even if that update
                        // returned false. The "AllocPayment" session is then cleared so the next
                        // post builds a new line.
                        returnFlag = true;
                        utils.disposeSession("AllocPayment");
                    }
                }
            }
            else
            {
                // Redirect with false does not end the request, so execution falls through and
                // false is returned.
                Response.Redirect("/home", false);
            }
        }
        catch (Exception ex)
        {
            // Writes made before the exception stay in place; the method returns false.
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }

        return returnFlag;
    }

    /// <summary>
    /// Inserts or updates the one extra note kept for a document type and number, using the text of
    /// txtExtraNote. It returns true when the update or insert succeeds. Only the first match is
    /// used; with none, the empty object is inserted as a new note. An empty text box still saves
    /// an empty note.
    /// </summary>
    private bool SaveExtraNote(int docType, int number)
    {
        var returnFlag = false;

        var exNote = new oSalesExtraNote();
        try
        {
            foreach (object o in xData.GetTypedByCriteriaSpecific("recId", typeof(oSalesExtraNote), "type,number", docType + "," + number, "", "pal_"))
            {
                exNote = (oSalesExtraNote)o;
                break;
            }

            // Setting type and number matters for the insert case, where the object starts empty.
            exNote.number = number;
            exNote.type = docType;
            exNote.note = this.txtExtraNote.Text;
            exNote.dateSaved = DateTime.Now;

            if (exNote.recId > 0)
                returnFlag = xData.UpdateTyped("recId", exNote.recId.ToString(), typeof(oSalesExtraNote), exNote, "pal_");
            else
            {
                // Insert success is judged by the returned recId being above 0.
                exNote.recId = xData.SaveTyped("recId", typeof(oSalesExtraNote), exNote, "pal_");
                if (exNote.recId > 0)
                    returnFlag = true;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            // After the redirect the method still returns, with false.
            Response.Redirect("/error", false);
        }

        return returnFlag;
    }

    /// <summary>
    /// Fills the edit-line form from a stored line; the ref parameter is only read. The date is
    /// shown as dd/MM/yyyy without its time. unitFee is kept VAT-inclusive, so the shown unit price
    /// has VAT removed.
    /// </summary>
    private void PopulateEditLineValues(ref oSales _Sales)
    {
        try
        {
            this.pnlResultEditLine.Visible = false;

            this.txtEditLineDate.Value = _Sales.dateOfService.ToString("dd/MM/yyyy");
            this.txtEditLineCode.Text = _Sales.itemCode;

            rcbEditLineDescription.ClearSelection();
            // The description combo is selected only if an item with the line's itemCode exists;
            // otherwise it stays cleared.
            if (rcbEditLineDescription.Items.FindItemByValue(_Sales.itemCode) != null)
                rcbEditLineDescription.SelectedValue = _Sales.itemCode;

            this.txtEditDetails.Text = _Sales.itemDescription;
            this.txtEditLineQty.Text = utils.returnFormattedDecimal(Convert.ToString(_Sales.qty));

            decimal unitPrice = _Sales.unitFee;

            oSetup setup = handler.ReturnSetup();
            if (setup.vatRegistered)
            {
                if (setup.vatRate > 0)
                {
                    // Example: a stored 115 at 15% shows 100M / 115M × 115 = 100. Without VAT
                    // registration or a rate above 0, the stored fee is shown as it is.
                    unitPrice = (100M / (100M + setup.vatRate)) * _Sales.unitFee;
                }
            }

            this.txtEditLineUnitPrice.Text = utils.returnFormattedDecimal(Convert.ToString(unitPrice));

            // Runs after every field is filled, so it works from the values just set.
            CalculateAmountEditLine(false);
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Writes the edit form back into the line passed by reference but does not store it. It
    /// reverses the VAT step of PopulateEditLineValues and recomputes amount and runningBal.
    /// </summary>
    private void SaveEditLineValues(ref oSales _Sales)
    {
        try
        {
            oSetup setup = handler.ReturnSetup();

            var qty = 0M;
            decimal.TryParse(txtEditLineQty.Text, out qty);
            // A zero, negative or unparsable quantity becomes 1.
            if (qty > 0)
                _Sales.qty = qty;
            else
                _Sales.qty = 1;

            decimal unitFee = 0M;
            decimal.TryParse(this.txtEditLineUnitPrice.Text, out unitFee);

            if (setup.vatRegistered)
            {
                if (setup.vatRate > 0)
                {
                    // Example: 100 at 15% becomes 115, matching the value the form was filled
                    // from. An unparsable price becomes 0.
                    unitFee += ((unitFee / 100) * setup.vatRate);
                }
            }

            _Sales.unitFee = unitFee;

            _Sales.itemDescription = txtEditDetails.Text;
            _Sales.itemCode = txtEditLineCode.Text;

            _Sales.dateOfService = utils.formatStringToDate(this.txtEditLineDate.Value);
            TimeSpan _ts = new TimeSpan(DateTime.Now.Hour,
                                        DateTime.Now.Minute,
                                        DateTime.Now.Second);
            // Adds the current time of day to the date, as posting does, so same-day lines keep
            // their capture order.
            _Sales.dateOfService += _ts;

            // Copies the setup rate whenever the business is VAT registered, even when that rate
            // is 0.
            if (setup.vatRegistered)
                _Sales.vatRate = setup.vatRate;
            else
                _Sales.vatRate = 0;


            _Sales.dateOfCapture = DateTime.Now;

            //recalculate balances
            decimal lineAmt = 0;

            // The new amount is the quantity times the VAT-inclusive unit fee.
            lineAmt = (_Sales.qty * _Sales.unitFee);

            // runningBal shifts by the change in amount. Example: an old amount of 230 with a new
            // amount of 3 × 115 = 345 adds 115, while a new amount of 115 takes 115 off. An
            // unchanged amount leaves it as it is.
            if (lineAmt > _Sales.amount)
                _Sales.runningBal = _Sales.runningBal + (lineAmt - _Sales.amount);
            else if (lineAmt < _Sales.amount)
                _Sales.runningBal = _Sales.runningBal - (_Sales.amount - lineAmt);

            _Sales.amount = lineAmt;
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Marks every "QT" line of this quote and contact as accepted, stamping the date and current
    /// user. Each line is updated separately and the update results are not checked. With no
    /// matching lines nothing happens.
    /// </summary>
    private void AcceptQuote(int invoiceNo, int surfaceItemId)
    {
        try
        {
            foreach (oSales RI in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,surfaceItemId,invoiceNo", "QT," + surfaceItemId.ToString()
                                                                   + "," + invoiceNo.ToString(), "", "pal_"))
            {
                RI.statusId = (int)pNums.SalesSatus.Accepted;
                RI.updateDate = DateTime.Now;
                RI.updateUserId = ((oUser)Session["user"]).recId;

                xData.UpdateTyped("recId", RI.recId.ToString(), typeof(oSales), RI, "pal_");
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Accepts the quote lines as AcceptQuote does, then opens the invoice dialog prefilled from
    /// the quote.
    /// </summary>
    private void AcceptQuoteAndInvoice(int invoiceNo, int surfaceItemId)
    {
        try
        {
            oSales accRI = null;

            foreach (oSales RI in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,surfaceItemId,invoiceNo", "QT," + surfaceItemId.ToString()
                                                                   + "," + invoiceNo.ToString(), "", "pal_"))
            {
                // The first line found serves only to show the quote exists.
                if (accRI == null)
                    accRI = RI;

                RI.statusId = (int)pNums.SalesSatus.Accepted;
                RI.updateDate = DateTime.Now;
                RI.updateUserId = ((oUser)Session["user"]).recId;

                xData.UpdateTyped("recId", RI.recId.ToString(), typeof(oSales), RI, "pal_");
            }

            // The thrown exception is caught below, logged, and sent to the error page.
            if (accRI == null)
                throw new Exception("Quote with number " + invoiceNo + " could not be found.");
            else
            {
                this.rcbSalesContacts.ClearSelection();
                if (this.rcbSalesContacts.Items.FindItemByValue(surfaceItemId.ToString()) != null)
                    this.rcbSalesContacts.SelectedValue = surfaceItemId.ToString();

                // The user cannot change the contact in the dialog afterwards.
                this.rcbSalesContacts.Enabled = false;

                // BindSalesData and then ToggleTransactionType("TI") run before ddRelatedTo is
                // searched, so the quote number is looked up in the list as it stands after those
                // calls.
                this.BindSalesData();

                this.ToggleTransactionType("TI", surfaceItemId.ToString());

                if (this.ddRelatedTo.Items.FindByValue(invoiceNo.ToString()) != null)
                    this.ddRelatedTo.SelectedValue = invoiceNo.ToString();


                // The handler is called directly with null sender and arguments, so it must not
                // use them. It runs even when the quote number was not found in the list.
                ddRelatedTo_SelectedIndexChanged(null, null);

                // These startup scripts open #modTransaction and attach the dd/mm/yyyy date picker
                // once the page loads in the browser.
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myinvoiceModal", "$('#modTransaction').modal();", true);
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "invoicePicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Marks every "QT" line of this quote and contact as declined, stamping the date and current
    /// user. Update results are not checked, and no matching lines means no change.
    /// </summary>
    private void DeclineQuote(int invoiceNo, int surfaceItemId)
    {
        try
        {
            foreach (oSales RI in xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,surfaceItemId,invoiceNo", "QT," + surfaceItemId.ToString()
                                                                   + "," + invoiceNo.ToString(), "", "pal_"))
            {
                RI.statusId = (int)pNums.SalesSatus.Declined;
                RI.updateDate = DateTime.Now;
                RI.updateUserId = ((oUser)Session["user"]).recId;

                xData.UpdateTyped("recId", RI.recId.ToString(), typeof(oSales), RI, "pal_");
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex);
            Response.Redirect("/error", false);
        }
    }
}
