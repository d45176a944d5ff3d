using System;
using System.Configuration;
using System.Web;
using System.Web.Routing;

namespace framework_business
{
    /// <summary>
    /// The site's context: its setup row, the signed-in user, its settings and the route values.
    /// </summary>
    public static class handler
    {
        public static oSetup ReturnSetup(bool central = false)
        {
            foreach (oSetup setup in xData.GetTypedCollection("recId", typeof(oSetup), "recId", "pal_", central))
                return setup;
            return new oSetup();
        }

        public static oUser ReturnUser()
        {
            return HttpContext.Current.Session["user"] as oUser;
        }

        public static string ReturnConfigAppSetting(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? string.Empty;
        }

        /// <summary>The value of a route key for this request, or "" when the route has none.</summary>
        public static string GetRoutedData(string key)
        {
            RequestContext context = HttpContext.Current.Request.RequestContext;
            object value = null;
            if (context != null && context.RouteData != null) context.RouteData.Values.TryGetValue(key, out value);
            return value == null ? string.Empty : value.ToString();
        }
    }
}
