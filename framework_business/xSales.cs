using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using framework_library;

namespace framework_business
{
    /// <summary>
    /// Sales documents of contacts: a contact is an item of the contact surface (the surface the Sales module's
    /// objectName names), its documents are its pal_Sales lines. The documents as PDF, their e-mail and their notes.
    /// </summary>
    public static class xSales
    {
        public static oSurface ContactSurface()
        {
            foreach (oModule module in xData.GetTypedByCriteriaSpecific("recId", typeof(oModule), "recId", ((int)pNums.Module.Sales).ToString(), "", "pal_", false))
                foreach (oSurface surface in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurface), "name", module.objectName, "", "pal_", false))
                    return surface;
            return null;
        }

        /// <summary>A contact's field values (text), in the order of its surface's fields.</summary>
        public static List<KeyValuePair<oSurfaceField, string>> ContactValues(int surfaceItemId)
        {
            List<KeyValuePair<oSurfaceField, string>> values = new List<KeyValuePair<oSurfaceField, string>>();
            List<oSurfaceFieldData> data = xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceFieldData), "surfaceItemId", surfaceItemId.ToString(), "", "pal_", false).Cast<oSurfaceFieldData>().ToList();
            foreach (oSurfaceItem item in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceItem), "recId", surfaceItemId.ToString(), "", "pal_", false))
                foreach (oSurfaceField field in xData.GetTypedByCriteriaSpecific("recId", typeof(oSurfaceField), "surfaceId", item.surfaceId.ToString(), "sequence", "pal_", false))
                    foreach (oSurfaceFieldData d in data.Where(d => d.surfaceFieldID == field.recId))
                        values.Add(new KeyValuePair<oSurfaceField, string>(field, d.surfaceFieldValueChar));
            return values;
        }

        /// <summary>The contact's name: its first field value that is not empty.</summary>
        public static string ContactName(int surfaceItemId)
        {
            return ContactValues(surfaceItemId).Select(v => v.Value).FirstOrDefault(v => v != "") ?? surfaceItemId.ToString();
        }

        /// <summary>
        /// The sales line a contact's documents start from: the contact's item, with the values of its fields named like
        /// oSales text properties (email, emailCC); null when there is no such (undeleted) item.
        /// </summary>
        public static oSales SetSalesContact(int contactSurfaceItemId)
        {
            if (!xData.VerifyExists("recId", typeof(oSurfaceItem), "recId,isDeleted", contactSurfaceItemId + ",0", "", "pal_", false))
                return null;
            oSales sale = new oSales { surfaceItemId = contactSurfaceItemId, isVisible = true };
            foreach (KeyValuePair<oSurfaceField, string> v in ContactValues(contactSurfaceItemId))
            {
                PropertyInfo p = typeof(oSales).GetProperty(v.Key.surfaceFieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p != null && p.PropertyType == typeof(string))
                    p.SetValue(sale, v.Value);
            }
            return sale;
        }

        /// <summary>The lines of the contact's account: visible, final invoices, receipts and credit notes in date order.</summary>
        public static List<oSales> AccountLines(int surfaceItemId)
        {
            return xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "surfaceItemId,isVisible,isDraft,itemType", surfaceItemId + ",1,0,~()TI|PM|CN", "dateOfService,sequence,recId", "pal_", false)
                .Cast<oSales>().ToList();
        }

        private static string Money(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Fills a template: {name} of each contact field takes its value and {balance} the contact's balance (when acc is
        /// given), {name} of each setup property its value, and {webAddy} the site address.
        /// </summary>
        public static string BuildEmailTemplate(string templateContent, oSales acc, oSetup setup, string webAddy)
        {
            string html = templateContent ?? "";
            if (acc != null)
            {
                foreach (KeyValuePair<oSurfaceField, string> v in ContactValues(acc.surfaceItemId))
                    html = html.Replace("{" + v.Key.surfaceFieldName + "}", HttpUtility.HtmlEncode(v.Value));
                html = html.Replace("{balance}", Money(AccountLines(acc.surfaceItemId).Sum(l => l.amount)));
            }
            if (setup != null)
                foreach (PropertyInfo p in typeof(oSetup).GetProperties())
                    html = html.Replace("{" + p.Name + "}", HttpUtility.HtmlEncode(Convert.ToString(p.GetValue(setup), CultureInfo.InvariantCulture)));
            return html.Replace("{webAddy}", webAddy ?? "");
        }

        /// <summary>
        /// Writes a document of the contact of acc as a PDF into App_Data/sales and returns its folder and file name. A
        /// statement lists the account's lines from dateFrom to dateTo after the balance brought forward; any other document
        /// lists the lines of acc's item type numbered docNo (receiptNo for a receipt, else invoiceNo) and its extra note.
        /// </summary>
        public static bool CreateSalesDocument(oSales acc, string webAddy, DateTime docDate, DateTime? dateFrom, DateTime? dateTo, ref string fullPath, ref string fileName,
            pNums.DocumentType docType, string docNo)
        {
            bool statement = docType == pNums.DocumentType.StatementSales;
            List<oSales> lines;
            decimal balance = 0;
            if (statement)
            {
                lines = AccountLines(acc.surfaceItemId);
                balance = lines.Where(l => dateFrom.HasValue && l.dateOfService.Date < dateFrom.Value.Date).Sum(l => l.amount);
                lines = lines.Where(l => (!dateFrom.HasValue || l.dateOfService.Date >= dateFrom.Value.Date) && (!dateTo.HasValue || l.dateOfService.Date <= dateTo.Value.Date)).ToList();
            }
            else
                lines = xData.GetTypedByCriteriaSpecific("recId", typeof(oSales), "itemType,surfaceItemId," + (acc.itemType == "PM" ? "receiptNo" : "invoiceNo"),
                    acc.itemType + "," + acc.surfaceItemId + "," + docNo, "sequence", "pal_", false).Cast<oSales>().ToList();

            string title = statement ? "Statement" : docType.ToString();
            Func<string, string> enc = HttpUtility.HtmlEncode;
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"><style>body{font-family:sans-serif;font-size:12px}table{width:100%;border-collapse:collapse}"
                + "td,th{border-bottom:1px solid #ccc;padding:4px;text-align:left}.n{text-align:right}</style></head><body>");
            html.Append("<h2>" + enc(handler.ReturnSetup().sendingEmailName) + "</h2><h3>" + title + " " + enc(docNo) + "</h3><p>Date: " + docDate.ToString("dd/MM/yyyy") + "</p><p>");
            foreach (KeyValuePair<oSurfaceField, string> v in ContactValues(acc.surfaceItemId).Where(v => v.Value != ""))
                html.Append(enc(v.Key.surfaceFieldDisplay) + ": " + enc(v.Value) + "<br/>");
            html.Append("</p><table><tr><th>Date</th><th>Document</th><th>Description</th><th class=\"n\">Qty</th><th class=\"n\">Amount</th><th class=\"n\">"
                + (statement ? "Balance" : "") + "</th></tr>");
            if (statement)
                html.Append("<tr><td></td><td></td><td>Balance brought forward</td><td></td><td></td><td class=\"n\">" + Money(balance) + "</td></tr>");
            foreach (oSales line in lines)
            {
                balance += line.amount;
                html.Append("<tr><td>" + line.dateOfService.ToString("dd/MM/yyyy") + "</td><td>" + line.itemType + " " + (line.itemType == "PM" ? line.receiptNo : line.invoiceNo)
                    + "</td><td>" + enc(line.itemDescription) + "</td><td class=\"n\">" + Money(line.qty) + "</td><td class=\"n\">" + Money(line.amount) + "</td><td class=\"n\">"
                    + (statement ? Money(balance) : "") + "</td></tr>");
            }
            html.Append("</table><h3>" + (statement ? "Amount due" : "Total") + ": R " + Money(statement ? balance : lines.Sum(l => l.amount)) + "</h3>");
            if (!statement)
                foreach (oSalesExtraNote note in xData.GetTypedByCriteriaSpecific("recId", typeof(oSalesExtraNote), "type,number", (int)docType + "," + docNo, "", "pal_", false))
                    html.Append("<p>" + enc(note.note) + "</p>");
            html.Append("</body></html>");

            fullPath = HostingEnvironment.MapPath("~/App_Data/sales/");
            utils.validateFolder(fullPath);
            fileName = title + "_" + (docNo != "" ? docNo : acc.surfaceItemId.ToString()) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf";
            return utils.ConvertHTMLToPDFFile(html.ToString(), fullPath + fileName, true, "", webAddy ?? "", false);
        }

        /// <summary>
        /// E-mails a document (made as CreateSalesDocument makes it) from the sender to the To and Cc addresses, with a copy
        /// of its own to the Bcc addresses so that they stay hidden; the note records it. False when it could not be sent.
        /// </summary>
        public static bool EmailSalesDocument(oSales acc, string fromEmail, string subject, string to, string cc, string bcc, string body, string webAddy, int userId,
            DateTime docDate, DateTime? dateFrom, DateTime? dateTo, pNums.DocumentType docType, string docNo, string senderName, string notesFieldName)
        {
            string fullPath = "", fileName = "";
            if (!CreateSalesDocument(acc, webAddy, docDate, dateFrom, dateTo, ref fullPath, ref fileName, docType, docNo))
                return false;
            oEmail email = new oEmail { fromAddress = senderName != "" ? "\"" + senderName + "\" <" + fromEmail + ">" : fromEmail, toAddress = to + ";" + cc, Subject = subject, Body = body };
            if (!communication.SendAnEmail(email, fullPath + fileName))
                return false;
            email.toAddress = bcc;
            if (bcc != "")
                communication.SendAnEmail(email, fullPath + fileName);
            AddCreateStatementNote(acc.surfaceItemId, fileName.Split('_')[0] + " " + docNo, "The document was e-mailed to " + to + ".", fullPath, fileName, userId, notesFieldName);
            return true;
        }

        /// <summary>Notes on the contact that a document was made or sent, naming its file.</summary>
        public static void AddCreateStatementNote(int surfaceItemId, string title, string caption, string savePath, string fileName, int userId, string notesFieldName)
        {
            oNote note = new oNote { moduleId = (int)pNums.Module.Sales, typeId = (int)pNums.NoteType.AccountTransaction, entityId = surfaceItemId, title = title.Trim(),
                caption = caption, customValue = fileName, fieldName = notesFieldName ?? "", userIdSaved = userId, dateSaved = DateTime.Now, isActive = true };
            xData.SaveTyped("recId", typeof(oNote), note, "pal_", false);
        }
    }
}
