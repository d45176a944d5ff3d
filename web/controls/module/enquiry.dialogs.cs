/*
 * Handles the enquiry control's dialogs: saving an edited billing line, building or emailing a
 * statement, submitting and managing claims through the `mediswitch` field, posting modifiers and
 * switching the current account item. Handlers read form controls and session entries
 * ("accountEdit", "billingLines", "editIndex", "modList", "user"), persist through xData and
 * xDebtors, and then rebind repeaters and call Update on the matching update panel so partial
 * postbacks show the change. The claim dialog's nested repeaters load their own rows in
 * DataBinding handlers by calling Eval on the parent row. PreRender handlers then adjust button
 * visibility and hide repeated values after binding. Most handlers send exceptions to
 * exception.HandleException and redirect to "/error" with false, so Response.End is not called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Collections;
using framework_business;
using Telerik.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using framework_library;
using System.Reflection;
using System.Web.Security;
using System.Net.Mail;


public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    /// <summary>
    /// Saves the line open in the edit dialog. It takes the working copy from
    /// Session["accountEdit"] and copies the form values onto it through SaveEditLineValues. A
    /// stored line (recId above 0) is updated in the database. A line not yet stored is swapped
    /// into the session's billingLines list at Session["editIndex"]. With no current Account it
    /// redirects home. With no "accountEdit" in session nothing is saved and no message is shown.
    /// </summary>
    protected void btnSaveEdit_Click(object sender, EventArgs e)
    {
        // Starts empty so a missing "billingLines" session entry gives an empty rebuilt list
        // rather than a null reference.
        ArrayList billingLines = new ArrayList();
        try
        {
            if (Account != null)
            {
                oAccount account = Account;
                if (utils.verifySession("accountEdit"))
                {
                    oAccount editAccount = (oAccount)Session["accountEdit"];
                    SaveEditLineValues(ref editAccount);
                    // For modifier4 "0005" the code is added to Session["modList"] at most once.
                    // The StartsWith check also matches an entry stored as "0005;..." so a
                    // suffixed entry counts as present. Because qs is always empty here, only the
                    // bare code is ever added.
                    if (editAccount.modifier4 == "0005")
                    {
                        List<string> modList = new List<string>();
                        if (utils.verifySession("modList")) modList = (List<string>)Session["modList"];
                        string mod = "0005";
                        string qs = "";
                        if (!modList.Any(m => m.StartsWith(mod)))
                        {
                            if (qs.Length > 0) modList.Add(mod + ";" + qs);
                            else modList.Add(mod);
                        }
                        Session["modList"] = modList;
                    }
                    if (editAccount.recId > 0)
                    {
                        // UpdateTyped is keyed on recId with the "pal_" prefix. Its boolean result
                        // decides between refreshing the account view and showing the failure
                        // message.
                        if (xData.UpdateTyped("recId", editAccount.recId.ToString(), typeof(oAccount), editAccount, "pal_", false))
                        {
                            if (editAccount.modifier4 == "0005")
                            {
                                // Fetches the visible "TI" rows that share this line's
                                // surfaceItemId and invoiceNo, ordered by sequence, so
                                // ApplyModifier5toBillings can recompute them as one group before
                                // each is written back.
                                ArrayList associated = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,invoiceNo,procedureType,isVisible",
                                    editAccount.surfaceItemId + "," + editAccount.invoiceNo + ",TI,1", "sequence", "pal_", false);
                                ApplyModifier5toBillings(ref associated);
                                foreach (oAccount ass in associated)
                                {
                                    // Only the edited row's running balance moves, by the fetched
                                    // amount minus the edited amount. For example, a fetched
                                    // amount of 120 and an edited amount of 100 raise runningBal
                                    // by 20.
                                    if (ass.recId == editAccount.recId) ass.runningBal += ass.amount - editAccount.amount;
                                    xData.UpdateTyped("recId", ass.recId.ToString(), typeof(oAccount), ass, "pal_", false);
                                }
                            }
                            // The account view is rebound only when the main update reports
                            // success. A failed update leaves the grid as it was and reports the
                            // failure instead of the success message below.
                            PopulatePageFormValues(ref account);
                            BindAccountData(account);
                        }
                        else
                        {
                            pnlResultEditLine.Visible = true;
                            lblResultEditLine.Text = "The edit could not be saved.";
                            // Returning here skips writing editAccount back to session and skips
                            // the success message.
                            return;
                        }
                    }
                    else
                    {
                        if (utils.verifySession("billingLines")) billingLines = (ArrayList)Session["billingLines"];
                        if (utils.verifySession("editIndex"))
                        {
                            // Int32.Parse throws on a non-numeric index, which lands in the catch
                            // and redirects to "/error".
                            int index = Int32.Parse(Session["editIndex"].ToString());
                            int indexCount = 0;
                            ArrayList billingLinestemp = new ArrayList();
                            // Rebuilds the list in the same order and replaces only the entry at
                            // the edit index, marking it visible. With index 2 in a four-line
                            // list, the third entry is replaced. An index past the end leaves
                            // every entry unchanged.
                            foreach (oAccount temp in billingLines)
                            {
                                if (index == indexCount)
                                {
                                    editAccount.isVisible = true;
                                    billingLinestemp.Add(editAccount);
                                }
                                else billingLinestemp.Add(temp);
                                indexCount++;
                            }
                            Session["billingLines"] = billingLinestemp;
                            BindBillingLines();
                            upBilling.Update();
                        }
                    }
                    // Both successful branches store the edited copy back, so reopening the dialog
                    // starts from the saved values.
                    Session["accountEdit"] = editAccount;
                    pnlResultEditLine.Visible = true;
                    lblResultEditLine.Text = "The edit has been applied successfully.";
                }
            }
            else Response.Redirect("/home", false);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Recalculates the edited line's amount when the minutes change. This handler passes false to
    /// CalculateAmountEditLine, while the service-site handler passes true.
    /// </summary>
    protected void txtEditLineModMinutes_TextChanged(object sender, EventArgs e)
    {
        CalculateAmountEditLine(false);
    }
    /// <summary>
    /// The external-cause field is shown and required only when a selected code's oMedicalICD10 row
    /// has isExternal set. It is reset and cleared first, so deselecting such a code hides it
    /// again.
    /// </summary>
    protected void ddEditLineICD10_SelectedIndexChanged(object sender, EventArgs e)
    {
        divEditLineExternalCause.Visible = false;
        reqtxtEditLineExternalCause.Enabled = false;
        txtEditLineExternalCause.Text = "";
        foreach (ListItem li in ddEditLineICD10.Items)
        {
            if (li.Selected)
            {
                ArrayList icd = xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalICD10), "icdCode", li.Value, "", "pal_", false);
                if (icd.Count > 0)
                    foreach (oMedicalICD10 item in icd)
                    {
                        if (item.isExternal)
                        {
                            divEditLineExternalCause.Visible = true;
                            reqtxtEditLineExternalCause.Enabled = true;
                            txtEditLineExternalCause.Focus();
                            // The break only leaves the inner loop over lookup rows; the outer
                            // loop still checks the remaining list items, which can only set the
                            // same flags again.
                            break;
                        }
                    }
            }
        }
        // Sends the changed visibility and validator state to the browser during the partial
        // postback.
        upEdit.Update();
    }
    protected void lstEditLineICD10_SelectedIndexChanged(object sender, EventArgs e)
    {
    }
    protected void ddEditLineServiceSite_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Recalculates with true, unlike the minutes handler, and then refreshes the edit panel.
        CalculateAmountEditLine(true);
        upEdit.Update();
    }
    /// <summary>
    /// Builds a statement PDF and streams it to the browser as a download. bbf defaults to 0 and
    /// linecount to 15, and each date defaults to now. The statement is treated as dated only when
    /// both the from and the to date were entered. A non-numeric bbf or line count makes
    /// Int32.Parse throw, which leads to "/error".
    /// </summary>
    protected void btnCreateStatement_Click(object sender, EventArgs e)
    {
        try
        {
            string filename = string.Empty;
            string savePath = string.Empty;
            string bodyMessage = this.txtEmailBodyMessage.Value;
            int bbf = 0;
            if (txtBBF.Value != "") bbf = Int32.Parse(txtBBF.Value);
            bool showHidden = chkShowHidden.Checked;
            int linecount = 15;
            if (txtLineCount.Value != "") linecount = Int32.Parse(txtLineCount.Value);
            bool latzero = this.chkLatZero.Checked;

            DateTime statement = System.DateTime.Now;
            if (txtStatementDate.Value != "") statement = utils.formatStringToDate(txtStatementDate.Value);
            DateTime dateFrom = System.DateTime.Now;
            if (txtStatementDateFrom.Value != "") dateFrom = utils.formatStringToDate(txtStatementDateFrom.Value);
            DateTime dateTo = System.DateTime.Now;
            if (txtStatementDateTo.Value != "") dateTo = utils.formatStringToDate(txtStatementDateTo.Value);
            bool dated = false;
            if (txtStatementDateFrom.Value != "" && txtStatementDateTo.Value != "") dated = true;
            oAccount createdAccount = Account;
            // When the statement-for selector is shown and not on "0", the statement is built for
            // the chosen surface item instead of the current Account. surfaceId comes from the
            // last matching oSurfaceItem row and stays 0 when none matches.
            if (divStatementFor.Visible && !ddlStatementFor.SelectedValue.Equals("0"))
            {
                int newsurfaceItemId = Convert.ToInt32(ddlStatementFor.SelectedValue);
                int newsurfaceid = 0;
                ArrayList item = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", newsurfaceItemId.ToString(), "", "pal_", false);
                foreach (oSurfaceItem temp in item) newsurfaceid = temp.surfaceId;
                oUser user = new oUser();
                if (utils.verifySession("user")) user = (oUser)Session["user"];
                createdAccount = xDebtors.SetAccountItem(newsurfaceItemId, newsurfaceid, user);
            }
            // CreateStatement fills savePath and filename by ref. The file path is the two strings
            // joined directly, with no separator added.
            if (xDebtors.CreateStatement(createdAccount, ConfigurationManager.AppSettings["WebAddy"], bodyMessage, bbf, showHidden, linecount, latzero, statement, dated, dateFrom, dateTo, ref savePath, ref filename))
            {
                // Clear discards page output already buffered so only the PDF is sent.
                // SuppressContent and CompleteRequest then stop the page from rendering after the
                // file without the thread abort that Response.End raises.
                Response.Clear();
                Response.ContentType = "Application/pdf";
                Response.AppendHeader("Content-Disposition", "attachment; filename=" + filename);
                Response.TransmitFile(savePath + filename);
                Response.Flush();
                Response.SuppressContent = true;
                HttpContext.Current.ApplicationInstance.CompleteRequest();

                // The note is recorded after the file is sent. It uses createdAccount's
                // surfaceItemId, so it follows the item picked in the selector, and userId stays 0
                // when no user is in session.
                if (Account != null)
                {
                    int userId = 0;
                    if (utils.verifySession("user")) userId = ((oUser)Session["user"]).recId;
                    xDebtors.AddCreateStatementNote(createdAccount.surfaceItemId, "Medical Statement", "A medical statement was created.", savePath, filename, userId, NotesFieldName);
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Emails the statement to the recipients ticked in the dialog. It needs a session user and
    /// otherwise redirects home. Options are parsed the same way as in btnCreateStatement_Click.
    /// EmailAccountStatement returns an overall result and a success flag for each of the patient,
    /// practice and medical aid.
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
            oAccount createdAccount = Account;
            // Here SetAccountItem receives the recId and surfaceId straight from each matching
            // row. If no row matches, createdAccount stays the current Account.
            if (divStatementFor.Visible && !ddlStatementFor.SelectedValue.Equals("0"))
                foreach (oSurfaceItem temp in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", ddlStatementFor.SelectedValue, "", "pal_", false))
                    createdAccount = xDebtors.SetAccountItem(temp.recId, temp.surfaceId, (oUser)Session["user"]);
            int userId = ((oUser)Session["user"]).recId;
            string body = txtEmailBodyMessage.Value;
            int bbf = 0;
            if (txtBBF.Value != "") bbf = Int32.Parse(txtBBF.Value);
            bool hidden = chkShowHidden.Checked;
            int linecount = 15;
            if (txtLineCount.Value != "") linecount = Int32.Parse(txtLineCount.Value);
            bool lat = chkLatZero.Checked;
            bool patient = chkEmailPatient.Checked;
            bool practice = chkEmailPractice.Checked;
            bool medical = chkEmailMedicalAid.Checked;

            bool successPatient = false;
            bool successPractice = false;
            bool successMedical = false;

            DateTime statement = System.DateTime.Now;
            if (txtStatementDate.Value != "") statement = utils.formatStringToDate(txtStatementDate.Value);
            DateTime dateFrom = System.DateTime.Now;
            if (txtStatementDateFrom.Value != "") dateFrom = utils.formatStringToDate(txtStatementDateFrom.Value);
            DateTime dateTo = System.DateTime.Now;
            if (txtStatementDateTo.Value != "") dateTo = utils.formatStringToDate(txtStatementDateTo.Value);
            bool dated = false;
            if (txtStatementDateFrom.Value != "" && txtStatementDateTo.Value != "") dated = true;

            bool resultemail = xDebtors.EmailAccountStatement(createdAccount, ConfigurationManager.AppSettings["from"], ConfigurationManager.AppSettings["bcc"],
                ConfigurationManager.AppSettings["admin"], ConfigurationManager.AppSettings["WebAddy"], body, bbf, hidden, linecount, lat, userId, statement, dated, dateFrom, dateTo,
                "", patient, practice, medical, out successPatient, out successPractice, out successMedical, NotesFieldName);

            // Failure text is written only for ticked recipients that did not succeed, and only
            // for the medical aid and the patient; the practice gets no failure message.
            if (medical && !successMedical)
            {
                lblEmailResultMedical.Text = "Invalid email for medical aid, or no email has been provided.";
                lblEmailResultMedical.ForeColor = System.Drawing.Color.Red;
            }
            if (patient && !successPatient)
            {
                lblEmailResultPatient.Text = "Invalid email for the account holder, or no email has been provided.";
                lblEmailResultPatient.ForeColor = System.Drawing.Color.Red;
            }
            if (resultemail)
            {
                emailResults.Attributes["display"] = "normal";
                if (successPractice)
                {
                    lblEmailResultPractice.Text = "Email to Practice: Successful.";
                    lblEmailResultPractice.ForeColor = System.Drawing.Color.Green;
                }
                if (successPatient)
                {
                    lblEmailResultPatient.Text = "Email to Account Holder: Successful.";
                    lblEmailResultPatient.ForeColor = System.Drawing.Color.Green;
                }
                if (successMedical)
                {
                    lblEmailResultMedical.Text = "Email to Medical Aid: Successful.";
                    lblEmailResultMedical.ForeColor = System.Drawing.Color.Green;
                }
            }
            else
            {
                emailResults.Attributes["display"] = "normal";
                // On overall failure this replaces whatever was written to the medical-aid label
                // above.
                lblEmailResultMedical.Text = "Email sending failed.";
            }
            upStatement.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Opens the claim dialog. It creates a new mediswitch instance and uses isOnline to colour the
    /// globe icon and to enable or disable claim submission. It then binds claim history and
    /// claimables and registers a startup script that opens the #modClaim modal once the response
    /// is loaded.
    /// </summary>
    protected void btnNewClaim_Click(object sender, EventArgs e)
    {
        try
        {
            mediswitch = new MediSwitch();
            if (mediswitch.isOnline())
            {
                globe.ForeColor = System.Drawing.Color.Green;
                globe.ToolTip = "Mediswitch Online";
                btnSubmitClaims.Enabled = true;
            }
            else
            {
                globe.ForeColor = System.Drawing.Color.Red;
                globe.ToolTip = "Mediswitch Offline";
                btnSubmitClaims.Enabled = false;
            }
            BindClaimHistory();
            BindClaimables();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myClaimModal", "$('#modClaim').modal();", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Submits every ticked claimable row. Each row's invoice number is matched to the first
    /// visible account with that number; when none matches, an empty oAccount is sent. A result
    /// without "|" counts as an error and is shown on that row; otherwise a claim note is added.
    /// Both lists are rebound only when no row failed, because rebinding recreates the rows and
    /// would clear the error labels.
    /// </summary>
    protected void btnSubmitClaims_Click(object sender, EventArgs e)
    {
        try
        {
            if (mediswitch == null) mediswitch = new MediSwitch();
            bool hasErrors = false;
            foreach (RepeaterItem item in rptClaimable.Items)
            {
                if (((CheckBox)item.FindControl("chkId")).Checked)
                {
                    string invoiceno = ((Label)item.FindControl("lblInvoiceNo")).Text;
                    oAccount claimableaccount = new oAccount();
                    ArrayList accounts = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "invoiceNo,isVisible", invoiceno + ",1", "", "pal_", false);
                    foreach (oAccount temp in accounts)
                    {
                        claimableaccount = temp;
                        break;
                    }
                    string result = mediswitch.ClaimPatientDataSingle(claimableaccount, true);
                    if (!result.Contains("|"))
                    {
                        hasErrors = true;
                        ((Label)item.FindControl("lblError")).Text = result;
                    }
                    else
                        AddClaimNote(claimableaccount.surfaceItemId, "Claim Submitted", "Claim Submitted through Mediswitch");
                }
            }
            if (!hasErrors)
            {
                BindClaimHistory();
                BindClaimables();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Sets each history row's action buttons from its response label and hidden fields. A second
    /// pass then hides values repeated from the row above.
    /// </summary>
    protected void rptClaimHistory_PreRender(object sender, EventArgs e)
    {
        try
        {
            Repeater r = (Repeater)sender;
            foreach (RepeaterItem item in r.Items)
            {
                Label lblResponse = (Label)item.FindControl("lblClaimResponse");
                HiddenField hfResult = (HiddenField)item.FindControl("hfClaimResultCode");
                HiddenField hfParty = (HiddenField)item.FindControl("hfClaimResponseParty");
                HiddenField hfReverse = (HiddenField)item.FindControl("hfReversalAllowed");
                LinkButton btnClaimReverse = (LinkButton)item.FindControl("btnClaimReverse");
                LinkButton btnClaimForceResponse = (LinkButton)item.FindControl("btnClaimForceResponse");
                LinkButton btnClaimResubmit = (LinkButton)item.FindControl("btnClaimResubmit");

                if (lblResponse.Text == "Queued") //pending status
                {
                    btnClaimForceResponse.Visible = true;
                    btnClaimResubmit.Visible = false;
                    btnClaimReverse.Visible = false;
                }
                else
                {
                    btnClaimForceResponse.Visible = false;
                    // Rows with party "02" offer reversal only for result "03", "04", "05" or
                    // "07". Rows with party "01" and result "03" offer resubmission, and every
                    // other combination offers neither.
                    if (hfParty.Value == "02")//medical aid response
                    {
                        if (hfResult.Value == "03" || hfResult.Value == "04" || hfResult.Value == "05" || hfResult.Value == "07") //reject or accepted clasims
                        {
                            btnClaimReverse.Visible = true;
                            btnClaimResubmit.Visible = false;
                        }
                        else
                        {
                            btnClaimReverse.Visible = false;
                            btnClaimResubmit.Visible = false;
                        }
                    }
                    else if (hfParty.Value == "01" && hfResult.Value == "03")
                    {
                        btnClaimReverse.Visible = false;
                        btnClaimResubmit.Visible = true;
                    }
                    else
                    {
                        btnClaimReverse.Visible = false;
                        btnClaimResubmit.Visible = false;
                    }
                }

                // A hfReversalAllowed value of "False" hides reversal whatever the rules above
                // chose.
                if (hfReverse.Value == "False") btnClaimReverse.Visible = false;
            }
            // Compares each row with the next one, starting at Count - 2 so i + 1 stays in range.
            // With zero or one row the loop does nothing. Rows with invoices A, A, B hide the
            // second A's invoice number and reverse button, leaving B shown. The date and ICD
            // checks are independent, and only adjacent equal values are hidden.
            for (int i = r.Items.Count - 2; i >= 0; i--)
            {
                RepeaterItem item1 = r.Items[i];
                RepeaterItem item2 = r.Items[i + 1];
                Label invoicenoitem1 = (Label)item1.FindControl("lblInvoiceNo");
                Label invoicenoitem2 = (Label)item2.FindControl("lblInvoiceNo");
                Label dateitem1 = (Label)item1.FindControl("lblDateOfService");
                Label dateitem2 = (Label)item2.FindControl("lblDateOfService");
                Label icditem1 = (Label)item1.FindControl("lblICD");
                Label icditem2 = (Label)item2.FindControl("lblICD");
                LinkButton btnReverse = (LinkButton)item2.FindControl("btnClaimReverse");
                if (invoicenoitem1.Text == invoicenoitem2.Text)
                {
                    invoicenoitem2.Visible = false;
                    btnReverse.Visible = false;
                }
                if (dateitem1.Text == dateitem2.Text)
                    dateitem2.Visible = false;
                if (icditem1.Text == icditem2.Text)
                    icditem2.Visible = false;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The invoice number arrives as the clicked button's CommandArgument. Both lists are rebound
    /// afterwards so the reversal shows at once.
    /// </summary>
    protected void btnClaimReverse_Click(object sender, EventArgs e)
    {
        try
        {
            if (mediswitch == null) mediswitch = new MediSwitch();
            string invoiceNo = ((LinkButton)sender).CommandArgument;
            mediswitch.ReverseClaim(invoiceNo);
            BindClaimHistory();
            BindClaimables();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// ProcessDelayed takes no row argument, so the clicked row only triggers the call. Rebinding
    /// then shows whatever responses it changed.
    /// </summary>
    protected void btnClaimForceResponse_Click(object sender, EventArgs e)
    {
        try
        {
            if (mediswitch == null) mediswitch = new MediSwitch();
            mediswitch.ProcessDelayed();
            BindClaimHistory();
            BindClaimables();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Runs before the nested repeater builds its rows, so setting DataSource here is enough. Eval
    /// reads the parent history row's invoiceNo, and the cast throws if that value is not an int.
    /// The rows come from sp_GetClaimResultDetails with that single parameter.
    /// </summary>
    protected void rptClaimHistoryDetails_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater r = (Repeater)sender;
            int invoiceno = (int)Eval("invoiceNo");

            List<oDynamicParam> p = new List<oDynamicParam>();
            oDynamicParam param = new oDynamicParam();
            param.paramDisplayName = "invoiceNo";
            param.paramObject = invoiceno;
            p.Add(param);
            ArrayList vis = xData.GetTypedCollectionByProc("surfaceItemId", typeof(ovAccountsClaimable), "sp_GetClaimResultDetails", p, "pal_", false);
            r.DataSource = vis;
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Adds a line break after each non-empty response so stacked rows render on separate lines;
    /// the Label writes its text as HTML.
    /// </summary>
    protected void rptClaimHistoryDetails_PreRender(object sender, EventArgs e)
    {
        try
        {
            Repeater r = (Repeater)sender;
            foreach (RepeaterItem item in r.Items)
            {
                Label lblResponses = (Label)item.FindControl("lblClaimResponse");
                if (lblResponses.Text != "")
                    lblResponses.Text += "<br/>";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Rebinds the accounts repeater when the claim dialog closes so it reflects claim changes made
    /// in the dialog.
    /// </summary>
    protected void btnCloseClaims_Click(object sender, EventArgs e)
    {
        rptAccounts.DataBind();
        upAccounts.Update();
    }
    /// <summary>
    /// Resubmits one history row's claim. The account lookup matches on invoice number only,
    /// without the isVisible filter used in btnSubmitClaims_Click. Errors go to the clicked row's
    /// own label, found through the button's NamingContainer.
    /// </summary>
    protected void btnClaimResubmit_Click(object sender, EventArgs e)
    {
        try
        {
            if (mediswitch == null) mediswitch = new MediSwitch();
            LinkButton btnResubmit = (LinkButton)sender;
            string invoiceNo = btnResubmit.CommandArgument;
            oAccount claimableaccount = new oAccount();
            ArrayList accounts = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "invoiceNo", invoiceNo, "", "pal_", false);
            foreach (oAccount temp in accounts)
            {
                claimableaccount = temp;
                break;
            }
            string result = mediswitch.ClaimPatientDataSingle(claimableaccount, true);
            RepeaterItem rI = (RepeaterItem)btnResubmit.NamingContainer;
            Label lblClaimHistoryError = (Label)rI.FindControl("lblClaimHistoryError");
            if (!result.Contains("|"))
                lblClaimHistoryError.Text = result;
            else
            {
                BindClaimHistory();
                BindClaimables();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The header rows are ordered by recId descending and only the first is kept, so each claim
    /// log shows at most its newest response header.
    /// </summary>
    protected void rptClaimResponseHeader_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater r = (Repeater)sender;
            int claimid = (int)Eval("claimLogId");
            ArrayList header = xData.GetTypedByCriteriaSpecific("recId", typeof(ovAccountClaimResponseHeader), "claimLogId", claimid.ToString(), "recId DESC", "pal_", false);
            ArrayList newheader = new ArrayList();
            foreach (ovAccountClaimResponseHeader item in header)
            {
                newheader.Add(item);
                break;
            }
            r.DataSource = newheader;
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the detail rows of one response header in recId order.
    /// rptClaimResponseDetail_ItemDataBound totals them as they bind.
    /// </summary>
    protected void rptClaimResponseDetail_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater r = (Repeater)sender;
            int responseId = (int)Eval("responseId");
            ArrayList responses = xData.GetTypedByCriteriaSpecific("recId", typeof(ovAccountClaimResponseDetail), "responseId", responseId.ToString(), "recId", "pal_", false);
            r.DataSource = responses;
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Error rows are matched on recId against the parent detail row's recId.
    /// </summary>
    protected void rptClaimResponseErrors_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater r = (Repeater)sender;
            int id = (int)Eval("recId");
            ArrayList errors = xData.GetTypedByCriteriaSpecific("recId", typeof(ovAccountClaimResponseErrors), "recId", id.ToString(), "recId", "pal_", false);
            r.DataSource = errors;
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    protected void rptClaimHistoryLog_DataBinding(object sender, EventArgs e)
    {
        try
        {
            Repeater r = (Repeater)sender;
            // Lists every claim log for the parent row's invoice, newest first.
            int invoicenno = (int)Eval("invoiceNo");
            ArrayList logs = xData.GetTypedByCriteriaSpecific("claimLogId", typeof(ovAccountClaimHistoryLog), "invoiceNo", invoicenno.ToString(), "claimLogId DESC", "pal_", false);
            r.DataSource = logs;
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Running totals shared by the ItemDataBound calls of one detail repeater. The header resets
    /// them, each row adds to them and the footer writes them out. Each nested repeater binds fully
    /// before the next one starts, so the header reset keeps every total per repeater. Rows of
    /// 100.00 and 50.50 give a footer of 150.50.
    /// </summary>
    private decimal dTotalAmount;
    private decimal dTotalMedicalLiable;
    private decimal dTotalPatientLiable;
    protected void rptClaimResponseDetail_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        try
        {
            switch (e.Item.ItemType)
            {
                case ListItemType.Header:
                    dTotalAmount = 0.0M;
                    dTotalMedicalLiable = 0.0M;
                    dTotalPatientLiable = 0.0M;
                    break;
                case ListItemType.Footer:
                    Label lblAmount = (Label)e.Item.FindControl("lblTotalAmount");
                    if (lblAmount != null) lblAmount.Text = dTotalAmount.ToString();
                    Label lblMedicalLiable = (Label)e.Item.FindControl("lblTotalMedicalLiable");
                    if (lblMedicalLiable != null) lblMedicalLiable.Text = dTotalMedicalLiable.ToString();
                    Label lblPatientLiable = (Label)e.Item.FindControl("lblTotalPatientLiable");
                    if (lblPatientLiable != null) lblPatientLiable.Text = dTotalPatientLiable.ToString();
                    break;

                case ListItemType.Item:
                    Label lblClaimedAmount1 = (Label)e.Item.FindControl("lblTreatmentClaimedAmount");
                    // Convert.ToDecimal parses the label text using the current culture. Empty or
                    // non-numeric text throws, which lands in the catch and redirects to "/error".
                    if (lblClaimedAmount1 != null) dTotalAmount += Convert.ToDecimal(lblClaimedAmount1.Text);
                    Label lblMedicalLiable1 = (Label)e.Item.FindControl("lblAuthAmountToProvider");
                    if (lblMedicalLiable1 != null) dTotalMedicalLiable += Convert.ToDecimal(lblMedicalLiable1.Text);
                    Label lblPatientLiable1 = (Label)e.Item.FindControl("lblPatientLiableAmount");
                    if (lblPatientLiable1 != null) dTotalPatientLiable += Convert.ToDecimal(lblPatientLiable1.Text);
                    break;

                // Alternating rows repeat the Item branch so that every row, not just every other
                // one, is counted.
                case ListItemType.AlternatingItem:
                    Label lblClaimedAmount2 = (Label)e.Item.FindControl("lblTreatmentClaimedAmount");
                    if (lblClaimedAmount2 != null) dTotalAmount += Convert.ToDecimal(lblClaimedAmount2.Text);
                    Label lblMedicalLiable2 = (Label)e.Item.FindControl("lblAuthAmountToProvider");
                    if (lblMedicalLiable2 != null) dTotalMedicalLiable += Convert.ToDecimal(lblMedicalLiable2.Text);
                    Label lblPatientLiable2 = (Label)e.Item.FindControl("lblPatientLiableAmount");
                    if (lblPatientLiable2 != null) dTotalPatientLiable += Convert.ToDecimal(lblPatientLiable2.Text);
                    break;
                // The remaining item types do not affect the totals.
                case ListItemType.SelectedItem:
                    break;

                case ListItemType.EditItem:
                    break;

                case ListItemType.Separator:
                    break;

                case ListItemType.Pager:
                    break;

            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Sets the dialog heading from the patient's name and binds the claim history newest first
    /// (claimLogId DESC). This order decides which rows count as adjacent in
    /// rptClaimHistory_PreRender.
    /// </summary>
    private void BindClaimHistory()
    {
        try
        {
            if (Account != null)
            {
                oAccount account = Account;
                lblClaimHeading.Text = "for " + account.patientName + " " + account.patientSurname;
                ArrayList vis = xData.GetTypedByCriteriaSpecific("surfaceItemId", typeof(ovAccountClaimHistory), "surfaceItemId", account.surfaceItemId.ToString(), "claimLogId DESC", "pal_", false);
                this.rptClaimHistoryMain.DataSource = vis;
                rptClaimHistoryMain.DataBind();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds the claimable lines in date-of-service order. lblMSVVerified is shown when no
    /// ovAccountsVerifiedMSV row exists for the item; this method only ever makes it visible and
    /// never hides it.
    /// </summary>
    private void BindClaimables()
    {
        try
        {
            if (Account != null)
            {
                oAccount account = Account;
                ArrayList vis = xData.GetTypedByCriteriaSpecific("recId", typeof(ovAccountsClaimable), "surfaceItemId", account.surfaceItemId.ToString(), "dateOfService", "pal_", false);
                this.rptClaimable.DataSource = vis;
                rptClaimable.DataBind();
                ArrayList msv = xData.GetTypedByCriteriaSpecific("surfaceItemId", typeof(ovAccountsVerifiedMSV), "surfaceItemId", account.surfaceItemId.ToString(), "", "pal_", false);
                if (msv.Count == 0) lblMSVVerified.Visible = true;
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Posts the line built in the modifier dialog. On success it rebinds the billing lines, clears
    /// the inputs, returns focus to the billing code box and closes #modModifiers by script. On
    /// failure the dialog stays open.
    /// </summary>
    protected void btnPostModifier_Click(object sender, EventArgs e)
    {
        try
        {
            if (PostBillingLine())
            {
                BindBillingLines();
                ClearPostings();
                txtBillingCode.Focus();
                upBilling.Update();

                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "HideModModal", "$('#modModifiers').modal('hide');", true);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// The selected value carries the registration after its first "_", so "12_ABC" gives "ABC". A
    /// value without "_" makes IndexOf return -1 and keeps the whole string. Choosing the
    /// placeholder text clears both fields.
    /// </summary>
    protected void ddModAssistant_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddModAssistant.SelectedItem.Text != "select an assistant...")
            {
                txtModAssistantRegistration.Text = ddModAssistant.SelectedValue.Substring(ddModAssistant.SelectedValue.IndexOf("_") + 1);
                txtModAssistantSurname.Text = ddModAssistant.SelectedItem.Text;
            }
            else
            {
                txtModAssistantRegistration.Text = "";
                txtModAssistantSurname.Text = "";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Same filling rule as ddModAssistant_SelectedIndexChanged, applied to the edit dialog's
    /// assistant fields.
    /// </summary>
    protected void ddEditModAssistant_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (ddEditModAssistant.SelectedItem.Text != "select an assistant...")
            {
                txtEditModRegistration.Text = ddEditModAssistant.SelectedValue.Substring(ddEditModAssistant.SelectedValue.IndexOf("_") + 1);
                txtEditModSurname.Text = ddEditModAssistant.SelectedItem.Text;
            }
            else
            {
                txtEditModRegistration.Text = "";
                txtEditModSurname.Text = "";
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Switches the control to another surface item. It builds the account through SetAccountItem,
    /// stores it in Session["account"] and the Account property, then repopulates the form and
    /// reruns SetupControl with it. A non-numeric selected value makes Convert.ToInt32 throw and
    /// leads to "/error".
    /// </summary>
    protected void ddlSwitch_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            int newsurfaceItemId = Convert.ToInt32(ddlSwitch.SelectedValue);
            int newsurfaceid = 0;
            ArrayList item = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", newsurfaceItemId.ToString(), "", "pal_", false);
            foreach (oSurfaceItem temp in item) newsurfaceid = temp.surfaceId;
            oUser user = new oUser();
            if (utils.verifySession("user")) user = (oUser)Session["user"];
            oAccount account = xDebtors.SetAccountItem(newsurfaceItemId, newsurfaceid, user);
            Session["account"] = account;
            Account = account;
            // The account is read back through the Account property, so later steps use whatever
            // that property returns.
            oAccount a = Account;
            PopulatePageFormValues(ref a);
            SetupControl(a);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account, true);
            Response.Redirect("/error", false);
        }
    }
}
