/*
 * Binds active, featured products to a repeater on every load and turns link clicks into redirects
 * to product or category pages keyed by lowercased names. Each handler catches its own exceptions,
 * logs them with the session user and redirects to the error page.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using framework_business;
using framework_library;

public partial class controls_module_featuredProducts : UserControl {
    #region Private Helpers

    private void BindFeaturedProducts() {
        try {
            // Both flags must equal 1; ordering by recId descending lists the highest record ids
            // first.
            ArrayList products = xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "isActive,isFeatured", "1,1", "recId DESC");
            rptFeaturedProducts.DataSource = products;
            rptFeaturedProducts.DataBind();
        } catch (Exception x) {
            exception.HandleException("featured products:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            // Passing false does not end the response, so page processing continues after the
            // redirect is queued.
            Response.Redirect("/error", false);
        }
    }

    #endregion

    #region Control Events
    protected void Page_Load(object sender, EventArgs e) {
        try {
            BindFeaturedProducts();
        } catch (Exception x) {
            exception.HandleException("featured products:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion

    #region UI Events

    protected void lnkViewRange_Click(object sender, EventArgs e) {
        try {
            // The exact type is compared, so a subclass of LinkButton is ignored.
            if (sender.GetType() == typeof(LinkButton)) {
                // A non-numeric CommandArgument throws here and is handled by the catch, which
                // sends the user to the error page.
                int key = int.Parse(((LinkButton)sender).CommandArgument);
                // The category name is lowercased for the URL, so "Shoes" leads to
                // "/products/shoes".
                foreach (oProductCategory p in xData.GetTypedByCriteriaSpecific("recId", typeof(oProductCategory), "recId", key.ToString())) Response.Redirect("/products/" + p.name.ToLower(), false);
            }
        } catch (Exception x) {
            exception.HandleException("featured products:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }

    protected void lnkViewProduct_Click(object sender, EventArgs e) {
        try {
            if (sender.GetType() == typeof(LinkButton)) {
                int key = int.Parse(((LinkButton)sender).CommandArgument);
                // Only the first product matching the key is used for the redirect.
                foreach (oProduct p in xData.GetTypedByCriteriaSpecific("recId", typeof(oProduct), "recId", key.ToString())) {
                    Response.Redirect("/product/" + p.name.ToLower(), false);
                    break;
                }
            }
        } catch (Exception x) {
            exception.HandleException("featured products:", MethodBase.GetCurrentMethod().Name, x, Session["user"], true);
            Response.Redirect("/error", false);
        }
    }
    #endregion
}
