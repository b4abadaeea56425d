using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Xml;

namespace Welririx.Core
{
    /// <summary>
    /// Conversions of loosely typed values.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// The value as a string; the empty string for null or DBNull.
        /// </summary>
        public static string CastToString(object value)
        {
            return value == null || value is DBNull ? string.Empty : Convert.ToString(value);
        }
    }

    /// <summary>
    /// The values that stand for "none".
    /// </summary>
    public static class NullDefault
    {
        public const string StringDefault = "";
    }

    /// <summary>
    /// XML helpers.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// Loads an XML file into a new document.
        /// </summary>
        public static Result LoadXMLDomFromFile(string path, ref XmlDocument document)
        {
            try
            {
                XmlDocument loaded = new XmlDocument();
                loaded.XmlResolver = null;
                loaded.Load(path);
                document = loaded;
                return Result.Success;
            }
            catch (Exception err)
            {
                return new Result(32030L, ResultSeverity.Error, err);
            }
        }
    }

    /// <summary>
    /// An e-mail message sent with the site's SMTP settings (web.config system.net/mailSettings/smtp).
    /// </summary>
    public class EMail
    {
        private MailMessage _message = new MailMessage();

        public MailMessage Message { get { return _message; } }

        public AttachmentCollection Attachments { get { return _message.Attachments; } }

        /// <summary>
        /// Sends the message by the configured delivery method; a relative pickup folder lies under the web root.
        /// </summary>
        public void SendMail()
        {
            SmtpSection settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (SmtpClient client = new SmtpClient())
            {
                client.DeliveryMethod = settings.DeliveryMethod;
                if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.PickupDirectoryLocation = Path.Combine(ServerApplication.Path, settings.SpecifiedPickupDirectory.PickupDirectoryLocation);
                    Directory.CreateDirectory(client.PickupDirectoryLocation);
                }
                client.Send(_message);
            }
        }
    }
}
