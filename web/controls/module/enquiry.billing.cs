using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

/// <summary>
/// The enquiry's account and notes field, IControlBase, the list bindings, new billing lines (with their code,
/// modifier and edit handlers) and payments.
/// </summary>
public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    /// <summary>The patient account the enquiry works on: Session["account"], read on every load.</summary>
    public oAccount Account { get; set; }

    /// <summary>The surface field the enquiry's notes are filed under, taken from the host on the first load.</summary>
    public string NotesFieldName
    {
        get { return Convert.ToString(ViewState["NotesFieldName"]); }
        set { ViewState["NotesFieldName"] = value; }
    }

    private MediSwitch mediswitch;

    #region IControlBase
    /// <summary>Loads the account the host has just put in Session["account"], as the first load does.</summary>
    public void ReloadControl()
    {
        try
        {
            if (!utils.verifySession("account"))
                return;
            Account = (oAccount)Session["account"];
            oAccount acc = Account;
            PopulatePageFormValues(ref acc);
            if (utils.verifySession("noteSurfaceFieldName"))
            {
                NotesFieldName = Session["noteSurfaceFieldName"].ToString();
                utils.disposeSession("noteSurfaceFieldName");
            }
            SetMultiplePatient(acc);
            SetupControl(acc);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Every posting of the enquiry is saved as it is made, so nothing is left to save.</summary>
    public void SaveControlData()
    {
    }
    #endregion

    #region Lists
    private static void BindList(ListControl list, IEnumerable<ListItem> items, string firstText = null, string firstValue = "")
    {
        list.Items.Clear();
        if (firstText != null)
            list.Items.Add(new ListItem(firstText, firstValue));
        list.Items.AddRange(items.ToArray());
    }

    private static IEnumerable<T> Rows<T>(string fields, string values, string orderBy = "")
    {
        return xData.GetTypedByCriteriaSpecific("recId", typeof(T), fields, values, orderBy, "pal_", false).Cast<T>();
    }

    private static ArrayList AccountLines(oAccount acc)
    {
        return xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,isVisible", acc.surfaceItemId + ",1", "dateOfService,sequence", "pal_", false);
    }

    /// <summary>The account's visible lines in date order.</summary>
    private void BindAccountData(oAccount acc)
    {
        rptAccounts.DataSource = AccountLines(acc);
        rptAccounts.DataBind();
        upAccounts.Update();
    }

    /// <summary>A bind of the account lines without a source (closing the claims) lists the current account's lines.</summary>
    protected void rptAccounts_DataBinding(object sender, EventArgs e)
    {
        if (rptAccounts.DataSource == null && Account != null)
            rptAccounts.DataSource = AccountLines(Account);
    }

    /// <summary>The draft lines of the new billing (Session["billingLines"]).</summary>
    private void BindBillingLines()
    {
        rptBillingLines.DataSource = utils.verifySession("billingLines") ? (ArrayList)Session["billingLines"] : new ArrayList();
        rptBillingLines.DataBind();
    }

    /// <summary>The tariff plans, with the patient's plan selected.</summary>
    private void BindTariffs(oAccount acc)
    {
        foreach (DropDownList dd in new[] { ddBillingTariff, ddEditLineTariff })
        {
            BindList(dd, xData.GetTypedCollection("recId", typeof(oTariffPlan), "code", "pal_", false).Cast<oTariffPlan>().Select(p => new ListItem(p.code, p.code)));
            if (dd.Items.FindByValue(acc.planCode) != null)
                dd.SelectedValue = acc.planCode;
        }
    }

    private void BindFeesNew(string code, string description)
    {
        BindFees(ddBillingDescription, code, description);
    }

    private void BindFeesEdit(string code, string description)
    {
        BindFees(ddEditLineDescription, code, description);
    }

    /// <summary>The procedures and macros that can be billed (text: the description), with the given code, or else description, selected.</summary>
    private void BindFees(DropDownList dd, string code, string description)
    {
        BindList(dd, Rows<oMedicalProcedure>("codeType", "~<>" + (int)pNums.CodeType.Modifier, "code").Select(p => new ListItem(p.description, p.code)), "select a procedure...");
        ListItem item = code != "" ? dd.Items.FindByValue(code) : dd.Items.FindByText(description);
        if (item != null)
            dd.SelectedValue = item.Value;
    }

    private void BindModifiers()
    {
        foreach (DropDownList dd in new[] { ddBillingModifier, ddEditLineModifier })
            BindList(dd, Rows<oMedicalProcedure>("codeType", ((int)pNums.CodeType.Modifier).ToString(), "code").Select(p => new ListItem(p.code + " - " + p.description, p.code)), "no modifier");
    }

    private void BindDoctors()
    {
        foreach (DropDownList dd in new[] { ddBillingDoctor, ddEditLineDoctor, ddPaymentDoctor, ddPaymentAssistDoctor })
            BindList(dd, xData.GetTypedCollection("recId", typeof(oMedicalDoctor), "surname", "pal_", false).Cast<oMedicalDoctor>().Select(d => new ListItem(d.surname + ", " + d.title + " " + d.initials, d.recId.ToString())));
    }

    private void BindServiceSites()
    {
        foreach (DropDownList dd in new[] { ddPlaceOfservice, ddEditLineServiceSite })
            BindList(dd, xData.GetTypedCollection("recId", typeof(oPlaceOfService), "indicator", "pal_", false).Cast<oPlaceOfService>().Select(p => new ListItem(p.indicator + " - " + p.description, p.indicator)));
    }

    private void BindICD10s()
    {
        IEnumerable<ListItem> codes = Rows<oMedicalICD10>("isActive", "1", "icdCode").Select(c => new ListItem(c.icdCode + " - " + c.icdDescription, c.icdCode));
        BindList(ddEditLineICD10, codes, "select a diagnosis...");
        BindList(lstEditLineICD10, codes);
    }

    /// <summary>Payments; journals for users allowed to pass credits; assistant payments.</summary>
    private void BindTransactionTypes()
    {
        ddTransactionType.Items.Clear();
        ddTransactionType.Items.Add(new ListItem("Payment", "PM"));
        if (AllowCreditNotes())
            ddTransactionType.Items.Add(new ListItem("Journal", "JN"));
        ddTransactionType.Items.Add(new ListItem("Assistant Payment", "PA"));
    }

    /// <summary>The methods of a transaction type: a journal credits (CRED) or debits (DEBT) the account; an assistant is paid or credited.</summary>
    private void BindPaymentMethods(string transactionType)
    {
        string[] methods = transactionType == "JN" ? new[] { "CRED|Credit", "DEBT|Debit" }
            : transactionType == "PA" ? new[] { "EFT|EFT", "CASH|Cash", "CRED|Credit" }
            : new[] { "CASH|Cash", "CARD|Card", "EFT|EFT", "CHQ|Cheque", "MED|Medical Aid" };
        BindList(transactionType == "PA" ? ddPaymentAssistMethod : ddPaymentMethod, methods.Select(m => new ListItem(m.Split('|')[1], m.Split('|')[0])), "select a method...");
    }

    /// <summary>The assistants of a kind (1: modifier 0009, 2: modifier 0008); a value is "doctorId_registration", the text the surname.</summary>
    private void BindAssistants(int type)
    {
        foreach (DropDownList dd in new[] { ddModAssistant, ddEditModAssistant })
            BindList(dd, Rows<oMedicalDoctor>("assistantType", type.ToString(), "surname").Select(d => new ListItem(d.surname, d.recId + "_" + d.registrationNo)), "select an assistant...", "0");
    }
    #endregion

    #region Billing
    /// <summary>The tariff price of a procedure in a plan at a place of service, as CalculateAmount takes it.</summary>
    private static decimal TariffPrice(string planCode, string code, string site)
    {
        decimal price = 0;
        foreach (oTariffRate rate in Rows<oTariffRate>("planCode,procedureCode", planCode + "," + code))
            foreach (oPlaceOfService pos in Rows<oPlaceOfService>("indicator", site))
                price = code == "C2" || code == "3602" ? rate.rate : pos.rateType == "IH" ? rate.iHRate : pos.rateType == "OH" ? rate.oHRate : 0;
        return price;
    }

    /// <summary>
    /// Adds a draft line for the procedure: the account's patient with the form's date, doctor, tariff, place of service and
    /// referring doctor. A macro's line takes its own quantity and, when the macro says so, its own rate (else the tariff),
    /// and the plan's liability; any other line takes the form's quantity, price, modifier, total and liability.
    /// </summary>
    private void CreateNewBilling(ref bool isAmended, ref ArrayList lines, oAccount bill, oMedicalProcedure proc, bool isMacro = false, decimal qty = 1, bool useMacroRate = false, decimal macroRate = 0)
    {
        oTariffPlan plan = Rows<oTariffPlan>("code", ddBillingTariff.SelectedValue).FirstOrDefault() ?? new oTariffPlan();
        oMedicalDoctor doc = Rows<oMedicalDoctor>("recId", ddBillingDoctor.SelectedValue).FirstOrDefault() ?? new oMedicalDoctor();
        int site = 0;
        int.TryParse(ddPlaceOfservice.SelectedValue, out site);

        bill.recId = 0;
        bill.invoiceNo = 0;
        bill.procedureType = "TI";
        bill.procedureCode = proc.code;
        bill.procedureDescription = proc.description;
        if (!isMacro && proc.additionalDescription && ddBillingAdditionalDescription.SelectedIndex > 0)
            bill.procedureDescription += " - " + ddBillingAdditionalDescription.SelectedItem.Text;
        bill.consumableCode = proc.consumableCode;
        bill.procedureNAPPI = proc.nappi + proc.nappiSuffix;
        // The lines of one billing share the diagnosis of its first line (that procedure's default); the edit dialog changes a line's.
        bill.icd1 = lines.Count == 0 ? proc.icd1 : ((oAccount)lines[lines.Count - 1]).icd1;
        bill.dateOfService = txtBillingDate.Value.Trim() == "" ? DateTime.Today : utils.formatStringToDate(txtBillingDate.Value);
        bill.dateOfCapture = DateTime.Now;
        bill.dateOfTransaction = DateTime.Now;
        bill.placeOfService = site;
        bill.planCode = plan.code;
        bill.claimSend = plan.claimActivated;
        bill.doctor = doc.surname + ", " + doc.title + " " + doc.initials;
        bill.doctorNo = doc.recId;
        bill.practiceNo = doc.practiceId;
        bill.referringDocNo = txtRefDocNo.Text;
        bill.referringDoctor = txtRefDocName.Text;
        bill.serviceType = "T";
        bill.vatRate = handler.ReturnSetup().vatRate;
        bill.isVisible = true;

        if (isMacro)
        {
            bill.qty = qty;
            bill.unitFee = useMacroRate ? macroRate : TariffPrice(plan.code, proc.code, site.ToString());
            bill.amount = bill.unitFee;
            SetupModifedLine(ref bill);
        }
        else
        {
            decimal number = 0;
            decimal.TryParse(txtBillingQty.Text, out number);
            bill.qty = number > 0 ? number : 1;
            decimal.TryParse(txtBillingUnitPrice.Text, out number);
            bill.unitFee = number;
            decimal.TryParse(txtBillingTotal.Value, out number);
            bill.amount = number;
            decimal.TryParse(txtBillingLiablePat.Text, out number);
            bill.liablePat = number;
            bill.liableMed = bill.amount - bill.liablePat;
            // 0005 is kept in modifier4, where the multiple-procedure pass sets it; an assistant's details come from the modifiers dialog.
            if (ddBillingModifier.SelectedValue == "0005")
                bill.modifier4 = ddBillingModifier.SelectedValue;
            else
                bill.modifier1 = ddBillingModifier.SelectedValue;
            if (bill.modifier1 == "0008" || bill.modifier1 == "0009")
            {
                bill.modifier2 = utils.stripCharacters(txtModAssistantRegistration.Text.Trim());
                bill.modifier3 = txtModAssistantSurname.Text.Trim();
            }
        }

        lines.Add(bill);
        isAmended = true;
    }

    /// <summary>
    /// Saves the draft lines as invoices: the multiple-procedure rule applied, each line numbered into the invoice of its
    /// encounter, sequenced for its day and given the running balance. Lines copied from an earlier invoice start
    /// unallocated and unclaimed.
    /// </summary>
    protected void btnSaveBilling_Click(object sender, EventArgs e)
    {
        try
        {
            if (Account == null)
            {
                Response.Redirect("/home", false);
                return;
            }
            ArrayList lines = utils.verifySession("billingLines") ? (ArrayList)Session["billingLines"] : new ArrayList();
            ApplyModifier5toBillings(ref lines);
            foreach (oAccount line in lines)
            {
                line.allocated = 0;
                line.allocatedReference = "";
                line.allocatedAssist = 0;
                line.allocatedAssistReference = "";
                line.claimSent = false;
                line.isVisible = true;
                line.invoiceNo = xData.GetInvoiceNo(line.dateOfService, line.surfaceItemId, line.placeOfService, line.icd1);
                line.sequence = xData.GetNextSequence(line.dateOfService, line.surfaceItemId, false);
                line.runningBal = xData.GetAccountBalance(line.surfaceItemId) + line.amount;
                line.recId = xData.SaveTyped("recId", typeof(oAccount), line, "pal_", false);
            }
            Session["billingLines"] = null;
            Session["modList"] = null;
            BindBillingLines();
            BindModList();
            pnlResultBilling.Visible = true;
            lblResultBilling.Text = lines.Count + " billing line(s) saved.";
            oAccount acc = Account;
            PopulatePageFormValues(ref acc);
            BindAccountData(acc);
            upBilling.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>A code typed, or a procedure picked, in the new-billing or the edit form fills that form and prices it from the tariff.</summary>
    protected void txtBillingCode_TextChanged(object sender, EventArgs e)
    {
        try
        {
            string code = sender is TextBox ? ((TextBox)sender).Text.Trim() : ((DropDownList)sender).SelectedValue;
            if (((Control)sender).ID.Contains("EditLine"))
            {
                txtEditLineCode.Text = code;
                BindFeesEdit(code, "");
                PopulateDiagnosisEdit(code);
                CalculateAmountEditLine(true);
                upEdit.Update();
            }
            else
            {
                txtBillingCode.Text = code;
                BindFeesNew(code, "");
                PopulateDiagnosisNew(code);
                CalculateAmount(true);
                txtBillingQty.Focus();
                upBilling.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>A quantity, price, tariff or place-of-service change reprices the line; a list change takes the price from the tariff again.</summary>
    protected void Billing_Changed(object sender, EventArgs e)
    {
        try
        {
            bool includeTrf = sender is DropDownList;
            if (((Control)sender).ID.Contains("EditLine"))
            {
                CalculateAmountEditLine(includeTrf);
                upEdit.Update();
            }
            else
            {
                CalculateAmount(includeTrf);
                upBilling.Update();
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>A modifier picked for the new line joins the session's modifier list and reprices the line; an assistant's modifier opens the modifiers dialog's list.</summary>
    protected void ddBillingModifier_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string mod = ddBillingModifier.SelectedValue;
            List<string> modList = utils.verifySession("modList") ? (List<string>)Session["modList"] : new List<string>();
            if (mod != "" && !modList.Contains(mod))
                modList.Add(mod);
            Session["modList"] = modList.Count > 0 ? modList : null;
            BindModList();
            btnMods.Enabled = mod == "0008" || mod == "0009";
            if (btnMods.Enabled)
                BindAssistants(mod == "0009" ? 1 : 2);
            CalculateAmount(false);
            upBilling.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void btnMods_Click(object sender, EventArgs e)
    {
        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myModifiersModal", "$('#modModifiers').modal();", true);
    }

    /// <summary>A modifier picked in the edit form shows its own fields (minutes, assistant, height and weight) and reprices the line.</summary>
    protected void ddEditLineModifier_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            string mod = ddEditLineModifier.SelectedValue;
            divEditModMinutes.Visible = mod == "0011";
            divEditModAssistant.Visible = mod == "0008" || mod == "0009";
            divEditModBMI.Visible = mod == "0018";
            if (divEditModAssistant.Visible)
                BindAssistants(mod == "0009" ? 1 : 2);
            CalculateAmountEditLine(false);
            upEdit.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Opens a line in the edit dialog: a draft line ("0") by its row, a saved line by its recId.</summary>
    protected void lnkEdit_Click(object sender, EventArgs e)
    {
        try
        {
            LinkButton lnk = (LinkButton)sender;
            oAccount line = null;
            if (lnk.CommandArgument == "0")
            {
                int index = ((RepeaterItem)lnk.NamingContainer).ItemIndex;
                ArrayList drafts = utils.verifySession("billingLines") ? (ArrayList)Session["billingLines"] : new ArrayList();
                if (drafts.Count > index)
                    line = (oAccount)drafts[index];
                Session["editIndex"] = index;
            }
            else
                line = Rows<oAccount>("recId", lnk.CommandArgument).FirstOrDefault();
            if (line == null)
                return;
            Session["accountEdit"] = line;
            PopulateEditLineValues(ref line);
            upEdit.Update();
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myEditLineModal", "$('#modEdit').modal();", true);
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "editLinePicker", "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ", true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region Payments
    protected void ddTransactionType_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            BindPaymentMethods(ddTransactionType.SelectedValue);
            if (ddTransactionType.SelectedValue == "PA")
                BindAssistedBillingsToAllocate();
            upPayment.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>Posts the transaction of the chosen type (an assistant payment through PostPaymentAssistLine) and shows the account as it now stands.</summary>
    protected void btnTakePayment_Click(object sender, EventArgs e)
    {
        try
        {
            bool assist = ddTransactionType.SelectedValue == "PA";
            if (assist ? PostPaymentAssistLine() : PostPaymentLine())
            {
                (assist ? pnlResultPaymentAssist : pnlResultPayment).Visible = true;
                (assist ? lblResultPaymentAssist : lblResultPayment).Text = ddTransactionType.SelectedItem.Text + " was processed.";
                oAccount acc = Account;
                PopulatePageFormValues(ref acc);
                BindAccountData(acc);
                BindBillingsToAllocate();
                if (assist)
                    BindAssistedBillingsToAllocate();
                txtPaymentBalance.Text = txtAccBalance.Value;
            }
            upPayment.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Posts a payment or journal as one account line, then allocates a payment's or credit's amount across the billings
    /// ticked in lstBillings, in list order, as PostPaymentAssistLine does for assistants: each billing takes up to its open
    /// balance and records "paymentId:amount"; the payment records the billing ids and the total allocated. A debit
    /// journal raises the balance and is not allocated. Without a payment method nothing is posted.
    /// </summary>
    private bool PostPaymentLine()
    {
        if (Account == null)
        {
            Response.Redirect("/home", false);
            return false;
        }
        if (ddPaymentMethod.SelectedValue == "")
        {
            pnlResultPayment.Visible = true;
            lblResultPayment.Text = "Please provide a payment method";
            return false;
        }
        oAccount pay = (oAccount)utils.CloneObject(Account);
        oMedicalDoctor doc = Rows<oMedicalDoctor>("recId", ddPaymentDoctor.SelectedValue).FirstOrDefault() ?? new oMedicalDoctor();
        decimal amount = 0;
        decimal.TryParse(txtPaymentAmount.Value, out amount);
        txtPaymentAmount.Value = utils.returnFormattedDecimal(Convert.ToString(amount));
        bool debit = ddPaymentMethod.SelectedValue == "DEBT";

        pay.procedureType = ddTransactionType.SelectedValue == "JN" ? (debit ? "DJ" : "CJ") : "PM";
        pay.procedureCode = ddPaymentMethod.SelectedValue;
        pay.procedureDescription = ddTransactionType.SelectedItem.Text + " - " + ddPaymentMethod.SelectedItem.Text;
        pay.qty = 1;
        pay.amount = debit ? amount : amount * (-1);
        pay.dateOfService = utils.formatStringToDate(txtPaymentDate.Value);
        pay.dateOfTransaction = pay.dateOfService;
        pay.dateOfCapture = DateTime.Now;
        pay.serviceType = "T";
        pay.placeOfService = 11;
        pay.planCode = "";
        pay.claimSend = false;
        pay.isVisible = true;
        pay.doctor = doc.surname + ", " + doc.title + " " + doc.initials;
        pay.doctorNo = doc.recId;
        pay.practiceNo = doc.practiceId;
        pay.sequence = xData.GetNextSequence(pay.dateOfService, pay.surfaceItemId, false);
        pay.runningBal = xData.GetAccountBalance(pay.surfaceItemId) + pay.amount;
        pay.recId = xData.SaveTyped("recId", typeof(oAccount), pay, "pal_", false);

        decimal allocAmt = debit ? 0 : amount;
        foreach (ListItem listItem in lstBillings.Items)
        {
            if (!listItem.Selected || allocAmt <= 0)
                continue;
            foreach (oAccount ac in Rows<oAccount>("recId", listItem.Value))
            {
                decimal part = Math.Min(ac.amount - ac.allocated, allocAmt);
                ac.allocated += part;
                ac.allocatedReference += (ac.allocatedReference == "" ? "" : ",") + pay.recId + ":" + part;
                if (xData.UpdateTyped("recId", ac.recId.ToString(), typeof(oAccount), ac, "pal_", false))
                {
                    pay.allocated += part;
                    pay.allocatedReference += (pay.allocatedReference == "" ? "" : ",") + ac.recId;
                    allocAmt -= part;
                }
            }
        }
        return xData.UpdateTyped("recId", pay.recId.ToString(), typeof(oAccount), pay, "pal_", false);
    }
    #endregion
}
