/*
 * Builds, prices and edits the billing lines of the current account in a web control, keeping page
 * fields, session values and stored accounts in step. Lines are read from and written to
 * framework_business.xData, while the session carries the active modifier list ("modList"), the
 * pending lines ("billingLines") and the arrival mode ("loadType"). ApplyModifier5toBillings
 * renumbers a claim, prices it by descending unit fee and passes every priced copy through
 * SetupModifedLine, which also rewrites other stored accounts that were allocated against the
 * line. PopulateEditLineValues and SaveEditLineValues move one line between the edit form and an
 * oAccount using the same conventions, such as "0005" living in modifier4 and an additional
 * description appended after " - ". Most methods log failures through HandleException and redirect
 * to /error without ending the response, so the caller carries on after a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;

public partial class controls_module_enquiry : framework_business.ICanvasBase, framework_business.IControlBase
{
        /// <summary>
        /// Finishes one priced line before it is returned. It scales amount by quantity, puts the
        /// whole amount on one liability side chosen by the tariff plan, and undoes any
        /// allocations. The billing itself is only changed in memory. Every account named in its
        /// allocatedReference is rewritten in the store here, so calling it has effects even if the
        /// result is later discarded.
        /// </summary>
        private void SetupModifedLine(ref oAccount billing)
        {
            // Quantities of 1 or less leave amount alone; otherwise it becomes the total, e.g.
            // amount 150 with qty 3 gives 450. A fractional qty such as 1.5 also multiplies,
            // giving 225.
            if (billing.qty > 1) billing.amount = billing.amount * billing.qty;
            // Default split, kept when no tariff plan has this planCode: everything on liableMed,
            // nothing on liablePat.
            billing.liableMed = billing.amount;
            billing.liablePat = 0;

            foreach (oTariffPlan objTarrifPlan in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", billing.planCode))
            {
                // Each matching plan overwrites the split, so with several matches the last one
                // decides. liableIndicator 0 keeps the whole amount on liableMed; any other value
                // moves all of it to liablePat.
                if (objTarrifPlan.liableIndicator == 0)
                {
                    billing.liableMed = billing.amount;
                    billing.liablePat = 0;
                }
                else
                {
                    billing.liableMed = 0;
                    billing.liablePat = billing.amount;
                }
            }

            //reverse any allocations as the related billing within same encounter will be changing
            if (billing.allocated > 0)
            {
                // allocatedReference is a comma-separated list whose entries are either a bare
                // number or a number followed by a colon and more text. Only the digits before the
                // first colon are used, so "57:30.00,61" yields 57 and 61.
                foreach (string allocations in billing.allocatedReference.Split(','))
                {
                    int intAllocateBillingNo = 0;
                    if (allocations.Contains(":")) int.TryParse(allocations.Substring(0, allocations.IndexOf(":")), out intAllocateBillingNo);
                    else int.TryParse(allocations, out intAllocateBillingNo);

                    // Entries that fail to parse stay 0 and are skipped, as are zero or negative
                    // ids.
                    if (intAllocateBillingNo > 0) //is patient receipt allocate id
                    {
                        foreach (oAccount objAccount in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "recId", intAllocateBillingNo.ToString()))
                        {
                            // The referenced account's own list is split first and then cleared,
                            // so it can be rebuilt from the split copy.
                            string[] allocatesFrom = objAccount.allocatedReference.Split(',');
                            objAccount.allocatedReference = string.Empty;
                            foreach (string s in allocatesFrom)
                            {
                                int AllocateBillingNo = 0;
                                if (s.Contains(":")) int.TryParse(s.Substring(0, s.IndexOf(":")), out AllocateBillingNo);
                                else int.TryParse(s, out AllocateBillingNo);

                                // Every id except this billing's recId is written back, and only
                                // as a bare number, so any text after a colon is dropped. For
                                // example, "12:5,40" with billing.recId 40 becomes "12", and a
                                // list holding only 40 becomes an empty string.
                                if (AllocateBillingNo > 0 && AllocateBillingNo != billing.recId)
                                {
                                    if (objAccount.allocatedReference == string.Empty) objAccount.allocatedReference = AllocateBillingNo.ToString();
                                    else  objAccount.allocatedReference += "," + AllocateBillingNo.ToString();
                                }
                            }

                            // Each referenced account is saved here, whatever then happens to the
                            // billing.
                            framework_business.xData.UpdateTyped("recId", objAccount.recId.ToString(), typeof(oAccount), objAccount);
                        }
                    }
                }

                // Cleared only when allocated was above zero; the billing is not saved here, so
                // the caller must store these values.
                billing.allocated = 0;
                billing.allocatedReference = "";
            }
        }

        /// <summary>
        /// Reprices a claim's lines when the session modifier list has an entry starting with
        /// "0005". Surgical primary lines are reduced by their rank of unit fee, companion lines
        /// with a modifier1 are priced from their primary, and the rest pass through. The result
        /// replaces the caller's list in the order received. Because billings is assigned only at
        /// the end, a failure part way through leaves the caller with its original list, but the
        /// sequence numbers and any accounts saved by SetupModifedLine stay changed.
        /// </summary>
        private void ApplyModifier5toBillings(ref ArrayList billings)
        {
            try
            {
                // An empty list is returned untouched.
                if (billings.Count > 0)
                {
                    ArrayList mod5Billings = new ArrayList();
                    List<string> modList = new List<string>();
                    // Without a modList session value the list stays empty, the check below is
                    // false and nothing is repriced. Each entry is cut to its first four
                    // characters, so an entry shorter than four throws and ends in the catch.
                    if (framework_library.utils.verifySession("modList")) modList = (List<string>)Session["modList"];
                    modList.Sort();

                    if (modList.Any(r => r.Substring(0, 4) == "0005")) //verify modifier 5 rules apply to/are activated/ in force in tarrif plan & surgical procedure
                    {
                        int intSeq = 0;
                        foreach (oAccount billing in billings)
                        {
                            intSeq += 1;
                            billing.sequence = intSeq;
                        }

                        DataTable dt = new DataTable();
                        DataView dv = framework_library.utils.ConvertListToDataTable(billings).DefaultView;
                        // Highest unitFee first, so the most expensive surgical line takes the 100
                        // percent slot, the next one 75, and so on.
                        dv.Sort = "unitFee DESC";

                        dt = dv.ToTable();
                        ArrayList billingsByFeeDesc = framework_library.utils.ConvertDataTableToList(dt, typeof(oAccount));
                        // Counts surgical primary lines across the whole claim, not per procedure
                        // code.
                        int lineCounter = 0;

                        // Only lines without modifier1 are treated as primary procedure lines.
                        // Lines with modifier1 are priced below against the first primary line that
                        // has the same procedure code. Lines not reached that way are kept below.
                        foreach (oAccount line in billingsByFeeDesc)
                        {
                            if (line.modifier1 == string.Empty)
                            {
                                // A line whose code has no oMedicalProcedure record never enters
                                // this loop and is picked up by the leftover pass below.
                                foreach (oMedicalProcedure objProcedure in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "code", line.procedureCode))
                                {
                                    decimal dcMod = 0;
                                    decimal dcModHaving = 0;
                                    if (objProcedure.codeType == (int)pNums.CodeType.Procedure && objProcedure.nonSurgical == false) //should be verified as a surgical procedure line - two surgeons can operate together ie 2 separate lines here
                                    {
                                        // Only procedure-type codes that are not flagged
                                        // nonSurgical are ranked and marked "0005" in modifier4.
                                        line.modifier4 = "0005";
                                        lineCounter += 1;
                                        // Rank to percentage: first 100, second 75, third 50, and
                                        // 25 for every later one.
                                        switch (lineCounter)
                                        {
                                            case 1: dcMod = 100; break;
                                            case 2: dcMod = 75; break;
                                            case 3: dcMod = 50; break;
                                            default: dcMod = 25; break;
                                        }
                                    }
                                    else
                                    {
                                        // Any other code type, or a non-surgical procedure, loses
                                        // an earlier "0005" mark. It is priced at full unit fee
                                        // without using up a rank.
                                        line.modifier4 = string.Empty;
                                        dcMod = 100;
                                    }

                                    // Turns the percentage into a signed fraction of unitFee. For
                                    // example, 75 gives -0.25, so unitFee 200 becomes 200 + 200 ×
                                    // -0.25 = 150; 100 gives 0 and leaves the fee as it is. The
                                    // price is rebuilt from unitFee, not from the stored amount.
                                    dcModHaving = (dcMod - 100) / 100;
                                    line.amount = line.unitFee + (line.unitFee * dcModHaving);

                                    // A copy is finished and collected, so the quantity
                                    // multiplication and allocation reversal touch only the copy.
                                    // line.amount keeps the per-unit reduced value that companion
                                    // lines read below.
                                    oAccount objAccount_loop = (oAccount)framework_library.utils.CloneObject(line);
                                    SetupModifedLine(ref objAccount_loop);
                                    mod5Billings.Add(objAccount_loop);

                                    // Companion lines are matched by procedure code. The inner
                                    // loop runs again for every primary line that shares that
                                    // code, so a match already added is skipped.
                                    foreach (oAccount companionLine in billingsByFeeDesc)
                                    {
                                        // Companions share the primary's procedure code, carry a
                                        // modifier1, and have no entry with their sequence in the
                                        // result yet.
                                        if (companionLine.procedureCode == line.procedureCode && companionLine.modifier1 != string.Empty && !mod5Billings.Cast<oAccount>().Any(b => b.sequence == companionLine.sequence))
                                        {
                                            // With modifier1 "0011" and a modifier2 value, the
                                            // amount comes from modifier2 alone and not from the
                                            // primary: modifier2 "60" gives 60 / 30 × (12 ×
                                            // 16.998) = 407.952. A non-numeric modifier2 makes
                                            // Convert.ToDecimal throw into the catch.
                                            if (companionLine.modifier1 == "0011" && companionLine.modifier2 != string.Empty)
                                            {
                                                decimal dcModMin = 16.998m;
                                                dcModHaving = (Convert.ToDecimal(companionLine.modifier2) / 30) * (12 * dcModMin);
                                                companionLine.amount = dcModHaving;
                                            }
                                            else
                                            {
                                                // Otherwise a procedure whose code equals modifier1
                                                // supplies a modifier value. When that value is
                                                // above zero, the companion is priced as the
                                                // primary's reduced amount plus that amount times
                                                // (modifier - 100) / 100. With no such record, or a
                                                // modifier of zero or less, the companion keeps the
                                                // amount it was loaded with.
                                                foreach (oMedicalProcedure objAssistantProcedure in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "code", companionLine.modifier1))
                                                {
                                                    if (objAssistantProcedure.modifier > 0)
                                                    {
                                                        dcModHaving = line.amount * ((objAssistantProcedure.modifier - 100) / 100);
                                                        companionLine.amount = line.amount + dcModHaving;
                                                    }
                                                }
                                            }

                                            // Finished on a copy in the same way as the primary.
                                            oAccount objAccount_loopAssisted = (oAccount)framework_library.utils.CloneObject(companionLine);
                                            SetupModifedLine(ref objAccount_loopAssisted);
                                            mod5Billings.Add(objAccount_loopAssisted);
                                        }
                                    }
                                }
                            }
                        }

                        // Lines that were never reached, such as a line whose code has no
                        // procedure record or a companion with no matching primary, are kept
                        // unchanged.
                        foreach (oAccount line in billingsByFeeDesc)
                            if (!mod5Billings.Cast<oAccount>().Any(b => b.sequence == line.sequence)) mod5Billings.Add(line);

                        // Results are sorted back into the numbering given above.
                        if (mod5Billings.Count > 0)
                        {
                            DataTable dt1 = new DataTable();
                            DataView dv1 = framework_library.utils.ConvertListToDataTable(mod5Billings).DefaultView;

                            // The sequence numbers set at the start put the lines back in the
                            // order received. billings is replaced by this new list, which the
                            // caller sees through ref.
                            dv1.Sort = "sequence";
                            dt1 = dv1.ToTable();
                            billings = framework_library.utils.ConvertDataTableToList(dt1, typeof(oAccount));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with the method name. Response.Redirect with false does not end the
                // response, so control returns normally to the caller.
                framework_library.exception.HandleException("canvas:", MethodBase.GetCurrentMethod().Name, ex, 0);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Fills lstBillings with the visible lines of the current account's surface item that
        /// still have an unallocated positive amount. Each line is shown with a built text and
        /// keyed by recId. Nothing is bound when Account is null.
        /// </summary>
        private void BindBillingsToAllocate()
        {
            try
            {
                if (Account != null)
                {
                    oAccount dtl = Account;
                    // Loads the lines matching dtl.surfaceItemId with isVisible 1.
                    ArrayList objBillings = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,isVisible", dtl.surfaceItemId.ToString() + ",1", "dateOfService,sequence");
                    ArrayList arrNewBillingList = new ArrayList();
                    // A line is listed only when its amount is above zero and above allocated. For
                    // example, amount 500 with 500 allocated is left out, while 500 with 200
                    // allocated is kept.
                    foreach (oAccount objAccount in objBillings)
                        if (objAccount.amount > 0 && objAccount.amount > objAccount.allocated)
                        {
                            // TI lines get a text of date, procedure code, modifier1 and formatted
                            // amount; DJ lines get the same without the modifier. Other types keep
                            // their stored description. The text is only set on the loaded objects
                            // and is not saved.
                            if (objAccount.procedureType == "TI") objAccount.procedureDescription = "d:" + objAccount.dateOfService.ToString("dd/MM/yyyy") + "-p:" + objAccount.procedureCode + "-m:" + objAccount.modifier1 + "- R" + framework_library.utils.returnFormattedDecimal(Convert.ToString(objAccount.amount), false);
                            if (objAccount.procedureType == "DJ") objAccount.procedureDescription = "d:" + objAccount.dateOfService.ToString("dd/MM/yyyy") + "-p:" + objAccount.procedureCode + "- R" + framework_library.utils.returnFormattedDecimal(Convert.ToString(objAccount.amount), false);
                            arrNewBillingList.Add(objAccount);
                        }

                    lstBillings.DataSource = arrNewBillingList;
                    lstBillings.DataTextField = "procedureDescription";
                    // The list value is recId, so a selection identifies the billing line.
                    lstBillings.DataValueField = "recId";
                    lstBillings.DataBind();
                }
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("canvas:", MethodBase.GetCurrentMethod().Name, ex, 0);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Fills lstBillingsAssist the way BindBillingsToAllocate fills lstBillings, but only with
        /// TI lines whose modifier1 is "0008" or "0009" and whose amount is above allocatedAssist.
        /// Amounts are divided by the VAT factor when both the setup and the line's practice call
        /// for it.
        /// </summary>
        private void BindAssistedBillingsToAllocate()
        {
            try
            {
                if (Account != null)
                {
                    oAccount dtl = Account;

                    // Practices and setup are read once before the loop, not per line.
                    ArrayList objPractice = framework_business.xData.GetTypedCollection("recId", typeof(oMedicalPractice));
                    oSetup setup = framework_business.handler.ReturnSetup();

                    ArrayList objBillings = framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId,isVisible", dtl.surfaceItemId.ToString() + ",1", "dateOfService,sequence");
                    ArrayList arrNewBillingList = new ArrayList();
                    foreach (oAccount objAccount in objBillings)
                    {
                        // Matches the line's practiceNo against practice recId. The last match
                        // wins, and with no match the fresh oMedicalPractice is used for the VAT
                        // check.
                        oMedicalPractice billingPracice = new oMedicalPractice();
                        foreach (oMedicalPractice practice in objPractice)
                            if (practice.recId == objAccount.practiceNo)
                                billingPracice = practice;

                        decimal amount = objAccount.amount;
                        decimal allocatedDec = objAccount.allocatedAssist;

                        // VAT is stripped only when the setup is vatRegistered and the practice
                        // has isAstPaymentExVat. Both amount and allocatedAssist are divided by
                        // (100 + vatRate) / 100, so the comparison and the shown text use the same
                        // basis.
                        if (setup.vatRegistered && billingPracice.isAstPaymentExVat)
                        {
                            amount = objAccount.amount / ((100 + objAccount.vatRate) / 100);
                            allocatedDec = objAccount.allocatedAssist / ((100 + objAccount.vatRate) / 100);
                        }

                        if (amount > 0 && amount > allocatedDec && objAccount.procedureType == "TI")
                            if (objAccount.modifier1 == "0008" || objAccount.modifier1 == "0009")
                            {
                                // The text adds modifier3 after modifier1 and shows the amount
                                // after any VAT division above.
                                objAccount.procedureDescription = "d:" + objAccount.dateOfService.ToString("dd/MM/yyyy") + "-p:" + objAccount.procedureCode + "-m:" + objAccount.modifier1 + " " + objAccount.modifier3 + "- R" + framework_library.utils.returnFormattedDecimal(Convert.ToString(amount), false);
                                arrNewBillingList.Add(objAccount);
                            }
                    }

                    lstBillingsAssist.DataSource = arrNewBillingList;
                    lstBillingsAssist.DataTextField = "procedureDescription";
                    lstBillingsAssist.DataValueField = "recId";
                    lstBillingsAssist.DataBind();
                }
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("canvas:", MethodBase.GetCurrentMethod().Name, ex, 0);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Copies the account's name fields into the page header, refreshes its runningBal from the
        /// stored balance and shows it. It then sets the back link and calls upAccounts.Update.
        /// </summary>
        private void PopulatePageFormValues(ref oAccount _Account)
        {
            try
            {
                txtTitle.Value = _Account.title;
                txtInitials.Value = _Account.initials;
                txtName.Value = _Account.name;
                txtSurname.Value = _Account.surname;

                // The balance is written into the passed account as well as shown, so the caller's
                // object carries the fresh value.
                _Account.runningBal = framework_business.xData.GetAccountBalance(_Account.surfaceItemId);
                txtAccBalance.Value = framework_library.utils.returnFormattedDecimal(Convert.ToString(_Account.runningBal), false);

                // lnkBack shows only when the session's loadType is exactly "Redirected"; a
                // missing value hides it.
                if (framework_library.utils.verifySession("loadType") && Session["loadType"].ToString() == "Redirected")
                    lnkBack.Visible = true;
                else
                    lnkBack.Visible = false;

                upAccounts.Update();
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Fills ddlSwitch with one entry per non-deleted surface item that shares the account's
        /// userLink, named by patient and keyed by surfaceItemId. It then makes sure the account
        /// itself is listed and selected. Items without an account get one from SetAccountItem.
        /// </summary>
        private void SetMultiplePatient(oAccount acc)
        {
            try
            {
                ddlSwitch.Items.Clear();
                // The linked lookup runs only when the account's surface item has a userLink above
                // zero; otherwise only the account itself is added below.
                foreach (oSurfaceItem surfaceItem in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", acc.surfaceItemId.ToString()))
                    if (surfaceItem.userLink > 0)
                    {
                        foreach (oSurfaceItem linkedItem in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "userLink,isDeleted", surfaceItem.userLink.ToString() + ",0"))
                        {
                            bool blnFound = false;
                            // Only the first account of each linked item is used; the break stops
                            // after it.
                            foreach (oAccount linkedAccount in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", linkedItem.recId.ToString()))
                            {
                                AddSwitchDropdownItem(linkedAccount);
                                blnFound = true;
                                break;
                            }

                            // When an item has no account and no entry with its recId yet,
                            // SetAccountItem produces one for it with a new oUser.
                            if (!blnFound)
                                if (ddlSwitch.Items.FindByValue(linkedItem.recId.ToString()) == null)
                                {
                                    //if the switch doesn't exist, create that patients Last Visit Account and show that - maintain the pathway
                                    oAccount objAccountItem = framework_business.xDebtors.SetAccountItem(linkedItem.recId, linkedItem.surfaceId, new oUser());
                                    AddSwitchDropdownItem(objAccountItem);
                                }
                        }
                    }

                // Visibility is decided before the account itself may be appended below, so an
                // entry appended there does not count. A single linked entry keeps the panel
                // hidden.
                divSwitch.Visible = ddlSwitch.Items.Count > 1;
                
                //add the original selection if it doesn't exist
                if (ddlSwitch.Items.FindByValue(acc.surfaceItemId.ToString()) == null) 
                    AddSwitchDropdownItem(acc);

                // Selection compares with the Account property, not with acc. If the two differ,
                // only an entry for Account's surface item is selected.
                foreach (ListItem listItem in ddlSwitch.Items)
                    if (listItem.Value == Account.surfaceItemId.ToString())
                        listItem.Selected = true;
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// When the surface links users and the patient is linked to one, every item with the same
        /// userLink is listed, deleted ones included. Otherwise only the current patient is listed.
        /// </summary>
        private void SetMultiplePatientStatement(oAccount acc)
        {
            try
            {
                ddlStatementFor.Items.Clear();
                foreach (oSurfaceItem surfaceItem in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", acc.surfaceItemId.ToString()))
                {
                    foreach (oSurface objSurface in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "recId", surfaceItem.surfaceId.ToString()))
                    {
                        // Listing linked patients needs both the surface's linkUser flag and a
                        // userLink above zero; if either is missing, only acc is added.
                        if (objSurface.linkUser && surfaceItem.userLink > 0)
                        {
                            foreach (oSurfaceItem linkedItem in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "userLink", surfaceItem.userLink.ToString()))
                            {
                                // Each linked item contributes its first account only; items with
                                // no account are left out.
                                foreach (oAccount linkedAccount in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", linkedItem.recId.ToString()))
                                {
                                    ListItem item = new ListItem();
                                    item.Text = linkedAccount.patientName + " " + linkedAccount.patientSurname;
                                    item.Value = linkedAccount.surfaceItemId.ToString();
                                    ddlStatementFor.Items.Add(item);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            ListItem item = new ListItem();
                            item.Text = acc.patientName + " " + acc.patientSurname;
                            item.Value = acc.surfaceItemId.ToString();
                            ddlStatementFor.Items.Add(item);
                        }
                    }
                }

                // The picker shows only when more than one patient was added.
                divStatementFor.Visible = ddlStatementFor.Items.Count > 1;

                foreach (ListItem listItem in ddlStatementFor.Items)
                    if (listItem.Value == Account.surfaceItemId.ToString())
                        listItem.Selected = true;
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account);
                Response.Redirect("/error", false);
            }
        }

        //additional switch selection
        private void AddSwitchDropdownItem(oAccount linkedAccount)
        {
            try
            {
                // Entries show the patient name and surname and are keyed by surfaceItemId, the
                // value the selection loops compare against.
                ListItem item = new ListItem();
                item.Text = linkedAccount.patientName + " " + linkedAccount.patientSurname;
                item.Value = linkedAccount.surfaceItemId.ToString();
                ddlSwitch.Items.Add(item);
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, Account);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Loads one billing line into the edit form, shows the fields its modifier1 needs and
        /// recalculates the total. When isLocked is true it also disables the inputs.
        /// SaveEditLineValues reads the same controls back.
        /// </summary>
        private void PopulateEditLineValues(ref oAccount _Account, bool isLocked = false)
        {
            try
            {
                pnlResultEditLine.Visible = false;
                txtEditLineDate.Value = _Account.dateOfService.ToString("dd/MM/yyyy");
                txtEditLineCode.Text = _Account.procedureCode;

                // The description is selected only when the procedure code exists in
                // ddEditLineDescription. PopulateDiagnosisEdit runs before the
                // additional-description check, so that check sees the state after it.
                if (ddEditLineDescription.Items.FindByValue(_Account.procedureCode) != null)
                {
                    ddEditLineDescription.SelectedValue = _Account.procedureCode;
                    PopulateDiagnosisEdit(_Account.procedureCode);

                    if (ddEditLineAdditionalDescription.Enabled)
                    {
                        // Saved descriptions are built as main text + " - " + additional text.
                        // Removing the selected main text and the separator leaves the additional
                        // part, so "Consult - Follow-up" with main text "Consult" gives
                        // "Follow-up".
                        string stripdown = _Account.procedureDescription.Replace(ddEditLineDescription.SelectedItem.Text + " - ", "");
                        if (ddEditLineAdditionalDescription.Items.FindByText(stripdown) != null) ddEditLineAdditionalDescription.Items.FindByText(stripdown).Selected = true;
                    }
                }

                if (_Account.doctorNo > 0) ddEditLineDoctor.SelectedValue = _Account.doctorNo.ToString();
                if (ddEditLineICD10.Items.FindByValue(_Account.icd1) != null) ddEditLineICD10.SelectedValue = _Account.icd1;

                // icd2 may hold several comma-separated codes. This line only selects a value that
                // matches the whole string; the loop below selects each code separately.
                if (lstEditLineICD10.Items.FindByValue(_Account.icd2) != null) lstEditLineICD10.SelectedValue = _Account.icd2;

                txtEditLineExternalCause.Text = _Account.externalCause;
                // A stored external cause reveals its field and makes it required; an empty one
                // leaves both as they were.
                if (txtEditLineExternalCause.Text != "")
                {
                    divEditLineExternalCause.Visible = true;
                    reqtxtEditLineExternalCause.Enabled = true;
                }

                txtEditLineAuthNo.Text = _Account.authorisationNo;
                txtEditLineRefDocName.Text = _Account.referringDoctor;
                txtEditLineRefDocNo.Text = _Account.referringDocNo;

                txtEditLineQty.Text = framework_library.utils.returnFormattedDecimal(Convert.ToString(_Account.qty), false);

                if (_Account.planCode != string.Empty) ddEditLineTariff.SelectedValue = _Account.planCode;
                txtEditLineUnitPrice.Text = framework_library.utils.returnFormattedDecimal(Convert.ToString(_Account.unitFee), false);

                foreach (string s in _Account.icd2.Split(','))
                    foreach (ListItem li in lstEditLineICD10.Items)
                        if (s == li.Value)
                        {
                            li.Selected = true;
                            break;
                        }

                if (_Account.placeOfService > 0) ddEditLineServiceSite.SelectedValue = _Account.placeOfService.ToString();

                // The modifier picker shows modifier1, or modifier4 when modifier1 is empty, since
                // that is where "0005" is kept.
                ddEditLineModifier.SelectedValue = _Account.modifier1 == "" ? _Account.modifier4 : _Account.modifier1;

                // "0011" shows divEditModMinutes with modifier2. "0008" and "0009" show
                // divEditModAssistant with modifier2 and modifier3. "0018" shows divEditModBMI
                // with modifier2 and modifier3, and any other value hides all three.
                switch (_Account.modifier1)
                {
                    case "0011":
                        divEditModBMI.Visible = false;
                        divEditModAssistant.Visible = false;
                        divEditModMinutes.Visible = true;
                        txtEditLineModMinutes.Text = _Account.modifier2;
                        break;
                    case "0008":
                    case "0009":
                        // BindAssistants gets 1 for "0009" and 2 for "0008".
                        BindAssistants(_Account.modifier1 == "0009" ? 1 : 2);

                        txtEditModRegistration.Text = _Account.modifier2;
                        txtEditModSurname.Text = _Account.modifier3;
                        divEditModBMI.Visible = false;
                        divEditModAssistant.Visible = true;
                        divEditModMinutes.Visible = false;
                        break;
                    case "0018":
                        divEditModBMI.Visible = true;
                        divEditModAssistant.Visible = false;
                        divEditModMinutes.Visible = false;
                        txtEditModHeight.Text = _Account.modifier2;
                        txtEditModWeight.Text = _Account.modifier3;
                        break;
                    default:
                        divEditModBMI.Visible = false;
                        divEditModAssistant.Visible = false;
                        divEditModMinutes.Visible = false;
                        break;
                }

                // Runs after every field is filled, so the total is computed from the loaded
                // values.
                CalculateAmountEditLine(false);

                if (isLocked == true)
                {
                    ddEditLineDoctor.Enabled = false;
                    txtEditLineCode.Enabled = false;
                    ddEditLineDescription.Enabled = false;
                    ddEditLineAdditionalDescription.Enabled = false;
                    txtEditLineQty.Enabled = false;
                    ddEditLineTariff.Enabled = false;
                    ddEditLineServiceSite.Enabled = false;
                    ddEditLineICD10.Enabled = false;
                    // The ICD-10 list box is disabled through an HTML attribute instead of its
                    // Enabled property.
                    lstEditLineICD10.Attributes.Add("disabled", "");
                    txtEditLineUnitPrice.Enabled = false;
                    ddEditLineModifier.Enabled = false;
                    txtEditLineModMinutes.Enabled = false;
                    ddEditModAssistant.Enabled = false;
                    txtEditModRegistration.Enabled = false;
                    txtEditModSurname.Enabled = false;
                    txtEditModHeight.Enabled = false;
                    txtEditModWeight.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Writes the edit form back into the account: procedure, ICD-10 codes, quantity, fees,
        /// modifiers, dates and doctor. Nothing changes when dtlcode.code is an empty string. The
        /// account is not saved here, so the caller must store it.
        /// </summary>
        private void SaveEditLineValues(ref oAccount _Account)
        {
            try
            {
                oMedicalProcedure dtlcode = new oMedicalProcedure();
                // Each of the three lookups keeps the first match; with none, the new instance
                // remains.
                foreach (oMedicalProcedure dtlSpecificCode in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "code", txtEditLineCode.Text))
                {
                    dtlcode = dtlSpecificCode;
                    break;
                }

                oTariffPlan dtlPlancode = new oTariffPlan();
                foreach (oTariffPlan dtlSpecificPlancode in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oTariffPlan), "code", ddEditLineTariff.SelectedValue))
                {
                    dtlPlancode = dtlSpecificPlancode;
                    break;
                }

                oMedicalDoctor dtlDocCode = new oMedicalDoctor();
                foreach (oMedicalDoctor dtlSpecificDocCode in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalDoctor), "recId", ddEditLineDoctor.SelectedValue))
                {
                    dtlDocCode = dtlSpecificDocCode;
                    break;
                }

                if (dtlcode.code != string.Empty)
                {
                    _Account.procedureCode = dtlcode.code;
                    _Account.procedureDescription = dtlcode.description;
                    // The additional description is appended after " - ", the format
                    // PopulateEditLineValues strips to reselect it.
                    if (dtlcode.additionalDescription && ddEditLineAdditionalDescription.SelectedItem != null) _Account.procedureDescription += " - " + ddEditLineAdditionalDescription.SelectedItem.Text;
                    _Account.consumableCode = dtlcode.consumableCode;
                    _Account.procedureNAPPI = dtlcode.nappi + dtlcode.nappiSuffix;
                    _Account.icd1 = ddEditLineICD10.SelectedValue;

                    // icd2 is rebuilt as a comma-separated list of every selected code, e.g.
                    // selected codes A and B give "A,B"; with none selected it stays empty.
                    _Account.icd2 = string.Empty;
                    foreach (ListItem li in lstEditLineICD10.Items)
                        if (li.Selected)
                        {
                            if (_Account.icd2 == string.Empty) _Account.icd2 = li.Value; else _Account.icd2 += "," + li.Value;
                        }

                    _Account.externalCause = txtEditLineExternalCause.Text;
                    _Account.procedureType = "TI";

                    decimal qty = 0;
                    decimal.TryParse(txtEditLineQty.Text, out qty);
                    // A missing, non-numeric, zero or negative quantity is stored as 1.
                    if (qty > 0) _Account.qty = qty; else _Account.qty = 1;

                    decimal unitFee = 0;
                    // A non-numeric unit price is stored as 0.
                    decimal.TryParse(txtEditLineUnitPrice.Text, out unitFee);
                    _Account.unitFee = unitFee;

                    // All four modifiers are cleared first so that values from a previous modifier
                    // don't survive a change of modifier.
                    _Account.modifier1 = "";
                    _Account.modifier2 = "";
                    _Account.modifier3 = "";
                    _Account.modifier4 = "";
                    if (ddEditLineModifier.SelectedValue != null)
                    {
                        // "0005" goes to modifier4 and every other value to modifier1.
                        // ApplyModifier5toBillings relies on this split when it treats lines with
                        // an empty modifier1 as primaries.
                        if (ddEditLineModifier.SelectedValue == "0005") _Account.modifier4 = ddEditLineModifier.SelectedValue; else _Account.modifier1 = ddEditLineModifier.SelectedValue;
                        switch (_Account.modifier1)
                        {
                            case "0008":
                            // The registration goes through stripCharacters; the surname is only
                            // trimmed.
                            case "0009": _Account.modifier2 = framework_library.utils.stripCharacters(txtEditModRegistration.Text.Trim());
                                _Account.modifier3 = txtEditModSurname.Text.Trim(); break;
                            case "0011":
                                _Account.modifier2 = txtEditLineModMinutes.Text; break;
                            case "0018":
                                _Account.modifier2 = txtEditModHeight.Text; _Account.modifier3 = txtEditModWeight.Text; break;
                        }
                    }

                    _Account.dateOfService = framework_library.utils.formatStringToDate(txtEditLineDate.Value);
                    // A non-numeric service site makes int.Parse throw into the catch; an empty
                    // selection keeps the old placeOfService.
                    if (ddEditLineServiceSite.SelectedValue != null && ddEditLineServiceSite.SelectedValue != string.Empty) _Account.placeOfService = int.Parse(ddEditLineServiceSite.SelectedValue);

                    _Account.vatRate = 14;
                    _Account.serviceType = "T";
                    _Account.inHospital = false;
                    _Account.category = 0;
                    _Account.authorisationNo = txtEditLineAuthNo.Text;
                    _Account.referringDocNo = txtEditLineRefDocNo.Text;
                    _Account.referringDoctor = txtEditLineRefDocName.Text;

                    decimal decEditLineTotal = 0;
                    // The total is read from txtEditLineTotal, not recomputed here; a non-numeric
                    // value becomes 0.
                    decimal.TryParse(txtEditLineTotal.Value, out decEditLineTotal);
                    // runningBal moves by the change in total. Amount 100 edited to 120 adds 20,
                    // edited to 80 subtracts 20, and an equal total leaves it as it is.
                    if (decEditLineTotal > _Account.amount)
                    {
                        _Account.runningBal = _Account.runningBal + (decEditLineTotal - _Account.amount);
                    }
                    else if (decEditLineTotal < _Account.amount)
                    {
                        _Account.runningBal = _Account.runningBal - (_Account.amount - decEditLineTotal);
                    }
                    _Account.amount = decEditLineTotal;

                    decimal decEditPatLiable = 0;
                    decimal.TryParse(txtEditLineLiablePat.Text, out decEditPatLiable);
                    _Account.liablePat = decEditPatLiable;
                    // Whatever the patient does not owe goes to liableMed: total 120 with
                    // liablePat 20 gives 100.
                    _Account.liableMed = _Account.amount - _Account.liablePat;

                    _Account.planCode = dtlPlancode.code;
                    _Account.claimSend = dtlPlancode.claimActivated;
                    _Account.doctor = dtlDocCode.surname + ", " + dtlDocCode.title + " " + dtlDocCode.initials;
                    _Account.doctorNo = dtlDocCode.recId;
                    _Account.practiceNo = dtlDocCode.practiceId;

                    //recalc invoiceNo in the event the service date is changed
                    _Account.invoiceNo = framework_business.xData.GetInvoiceNo(_Account.dateOfService, _Account.surfaceItemId, _Account.placeOfService, _Account.icd1);
                }
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0);
                Response.Redirect("/error", false);
            }
        }

        /// <summary>
        /// Every panelName, known or not, ends with pnlResult hidden.
        /// </summary>
        private void TogglePanels(string panelName)
        {
            switch (panelName)
            {
                case "pnlAccountPage":
                    pnlResult.Visible = false; break;
                case "pnlAccountList":
                default:
                    pnlResult.Visible = false; break;
            }
        }

        /// <summary>
        /// Adds billing lines for the code in txtBillingCode to the session's billingLines through
        /// CreateNewBilling. It returns the isAmended flag that CreateNewBilling sets. Without a
        /// current Account it redirects home and returns false.
        /// </summary>
        private bool PostBillingLine()
        {
            bool isAmended = false;
            ArrayList billingLines = new ArrayList();

            try
            {
                if (Account != null)
                {
                    oAccount dtl = Account;

                    // Builds on any lines already held in the session; the list is stored back
                    // after the loop.
                    if (framework_library.utils.verifySession("billingLines")) billingLines = (ArrayList)Session["billingLines"];

                    // Each line starts as a copy of the current account, so account-level fields
                    // carry over.
                    oAccount objBill = (oAccount)framework_library.utils.CloneObject(dtl);
                    oMedicalProcedure objProcedure = new oMedicalProcedure();

                    foreach (oMedicalProcedure codeProcedure in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "code", txtBillingCode.Text))
                    {
                        // Only the first procedure with this code is used, because both branches
                        // end with a break.
                        if (codeProcedure.codeType == (int)pNums.CodeType.Macro) //macro type
                        {
                            // macroProcedures is a comma-separated list of recId|qty|rate entries,
                            // e.g. "123|2|50.00" bills record 123 with qty 2 and rate 50.00. A
                            // missing part, or a non-numeric qty or rate, throws into the catch.
                            foreach (string macroEntry in codeProcedure.macroProcedures.Split(','))
                            {
                                string _recId = macroEntry.Split('|')[0];
                                string qty = macroEntry.Split('|')[1];
                                string rate = macroEntry.Split('|')[2];

                                foreach (oMedicalProcedure macroPart in framework_business.xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalProcedure), "recId", _recId))
                                {
                                    // A fresh copy for each part keeps one part's changes out of
                                    // the next line.
                                    objBill = (oAccount)framework_library.utils.CloneObject(dtl);
                                    objProcedure = new oMedicalProcedure();
                                    objProcedure = macroPart;
                                    // Macro parts pass true, the quantity, the macro's
                                    // useMacroRate flag and the entry's rate; plain codes rely on
                                    // CreateNewBilling's defaults.
                                    CreateNewBilling(ref isAmended, ref billingLines, objBill, objProcedure, true, Convert.ToDecimal(qty), codeProcedure.useMacroRate, Convert.ToDecimal(rate));
                                }
                            }
                            break;
                        }
                        else
                        {
                            objProcedure = codeProcedure;
                            CreateNewBilling(ref isAmended, ref billingLines, objBill, objProcedure);
                        }

                        break;
                    }

                    Session["billingLines"] = billingLines;
                }
                else
                    Response.Redirect("/home", false);
            }
            catch (Exception ex)
            {
                framework_library.exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ex, 0);
                Response.Redirect("/error", false);
            }

            // Stays false unless CreateNewBilling set it, including when Account is null or an
            // exception came before that call.
            return isAmended;
        }
}
