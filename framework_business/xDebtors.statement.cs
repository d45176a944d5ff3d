using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using framework_library;

namespace framework_business
{
    /// <summary>Account statements of patients: the PDF, its e-mail and the note that records it.</summary>
    public static partial class xDebtors
    {
        /// <summary>
        /// Writes the patient's account statement as a PDF into App_Data/statements and returns its folder and file name.
        /// The lines are the account's lines in date order (hidden ones only with showHidden): with dated only those from
        /// dateFrom to dateTo, with latZero only those after the last time the balance stood at zero, and at most the latest
        /// lineCount; the lines left out before them, and bbf (an opening balance in whole rands), are brought forward.
        /// </summary>
        public static bool CreateStatement(oAccount acc, string webAddy, string bodyMessage, int bbf, bool showHidden, int lineCount, bool latZero, DateTime statementDate,
            bool dated, DateTime dateFrom, DateTime dateTo, ref string savePath, ref string filename)
        {
            List<oAccount> lines = xData.GetTypedByCriteriaSpecific("recId", typeof(oAccount), "surfaceItemId", acc.surfaceItemId.ToString(), "dateOfService,sequence", "pal_", false)
                .Cast<oAccount>().Where(a => showHidden || a.isVisible).ToList();
            int skip = dated ? lines.Count(a => a.dateOfService.Date < dateFrom.Date) : 0;
            if (dated)
                lines = lines.Where(a => a.dateOfService.Date <= dateTo.Date).ToList();
            decimal balance = bbf;
            for (int i = 0; i < lines.Count && latZero; i++)
                if ((balance += lines[i].amount) == 0 && i >= skip)
                    skip = i + 1;
            skip = Math.Max(skip, lines.Count - Math.Max(lineCount, 1));
            balance = bbf + lines.Take(skip).Sum(a => a.amount);

            Func<string, string> enc = HttpUtility.HtmlEncode;
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"><base href=\"" + enc(webAddy ?? "") + "/\"><style>body{font-family:sans-serif;font-size:12px}"
                + "table{width:100%;border-collapse:collapse}td,th{border-bottom:1px solid #ccc;padding:4px;text-align:left}.n{text-align:right}</style></head><body>");
            html.Append("<h2>Account Statement</h2><p>Date: " + statementDate.ToString("dd/MM/yyyy") + "</p><p>" + enc((acc.title + " " + acc.initials + " " + acc.surname).Trim())
                + "<br/>" + enc(acc.postalAddress) + "</p><p>Patient: " + enc((acc.patientName + " " + acc.patientSurname).Trim()) + "<br/>Medical aid: " + enc(acc.medAidName)
                + " " + enc(acc.medAidNumber) + "</p><p>" + enc(bodyMessage ?? "") + "</p>");
            html.Append("<table><tr><th>Date</th><th>Invoice</th><th>Code</th><th>Description</th><th class=\"n\">Amount</th><th class=\"n\">Balance</th></tr>");
            html.Append("<tr><td></td><td></td><td></td><td>Balance brought forward</td><td></td><td class=\"n\">" + balance.ToString("0.00", CultureInfo.InvariantCulture) + "</td></tr>");
            foreach (oAccount line in lines.Skip(skip))
            {
                balance += line.amount;
                html.Append("<tr><td>" + line.dateOfService.ToString("dd/MM/yyyy") + "</td><td>" + (line.invoiceNo > 0 ? line.invoiceNo.ToString() : "") + "</td><td>" + enc(line.procedureCode)
                    + "</td><td>" + enc(line.procedureDescription) + "</td><td class=\"n\">" + line.amount.ToString("0.00", CultureInfo.InvariantCulture) + "</td><td class=\"n\">"
                    + balance.ToString("0.00", CultureInfo.InvariantCulture) + "</td></tr>");
            }
            html.Append("</table><h3>Amount due: R " + balance.ToString("0.00", CultureInfo.InvariantCulture) + "</h3></body></html>");

            savePath = HostingEnvironment.MapPath("~/App_Data/statements/");
            utils.validateFolder(savePath);
            filename = "Statement_" + acc.surfaceItemId + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".pdf";
            return utils.ConvertHTMLToPDFFile(html.ToString(), savePath + filename, true, "", "", false);
        }

        /// <summary>
        /// E-mails the statement (made as CreateStatement makes it) to the chosen recipients: the account holder, the practice
        /// (the admin address) and the medical aid of the patient's scheme, each only with a valid address, and a copy to bcc.
        /// True when it went to at least one of them; the note records it.
        /// </summary>
        public static bool EmailAccountStatement(oAccount acc, string from, string bcc, string admin, string webAddy, string body, int bbf, bool showHidden, int lineCount,
            bool latZero, int userId, DateTime statementDate, bool dated, DateTime dateFrom, DateTime dateTo, string subject, bool patient, bool practice, bool medical,
            out bool successPatient, out bool successPractice, out bool successMedical, string notesFieldName)
        {
            successPatient = successPractice = successMedical = false;
            string savePath = "", filename = "";
            if (!CreateStatement(acc, webAddy, body, bbf, showHidden, lineCount, latZero, statementDate, dated, dateFrom, dateTo, ref savePath, ref filename))
                return false;
            oEmail email = new oEmail { fromAddress = from, Subject = subject == "" ? "Account Statement" : subject, Body = HttpUtility.HtmlEncode(body ?? "").Replace("\n", "<br/>") };
            Func<bool, string, bool> send = (chosen, to) =>
            {
                email.toAddress = to ?? "";
                return chosen && utils.validateEmail(email.toAddress) && communication.SendAnEmail(email, savePath + filename);
            };
            oMedicalScheme scheme = xData.GetTypedByCriteriaSpecific("recId", typeof(oMedicalScheme), "code", acc.medCode, "", "pal_", false).Cast<oMedicalScheme>().FirstOrDefault() ?? new oMedicalScheme();
            successPatient = send(patient, acc.email);
            successPractice = send(practice, admin);
            successMedical = send(medical, scheme.email);
            if (!(successPatient || successPractice || successMedical))
                return false;
            send(true, bcc);
            AddCreateStatementNote(acc.surfaceItemId, "Medical Statement", "A medical statement was e-mailed.", savePath, filename, userId, notesFieldName);
            return true;
        }

        /// <summary>Notes on the patient's account that a statement was made, naming its file.</summary>
        public static void AddCreateStatementNote(int surfaceItemId, string title, string caption, string savePath, string filename, int userId, string notesFieldName)
        {
            oNote note = new oNote { moduleId = (int)pNums.Module.Account, typeId = (int)pNums.NoteType.AccountTransaction, entityId = surfaceItemId, title = title, caption = caption,
                customValue = filename, fieldName = notesFieldName ?? "", userIdSaved = userId, dateSaved = DateTime.Now, isActive = true };
            xData.SaveTyped("recId", typeof(oNote), note, "pal_", false);
        }
    }
}
