/*
 * Handles the sales control's buttons for emailing a sales document and adding transaction lines
 * for the selected contact. btnSendDocument_Click reads the sale stored under
 * ViewState["SendSale"] and picks the document type and number from its item type. It then
 * validates the To, Cc and Bcc fields and hands everything to xSales.EmailSalesDocument. After a
 * successful send it marks the sale as emailed and rebinds. The item buttons read the contact from
 * rcbSalesContacts, require a positive id, and open or refresh jQuery modals through startup
 * scripts.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Reflection;

using framework_library;
using framework_business;

using Telerik.Web.UI;

public partial class controls_module_sales : ICanvasBase, IControlBase
{
    protected void btnSendDocument_Click(object sender, EventArgs e)
    {
        try
        {
            if (!framework_library.utils.verifySession("user"))
            {
                Response.Redirect("/home", false);
                return;
            }

            int _uid = ((oUser)Session["user"]).recId;

            if (ViewState["SendSale"] == null) { Response.Redirect("/home", false); return; }
            oSales _sale = (oSales)ViewState["SendSale"];

            var _docNo = "";
            var _docType = pNums.DocumentType.Invoice;

            // Payments use the receipt number, while invoices, quotes, credit notes and any
            // unknown code use the invoice number; an unknown code is also sent as an invoice.
            switch (_sale.itemType)
            {
                case "TI":
                    _docType = pNums.DocumentType.Invoice;
                    _docNo = _sale.invoiceNo.ToString();
                    break;
                case "PM":
                    _docType = pNums.DocumentType.Receipt;
                    _docNo = _sale.receiptNo.ToString();
                    break;
                case "QT":
                    _docType = pNums.DocumentType.Quote;
                    _docNo = _sale.invoiceNo.ToString();
                    break;
                case "CN":
                    _docType = pNums.DocumentType.CreditNote;
                    _docNo = _sale.invoiceNo.ToString();
                    break;
                default:
                    _docType = pNums.DocumentType.Invoice;
                    _docNo = _sale.invoiceNo.ToString();
                    break;
            }
            
           

            // Only the date part is passed, so the time of day is dropped.
            DateTime _dt = DateTime.Now.Date;

            string _subject = txtField1.Text;
            string _to = "";
            string _cc = "";
            string _bcc = "";
            string _body = edEmailBody.Content;

            string _errNote = "";
            foreach (string email1 in txtField2.Value.Split(';'))
            {
                if (email1.Trim() == string.Empty) { continue; }

                if (!utils.validateEmail(email1))
                {
                    _errNote = "Invalid email: To. ";
                    break;
                }
                else
                {
                    if (_to == string.Empty) { _to = email1; }
                    else { _to = _to + ";" + email1; }
                }
            }
            // The Cc and Bcc checks still run after a To error, so the notes add up (for example
            // "Invalid email: To. Invalid email: Bcc. ") and every bad field is reported at once.
            foreach (string email2 in txtField3.Value.Split(';'))
            {
                if (email2.Trim() == string.Empty) { continue; }

                if (!utils.validateEmail(email2))
                {
                    _errNote = _errNote + "Invalid email: Cc. ";
                    break;

                }
                else
                {
                    if (_cc == string.Empty) { _cc = email2; }
                    else { _cc = _cc + ";" + email2; }
                }
            }



            foreach (string email3 in txtField4.Value.Split(';'))
            {
                if (email3.Trim() == string.Empty) { continue; }

                if (!utils.validateEmail(email3))
                {
                    _errNote = _errNote + "Invalid email: Bcc. ";
                    break;
                }
                else
                {
                    if (_bcc == string.Empty) { _bcc = email3; }
                    else { _bcc = _bcc + ";" + email3; }
                }
            }

            // Any note stops the handler before the view state entry is removed and before
            // anything is mailed.
            if (_errNote != string.Empty)
            {
                pnlSendDocumentResult.Visible = true;
                lblSendDocumentResult.Text = _errNote;
                return;
            }

            // The entry is removed only once the addresses passed, so a refused send can be corrected
            // and sent again, and a second click after the send finds nothing and goes home.
            ViewState.Remove("SendSale");


            oSetup _setup = handler.ReturnSetup(false);
         
            // The sender address and display name come from the setup record, and the site address
            // comes from the WebAddy app setting.
            if (xSales.EmailSalesDocument(_sale, _setup.communicationEmail, _subject, _to, _cc, _bcc, _body, ConfigurationManager.AppSettings["WebAddy"], _uid, _dt, null, null, _docType, _docNo, _setup.sendingEmailName, NotesFieldName))
            {
                pnlSendDocumentResult.Visible = true;
                lblSendDocumentResult.Text = "Email to Sales Holder: Successful.";

                // The emailed flag is stored on the record, and the sales data is rebound only
                // when that update reports success; a failed update leaves the mail sent but the
                // display unchanged.
                _sale.emailSent = true;
                if (xData.UpdateTyped("recId", _sale.recId.ToString(), typeof(oSales), _sale, "pal_", false)) { BindSalesData(); }
            }
            else
            {
                pnlSendDocumentResult.Visible = true;
                lblSendDocumentResult.Text = "Email sending failed.";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnAddItems_Click(object sender, EventArgs e)
    {
        // Check for a selected contact and if found, open the item modal
        var _salesContactId = "";
        // TryParse leaves the id at zero for a missing or non-numeric value, so both cases end in
        // the "Please select a Contact." message.
        if (rcbSalesContacts.SelectedItem != null) { _salesContactId = rcbSalesContacts.SelectedItem.Value; }

        int _id = 0;
        int.TryParse(_salesContactId, out _id);

        if (_id <= 0)
        {
            lblResultBilling.Text = "Please select a Contact.";
            pnlResultBilling.Visible = true;
            return;
        }

        ClearPostings(_id.ToString());

        // Three startup scripts run once the response loads: one opens the item modal, one sets up
        // date pickers in dd/mm/yyyy form, and one calls setLoadOptions only if the page defines
        // it.
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myItemModal", "$('#modItem').modal();", true);
        ScriptManager.RegisterStartupScript(Page, Page.GetType(), "billingPicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "setLoadOptions", "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);

    }

    protected void btnAddItem_Click(object sender, EventArgs e)
    {
        try
        {
            // Add selected items then update the invoice lines panel.
            var _salesContactId = "";
            if (rcbSalesContacts.SelectedItem != null) { _salesContactId = rcbSalesContacts.SelectedItem.Value; }

            int _id = 0;
            int.TryParse(_salesContactId, out _id);

            if (_id <= 0)
            {
                lblResultItem.Text = "Please select a Contact.";
                pnlResultItem.Visible = true;
                return;
            }

            // The new line is posted against the contact's sales record returned by
            // SetSalesContact.
            oSales _contact = xSales.SetSalesContact(_id);
            
            // Only a posted line refreshes the lines panel, clears postings for the same contact
            // and moves focus back to the billing code for the next entry; otherwise nothing more
            // happens here.
            if (PostTransactionLine(_contact))
            {
                BindTransactionLines();
                upTransaction.Update();
                ClearPostings(_id.ToString());
                txtBillingCode.Focus();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #region Support methods
    protected void btnNewItem_Click(object sender, EventArgs e)
    {
        try
        {
            // While this session flag is set, Page_Load loads the add-new controls again on every
            // postback, so the dynamically added control keeps firing its own events.
            Session["AddItemLoaded"] = "true";
            LoadAddNewItemControl();
            // The update panel is refreshed in this partial postback so the newly loaded control
            // is rendered before the modal script opens it.
            upAddNewItem.Update();

            ScriptManager.RegisterStartupScript(Page, Page.GetType(), "myAddNewItemModal", "$('#modAddNewItem').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodInfo.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
