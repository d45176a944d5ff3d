using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace framework_library
{
    public static partial class utils
    {
        /// <summary>
        /// Writes a PNG screenshot of the page at the URL with wkhtmltoimage (the page as a visitor without a session
        /// sees it); true when the file was made.
        /// </summary>
        public static bool ConvertURLToImageFile(string url, string imagePath)
        {
            try
            {
                validateFolder(Path.GetDirectoryName(imagePath));
                File.Delete(imagePath);
                ProcessStartInfo start = new ProcessStartInfo("wkhtmltoimage", "-q -f png --width 1024 \"" + url + "\" \"" + imagePath + "\"") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                start.EnvironmentVariables["QT_QPA_PLATFORM"] = "offscreen";
                using (Process process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEndAsync();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (!File.Exists(imagePath))
                        throw new Exception("wkhtmltoimage made no file (exit " + process.ExitCode + "): " + errors);
                }
                return true;
            }
            catch (Exception ex)
            {
                exception.HandleException("utils:", MethodBase.GetCurrentMethod().Name, ex, 0, false);
                return false;
            }
        }
    }
}
