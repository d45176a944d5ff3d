/*
 * Deactivates subscriber records on request. One button matches the entered email against email
 * subscribers, and the other matches the entered mobile text against SMS subscribers. Each handler
 * sets isActive to false on the first match, writes that record back, and shows its own result
 * panel only when the update succeeds. Errors are logged and the browser is sent to /error.
 */
using System;
using framework_business;
using framework_library;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using System.Web;

/// <summary>
/// Lets a subscriber turn off email or SMS messages by deactivating the matching subscriber record.
/// </summary>
public class controls_module_unsubscribe : System.Web.UI.UserControl
{
    protected ValidationSummary ValidationSummary6;
    protected Label lblResult;
    protected Panel pnlResult;
    protected TextBox txbEmail;
    protected RequiredFieldValidator RequiredFieldValidator5;
    protected RegularExpressionValidator RegularExpressionValidator2;
    protected Button btnUnsubscribe;
    protected ValidationSummary ValidationSummary1;
    protected Label lblResultSMS;
    protected Panel pnlResultSMS;
    protected TextBox txbMobile;
    protected RequiredFieldValidator RequiredFieldValidator1;
    protected Button btnunsubscribeSMS;
    protected UpdatePanel upUnsubscribe;

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    protected void btnUnsubscribe_Click(object sender, EventArgs e)
    {
        try
        {
            // Save Data 
            if (txbEmail.Text != string.Empty)
            {
                // Only the first matching record is deactivated. With no match, or a failed
                // update, no confirmation is shown.
                foreach (oSubscriber o in xData.GetTypedByCriteriaSpecific(
                    "recId",
                    typeof(oSubscriber),
                    "email",
                    txbEmail.Text,
                    "",
                    "pal_",
                    false))
                {
                    // The subscriber record is kept and only flagged inactive, and the whole
                    // object is written back keyed by its recId.
                    o.isActive = false;
                    if (!xData.UpdateTyped("recId", o.recId.ToString(), typeof(oSubscriber), o, "pal_", false))
                        break;

                    pnlResult.Visible = true;
                    lblResult.Text = "You have been unsubscribed successfully.";
                    // This break ends the loop after the first record, so other records with the
                    // same email stay active.
                    break;
                }
            }
        }
        catch (Exception ERR)
        {
            // Logs with 0 as the user argument and redirects with endResponse false, so the
            // request is not ended at this point.
            exception.HandleException("Unsubscribe:", MethodBase.GetCurrentMethod().Name, ERR, 0);
            Response.Redirect("/error", false);
        }
    }


    /// <summary>
    /// Follows the same flow as the email handler, but against oSubscriberSMS records and the
    /// mobile field, with its own panel and label.
    /// </summary>
    protected void btnunsubscribeSMS_Click(object sender, EventArgs e)
    {
        try
        {
            // Save Data 
            if (txbMobile.Text != string.Empty)
            {
                // Matches the mobile text exactly as typed and deactivates only the first record
                // found.
                foreach (oSubscriberSMS o in xData.GetTypedByCriteriaSpecific(
                    "recId",
                    typeof(oSubscriberSMS),
                    "mobile",
                    txbMobile.Text,
                    "",
                    "pal_",
                    false))
                {
                    // As with email, only the first record is set inactive; other records with the
                    // same mobile text stay active.
                    o.isActive = false;
                    if (!xData.UpdateTyped("recId", o.recId.ToString(), typeof(oSubscriberSMS), o, "pal_", false))
                        break;

                    pnlResultSMS.Visible = true;
                    lblResultSMS.Text = "You have been unsubscribed successfully.";
                    break;
                }
            }
        }
        catch (Exception ERR)
        {
            exception.HandleException("Unsubscribe:", MethodBase.GetCurrentMethod().Name, ERR, 0);
            Response.Redirect("/error", false);
        }
    }
}
