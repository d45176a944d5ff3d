/*
 * Handles two link-button actions of the enquiry control. The copy action loads every oAccount
 * line of the invoice number in the button's CommandArgument, resets those lines, keeps them in
 * Session["billingLines"], rebinds the billing lines and opens the billing modal. The locked
 * action loads the oAccount with the given recId, keeps it in Session["accountEdit"], fills the
 * edit form from it and opens the edit modal. Both refresh their update panel, and any exception
 * is logged and sends the user to the error page.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using framework_business;
using framework_library;

public partial class controls_module_enquiry : ICanvasBase, IControlBase
{
    protected void lnkCopy_Click(object sender, EventArgs e)
    {
        try
        {
            // This is an exact type check, so any other sender, even a LinkButton subclass, is
            // ignored.
            if (sender.GetType().Equals(typeof(LinkButton)))
            {
                // A non-numeric CommandArgument makes int.Parse throw, which lands in the catch
                // below.
                int invoiceNo = int.Parse(((LinkButton)sender).CommandArgument);

                ArrayList accountsItems = new ArrayList();

                foreach (oAccount accountItem in xData.GetTypedByCriteriaSpecific(
                    "recId",
                    typeof(oAccount),
                    "invoiceNo",
                    invoiceNo.ToString(),
                    "",
                    "pal_",
                    false))
                {
                    // Setting the dates to now and zeroing recId and invoiceNo leaves the copies
                    // with none of the source invoice's identifiers.
                    accountItem.dateOfCapture = DateTime.Now;
                    accountItem.dateOfService = DateTime.Now;
                    accountItem.dateOfTransaction = DateTime.Now;
                    accountItem.recId = 0;
                    accountItem.invoiceNo = 0;
                    accountsItems.Add(accountItem);
                }

                // Replaces any list already under this key before the lines are rebound.
                Session["billingLines"] = accountsItems;
                this.BindBillingLines();

                // These scripts run on the client after this response: the modal opens and the
                // date pickers get the dd/mm/yyyy format.
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myBillingModal", "$('#modBilling').modal();", true);
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                        "billingPicker",
                            "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); " +
                            "; ", true);

                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                        "setLoadOptions",
                        "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);

                upBilling.Update();
            }
        }
        catch (Exception ERR)
        {
            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ERR, 0);
            // Passing false lets the request keep running instead of aborting the thread.
            Response.Redirect("/error", false);
        }
    }
    protected void lnkLocked_Click(object sender, EventArgs e)
    {
        try
        {
            if (sender.GetType().Equals(typeof(LinkButton)))
            {
                int recId = int.Parse(((LinkButton)sender).CommandArgument);
                // Only the first matching record is used, because the break below ends the loop
                // after it.
                foreach (object accountObject in xData.GetTypedByCriteriaSpecific(
                    "recId",
                    typeof(oAccount),
                    "recId",
                    recId.ToString(),
                    "",
                    "pal_",
                    false))
                {
                    oAccount accountLine = (oAccount)accountObject;
                    // The line is kept in session before the edit form is filled from it.
                    Session["accountEdit"] = accountLine;
                    this.PopulateEditLineValues(ref accountLine, true);
                    upEdit.Update();

                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "myEditFinalModal", "$('#modEdit').modal();", true);
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                        "editFinalPicker",
                            "$('.palette-datepicker').datepicker({format: 'dd/mm/yyyy'}); " +
                            "; ", true);

                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(),
                        "setLoadOptions",
                        "if(typeof(setLoadOptions) == \"function\"){window.onload = setLoadOptions()};", true);
                    break;
                }
            }
        }
        catch (Exception ERR)
        {

            exception.HandleException("enquiry:", MethodBase.GetCurrentMethod().Name, ERR, 0);
            Response.Redirect("/error", false);
        }
    }
}
