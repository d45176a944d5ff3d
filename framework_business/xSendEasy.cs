using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace framework_business
{
    /// <summary>
    /// The outside SMS gateway: messages are posted to the address of the "smsGateway" setting with the account's user and
    /// password (settings smsU, smsP). The gateway answers a message id, or a negative code that ReturnErrorDetail puts in
    /// words. The six further options (the screens leave them empty) go along as given, as option1 to option6.
    /// </summary>
    public static class xSendEasy
    {
        private static readonly Dictionary<int, string> errors = new Dictionary<int, string>
        {
            { -1, "the gateway refused the user name or password." },
            { -2, "a mobile number is not valid." },
            { -3, "the message is empty." },
            { -9, "the SMS gateway could not be reached." }
        };

        /// <summary>Sends one message; the gateway's id of it, or a negative error code.</summary>
        public static long SendSMS(string user, string password, string number, string message, string option1, string option2, string option3, string option4, string option5, string option6)
        {
            return Post(user, password, new[] { number }, message, option1, option2, option3, option4, option5, option6);
        }

        /// <summary>Sends one message to each number; the id of the first, or a negative error code (then none is sent).</summary>
        public static int SendSMSBatch(string user, string password, string[] numbers, string message, string option1, string option2, string option3, string option4, string option5, string option6)
        {
            return (int)Post(user, password, numbers, message, option1, option2, option3, option4, option5, option6);
        }

        public static string ReturnErrorDetail(int code)
        {
            string detail;
            return errors.TryGetValue(code, out detail) ? detail : "the gateway answered error " + code + ".";
        }

        private static long Post(string user, string password, string[] numbers, string message, params string[] options)
        {
            List<string> form = new List<string> { "user=" + Uri.EscapeDataString(user), "password=" + Uri.EscapeDataString(password), "message=" + Uri.EscapeDataString(message) };
            form.AddRange(numbers.Select(n => "to=" + Uri.EscapeDataString(n)));
            form.AddRange(options.Select((o, i) => "option" + (i + 1) + "=" + Uri.EscapeDataString(o)));
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return long.Parse(client.UploadString(handler.ReturnConfigAppSetting("smsGateway") + "/send", string.Join("&", form)).Trim());
                }
            }
            catch (WebException)
            {
                return -9;
            }
        }
    }
}
