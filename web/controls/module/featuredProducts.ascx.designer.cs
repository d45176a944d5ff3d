public partial class controls_module_featuredProducts {
    protected global::System.Web.UI.WebControls.Repeater rptFeaturedProducts;
}
