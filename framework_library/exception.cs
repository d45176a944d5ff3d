using System;
using System.IO;
using System.Web;

namespace framework_library
{
    /// <summary>
    /// Error handling shared by every screen: each error is written to the site's error log.
    /// </summary>
    public static class exception
    {
        private static readonly object logLock = new object();

        /// <summary>The job-card screen's form: its further flags and source are taken as it passes them; the error is logged the same way.</summary>
        public static void HandleException(string area, string method, Exception ex, object context, bool notify, bool log, bool escalate, object source)
        {
            HandleException(area, method, ex, context, notify);
        }

        public static void HandleException(string area, string method, Exception ex, object context = null, bool notify = false)
        {
            try
            {
                string who = context is oUser ? ((oUser)context).recId.ToString() : Convert.ToString(context);
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + area + " " + method + " [" + who + "] " + ex + Environment.NewLine;
                string folder = HttpRuntime.AppDomainAppPath != null ? Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data") : Path.GetTempPath();
                Directory.CreateDirectory(folder);
                lock (logLock)
                {
                    File.AppendAllText(Path.Combine(folder, "error.log"), line);
                }
            }
            catch
            {
            }
        }
    }
}
