using System;
using System.Web;

namespace framework_library
{
    /// <summary>
    /// Shared helpers of the screens: session, formatting, files and conversions.
    /// </summary>
    public static partial class utils
    {
        public static bool verifySession(string key)
        {
            return HttpContext.Current != null && HttpContext.Current.Session != null && HttpContext.Current.Session[key] != null;
        }

        public static void disposeSession(string key)
        {
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
                HttpContext.Current.Session.Remove(key);
        }
    }
}
