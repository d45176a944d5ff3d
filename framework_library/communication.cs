using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Web.Hosting;

namespace framework_library
{
    /// <summary>
    /// Outgoing mail: each message is written as an .eml file into the folder the "mailPickup" setting names.
    /// </summary>
    public static class communication
    {
        /// <summary>Sends an HTML mail to the addresses of toAddress (separated by ; or ,), with the file at
        /// attachmentPath attached when one is given; false (after logging) when it could not be sent.</summary>
        public static bool SendAnEmail(oEmail email, string attachmentPath)
        {
            try
            {
                string folder = ConfigurationManager.AppSettings["mailPickup"];
                if (folder.StartsWith("~"))
                    folder = HostingEnvironment.MapPath(folder);
                Directory.CreateDirectory(folder);
                using (MailMessage message = new MailMessage())
                using (SmtpClient client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder })
                {
                    message.From = new MailAddress(email.fromAddress);
                    foreach (string address in email.toAddress.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        message.To.Add(address.Trim());
                    message.Subject = email.Subject;
                    message.Body = email.Body;
                    message.IsBodyHtml = true;
                    if (!string.IsNullOrEmpty(attachmentPath))
                        message.Attachments.Add(new Attachment(attachmentPath));
                    client.Send(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                exception.HandleException("communication:", MethodBase.GetCurrentMethod().Name, ex, email == null ? "" : email.toAddress, false);
                return false;
            }
        }
    }
}

/// <summary>An e-mail to send through communication.SendAnEmail.</summary>
[Serializable]
public class oEmail : oBase
{
    public string Subject { get; set; }
    public string Body { get; set; }
    public string toAddress { get; set; }
    public string fromAddress { get; set; }
}
