using System;
using System.Configuration;
using System.IO;
using System.Web;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived;
using Welririx.Core.ConfigurationNew.Derived.Reports;

namespace Welririx.Core
{
    /// <summary>
    /// The site as a whole: its root folder, clock, log, configuration, strings and components.
    /// </summary>
    public static class ServerApplication
    {
        #region Variables
        private static readonly object _logLock = new object();
        private static readonly ConfigurationReader<ReportsConfigSection> _reportsConfig = new ConfigurationReader<ReportsConfigSection>("welririxReports");
        private static readonly ConfigurationReader<SystemConfigSection> _sysConfig = new ConfigurationReader<SystemConfigSection>("welririxSystem");
        private static readonly LocalStrings _strings = new LocalStrings();
        #endregion

        #region Properties
        /// <summary>
        /// The web root of the site.
        /// </summary>
        public static string Path
        {
            get { return HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static ConfigurationReader<ReportsConfigSection> ReportsConfig { get { return _reportsConfig; } }

        public static ConfigurationReader<SystemConfigSection> SysConfig { get { return _sysConfig; } }

        public static LocalStrings Strings { get { return _strings; } }
        #endregion

        #region Methods
        public static DateTime GetDateNow()
        {
            return DateTime.Now;
        }

        public static void LogEntry(string message)
        {
            LogEntry("Welririx", ResultSeverity.Info, 0, message);
        }

        public static void LogEntry(ResultSeverity severity, string message)
        {
            LogEntry("Welririx", severity, 0, message);
        }

        /// <summary>
        /// Appends a line to the site's log file, App_Data/Welririx.log.
        /// </summary>
        public static void LogEntry(string source, ResultSeverity severity, int eventId, string message)
        {
            lock (_logLock)
            {
                string folder = System.IO.Path.Combine(Path, "App_Data");
                Directory.CreateDirectory(folder);
                File.AppendAllText(System.IO.Path.Combine(folder, "Welririx.log"),
                    string.Format("{0:s}\t{1}\t{2}\t{3}\t{4}{5}", GetDateNow(), source, severity, eventId, message, Environment.NewLine));
            }
        }

        /// <summary>
        /// Creates the component whose full class name is the moniker, for the user; null when no such class is loaded.
        /// </summary>
        public static IComponent NewComponent(string moniker, User user)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(moniker, false);
                if (type != null && typeof(Component).IsAssignableFrom(type))
                {
                    Component component = (Component)Activator.CreateInstance(type);
                    component.UserInfo = user;
                    return component;
                }
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Reads one section of the site's configuration.
    /// </summary>
    public class ConfigurationReader<T> where T : ConfigurationSection
    {
        private readonly string _sectionName;

        public ConfigurationReader(string sectionName)
        {
            _sectionName = sectionName;
        }

        /// <summary>
        /// The section, or null when the configuration has none.
        /// </summary>
        public T Config
        {
            get { return ConfigurationManager.GetSection(_sectionName) as T; }
        }
    }

    /// <summary>
    /// The site's string table, App_Data/Strings.xml: a message for each key, with {0}-style places for its arguments.
    /// </summary>
    public class LocalStrings
    {
        private System.Collections.Generic.Dictionary<string, string> _messages;

        /// <summary>
        /// The message of the key with the arguments put in; the key itself when the table has none.
        /// </summary>
        public string LoadLocalString(string key, object source, params string[] args)
        {
            if (_messages == null)
            {
                System.Collections.Generic.Dictionary<string, string> messages = new System.Collections.Generic.Dictionary<string, string>();
                System.Xml.XmlDocument table = new System.Xml.XmlDocument();
                table.Load(System.IO.Path.Combine(ServerApplication.Path, "App_Data/Strings.xml"));
                foreach (System.Xml.XmlElement entry in table.SelectNodes("/strings/string"))
                {
                    messages[entry.GetAttribute("key")] = entry.InnerText;
                }
                _messages = messages;
            }
            string message;
            if (key == null || !_messages.TryGetValue(key, out message))
            {
                return key;
            }
            object[] values = new object[Math.Max(10, args == null ? 0 : args.Length)];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = args != null && i < args.Length ? args[i] : string.Empty;
            }
            return string.Format(message, values);
        }
    }
}
