using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using OfficeOpenXml;

namespace framework_library
{
    /// <summary>
    /// Shared helpers of the screens: folders, images (System.Drawing), Excel (EPPlus) and PDF (wkhtmltopdf).
    /// </summary>
    public static partial class utils
    {
        /// <summary>Creates the folder (physical path) if it is missing.</summary>
        public static void validateFolder(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        #region Images

        /// <summary>Writes the image to targetFolder + fileName scaled to the given width (height in proportion);
        /// onlyIfWider keeps a narrower image at its size; deleteSource removes the source file afterwards.</summary>
        public static void ResizeImage(string sourceFile, string targetFolder, string fileName, int width, bool onlyIfWider, bool deleteSource = false)
        {
            using (Image source = Image.FromFile(sourceFile))
            {
                if (onlyIfWider && source.Width <= width)
                    width = source.Width;
                int height = Math.Max(1, (int)Math.Round((double)source.Height * width / source.Width));
                DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), width, height, targetFolder + fileName);
            }
            if (deleteSource)
                File.Delete(sourceFile);
        }

        /// <summary>Writes the image to targetFolder + fileName at exactly width x height: scaled to cover that size,
        /// then cropped around its centre; deleteSource removes the source file afterwards.</summary>
        public static void ResizeCropImagePrecise(string sourceFile, string targetFolder, string fileName, int width, int height, bool deleteSource)
        {
            using (Image source = Image.FromFile(sourceFile))
            {
                double scale = Math.Min((double)source.Width / width, (double)source.Height / height);
                int cropWidth = (int)Math.Round(width * scale), cropHeight = (int)Math.Round(height * scale);
                Rectangle crop = new Rectangle((source.Width - cropWidth) / 2, (source.Height - cropHeight) / 2, cropWidth, cropHeight);
                DrawImage(source, crop, width, height, targetFolder + fileName);
            }
            if (deleteSource)
                File.Delete(sourceFile);
        }

        private static void DrawImage(Image source, Rectangle sourceArea, int width, int height, string targetFile)
        {
            using (Bitmap target = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(target))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(source, new Rectangle(0, 0, width, height), sourceArea, GraphicsUnit.Pixel);
                }
                target.Save(targetFile, source.RawFormat);
            }
        }

        #endregion

        #region Excel

        /// <summary>The first worksheet of an .xlsx file: its first row names the columns, each further row is a row of text values.</summary>
        public static DataTable getDataTableFromExcel(string path)
        {
            DataTable dt = new DataTable();
            using (ExcelPackage package = new ExcelPackage(new FileInfo(path)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.First();
                if (sheet.Dimension == null)
                    return dt;
                for (int c = 1; c <= sheet.Dimension.End.Column; c++)
                    dt.Columns.Add(sheet.Cells[1, c].Text);
                for (int r = 2; r <= sheet.Dimension.End.Row; r++)
                    dt.Rows.Add(Enumerable.Range(1, dt.Columns.Count).Select(c => (object)sheet.Cells[r, c].Text).ToArray());
            }
            return dt;
        }

        /// <summary>Writes the table to an .xlsx file: a header row of the column names, then the rows.</summary>
        public static void ExportDataTabletoExcel(DataTable dt, string path)
        {
            using (ExcelPackage package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Sheet1");
                sheet.Cells["A1"].LoadFromDataTable(dt, true);
                foreach (DataColumn column in dt.Columns)
                    if (column.DataType == typeof(DateTime))
                        sheet.Column(column.Ordinal + 1).Style.Numberformat.Format = "yyyy-mm-dd hh:mm";
                package.SaveAs(new FileInfo(path));
            }
        }

        #endregion

        /// <summary>Writes the HTML as a PDF file with wkhtmltopdf; true when the file was made.</summary>
        public static bool ConvertHTMLToPDFFile(string html, string pdfPath, bool portrait, string headerText, string footerText, bool grayscale)
        {
            string htmlPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            try
            {
                File.WriteAllText(htmlPath, html);
                if (File.Exists(pdfPath))
                    File.Delete(pdfPath);
                string arguments = "-q -O " + (portrait ? "Portrait" : "Landscape") + (grayscale ? " -g" : "")
                    + (headerText != "" ? " --header-center \"" + headerText.Replace("\"", "\\\"") + "\"" : "")
                    + (footerText != "" ? " --footer-center \"" + footerText.Replace("\"", "\\\"") + "\"" : "")
                    + " \"" + htmlPath + "\" \"" + pdfPath + "\"";
                ProcessStartInfo start = new ProcessStartInfo("wkhtmltopdf", arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                start.EnvironmentVariables["QT_QPA_PLATFORM"] = "offscreen";
                using (Process process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEndAsync();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (!File.Exists(pdfPath))
                        throw new Exception("wkhtmltopdf made no file (exit " + process.ExitCode + "): " + errors);
                }
                return true;
            }
            catch (Exception ex)
            {
                exception.HandleException("utils:", MethodBase.GetCurrentMethod().Name, ex, 0, false);
                return false;
            }
            finally
            {
                File.Delete(htmlPath);
            }
        }
    }
}
