using System.Configuration;

namespace Welririx.Core.ConfigurationNew.Derived
{
    /// <summary>
    /// The system section of web.config; it holds the e-mail settings.
    /// </summary>
    public class SystemConfigSection : ConfigurationSection
    {
        /// <summary>
        /// The e-mail settings, or null when the section has no email element.
        /// </summary>
        [ConfigurationProperty("email")]
        public EmailConfigElement Email
        {
            get
            {
                EmailConfigElement email = (EmailConfigElement)this["email"];
                return email.ElementInformation.IsPresent ? email : null;
            }
        }
    }

    /// <summary>
    /// The sender of the site's e-mail.
    /// </summary>
    public class EmailConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("fromAddress", IsRequired = true)]
        public string FromAddress { get { return (string)this["fromAddress"]; } }
    }
}
