using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

/// <summary>
/// The sales screen's "add new item" form: adds a stock item (code, description, comments, unit price excluding VAT) and
/// asks the screen, by the bubbled command "ReloadItems", to bind its item lists again.
/// </summary>
public class controls_module_salesItem : UserControl
{
    protected TextBox txtCode, txtDescription, txtComments, txtPrice;
    protected Panel pnlResult;
    protected Label lblResult;

    protected void btnSaveItem_Click(object sender, EventArgs e)
    {
        try
        {
            oSalesItem item = new oSalesItem { code = txtCode.Text.Trim(), description = txtDescription.Text, comments = txtComments.Text };
            decimal price = 0;
            decimal.TryParse(txtPrice.Text, out price);
            item.price = price;

            pnlResult.Visible = true;
            if (item.code == string.Empty)
            {
                lblResult.Text = "Please provide a code.";
                return;
            }
            item.recId = xData.SaveTyped("recId", typeof(oSalesItem), item, "pal_", false);
            lblResult.Text = "The item " + item.code + " was added.";
            txtCode.Text = txtDescription.Text = txtComments.Text = txtPrice.Text = string.Empty;

            RaiseBubbleEvent(this, new CommandEventArgs("ReloadItems", item.code));
        }
        catch (Exception ex)
        {
            exception.HandleException("sales:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
}
