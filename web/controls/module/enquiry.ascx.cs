/*
 * Maintains a patient account from its enquiry screen. It posts assistant payment or credit lines
 * and spreads them over selected billing lines. It also prices billing and edit lines from tariff
 * rates and modifiers, fills diagnosis options, resets the posting form, saves claim notes, and
 * opens the billing, payment and statement dialogs. Account is loaded from Session["account"] in
 * Page_Load before any other work, and SetupControl runs only on the first request. Handlers share
 * state through the Account property and the session keys "user", "modList", "AllocPayment" and
 * "AllocPaymentAssist". Most methods catch their own exceptions, log them through
 * exception.HandleException and redirect to /error without ending the response.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using framework_business;
using framework_business.pNums;
using framework_library;
using System.Reflection;

using Telerik.Web.UI;

using System.Net.Mail;

///
/// Enquiry Module
///
public partial class controls_module_enquiry : framework_business.ICanvasBase, framework_business.IControlBase
{
    /// <summary>
    /// Posts one negative account line for the amount and method chosen in the payment-assist form,
    /// then marks that amount against the billing lines selected in lstBillingsAssist. It returns
    /// true only after a line with a positive recId has been processed; it returns false when there
    /// is no account or an exception occurs.
    /// </summary>
    private bool PostPaymentAssistLine()
    {
        // Set to true only at the end of the allocation block, so every early exit reports false.
        bool insertCompleted = false;

        try
        {
            if (Account != null)
            {
                oAccount acc = Account;

                oAccount copyAcc = new oAccount();

                // The VAT rate comes from the practice setup; it is used for the ex-VAT gross-up
                // and is stored on the new line.
                oSetup su = handler.ReturnSetup();
                decimal vatRate = su.vatRate;

                if (su.vatRegistered)
                {
                    // A VAT-registered setup with a zero or negative rate falls back to 14, so the
                    // gross-up below never uses 0.
                    if (vatRate <= decimal.Zero)
                        vatRate = 14m;
                }

                // When a prepared line is waiting in session, it is reused as is; only its
                // description prefix is switched for the CRED method, and it is persisted later by
                // the UpdateTyped calls.
                if (utils.verifySession("AllocPaymentAssist"))
                {
                    copyAcc = (oAccount)Session["AllocPaymentAssist"];

                    if (ddPaymentAssistMethod.SelectedValue == "CRED")
                        copyAcc.procedureDescription = copyAcc.procedureDescription.Replace("Assistant Payment - ", "Assistant Credit - ");
                }
                else
                {
                    // A fresh line is cloned from the current account so patient and surface
                    // fields carry over, and the billing fields are then overwritten below.
                    copyAcc = (oAccount)utils.CloneObject(acc);

                    oMedicalDoctor doc = new oMedicalDoctor();
                    // Takes only the first doctor matching the dropdown; with no match, doc stays
                    // an empty object and its fields feed the line unchanged.
                    foreach (oMedicalDoctor md in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalDoctor), "recId", ddPaymentAssistDoctor.SelectedValue))
                    {
                        doc = md;
                        break;
                    }

                    oMedicalPractice practice = new oMedicalPractice();
                    // The practice is looked up through the doctor's practiceId, and only its
                    // isAstPaymentExVat flag is used here.
                    foreach (oMedicalPractice mp in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalPractice), "recId", doc.practiceId.ToString()))
                    {
                        practice = mp;
                        break;
                    }

                    // A payment method is required; without one the user sees a message and
                    // nothing is saved in this branch.
                    if (this.ddPaymentAssistMethod.SelectedValue != null && this.ddPaymentAssistMethod.SelectedValue != string.Empty)
                    {
                        copyAcc.procedureCode = this.ddPaymentAssistMethod.SelectedValue;

                        if (ddPaymentAssistMethod.SelectedValue == "CRED")
                            copyAcc.procedureDescription = "Assistant Credit - " + this.ddPaymentAssistMethod.SelectedItem.Text;
                        else
                            copyAcc.procedureDescription = "Assistant Payment - " + this.ddPaymentAssistMethod.SelectedItem.Text;

                        copyAcc.procedureType = "PA";

                        copyAcc.qty = 1m;

                        decimal nUnitPrice = 0;
                        // TryParse leaves 0 for text that is not a number, and the field is
                        // rewritten with the formatted value so the user sees the amount actually
                        // used.
                        decimal.TryParse(this.txtPaymentAssistAmount.Value, out nUnitPrice);

                        this.txtPaymentAssistAmount.Value = utils.returnFormattedDecimal(Convert.ToString(nUnitPrice));

                        copyAcc.dateOfService = utils.formatStringToDate(txtPaymentAssistDate.Value);

                        copyAcc.vatRate = vatRate;

                        copyAcc.serviceType = "T";
                        copyAcc.placeOfService = 11;
                        copyAcc.inHospital = false;
                        copyAcc.category = 0;
                        copyAcc.authorisationNo = "";
                        copyAcc.referringDocNo = "";
                        copyAcc.referringDoctor = "";
                        copyAcc.dateOfCapture = DateTime.Now;
                        copyAcc.dateOfTransaction = copyAcc.dateOfService;

                        // Amounts are stored negative because the line reduces the balance. For
                        // example, 100 entered with a VAT rate of 15 and an ex-VAT practice gives
                        // round(100 * 1.15, 2) = 115.00, stored as -115.00; otherwise the line is
                        // -100.
                        if (su.vatRegistered && practice.isAstPaymentExVat)
                            copyAcc.amount = Math.Round((nUnitPrice * ((100 + vatRate) / 100)),2) * (-1);
                        else
                            copyAcc.amount = nUnitPrice * (-1);

                        copyAcc.liablePat = 0;
                        copyAcc.liableMed = 0;
                        copyAcc.isVisible = true;
                        copyAcc.planCode = "";
                        copyAcc.receiptNo = 0;
                        // The sequence is taken for the service date and surface item, so the line
                        // orders among the other lines of that day.
                        copyAcc.sequence = xData.GetNextSequence(utils.formatStringToDate(txtPaymentAssistDate.Value), copyAcc.surfaceItemId, false);
                        copyAcc.doctor = doc.surname + ", " + doc.title + " " + doc.initials;
                        copyAcc.doctorNo = doc.recId;
                        copyAcc.practiceNo = doc.practiceId;
                        // The running balance is the stored balance plus this negative amount,
                        // worked out before the save.
                        copyAcc.runningBal = xData.GetAccountBalance(copyAcc.surfaceItemId) + copyAcc.amount;
                        // SaveTyped returns the new key, and the allocation below only runs when
                        // it is positive.
                        copyAcc.recId = xData.SaveTyped("recId", typeof(oAccount), copyAcc);
                    }
                    else
                    {
                        // invalid code - provide indication to user
                        this.pnlResultPaymentAssist.Visible = true;
                        this.lblResultPaymentAssist.Text = "Please provide a payment method";
                    }
                }

                if (copyAcc.recId > 0)
                {
                    // may be multiple allocations
                    bool lineAllocated = false;
                    // allocAmt is the positive amount still to be placed, and it shrinks as
                    // selected lines absorb it.
                    decimal allocAmt = Math.Abs(copyAcc.amount);

                    // Selected items are visited in list order; once allocAmt reaches zero, later
                    // selections are skipped.
                    foreach (System.Web.UI.WebControls.ListItem listItem in this.lstBillingsAssist.Items)
                    {
                        if (listItem.Selected)
                        {
                            if (allocAmt > decimal.Zero)
                            {
                                // int.Parse throws on a value that is not numeric, which lands in
                                // the outer catch and redirects to /error.
                                int nWorkingId = int.Parse(listItem.Value.ToString());

                                if (nWorkingId > 0)
                                {
                                    // update this item with the ramount
                                    foreach (oAccount ac in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", nWorkingId.ToString(), "dateOfService,sequence"))
                                    {
                                        // Each billing line found adds " -" and its procedure code
                                        // to the posted line's description.
                                        copyAcc.procedureDescription = copyAcc.procedureDescription + " -" + ac.procedureCode;

                                        // The open amount is what is still unallocated on the
                                        // billing line.
                                        decimal itemOpenAmt = ac.amount - ac.allocatedAssist;

                                        // An exact match closes the billing line, and its
                                        // reference gains "postedId:amount", comma separated from
                                        // earlier entries.
                                        if (itemOpenAmt == allocAmt)
                                        {
                                            ac.allocatedAssist = ac.amount;

                                            if (ac.allocatedAssistReference == string.Empty)
                                                ac.allocatedAssistReference = copyAcc.recId.ToString() + ":" + Convert.ToString(itemOpenAmt);
                                            else
                                                ac.allocatedAssistReference += "," + copyAcc.recId.ToString() + ":" + Convert.ToString(itemOpenAmt);

                                            // allocAmt is only cleared when the billing line
                                            // update succeeds; after a failed update the amount
                                            // stays available for the next selection.
                                            if (xData.UpdateTyped("recId", ac.recId.ToString(), typeof(oAccount), ac))
                                            {
                                                if (copyAcc.allocatedAssistReference == string.Empty)
                                                    copyAcc.allocatedAssistReference = ac.recId.ToString();
                                                else
                                                    copyAcc.allocatedAssistReference += "," + ac.recId.ToString() + ":" + Convert.ToString(itemOpenAmt);

                                                allocAmt = decimal.Zero;
                                            }
                                        }
                                        else if (itemOpenAmt > allocAmt)
                                        {
                                            ac.allocatedAssist = ac.allocatedAssist + allocAmt;

                                            if (ac.allocatedAssistReference == string.Empty)
                                                ac.allocatedAssistReference = copyAcc.recId.ToString() + ":" + Convert.ToString(allocAmt);
                                            else
                                                ac.allocatedAssistReference += "," + copyAcc.recId.ToString() + ":" + Convert.ToString(allocAmt);

                                            if (xData.UpdateTyped("recId", ac.recId.ToString(), typeof(oAccount), ac))
                                            {
                                                if (copyAcc.allocatedAssistReference == string.Empty)
                                                    copyAcc.allocatedAssistReference = ac.recId.ToString();
                                                else
                                                    copyAcc.allocatedAssistReference += "," + ac.recId.ToString();

                                                allocAmt = decimal.Zero;
                                            }
                                        }
                                        else if (allocAmt > itemOpenAmt)
                                        {
                                            ac.allocatedAssist = ac.amount;

                                            if (ac.allocatedAssistReference == string.Empty)
                                                ac.allocatedAssistReference = copyAcc.recId.ToString() + ":" + Convert.ToString(itemOpenAmt);
                                            else
                                                ac.allocatedAssistReference += "," + copyAcc.recId.ToString() + ":" + Convert.ToString(itemOpenAmt);

                                            if (xData.UpdateTyped("recId", ac.recId.ToString(), typeof(oAccount), ac))
                                            {
                                                if (copyAcc.allocatedAssistReference == string.Empty)
                                                    copyAcc.allocatedAssistReference = ac.recId.ToString();
                                                else
                                                    copyAcc.allocatedAssistReference += "," + ac.recId.ToString();

                                                allocAmt -= itemOpenAmt;
                                            }
                                        }
                                    }

                                    // Set for any positive id, even when no account row matched
                                    // it.
                                    lineAllocated = true;
                                }
                            }
                        }
                    }

                    // When selected lines could not absorb the full amount, the posted line is cut
                    // down to the allocated part and a second line carries the rest. For example,
                    // -300 with 250 allocated becomes -250, and a new -50 line is added.
                    if (allocAmt > decimal.Zero && lineAllocated)
                    {
                        // The CA procedure type is only set for credits on this split path.
                        if (ddPaymentAssistMethod.SelectedValue == "CRED")
                            copyAcc.procedureType = "CA";

                        copyAcc.amount = (Math.Abs(copyAcc.amount) - allocAmt) * (-1);
                        // Adding back the unplaced amount keeps the posted line's running balance
                        // consistent with its reduced amount.
                        copyAcc.runningBal += allocAmt;

                        if (xData.UpdateTyped("recId", copyAcc.recId.ToString(), typeof(oAccount), copyAcc))
                        {
                            // The leftover clone starts with recId 0 and an empty reference so
                            // SaveTyped inserts it as a separate, unallocated line.
                            oAccount leftoverAcc = (oAccount)utils.CloneObject(copyAcc);
                            leftoverAcc.recId = 0;
                            leftoverAcc.allocatedAssistReference = "";
                            leftoverAcc.amount = allocAmt * (-1);
                            // Subtracting the leftover returns the running balance to the value it
                            // had before the split, since the leftover line then applies the rest.
                            leftoverAcc.runningBal -= allocAmt;
                            // The leftover line sorts after the allocated one.
                            leftoverAcc.sequence = leftoverAcc.sequence + 1;
                            leftoverAcc.recId = xData.SaveTyped("recId", typeof(oAccount), leftoverAcc);
                        }
                    }
                    else
                        xData.UpdateTyped("recId", copyAcc.recId.ToString(), typeof(oAccount), copyAcc);

                    insertCompleted = true;

                    // The prepared session line is removed only after success, so a failed post
                    // can be retried with it.
                    utils.disposeSession("AllocPaymentAssist");
                }
            }
            else
                Response.Redirect("/home", false);
        }
        catch (Exception ex)
        {
            // Redirect passes false so the response is not ended here, and the method still
            // returns insertCompleted.
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }

        return insertCompleted;
    }

    /// <summary>
    /// Prices the new-billing form and writes back the unit price, total and the scheme or patient
    /// liable amounts. When includeTrf is true the unit price comes from the tariff; otherwise the
    /// typed price is used.
    /// </summary>
    private void CalculateAmount(bool includeTrf)
    {
        decimal itemQuantity = 0;
        decimal.TryParse(this.txtBillingQty.Text, out itemQuantity);

        decimal itemUnitPrice = 0;

        if (!includeTrf)
            decimal.TryParse(this.txtBillingUnitPrice.Text, out itemUnitPrice);
        else
        {
            // The tariff is matched on plan and procedure code together, and only the first rate
            // found is used because of the break below.
            foreach (oTariffRate est in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffRate), "planCode,procedureCode", ddBillingTariff.SelectedValue + "," + txtBillingCode.Text))
            {
                // Every place-of-service row matching the selected indicator is visited, so the
                // last one decides the rate.
                foreach (oPlaceOfService pos in xData.GetTypedByCriteriaSpecific("recId", typeof(oPlaceOfService), "indicator", ddPlaceOfservice.SelectedValue.ToString()))
                {
                    // These two procedure codes take the flat rate at any site; other codes take
                    // the in-hospital or out-of-hospital rate by rateType, and any other rateType
                    // leaves the price at 0.
                    if (est.procedureCode == "C2" || est.procedureCode == "3602")
                    {
                        itemUnitPrice = est.rate;
                    }
                    else
                    {
                        if (pos.rateType == "IH")
                        {
                            itemUnitPrice = est.iHRate;
                        }
                        if (pos.rateType == "OH")
                        {
                            itemUnitPrice = est.oHRate;
                        }
                    }
                }

                // Runs only when a tariff rate was found; with none, the price stays 0 and the
                // text box keeps its old value.
                txtBillingUnitPrice.Text = utils.returnFormattedDecimal(Convert.ToString(itemUnitPrice));

                break;
            }
        }

        decimal itemTotal = 0;
        decimal itemModVal = 0;

        if (ddBillingModifier.SelectedValue != null && ddBillingModifier.SelectedValue != "")
        {
            // The modifier is a percentage of the price. For example, a price of 200 with modifier
            // 150 gives 200 * 0.5 = 100, so 300; modifier 80 gives -40, so 160; and 100 leaves the
            // price unchanged. The last matching procedure with a positive modifier wins.
            foreach (oMedicalProcedure mod in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "code", ddBillingModifier.SelectedValue))
            {
                if (mod.modifier > decimal.Zero)
                    itemModVal = (itemUnitPrice * ((mod.modifier - 100m) / 100m));
            }

            if (itemModVal != decimal.Zero)
                itemUnitPrice = itemUnitPrice + itemModVal;
        }

        //calculate submiot
        if (itemQuantity > decimal.Zero)
            itemTotal = itemUnitPrice * itemQuantity;
        else
        {
            // A zero or unparseable quantity counts as one, and the field is reset so the form
            // shows it.
            itemTotal = itemUnitPrice;
            this.txtBillingQty.Text = "1";
        }

        this.txtBillingTotal.Value = utils.returnFormattedDecimal(Convert.ToString(itemTotal));


        // Only the first plan with the selected code is used. Indicator 0 puts the whole total on
        // the scheme, and any other value puts it on the patient. With no plan, both liable fields
        // keep their previous values.
        foreach (oTariffPlan plan in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", ddBillingTariff.SelectedValue))
        {
            // got the plan
            if (plan.liableIndicator == 0)
            {
                txtBillingLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(itemTotal));
                txtBillingLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(0));
            }
            else
            {
                txtBillingLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(0));
                txtBillingLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(itemTotal));
            }

            break;
        }
    }
    /// <summary>
    /// Prices the edit-line form in the same way as CalculateAmount. It adds one case where
    /// modifier "0011" prices the line from minutes instead of from the tariff.
    /// </summary>
    private void CalculateAmountEditLine(bool includeTrf)
    {
        decimal itemQuantity = 0;
        decimal.TryParse(this.txtEditLineQty.Text, out itemQuantity);

        decimal itemUnitPrice = 0;

        if (!includeTrf)
            decimal.TryParse(this.txtEditLineUnitPrice.Text, out itemUnitPrice);
        else
        {
            foreach (oTariffRate est in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffRate), "planCode,procedureCode", ddEditLineTariff.SelectedValue + "," + txtEditLineCode.Text))
            {
                foreach (oPlaceOfService pos in xData.GetTypedByCriteriaSpecific("recId", typeof(oPlaceOfService), "indicator", ddEditLineServiceSite.SelectedValue.ToString()))
                {
                    if (est.procedureCode == "C2" || est.procedureCode == "3602")
                    {
                        itemUnitPrice = est.rate;
                    }
                    else
                    {
                        if (pos.rateType == "IH")
                        {
                            itemUnitPrice = est.iHRate;
                        }
                        if (pos.rateType == "OH")
                        {
                            itemUnitPrice = est.oHRate;
                        }
                    }
                }

                txtEditLineUnitPrice.Text = utils.returnFormattedDecimal(Convert.ToString(itemUnitPrice));

                break;
            }
        }


        decimal itemTotal = 0;
        decimal itemModVal = 0;

        if (ddEditLineModifier.SelectedValue != null && ddEditLineModifier.SelectedValue != "")
        {
            // For "0011" the price is minutes / 30 * (12 * 16.998), so 60 minutes gives 2 *
            // 203.976 = 407.952. This replaces the tariff price, and itemModVal stays 0.
            // Convert.ToDecimal throws on text that is not numeric, and this method has no catch
            // of its own.
            if (ddEditLineModifier.SelectedValue == "0011")
            {
                decimal nChargeRate = 16.998m;
                itemUnitPrice = (Convert.ToDecimal(txtEditLineModMinutes.Text == "" ? "0" : txtEditLineModMinutes.Text) / 30) * (12m * nChargeRate);
            }
            else
            {
                foreach (oMedicalProcedure mod in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "code", ddEditLineModifier.SelectedValue))
                {
                    if (mod.modifier > decimal.Zero)
                        itemModVal = (itemUnitPrice * ((mod.modifier - 100m) / 100m));
                }
            }

            if (itemModVal != decimal.Zero)
                itemUnitPrice = itemUnitPrice + itemModVal;
        }

        //calculate submiot
        if (itemQuantity > decimal.Zero)
            itemTotal = itemUnitPrice * itemQuantity;
        else
        {
            itemTotal = itemUnitPrice;
            this.txtEditLineQty.Text = "1";
        }

        this.txtEditLineTotal.Value = utils.returnFormattedDecimal(Convert.ToString(itemTotal));


        foreach (oTariffPlan plan in xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", ddEditLineTariff.SelectedValue))
        {
            // got the plan
            if (plan.liableIndicator == 0)
            {
                txtEditLineLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(itemTotal));
                txtEditLineLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(0));
            }
            else
            {
                txtEditLineLiableScheme.Text = utils.returnFormattedDecimal(Convert.ToString(0));
                txtEditLineLiablePat.Text = utils.returnFormattedDecimal(Convert.ToString(itemTotal));
            }

            break;
        }

    }

    /// <summary>
    /// Resets and fills the new-billing additional-description dropdown from the procedure with the
    /// given code. It hides divNonMacro for macro codes and preselects the procedure's icd1 in
    /// ddEditLineICD10 when that value is listed.
    /// </summary>
    private void PopulateDiagnosisNew(string code)
    {
        try
        {
            // Each matching procedure resets the dropdown, and the loop only stops at one with an
            // icd1, so the result reflects the first match with an icd1, or else the last match.
            foreach (oMedicalProcedure ms in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "code", code))
            {
                this.ddBillingAdditionalDescription.ClearSelection();
                this.ddBillingAdditionalDescription.Enabled = false;
                this.ddBillingAdditionalDescription.Items.Clear();

                if (ms.codeType == (int)framework_business.pNums.CodeType.Macro)
                    divNonMacro.Visible = false;
                else
                    divNonMacro.Visible = true;

                if (ms.additionalDescription)
                {
                    this.ddBillingAdditionalDescription.Enabled = true;

                    // build up items
                    int i = 0;

                    DataTable tb = new DataTable();
                    tb.Columns.Add("Text");
                    tb.Columns.Add("Value");

                    DataRow rw = tb.NewRow();
                    rw["Text"] = "Select";
                    rw["Value"] = i;
                    tb.Rows.Add(rw);

                    // Options are '~' separated and get values 1..n after "Select" with value 0.
                    // For example, "Left~Right" gives Select=0, Left=1, Right=2. An empty string
                    // gives one blank option with value 1.
                    foreach (string stt in ms.additionalDescriptionOptions.Split('~'))
                    {
                        i++;
                        DataRow row = tb.NewRow();
                        row["Text"] = stt;
                        row["Value"] = i;
                        tb.Rows.Add(row);
                    }

                    this.ddBillingAdditionalDescription.DataSource = tb;
                    this.ddBillingAdditionalDescription.DataTextField = "Text";
                    this.ddBillingAdditionalDescription.DataValueField = "Value";
                    this.ddBillingAdditionalDescription.DataBind();
                }

                if (ms.icd1 != string.Empty)
                {
                    if (ddEditLineICD10.Items.FindByValue(ms.icd1) != null)
                        ddEditLineICD10.SelectedValue = ms.icd1;

                    break;
                }
            }
        }
        catch (Exception ex)
        {
            // The session user is handed to the exception handler along with the method name.
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Does the same for the edit-line form as PopulateDiagnosisNew, without the macro visibility
    /// toggle.
    /// </summary>
    private void PopulateDiagnosisEdit(string code)
    {
        try
        {
            foreach (oMedicalProcedure ms in xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "code", code))
            {
                this.ddEditLineAdditionalDescription.ClearSelection();
                this.ddEditLineAdditionalDescription.Enabled = false;
                this.ddEditLineAdditionalDescription.Items.Clear();

                if (ms.additionalDescription)
                {
                    this.ddEditLineAdditionalDescription.Enabled = true;

                    // build up items
                    int i = 0;

                    DataTable tb = new DataTable();
                    tb.Columns.Add("Text");
                    tb.Columns.Add("Value");

                    DataRow rw = tb.NewRow();
                    rw["Text"] = "Select";
                    rw["Value"] = i;
                    tb.Rows.Add(rw);

                    foreach (string stt in ms.additionalDescriptionOptions.Split('~'))
                    {
                        i++;
                        DataRow row = tb.NewRow();
                        row["Text"] = stt;
                        row["Value"] = i;
                        tb.Rows.Add(row);
                    }

                    this.ddEditLineAdditionalDescription.DataSource = tb;
                    this.ddEditLineAdditionalDescription.DataTextField = "Text";
                    this.ddEditLineAdditionalDescription.DataValueField = "Value";
                    this.ddEditLineAdditionalDescription.DataBind();
                }

                if (ms.icd1 != string.Empty)
                {
                    if (ddEditLineICD10.Items.FindByValue(ms.icd1) != null)
                    {
                        ddEditLineICD10.SelectedValue = ms.icd1;
                    }

                    break;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    #region CreateTestAccount
    /// TEST ACCOUNTS
    private void CreateTestAccount()
    {
        // With no session user, the new oUser's default recId becomes the account's userId.
        oUser acUser = new oUser();

        if (utils.verifySession("user"))
        {
            acUser = (oUser)Session["user"];
        }

        // Builds an account in memory with fixed patient details and assigns it to Account;
        // nothing is saved here.
        oAccount testAccount = new oAccount();

        testAccount.surfaceItemId = 1;

        testAccount.name = "John";
        testAccount.surname = "Doe";
        testAccount.title = "Mr";
        testAccount.initials = "JD";
        testAccount.idNumber = "0000000000000";
        testAccount.birthDate = new DateTime(1980, 1, 29);
        testAccount.patientCode = "01";
        testAccount.gender = "M";
        testAccount.planCode = "DISC";
        testAccount.medCode = "DISC";
        testAccount.userId = acUser.recId;

        Account = testAccount;
    }

    #endregion CreateTestAccount

    /// <summary>
    /// Returns the new-billing form to its defaults and drops "0011" entries from the session
    /// modifier list. Other entries are kept and the modifier repeater is rebound.
    /// </summary>
    private void ClearPostings()
    {
        try
        {
            this.txtBillingDate.Value = string.Empty;
            this.txtBillingCode.Text = string.Empty;

            this.BindFeesNew("", "");
            this.txtBillingQty.Text = "1";
            this.txtBillingUnitPrice.Text = "0.00";
            this.txtBillingTotal.Value = "0.00";
            this.txtBillingLiablePat.Text = "0.00";
            this.txtBillingLiableScheme.Text = "0.00";
            // This needs an item with an empty value in the list, since ListControl rejects a
            // value it does not contain, and the catch would then redirect.
            this.ddBillingModifier.SelectedValue = "";

            List<string> ml = new List<string>();

            if (utils.verifySession("modList"))
            {
                ml = (List<string>)Session["modList"];
            }

            List<string> mlclr = new List<string>();
            // cycle through and remove current loaded mod list, saving none 0011s
            foreach (string mod in ml)
            {
                // Entries of three characters or fewer are dropped too. For example, ["0011x",
                // "0018", "AB"] keeps only "0018".
                if (mod.Length > 3 && mod.Substring(0, 4) != "0011")
                    mlclr.Add(mod);
            }

            // An empty result stores null, so BindModList binds an empty list.
            if (mlclr.Count > 0)
                Session["modList"] = mlclr;
            else
                Session["modList"] = null;

            this.BindModList();

            this.btnMods.Enabled = false;
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    /// <summary>
    /// Binds rptModifier to the session modifier list, or to an empty list when the key is absent.
    /// </summary>
    private void BindModList()
    {
        List<string> ml = new List<string>();

        if (utils.verifySession("modList"))
        {
            ml = (List<string>)Session["modList"];
        }

        rptModifier.DataSource = ml;
        rptModifier.DataBind();
    }

    /// <summary>
    /// Saves an active claim note under the Account module for the given entity, stamped with the
    /// current time and the session user. A missing user is caught and logged without a redirect,
    /// so the caller carries on.
    /// </summary>
    private void AddClaimNote(int noteEntityId, string noteTitle, string noteCaption)
    {
        try
        {
            oNote note = new oNote();

            note.moduleId = (int)framework_business.pNums.Module.Account;
            note.typeId = (int)framework_business.pNums.NoteType.ClaimNote;
            note.entityId = noteEntityId;

            note.title = noteTitle;
            note.caption = noteCaption;
            note.dateSaved = DateTime.Now;
            // The cast requires Session["user"] to hold an oUser.
            note.userIdSaved = ((oUser)Session["user"]).recId;
            note.isActive = true;

            // NotesFieldName ties the note to the field set when the page first loaded.
            note.fieldName = NotesFieldName;

            note.recId = xData.SaveTyped("recId", typeof(oNote), note);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
        }
    }

    #region security
    /// 
    /// Security Section Begin
    /// 
    private bool AllowCreditNotes()
    {
        bool isAvail = false;

        try
        {
            if (utils.verifySession("user"))
            {
                oUser user = (oUser)Session["user"];

                foreach (oUserAccess ua in xData.GetTypedByCriteriaSpecific("recId", typeof(oUserAccess), "userId", user.recId.ToString()))
                {
                    if (ua.allowCredit)
                        isAvail = true;
                }
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }

        return isAvail;
    }

    #endregion security

    #region Events
    /// 
    /// Events
    /// 
    protected void Page_Load(object sender, EventArgs e)
    {
        // When Session["account"] is missing the handler returns at once, leaving the control
        // unpopulated.
        try
        {
            if (utils.verifySession("account"))
                this.Account = (oAccount)Session["account"];
            else
                return;

            oAccount acc = Account;

            // Form values are refreshed on every request, postbacks included.
            PopulatePageFormValues(ref acc);

            // The first load moves the note field name from session into NotesFieldName and clears
            // the key, so it applies once.
            if (!Page.IsPostBack)
            {
                // reset note
                if (utils.verifySession("noteSurfaceFieldName"))
                {
                    this.NotesFieldName = Session["noteSurfaceFieldName"].ToString();
                    utils.disposeSession("noteSurfaceFieldName");
                }

                SetMultiplePatient(acc);

                SetupControl(acc);
            }
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    /// <summary>
    /// Prepares the control on first load. It clears per-visit session state, re-enables the
    /// payment inputs and pushes profile changes to the stored lines before the binds. It then
    /// binds the lookups, sets default dates and applies the user's role and credit rights.
    /// </summary>
    private void SetupControl(oAccount acc)
    {
        // reset sessions
        Session["billingLines"] = null;
        Session["modList"] = null;

        // Only "AllocPayment" is cleared here; "AllocPaymentAssist" is removed by
        // PostPaymentAssistLine after a successful post.
        Session["AllocPayment"] = null;

        this.txtPaymentDate.Disabled = false;
        this.ddPaymentDoctor.Enabled = true;
        this.ddPaymentMethod.Enabled = true;
        this.txtPaymentAmount.Disabled = false;

        // cater for new email address details here
        UpdateAccountDataFromProfile(acc);

        BindAccountData(acc);

        BindTariffs(acc);

        BindFeesNew("", "");
        BindFeesEdit("", "");

        BindModifiers();

        BindDoctors();

        BindServiceSites();

        BindICD10s();

        this.txtPaymentDate.Value = DateTime.Now.ToString("dd/MM/yyyy");

        this.txtPaymentAssistDate.Value = DateTime.Now.ToString("dd/MM/yyyy");
        this.txtStatementDate.Value = DateTime.Now.ToString("dd/MM/yyyy");

        // The statement range runs from the first service date on the account to today.
        this.txtStatementDateFrom.Value = GetFirstDateForStatement();

        this.txtStatementDateTo.Value = DateTime.Now.ToString("dd/MM/yyyy");

        if (utils.verifySession("user"))
        {
            oUser user = (oUser)Session["user"];
            
            // The comparison relies on the numeric order of UserType, so DataCaptureStaff and
            // every higher value see the actions.
            if (user.userType >= (int)framework_business.pNums.UserType.DataCaptureStaff)
                divActions.Visible = true;
            else
                divActions.Visible = false;

            // The Journal type is removed if any access row for the user lacks credit rights.
            foreach (oUserAccess ua in xData.GetTypedByCriteriaSpecific("recId", typeof(oUserAccess), "userId", user.recId.ToString()))
            {
                if (!ua.allowCredit)
                    ddTransactionType.Items.Remove(ddTransactionType.Items.FindByText("Journal"));
            }
        }
    }

    /// <summary>
    /// Returns the earliest service date of the account's lines, ordered by dateOfService, as
    /// dd/MM/yyyy, or today when the account has no lines.
    /// </summary>
    private string GetFirstDateForStatement()
    {
        DateTime startDate = DateTime.Now;

        foreach (oAccount ac in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", Account.surfaceItemId.ToString(), "dateOfService"))
        {
            startDate = ac.dateOfService;
            break; // first row
        }

        return startDate.ToString("dd/MM/yyyy");
    }

    /// <summary>
    /// Copies the profile and patient fields of the given account onto each stored line of the same
    /// surface item that matches isVisible and claimSend = 1. Lines whose latest claim response
    /// meets either condition below are skipped.
    /// </summary>
    private void UpdateAccountDataFromProfile(oAccount acc)
    {

        bool canUpdate = false;
        // get account based on surface item
        foreach (oAccount ac in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,isVisible,claimSend", acc.surfaceItemId.ToString() + ",1,1"))
        {
            // canUpdate is reset for every line, so a response that blocks one line does not block
            // the next.
            canUpdate = true;

            if (ac.claimSent)
            {
                // Only the newest response for the invoice is checked, because the results are
                // ordered by recId DESC and the loop breaks after one.
                foreach (oMSClaimResponse msr in xData.GetTypedByCriteriaSpecific("recId", typeof(oMSClaimResponse), "claimRefNo", ac.invoiceNo.ToString(), "recId DESC"))
                {
                    if (msr.respondingParty == "02" || msr.msDeliveryTypeInd == "03")
                        canUpdate = false;

                    break;
                }
            }

            if (canUpdate)
            {
                ac.title = acc.title;
                ac.name = acc.name;
                ac.surname = acc.surname;
                ac.initials = acc.initials;
                ac.idNumber = acc.idNumber;
                ac.gender = acc.gender;
                ac.postalAddress = acc.postalAddress;
                ac.birthDate = acc.birthDate;
                ac.email = acc.email;
                ac.patientNumber = acc.patientNumber;
                ac.patientTitle = acc.patientTitle;
                ac.patientName = acc.patientName;
                ac.patientSurname = acc.patientSurname;
                ac.patientInitials = acc.patientInitials;
                ac.medAidNumber = acc.medAidNumber;
                ac.patientCode = acc.patientCode;
                ac.medCode = acc.medCode;
                ac.medAidName = acc.medAidName;
                ac.iodEmployerName = acc.iodEmployerName;
                ac.iodEmployerRegNo = acc.iodEmployerRegNo;
                ac.iodEmployeeNo = acc.iodEmployeeNo;
                ac.isIOD = acc.isIOD;
                ac.iodRefNo = acc.iodRefNo;
                ac.iodDate = acc.iodDate;

                xData.UpdateTyped("recId", ac.recId.ToString(), typeof(oAccount), ac);
            }
        }

    }

    /// <summary>
    /// Opens the new-billing dialog. It prefills the referring doctor from the newest line that has
    /// one and shows the latest patient billing note in its own dialog. It then registers the
    /// client scripts for the dialogs and the date pickers.
    /// </summary>
    protected void btnNewBilling_Click(object sender, EventArgs e)
    {
        try
        {
            BindBillingLines();
            
            ArrayList billingNotes = new ArrayList();

            if (Account != null)
            {
                oAccount acc = Account;
                foreach (oAccount ac in xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", acc.surfaceItemId.ToString(), "recId DESC"))
                {
                    // "0" and empty both count as no referring doctor, so the search moves on to
                    // older lines.
                    if (ac.referringDocNo != "0" && ac.referringDocNo != string.Empty)
                    {
                        this.txtRefDocNo.Text = ac.referringDocNo;
                        this.txtRefDocName.Text = ac.referringDoctor;
                        break;
                    }

                }

                // Notes are filtered by the Patient module, the surface item and the Billing type,
                // newest first, and only the first caption is shown.
                billingNotes = xData.GetTypedByCriteriaSpecific("recId", typeof(oNote), "moduleId,entityId,typeId", ((int)framework_business.pNums.Module.Patient).ToString() + "," + acc.surfaceItemId + "," + ((int)framework_business.pNums.NoteType.Billing).ToString(), "recId DESC");
                foreach (oNote note in billingNotes)
                {
                    lblBillingNote.Text = note.caption;
                    upBillingNote.Update();
                    break;
                }


            }

            this.txtBillingCode.Focus();

            pnlResultBilling.Visible = false;

            // Each startup script uses its own key, since a key already registered for the page
            // type is not registered again.
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                        "myBillingModal",
                        "$('#modBilling').modal();",
                        true);

            // The note dialog opens only when at least one billing note exists.
            if (billingNotes.Count > 0)
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                        "myBillingNoteModal",
                        "$('#modBillingNote').modal();",
                        true);
            }

            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                      "billingPicker",
                      "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ",
                      true);

            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                       "setLoadOptions",
                       "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};",
                       true);

            this.upBilling.Update();
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }

    #region NewPayment

    /// <summary>
    /// Resets and opens the payment dialog. Payment is selected as the transaction type when the
    /// list offers it, and methods are bound for the selected type.
    /// </summary>
    protected void lnkNewPayment_Click(object sender, EventArgs e)
    {
        try
        {
            BindBillingsToAllocate();
            BindTransactionTypes();

            if (this.ddTransactionType.Items.FindByText("Payment") != null)
                this.ddTransactionType.SelectedIndex = this.ddTransactionType.Items.IndexOf(this.ddTransactionType.Items.FindByText("Payment"));

            BindPaymentMethods(this.ddTransactionType.SelectedValue);
            this.ddPaymentMethod.Focus();

            pnlResultPayment.Visible = false;
            this.txtPaymentAmount.Value = "";

            // Clearing the stored allocation stops a previous transaction's allocation from
            // carrying into this one.
            Session["AllocPayment"] = null;

            this.txtPaymentDate.Disabled = false;
            this.ddPaymentDoctor.Enabled = true;
            this.ddPaymentMethod.Enabled = true;
            this.txtPaymentAmount.Disabled = false;
            this.btnTakePayment.Text = "Process Transaction";
            this.lblPaymentHeading.Text = "New Transaction";

            // The balance shown is the account balance already on the page, reformatted.
            this.txtPaymentBalance.Text = utils.returnFormattedDecimal(Convert.ToString(txtAccBalance.Value));

            upPayment.Update();

            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                        "myPaymentModal",
                        "$('#modPayment').modal();",
                        true);

            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                      "paymentPicker",
                      "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ",
                      true);

            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                       "setLoadOptions",
                       "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};",
                       true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    #endregion NewPayment

    #region DisplayStatement

    /// <summary>
    /// Opens the statement dialog with cleared email results, the email options visible and the
    /// patient options set for the account.
    /// </summary>
    protected void lnkStatement_Click(object sender, EventArgs e)
    {
        try
        {
            lblEmailResultMedical.Text = "";
            lblEmailResultPatient.Text = "";
            lblEmailResultPractice.Text = "";

            chkEmailPatient.Checked = false;
            chkEmailMedicalAid.Visible = true;
            chkEmailPractice.Visible = true;
            btnCreateStatement.Visible = true;

            SetMultiplePatientStatement(Account);

            upStatement.Update();

            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                        "myStatementModal",
                        "$('#modStatement').modal();",
                        true);

            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                      "statementPicker",
                      "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); ; ",
                      true);
        }
        catch (Exception ex)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0, true);
            Response.Redirect("/error", false);
        }
    }
    #endregion DisplayStatement

    #endregion Events

}
