using System;
using System.Collections.Generic;
using System.Configuration;

namespace Welririx.Core.ConfigurationNew.Derived.Reports
{
    #region Enumerations
    /// <summary>
    /// Output of a report. Crystal, HTML and Word are other names of CrystalReport, HTM and DOC.
    /// </summary>
    public enum ReportOutput
    {
        CrystalReport,
        HTM,
        PDF,
        DOC,
        Keyword,
        Crystal = CrystalReport,
        HTML = HTM,
        Word = DOC
    }

    /// <summary>
    /// Where a report comes from and how it is opened.
    /// </summary>
    public enum ReportType
    {
        URL,
        FileSystem,
        AttachmentDocument,
        InforReportingEnterprise,
        CrystalEmbedded,
        CrystalEnterprise,
        Keyword
    }

    /// <summary>
    /// The file made by a keyword report's XSLT.
    /// </summary>
    public enum KeywordReportOutput
    {
        HTML,
        Text,
        XML,
        RTF
    }
    #endregion

    #region Configuration Section
    /// <summary>
    /// The reports section of web.config: the paths and URLs reports start from, the reports of each applet page and the dashboard reports.
    /// </summary>
    public class ReportsConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("reportFileExportPath", DefaultValue = "")]
        public string ReportFileExportPath { get { return (string)this["reportFileExportPath"]; } }

        [ConfigurationProperty("defaultBaseUrl", DefaultValue = "")]
        public string DefaultBaseUrl { get { return (string)this["defaultBaseUrl"]; } }

        [ConfigurationProperty("ssrsReportWebServiceUrl", DefaultValue = "")]
        public string SSRSReportWebServiceUrl { get { return (string)this["ssrsReportWebServiceUrl"]; } }

        /// <summary>
        /// The folder of report files; a relative path lies under the web root.
        /// </summary>
        [ConfigurationProperty("defaultBaseFilePath", DefaultValue = "")]
        public string DefaultBaseFilePath
        {
            get { return System.IO.Path.Combine(ServerApplication.Path, (string)this["defaultBaseFilePath"]); }
        }

        [ConfigurationProperty("crystalEnterpriseServerUrl", DefaultValue = "")]
        public string CrystalEnterpriseServerUrl { get { return (string)this["crystalEnterpriseServerUrl"]; } }

        [ConfigurationProperty("pages")]
        public ConfigElementCollection<PageConfigElement> Pages { get { return (ConfigElementCollection<PageConfigElement>)this["pages"]; } }

        [ConfigurationProperty("dashboardReports")]
        public ReportConfigElementCollection DashboardReports { get { return (ReportConfigElementCollection)this["dashboardReports"]; } }

        public ReportConfigElementCollection GetDashboardReports()
        {
            return DashboardReports;
        }

        /// <summary>
        /// The page of an applet, or null when none is configured.
        /// </summary>
        public PageConfigElement GetPage(string appletMoniker, string pageName)
        {
            return Pages.Find(appletMoniker + "/" + pageName);
        }
    }
    #endregion

    #region Elements
    /// <summary>
    /// An element found in its collection by a key.
    /// </summary>
    public abstract class KeyedConfigElement : ConfigurationElement
    {
        public abstract string Key { get; }
    }

    /// <summary>
    /// A collection of elements added with &lt;add&gt;, found by their key.
    /// </summary>
    public class ConfigElementCollection<T> : ConfigurationElementCollection, IEnumerable<T> where T : KeyedConfigElement, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((T)element).Key;
        }

        public T Find(string key)
        {
            return (T)BaseGet(key);
        }

        public new IEnumerator<T> GetEnumerator()
        {
            System.Collections.IEnumerator elements = base.GetEnumerator();
            while (elements.MoveNext())
            {
                yield return (T)elements.Current;
            }
        }
    }

    /// <summary>
    /// The reports of a page or of the dashboard.
    /// </summary>
    public class ReportConfigElementCollection : ConfigElementCollection<ReportConfigElement>
    {
        /// <summary>
        /// The report of the name, or null when none is configured.
        /// </summary>
        public ReportConfigElement GetReport(string reportName)
        {
            return Find(reportName);
        }
    }

    /// <summary>
    /// The reports that one page of an applet offers.
    /// </summary>
    public class PageConfigElement : KeyedConfigElement
    {
        [ConfigurationProperty("appletMoniker", IsRequired = true)]
        public string AppletMoniker { get { return (string)this["appletMoniker"]; } }

        [ConfigurationProperty("pageName", IsRequired = true)]
        public string PageName { get { return (string)this["pageName"]; } }

        [ConfigurationProperty("reports")]
        public ReportConfigElementCollection Reports { get { return (ReportConfigElementCollection)this["reports"]; } }

        public override string Key { get { return AppletMoniker + "/" + PageName; } }

        /// <summary>
        /// The report of the name, tied to this page, or null when none is configured.
        /// </summary>
        public ReportConfigElement GetReport(string reportName)
        {
            ReportConfigElement report = Reports.GetReport(reportName);
            if (report != null)
            {
                report.Page = this;
            }
            return report;
        }
    }

    /// <summary>
    /// One configured report.
    /// </summary>
    public class ReportConfigElement : KeyedConfigElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("displayText", DefaultValue = "")]
        public string DisplayText { get { return (string)this["displayText"]; } }

        [ConfigurationProperty("reportType", IsRequired = true)]
        public ReportType ReportType { get { return (ReportType)this["reportType"]; } }

        [ConfigurationProperty("reportOutput", DefaultValue = "CrystalReport")]
        public string ReportOutput { get { return (string)this["reportOutput"]; } }

        [ConfigurationProperty("emailDeliveryMethod", DefaultValue = "None")]
        public string EmailDeliveryMethod { get { return (string)this["emailDeliveryMethod"]; } }

        [ConfigurationProperty("connectivity", DefaultValue = "")]
        public string Connectivity { get { return (string)this["connectivity"]; } }

        [ConfigurationProperty("keywordReportOutput", DefaultValue = "None")]
        public string KeywordReportOutput { get { return (string)this["keywordReportOutput"]; } }

        [ConfigurationProperty("accessId", DefaultValue = 0)]
        public int AccessId { get { return (int)this["accessId"]; } }

        [ConfigurationProperty("hasUserOptions", DefaultValue = false)]
        public bool HasUserOptions { get { return (bool)this["hasUserOptions"]; } }

        [ConfigurationProperty("isForLookupOnly", DefaultValue = false)]
        public bool IsForLookupOnly { get { return (bool)this["isForLookupOnly"]; } }

        [ConfigurationProperty("usesDefaultPath", DefaultValue = false)]
        public bool UsesDefaultPath { get { return (bool)this["usesDefaultPath"]; } }

        [ConfigurationProperty("url", DefaultValue = "")]
        public string Url { get { return (string)this["url"]; } }

        [ConfigurationProperty("keywordTemplateFilePath", DefaultValue = "")]
        public string KeywordTemplateFilePath { get { return (string)this["keywordTemplateFilePath"]; } }

        [ConfigurationProperty("keywordXSLTFilePath", DefaultValue = "")]
        public string KeywordXSLTFilePath { get { return (string)this["keywordXSLTFilePath"]; } }

        [ConfigurationProperty("fileBasePath", DefaultValue = "")]
        public string FileBasePath { get { return (string)this["fileBasePath"]; } }

        [ConfigurationProperty("filename", DefaultValue = "")]
        public string Filename { get { return (string)this["filename"]; } }

        [ConfigurationProperty("crystalEnterprisePath", DefaultValue = "")]
        public string CrystalEnterprisePath { get { return (string)this["crystalEnterprisePath"]; } }

        [ConfigurationProperty("crystalEnterpriseDocName", DefaultValue = "")]
        public string CrystalEnterpriseDocName { get { return (string)this["crystalEnterpriseDocName"]; } }

        [ConfigurationProperty("emailComponent", DefaultValue = "")]
        public string EmailComponent { get { return (string)this["emailComponent"]; } }

        [ConfigurationProperty("attachmentKey", DefaultValue = "")]
        protected string AttachmentKeyText { get { return (string)this["attachmentKey"]; } }

        /// <summary>
        /// The attachment's key, or null when the report names none.
        /// </summary>
        public int? AttachmentKey
        {
            get { return string.IsNullOrEmpty(AttachmentKeyText) ? (int?)null : int.Parse(AttachmentKeyText); }
        }

        [ConfigurationProperty("componentParameters")]
        public ConfigElementCollection<ComponentParameterConfigElement> ComponentParameters { get { return (ConfigElementCollection<ComponentParameterConfigElement>)this["componentParameters"]; } }

        [ConfigurationProperty("staticQueryParameters")]
        public ConfigElementCollection<StaticQueryParameterConfigElement> StaticQueryParameters { get { return (ConfigElementCollection<StaticQueryParameterConfigElement>)this["staticQueryParameters"]; } }

        [ConfigurationProperty("userOptionParameters")]
        public ConfigElementCollection<UserPromptParameterConfigElement> UserOptionParameters { get { return (ConfigElementCollection<UserPromptParameterConfigElement>)this["userOptionParameters"]; } }

        /// <summary>
        /// The page whose report this is; null for a dashboard report.
        /// </summary>
        public PageConfigElement Page { get; set; }

        public override string Key { get { return Name; } }
    }

    /// <summary>
    /// A report parameter whose value the parent applet gives for a component list.
    /// </summary>
    public class ComponentParameterConfigElement : KeyedConfigElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("componentListId", DefaultValue = "")]
        public string ComponentListId { get { return (string)this["componentListId"]; } }

        public override string Key { get { return Name; } }
    }

    /// <summary>
    /// A report parameter with a fixed value.
    /// </summary>
    public class StaticQueryParameterConfigElement : KeyedConfigElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("value", DefaultValue = "")]
        public string Value { get { return (string)this["value"]; } }

        public override string Key { get { return Name; } }
    }

    /// <summary>
    /// A yes/no option that the user is asked for before the report opens.
    /// </summary>
    public class UserPromptParameterConfigElement : KeyedConfigElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name { get { return (string)this["name"]; } }

        [ConfigurationProperty("userPrompt", DefaultValue = "")]
        public string UserPrompt { get { return (string)this["userPrompt"]; } }

        public override string Key { get { return Name; } }
    }
    #endregion
}
