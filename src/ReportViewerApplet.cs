using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Xml;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

using Welririx.AppConfig;
using Welririx.Core.Attachments;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.Core.ConfigurationNew;
using Welririx.Core.ConfigurationNew.Derived;
using Welririx.Core.ConfigurationNew.Derived.Reports;
using Welririx.Core.Data;
using Welririx.Core.DataOutput;
using Welririx.Core.UISupport;
using Welririx.Core.UISupport.Style;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

using CrystalReportDocument = Welririx.Core.ReportViewer.CrystalReportDocument;

namespace Welririx.Core.ReportViewer
{
	/// <summary>
	/// Summary description for ReportViewerApplet.
	/// </summary>
	public class ReportViewerApplet : ChildVisualApplet
    {
        #region CONSTANT CONTROLS
		/// <summary>
		/// Control ids on the email page. They are decorated with GetDecoratedName before values
		/// are read.
		/// </summary>
		private const string CTRL_EB_FROM = "ebFrom";
		private const string CTRL_EB_TO = "ebTo";
		private const string CTRL_EB_CC = "ebCC";
		private const string CTRL_EB_BCC = "ebBCC";
		private const string CTRL_EB_SUBJECT = "ebSubject";
		private const string CTRL_EB_ATTACHMENT = "ebAttachments";
		private const string CTRL_HTML_HTMLCOMMS = "HTMLComments";
        /// <summary>
        /// Holds the over-long URL while the Yes/No prompt is open. It is cleared after the answer.
        /// </summary>
        private const string URLKEY = "H8UrlReportKey";
        #endregion

        #region ORGANIZATIONAL CONSTANTS
        #region STORED STATE OBJECT KEYS
        /// <summary>
        /// Any file whose name starts with this prefix is deleted by ScanForCleanup. That covers
        /// the applet directory, and the export directory when it lies under the application root.
        /// Renaming a file to carry the prefix is how this class marks it for later removal. A file
        /// that must survive therefore must never get a name that starts with it.
        /// </summary>
        private const string REPORT_TO_DELETE_PREFIX = "H8RPTDEL_";
        private const string YES = "Yes";
        private const string NO = "No";
        /// <summary>
        /// State key remembering whether only the first component-list parameter goes into the URL.
        /// </summary>
        private const string USECOMPLISTPARAMKEY = "H8URLREPORTUSECOMPLISTPARAM";
        public static string SessionVariable_ReportOutput { get { return SESVAR_REPORTOUTPUT; } }
        private const string SESVAR_REPORTOUTPUT = "REPORTOUTPUT";
        public static string SessionVariable_DeliveryMethod { get { return SESVAR_DELIVERYMETHOD; } }
        private const string SESVAR_DELIVERYMETHOD = "DELIVERYMETHOD";
        public static string SessionVariable_Connectivity { get { return SESVAR_CONNECTIVITY; } }
        private const string SESVAR_CONNECTIVITY = "CONNECTIVITY";
        #endregion
        /// <summary>
        /// Prefix added to relative paths before mapping. It also locates the application root for
        /// HTTP-reachability checks.
        /// </summary>
        private const string VALID_APPLICATION_DIRECTORY_ROOT = "~/";
        /// <summary>
        /// File name indicator for temporary file deletion.
        /// </summary>
        public string TemporaryFilePrefixSearchPattern { get { return TemporaryFilePrefix + "*"; } }
        /// <summary>
        /// File name indicator for temporary file deletion.
        /// </summary>
        public string TemporaryFilePrefix { get { return REPORT_TO_DELETE_PREFIX; } }
        private const string IMAGES_DIRECTORY = "images";
        private const string CRYSTALEMBEDDED = "IsCrystalEmbedded";
        private const string CURRENTPAGE = "";
        private const string REPORTCONFIGKEY = "REPORTCONFIG";
        private const string TOEMAILADDRESSID = "TOEMAILADDRESS";
        /// <summary>
        /// The saved output path. Its presence is one of the two conditions for temporary-file
        /// cleanup.
        /// </summary>
        private const string UNIQUEPHYSICALFILEPATH = "UNIQUEFILEPATH";
        private const string ISADHOCREPORT = "ISADHOCREPORT";
        private const string PARAMETERSKEY = "PARAMETERS";
        private const string PAGENAMEKEY = "PAGE";
        private const string REPORTDATAKEY = "ReportData";
        /// <summary>
        /// Holds the session id under which the embedded report's document is stored, so cleanup
        /// can find and dispose it.
        /// </summary>
        private const string REPORTDOCUMENTSESSIONID = "ReportDocument";
        /// <summary>
        /// Page names are compared ordinally in InitialLoad, so they must match the saved value
        /// exactly.
        /// </summary>
        private const string OPTIONSPAGE = "Core/ReportViewerApplet/ReportOptionsPage.aspx";
        private const string REPORTPAGE = "Core/ReportViewerApplet/CrystalReportPage.aspx";
        private const string KEYWORDPAGE = "Keyword";
        private const string VISUALAPPLET = "VISUALAPPLET";
        #endregion

        #region ALTERNATE VALUES
        private const string DEFAULT_WELRIRIX_ROOT_DIRECTORY = "NextGen";
        private const string NULL_DIRECTORY = "NULLDIRECTORY";
        /// <summary>
        /// Joins array values in URL parameters. DropLastParameter also cuts the query on this
        /// character.
        /// </summary>
        private const char URL_DEFAULT_DELIMITER = ',';
        private const char URL_DEFAULT_QUERYSTRING = '?';
        private const char URL_DEFAULT_CONCATENATION = '&';
        private const char URL_DEFAULT_ASSIGNMENT = '=';
        private const char URL_SPECIAL_ASSIGNMENT = ':';
        #endregion

        #region BEHAVIOR CONSTANTS
        /// <summary>
        /// False, so disposing never deletes files. Cleanup happens only through explicit calls.
        /// </summary>
        private const bool SCANFORCLEANUP_ON_DISPOSE = false;
        private const bool GENERATE_HTML_ON_ERROR = true;
        private const bool OVERWRITE_TEMPORARY_REPORT_FILE = true;
        /// <summary>
        /// URLs longer than this prompt the user or lose trailing values.
        /// </summary>
        private const int MAX_LENGTH_URL = 2000;
        private readonly string CURRENT_DIRECTORY = "Core/ReportViewerApplet/";
        #endregion

        #region WINDOW CONSTANTS
        private const int WINDOW_WIDTH = 800;
        private const int WINDOW_HEIGHT = 600;
        #endregion

        #region ARRAY CONSTANTS
        private const int STARTINDEX = 0;
        #endregion
        #region PROTOCOLS

        private const string PROTOCOL_HTTP = "http://";
        private const string PROTOCOL_HTTPS = "https://";
	    #endregion
        #region MEMBER VARIABLES
        /// <summary>
        /// This variable represents the data that will be utilized by the ReportDocument object
        /// the dataset must be prepared prior to passing it to the CrystalReportDocument object.
        /// </summary>
        private const DataSet adHocReportDataSet = null;
        /// <summary>
        /// ExportFile writes to disk only when this or IsEmail is set.
        /// </summary>
        private bool _needToExport = false;
        private bool _copyReportBeforeExport = false;
        private bool _isEmail = false;
        private bool _emailHTML = false;
        /// <summary>
        /// Set only after a send, a close or a state cleanup. Temporary-file removal is refused
        /// while it is false.
        /// </summary>
        private bool _readyToCleanup = false;
        private bool _needToClearStateValues = false;
        private bool _useFirstReportParameter = false;
        private string _urlToOpen = string.Empty;
        private string _pageName = string.Empty;
        private string _currentReportUrl = string.Empty;
        private string _currentErrorMessage = string.Empty;
        private DirectoryInfo _reportsDirectory = null;
        private DirectoryInfo _temporaryImagesDirectory = null;
        private DirectoryInfo _imagesDirectory = null;
        private DirectoryInfo _reportExportDirectory = null;
        private FileInfo _reportFile = null;
        private FileInfo _generatedReportFile = null;
        private FileInfo _transformedKeywordReportFile = null;
        /// <summary>
        /// Images of the current HTML export, removed by RemoveNewImages.
        /// </summary>
        private List<FileInfo> _imagesForHTMLReport = new List<FileInfo>();
        private CrystalReportDocument _crystalReport = null;
        private ReportConfigElement _currentReportConfigurationElement = null;
        private IDictionary _parameters = null;
        private IComponent _businessComponent = null;
        private IKeywordSetup _keywordSetup = null;
        private List<FileInfo> _filesInImageDirectory = new List<FileInfo>();
        /// <summary>
        /// Keys that ClearStateValues removes from state. AddStateValuesToBeCleared fills the list.
        /// </summary>
        private List<string> _stateValuesToClear = new List<string>();
		/// <summary>
		/// MinValue means the .rpt time is unknown. ExportFileHTML then skips reuse of an earlier
		/// export.
		/// </summary>
		private DateTime _crystalReportLastModified = DateTime.MinValue;
        private DateTime? _HTMLTimeStamp = null;
        private List<Type> _supportedParameterTypes = new List<Type>();
        private Dictionary<long, string> _errorCodes = new Dictionary<long, string>();
        /// <summary>
        /// Once set by the general ScanForCleanup it stays true for this instance. Later reads of
        /// ReportExportDirectory then return null instead of throwing.
        /// </summary>
        private bool SuppressExportDirectoryException { get; set; }
        #endregion

        #region PROPERTIES
        private bool AppletReadyToCleanup
        {
            get { return _readyToCleanup; }
            set { _readyToCleanup = value; }
        }

        private string UniquePhysicalFilePathKey
        {
            get { return UNIQUEPHYSICALFILEPATH; }
        }

        private int MaximumUrlLength
        {
            get { return MAX_LENGTH_URL; }
        }

        private bool ReportTypeIsCrystalEmbedded
        {
            // Reloads the configuration from state first. Missing configuration gives false rather
            // than an exception, which keeps cleanup paths from throwing.
            get { return IsReportConfigurationLoaded() && CurrentReportConfigurationElement.ReportType == ReportType.CrystalEmbedded; }
        }

        private bool ScanForCleanupOnDispose
        {
            get { return SCANFORCLEANUP_ON_DISPOSE; }
        }

        private bool UrlReportUseFirstComponentListParameter
        {
            get { return _useFirstReportParameter; }
            set { _useFirstReportParameter = value; }
        }

        private bool NeedToClearStateValues
        {
            get { return _needToClearStateValues; }
            set { _needToClearStateValues = value; }
        }

        private List<string> StateValuesToClear
        {
            get { return _stateValuesToClear; }
            set { _stateValuesToClear = value; }
        }

        private DateTime HTMLTimeStamp
        {
            get
            {
                if (!_HTMLTimeStamp.HasValue)
                {
                    _HTMLTimeStamp = DateTime.MinValue;
                }
                return _HTMLTimeStamp.Value;
            }
            set { _HTMLTimeStamp = value; }
        }

        private DateTime ReportLastModified
        {
            get
            {
                if (IsNull(_crystalReportLastModified))
                {
                    _crystalReportLastModified = DateTime.MinValue;
                }
                return _crystalReportLastModified;
            }
            set { _crystalReportLastModified = value; }
        }

        /// <summary>
        /// Kept in state so it survives between requests. A missing value reads as false. A value
        /// that cannot be converted is logged and reads as false.
        /// </summary>
        private bool IsCrystalEmbedded
        {
            get
            {
                if (StateValueIsNull(CRYSTALEMBEDDED))
                {
                    return false;
                }
                bool isEmbedded = false;
                try
                {
                    isEmbedded = Convert.ToBoolean(GetStateValue(CRYSTALEMBEDDED));
                }
                catch (Exception err)
                {
                    ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
                }
                return isEmbedded;
            }
            set { SaveStateValue(CRYSTALEMBEDDED, value); }
        }

        /// <summary>
        /// Loaded from state on first read. It throws a ResultException when state holds no
        /// configuration.
        /// </summary>
        private ReportConfigElement CurrentReportConfigurationElement
        {
            get
            {
                if (_currentReportConfigurationElement == null)
                {
                    LoadReportConfiguration();
                }
                return _currentReportConfigurationElement;
            }
            set { _currentReportConfigurationElement = value; }
        }

        /// <summary>
        /// Loaded from state on first read. It throws a ResultException when state holds no
        /// parameters.
        /// </summary>
        private IDictionary CurrentReportParameters
        {
            get
            {
                if (_parameters == null)
                {
                    LoadReportParameters();
                }
                return _parameters;
            }
            set { _parameters = value; }
        }

        private string CurrentReportPageName
        {
            get { return _pageName; }
            set { _pageName = value; }
        }

        /// <summary>
        /// True only when a configuration exists and its export path is not blank after trimming.
        /// </summary>
        public bool ExportDirectoryConfigured
        {
            get
            {
                if (ServerApplication.ReportsConfig.Config == null || ServerApplication.ReportsConfig.Config.ReportFileExportPath == null)
                {
                    return false;
                }
                return !IsStringEmpty(ServerApplication.ReportsConfig.Config.ReportFileExportPath.Trim());
            }
        }

        /// <summary>
        /// A report with its own path uses its own URL. Otherwise the configured default base URL
        /// is used.
        /// </summary>
        public string BaseReportUrl
        {
            get
            {
                if (!CurrentReportConfigurationElement.UsesDefaultPath)
                {
                    return CurrentReportConfigurationElement.Url;
                }
                return ServerApplication.ReportsConfig.Config.DefaultBaseUrl;
            }
        }

        public string BaseInforReportingUrl
        {
            get
            {
                if (!CurrentReportConfigurationElement.UsesDefaultPath)
                {
                    return CurrentReportConfigurationElement.Url;
                }
                return ServerApplication.ReportsConfig.Config.SSRSReportWebServiceUrl;
            }
        }

        private string PageNameKey
        {
            get { return PAGENAMEKEY; }
        }

        private string KeywordPage
        {
            get { return KEYWORDPAGE; }
        }

        private string KeywordDefaultBusinessObjectMoniker
        {
            get { return GetDefaultBusinessObjectMoniker(CurrentReportConfigurationElement.KeywordTemplateFilePath); }
        }

        /// <summary>
        /// Created on first read from the moniker in the keyword template, so the template file is
        /// parsed until a component exists.
        /// </summary>
        private IComponent KeywordDefaultComponent
        {
            get
            {
                if (_businessComponent == null)
                {
                    _businessComponent = ServerApplication.NewComponent(KeywordDefaultBusinessObjectMoniker, ((IComponent)CurrentUser).UserInfo);
                }
                return _businessComponent;
            }
            set { _businessComponent = value; }
        }

        private string VisualAppletStateKey
        {
            get { return VISUALAPPLET; }
        }

        /// <summary>
        /// The as-cast yields null when the created component does not implement IKeywordSetup.
        /// </summary>
        private IKeywordSetup KeywordReportSetup
        {
            get
            {
                if (_keywordSetup == null)
                {
                    _keywordSetup = ServerApplication.NewComponent("Welririx.Core.DataOutput.KeywordSetup", CurrentUser) as IKeywordSetup;
                }
                return _keywordSetup;
            }
            set { _keywordSetup = value; }
        }

        /// <summary>
        /// Filled once, on the first read that finds the table empty.
        /// </summary>
        private Dictionary<long, string> ErrorMessages
        {
            get
            {
                if (_errorCodes.Count < 1)
                {
                    LoadErrorCodes();
                }
                return _errorCodes;
            }
        }

        private string CurrentErrorMessage
        {
            get { return _currentErrorMessage; }
            set { _currentErrorMessage = value; }
        }

        public bool EmailHTML
        {
            get { return _emailHTML; }
            set { _emailHTML = value; }
        }

        public bool IsEmail
        {
            get { return _isEmail; }
            set { _isEmail = value; }
        }

        /// <summary>
        /// Files that do not exist are ignored and the previous value is kept.
        /// </summary>
        public FileInfo ReportFile
        {
            get { return _reportFile; }
            set
            {
                if (value.Exists)
                {
                    _reportFile = value;
                }
            }
        }

        public bool CopyToAppletDirectory
        {
            get { return _copyReportBeforeExport; }
            set { _copyReportBeforeExport = value; }
        }

        public CrystalReportDocument CurrentCrystalReportDocument
        {
            get { return _crystalReport; }
            set { _crystalReport = value; }
        }

        /// <summary>
        /// Reading ensures the directory is assigned and throws a ResultException when that fails.
        /// The setter ignores directories that do not exist.
        /// </summary>
        public DirectoryInfo ReportsDirectory
        {
            get
            {
                Result oResult = ForceReportDirectory();
                if (oResult.IsSuccess)
                {
                    return _reportsDirectory;
                }
                throw new ResultException(oResult);
            }
            set
            {
                if (DoesDirectoryExist(value))
                {
                    _reportsDirectory = value;
                }
            }
        }

        public DirectoryInfo ImagesDirectory
        {
            get
            {
                Result oResult = ForceReportDirectory();
                if (oResult.IsSuccess)
                {
                    return _imagesDirectory;
                }
                throw new ResultException(oResult);
            }
            set
            {
                if (DoesDirectoryExist(value))
                {
                    _imagesDirectory = value;
                }
            }
        }

        /// <summary>
        /// Reading creates the applet images folder when needed. It throws when creation fails.
        /// </summary>
        public DirectoryInfo TemporaryImagesDirectory
        {
            get
            {
                Result oResult = ForceImagesDirectory();
                if (oResult.IsSuccess)
                {
                    return _temporaryImagesDirectory;
                }
                throw new ResultException(oResult);
            }
            set
            {
                if (DoesDirectoryExist(value))
                {
                    _temporaryImagesDirectory = value;
                }
            }
        }

        public DirectoryInfo ReportViewerAppletDirectory
        {
            get { return new DirectoryInfo(MapPath(CURRENT_DIRECTORY)); }
        }

        /// <summary>
        /// Throws 34055 unless exceptions are suppressed, in which case it returns null.
        /// </summary>
        public DirectoryInfo ReportExportDirectory
        {
            get
            {
                Result oResult = ForceReportExportDirectory();
                if (oResult.IsSuccess)
                {
                    return _reportExportDirectory;
                }
                if (!SuppressExportDirectoryException)
                {
                    CurrentErrorMessage = ErrorMessages[34055L];
                    throw new ResultException(new Result(34055L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, oResult.Description)));
                }
                return null;
            }
            set
            {
                if (value.Exists)
                {
                    _reportExportDirectory = value;
                }
            }
        }

        /// <summary>
        /// Refreshed only when the stored file still exists. Otherwise the stored reference is
        /// returned unchanged. The setter accepts only existing files.
        /// </summary>
        public FileInfo GeneratedReportFile
        {
            get
            {
                AssignGeneratedReportFileInfo();
                return _generatedReportFile;
            }
            set
            {
                if (DoesFileExist(value))
                {
                    _generatedReportFile = value;
                }
            }
        }

        public FileInfo XmlTransformedReportFileName
        {
            get { return _transformedKeywordReportFile; }
            set { _transformedKeywordReportFile = value; }
        }

        /// <summary>
        /// Throws 32043 when the server path is empty.
        /// </summary>
        public DirectoryInfo RootWelririxDirectory
        {
            get
            {
                if (IsStringEmpty(ServerApplication.Path))
                {
                    throw new ResultException(new Result(32043L, ResultSeverity.Error, LoadLocalString(ErrorMessages[32043L], "Welririx Root")));
                }
                return new DirectoryInfo(ServerApplication.Path);
            }
        }

        public HttpServerUtility Server
        {
            get { return HttpContext.Current.Server; }
        }
        #endregion

        #region CONSTRUCTORS
        public ReportViewerApplet()
        {}
        #endregion

        #region CLEANUP
        /// <summary>
        /// The state-dependent checks read the report session id and the report configuration from
        /// state. For that reason they run before the explicit clears below. Warnings from the
        /// second removal are tolerated, and any other failure is thrown.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            Result oResult = Result.Success;
            if (!StateValueIsNull(REPORTDOCUMENTSESSIONID) && ReportTypeIsCrystalEmbedded)
            {
                oResult += CleanUpReport();
            }
            base.CleanUpStateSettings();
            _readyToCleanup = true;
            if (!StateValueIsNull(REPORTDOCUMENTSESSIONID) && ReportTypeIsCrystalEmbedded)
            {
                // This assignment replaces the combined result, so only the outcome of this second
                // removal decides whether to throw. A failure from CleanUpReport above is not
                // rethrown.
                oResult = RemoveTemporaryCrystalEmbeddedFile();
                if (!oResult.IsSuccess && oResult.Severity != ResultSeverity.Warning)
                {
                    throw new ResultException(oResult);
                }
            }
            this.ClearStateValue(REPORTCONFIGKEY);
            this.ClearStateValue(PARAMETERSKEY);
            this.ClearStateValue(PAGENAMEKEY);
            this.ClearStateValue(REPORTDATAKEY);
            this.ClearStateValue(REPORTDOCUMENTSESSIONID);
            this.ClearStateValue(CRYSTALEMBEDDED);
            this.ClearStateValue("GenericAdhocReportDataSet");
            this.ClearStateValue(CURRENTPAGE);
            this.ClearStateValue(TOEMAILADDRESSID);
            this.ClearStateValue(UNIQUEPHYSICALFILEPATH);
            this.ClearStateValue(ISADHOCREPORT);
            this.ClearStateValue(VISUALAPPLET);
            // Runs last, after every key is cleared. The keyword scan also removes prefixed XML
            // reports and the HTML files generated from them.
            ScanForCleanup(true);
        }

        /// <summary>
        /// The session id is read before anything is disposed. Dispose clears the member fields, so
        /// the scan afterwards works from state and configuration alone.
        /// </summary>
        public Result CleanUpReport()
        {
            Result oResult = Result.Success;
            string sessionId = GetStateValue(REPORTDOCUMENTSESSIONID) as string;
            if (ReportTypeIsCrystalEmbedded)
            {
                oResult += CleanUpCrystalEmbedded(sessionId);
                oResult += RemoveTemporaryCrystalEmbeddedFile();
            }
            if (Page.Session[SessionConstants.ReportInfo] != null)
            {
                Page.Session[SessionConstants.ReportInfo] = null;
            }
            _readyToCleanup = true;
            _crystalReport = null;
            Dispose();
            oResult += ScanForCleanup();
            return oResult;
        }

        /// <summary>
        /// Disposes the document kept in session under that id. The session entry is cleared in the
        /// finally block, even when disposal throws.
        /// </summary>
        private Result CleanUpCrystalEmbedded(string sessionID)
        {
            Result oResult = Result.Success;
            if (!string.IsNullOrEmpty(sessionID.Trim()) && Page.Session[sessionID] != null)
            {
                try
                {
                    CrystalReportDocument oDoc = Page.Session[sessionID] as CrystalReportDocument;
                    oDoc.Dispose();
                    oDoc = null;
                }
                catch (Exception err)
                {
                    oResult = new Result(32041L, ResultSeverity.Error, err);
                    ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
                }
                finally
                {
                    Page.Session[sessionID] = null;
                }
            }
            return oResult;
        }
        #endregion

		#region PUBLIC METHODS

        /// <summary>
        /// Used to preview Dashboard Reports.
        /// </summary>
        /// <param name="sDashboardReportName"></param>
        /// <param name="oParameters"></param>
        /// <returns></returns>
        public Result InitView(string sDashboardReportName, IDictionary oParameters)
        {
            Result oResult = Result.Success;
            ReportConfigElement oReportConfig = ServerApplication.ReportsConfig.Config.GetDashboardReports().GetReport(sDashboardReportName);

            IsCrystalEmbedded = false;

            if (oReportConfig == null)
            {
                return OpenMessageBox(LoadLocalString("ReportNotAssociated"));
            }

            // check if user has access to this function
            if (oReportConfig.AccessId != 0)
            {
                if (CurrentUser == null)
                {
                    // Report Config has an Access Key, but CurrentUser Object is NULL
                    CurrentErrorMessage = ErrorMessages[32025L];
                    oResult += new Result(this, 32025L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, oReportConfig.AccessId.ToString()));
                }
                else if (!CurrentUser.HasAccess(oReportConfig.AccessId))
                {
                    CurrentErrorMessage = ErrorMessages[32025L];
                    oResult += new Result(this, 32025L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, oReportConfig.AccessId.ToString()));
                }
            }

            if (oResult.IsSuccess) 
            {
                SaveStateValue(REPORTCONFIGKEY, oReportConfig);
                SaveStateValue(PARAMETERSKEY, oParameters);
            }
            
            if (oResult.IsSuccess)
            {
                // check if there are any user options we need to ask
                SetPageSessionVariables(oReportConfig);
                if (oReportConfig.HasUserOptions)
                {
                     oResult = OpenOptions();
                }
                else oResult = OpenReport(oReportConfig.ReportType);
            }
            return oResult;
        }

        public Result InitView(string sAppletMoniker, string sPageName, string sReportName, VisualApplet oParentApplet)
        {
            return InitView(sAppletMoniker, sPageName, sReportName, oParentApplet, null);
        }

        /// <summary>
        /// Builds report parameters from the parent applet's component lists, or, for lookup-only
        /// reports, from its selected grid rows. The parameters and configuration are saved in
        /// state. It then shows the options page or opens the report. A failed access check stops
        /// before anything is saved.
        /// </summary>
        public Result InitView(string sAppletMoniker, string sPageName, string sReportName, VisualApplet oParentApplet, IDictionary oParameters)
        {
            Result oResult = Result.Success;
            ReportConfigElement oReportConfig = ServerApplication.ReportsConfig.Config.GetPage(sAppletMoniker, sPageName).GetReport(sReportName);

            IsCrystalEmbedded = false;

			// check if user has access to this function
			if (oReportConfig.AccessId != 0)
			{
				if (CurrentUser == null)
				{
					// Report Config has an Access Key, but CurrentUser Object is NULL
					CurrentErrorMessage = ErrorMessages[32025L];
					oResult += new Result(this, 32025L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, oReportConfig.AccessId.ToString()));
				}
				else if (!CurrentUser.HasAccess(oReportConfig.AccessId))
				{
					CurrentErrorMessage = ErrorMessages[32025L];
					oResult += new Result(this, 32025L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, oReportConfig.AccessId.ToString()));
				}
			}

            #region PARSING OF PARAMETERS
            IDictionary oComponentParameters = null;
            if (oResult.IsSuccess) 
            {
                // Save the current report configuration.
                SaveStateValue(REPORTCONFIGKEY, oReportConfig);
                // When the caller passes a dictionary it is used directly. The component-list
                // entries are therefore written into the caller's own dictionary.
                oComponentParameters = new System.Collections.Specialized.HybridDictionary();
                if (oParameters != null)
                {
                    oComponentParameters = oParameters;
                }

                // Email: Special Case
                object oEmailParameter = null;
                if (!oReportConfig.EmailComponent.Equals(NullDefault.StringDefault))
                {
                    // The email recipient comes from the parent applet and is saved for the email
                    // dialog, which pre-fills the To box from it.
                    oEmailParameter = oParentApplet.GetReportParameter(oReportConfig.EmailComponent);
                    SaveStateValue(TOEMAILADDRESSID, oEmailParameter);
                }

                // Component ListID: There could be multiple parameters for an applet report in a required
                // form. The names could need parsing.
                foreach (ComponentParameterConfigElement oElement in oReportConfig.ComponentParameters)
                {
                    string sCompListId = oElement.ComponentListId;
                    string sParameterName = oElement.Name;
                    object oComponentListParameter = null;

                    if (!oReportConfig.IsForLookupOnly)
                    {
                        oComponentListParameter = oParentApplet.GetReportParameter(sCompListId);
                    }
                    else
                    {
                        List<object> actualParamValue = new List<object>();
                        oResult += GetSelectedRows(oParentApplet, sParameterName, sCompListId, ref actualParamValue);
                        // Selected rows are copied into an object array. Later code tests for
                        // arrays and casts to object[], which a List would not satisfy.
                        object[] array = new object[actualParamValue.Count];
                        for (int i = 0; i < actualParamValue.Count; i++)
                        {
                            array[i] = actualParamValue[i];
                        }
                        oComponentListParameter = array;
                    }

                    if (oComponentListParameter == null)
                    {
                        // This can be normal. An application may allow multiple
                        // selections on a ComponentList.
						ServerApplication.LogEntry("ReportViewer", ResultSeverity.Warning, 0, string.Format(
							"Parameter value returned null. ParameterName='{0}', ComponentListId='{1}'",
							oElement.Name, oElement.ComponentListId));
                    }
                    // The indexer overwrites. When two configured parameters share a name, the
                    // last one wins, and a null value still creates the key.
                    oComponentParameters[sParameterName] = oComponentListParameter;
                }

                // Stored in case a visual applet is needed.
                if (oReportConfig.ReportType.Equals(ReportType.Keyword))
                {
                    // OpenKeywordDocument fails with error 32049 when this applet reference is
                    // missing from state.
                    SaveStateValue(VISUALAPPLET, oParentApplet);
                }

                SaveStateValue(PARAMETERSKEY, oComponentParameters);
            }
            #endregion

			if (oResult.IsSuccess)
			{
				// Set output and delivery method.
				SetPageSessionVariables(oReportConfig);

				// Now look for user prompt options
				if (oReportConfig.HasUserOptions) 
				{
					// this configuration is specific to crystal reports only
					oResult = OpenOptions();
				}
				else oResult = OpenReport(oReportConfig.ReportType);
			}

            return oResult;
        }

        /// <summary>
        /// Check the appropriate Session variables. The problem is that the ReportViewer
        /// page does not have applet context.
        /// </summary>
        /// <param name="oReportConfig"></param>
        private void SetPageSessionVariables(ReportConfigElement oReportConfig)
        {
            Page.Session[SessionVariable_ReportOutput] = oReportConfig.ReportOutput;
            Page.Session[SessionVariable_DeliveryMethod] = oReportConfig.EmailDeliveryMethod;
            Page.Session[SessionVariable_Connectivity] = oReportConfig.Connectivity;
        }
		#endregion
		#region PRIVATE METHODS

		/// <summary>
		/// Runs an XSLT stylesheet through a given XML document and outputs a file containing the 
		/// results.
		/// </summary>
		/// <param name="p_sKeywordDataFileAndPath">The location of the xml data file.</param>
		/// <param name="p_sKeywordXSLTFileAndPath">The location of the document containing the XSLT stylesheet.</param>
		/// <param name="p_sTransformedKeywordDataFileAndPath">The location and name of the finalized file</param>
        private Result TransformXMLOutput(string p_sKeywordDataFileAndPath, string p_sKeywordXSLTFileAndPath, string p_sTransformedKeywordDataFileAndPath)
        {
            Result oResult = Result.Success;
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external references in the data file are not fetched while
            // loading.
            xDoc.XmlResolver = null;
            xDoc.Load(p_sKeywordDataFileAndPath);

            System.Xml.Xsl.XslCompiledTransform xTransform = new System.Xml.Xsl.XslCompiledTransform();
            xTransform.Load(p_sKeywordXSLTFileAndPath);

            // FileMode.Create replaces any earlier output of the same name. Load and transform
            // exceptions are not caught, and propagate to the caller.
            using (FileStream fs = new FileStream(p_sTransformedKeywordDataFileAndPath, FileMode.Create))
            {
                xTransform.Transform(xDoc, null, fs);
            }

            return oResult;
        }

		/// <summary>
		/// Opens the xml notice file associated with the notice type that was passed in, then
		/// retrieves the package type that was marked as DEFAULT.
		/// </summary>
		/// <param name="sNoticeTemplateFilePath">The file path of the notice template associated to the
		/// notice being created.</param>
		/// <returns>The package type of the notice to be created.</returns>
		private string GetDefaultBusinessObjectMoniker(string sNoticeTemplateFilePath) 
        {
            Result oResult = Result.Success;
            string sPackageType = "";

            XmlDocument oFile = null;
            try
            {
                oResult += XmlUtils.LoadXMLDomFromFile(sNoticeTemplateFilePath, ref oFile);
            }
            catch (Exception err)
            {
                oResult = new Result(32041L, ResultSeverity.Error, err);
            }
            if (oResult.IsSuccess)
            {
                XmlNodeList actorList = oFile.SelectNodes("//_ACTORS/_DEFAULT");
                if (actorList.Count > 0)
                {
                    foreach (XmlNode actor in actorList)
                    {
                        sPackageType = actor.Attributes["_MONIKER"].Value;
                    }
                }
            }
            else
            {
                throw new ResultException(oResult);
            }

            return sPackageType;
		}

        /// <summary>
        /// Gets the selected SQL query from the Session variables and returns it as
        /// a string.
        /// </summary>
        /// <returns></returns>
        private string GetAdHocReportQuery()
        {
            string sAdHocReportQuery = "";
            int totalSessionCount = HttpContext.Current.Session.Count;

            for (int index = 0; index < totalSessionCount; index++)
            {
                string sessionKey = Converter.CastToString(HttpContext.Current.Session.Keys[index]);

                if (sessionKey.IndexOf("AdHocReportQuery") >= 0)
                {
                    sAdHocReportQuery = Converter.CastToString(HttpContext.Current.Session[sessionKey]);
                }
            }

            return sAdHocReportQuery;
        }

        /// <summary>
        /// This function executes the desired SQL query and stores the results in a DataSet.
        /// The DataSet will be used to set the data source of the Ad Hoc Crystal Report.
        /// </summary>
        /// <param name="adhocReportQuery">The SQL query selected by the user</param>
        /// <returns>A Result object indicating the success or failure of the method</returns>
        private Result PrepareAdhocReportQueryDataSet(string adhocReportQuery)
        {
            Result oResult = Result.Success;

            try
            {
                #region // Execute SQL query and return results as a DataSet
                DataSet returnedQueryResults = new DataSet();
                oResult += DataServices.ExecSQL(CurrentUser.GetProvider(), adhocReportQuery, null, ref returnedQueryResults);
                #endregion

                #region // Create Generic Dataset
                DataSet tempDataSetForReport = new DataSet("GenericReport");
                DataTable reportTable = new DataTable("GenericReport");

                // Set columns for generic report. Report only has 5 defined columns: A - E
                reportTable.Columns.Add("ColumnA", typeof(System.String));
                reportTable.Columns.Add("ColumnB", typeof(System.String));
                reportTable.Columns.Add("ColumnC", typeof(System.String));
                reportTable.Columns.Add("ColumnD", typeof(System.String));
                reportTable.Columns.Add("ColumnE", typeof(System.String));

                for (int rowIndex = 0; rowIndex < returnedQueryResults.Tables[0].Rows.Count; rowIndex++)
                {
                    DataRow dr = reportTable.NewRow();
                    // Values are written by position, so the query may return at most five
                    // columns.
                    for (int columnIndex = 0; columnIndex < returnedQueryResults.Tables[0].Columns.Count; columnIndex++)
                    {
                        dr[columnIndex] = Converter.CastToString(returnedQueryResults.Tables[0].Rows[rowIndex][columnIndex]);
                    }

                    reportTable.Rows.Add(dr);
                }

                tempDataSetForReport.Tables.Add(reportTable);
                #endregion

                #region // Set column header names
                // Captions are taken from the query's columns. Missing ones stay empty, so a
                // three-column query leaves D and E without headers.
                for (int columnIndex = 0, columnCount = 5; columnIndex < columnCount; columnIndex++)
                {
                    string headerValue = "";
                    if (returnedQueryResults.Tables[0].Columns.Count > columnIndex)
                    {
                        headerValue = returnedQueryResults.Tables[0].Columns[columnIndex].Caption;
                    }
                    else
                    {
                        headerValue = "";
                    }

                    tempDataSetForReport.Tables[0].Columns[columnIndex].Caption = headerValue;
                }
                #endregion

                #region // Save results to session variables for later retrieval
                SaveStateValue("GenericAdhocReportDataSet", tempDataSetForReport);
                #endregion
            }
            catch (Exception)
            {
                oResult = Result.Success;
            }
            return oResult;
        }

        /// <summary>
        /// Find folder with specified directory. Returns an error if not found.
        /// </summary>
        /// <param name="currentDirectory"></param>
        /// <param name="rootWelririx"></param>
        /// <returns></returns>
        [Obsolete("This method is deprecated. Use RootWelririxDirectory field instead.")]
        private Result MapRootWelririxDirectory(DirectoryInfo currentDirectory, out DirectoryInfo rootWelririx)
        {
            Result oResult = Result.Success;
            rootWelririx = null;
            try
            {
                rootWelririx = RootWelririxDirectory;
            }
            catch (Exception err)
            {
                oResult = new Result(32041L, ResultSeverity.Error, err);
            }

            return oResult;
        }

        /// <summary>
        /// Returns true if baseDirectory is a parent folder of compareTo.
        /// </summary>
        /// <param name="baseDirectory">Parent directory.</param>
        /// <param name="compareTo">Directory to compare with base directory.</param>
        /// <returns>Boolean indicating whether baseDirectory is a parent of compareTo.</returns>
        private bool DirectoryIsParent(DirectoryInfo baseDirectory, DirectoryInfo compareTo)
        {
            // Check if directory instances are null.
            if (IsNull(baseDirectory) || IsNull(compareTo) || (StringsMatch(baseDirectory.FullName, NULL_DIRECTORY) || StringsMatch(compareTo.FullName, NULL_DIRECTORY)))
            {
                return false;
            }
            // A directory path can't be a parent if the full name is longer than the directory that should be a child of that directory
            if (AppendBackslashToDirectory(baseDirectory.FullName).Length > AppendBackslashToDirectory(compareTo.FullName).Length)
            {
                return false;
            }

            string baseDir = AppendBackslashToDirectory(baseDirectory.FullName);
            string destDir = AppendBackslashToDirectory(compareTo.FullName);
            return StringsMatch(destDir.Substring(0, baseDir.Length), baseDir);
        }

        /// <summary>
        /// Combines single-dimensional string arra with a delimiter.
        /// </summary>
        /// <param name="delimiter">The char used to delimit the strings from one another.</param>
        /// <param name="parts">The parts of the string to be combined.</param>
        /// <returns>A combined string using parts separated by a delimiter.</returns>
        private string CombineStrings(char delimiter, params string[] parts)
        {
            return CombineStrings(Convert.ToString(delimiter), parts);
        }

        /// <summary>
        /// Combines single-dimensional string arra with a delimiter.
        /// </summary>
        /// <param name="delimiter">The char used to delimit the strings from one another.</param>
        /// <param name="parts">The parts of the string to be combined.</param>
        /// <returns>A combined string using parts separated by a delimiter.</returns>
        private string CombineStrings(string delimiter, params string[] parts)
        {
            StringBuilder returnStr = new StringBuilder();
            foreach (string part in parts)
            {
                if (!IsStringEmpty(delimiter))
                {
                    returnStr.Append(part + delimiter);
                }
                else
                {
                    returnStr.Append(part);
                }
            }
            return returnStr.ToString();
        }

        private string ExceededMaximumUrlLengthWarningMessage()
        {
            CurrentErrorMessage = ErrorMessages[32048L];
            return LoadLocalString(CurrentErrorMessage);
        }

        /// <summary>
        /// Performs validated case-insensitive string comparison.
        /// </summary>
        /// <param name="a">Input string A.</param>
        /// <param name="b">Input string B.</param>
        /// <returns>True if the string match.</returns>
        private bool StringsMatch(string a, string b)
        {
            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }

        private void LoadUseFirstComponentParameterProperty()
        {
            if (GetStateValue(USECOMPLISTPARAMKEY) != null)
            {
                try
                {
                    UrlReportUseFirstComponentListParameter = Convert.ToBoolean(GetStateValue(USECOMPLISTPARAMKEY));
                }
                catch
                {
                    UrlReportUseFirstComponentListParameter = false;
                }
            }
            else
            {
                UrlReportUseFirstComponentListParameter = false;
            }
        }

        #region Email Button Handlers
        /// <summary>
        /// Sends the email built from the dialog controls. The attachment must exist, lie in the
        /// export or applet directory, and pass the access check. The attachment file is deleted
        /// after the attempt whether or not sending succeeded, and leftover report files with the
        /// same base name are removed.
        /// </summary>
        public Result OnClickSendEmail()
        {
            Result oResult = Result.Success;
            FileInfo file = null;

            // echo contents of input controls
            Object ebFrom = GetControlValue(GetDecoratedName(CTRL_EB_FROM));
            Object ebTo = GetControlValue(GetDecoratedName(CTRL_EB_TO));
            Object ebCC = GetControlValue(GetDecoratedName(CTRL_EB_CC));
            Object ebBCC = GetControlValue(GetDecoratedName(CTRL_EB_BCC));
            Object ebSubject = GetControlValue(GetDecoratedName(CTRL_EB_SUBJECT));
            Object ebAttachments = GetControlValue(GetDecoratedName(CTRL_EB_ATTACHMENT));
            Object htmlComments = GetControlValue(GetDecoratedName(CTRL_HTML_HTMLCOMMS));

            // construct a message from the input
            EMail msg = new EMail();

            MailAddressCollection from = new MailAddressCollection();
            // The From box must parse as at least one address. Only the first parsed address
            // becomes the sender.
            from.Add(ebFrom.ToString());
            msg.Message.From = from[0];

            MailAddressCollection to = new MailAddressCollection();
            to.Add(ebTo.ToString());
            msg.Message.To.Add(ebTo.ToString());
            // CC and BCC are skipped when their control holds the null default. Otherwise the text
            // is handed to the mail library to parse.
            if (!ebCC.Equals(NullDefault.StringDefault))
            {
                MailAddressCollection cc = new MailAddressCollection();
                cc.Add(ebCC.ToString());
                msg.Message.CC.Add(ebCC.ToString());
            }
            if (!ebBCC.Equals(NullDefault.StringDefault))
            {
                MailAddressCollection bcc = new MailAddressCollection();
                bcc.Add(ebBCC.ToString());
                msg.Message.Bcc.Add(ebBCC.ToString());
            }
            msg.Message.Subject = ebSubject.ToString();

            // add the ebAttachments file is not filled in the HTML 
            bool sendOk = true;
            string attachmentFileName = ebAttachments.ToString();

            // If user does not attached any file then the value is "" and checking if file existed is incorrect
			if (attachmentFileName.Trim().Length > 0)
			{
				try
				{
					file = new FileInfo(attachmentFileName);
				}
				catch (Exception err)
				{
					sendOk = false;
					oResult += new Result(32030L, ResultSeverity.Error, err);
					ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
				}
				finally
				{
					if (oResult.IsSuccess)
					{
						// Files outside the two report output directories are refused, as are
						// files that do not exist. Refusal shows a validation message on the
						// attachment control and nothing is sent.
						if (!IsNull(file) && file.Exists && IsReportOutputFile(file))
						{
							// The out argument replaces the accumulated result with the outcome of
							// the access check.
							if (UserHasAccess(file.FullName, true, out oResult, ResultSeverity.Error))
							{
								msg.Message.Attachments.Add(new System.Net.Mail.Attachment(file.FullName));
							}
						}
						else
						{
							sendOk = false;
							oResult += Page.AddCommand(new CmdSetValidationMsg(CTRL_EB_ATTACHMENT, "Attachment file does not exist."));
						}
					}
				}
			}

            if (sendOk) 
            {
                msg.Message.IsBodyHtml = true;
                msg.Message.Body = htmlComments.ToString();
                
                try
                {
                    msg.SendMail();
                    // Cleanup is allowed only after a successful send.
                    // RemoveTemporaryCrystalEmbeddedFile below checks this flag.
                    _readyToCleanup = true;
                }
                catch (Exception ex)
                {
                    oResult += new Result(32041L, ResultSeverity.Error, ex);
                    ServerApplication.LogEntry(ResultSeverity.Error, ex.Message);
                }
				finally
				{
					try
					{
						// The attachments are disposed before deletion so the mail library
						// releases its handle on the file. An open handle would make the delete
						// fail.
						msg.Attachments.Dispose();
						if (!IsNull(file))
						{
							oResult += DeleteFile(file);
						}
					}
					catch (Exception err)
					{
						oResult += new Result(32041L, ResultSeverity.Error, err);
						ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
					}
				}
				
                // Typically, if the report is HTML as well as the HTML for email
                // with attached HTML images, the temporary file(s) remains behind.
                // Remove HTML and image files that remain due to the error conditions.
				if (!IsNull(file))
				{
					// Deletes every file named like the attachment with any extension, for example
					// "Sales_x.htm" and "Sales_x.pdf", from the export directory.
					oResult += ScanForCleanup(ReportExportDirectory, StripExtension(file.Name), string.Empty, true);
				}
                
                // Clean up temporary file
                oResult += RemoveTemporaryCrystalEmbeddedFile();
                // Automatically deletes and rescans for loose files
                // and removes the rpt file and image directory on failed html generation.
                oResult += ScanForCleanup();

                // The dialog closes only when a send was attempted. A refused attachment leaves it
                // open with the validation message.
                oResult += CloseModalView();
            }

            return oResult;
        }

		/// <summary>
		/// Intent: Attempt to remove the original file before attempt to rename it.
		/// Checks for Boolean value preserveDirectory to be false.
		/// </summary>
		/// <param name="oldFile">The FileInfo object pointing to the file to be renamed. The FileInfo object will return a reference to the new value.</param>
		/// <param name="newName">The file name to rename the source file to.</param>
		/// <returns>A Result object indicating success of the operation.</returns>
        private Result RenameFile(ref FileInfo oldFile, string newName)
        {
            return RenameFile(ref oldFile, newName, false);
        }

        /// <summary>
        /// Intent: Attempt to remove the original file before attempt to rename it.
        /// </summary>
        /// <param name="oldFile">The FileInfo object pointing to the file to be renamed. The FileInfo object will return a reference to the new value.</param>
        /// <param name="newName">The file name to rename the source file to.</param>
        /// <param name="preserveDirectory">If true, the file stays in its current directory; otherwise, the full path of newName is used.</param>
        /// <returns>A Result object indicating success of the operation.</returns>
        private Result RenameFile(ref FileInfo oldFile, string newName, bool preserveDirectory)
        {
			Result oReturn = Result.Success;
			bool continueExecution = true;
			string oldFileName = string.Empty;

			if (!IsStringEmpty(newName) && oldFile != null)
			{
				try
				{
					
					// Record original file name.
					oldFileName = oldFile.FullName;
					FileInfo newFile = new FileInfo(newName);
					if (!preserveDirectory)
					{
						// Without preserveDirectory, a relative newName is resolved by FileInfo
						// against the process working directory. MoveTo fails when the target
						// already exists, and that is reported as 34072.
						oldFile.MoveTo(newFile.FullName);
					}
					else
					{
						// Preserve current directory
						oldFile.MoveTo(CombinePaths(oldFile.Directory.FullName, newFile.Name));
					}
				}
				catch (Exception err)
				{
					CurrentErrorMessage = ErrorMessages[34072L];
					oReturn = new Result(34072L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, newName, err.Message));
					continueExecution = false; // Move to exit function to prevent act on unknown outcome
					// Log exception
					ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
				}
				finally
				{
					// Continue with action if all went well.
					if (continueExecution && !IsStringEmpty(oldFileName)) 
					{
						// Move implies only need to remove old file and all should be good
						try
						{
							// The check maps through MapPath. The absolute name recorded above is
							// used as it stands.
							if (DoesFileExist(oldFileName))
							{
								oReturn += DeleteFile(oldFileName);
							}
						}
						catch (Exception err)
						{
							oReturn += new Result(32041L, ResultSeverity.Error, err);
							ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
						}
					}
				}
			}
			else
			{
				CurrentErrorMessage = ErrorMessages[34072L];
				oReturn += new Result(34072L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, newName, string.Empty));
				ServerApplication.LogEntry(ResultSeverity.Error, CurrentErrorMessage);
			}
			return oReturn;
        }


        /// <summary>
        /// Removes the generated attachment when the dialog closes without sending. Only files
        /// inside the report output directories that pass the access check are deleted.
        /// </summary>
        public Result OnClickCloseEmail()
        {
            Result oResult = Result.Success;
            FileInfo emailAttachment = null;

            // Clean up the generated email attachment.
            Object ebAttachments = GetControlValue(GetDecoratedName(CTRL_EB_ATTACHMENT));
			// Set first so the temporary-file removal further down is allowed to run.
			_readyToCleanup = true;
            string attachmentFileName = ebAttachments.ToString();
			// The access check's out argument becomes the result, and a denial is only a warning.
			if (!string.IsNullOrEmpty(attachmentFileName) && attachmentFileName.Trim().Length > 0 && DoesFileExist(attachmentFileName) && UserHasAccess(attachmentFileName, true, out oResult, ResultSeverity.Warning))
			{
				try
				{
					FileInfo attachmentCandidate = new FileInfo(attachmentFileName);
					if (IsReportOutputFile(attachmentCandidate))
					{
						emailAttachment = attachmentCandidate;
						oResult += DeleteFile(attachmentFileName);
					}
				}
				catch (Exception err)
				{
					oResult += new Result(34065L, ResultSeverity.Error, err);
					ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
				}
			}

			if (!IsNull(emailAttachment))
			{
				oResult += ScanForCleanup(ReportExportDirectory, StripExtension(emailAttachment.Name), string.Empty, true);
			}

            oResult += RemoveTemporaryCrystalEmbeddedFile();
            oResult += ScanForCleanup();

            oResult += CloseModalView();

            return oResult;
        }
        #endregion

        /// <summary>
        /// Dispatches on the page name saved in state. The options page builds its checkboxes, and
        /// the report page allows only embedded Crystal output that is not CRYSTALREPORT. The
        /// keyword page loads the email dialog.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result oResult = Result.Success;

            ReportConfigElement reportConfigElement = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            IDictionary parameters = (IDictionary)GetStateValue(PARAMETERSKEY);
            String sPageName = (String)GetStateValue(PAGENAMEKEY);
            string returnToPage = (string)GetStateValue(CURRENTPAGE);
            if (sPageName == OPTIONSPAGE)
            {
                oResult = InitialLoadOptions(reportConfigElement, parameters);
            }

            else if (sPageName == "Core/ReportViewerApplet/ReportParamsViewer.aspx")
            {

            }

            else if (sPageName == REPORTPAGE)
            {
                switch (reportConfigElement.ReportType)
                {
                    case ReportType.CrystalEmbedded:
                        // The comparison is case-insensitive. A raw Crystal report file cannot go
                        // into the email dialog, so it is refused as unsupported.
                        if (reportConfigElement.ReportOutput.ToUpper().Equals("CRYSTALREPORT"))
                        {
                            CurrentErrorMessage = ErrorMessages[32027L];
                            oResult = new Result(this, 32027L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, reportConfigElement.ReportType.ToString()));
                        }
                        else
                        {
                            oResult += this.LoadReportEmailMessageApplet();
                        }
                        break;

                    case ReportType.CrystalEnterprise:
                    case ReportType.AttachmentDocument:
                    case ReportType.Keyword:
                    case ReportType.URL:
                    default:
                        CurrentErrorMessage = ErrorMessages[32027L];
                        oResult = new Result(this, 32027L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, reportConfigElement.ReportType.ToString()));
                        break;
                }

                // Cleared after one use, so reloading the page does not process the same report
                // again.
                this.ClearStateValue(REPORTCONFIGKEY);
                this.ClearStateValue(PARAMETERSKEY);
                this.ClearStateValue(PAGENAMEKEY);
            }
            else if (sPageName == KEYWORDPAGE)
            {
                oResult += this.LoadReportEmailMessageApplet();
            }
            return oResult;
        }



        /// <summary>
        /// The keyword variant only fills From and To and validates the paths. It does not attach
        /// the file or set the body.
        /// </summary>
        private Result LoadReportEmailMessageApplet(bool isKeyword)
        {
            if (isKeyword)
            {
                Result oResult = Result.Success;
                String sFrom, sTo;
                String sReportPath, sCorrectedReportPathFile;

                if (GetStateValue(UNIQUEPHYSICALFILEPATH) == null)
                {
                    CurrentErrorMessage = ErrorMessages[32049L];
                    oResult = new Result(32049L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, UNIQUEPHYSICALFILEPATH));
                }
                else
                {
                    if (ServerApplication.SysConfig.Config.Email != null)
                    {
                        EditBox txtFrom = (EditBox)FindControl(CTRL_EB_FROM);
                        EditBox txtTo = (EditBox)FindControl(CTRL_EB_TO);
                        EditBox txtAttachment = (EditBox)FindControl(CTRL_EB_ATTACHMENT);
                        HTMLComments txtReportText = (HTMLComments)FindControl(CTRL_HTML_HTMLCOMMS);
                        sReportPath = MapPath(ServerApplication.ReportsConfig.Config.ReportFileExportPath);
                        sCorrectedReportPathFile = MapPath(GetStateValue(UNIQUEPHYSICALFILEPATH).ToString());

                        sFrom = ServerApplication.SysConfig.Config.Email.FromAddress;
                        txtFrom.Text = sFrom;
                        sTo = "";
                        if (GetStateValue(TOEMAILADDRESSID) != null)
                        {
                            sTo = Converter.CastToString(GetStateValue(TOEMAILADDRESSID));
                            txtTo.Text = sTo;
                        }

                        if (sReportPath.Trim() == "")
                        {
                            CurrentErrorMessage = ErrorMessages[34051L];
                            oResult = new Result(34051L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
                        }
                        else if (sCorrectedReportPathFile.Trim() == "")
                        {
                            // long.MaxValue is one of the keys registered in LoadErrorCodes, while
                            // the result itself carries code 32044.
                            CurrentErrorMessage = ErrorMessages[long.MaxValue];
                            oResult = new Result(32044L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
                        }
                    }
                    else
                    {
                        CurrentErrorMessage = ErrorMessages[32042L];
                        oResult = new Result(32042L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
                    }
                }
                return oResult;
            }
            else
            {
                return LoadReportEmailMessageApplet();
            }
        }

        /// <summary>
        /// Fills the email dialog. By the delivery method, the report is either attached or written
        /// into the body. Email must be configured, and the unique file path must already be in
        /// state; a missing path throws when it is converted to text.
        /// </summary>
        private Result LoadReportEmailMessageApplet()
        {
            Result oResult = Result.Success;
            String sFrom, sTo;

            ReportOutput ro;
            String sReportPath, sCorrectedReportPathFile;

            if (ServerApplication.SysConfig.Config.Email != null)
            {
                // The configuration is reloaded from state, because the cached element may belong
                // to an earlier request.
                CurrentReportConfigurationElement = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);

                // The delivery method is parsed from configuration text. An unknown name throws
                // ArgumentException.
                EmailDeliveryType dt = GetDeliveryType(CurrentReportConfigurationElement.EmailDeliveryMethod);

                EditBox txtFrom = (EditBox)FindControl(CTRL_EB_FROM);
                EditBox txtTo = (EditBox)FindControl(CTRL_EB_TO);
                EditBox txtAttachment = (EditBox)FindControl(CTRL_EB_ATTACHMENT);
                HTMLComments txtReportText = (HTMLComments)FindControl(CTRL_HTML_HTMLCOMMS);
                sReportPath = MapPath(ServerApplication.ReportsConfig.Config.ReportFileExportPath);
                sCorrectedReportPathFile = MapPath(GetStateValue(UNIQUEPHYSICALFILEPATH).ToString());

                sFrom = ServerApplication.SysConfig.Config.Email.FromAddress;
                txtFrom.Text = sFrom;
                sTo = "";
                if (GetStateValue(TOEMAILADDRESSID) != null)
                {
                    sTo = Converter.CastToString(GetStateValue(TOEMAILADDRESSID));
                    txtTo.Text = sTo;
                }

                if (sReportPath.Trim() == "")
                {
                    CurrentErrorMessage = ErrorMessages[34051L];
                    oResult = new Result(34051L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
                }
                else if (sCorrectedReportPathFile.Trim() == "")
                {
                    CurrentErrorMessage = ErrorMessages[34050L];
                    oResult = new Result(34050L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
                }

                if (oResult.IsSuccess)
                {
                    // A keyword report without a keyword output type is treated as HTML. When the
                    // keyword page name is saved in state the output is Keyword. Otherwise the
                    // configured output is used.
                    if (CurrentReportConfigurationElement.ReportType.Equals(ReportType.Keyword) && !HasOutputType(CurrentReportConfigurationElement.KeywordReportOutput))
                    {
                        ro = ReportOutput.HTM;
                    }
                    else if (GetStateValue(PageNameKey) != null)
                    {
                        if (Convert.ToString(GetStateValue(PageNameKey)).Equals(KeywordPage, StringComparison.InvariantCultureIgnoreCase))
                        {
                            ro = ReportOutput.Keyword;
                        }
                        else ro = GetReportType(CurrentReportConfigurationElement.ReportOutput);
                    }
                    else
                    {
                        ro = GetReportType(CurrentReportConfigurationElement.ReportOutput);
                    }

                    // An HTML attachment is sent without its image folder, so the exported images
                    // are deleted before attaching.
                    if (dt == EmailDeliveryType.Attachment)
                    {
                        //If we're using an HTM, we need to do more than throw the HTML file away.
                        if (ro.Equals(ReportOutput.HTM))
                        {
                            CrystalReportDocument crDoc = new CrystalReportDocument();
                            crDoc.ReportFile = new FileInfo(MapPath(sCorrectedReportPathFile, false));
                            if (crDoc.ReportFile != null && crDoc.ReportFile.Exists)
							{
								// Exported images live in an "images" folder next to the report
								// file.
								crDoc.DirectoryToImages = new DirectoryInfo(AppendBackslashToDirectory(crDoc.ReportFile.Directory.FullName) + IMAGES_DIRECTORY);
								oResult += crDoc.DeleteImages();
							}
                        }
                        oResult += AddReportAttachment(ref txtAttachment, sCorrectedReportPathFile);
                    }
                    else
                    { // Body text delivery

                        // HTML-like outputs go into the body and mark the email as HTML, which
                        // later directs cleanup to the image files. PDF and DOC clear both flags.
                        switch (ro)
                        {
                            case ReportOutput.CrystalReport:
                            case ReportOutput.HTM:
                            case ReportOutput.Keyword:
                                EmailHTML = true;
                                IsEmail = true;
                                break;
                            case ReportOutput.PDF:
                            case ReportOutput.DOC:
                            default:
                                EmailHTML = false;
                                IsEmail = false;
                                break;
                        }

                        oResult += AddReportBody(ro, sCorrectedReportPathFile, ref txtReportText, ref txtAttachment);
                        // The result of this removal is not added, so a failed delete does not
                        // fail the dialog.
                        RemoveTemporaryCrystalEmbeddedFile();
                    }
                }
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[32042L];
                oResult = new Result(32041L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
            }
            return oResult;
        }

        /// <summary>
        /// Determines whether a file lies within the report export directory or the report viewer applet directory.
        /// </summary>
        /// <param name="file">The file to check.</param>
        /// <returns>True if the file is located in one of the report output directories.</returns>
        private bool IsReportOutputFile(FileInfo file)
        {
            if (IsNull(file))
            {
                return false;
            }
            try
            {
                if (ExportDirectoryConfigured && DirectoryIsParent(ReportExportDirectory, file.Directory))
                {
                    return true;
                }
            }
            catch (Exception)
            { }
            try
            {
                return DirectoryIsParent(ReportViewerAppletDirectory, file.Directory);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The access check runs only for files that exist. The label tip shows just the file name,
        /// taken from the last path segment.
        /// </summary>
        private Result AddReportAttachment(ref EditBox ebAttachments, string reportFile)
        {
            Result oResult = Result.Success;

            if (DoesFileExist(reportFile))
            {
				if (UserHasAccess(reportFile, true, out oResult, ResultSeverity.Error))
				{
					ebAttachments.Text = reportFile;
					oResult += SetControlAttribute(GetDecoratedName(CTRL_EB_ATTACHMENT), "LabelTip", LoadLocalString("AttachmentFile", GetReportFileName(reportFile)));
				}
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[32044L];
                oResult = new Result(32044L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, reportFile));
            }
            return oResult;
        }

        /// <summary>
        /// PDF cannot be shown as body text, so it is attached and the body gets a fixed notice.
        /// The ready flag is then false, so cleanup keeps the file for sending. DOC and other
        /// outputs are read as text.
        /// </summary>
        private Result AddReportBody(ReportOutput repOut, string reportFile, ref HTMLComments htmComs, ref EditBox edtAttach)
        {
            Result oResult = Result.Success;
            bool clearReport = true;
            switch (repOut)
            {
                case ReportOutput.DOC:
                    oResult = AddReportBody(reportFile, ref htmComs);
                    break;
                case ReportOutput.PDF:
                    htmComs.Text = LoadLocalString("ForcedAttachment");
                    oResult = AddReportAttachment(ref edtAttach, reportFile);
                    clearReport = false;
                    break;
                default:
                    oResult = AddReportBody(reportFile, ref htmComs);
                    break;
            }
            _readyToCleanup = clearReport;
            return oResult;
        }

        private Result AddReportBody(string reportFile, ref HTMLComments htmComs)
        {
            Result retResult = Result.Success;
            if (DoesFileExist(reportFile))
            {
                try
                {
                    // MapPath leaves an absolute path unchanged, so both absolute and
                    // application-relative report paths can be read here.
                    using (StreamReader stmRdr = File.OpenText(MapPath(reportFile)))
                    {
                        htmComs.Text = stmRdr.ReadToEnd();
                    }
                }
                catch (Exception err)
                {
                    retResult = new Result(32041L, ResultSeverity.Error, err);
                }
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[32044L];
                retResult = new Result(32044L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, reportFile));
            }
            return retResult;
        }

        /// <summary>
        /// Reads a Word document's text through an open Word application. Paragraph breaks become
        /// "&lt;br&gt;" and the \x1E character is removed. Word is quit afterwards, so the passed
        /// instance cannot be reused.
        /// </summary>
        private Result AddReportBody(Microsoft.Office.Interop.Word.ApplicationClass msWordApplication, string reportFile, ref HTMLComments htmComs)
        {
            Result retResult = Result.Success;
            if (DoesFileExist(reportFile))
            {
                try
                {
                    object oMissing = System.Reflection.Missing.Value; object oFile = reportFile;
                    msWordApplication.Documents.Open(ref oFile, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    htmComs.Text = msWordApplication.ActiveDocument.Content.Text.Replace("\r", "<br>").Replace("\x001E", string.Empty);
                    msWordApplication.Documents.Close(ref oMissing, ref oMissing, ref oMissing);
                    msWordApplication.Quit(ref oMissing, ref oMissing, ref oMissing);
                    msWordApplication = null;
                    System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                    currentProcess.Close();
                }
                catch (Exception err)
                {
                    CurrentErrorMessage = ErrorMessages[34052L];
                    retResult = new Result(34052L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, reportFile, err.Message));
                }
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[32044L];
                retResult = new Result(32044L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, reportFile));
            }
            return retResult;
        }

        /// <summary>
        /// Splits on "/" whenever the path contains one. "C:\a/b\c.pdf" therefore yields "b\c.pdf".
        /// </summary>
        private string GetReportFileName(string pathAndFile)
        {
            string[] pathComponents;
            if (pathAndFile.Contains("/"))
            {
                pathComponents = pathAndFile.Split('/');
            }
            else
            {
                pathComponents = pathAndFile.Split('\\');
            }
            return pathComponents[pathComponents.Length - 1];
        }

        public Result InitialLoadOptions(ReportConfigElement oReportConfig, IDictionary oParameters)
        {
            // setup layout page
            GroupArea oGroup = (GroupArea)FindControl("_gbOptions");
            oGroup.Title = "Report Options";
            foreach (UserPromptParameterConfigElement oElement in oReportConfig.UserOptionParameters)
            {
                CheckBox option = new CheckBox();
                option.Text = oElement.UserPrompt;
                // The checkbox id must match the "cbOption_" + Name that OnShowReport reads back.
                option.ID = "cbOption_" + oElement.Name;
                option.Width = System.Web.UI.WebControls.Unit.Parse("250px");
                oGroup.PositionedControls.AddControlRow( option );
            }

            return Result.Success;
        }

        /// <summary>
        /// Compares full paths ignoring case, as Windows file names do.
        /// </summary>
        private bool FilesAreSame(FileInfo fileA, FileInfo fileB)
        {
			return fileA.FullName.Equals(fileB.FullName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Nothing is deleted here. Each file is renamed to carry the temporary prefix so that a
        /// later ScanForCleanup removes it. Failures are gathered per file and reported only when
        /// the generated report file was itself a candidate for renaming.
        /// </summary>
        private Result SetKeywordFilesToBeDeleted(bool removeTransformedXmlFile)
        {
            Result oResult = Result.Success;
            Dictionary<FileInfo, Exception> problemFiles = new Dictionary<FileInfo,Exception>();
            string newName = string.Empty;
            bool markGeneratedFileForDeletion = true;

            #region XML/XSLT Transformed Report File
            if (XmlTransformedReportFileName != null)
            {
                try
                {
                    // Avoid attempting to rename or delete XML report if it has same path AND same name as the HTML report
                    if (GeneratedReportFile == null || FilesAreSame(XmlTransformedReportFileName, GeneratedReportFile))
					{
						markGeneratedFileForDeletion = false;
					}

					if (XmlTransformedReportFileName.Exists)
					{
						if (removeTransformedXmlFile || CopyToAppletDirectory)
						{
							// For example "Sales.html" in the export directory becomes
							// "H8RPTDEL_Sales.html" in the same directory. A file already carrying
							// the prefix would receive it twice.
							newName = Path.Combine(XmlTransformedReportFileName.Directory.FullName, TemporaryFilePrefix + XmlTransformedReportFileName.Name);
							// File.Move throws when the target name already exists. The exception
							// is caught below and the file is listed as not removed.
							File.Move(XmlTransformedReportFileName.FullName, newName);
							if (File.Exists(newName))
							{
								XmlTransformedReportFileName = new FileInfo(newName);
							}
							else
							{
								CurrentErrorMessage = ErrorMessages[32030L];
								throw new Exception(LoadLocalString(CurrentErrorMessage, Path.GetFileName(newName)));
							}
							newName = string.Empty;
						}
					}
                }
                catch (Exception err)
                {
                    problemFiles.Add(XmlTransformedReportFileName, err);
                    ServerApplication.LogEntry(ResultSeverity.Warning, err.Message);
                }
            }
            #endregion

			// Skipped when there is no generated file or it is the transformed file itself.
			// Renaming the same file twice would fail, and the transformed file has already been
			// handled above.
			if (markGeneratedFileForDeletion)
			{
				#region Final Report File
				if (GeneratedReportFile != null)
				{
					try
					{
						if (GeneratedReportFile.Exists)
						{
							newName = Path.Combine(GeneratedReportFile.Directory.FullName, TemporaryFilePrefix + GeneratedReportFile.Name);
							File.Move(GeneratedReportFile.FullName, newName);
							if (File.Exists(newName))
							{
								GeneratedReportFile = new FileInfo(newName);
							}
							else
							{
								CurrentErrorMessage = ErrorMessages[32030L];
								throw new Exception(LoadLocalString(CurrentErrorMessage, Path.GetFileName(newName)));
							}
						}
					}
					catch (Exception err)
					{
						problemFiles.Add(GeneratedReportFile, err);
					} 
				}
				#endregion

				#region Generate errors for user if any files were not renamed for deletion.
				if (problemFiles.Count > 0)
				{
					string failedFileMessage = "The following files were not removed:\n\n";
					foreach (FileInfo problemFile in problemFiles.Keys)
					{
						failedFileMessage += problemFile.FullName + " -- " + problemFiles[problemFile].Message + "\n\n";
					}

					CurrentErrorMessage = ErrorMessages[34056L];
					oResult = new Result(34056L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, failedFileMessage));
				}
				#endregion
			}

            return oResult;
        }

        #region Temporary File Management
        /// <summary>
        /// Failures are only logged and the result stays Success, so a file locked by a reader
        /// never fails the caller.
        /// </summary>
        private Result RemoveTemporaryFile()
        {
            Result oResult = Result.Success;
            if (CanPerformTemporaryFileCleanup())
			{
				try
				{
                    File.Delete(MapPath(Convert.ToString(GetStateValue(UniquePhysicalFilePathKey)), true));
				}
				catch (Exception err)
				{
					ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
				}
			}
            return oResult;
        }

		/// <summary>
		/// Removes the exported report and its images once the applet is ready for cleanup and a
		/// unique file path is held in state. It does this only for embedded Crystal reports. HTML
		/// sent as email body goes through the report document so its image folder is cleared as
		/// well. Every other output is removed as a single file.
		/// </summary>
		private Result RemoveTemporaryCrystalEmbeddedFile()
        {
            Result oResult = Result.Success;
			bool errorDeletingImages = false;
			bool errorDeletingReport = false;
            if (CanPerformTemporaryFileCleanup() && ReportTypeIsCrystalEmbedded)
            {
				try
				{
					if (IsEmail && EmailHTML)
					{
						// When a report document is already held, as after an HTML export in
						// ExportFile, this branch deletes nothing itself. In that case only the
						// image sweep in the finally block runs.
						if (CurrentCrystalReportDocument == null)
						{
							CurrentCrystalReportDocument = new CrystalReportDocument();
							CurrentCrystalReportDocument.ReportFile = GenerateFileInfo(Convert.ToString(GetStateValue(UniquePhysicalFilePathKey)), true, true);
							CurrentCrystalReportDocument.DirectoryToImages = TemporaryImagesDirectory;
							if (CurrentCrystalReportDocument.ReportFileExists())
							{
								oResult += CurrentCrystalReportDocument.DeleteImages();
								if (!oResult.IsSuccess)
								{
									errorDeletingImages = true;
								}
								oResult += CurrentCrystalReportDocument.DeleteReportFile();
								if (!oResult.IsSuccess)
								{
									errorDeletingReport = true;
								}
					
								// Return warnings on the nature of errors.
								if (errorDeletingImages) 
								{
									CurrentErrorMessage = ErrorMessages[34067L];
									oResult += new Result(34067L, ResultSeverity.Warning, LoadLocalString(CurrentErrorMessage));
								}
								if (errorDeletingReport) 
								{
									CurrentErrorMessage = ErrorMessages[34068L];
									oResult += new Result(34068L, ResultSeverity.Warning, LoadLocalString(CurrentErrorMessage));
								}
							}
						}
					}
					else
					{
						// Returning from inside the try still runs the finally block. So
						// RemoveNewImages executes, but its result is added to a local that is no
						// longer returned.
						return RemoveTemporaryFile();
					}
				}
				catch (Exception err)
				{
                    oResult = new Result(32041L, ResultSeverity.Error, err);
					ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
				}
                finally
                {
                    // this is last ditch effort to remove these temporarily generated images.
                    oResult += RemoveNewImages();
                }
            }

            return oResult;
        }
        #endregion

        /// <summary>
        /// The page name is saved so that InitialLoad builds the options when the modal page loads.
        /// </summary>
        private Result OpenOptions()
        {
            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            IDictionary oParameters = (IDictionary)GetStateValue(PARAMETERSKEY);

            SaveStateValue(PAGENAMEKEY, OPTIONSPAGE);
            Result oResult = OpenModalWindow(
                OPTIONSPAGE,
                336,
                336,
                "Report Options");

            return oResult;
        }

        /// <summary>
        /// Unknown report types produce error 32026 instead of an exception.
        /// </summary>
        public Result OpenReport(ReportType reportType)
        {
            Result oResult = Result.Success;

            switch (reportType)
            {
                case ReportType.FileSystem:
                    oResult = OpenFileSystemDocument();
                    break;
                case ReportType.AttachmentDocument:
                    oResult = OpenAttachmentDocument();
                    break;
                case ReportType.URL:
                    oResult = OpenUrl();
                    break;
                case ReportType.InforReportingEnterprise:
                    oResult = OpenInforReportingReportUrl();
                    break;
                case ReportType.CrystalEmbedded:
                    oResult = OpenCrystalEmbedded();
                    break;
                case ReportType.CrystalEnterprise:
                    oResult = OpenCrystalEnterprise();
                    break;
                case ReportType.Keyword:
                    oResult = OpenKeywordDocument();
                    break;
                default:
                    CurrentErrorMessage = ErrorMessages[32026L];
                    oResult = new Result(this, 32026L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, reportType.ToString()));
                    break;
            }
            return oResult;
        }

        /// <summary>
        /// Returns "moniker:key", where key is the page's business-object key whose value equals
        /// the moniker. When none matches, the key is the last dot segment, so "A.B.Order" gives
        /// "A.B.Order:Order". An empty moniker yields an empty string.
        /// </summary>
        private string GetSearchIDFromMoniker(string moniker)
        {
            string bObjectKey = string.Empty;
            Result oResult = Result.Success;
            moniker = moniker.Trim();
            if (!string.IsNullOrEmpty(moniker))
            {
                BusObjPageCollection oPageCollection;
                string[] allParts = moniker.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (allParts.Length > 0)
                {
                    try
                    {
                        // With no alternatives, just return the partial moniker.
                        bObjectKey = allParts[allParts.Length - 1];

                        oResult = PageUtils.LoadPageContentForApplet(CurrentReportConfigurationElement.Page.AppletMoniker, out oPageCollection);
                        if (oResult.IsSuccess)
                        {
                            //Parse the business object from the moniker
                            foreach (BusObjPageItem pageItem in oPageCollection)
                            {
                                if (pageItem.PageName.Equals(CurrentReportConfigurationElement.Page.PageName, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // The break leaves only the inner loop. A later page item with
                                    // the same name can still replace the key.
                                    foreach (KeyValuePair<string, string> oPair in pageItem.BusinessObjects)
                                    {
                                        if (oPair.Value.Equals(moniker, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            bObjectKey = oPair.Key;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Set the return value.
                        bObjectKey = moniker + ":" + bObjectKey;
                    }
                    catch (Exception ex)
                    {
                        CurrentErrorMessage = ErrorMessages[34069L];
                        throw new Exception(LoadLocalString(CurrentErrorMessage), ex);
                    }
                }
            }
            if (oResult.HasFailed)
            {
                CurrentErrorMessage = ErrorMessages[34070L];
                throw new ResultException(LoadLocalString(CurrentErrorMessage), oResult);
            }


            return bObjectKey;
        }

        private FileInfo GenerateTransformedXMLFile(KeywordReportOutput repOut, string path)
        {
            return GenerateTransformedXMLFile(GeneratedReportFile, repOut, path);
        }

        /// <summary>
        /// Falls back to the applet directory when `path` cannot form a DirectoryInfo. The
        /// extension follows the keyword output, so "Report_x.xml" with HTML output becomes
        /// "Report_x.html".
        /// </summary>
        private FileInfo GenerateTransformedXMLFile(FileInfo file, KeywordReportOutput repOut, string path)
        {
            // Directory info is a guaranteed directory.
            DirectoryInfo directory;
            try
            {
                directory = new DirectoryInfo(path);
            }
            catch
            {
                directory = new DirectoryInfo(MapPath(CURRENT_DIRECTORY, true));
            }
            return new FileInfo(Path.Combine(directory.FullName, Path.ChangeExtension(file.Name, GetKeywordReportExtension(repOut, false))));
        }

        /// <summary>
        /// Copies a supplied file to the Report Viewer Applet directory.
        /// </summary>
        /// <param name="fileToCopy">The file to be copied to the ReportViewerApplet folder.</param>
        /// <param name="overwrite">Indicates to overwrite if there appears to be a conflict.</param>
        /// <returns>A Result object indicating pass or fail.</returns>
        public Result CopyFileToAppletDirectory(FileInfo fileToCopy, bool overwrite)
        {
            Result oReturn = Result.Success;
            DirectoryInfo directory = new DirectoryInfo(MapPath(CURRENT_DIRECTORY, true));
            try
            {
                // CopyTo is called with overwrite true, so an existing copy in the applet
                // directory is always replaced.
                fileToCopy.CopyTo(Path.Combine(directory.FullName, fileToCopy.Name), true);
            }
            catch (Exception e)
            {
                oReturn = new Result(32041L, ResultSeverity.Error, e);
            }
            return oReturn;
        }

		public Result CopyFileToAppletDirectory(string path, string file, bool overwrite)
		{
			Result oReturn = Result.Success;
			// Both arguments are trimmed before the checks, so all-blank values are reported as
			// missing.
			path = path.Trim(); file = file.Trim();

			if (string.IsNullOrEmpty(path))
			{
				CurrentErrorMessage = ErrorMessages[32043L];
				oReturn = new Result(32043L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, "\\"));
			}
			else if (string.IsNullOrEmpty(file))
			{
				CurrentErrorMessage = ErrorMessages[34054L];
				oReturn = new Result(34054L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
			}
			else
			{
				try
				{
					// Copy it.
					oReturn = CopyFileToAppletDirectory(new FileInfo(Path.Combine(path, file)), overwrite);
				}
				catch (Exception err)
				{
					oReturn = new Result(32041L, ResultSeverity.Error, err);
				}
			}
			return oReturn;
		}

        /// <summary>
        /// The keyword flow checks, in order, for the parent applet, a configured export path and
        /// an existing export directory. It then loads the default component, writes the XML report
        /// and transforms it with the XSLT file. The result is opened in the browser or sent to the
        /// email dialog depending on the delivery method.
        /// </summary>
        private Result OpenKeywordDocument()
        {
            Result oResult = Result.Success;
            bool forceAllTempFilesToBeRemoved = false;

            if (GetStateValue(VisualAppletStateKey) == null)
            {
                CurrentErrorMessage = ErrorMessages[32049L];
                oResult = new Result(32049L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, VISUALAPPLET));
            }
            else if (!ExportDirectoryConfigured)
            {
                CurrentErrorMessage = ErrorMessages[34051L];
                oResult = new Result(34051L, ResultSeverity.FatalError, LoadLocalString(CurrentErrorMessage));
            }
            else if (!ReportExportDirectory.Exists)
            {
                CurrentErrorMessage = ErrorMessages[34055L];
                oResult = new Result(34055L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, ReportExportDirectory.FullName));
            }
            else 
            {
                // Preserves keys queued earlier and adds the page name, which the email page uses
                // to recognise a keyword report.
                AddStateValuesToBeCleared(true, PageNameKey);
                SaveStateValue(PageNameKey, KeywordPage);

                // Initialize component via moniker in config
                KeywordDefaultComponent = (IComponent)((VisualApplet)GetStateValue(VisualAppletStateKey)).GetBusinessObjectComponent(GetSearchIDFromMoniker(KeywordDefaultBusinessObjectMoniker));

                if (KeywordDefaultComponent == null)
                {
                    CurrentErrorMessage = ErrorMessages[32036L];
                    oResult = new Result(32036L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, "Keyword Report"));
                }
                else if (oResult.IsSuccess && UserHasAccess(ReportExportDirectory.FullName, true, true, out oResult, ResultSeverity.Error) && oResult.IsSuccess)
                {
                    // Generate initial report file
                    FileInfo intermediateReportFile = new FileInfo(GenerateFileName(ReportExportDirectory.FullName, CurrentReportConfigurationElement.DisplayText, ReportOutput.Keyword));

                    // Load the component(s) and report parameters and adhoc report table into the KeywordSetup and write the xml report to file.
                    try
                    {
                        oResult += KeywordReportSetup.DoComponentOutput(KeywordDefaultComponent, CurrentReportConfigurationElement.KeywordTemplateFilePath, intermediateReportFile.FullName);
                    }
                    catch (Exception ex)
                    {
                        CurrentErrorMessage = ErrorMessages[34074L];
                        oResult += new Result(34074L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, ex.Message));
                    }

                    // If no error creating the report file.
                    if (oResult.IsSuccess)
                    {
                        GeneratedReportFile = intermediateReportFile;

                        // Transform the xml using an xslt stylesheet (transformation gives us the ability to output the report in a number of formats and rules configured in xml stylesheet
                        XmlTransformedReportFileName = GenerateTransformedXMLFile(GetKeywordReportOutputType(CurrentReportConfigurationElement.KeywordReportOutput), ReportExportDirectory.FullName);
                        oResult += TransformXMLOutput(intermediateReportFile.FullName, CurrentReportConfigurationElement.KeywordXSLTFilePath, XmlTransformedReportFileName.FullName);

                        // Transformation worked, so let's get on with the show.
                        if (oResult.IsSuccess)
                        {
                            AddStateValuesToBeCleared(true, UNIQUEPHYSICALFILEPATH);
                            // A file outside the application root cannot be fetched over HTTP. In
                            // that case it is copied into the applet directory and the reference
                            // is pointed at the copy.
                            if (!CanAccessDirectoryHTTP(XmlTransformedReportFileName.Directory.FullName)) // cannot be accessed from the application root
                            {
                                oResult = CopyFileToAppletDirectory(XmlTransformedReportFileName, true);

                                if (oResult.IsSuccess)
                                {
                                    CopyToAppletDirectory = true;
                                    try
                                    {
                                        // because we have to set unique physical path key to scan for cleanup
                                        XmlTransformedReportFileName = new FileInfo(Path.Combine(MapPath(CURRENT_DIRECTORY, true), XmlTransformedReportFileName.Name));
                                    }
                                    catch (Exception err)
                                    {
                                        oResult = new Result(32041L, ResultSeverity.Error, err);
                                    }
                                }
                            }

                            if (oResult.IsSuccess)
                            {
                                if (!XmlTransformedReportFileName.Exists)
                                {
                                    CurrentErrorMessage = ErrorMessages[32044L];
                                    oResult = new Result(32044L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, XmlTransformedReportFileName.FullName));
                                }
                                else if (oResult.IsSuccess)
                                {
                                    if (GetDeliveryType(CurrentReportConfigurationElement.EmailDeliveryMethod) == EmailDeliveryType.None)
                                    {
                                        // This has to run before the browser is launched. The
                                        // rename gives the transformed file the temporary prefix
                                        // and points XmlTransformedReportFileName at the new name,
                                        // and the URL below is built from that name. The viewed
                                        // file is then removed by a later scan.
                                        oResult += SetKeywordFilesToBeDeleted(true);
                                        // When the file was copied into the applet directory, the
                                        // virtual path comes out relative to the application root,
                                        // for example "Core/ReportViewerApplet/". The file name is
                                        // appended to it.
                                        oResult += LaunchReportInBrowser(CreateVirtualExportPath(XmlTransformedReportFileName.Directory.FullName) + XmlTransformedReportFileName.Name);
                                    }
                                    else
                                    {
                                        // The email page reads the report path from state. A value
                                        // that does not persist stops the flow with error 34057.
                                        SaveStateValue(UNIQUEPHYSICALFILEPATH, XmlTransformedReportFileName.FullName);

                                        if (GetStateValue(UNIQUEPHYSICALFILEPATH) == null)
                                        {
                                            CurrentErrorMessage = ErrorMessages[34057L];
                                            oResult += new Result(34057L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
                                        }
                                        else
                                        {
                                            oResult += LaunchReportEmailPage();

                                            if (oResult.IsSuccess)
                                            {
                                                forceAllTempFilesToBeRemoved = true;
                                            }
                                            else if (intermediateReportFile != null)
                                            {
                                                // When the email dialog could not open, the
                                                // intermediate XML gets the temporary prefix and the
                                                // keyword scan removes it at once.
                                                oResult += RenameFile(ref intermediateReportFile, Path.Combine(intermediateReportFile.Directory.FullName, TemporaryFilePrefix + intermediateReportFile.Name));
                                                if (oResult.IsSuccess)
                                                {
                                                    GeneratedReportFile = intermediateReportFile;
                                                    oResult += ScanForCleanup(true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }           

            // State is kept only when the email dialog was launched, because that page still needs
            // the path and page name.
            if (!forceAllTempFilesToBeRemoved)
            {
                ClearStateValues();
            }

            // remove files generated due to failed report viewer call
            if (!oResult.IsSuccess)
            {
                // Any failure marks the generated and transformed files for deletion. This runs
                // even when some of them were never created.
                oResult += SetKeywordFilesToBeDeleted(true);
            }

            return oResult;
        }

        /// <summary>
        /// Prepares the embedded Crystal report. With no email delivery, or when report parameters
        /// are still unfilled, it opens the report viewer page through the session. Otherwise it
        /// logs on, exports the file and opens the email dialog. The document is always disposed,
        /// and on failure the session id and file path are cleared.
        /// </summary>
        private Result OpenCrystalEmbedded()
        {
            Result oResult = Result.Success;

            CrystalReportDocument oReport = null;
            try
            {
                CurrentReportConfigurationElement = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
                IDictionary parameters = (IDictionary)GetStateValue(PARAMETERSKEY);

                SaveStateValue(PAGENAMEKEY, REPORTPAGE);
                IsCrystalEmbedded = true;

                ReportInfo info = new ReportInfo();
                info.ReportParameters = parameters;
                info.ReportTitle = CurrentReportConfigurationElement.DisplayText;

                // Create dummy value to get unique ReportDocumentSessionId
                SaveStateValue(REPORTDATAKEY, "dummy value");
                info.ReportDocumentSessionId = MakeIDString(REPORTDATAKEY);

                CDBProvider oProvider = CurrentUser.GetProvider();

                // tried using connection object though failed to open incorrectly configured connection
                info.DatabaseName = oProvider.Connection.Database;
                info.DatabaseServer = "";
                string sConnectString = oProvider.ConnectionString;
                // Only the pair with the exact key "Data Source" sets the server. A part holding
                // more than one "=" is skipped. "Data Source=srv;Initial Catalog=db" gives "srv".
                foreach (string sPart in sConnectString.Split(';'))
                {
                    string[] sNvPair = sPart.Split('=');
                    if (sNvPair.Length == 2 && sNvPair[0] == "Data Source")
                    {
                        info.DatabaseServer = sNvPair[1];
                    }
                }
                info.DatabaseLogin = oProvider.UserName;
                // The provider's login and password travel in ReportInfo. Logon applies them to
                // the report tables later.
                info.DatabasePassword = oProvider.Password;
                {
                    string sReportFilePath = CurrentReportConfigurationElement.UsesDefaultPath ? ServerApplication.ReportsConfig.Config.DefaultBaseFilePath : CurrentReportConfigurationElement.FileBasePath;

                    info.ReportFileName = Path.Combine(sReportFilePath, CurrentReportConfigurationElement.Filename);
                    info.DatabaseVendor = oProvider.PlatformVendor.ToString();

                    oResult = InitializeReportDocument(info, out oReport);
                    {
                        {
                            #region Initial Evaluation
                            if (oResult.IsSuccess)
                            {
                                if (GetDeliveryType(CurrentReportConfigurationElement.EmailDeliveryMethod) == EmailDeliveryType.None)
                                {
                                    oResult += LaunchWelririxReportViewer(info);
                                }
                                else if(oResult.IsSuccess)
                                {
                                    // Unfilled parameters send the user to the viewer page, where
                                    // they can be entered, instead of exporting a report with
                                    // missing values.
                                    bool allReportParamsSatisfied = IsAllReportParametersSatisfied(oReport);
                                    if(!allReportParamsSatisfied)
                                    {
                                        oResult += LaunchWelririxReportViewer(info);
                                    }
                                    else
                                    {
                                        oResult += SetReportLogon(info, ref oReport);
                                        if (oResult.IsSuccess)
                                        {
                                            if (!DoesDirectoryExist(ServerApplication.ReportsConfig.Config.ReportFileExportPath))
                                            {
                                                CurrentErrorMessage = ErrorMessages[32043L];
                                                throw new ResultException(new Result(32043L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, MapPath(ServerApplication.ReportsConfig.Config.ReportFileExportPath))));
                                            }
                                            else
                                            {
                                                string localExportPath = MapPath(ServerApplication.ReportsConfig.Config.ReportFileExportPath);
                                                // Setting IsEmail makes ExportFile actually write
                                                // the file, since it writes only when exporting is
                                                // requested or the report is emailed.
                                                IsEmail = true;

                                                string sFileName = string.Empty;
                                                if (GetExportFormatType(CurrentReportConfigurationElement.ReportOutput) == ExportFormatType.CrystalReport && GetDeliveryType(CurrentReportConfigurationElement.EmailDeliveryMethod) == EmailDeliveryType.None)
                                                {
                                                    sFileName = GenerateFileName(CurrentReportConfigurationElement.DisplayText, ReportOutput.HTM);
                                                }
                                                else if (GetExportFormatType(CurrentReportConfigurationElement.ReportOutput) == ExportFormatType.WordForWindows && GetDeliveryType(CurrentReportConfigurationElement.EmailDeliveryMethod) == EmailDeliveryType.None)
                                                {
                                                    sFileName = GenerateFileName(CurrentReportConfigurationElement.DisplayText, ReportOutput.HTM);
                                                }
                                                else
                                                {
                                                    ReportOutput enumOut = GetReportType(CurrentReportConfigurationElement.ReportOutput);
                                                    sFileName = GenerateFileName(CurrentReportConfigurationElement.DisplayText, enumOut);
                                                }

                                                if (GetDeliveryType(CurrentReportConfigurationElement.EmailDeliveryMethod) == EmailDeliveryType.None && (GetReportType(CurrentReportConfigurationElement.ReportOutput).Equals(ReportOutput.CrystalReport) || GetReportType(CurrentReportConfigurationElement.ReportOutput).Equals(ReportOutput.HTM)))
                                                {
                                                    oResult = ExportFile(oReport, GetExportFormatType(ReportOutput.HTM), ReportViewerAppletDirectory.FullName, sFileName);
                                                }
                                                else if (GetDeliveryType(CurrentReportConfigurationElement.EmailDeliveryMethod) == EmailDeliveryType.None && GetReportType(CurrentReportConfigurationElement.ReportOutput).Equals(ReportOutput.DOC))
                                                {
                                                    oResult = ExportFile(oReport, GetExportFormatType(ReportOutput.HTM), ReportViewerAppletDirectory.FullName, sFileName);
                                                }
                                                else
                                                {
                                                    // The report is exported in its configured output
                                                    // format into the mapped export path.
                                                    oResult = ExportFile(oReport, CurrentReportConfigurationElement.ReportOutput, localExportPath, sFileName);
                                                }

                                                if (oResult.IsSuccess)
                                                {
                                                    oResult += LaunchReportEmailPage();
                                                }
                                                else
                                                {
                                                    // The failure is also shown to the user. The
                                                    // combined result then carries both the export error
                                                    // and the message box result.
                                                    oResult += OpenMessageBox(oResult.Description);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            oResult += OpenMessageBox(oResult.Description);
                                        }
                                    }                                    
                                }
                            }
							#endregion
                            #region Clean up from exception 
                            // On failure the generated file is renamed with the temporary prefix
                            // and a scan is run, so a partly written export does not stay behind.
                            if (!oResult.IsSuccess)
                            {
                                // remove tempfile that may affect performance
                                FileInfo cleanUpFile = GeneratedReportFile;
                                if (cleanUpFile != null)
                                {
                                    Result tempResult = RenameFile(ref cleanUpFile, CombinePaths(cleanUpFile.Directory.FullName, TemporaryFilePrefix + cleanUpFile.Name));
                                    if (tempResult.IsSuccess)
                                    {
                                        GeneratedReportFile = cleanUpFile;
                                        oResult += ScanForCleanup();
                                    }
                                    else
                                    {
                                        oResult += tempResult;
                                    }
                                }
                                cleanUpFile = null;
                            }
                            #endregion

                            // These values are to be left behind for destruction at another time.
                            SaveStateValue(REPORTDOCUMENTSESSIONID, info.ReportDocumentSessionId);
                        }
                    }
                }
            }
            catch (LogOnException loe)
            {
                // The Crystal exception types are mapped to localized messages. Anything else
                // shows its raw exception message.
                oResult = oResult + OpenMessageBox(LoadLocalString("CrystalException_IncorrectLogonParameters", loe.Message));
            }
            catch (DataSourceException dse)
            {
                oResult = oResult + OpenMessageBox(LoadLocalString("CrystalException_DatabaseError", dse.Message));
            }
            catch (LoadSaveReportException le)
            {
                oResult = oResult + OpenMessageBox(LoadLocalString("CrystalException_UnableToLoadReport", le.Message));
            }
            catch (EngineException ee)
            {
                oResult = oResult + OpenMessageBox(ee.Message);
            }
            catch (Exception ex)
            {
                oResult = oResult + OpenMessageBox(ex.Message);
            }
            finally
            {
				// A failed attempt must leave no session id or file path in state. Otherwise later
				// cleanup or viewing would act on a report that was never produced.
				if (!oResult.IsSuccess)
				{
					// If no file should exist for report viewing, then there should be no saved keys for clean up
					// or to view report within report viewer when a failure occurs
					ClearStateValue(REPORTDOCUMENTSESSIONID);
					ClearStateValue(UNIQUEPHYSICALFILEPATH);
				}
                // dispose in all cases
                 try
                 {
                     if (oReport != null)
                     {
                         oReport.Dispose();
                     }
                 }
                 catch { }
                 finally { oReport = null;}
            }

            return oResult;
        }

        private string CombinePaths(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// ReportLastModified is left unchanged when the .rpt file is missing or its time cannot be
        /// read.
        /// </summary>
        private void GetTimestampOfReport(CrystalReportDocument crDoc)
        {
            AssignReportDirectory();
            if (File.Exists(ReportsDirectory.FullName + GetFileName(crDoc.FileName)))
            {
                try
                {
                    ReportLastModified = File.GetLastWriteTime(ReportsDirectory.FullName + GetFileName(crDoc.FileName));
                }
                catch { }
            }
        }

		/// <summary>
		/// Writes the report only when a fresh export is needed or the report is being emailed.
		/// Otherwise it just records an already existing file. On success the full path is saved
		/// under the unique-path key, which later enables temporary-file cleanup.
		/// </summary>
		private Result ExportFile(CrystalReportDocument crDoc, ExportFormatType exportType, string path, string file)
        {
            Result oResult = Result.Success;

			try
			{
				if (_needToExport || IsEmail)
				{
					crDoc.ExportToDisk(exportType, CombinePaths(path, file));
				}
			}
			catch (Exception e)
			{
				CurrentErrorMessage = ErrorMessages[32039L];
				oResult = new Result(32039L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, e.Message));
			}
			finally
			{
				if (oResult.IsSuccess)
				{
					// The path is recorded even when nothing was written. Later steps then point
					// at whatever file already has this name.
					SaveStateValue(UNIQUEPHYSICALFILEPATH, Path.Combine(path, file));
					AssignGeneratedReportFileInfo(Path.Combine(path, file));

					if (exportType == ExportFormatType.HTML40 || exportType == ExportFormatType.HTML32)
					{
						// HTML exports keep their images in the applet images folder so the
						// browser can fetch them. They also stay attached to the current document
						// so cleanup can remove them.
						AssignReportDirectory(true);
						CurrentCrystalReportDocument = crDoc;
						CurrentCrystalReportDocument.DirectoryToImages = ImagesDirectory;
						CurrentCrystalReportDocument.ReportHTML = LoadReportHTMLFile(); // Load the HTML so that it may be cleaned up.
						CurrentCrystalReportDocument.ReportFile = GeneratedReportFile;
						CurrentCrystalReportDocument.OriginalReportTimestamp = ReportLastModified;
						
						if (IsEmail)
						{
							EmailHTML = true;
						}
					
						if (!string.IsNullOrEmpty(CurrentCrystalReportDocument.ReportHTML))
						{
							if (_needToExport)
							{
								// The timestamp is written into the HTML only on a fresh export.
								// The next ExportFileHTML compares it with the .rpt file to decide
								// whether the export can be reused.
								CurrentCrystalReportDocument.WriteReportTimestamp();
							}

							// This replaces the export result, so an image-loading failure is what
							// the caller sees.
							oResult = CurrentCrystalReportDocument.LoadImages();
						}
					}
				}
			}
			return oResult;
        }

		private Result ExportFile(CrystalReportDocument crDoc, ReportOutput reportOutput, string path, string file)
		{
			return ExportFile(crDoc, GetExportFormatType(reportOutput), path, file);
		}

		private Result ExportFile(CrystalReportDocument crDoc, string reportOutput, string path, string file)
		{
			return ExportFile(crDoc, GetReportType(reportOutput), path, file);
		}

        /// <summary>
        /// Exports the report to HTML under `path`, reusing an earlier export when it is still
        /// current. Current means the .htm exists and the timestamp written into it matches the
        /// .rpt file's last write time. Otherwise the old HTML and its images are deleted and the
        /// report is exported again.
        /// </summary>
        public Result ExportFileHTML(CrystalReportDocument crDoc, DirectoryInfo path)
        {
            Result oResult = Result.Success;
            string tempFileName = string.Empty;

            _needToExport = true;
            CurrentCrystalReportDocument = crDoc;

            // The setter ignores files that do not exist. A report missing from the reports
            // directory leaves ReportFile at its previous value. The ReportsDirectory getter
            // throws when the directory cannot be assigned.
            ReportFile = new FileInfo(ReportsDirectory.FullName + GetFileName(crDoc.FileName));

            tempFileName = GenerateFileName(GetFileName(crDoc.FileName), ReportOutput.HTM);

            FileInfo fileInformation;
            CrystalReportDocument currentReportDocument;

            if (CopyToAppletDirectory)
            {
                try
                {
                    oResult = PrepareReportForAppletDirectory(crDoc, true);
                }
                catch (Exception err)
                {
                    oResult = new Result(32030L, ResultSeverity.Error, err);
                }
            }

            if (oResult.IsSuccess)
            {
                if (!CopyToAppletDirectory)
                {
                    GetTimestampOfReport(crDoc);
                }

                // A MinValue timestamp means the .rpt file was not found or could not be read. In
                // that case, and when copying to the applet directory, the old HTML is removed and
                // _needToExport stays true, forcing a fresh export.
                if (!ReportLastModified.Equals(DateTime.MinValue) && !CopyToAppletDirectory)
                {
                    if (ReportFile.Exists)
                    {
                        _needToExport = false;

                        currentReportDocument = new CrystalReportDocument();
                        fileInformation = new FileInfo(MapPath(CURRENT_DIRECTORY + tempFileName));

                        HTMLTimeStamp = crDoc.GetReportTimestamp(fileInformation);
                        // Timestamps are compared through their string form. Differences below the
                        // precision of the default format do not count as changes.
                        if (!DateTimesAreSame(ReportLastModified, HTMLTimeStamp) || !fileInformation.Exists)
                        {
                            // Something changed so we need to re-export.
                            _needToExport = true;

                            currentReportDocument.DirectoryToImages = TemporaryImagesDirectory;

                            if (fileInformation.Exists)
                            {
                                currentReportDocument.ReportFile = fileInformation;
                                oResult = currentReportDocument.DeleteImages();
                                if (oResult.IsSuccess)
                                {
                                    try
                                    {
                                        File.Delete(fileInformation.FullName);
                                    }
                                    catch (Exception err)
                                    {
                                        oResult = new Result(32030L, ResultSeverity.Error, err);
                                    }
                                }
                            }
                        }
                        else
                        {
                            _needToExport = false; // No further action - the files should be copied if necessary.
                        }
                    }
                }
                else
                {
                    oResult = RemoveOldHTMLFile();
                }

                // With _needToExport false nothing is written to disk. ExportFile only registers
                // the existing .htm in state and reloads its images.
                oResult += ExportFile(crDoc, ReportOutput.HTM, path.FullName, GenerateFileName(GetFileName(crDoc.FileName).Trim(), ReportOutput.HTM));
            }
            return oResult;
        }

        /// <summary>
        /// Copies the .rpt into the applet directory. A missing ReportFile gives 32030, and a file
        /// that no longer exists gives 32044.
        /// </summary>
        private Result ExportFileHTML()
        {
            Result oResult = Result.Success;

            if (ReportFile != null && ReportFile.Exists)
            {
                oResult = CopyReportFile();
            }
            else if (ReportFile == null)
            {
                CurrentErrorMessage = ErrorMessages[32030L];
                oResult = new Result(32030L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, "HTML export file"));
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[32044L];
                oResult = new Result(32044L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, ReportFile.FullName));
            }
            return oResult;
        }

        /// <summary>
        /// When export is true the returned result is that of ExportFileHTML alone.
        /// </summary>
        private Result PrepareReportForAppletDirectory(CrystalReportDocument crDoc, bool export)
        {
            Result oReturn = Result.Success;
            try
            {
                ReportFile = new FileInfo(ReportsDirectory.FullName + GetFileName(crDoc.FileName));
                oReturn = RemoveOldHTMLFile();
                if (export)
                {
                    oReturn = ExportFileHTML();
                }
            }
            catch (Exception err)
            {
                oReturn = new Result(32030L, ResultSeverity.Error, err);
            }

            return oReturn;
        }

        /// <summary>
        /// The old HTML name is derived from the .rpt name, so "My Report.rpt" gives
        /// "My_Report.htm". Images are deleted first and the HTML only if that worked. A report
        /// document must already be held.
        /// </summary>
        private Result RemoveOldHTMLFile()
        {
            Result oReturn = Result.Success;
            if (ReportFile != null && ReportFile.Exists)
            {
                try
                {
                    if (File.Exists(MapPath(CURRENT_DIRECTORY + GenerateFileName(ReportFile.Name, ReportOutput.HTM))))
                    {
                        CurrentCrystalReportDocument.ReportFile = new FileInfo(MapPath(CURRENT_DIRECTORY + GenerateFileName(ReportFile.Name, ReportOutput.HTM)));
                        CurrentCrystalReportDocument.DirectoryToImages = TemporaryImagesDirectory;
                        oReturn = CurrentCrystalReportDocument.DeleteImages();
                        if (oReturn.IsSuccess)
                        {
                            File.Delete(MapPath(CURRENT_DIRECTORY + GenerateFileName(ReportFile.Name, ReportOutput.HTM)));
                        }
                    }
                }
                catch (Exception err)
                {
                    oReturn = new Result(32030L, ResultSeverity.Error, err);
                    ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
                }
            }
            return oReturn;
        }

        /// <summary>
        /// Compares the default ToString output, which for the usual culture formats carries no
        /// fractional seconds. Two times within the same second compare as equal.
        /// </summary>
        private bool DateTimesAreSame(DateTime a, DateTime b)
        {
            return a.ToString().Equals(b.ToString());
        }

        /// <summary>
        /// The prefix guarantees that a scan removes the file. "txt" gives
        /// "H8RPTDEL_&lt;guid&gt;.txt".
        /// </summary>
        private string GenerateFileName(string extension)
        {
            if (!extension.StartsWith(".", StringComparison.InvariantCultureIgnoreCase))
            {
                extension = "." + extension;
            }

            return TemporaryFilePrefix + System.Guid.NewGuid().ToString() + extension;
        }

        /// <summary>
        /// Generates a file name based on a complete file name and report type.
        /// </summary>
        /// <param name="originalName">Name of the original file. Can have any extension.</param>
        /// <param name="reportType">Type of report. Could be Crystal, HTML, etc.</param>
        /// <returns>A constructed file name based on the properities presented.</returns>
        private string GenerateFileName(string originalName, ReportOutput reportType)
        {
            return GenerateFileName(string.Empty, originalName, reportType);
        }

        /// <summary>
        /// Non-HTML names get a suffix of month, day and year without zero padding, followed by "_"
        /// and the first 16 hex digits of a GUID. Month 1 day 12 and month 11 day 2 both give
        /// "112", so only the GUID part keeps names apart.
        /// </summary>
        private string GenerateFileName(string path, string originalName, ReportOutput reportType){
            string reportExtension = NullDefault.StringDefault;
            string month = ServerApplication.GetDateNow().Month.ToString();
            string day = ServerApplication.GetDateNow().Day.ToString();
            string year = ServerApplication.GetDateNow().Year.ToString();
            string randomness = Guid.NewGuid().ToString("N");
            // Format "N" gives 32 hex digits with no hyphens. Half of them, 16, are kept.
            string uniqueSuffix = month + day + year + "_" + randomness.Substring(0, (randomness.Length / 2));
            string generatedFileName = string.Empty;
            bool isHTMExtension = false;

            switch (reportType){
                case ReportOutput.CrystalReport:
                    reportExtension = ".rpt";
                    break;
                case ReportOutput.HTM:
                    reportExtension = ".htm";
                    isHTMExtension = true;
                    break;
                case ReportOutput.PDF:
                    reportExtension = ".pdf";
                    break;
                case ReportOutput.DOC:
                    reportExtension = ".doc";
                    break;
                case ReportOutput.Keyword:
                    reportExtension = ".xml";
                    break;
                default:
                    reportExtension = ".rpt";
                    break;
            }

            // Only the last path segment is kept. A directory given as part of the name is
            // discarded, and the path argument supplies the directory instead.
            originalName = GetFileName(originalName.Trim());

            if (isHTMExtension)
            {
                // HTML names carry no suffix, so the same report always maps to the same .htm
                // name. ExportFileHTML relies on this to find and reuse an earlier export. For
                // example "Monthly Sales.rpt" becomes "Monthly_Sales.htm".
                generatedFileName = originalName.Trim().Replace(" ", "_");
                generatedFileName = Path.ChangeExtension(generatedFileName, reportExtension);
            }
            else
            {
                // The original extension is not removed first. "Orders.rpt" exported as PDF
                // becomes "Orders.rpt" + "112..._<16 hex>.pdf", because ChangeExtension only
                // appends to a suffix that has no dot.
                generatedFileName = originalName.Trim().Replace(" ", "_") + Path.ChangeExtension(uniqueSuffix, reportExtension);
            }

            if (!string.IsNullOrEmpty(path.Trim()))
            {
                string originalFileName = generatedFileName.Trim();
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(path.Trim());
                    FileInfo file = new FileInfo(generatedFileName.Trim());
                    generatedFileName = Path.Combine(directory.FullName, file.Name);
                }
                catch
                {
                    // An invalid directory leaves the bare file name. The caller then receives a
                    // name without a path instead of an exception.
                    generatedFileName = originalFileName;
                }
            }

            return generatedFileName.Trim();
        }

        private void AssignGeneratedReportFileInfo()
        {
            AssignGeneratedReportFileInfo(_generatedReportFile);
        }

		private void AssignGeneratedReportFileInfo(string pathAndFile)
		{
			AssignGeneratedReportFileInfo(new FileInfo(MapPath(pathAndFile.Trim())));
		}

        private void AssignGeneratedReportFileInfo(FileInfo report)
        {
            if (report != null && report.Exists)
            {
                GeneratedReportFile = report;
            }
        }

        /// <summary>
        /// Returns an empty string when no generated file exists.
        /// </summary>
        private string LoadReportHTMLFile()
        {
            String sTXTReportText = string.Empty;

            if (GeneratedReportFile != null && GeneratedReportFile.Exists)
            {
                using (StreamReader sr = new StreamReader(GeneratedReportFile.FullName))
                {
                    sTXTReportText = sr.ReadToEnd();
                }
            }
            return sTXTReportText.Trim();
        }

        /// <summary>
        /// The result is always Success. The command's own result is not checked.
        /// </summary>
        private Result LaunchReportInBrowser(string sWebURL)
        {
            Result oResult = Result.Success;
            Page.AddCommand(new CmdOpenChildBrowser(sWebURL, WINDOW_WIDTH, WINDOW_HEIGHT, false));
            return oResult;
        }

        private Result LaunchReportEmailPage()
        {
            Result oResult = Result.Success;

            if (ServerApplication.SysConfig.Config.Email != null)
            {
                string sPageUrl = "Core/ReportViewerApplet/ReportEmail.aspx";
                oResult = OpenModalWindow(sPageUrl, 700, 656, "Welririx8 Report Email Message");
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[32042L];
                oResult = new Result(32042L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
            }
            return oResult;
        }

        /// <summary>
        /// The viewer page reads the report information from session. CleanUpReport clears that
        /// entry again.
        /// </summary>
        private Result LaunchWelririxReportViewer(ReportInfo info)
        {
            Result oResult = Result.Success;

            Page.Session[SessionConstants.ReportInfo] = info;
            string sPageUrl = "Core/ReportViewerApplet/WelririxReportViewer.aspx";
            oResult = Page.AddCommand(new CmdOpenChildBrowser(sPageUrl, WINDOW_WIDTH, WINDOW_HEIGHT, false));

            return oResult;
        }

        /// <summary>
        /// Determines if all the required crystal report parameters
        /// have been supplied.  If they have, then true is returned; if
        /// they have not, then false is returned.
        /// </summary>
        /// <param name="oReport">The CrystalReportDocument object being examined.</param>
        /// <returns>True if all required parameters were supplied; otherwise, false.</returns>
        private bool IsAllReportParametersSatisfied(CrystalReportDocument oReport)
        {
            bool bSatisfied = true;
            foreach (ParameterFieldDefinition oField in oReport.DataDefinition.ParameterFields)
            {
                string sName = oField.ParameterFieldName;

                // If the parameter has no value is needs attention.
                if (oField.CurrentValues.Count <= 0)
                {
                    bSatisfied = false;
                }
            }
            return bSatisfied;
        }

        /// <summary>
        /// Method to set the DataSource and Userfields of the ad hoc crystal reports
        /// </summary>
        /// <param name="oReport"></param>
        private Result SetAdhocReportDataSourceAndParameters(ref CrystalReportDocument oReport)
        {
            Result oResult = Result.Success;

            try
            {
                oReport.SetDataSource((System.Data.DataSet)this.GetStateValue("GenericAdhocReportDataSet"));
                
                oResult += SetAdhocReportParameter(ref oReport);
            }
            catch(Exception)
            {
                oResult = Result.Success;
            }

            return oResult;
        }



        /// <summary>
        /// This function assigns the headers for each of the 5 columns
        /// used for the generic adhoc reports
        /// </summary>
        /// <param name="oReport"></param>
        /// <returns></returns>
        private Result SetAdhocReportParameter(ref CrystalReportDocument oReport)
        {
            Result oResult = Result.Success;

            DataSet genericDataSet = (System.Data.DataSet)this.GetStateValue("GenericAdhocReportDataSet");

            for (int columnIndex = 0, columnCount = 5; columnIndex < columnCount; columnIndex++)
            {
                string headerVariableValue = "";
                if (genericDataSet.Tables[0].Columns.Count > columnIndex)
                {
                    headerVariableValue = genericDataSet.Tables[0].Columns[columnIndex].Caption;
                }
                else
                {
                    headerVariableValue = "";
                }

                oReport.SetParameterValue("Column" + Converter.CastToString(columnIndex), headerVariableValue);
            }

            return oResult;
        }


        /// <summary>
        /// Prepares the URL that may be generated is too long for Internet Explorer. Allows dropping of parameters for
        /// fitting to URL length, or, as a default, lets the user know it is too long.
        /// </summary>
        /// <param name="url">The url to check.</param>
        /// <returns>True if the URL is greater than the max length for Internet Explorer.</returns>
        private bool UrlExceedsMaxLength(string url)
        {
            return ((url.Trim().Length > MaximumUrlLength) ? true : false);
        }

        /// <summary>
        /// Utility that maintains the loop for parameter population.
        /// </summary>
        /// <param name="info">The ReportInfo object.</param>
        /// <param name="oReport">The CrystalReportDocument object.</param>
        /// <returns>A Result object.</returns>
        private Result InitializeReportDocument(ReportInfo info, out CrystalReportDocument oReport)
        {
            Result oReturn = Result.Success;
            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            oReport = new CrystalReportDocument();
            try
            {
                oReport.Load(info.ReportFileName);
            }
            catch (Exception e)
            {
                CurrentErrorMessage = ErrorMessages[32030L];
                oReturn = new Result(32030L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, info.ReportFileName) + " " + e.Message);
            }

            // set in the report parameters
            if (oReturn.IsSuccess)
            {
                foreach (object paramName in info.ReportParameters)
                {
                    paramName.ToString();
				}

                foreach (ParameterFieldDefinition oField in oReport.DataDefinition.ParameterFields)
                {
                    Result oSubReturn = Result.Success;
                    string sParamName = oField.ParameterFieldName;
                    object oValue = null;
                    bool bValueExists = true;
                    if (oField.CurrentValues.Count == 0)
                    {
                        if (oSubReturn.IsSuccess && !info.ReportParameters.Contains(sParamName))
                        {
                            bValueExists = false;
                        }
                        if (oSubReturn.IsSuccess)
                        {
                            if (bValueExists)
                            {
                                oValue = info.ReportParameters[sParamName];
                                oSubReturn += SetCrystalReportParameter(oReport, oField, oValue);
                            }
                        }
                        // Failure During Set Operation
                        if (oSubReturn.HasFailed)
                        {
                            oReturn += oSubReturn;
                        }
                    }
                }
            }

            return oReturn;
        }

        /// <summary>
        /// Adds the security logon table and logs onto the report
        /// datasource via the connection parameters passed into the
        /// constructor of this class.
        /// </summary>
        /// <param name="oReport">The CrystalReportDocument instance.</param>
        private Result SetReportLogon(ReportInfo info, ref CrystalReportDocument oReport)
        {
            Result oResult = Result.Success;
            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            if (oReportConfig.Connectivity.Equals("Welririx8 Database") || oReportConfig.Connectivity.Equals("Infor Public Sector Database"))
            {
                oResult += Logon(oReport, info.DatabaseServer, info.DatabaseName, info.DatabaseLogin, info.DatabasePassword, info.DatabaseVendor);
            }
            return oResult;
        }

        /// <summary>
        /// Sets the specified crystal report parameter by coercing the parameters actual value
        /// to the expected parameter type as specified by oField.
        /// </summary>
        /// <param name="oReport">The crystal report documental to set the parameter.</param>
        /// <param name="oField">The parameter field definition as exposed by CrystalDecisions API.</param>
        /// <param name="oActualValue">The actual value (will be coerced) to use to set the parameter.</param>
        public static Result SetCrystalReportParameter(CrystalReportDocument oReport, ParameterFieldDefinition oField, object oActualValue)
        {
            Result oResult = Result.Success;

            // Description:
            //  1. Given the "Actual Value" object coerce it into an object that
            //     can be accepted by the user supplied report parameter.
            //     Array and non-array parameter fields are handled differently.
            //  2. (a) If parameter is an array, call crystal report SetParameterValue with a
            //         ParameterValues object containing the converted "Actual Value".
            //     (b) If not and array, SetParameterValue with the "Actual Value".

            string sParameterName = oField.ParameterFieldName;
            if (oActualValue != null)
            {
                if (oActualValue.GetType().IsArray)
                {
                    // Array parameter list.
                    System.Array oActualArray = (System.Array)oActualValue;
                    object[] oValues = new object[oActualArray.Length];
                    for (int i = 0; i < oValues.Length; i++)
                    {
                        object oActualVal = oActualArray.GetValue(i);
                        oResult += CoerceCrystalType(ref oActualVal, oField.ParameterValueKind, sParameterName);
                        oValues[i] = oActualVal;
                    }

                    if (oResult.IsSuccess)
                    {
                        switch (oField.DiscreteOrRangeKind)
                        {
                            case DiscreteOrRangeKind.DiscreteValue:
                                ParameterValues oParamValues = new ParameterValues();
                                for (int i = 0; i < oValues.Length; i++)
                                {
                                    ParameterDiscreteValue oParam = new ParameterDiscreteValue();
                                    oParam.Value = oValues.GetValue(i);
                                    oParamValues.Add(oParam);
                                }
                                oReport.SetParameterValue(sParameterName, oParamValues);
                                break;
                            default:
                                ParameterRangeValue oParamRange = new ParameterRangeValue();
                                ParameterValues oParamAsArray = new ParameterValues();

                                // For range parameters the array length decides the shape. Zero
                                // values means unbounded at both ends, and one value v gives v to
                                // v. Two values give start to end, with a null end left unbounded.
                                // Three or more are sent as separate discrete values.
                                if (oValues.Length == 0)
                                {
                                    oParamRange.LowerBoundType = RangeBoundType.NoBound;
                                    oParamRange.UpperBoundType = RangeBoundType.NoBound;
                                    oParamAsArray.Add(oParamRange);
                                }
                                else if (oValues.Length == 1)
                                {
                                    oParamRange.StartValue = oValues[0];
                                    oParamRange.EndValue = oValues[0];
                                    oParamAsArray.Add(oParamRange);
                                }
                                else if (oValues.Length == 2)
                                {
                                    if (oValues[0] != null)
                                    {
                                        oParamRange.StartValue = oValues[0];
                                    } else oParamRange.LowerBoundType = RangeBoundType.NoBound;
                                    if (oValues[1] != null)
                                    {
                                        oParamRange.EndValue = oValues[1];
                                    } else oParamRange.UpperBoundType = RangeBoundType.NoBound;
                                    oParamAsArray.Add(oParamRange);
                                }
                                else
                                {
                                    for (int i = 0; i < oValues.Length; i++)
                                    {
                                        ParameterDiscreteValue oParam = new ParameterDiscreteValue();
                                        oParam.Value = oValues.GetValue(i);
                                        oParamAsArray.Add(oParam);
                                    }
                                }

                                oReport.SetParameterValue(sParameterName, oParamAsArray);
                                break;
                        }
                    }
                }
                else
                {
                    oResult = CoerceCrystalType(ref oActualValue, oField.ParameterValueKind, sParameterName);
                    if (oResult.IsSuccess)
                    {
                        if (oActualValue != null)
                        {
                            oReport.SetParameterValue(sParameterName, oActualValue);
                        }
                        else
                        {
                            ParameterDiscreteValue oNullValue = new ParameterDiscreteValue();
                            oReport.SetParameterValue(sParameterName, oNullValue);
                        }
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Coerces the type of a given actual value to a crystal report understandable
        /// type.
        /// </summary>
        /// <param name="oActualValue">The actual value to coerce.</param>
        /// <param name="oParamKind">The kind of report parameter to convert it to.</param>
        /// <param name="sParamName">Name of the report parameter being converted.</param>
        /// <returns>The act unal value converted to an acceptable report parameter.</returns>
        private static Result CoerceCrystalType(ref object oActualValue, ParameterValueKind oParamKind, string sParamName) {
            Result oResult = Result.Success;
            // Coerce type to Crystal Supported types
            if (oActualValue == null)
            {
                oActualValue = null;
            }
            else if (oActualValue is Component)
            {
                oActualValue = ((Component)oActualValue).PrimaryKey;
            }
            else if (!oParamKind.Equals(ParameterValueKind.StringParameter) && oActualValue as string == string.Empty)
            {
                oActualValue = null;
            }

            if (oActualValue != null)
            {
                // In order for this to function without system exceptions, the string cast
                // for a date must be made using standard formatting provided by Server Configuration through
                // NumberUtils or the application could raise an exception in a date format
                // other than the user's locale.
                try
                {
                    switch (oParamKind)
                    {
                        case ParameterValueKind.StringParameter:
                            oActualValue = Convert.ToString(oActualValue);
                            break;
                        case ParameterValueKind.DateParameter:
                        case ParameterValueKind.DateTimeParameter:
                        case ParameterValueKind.TimeParameter:
                            // If string supplied, then parse
                            if (oActualValue is string)
                            {
                                // DateTime.Parse uses the current thread culture. A day-first
                                // string can therefore yield a different date, or fail, under a
                                // month-first culture.
                                oActualValue = DateTime.Parse((string)oActualValue);
                            }
                            oActualValue = Convert.ToDateTime(oActualValue);
                            break;
                        case ParameterValueKind.BooleanParameter:
                            // If string supplied, then parse
                            if (oActualValue is string)
                            {
                                oActualValue = bool.Parse((string)oActualValue);
                            }
                            oActualValue = Convert.ToBoolean(oActualValue);
                            break;
                        case ParameterValueKind.NumberParameter:
                        case ParameterValueKind.CurrencyParameter:
                            // If string supplied, then parse
                            if (oActualValue is string)
                            {
                                // Numbers pass through double before decimal.
                                // Convert.ToDecimal(double) keeps 15 significant digits, so
                                // "12345678901234567890" arrives as 12345678901234600000.
                                oActualValue = Double.Parse((string)oActualValue);
                            }
                            oActualValue = Convert.ToDecimal(oActualValue);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception) 
                {
                    // A throwaway applet only gives LoadLocalString its resource context, because
                    // this method is static. The value is still the original input here, since the
                    // failed parse did not assign it.
                    ReportViewerApplet objTemp = new ReportViewerApplet();
                    oResult = new Result(32033L, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("ParameterValueWrongType", objTemp, sParamName, oParamKind.ToString(), oActualValue.GetType().FullName));
                }
            }
            return oResult;
        }

        /// <summary>
        /// Sets the logon table for the specified crystal report
        /// using the supplied connection parameters.
        /// </summary>
        /// <param name="cr">The crystal report instance.</param>
        /// <param name="server">The database server name.</param>
        /// <param name="db">The database schema/catalog</param>
        /// <param name="id">The database logon Id</param>
        /// <param name="pass">The password associated with the logon id</param>
        private Result Logon(CrystalReportDocument cr, string server, string db, string id, string pass, string DBVendor)
        {
            Result oReturn = Result.Success;
            ConnectionInfo ci = new ConnectionInfo();

            ci.ServerName = server;
            ci.DatabaseName = db;
            ci.UserID = id;
            ci.Password = pass;

            oReturn += CheckDatabaseProvider(cr, DBVendor);

            // Only attempt to apply logon if the provider is correct as specified in configuration.
            if (oReturn.IsSuccess)
            {
                // Create the LogOn table
                oReturn += ApplyLogon(cr, ci);
            }

            // Update any subreports
            if (oReturn.IsSuccess)
            {
                foreach (ReportObject ro in cr.ReportDefinition.ReportObjects)
                {
                    if (ro.Kind == ReportObjectKind.SubreportObject)
                    {
                        SubreportObject sro = (SubreportObject)ro;
                        oReturn += ApplyLogon(cr.OpenSubreport(sro.SubreportName), ci);

                        if (!oReturn.IsSuccess)
                        {
                            break;
                        }
                    }
                }
            }
            return oReturn;
        }

        /// <summary>
        /// Implementation specific to the use of the Crystal Report,
        /// all tables and external references are paired with the
        /// security logon tables and records.  This allows the report
        /// to manage results security transparently.
        /// </summary>
        /// <param name="cr">The CrystalReportDocument instance.</param>
        /// <param name="ci">The connection string used to log onto the external database.</param>
        private Result ApplyLogon(ReportDocument cr, ConnectionInfo ci)
        {
            Result oReturn = Result.Success;

            try
            {
                TableLogOnInfo li;
                foreach (CrystalDecisions.CrystalReports.Engine.Table cryTabl in cr.Database.Tables)
                {
                    li = cryTabl.LogOnInfo;
                    li.ConnectionInfo = ci;
                    cryTabl.ApplyLogOnInfo(li);

                    // Strip the owner prefix out of the crystal report location
                    if (cryTabl.Location.IndexOf(".") > 0)
                    {
                        cryTabl.Location = cryTabl.Location.Substring(cryTabl.Location.LastIndexOf(".") + 1);
                    }
                    else
                    {
                        cryTabl.Location = cryTabl.Location;
                    }
                }
            }
            catch (Exception err)
            {
                CurrentErrorMessage = ErrorMessages[32041L];
                oReturn = new Result(32041L, ResultSeverity.Error, err);
            }

            return oReturn;
        }

        /// <summary>
        /// Asserts that the selected Crystal Report matches with the type of
        /// Category Database that is chosen within configuration. Crystal Reports
        /// require that the provider be exactly is it was originally supplied.
        /// </summary>
        /// <param name="cr">The Crystal Report under consideration.</param>
        private Result CheckDatabaseProvider(CrystalReportDocument cr, string DBVendor)
        {
            Result oReturn = Result.Success;
            if (cr.Database.Tables.Count > 0)
			{
				// Access underlying provider to prevent usage of providers not as configured.
				NameValuePair2 np = cr.Database.Tables[0].LogOnInfo.ConnectionInfo.Attributes.Collection.LookupNameValuePair("QE_DatabaseType");
				if (np != null && np.Value.ToString().Equals("OLE DB (ADO)"))
				{
					NameValuePair2 logonProperties = cr.Database.Tables[0].LogOnInfo.ConnectionInfo.Attributes.Collection.LookupNameValuePair("QE_LogonProperties");
					if (logonProperties != null)
					{
						DbConnectionAttributes attributes = (DbConnectionAttributes)logonProperties.Value;
						NameValuePair2 providerAttributes = attributes.Collection.LookupNameValuePair("Provider");
						if (providerAttributes != null)
						{
							if (DBVendor.ToUpper().Equals("ORACLE"))
							{
								if (providerAttributes.Value.ToString().ToUpper().IndexOf("ORA") <= -1)
								{
									CurrentErrorMessage = ErrorMessages[34058L];
									oReturn = new Result(34058L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
								}
							}
							else
							{
								if (providerAttributes.Value.ToString().IndexOf("SQL") <= -1)
								{
									CurrentErrorMessage = ErrorMessages[34059L];
									oReturn = new Result(34059L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
								}
							}
						}
						else
						{
							CurrentErrorMessage = ErrorMessages[34060L];
							oReturn = new Result(34060L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
						}
					}
					else
					{
						CurrentErrorMessage = ErrorMessages[34060L];
						oReturn = new Result(34060L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
					}
				}
				else
				{
					CurrentErrorMessage = ErrorMessages[34060L];
					oReturn = new Result(34060L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
				}
			}
            return oReturn;
        }

        /// <summary>
        /// Opens the crystal report stored in the CrystalReportServer 
        /// specified in configuration.
        /// </summary>
        private Result OpenCrystalEnterprise()
        {
            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            IDictionary oParameters = (IDictionary)GetStateValue(PARAMETERSKEY);

            Result oResult = Result.Success;

            System.Text.StringBuilder oUrl = new System.Text.StringBuilder();

            oUrl.Append(ServerApplication.ReportsConfig.Config.CrystalEnterpriseServerUrl);
            bool bFirstParam = true;
            if (ServerApplication.ReportsConfig.Config.CrystalEnterpriseServerUrl.IndexOf("?") >= 0)
            {
                bFirstParam = false;
            }
            if (oReportConfig.CrystalEnterprisePath != null && oReportConfig.CrystalEnterprisePath != String.Empty)
            {
                // Any separator style is turned into bracketed segments. "\Finance\Monthly/"
                // becomes "[Finance],[Monthly]" after the leading and trailing commas are trimmed.
                string sPath = oReportConfig.CrystalEnterprisePath;
                sPath = sPath.Replace("\\", ",");
                sPath = sPath.Replace("/", ",");
                sPath = sPath.Trim(new char[] { ',' });
                sPath = sPath.Replace(",", "],[");
                sPath = sPath.Insert(0, "[");
                sPath = sPath.Insert(sPath.Length, "]");

                oUrl.Append((bFirstParam) ? "?" : "&");
                bFirstParam = false;
                oUrl.AppendFormat("{0}={1}", "sPath", sPath);
            }
            oUrl.Append((bFirstParam) ? "?" : "&");
            bFirstParam = false;
            oUrl.AppendFormat("{0}={1}", "sDocName", oReportConfig.CrystalEnterpriseDocName);

            foreach (StaticQueryParameterConfigElement oElement in oReportConfig.StaticQueryParameters)
            {
                oUrl.Append((bFirstParam) ? "?" : "&");
                bFirstParam = false;

                oUrl.Append(oElement.Name);
                oUrl.Append("=");
                oUrl.Append(oElement.Value);
            }

            // Apply remaining query parameters to generate the query string.
            foreach (DictionaryEntry oEntry in oParameters)
            {
                oUrl.Append((bFirstParam) ? "?" : "&");
                bFirstParam = false;

                string sParameterName = (string)oEntry.Key;
                object oParamValue = oEntry.Value;

                // Encode type appropriately.
                if (oParamValue is System.Array)
                {
                    // Array values must be object arrays. A typed array such as int[] fails this
                    // cast. A single value is doubled to form a range from that value to itself.
                    object[] oParamValFrom = (object[])oParamValue;
                    object[] oParamValTo = (object[])oParamValue;
                    if (oParamValFrom.Length == 1)
                    {
                        oParamValTo = new object[2] { oParamValFrom[0], oParamValFrom[0] };
                    }
                    if (oParamValTo.Length == 2)
                    {
                        string sFromVal;
                        string sToVal;
                        Result oExtResult = EncodeCrystalEnterpriseParameter(oParamValTo[0], out sFromVal, sParameterName);
                        oExtResult += EncodeCrystalEnterpriseParameter(oParamValTo[1], out sToVal, sParameterName);
                        if (oExtResult.IsSuccess)
                        {
                            // An empty encoded bound means open. "[" marks an included start and
                            // "]" an included end, so values a and b give "lsRName=[a..b]". With
                            // an empty start the result is "lsRName=(..b]".
                            if (sFromVal == string.Empty)
                            {
                                if (sToVal == string.Empty)
                                {
                                    oUrl.AppendFormat("lsR{0}=(..)", sParameterName);
                                }
                                else
                                {
                                    oUrl.AppendFormat("lsR{0}=(..{1}]", sParameterName, sToVal);
                                }
                            }
                            else
                            {
                                if (sToVal == string.Empty)
                                {
                                    oUrl.AppendFormat("lsR{0}=[{1}..)", sParameterName, sFromVal);
                                }
                                else
                                {
                                    oUrl.AppendFormat("lsR{0}=[{1}..{2}]", sParameterName, sFromVal, sToVal);
                                }
                            }
                        }
                        else
                        {
                            oResult += oExtResult;
                        }
                    }
                    else
                    {
                        // More than two values are listed as "[v1],[v2],...". A value that fails
                        // to encode is skipped but still fails the overall result.
                        oUrl.AppendFormat("lsM{0}=", sParameterName);
                        for (int i = 0; i < oParamValTo.Length; i++)
                        {
                            object oValue = oParamValTo[i];
                            string sValue;
                            Result oExtResult = EncodeCrystalEnterpriseParameter(oValue, out sValue, sParameterName);
                            if (oExtResult.IsSuccess)
                            {
                                if (i > 0)
                                {
                                    oUrl.Append(",");
                                }
                                oUrl.AppendFormat("[{0}]", sValue);
                            }
                            else
                            {
                                oResult += oExtResult;
                            }
                        }
                    }
                }
                else if (oParamValue != null)
                {
                    string sEncodedValue;
                    Result oExtResult = EncodeCrystalEnterpriseParameter(oParamValue, out sEncodedValue, sParameterName);
                    if (oExtResult.IsSuccess)
                    {
                        oUrl.AppendFormat("lsS{0}={1}", sParameterName, sEncodedValue);
                    }
                    else
                    {
                        oResult += oExtResult;
                    }
                }
            }
            // All parameters good, so launch URL.
            if (oResult.IsSuccess)
            {
                string sUrlToOpen = oUrl.ToString();

                ServerApplication.LogEntry("ReportViewerApplet", ResultSeverity.Info, -1, "Redirecting to Crystal Reports Server url: '" + sUrlToOpen + "'");
                Page.AddCommand(new CmdOpenChildBrowser(sUrlToOpen, WINDOW_WIDTH, WINDOW_HEIGHT, false));
            }

            this.ClearStateValue(REPORTCONFIGKEY);
            this.ClearStateValue(PARAMETERSKEY);
            this.ClearStateValue(PAGENAMEKEY);

            return oResult;
        }

        /// <summary>
        /// Strings, enums and primitives are written with ToString, which follows the current
        /// culture for floating values. Dates become Date(year,month,day,hour,minute,second).
        /// Decimal and other non-primitive types produce error 32028 and an empty value.
        /// </summary>
        private Result EncodeCrystalEnterpriseParameter(object value, out string sEncoded, string sParameterName)
        {
            Result oReturn = Result.Success;
            if (value == null)
            {
                sEncoded = "";
            }
            else if (value is String || value is Enum)
            {
                sEncoded = value.ToString();
            }
            else if (value is DateTime)
            {
                DateTime oDate = (DateTime)value;
                sEncoded = string.Format("Date({0},{1},{2},{3},{4},{5})", oDate.Year, oDate.Month, oDate.Day, oDate.Hour, oDate.Minute, oDate.Second);
            }
            else if (value.GetType().IsPrimitive)
            {
                sEncoded = value.ToString();
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[32028L];
                oReturn = new Result(32028L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, sParameterName, value.ToString()));
                sEncoded = "";
            }
            return oReturn;
        }

        /// <summary>
        /// Opens an HTML report on the file system.
        /// </summary>
        private Result OpenFileSystemDocument()
        {
            Result oResult = Result.Success;

            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            if (oReportConfig.Filename != "")
            {
                // we assume the report filename is relative from the application root if not fully specified
                string sURL = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpContext.Current.Request.ApplicationPath;
                if (!sURL.EndsWith("/"))
                {
                    sURL += "/";
                }
                string sReportName = oReportConfig.Filename.Replace("\\", "/");
                if (sReportName.StartsWith("/"))
                {
                    sURL += sReportName.Substring(1);
                }
                else
                {
                    sURL += sReportName;
                }

                Page.AddCommand(new CmdOpenChildBrowser(sURL, WINDOW_WIDTH, WINDOW_HEIGHT, false));
            }
            else
            {
                oResult = Result.NoDataFound;
            }
            return oResult;

        }

        /// <summary>
        /// Opens a document archived in an attachment catalog.
        /// </summary>
        private Result OpenAttachmentDocument()
        {
            Result oResult = Result.Success;
            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            IAttachment attachment;
            int attachmentKey = oReportConfig.AttachmentKey ?? -1;

            if (attachmentKey < 0)
            {
                return oResult;
            }

            // Instantiate attachment object.
            attachment = (IAttachment)this.NewComponent("Welririx.Core.Attachments.Attachment");
            attachment.AttachmentKey = attachmentKey;
            oResult = attachment.Load();
            string catalogKey = attachment.Catalog.CatalogID;
            string attachmentId = attachment.AttachmentID;
            IAttachmentsCatalog attCatalog = attachment.Catalog;
            string relativeDirectory = "";

            // Generate relative URL.
            relativeDirectory = string.Format("{0}/{1}", attCatalog.URIPath, attachmentId);

            // Additional modification to ensure not to exclude domain.
            Uri oCurrentUri = new Uri(HttpContext.Current.Request.Url.ToString());
            string sAttachmentUrl = oCurrentUri.AbsoluteUri.Replace(oCurrentUri.PathAndQuery, "");
            if (!sAttachmentUrl.EndsWith("/"))
            {
                sAttachmentUrl = string.Format("{0}/", sAttachmentUrl);
            }
            if (relativeDirectory.StartsWith("/"))
            {
                sAttachmentUrl = string.Format("{0}{1}", sAttachmentUrl, relativeDirectory.Substring(1));
            }
            else
            {
                sAttachmentUrl = string.Format("{0}{1}", sAttachmentUrl, relativeDirectory);
            }
            if (sAttachmentUrl.Contains("\\"))
            {
                sAttachmentUrl = sAttachmentUrl.Replace("\\", "/");
            }

            Page.AddCommand(new CmdOpenChildBrowser(sAttachmentUrl, WINDOW_WIDTH, WINDOW_HEIGHT, false));
            return oResult;
        }

        /// <summary>
        /// Combines the base url remaining query string with the base url into one full url.
        /// </summary>
        /// <param name="baseUrl">The full host name of the server without leading http:// and without leading slash and without trailing slash and without leading or trailing spaces. Not null.</param>
        /// <param name="relative">The remaining path to be appended to the host name. Not null.</param>
        /// <param name="newUrl">Resultant path -- could be blank string or null even on success.</param>
        /// <returns>Result.Success if full url constructed ok.</returns>
        private Result CombineUrl(string baseUrl, string relative, out string newUrl)
        {
            Result oResult = Result.Success;
            newUrl = string.Empty;

            if (IsStringEmpty(baseUrl)) baseUrl = string.Empty;
            if (IsStringEmpty(relative)) relative = string.Empty;

            try
            {
                newUrl = relative;
                relative = relative.TrimStart("/".ToCharArray());
                if (!relative.StartsWith("http"))
                {
                    relative = relative.TrimStart("/".ToCharArray());
                    baseUrl = baseUrl.TrimEnd("/".ToCharArray());
                    newUrl = baseUrl + "/" + relative;
                }
            }
            catch (Exception err)
            {
                oResult = new Result(32046L, ResultSeverity.Error, err);
            }
            finally
            {
                if (!oResult.IsSuccess)
                {
                    newUrl = string.Empty;
                }
            }

            return oResult;
        }

        /// <summary>
        /// Static parameters with an empty value and null state values are written as the bare
        /// name. Strings and primitives are written as text and components as their primary key.
        /// Dates use the current culture and arrays are comma-joined. Any other type throws a
        /// ResultException with 32028.
        /// </summary>
        private string GetUrl(string reportUrl)
        {
            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            IDictionary oParameters = (IDictionary)GetStateValue(PARAMETERSKEY);
            System.Text.StringBuilder oUrl = new System.Text.StringBuilder();
            oUrl.Append(reportUrl);
            bool bFirstParam = true;
            if (reportUrl.IndexOf(URL_DEFAULT_QUERYSTRING) >= 0)
            {
                bFirstParam = false;
            }

            foreach (StaticQueryParameterConfigElement oElement in oReportConfig.StaticQueryParameters)
            {
                oUrl.Append((bFirstParam) ? URL_DEFAULT_QUERYSTRING : URL_DEFAULT_CONCATENATION);
                bFirstParam = false;

                oUrl.Append(oElement.Name);
                if (oElement.Value != null && oElement.Value != string.Empty)
                {
                    oUrl.Append(URL_DEFAULT_ASSIGNMENT);
                    oUrl.Append(oElement.Value);
                }
            }
            // Apply remaining query parameters to generate the query string.
            foreach (DictionaryEntry oEntry in oParameters)
            {
                string sValue = null;
                if (oEntry.Value != null)
                {
                    if (oEntry.Value is string)
                    {
                        sValue = (string)oEntry.Value;
                    }
                    else if (oEntry.Value.GetType().IsPrimitive)
                    {
                        sValue = Convert.ToString(oEntry.Value);
                    }
                    else if (oEntry.Value is Component)
                    {
                        sValue = ((Component)oEntry.Value).PrimaryKey.ToString();
                    }
                    else if (oEntry.Value is DateTime)
                    {
                        sValue = ((DateTime)oEntry.Value).ToString(DateTimeFormatInfo.CurrentInfo);
                    }
                    else if (oEntry.Value.GetType().IsArray)
                    {
                        System.Array oArrayValue = (System.Array)oEntry.Value;
                        string[] sArrayValue = new string[oArrayValue.Length];
                        for (int i = 0; i < sArrayValue.Length; i++)
                        {
                            sArrayValue[i] = Convert.ToString(oArrayValue.GetValue(i));
                        }
                        sValue = string.Join(",", sArrayValue);
                    }
                    else
                    {
                        CurrentErrorMessage = ErrorMessages[32028L];
                        throw new ResultException(new Result(32028L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, Convert.ToString(oEntry.Key), oEntry.Value.GetType().ToString())));
                    }
                }

                oUrl.Append((bFirstParam) ? URL_DEFAULT_QUERYSTRING : URL_DEFAULT_CONCATENATION);
                bFirstParam = false;

                oUrl.Append((string)oEntry.Key);
                if (sValue != null && sValue != string.Empty)
                {
                    oUrl.Append(URL_DEFAULT_ASSIGNMENT);
                    oUrl.Append(sValue);
                }
            }

            return oUrl.ToString();
        }

        /// <summary>
        /// Opens a Report viewer in an Iframe control (unique to some browsers)
        /// </summary>
        private Result OpenInforReportingReportUrl()
        {
            Result oResult = Result.Success;
            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);

            string sFinalUrl = string.Empty;
            string remainingQueryString = string.Empty;
            CurrentReportConfigurationElement = oReportConfig;

            sFinalUrl = GetUrl(BaseInforReportingUrl);

            if (IsValidUrl(sFinalUrl))
            {
                oResult = Page.AddCommand(new CmdOpenIFrameBrowser(sFinalUrl, WINDOW_WIDTH, WINDOW_HEIGHT));
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[34071L];
                oResult = new Result(34071L, ResultSeverity.FatalError, LoadLocalString(CurrentErrorMessage, sFinalUrl));
            }

            this.ClearStateValue(REPORTCONFIGKEY);
            this.ClearStateValue(PARAMETERSKEY);
            this.ClearStateValue(PAGENAMEKEY);

            return oResult;
        }

        private bool IsValidUrl(string toCheck)
        {
            bool retVal = false;
            if(!IsStringEmpty(toCheck)){
                if(toCheck.StartsWith(PROTOCOL_HTTP, StringComparison.InvariantCultureIgnoreCase)){
                    if(toCheck.Length > PROTOCOL_HTTP.Length + 1){
                        retVal = (toCheck[PROTOCOL_HTTP.Length + 1] != ' ');
                    }
                } else {
                    if(toCheck.StartsWith(PROTOCOL_HTTPS, StringComparison.InvariantCultureIgnoreCase)){
                        if(toCheck.Length > PROTOCOL_HTTPS.Length + 1){
                            retVal = (toCheck[PROTOCOL_HTTPS.Length + 1] != ' ');
                        }
                    }
                }
            }
            return retVal;
        }

        private Result OpenUrl()
        {
            return OpenUrl(false);
        }

        /// <summary>
        /// Opens a URL report. An over-long URL first prompts the user, unless dropParameters is
        /// set by the confirmation callback, in which case trailing values are cut. State is kept
        /// while the prompt is open, so the callback can rebuild the URL.
        /// </summary>
        private Result OpenUrl(bool dropParameters)
        {
            Result oResult = Result.Success;
            string trimmedUrl = string.Empty;
            string finalUrl = string.Empty;
            bool removeValues = false;

            // removeValues is false, so this replaces any keys queued earlier with exactly these
            // four.
            AddStateValuesToBeCleared(removeValues, REPORTCONFIGKEY, PARAMETERSKEY, PAGENAMEKEY, USECOMPLISTPARAMKEY);
            
            // Load value that may or may not exist that determines whether one component list
            // parameter should be used to pass into the report url.
            LoadUseFirstComponentParameterProperty();
            if (CurrentReportConfigurationElement.IsForLookupOnly)
            {
                UrlReportUseFirstComponentListParameter = true;
            }
            else 
            {
                UrlReportUseFirstComponentListParameter = false;
            }

            oResult = ConstructReportUrl(out trimmedUrl);

            if (oResult.IsSuccess && string.IsNullOrEmpty(trimmedUrl.Trim()))
            {
                CurrentErrorMessage = ErrorMessages[32046L];
                oResult = new Result(32046L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
            }

            if (oResult.IsSuccess)
            {
                // The Url cannot exceed the maximum length or users of IE will receive
                // a security alert.  In the event that a URL is over the maximum, then
                // the user is asked whether to continue with the trailing parameters dropped.
                if (UrlExceedsMaxLength(trimmedUrl))
                {
                    if (!dropParameters)
                    {
                        UrlReportUseFirstComponentListParameter = true;
                        oResult = PromptUserForUrlExceedLength(trimmedUrl);
                        // NeedToClearStateValues will be determined by dialog result.
                        NeedToClearStateValues = false;
                        this.SaveStateValue(USECOMPLISTPARAMKEY, UrlReportUseFirstComponentListParameter);
                    }
                    else
                    {
                        // The trimmed URL is opened even when dropping fails. An empty result is
                        // then refused by OpenUrlWindow with 32046.
                        oResult = DropLastParameter(trimmedUrl, URL_DEFAULT_DELIMITER, URL_DEFAULT_QUERYSTRING, out finalUrl);
                        oResult = OpenUrlWindow(finalUrl);
                        NeedToClearStateValues = true;
                    }
                }
                else
                {
                    oResult = OpenUrlWindow(trimmedUrl);
                    NeedToClearStateValues = true;
                }
            }

            if (NeedToClearStateValues)
            {
                ClearStateValues();
            }

            return oResult;
        }

        private Result ConstructReportUrl(out string urlToOpen)
        {
            return ConstructReportUrl(CurrentReportConfigurationElement, CurrentReportParameters, out urlToOpen);
        }

        private Result ConstructReportUrl(ReportConfigElement oReportConfig, IDictionary oParameters, out string urlToOpen)
        {
            Result oResult = Result.Success;
            string parameterQueryString = string.Empty;
            string remainingQueryString = string.Empty;
            StringBuilder oUrl = new StringBuilder();
            bool firstParam = true;
            urlToOpen = string.Empty;
            UrlReportUseFirstComponentListParameter = oReportConfig.IsForLookupOnly;
            AddStateValuesToBeCleared(false, REPORTCONFIGKEY, PARAMETERSKEY, PAGENAMEKEY);

            // Add the base url before generating the query string.
            oUrl.Append(BaseReportUrl);

            if (BaseReportUrl.IndexOf(URL_DEFAULT_QUERYSTRING) >= 0)
            {
                firstParam = false;
            }

            oResult = CreateParameterString(CurrentReportParameters, oReportConfig, firstParam, out parameterQueryString);
            if (oResult.IsSuccess)
            {
                // Adds "&" only when neither side already supplies one, so the join never produces
                // "&&".
                if (!firstParam && !oUrl.ToString().EndsWith(Convert.ToString(URL_DEFAULT_CONCATENATION), StringComparison.InvariantCultureIgnoreCase) && !parameterQueryString.StartsWith(Convert.ToString(URL_DEFAULT_CONCATENATION), StringComparison.InvariantCultureIgnoreCase))
                {
                    oUrl.Append(URL_DEFAULT_CONCATENATION);
                }
                urlToOpen = oUrl.Append(parameterQueryString).ToString();
            }
            return oResult;
        }

        /// <summary>
        /// Appends the query string in a parameter-oriented fashion. Should
        /// be used only if you are concerned about the total length of a query string --
        /// otherwise, if the total length is not a concern, just use one of the CreateParameterString functions.
        /// </summary>
        /// <param name="firstParameter">Set to true to prepend the operator for query.</param>
        /// <param name="queryString">Out -- The query string constructed so far -- should be blank.</param>
        /// <returns>Result.Success if the parameters are translated and encoded and constructed ok.</returns>
        private Result CreateParameterString(bool firstParameter, out string queryString)
        {
            return CreateParameterString(CurrentReportParameters, CurrentReportConfigurationElement, firstParameter, out queryString);
        }

        /// <summary>
        /// Appends the query string in a parameter-oriented fashion. Should
        /// be used only if you are concerned about the total length of a query string --
        /// otherwise, if the total length is not a concern, just use one of the CreateParameterString functions.
        /// </summary>
        /// <param name="parameters">Parameter values -- appended to default constant parameters from configuration.</param>
        /// <param name="oReport">The report-specific configuration object.</param>
        /// <param name="firstParameter">Set to true to prepend the operator for query.</param>
        /// <param name="queryString">The query string constructed so far -- should be blank.</param>
        /// <returns>Result.Success if the parameters are translated and encoded and constructed ok.</returns>
        private Result CreateParameterString(IDictionary parameters, ReportConfigElement oReport, bool firstParameter, out string queryString)
        {
            queryString = string.Empty;
            Result oResult = Result.Success;
            StringBuilder removedParamsUrl = new StringBuilder();
            StringBuilder newParams = new StringBuilder();
            Dictionary<string, string> constantParams = new Dictionary<string, string>();
            Dictionary<string, string> sendParams = new Dictionary<string, string>();
            DictionaryEntry encodedParameter = new DictionaryEntry();
            foreach (StaticQueryParameterConfigElement oElement in oReport.StaticQueryParameters)
            {
                constantParams.Add(oElement.Name, oElement.Value);
            }

            // Apply remaining query parameters to generate the query string.
            foreach (DictionaryEntry oEntry in parameters)
            {
                oResult += EncodeQuerystringParameter(oEntry, out encodedParameter);
                if (oResult.IsSuccess)
                {
                    // The encoded value is always a string, either empty or the encoded text. This
                    // check therefore rejects non-string keys. The message is built from the types
                    // of the offending key and value.
                    if (!(encodedParameter.Key is string) || !(encodedParameter.Value is string))
                    {
                        CurrentErrorMessage = ErrorMessages[32028L];
                        try
                        {
                            oResult = new Result(32028L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, encodedParameter.Key.GetType().ToString(), encodedParameter.Value.GetType().ToString()));
                        }
                        catch (Exception err)
                        {
                            oResult = new Result(32028L, ResultSeverity.Error, err);
                        }
                        return oResult;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(encodedParameter.Key).Trim()) && !string.IsNullOrEmpty(Convert.ToString(encodedParameter.Value).Trim()))
                        {
                            sendParams.Add(Convert.ToString(encodedParameter.Key).Trim(), Convert.ToString(encodedParameter.Value).Trim());
                        }
                    }
                }
                else
                {
                    // Something went wrong, so no parsing the missing stuff as it didn't previously encode correctly.
                    return oResult;
                }
            }

            foreach (string paramKey in constantParams.Keys)
            {
                newParams.Append((firstParameter) ? URL_DEFAULT_QUERYSTRING : URL_DEFAULT_CONCATENATION);
                newParams.Append(paramKey + URL_DEFAULT_ASSIGNMENT + constantParams[paramKey]);
                firstParameter = false;
            }
            foreach (string paramKey in sendParams.Keys)
            {
                newParams.Append((firstParameter) ? URL_DEFAULT_QUERYSTRING : URL_DEFAULT_CONCATENATION);
                newParams.Append(paramKey + URL_DEFAULT_ASSIGNMENT + sendParams[paramKey]);
                // When only the first component-list parameter is wanted, the loop ends after the
                // first encoded parameter. Static parameters have all been added by then.
                if (UrlReportUseFirstComponentListParameter)
                {
                    break;
                }
                firstParameter = false;
            }
            queryString = newParams.ToString();
            return oResult;
        }

        /// <summary>
        /// Encodes a parameter entry based on the value contained in the parameter. Handles
        /// arrays and scalar values.
        /// </summary>
        /// <param name="parameter">The parameter to encode -- value of parameter will be encoded.</param>
        /// <param name="dicEnt">DictionaryEntry containing the original key and the encoded value.</param>
        /// <returns>A Result object indicating the status of the operation.</returns>
        private Result EncodeQuerystringParameter(DictionaryEntry parameter, out DictionaryEntry dicEnt)
        {
            Result oResult = Result.Success;
            dicEnt = new DictionaryEntry();
            string encodedValue = string.Empty;

            dicEnt.Key = parameter.Key;
            dicEnt.Value = string.Empty;
            if (parameter.Value != null)
            {
                oResult = EncodeQuerystringParameter(parameter.Value, out encodedValue);
                if (oResult.IsSuccess)
                {
                    if (!string.IsNullOrEmpty(encodedValue.Trim()))
                    {
                        dicEnt.Value = encodedValue;
                    }
                }
            }
            return oResult;
        }

        /// <summary>
        /// Encodes a parameter entry based on the value contained in the parameter. Handles
        /// arrays and scalar values.
        /// </summary>
        /// <param name="value">The parameter to encode -- value of parameter will be encoded.</param>
        /// <param name="encodedValue">The parameter value encoded for URI.</param>
        /// <returns>A Result object indicating the status of the operation.</returns>
        private Result EncodeQuerystringParameter(object value, out string encodedValue)
        {
            Result oResult = Result.Success;
            encodedValue = string.Empty;
            if (ParameterIsSupportedType(value))
            {
                if (value is Component)
                {
                    try
                    {
                        encodedValue = ((Component)value).PrimaryKey.ToString();
                    }
                    catch (Exception err)
                    {
                        oResult = new Result(32028L, ResultSeverity.Error, err);
                    }
                }
                else if (value is DateTime)
                {
                    try
                    {
                        encodedValue = ((DateTime)value).ToString(DateTimeFormatInfo.CurrentInfo);
                    }
                    catch (Exception err)
                    {
                        oResult = new Result(32028L, ResultSeverity.Error, err);
                    }
                }
                else if (value is Array)
                {
                    try
                    {
                        encodedValue = ArrayToString((Array)value, URL_DEFAULT_DELIMITER);
                    }
                    catch (Exception err)
                    {
                        oResult = new Result(32028L, ResultSeverity.Error, err);
                    }
                }
                else
                {
                    try
                    {
                        encodedValue = Convert.ToString(value);
                    }
                    catch (ArgumentException)
                    {
                        try
                        {
                            encodedValue = value.ToString();
                        }
                        catch (Exception err)
                        {
                            oResult = new Result(32028L, ResultSeverity.Error, err);
                        }
                    }
                    catch (Exception err)
                    {
                        oResult = new Result(32028L, ResultSeverity.Error, err);
                    }
                }
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[34064L];
                oResult = new Result(34064L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, value.GetType().ToString()));
            }

            return oResult;
        }

        /// <summary>
        /// Joins element texts with the delimiter, so [1,2,3] with "," gives "1,2,3". An empty
        /// array gives "". FileInfo elements contribute the path they were created with.
        /// </summary>
        private string ArrayToString(Array collection, char delimiter)
        {
            if (collection.Length > 0)
            {
                string[] parts = new string[collection.Length];
                for (int i = 0; i < collection.Length; i++)
                {
                    parts[i] = collection.GetValue(i).ToString();
                }
                return string.Join(Convert.ToString(delimiter), parts);
            }
            return string.Empty;
        }

        /// <summary>
        /// Determines whether the value of a parameter entry is of a supported type.
        /// </summary>
        /// <param name="parameter">The parameter whose value is checked.</param>
        /// <returns>True if the value type is supported.</returns>
        /// <exception cref="ArgumentException">Thrown if the value is null.</exception>
        private bool ParameterIsSupportedType(DictionaryEntry parameter)
        {
            return ParameterIsSupportedType(parameter.Value);
        }

        /// <summary>
        /// Determines whether a parameter value is of a default supported type.
        /// </summary>
        /// <param name="parameter">The parameter value to check.</param>
        /// <returns>True if the value type is supported.</returns>
        /// <exception cref="ArgumentException">Thrown if the value is null.</exception>
        private bool ParameterIsSupportedType(object parameter)
        {
            return ParameterIsSupportedType(parameter, true);
        }

        /// <summary>
        /// Determines whether a parameter value is of a supported type.
        /// </summary>
        /// <param name="parameterValue">The parameter value to check.</param>
        /// <param name="defaultOnly">Indicates to only process default supported parameter types.</param>
        /// <returns>True if the value type is supported.</returns>
        /// <exception cref="ArgumentException">Thrown if the value is null.</exception>
        private bool ParameterIsSupportedType(object parameterValue, bool defaultOnly)
        {
            if (parameterValue == null)
            {
                throw new ArgumentException("The parameter value cannot be null when the report is an URL report type.", "parameter");
            }
            else
            {
                if (parameterValue.GetType().IsArray || parameterValue.GetType().IsPrimitive)
                {
                    return true;
                }
                else
                {
                    if (defaultOnly)
                    {
                        return GetDefaultSupportedParameterTypes().Contains(parameterValue.GetType());
                    }
                    else
                    {
                        return SupportedParameterTypes.Contains(parameterValue.GetType());
                    }
                }
            }
        }

        /// <summary>
        /// An empty or null list is reset to the default types on read.
        /// </summary>
        public List<Type> SupportedParameterTypes
        {
            get
            {
                if (IsNull(_supportedParameterTypes) || _supportedParameterTypes.Count == 0){
                    _supportedParameterTypes = GetDefaultSupportedParameterTypes();
                }
                return _supportedParameterTypes;
            }
            set
            {
                _supportedParameterTypes = value;
            }
        }

        /// <summary>
        /// Adds a parametr type to the collection of supported types (this allows expansion if needed).
        /// </summary>
        /// <param name="paramType"></param>
        private void AddSupportedParameterType(Type paramType)
        {
            if (!SupportedParameterTypes.Contains(paramType))
            {
                SupportedParameterTypes.Add(paramType);
            }
        }

        /// <summary>
        /// Removes the specified parameter type from the collection of parameter types.
        /// The default types cannot be accidentully removed.
        /// </summary>
        /// <param name="paramType">The type of parameter to remove from the collection.</param>
        private void RemoveSupportedParameterType(Type paramType)
        {
            if (!GetDefaultSupportedParameterTypes().Contains(paramType))
            {
                SupportedParameterTypes.Remove(paramType);
            }
        }

        private List<Type> GetDefaultSupportedParameterTypes()
        {
            List<Type> defaultTypes = new List<Type>();
            defaultTypes.Add(typeof(String));
            defaultTypes.Add(typeof(Boolean));
            defaultTypes.Add(typeof(Byte));
            defaultTypes.Add(typeof(Char));
            defaultTypes.Add(typeof(Decimal));
            defaultTypes.Add(typeof(Double));
            defaultTypes.Add(typeof(Single));
            defaultTypes.Add(typeof(Int32));
            defaultTypes.Add(typeof(Int64));
            defaultTypes.Add(typeof(SByte));
            defaultTypes.Add(typeof(Int16));
            defaultTypes.Add(typeof(UInt32));
            defaultTypes.Add(typeof(UInt64));
            defaultTypes.Add(typeof(UInt16));
            defaultTypes.Add(typeof(Component));
            defaultTypes.Add(typeof(DateTime));
            defaultTypes.Add(typeof(Array));
            return defaultTypes;
        }

        /// <summary>
        /// Removes the trailing parameters that do not fit within the maximum url length.
        /// </summary>
        /// <param name="urlToTrim">The string containing the query string component of the url.</param>
        /// <param name="delimiter">The character that should be used to trim the last parameter.</param>
        /// <param name="query">The new query string character to be appended as the last character
        /// of the new string. Appears between the last query parameter and the Url prefix.</param>
        /// <param name="newUrl">The truncated url. Resultant out value.</param>
        /// <returns>A Result object with a Success prefix if it completed successfully; otherwise
        /// error Result if anything went wrong.</returns>
        private Result DropLastParameter(string urlToTrim, char delimiter, char query, out string newUrl)
        {
            Result oResult = Result.Success;
            string[] parts = null;
            char[] splitChars = new char[] { query };
            char[] delimiterChars = new char[] { delimiter };
            int i = 0;
            bool addDelimiter = true;
            bool betterClippingNeeded = false;
            urlToTrim = urlToTrim.Trim();
            newUrl = string.Empty;

            // Verify data in.
            if (!string.IsNullOrEmpty(urlToTrim) && delimiter != query)
            {
                // Split the url into its main chunk and then each component.
                parts = urlToTrim.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
                // Example with a 2000 limit: the base plus "?" is 1994 characters and the query is
                // "ids=1,2,3". "ids=1" plus "," fits at exactly 2000, "2" would make 2001, so the
                // loop stops. The trailing comma is trimmed, giving 1999 characters.
                if (parts.Length >= 1)
                {
                    newUrl = parts[0];
                    if (!newUrl.EndsWith(Convert.ToString(query), StringComparison.InvariantCultureIgnoreCase))
                    {
                        newUrl += query;
                    }
                    if (UrlExceedsMaxLength(newUrl))
                    {
                        oResult = ErrorResultUrlExceedsMaxLength(newUrl);
                    }
                    else
                    {
                        if (parts.Length > 1)
                        {
                            parts = (parts[1]).Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length > 0)
                            {
                                // If even the first piece does not fit, an error result is
                                // returned. The out URL then holds only the base and the query
                                // character.
                                if (!UrlExceedsMaxLength(newUrl + parts[0]))
                                {
                                    for (i = 0; i < parts.Length; i++)
                                    {
                                        if (!string.IsNullOrEmpty(parts[i].Trim()))
                                        {
                                            if (i + 1 == parts.Length)
                                            {
                                                addDelimiter = false;
                                            }
                                            if (!UrlExceedsMaxLength(newUrl + parts[i]))
                                            {
                                                if (addDelimiter)
                                                {
                                                    // The delimiter is counted in the length check. A
                                                    // piece that fits only without its delimiter is
                                                    // still kept, and the loop ends after it.
                                                    if (!UrlExceedsMaxLength(newUrl + parts[i] + delimiter))
                                                    {
                                                        newUrl = (newUrl + parts[i]).Trim() + delimiter;
                                                    }
                                                    else
                                                    {
                                                        newUrl = (newUrl + parts[i]).Trim();
                                                        betterClippingNeeded = true;
                                                    }
                                                }
                                                else
                                                {
                                                    newUrl = (newUrl + parts[i]).Trim();
                                                }
                                            }
                                            else
                                            {
                                                betterClippingNeeded = true;
                                            }
                                        }
                                        if (betterClippingNeeded)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    oResult = ErrorResultUrlExceedsMaxLength(newUrl + parts[0]);
                                }
                            }
                        }
                    }
                }
            }

            // Trim the last delimiter.
            if (newUrl.EndsWith(Convert.ToString(delimiter), StringComparison.InvariantCultureIgnoreCase))
            {
                newUrl = newUrl.Substring(0, newUrl.Length - 1);
            }
            return oResult;
        }

        private Result ErrorResultUrlExceedsMaxLength(string url)
        {
            CurrentErrorMessage = ErrorMessages[32047L];
            return new Result(32047L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, Convert.ToString(MaximumUrlLength), Convert.ToString(url.Length)));
        }

        /// <summary>
        /// Loads a report configuration into memory from the state value or else 
        /// throws an exception.
        /// </summary>
        /// <exception cref="ResultException">Thrown if value does not exist in state or if it is null.</exception>
        private void LoadReportConfiguration()
        {
            if (GetStateValue(REPORTCONFIGKEY) == null)
            {
                CurrentErrorMessage = ErrorMessages[32049L];
                throw new ResultException(new Result(32049L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, REPORTCONFIGKEY)));
            }
            CurrentReportConfigurationElement = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
        }

        /// <summary>
        /// Reports a missing configuration as a result instead of throwing.
        /// </summary>
        private Result ForceReportConfiguration()
        {
            Result oResult = Result.Success;
            if (StateValueIsNull(ReportConfigurationKey))
            {
                CurrentErrorMessage = ErrorMessages[32049L];
                oResult = new Result(32049L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, ReportConfigurationKey));
            }
            else
            {
                CurrentReportConfigurationElement = (ReportConfigElement)GetStateValue(ReportConfigurationKey);
            }

            return oResult;
        }

		private string ReportConfigurationKey { get { return REPORTCONFIGKEY; } }

        /// <summary>
        /// Loads the parameter values associated with a specified report configuration.
        /// </summary>
        /// <exception cref="ResultException">Thrown when parameters do not exist in state or are null.</exception>
        private void LoadReportParameters()
        {
            if (GetStateValue(PARAMETERSKEY) == null)
            {
                CurrentErrorMessage = ErrorMessages[32049L];
                throw new ResultException(new Result(32049L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, PARAMETERSKEY)));
            }

            CurrentReportParameters = ((IDictionary)GetStateValue(PARAMETERSKEY));
        }

        /// <summary>
        /// Loads the page name associated with a specified report configuration/parameters.
        /// </summary>
        /// <exception cref="ResultException">Thrown when parameters do not exist in state or are null.</exception>
        private void LoadReportPageName()
        {
            if (GetStateValue(PAGENAMEKEY) == null)
            {
                CurrentErrorMessage = ErrorMessages[32049L];
                throw new ResultException(new Result(32049L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, PAGENAMEKEY)));
            }

            CurrentReportPageName = Convert.ToString(GetStateValue(PAGENAMEKEY));
        }

        /// <summary>
        /// Attempts to open a window using a url.
        /// </summary>
        /// <param name="url">The url to be opened.</param>
        private Result OpenUrlWindow(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return new Result(32046L, ResultSeverity.Error, new ArgumentNullException("url"));
            } 
            else
            {
                url = url.TrimEnd(new char[] { URL_DEFAULT_CONCATENATION });
                url = url.Replace("#", "%23");
                return Page.AddCommand(new CmdOpenNonWelririxWindow(HttpUtility.UrlPathEncode(url), WINDOW_WIDTH, WINDOW_HEIGHT, false));
            }
        }

        /// <summary>
        /// Without preserveValues the list is emptied first. Duplicate keys are ignored.
        /// </summary>
        private void AddStateValuesToBeCleared(bool preserveValues, params string[] keys)
        {
            if (!preserveValues)
            {
                StateValuesToClear.Clear();
            }
            foreach (string key in keys) // Old key/value must go.
            {
                if (!StateValuesToClear.Contains(key))
                {
                    StateValuesToClear.Add(key);
                }
            }
        }

        /// <summary>
        /// Clears the state object values identified by the supplied keys.
        /// </summary>
        private void ClearStateValues(params string[] keys)
        {
            foreach(string key in keys){
                this.ClearStateValue(key);
            }
        }

        /// <summary>
        /// Clears every queued key from state, then empties the list so the keys are not cleared
        /// twice.
        /// </summary>
        private void ClearStateValues()
        {
            foreach (string key in StateValuesToClear)
            {
                ClearStateValues(key);
            }
            StateValuesToClear.Clear();
        }

        /// <summary>
        /// The URL is saved under URLKEY so it survives until the user answers. The Yes/No answer
        /// arrives in OnConfirmUrlExceedLength.
        /// </summary>
        private Result PromptUserForUrlExceedLength(string url)
        {
            this.SaveStateValue(URLKEY, url);
            string sMessage = string.Format("{0}",
            ExceededMaximumUrlLengthWarningMessage());
            CmdShowMessageBox.MessageBoxType eMessageBoxType = CmdShowMessageBox.MessageBoxType.YesNo;
            string sMessageTitle = string.Format("{0}", "Results Warning");
            string btnType = "";
            int width = 400;
            int height = 200;
            bool showBackMask = false;
            EventDelegate callBack = new EventDelegate(OnConfirmUrlExceedLength);

            return OpenMessageBox(sMessage, eMessageBoxType, sMessageTitle, btnType, width, height, showBackMask, callBack, CmdShowMessageBox.MessageBoxButton.Reset);
        }

        /// <summary>
        /// User confirmed the continuing of reporting even though
        /// the URL length was greater than the maximum length
        /// imposed by most browser configurations.
        /// </summary>
        /// <param name="args">The EventParams collection.</param>
        /// <returns>True if no exceptions were detected.</returns>
        public Result OnConfirmUrlExceedLength(params object[] args)
        {
            Result oResult = Result.Success;
            // Only a first argument equal to "Yes", ignoring case, reopens the report. Any other
            // answer just clears the saved state.
            if (args.Length > 0 && string.Equals(Convert.ToString(args[0]), YES, StringComparison.InvariantCultureIgnoreCase))
            {
                oResult = OpenUrl(true); // Force open.
            }
            StateValuesToClear.Add(URLKEY); // Old key/value must go.
            ClearStateValues();
            return oResult;
        }

        /// <summary>
        /// Builds out GridState based parameters. Currently experimental.
        /// </summary>
        /// <param name="oParentApplet">The applet containing the GridState object</param>
        /// <param name="parameterName">The parameter name as configured in ReportConfiguration.</param>
        /// <param name="componentId">The ID on the Component that returns the GridState object.</param>
        /// <param name="paramsVal">Actual value to be supplied to report.</param>
        /// <returns></returns>
        private Result GetSelectedRows(VisualApplet oParentApplet, string parameterName, string componentId, ref List<object> paramsVal)
        {
            Result oResult = Result.Success;
            bool validGridStateValue = true; // Assumes we're there until we're not

            foreach (DictionaryEntry entry in oParentApplet.ControlValues)
            {
                object controlValue = entry.Value;

                if (controlValue is Welririx.UI.Web.Controls.GridState)
                {
                    Welririx.UI.Web.Controls.GridState gridVal = controlValue as Welririx.UI.Web.Controls.GridState;
                    string returnValue = string.Empty;

                    // We could do test for GridState.Component here
                    if (gridVal.Data != null && gridVal.Data.Table != null && gridVal.SelectedRows.Count > 0)
                    {
                        DataTable table = gridVal.Data.Table;
                        string primaryKeyColName = gridVal.PrimaryColumn;
                        foreach (Welririx.UI.Web.Controls.GridState.GridRow row in gridVal.SelectedRows)
                        {
                            object entryVal = row.Cells[primaryKeyColName].Value;
                            string entryValStr = entryVal.ToString();
                            // Data table may store contracts in this order; CONTRACT_GUID_XXX where XXX represents a one up row identifier to force unique results.
                            // We just want to return the contract ID in such cases.
                            int index = entryValStr.LastIndexOf("_");
                            if (index >= 0)
                            {
                                returnValue = entryValStr.Substring(index + 1, entryValStr.Length - index - 1);
                            }
                            else
                            {
                                returnValue = entryValStr;
                            }
                            paramsVal.Add(returnValue);
                        }
                        break;
                    }
                    else
                    {
                        validGridStateValue = false;
                        if (!validGridStateValue)
                        {
                            CurrentErrorMessage = ErrorMessages[32029L];
                            oResult = new Result(32029L, ResultSeverity.FatalError, LoadLocalString(CurrentErrorMessage));
                        }                      
                    }
                }
            }

            return oResult;
        }
        #region STATIC MEMBERS


		#region STATIC CONVERSION

        /// <summary>
        /// Converts the input from string object to the corresponding enumeration.
        /// Determines report delivery and that sort. Conversion from raw string in
        /// configuration file to an application's existential enumeration types.
        /// </summary>
        /// <param name="toCheck"></param>
        /// <returns></returns>
        public static EmailDeliveryType GetDeliveryType(string toCheck)
        {
            return (EmailDeliveryType)Enum.Parse(typeof(EmailDeliveryType), toCheck, true);
        }

        /// <summary>
        /// Converts a raw string to an actual application-extant type.
        /// Misspelled application-controlled strings from configuration should have a runtime
        /// exception thrown instead of infinitely sneaking about.
        /// </summary>
        /// <param name="toCheck">The string handled to the method from configuration.</param>
        /// <returns>An always valid ReportOutput enumeration member type.</returns>
        public static ReportOutput GetReportType(string toCheck)
        {
            ReportOutput roReturn = new ReportOutput();
            toCheck = toCheck.Trim();
            if (!string.IsNullOrEmpty(toCheck.Trim()))
            {
                roReturn = (ReportOutput)Enum.Parse(typeof(ReportOutput), toCheck, true);
            }
            else
            {
                roReturn = ReportOutput.CrystalReport;
            }

            return roReturn;
        }

        /// <summary>
        /// Converts a ReportOutput type to a crystal-ExportFormat-specific output.
        /// This is to formalize the behavior of a use protocol without contesting the use
        /// of the specific Crystal API object.
        /// </summary>
        /// <param name="toCheck">The member to coerce.</param>
        /// <returns></returns>
        public static ExportFormatType GetExportFormatType(ReportOutput toCheck)
        {
            switch (toCheck)
            {
                case ReportOutput.HTM:
                    return ExportFormatType.HTML40;
                case ReportOutput.PDF:
                    return ExportFormatType.PortableDocFormat;
                case ReportOutput.DOC:
                    return ExportFormatType.WordForWindows;
                case ReportOutput.CrystalReport:
                    return ExportFormatType.CrystalReport;
                default:
                    return ExportFormatType.NoFormat;
            }
        }

        /// <summary>
        /// Returns the specific application-extant enumeration member from
        /// a string-basedd configuration-specified output.
        /// </summary>
        /// <param name="reportType">A string value selected from app configuration.</param>
        /// <returns></returns>
        public static ReportType SetReportType(string reportType)
        {
            return (ReportType)Enum.Parse(typeof(ReportType), reportType, true);
        }

        /// <summary>
        /// Converts a configuration string to a KeywordReportOutput member.
        /// </summary>
        /// <param name="toCheck">A string argument from app configuration</param>
        /// <returns>Enumeration of KeywordReportOutput type.</returns>
        public static KeywordReportOutput GetKeywordReportOutputType(string toCheck)
        {
            return (KeywordReportOutput)Enum.Parse(typeof(KeywordReportOutput), toCheck, true);
        }

        /// <summary>
        /// Looks for the string "NONE" in configuration case-insensitive or returns true if output type is nonzero.
        /// </summary>
        /// <param name="toCheck">Member to scan for no output.</param>
        /// <returns></returns>
        public static bool HasOutputType(string toCheck)
        {
            return !(toCheck.Trim().ToUpper().Equals("NONE") || string.IsNullOrEmpty(toCheck.Trim()));
        }

        /// <summary>
        /// Performs correct ToString for member identification. Calls internal
        /// implementation to coerce comparison for contention.
        /// </summary>
        /// <param name="keywordOutput"></param>
        /// <returns></returns>
        public static bool HasOutputType(KeywordReportOutput keywordOutput)
        {
            return HasOutputType(keywordOutput.ToString());
        }

        /// <summary>
        /// Performs correct ToString for member identification. Calls internal
        /// implementation to coerce comparison for contention.
        /// </summary>
        /// <param name="repOut"></param>
        /// <returns></returns>
        public static bool HasOutputType(ReportOutput repOut)
        {
            return HasOutputType(repOut.ToString());
        }

        /// <summary>
        /// Performs correct ToString for member identification. Calls internal
        /// implementation to coerce comparison for contention.
        /// </summary>
        /// <param name="expOut"></param>
        /// <returns></returns>
        public static bool HasOutputType(ExportFormatType expOut)
        {
            return HasOutputType(expOut.ToString());
        }

		/// <summary>
		/// Converts a raw string to an actual crystal report-specific type.
		/// </summary>
		/// <param name="toCheck">The string used for an implicit conversion from configuration.</param>
		/// <returns>An always valid ExportFormat enumeration member.</returns>
        public static ExportFormatType GetExportFormatType(string toCheck)
        {
            return GetExportFormatType(GetReportType(toCheck));
        }
        #endregion

        #region STATIC OPEN METHODS
        /// <summary>
        /// Returns a crystal report based on a path to a report that is available on the application server.
        /// </summary>
        /// <param name="pathToReport">The string to a file accessible to the application server.</param>
        /// <param name="reportOut">An output argument for the new CrystalReportDocument instance.</param>
        /// <returns>A Result object reflecting success or failure of the operation.</returns>
        public static Result OpenDocument(string pathToReport, out CrystalReportDocument reportOut)
        {
            Result oResult = Result.Success;
            reportOut = new CrystalReportDocument();
            ReportViewerApplet temp = new ReportViewerApplet();
            bool usePhysicalPath = false;

            try
            {
                if (temp.DoesFileExist(pathToReport, usePhysicalPath))
                {
                    reportOut.Load(temp.MapPath(pathToReport, usePhysicalPath));
                }
                else
                {
                    throw new System.IO.IOException();
                }
            }
            catch (System.IO.IOException)
            {
                temp.CurrentErrorMessage = temp.ErrorMessages[32044L];
                oResult = new Result(32044L, ResultSeverity.Error, temp.LoadLocalString(temp.CurrentErrorMessage, temp.MapPath(pathToReport, false)));
            }
            catch (Exception err)
            {
                oResult = new Result(32041L, ResultSeverity.Error, err);
            }
            finally
            {
                if (!oResult.IsSuccess)
                {
                    reportOut.Dispose();
                }
                temp = null;
            }

            return oResult;
        }
        #endregion

        #region PATH STRING EVALUATION
        /// <summary>
        /// Determines whether a file specified by the configuration file exists as a report template.
        /// </summary>
        /// <param name="pathAndFile">The file path and file name combination to evaluate. Not empty or null.</param>
        /// <returns>True if the file exists; otherwise, false.</returns>
        public bool DoesFileExist(string pathAndFile)
        {
            return DoesFileExist(pathAndFile, true);
        }

        public bool DoesFileExist(string pathAndFile, bool startFromRoot)
        {
            return File.Exists(MapPath(pathAndFile, startFromRoot));
        }

        public bool DoesFileExist(FileInfo fileToCheck)
        {
            return fileToCheck.Exists;
        }
        
        /// <summary>
        /// Maps the specified path to the application's root, assuming the path is relative. If the path
        /// is an absolute path (with a drive letter) it will not map the file against the root.
        /// </summary>
        /// <param name="path">The relative path to an external file without a drive identifier or a path beginning with separator character.</param>
        /// <returns>An absolute path mapped from the the application root.</returns>
        public string MapPath(string path)
        {
            return MapPath(path, true);
        }

        /// <summary>
        /// Maps the specified path to the application's root, assuming the path is relative, if useRoot is true.
        /// If an absolute path is specified (including a drive letter) the path is returned as part of the return value
        /// of MapPath.
        /// </summary>
        /// <param name="path">The relative path to an external file without a drive identifier and, optionally, a path beginning with separator character.</param>
        /// <param name="useRoot">True if the path should be assumed to be relative to the application root.</param>
        /// <returns>An absolute path mapped from the the application root.</returns>
        public string MapPath(string path, bool useRoot)
        {
            if (path == null) path = string.Empty;
            if (!Path.IsPathRooted(path))
            {
                if (!path.StartsWith(VALID_APPLICATION_DIRECTORY_ROOT))
                {
                    if (useRoot)
                    {
                        path = VALID_APPLICATION_DIRECTORY_ROOT + path;
                    }
                }
                // Without useRoot a relative path is mapped against the current request's
                // directory rather than the application root.
                return HttpContext.Current.Server.MapPath(path.Trim());
            }
            return path;
        }

        /// <summary>
        /// Converts a Windows path into a browser-compatible path.
        /// </summary>
        /// <param name="path">The directory path to convert.</param>
        /// <returns></returns>
        public string CreateVirtualPath(string path)
        {
            string convertedPath = string.Empty;
            int pos = 0;

            path = path.Trim();
            if (!string.IsNullOrEmpty(path))
            {
                if (IsPhysicalPath(path))
                {
                    // Move pos to the potentional position of the colon.
                    for (pos = 0; pos < path.Length; pos++)
                    {
                        if (path[pos].Equals(':') && (pos + 1) < path.Length)
                        {
                            pos++;
                            convertedPath = path.Substring(pos, path.Length - 1 - pos);
                            // Replaced the slash.
                            convertedPath = convertedPath.Replace('\\', '/');
                            // Bullet proof for trailing slash.
                            if (convertedPath.EndsWith("/"))
                            {
                                break;
                            }
                            else
                            {
                                convertedPath += '/';
                                break;
                            }
                        }
                    }
                }
                else
                {
                    convertedPath = path; // Assume that path already converted.
                }
            }
            return convertedPath.Replace('\\', '/');
        }

        /// <summary>
        /// Takes an export path defined in configuration and compares it to the physical
        /// location on disk of the application root to remove the file path and
        /// convert the path to a browser-compatible format.
        /// </summary>
        /// <param name="exportPath">The export path configured in application configuration for report viewing.</param>
        /// <returns>The virtual file path converted from the file path.</returns>
        public string CreateVirtualExportPath(string exportPath)
        {
            string finalPath = string.Empty;
            string rootWelririxPath = MapPath(VALID_APPLICATION_DIRECTORY_ROOT);

            exportPath = exportPath.Trim();
            if (!string.IsNullOrEmpty(exportPath) && CanAccessDirectoryHTTP(exportPath))
            {
                exportPath = MapPath(exportPath, true);

                // Ensure the paths both start and end with the backslash.
                if (!exportPath.EndsWith("\\") && !exportPath.EndsWith("/"))
                {
                    exportPath += "\\";
                }
                if (!rootWelririxPath.EndsWith("\\") && !rootWelririxPath.EndsWith("/"))
                {
                    rootWelririxPath += "\\";
                }
                if (exportPath.Length >= rootWelririxPath.Length)
                {
                    finalPath = CreateVirtualPath(exportPath.Substring(rootWelririxPath.Length, exportPath.Length - rootWelririxPath.Length));
                }
            }
            return finalPath;
        }

        /// <summary>
        /// Checks whether the path lies below the application root and is therefore
        /// viewable by means of HTTP from a browser.
        /// </summary>
        /// <param name="toCheck">The path to check. Should be the path that is configured for valid reports.</param>
        /// <returns>True if toCheck starts with the path to the application root.</returns>
        public bool CanAccessDirectoryHTTP(string toCheck)
        {
            bool retVal = false;
            string root = MapPath(VALID_APPLICATION_DIRECTORY_ROOT);

            toCheck = toCheck.Trim();
            if (!string.IsNullOrEmpty(toCheck))
            {
                if (IsPhysicalPath(toCheck))
                {
                    toCheck = MapPath(toCheck, true);
                }

                if (!toCheck.EndsWith("\\") && !toCheck.EndsWith("/"))
                {
                    toCheck += "\\";
                }
                if (!root.EndsWith("\\") && !root.EndsWith("/"))
                {
                    root += "\\";
                }

                if (toCheck.Length >= root.Length && toCheck.Substring(0, root.Length).Equals(root, StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal = true;
                }
            }
            else // If string be by chance be empty, consider it checked out OK.
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Only paths containing ":\" count as physical. UNC paths and "C:/x" do not.
        /// </summary>
        private bool IsPhysicalPath(string path)
        {
            return (!string.IsNullOrEmpty(path) && path.Contains(":\\")); 
        }


        /// <summary>
        /// Returns the last segment after either separator kind. A trailing separator gives an
        /// empty name.
        /// </summary>
        private string GetFileName(string pathAndFile)
        {
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(pathAndFile.Trim()))
            {
                string[] splits = pathAndFile.Split(new char[] { '\\', '/' }); // Split default is the backslash caused by system defaults.
                if (splits.Length > 0)
                {
                    fileName = splits[splits.Length - 1];
                }
            }
            return fileName;
        }
        #endregion

        #region DIRECTORY VERIFICATION METHODS
        public bool DoesDirectoryExist(string pathToVerify)
        {
            return DoesDirectoryExist(pathToVerify, true);
        }

        public bool DoesDirectoryExist(string pathToVerify, bool startFromRoot)
        {
            return Directory.Exists(MapPath(pathToVerify, startFromRoot));
        }

        public bool DoesDirectoryExist(DirectoryInfo dirToVerify)
        {
            return dirToVerify.Exists;
        }

        /// <summary>
        /// Determines whether the directory configured for the reports
        /// is located at the default directory defined by specific constants
        /// (these identify a directory not causing security issues - sites should
        /// be running an Intranet.)
        /// </summary>
        /// <param name="pathToVerify">The path to verify contained within the configured root.</param>
        /// <returns>True if the directory is in the correct path.</returns>
        private bool DirectoryIsInCorrectLocation(string pathToVerify)
        {
            bool locationIsCorrect = true;
            if (DoesDirectoryExist(pathToVerify))
            {
                try
                {
                    pathToVerify = MapPath(pathToVerify); // Map first for fully qualified windows path if using server path as base.
                    string validRoot = GetValidRoot();
                    if (!validRoot.Substring(0, validRoot.Length - 1).Equals(pathToVerify.Substring(0, validRoot.Length - 1)))
                    {
                        locationIsCorrect = false;
                    }
                }
                catch
                {
                    locationIsCorrect = false;
                }
            }
            else
            {
                locationIsCorrect = false;
            }
            return locationIsCorrect;
        }

        /// <summary>
        /// Obtains a windows path of the root passed to the worker process. The path is not
        /// specific to the application, but is the universal root on the machine that hosts
        /// the worker.
        /// </summary>
        private string GetValidRoot()
        {
            return MapPath(VALID_APPLICATION_DIRECTORY_ROOT, false);
        }

        private object GetControlValueWithDecoratedName(string controlID)
        {
            return GetControlValue(GetDecoratedName(controlID));
        }
        #endregion

        /// <summary>
        /// Determines whether an object is null.
        /// </summary>
        /// <param name="toCheck">The object to evaluate for null status.</param>
        /// <returns>True if the object is null; otherwise, false.</returns>
        private bool IsNull(object toCheck)
        {
            return toCheck == null;
        }
        
        /// <summary>
        /// Determines whether the string is null or empty and does not trim the string.
        /// </summary>
        /// <param name="toCheck">The string to check.</param>
        /// <returns>True if the string is either null or empty; otherwise, false.</returns>
        private bool IsStringEmpty(string toCheck)
        {
            return IsStringEmpty(toCheck, false);
        }

        /// <summary>
        /// Determines whether the string is null or empty or a string with all spaces.
        /// </summary>
        /// <param name="toCheck">The string to check.</param>
        /// <param name="useTrim">Indicates whether to trim the string as part of the evaluation.</param>
        /// <returns>True if the string is either null or empty or all spaces.</returns>
        private bool IsStringEmpty(string toCheck, bool useTrim)
        {
            // Null always counts as empty. Trimming happens only when useTrim is set.
            if (!IsNull(toCheck))
            {
                if (useTrim)
                {
                    try
                    {
                        toCheck = toCheck.Trim();
                    }
                    catch
                    {
                        return true;
                    }
                }
                return string.IsNullOrEmpty(toCheck);
            }
            return true;
        }

        /// <summary>
        /// The appropriate method to handle submission of user options.
        /// </summary>
        /// <returns>A Result object indicating the results of the operation.</returns>
        public Result OnShowReport()
        {
            Result oResult = Result.Success;

            // update the parameters given user options specified
            ReportConfigElement oReportConfig = (ReportConfigElement)GetStateValue(REPORTCONFIGKEY);
            IDictionary oParameters = (IDictionary)GetStateValue(PARAMETERSKEY);
            string sPageName = (string)GetStateValue(PAGENAMEKEY);
            foreach (UserPromptParameterConfigElement oElement in oReportConfig.UserOptionParameters)
            {
                object oControlValue = GetControlValue("cbOption_" + oElement.Name);
                if (oControlValue == null)
                {
                    CurrentErrorMessage = ErrorMessages[32034L];
                    oResult += new Result(32034L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, oElement.Name));
                }
                else
                {
                    oParameters.Add(oElement.Name, (bool)oControlValue);
                }
            }
                  
            return oResult += CloseModalView("OpenReport", oReportConfig.ReportType);
        }
        #endregion

        #region IMAGE MANIPULATION

        #region Bookkeeping Tasks

        private void ResetImagesList()
        {
            _imagesForHTMLReport.Clear();
        }

        private void AddImageToList(FileInfo imageToAdd)
        {
            if (imageToAdd.Exists)
            {
                _imagesForHTMLReport.Add(imageToAdd);
            }
        }

        /// <summary>
        /// Gets a list of files in the specified directory. No recursive search of subdirectories.
        /// </summary>
        /// <param name="fileList">The List to populate with file infos.</param>
        /// <param name="directoryToParse">The System.IO.DirectoryInfo object with a valid path to search for files.</param>
        private void GetFilesInDirectory(ref List<FileInfo> fileList, DirectoryInfo directoryToParse)
        {
            GetFilesInDirectory(ref fileList, directoryToParse, false);
        }

        /// <summary>
        /// Gets a list of files in a specified directory. No recursion is applied to any subdirectories.
        /// </summary>
        /// <param name="fileList">The List of files to populate.</param>
        /// <param name="directoryToParse">The directory to examine for files.</param>
        /// <param name="append">Indicates to continuing to attempt to add the files in a directory to the List.</param>
        /// <remarks>Duplicates are ignored.</remarks>
        private void GetFilesInDirectory(ref List<FileInfo> fileList, DirectoryInfo directoryToParse, bool append)
        {
            bool found = false;
            if(!append){
                fileList.Clear();
            }
            if (directoryToParse.Exists) {
                FileInfo[] descendants = directoryToParse.GetFiles();
                foreach (FileInfo descendantFile in descendants)
                {
                    foreach (FileInfo file in fileList)
                    {
                        if (file.Name.Trim().ToLower().Equals(descendantFile.Name.Trim().ToLower()))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        fileList.Add(descendantFile);
                    }
                    found = false;
                }
            }
        }

        private string GetFullPathToImagesInReportViewerApplet()
        {
            return GetFullPathToReportViewerApplet() + AppendBackslashToDirectory(IMAGES_DIRECTORY);
        }

        private string GetFullPathToReportViewerApplet()
        {
            return MapPath(CURRENT_DIRECTORY);
        }

        private Result CreateImagesDirectoryIfNotExist()
        {
            return ForceImagesDirectory();
        }

		/// <summary>
		/// Checks to make sure that the default export path is correct.
		/// </summary>
		/// <returns>True if the path is correct.</returns>
        private Result ForceReportExportDirectory()
        {
            Result oReturn = Result.Success;
            if (ExportDirectoryConfigured)
            {
                try
                {
                    string path = MapPath(AppendSlash(ServerApplication.ReportsConfig.Config.ReportFileExportPath, false), true);
                    if (Directory.Exists(path))
                    {
                        ReportExportDirectory = new DirectoryInfo(path);
                    }
                    else
                    {
                        throw new DirectoryNotFoundException(path);
                    }
                }
                catch (Exception err)
                {
                    oReturn = new Result(32043L, ResultSeverity.Error, err);
                }
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[34051L];
                oReturn = new Result(34051L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
            }
            return oReturn;
        }


        /// <summary>
        /// Forces the existence of the images directory in the applet directory.
        /// </summary>
		/// <remarks>Because these images can reside in an Intranet folder the user may not have permissions. These are wrapped into Result objects.
		///</remarks>
        private Result ForceImagesDirectory()
        {
            Result oReturn = Result.Success;
			string path = MapPath(CURRENT_DIRECTORY) + AppendBackslashToDirectory(IMAGES_DIRECTORY);
			if (!DoesDirectoryExist(path, false))
			{
				try
				{
					DirectoryInfo imageDirectory = Directory.CreateDirectory(MapPath(CURRENT_DIRECTORY) + AppendBackslashToDirectory(IMAGES_DIRECTORY));
					if (!DoesDirectoryExist(imageDirectory))
					{
						CurrentErrorMessage = ErrorMessages[32043L];
						oReturn = new Result(32043L, ResultSeverity.Warning, LoadLocalString(CurrentErrorMessage, imageDirectory.FullName));
					}
				}
				catch (IOException ioe)
				{
					oReturn = new Result(32030L, ResultSeverity.Warning, ioe);
				}
				catch (UnauthorizedAccessException uae)
				{
					oReturn = new Result(32025L, ResultSeverity.Warning, uae);
				}
				catch (Exception e)
				{
					oReturn = new Result(32041L, ResultSeverity.Warning, e);
				}
			}
			if (oReturn.IsSuccess)
			// Assigns ReportViewerApplet.TemporaryImagesDirectory imaged during successful construction.
			{
                _temporaryImagesDirectory = new DirectoryInfo(path);
			}
            return oReturn;
        }

        private bool IsPathCanonical(string path)
        {
            bool isCanon = false;
            if(!IsStringEmpty(path)){
                if (path.StartsWith("/"))
                {
                    isCanon = true;
                }
            }
            return isCanon;
        }

        /// <summary>
        /// The slash kind follows the first character: "/Reports" becomes "/Reports/" and "Reports"
        /// becomes "Reports\". With appendIfPresent a slash is added even when one is already
        /// there.
        /// </summary>
        private string AppendSlash(string path, bool appendIfPresent)
        {
            if (!IsStringEmpty(path))
            {
                char slashType;
                if (IsPathCanonical(path))
                {
                    slashType = '/';
                }
                else
                {
                    slashType = '\\';
                }
               
                if (!path.EndsWith(slashType.ToString(), StringComparison.InvariantCultureIgnoreCase) || appendIfPresent)
                {
                    path += slashType; // The ultimate safety check for slashes.
                }
            }
            return path;
        }

        public string AppendBackslashToDirectory(string pathToAppend)
        {
            return AppendSlash(pathToAppend, false);
        }

        /// <summary>
        /// Removes text from the last dot onward. "a.b.pdf" gives "a.b", a name without a dot is
        /// unchanged, and ".cfg" gives "".
        /// </summary>
        private string StripExtension(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName.Trim()))
            {
                string ext = string.Empty;
                bool dotFound = false;
                for (int i = fileName.Length - 1; i >= 0; i--)
                {
                    if (fileName[i].ToString() != ".")
                    {
                        ext = fileName[i].ToString() + ext;
                    }
                    else
                    {
                        ext = "." + ext;
                        dotFound = true;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(ext.Trim()))
                {
                    if (dotFound)
                    {
                        fileName = fileName.Substring(0, fileName.Length - ext.Length);
                    }
                }
            }
            return fileName;
        }

        /// <summary>
        /// Every listed image is attempted. Failures are only collected into a warning naming the
        /// files. The list itself is left as it was.
        /// </summary>
        private Result RemoveNewImages()
        {
            Result oReturn = Result.Success;
            List<FileInfo> failedDeletion = new List<FileInfo>();

            if (_imagesForHTMLReport.Count > 0)
            {
                foreach (FileInfo imageFileInfo in _imagesForHTMLReport)
                {
					try
					{
						imageFileInfo.Delete();
					}
					catch (Exception err)
					{
                        failedDeletion.Add(imageFileInfo);
						ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
					}
                }
            }

            if (failedDeletion.Count > 0)
            {
                CurrentErrorMessage = ErrorMessages[34056L];
                oReturn = new Result(34056L, ResultSeverity.Warning, LoadLocalString(CurrentErrorMessage ,ArrayToString(failedDeletion.ToArray(), ' ')));
            }

            return oReturn;
        }
        #endregion

        private Result ForceReportDirectory()
        {
            Result oReturn = Result.Success;
            try
            {
                // The directory is reassigned only when it is unset or has vanished. Otherwise the
                // cached one is reused.
                if (_reportsDirectory == null || !_reportsDirectory.Exists)
                {
                    AssignReportDirectory();
                }
            }
            catch (Exception err)
            {
                oReturn = new Result(32041L, ResultSeverity.Error, err);
            }
            return oReturn;
        }

        private void AssignReportDirectory()
        {
            AssignReportDirectory(false);
        }

        /// <summary>
        /// The images folder is set only when the reports directory exists. It is placed under the
        /// reports base path, or under the applet directory for HTML exports served from there.
        /// </summary>
        private void AssignReportDirectory(bool imagesInAppletDirectory)
        {
            _reportsDirectory = new DirectoryInfo(MapPath(ServerApplication.ReportsConfig.Config.DefaultBaseFilePath));
            if (_reportsDirectory != null && _reportsDirectory.Exists)
            {
                if (!imagesInAppletDirectory)
                {
                    _imagesDirectory = new DirectoryInfo(MapPath(ServerApplication.ReportsConfig.Config.DefaultBaseFilePath + AppendBackslashToDirectory(IMAGES_DIRECTORY)));
                }
                else
                {
                    _imagesDirectory = new DirectoryInfo(MapPath(CURRENT_DIRECTORY + AppendBackslashToDirectory(IMAGES_DIRECTORY)));
                }
            }
        }

        private void AssignReportDirectory(bool reportInAppletDirectory, bool imagesInAppletDirectory)
        {
            if (!reportInAppletDirectory)
            {
                AssignReportDirectory(imagesInAppletDirectory);
            }
            else
            {
                _reportsDirectory = new DirectoryInfo(MapPath(CURRENT_DIRECTORY));
                if (imagesInAppletDirectory)
                {
                    _imagesDirectory = new DirectoryInfo(MapPath(CURRENT_DIRECTORY + AppendBackslashToDirectory(IMAGES_DIRECTORY)));
                }
                else
                {
                    _imagesDirectory = new DirectoryInfo(MapPath(ServerApplication.ReportsConfig.Config.DefaultBaseFilePath + AppendBackslashToDirectory(IMAGES_DIRECTORY)));
                }
            }
        }

        private Result CopyReportFile()
        {
            Result oReturn = Result.Success;
            if (ReportFile != null && ReportFile.Exists)
            {
                try
                {
                    if (oReturn.IsSuccess)
                    {
                        // The copy overwrites an earlier .rpt of the same name in the applet
                        // directory.
                        File.Copy(ReportFile.FullName, GetFullPathToReportViewerApplet() + ReportFile.Name, true);
                    }
                    else
                    {
                        oReturn = Result.Success; // Ignore exception indicating file not found.
                    }
                }
                catch (Exception err)
                {
                    oReturn = new Result(32045L, ResultSeverity.FatalError, err);
                }
            }
            else if (_reportFile != null)
            {
                CurrentErrorMessage = ErrorMessages[32044L];
                oReturn = new Result(32044L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, ReportFile.Name));
            }
            else
            {
                CurrentErrorMessage = ErrorMessages[34061L];
                oReturn = new Result(34061L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage));
            }
            return oReturn;
        }

        /// <summary>
        /// Requires a leading dot, so ".JPG" gives JPEG while "jpg" gives Unknown.
        /// </summary>
        public static ImageType GetImageType(string extension)
        {
            ImageType imageType = ImageType.Unknown;
            if (!string.IsNullOrEmpty(extension.Trim()))
            {
                if (extension[0] == '.' && extension.Length > 1)
                {
                    extension = extension.Substring(1, extension.Length - 1);
                    switch (extension.Trim().ToUpper())
                    {
                        case "JPG":
                        case "JPEG":
                            imageType = ImageType.JPEG;
                            break;
                        case "GIF":
                            imageType = ImageType.Gif;
                            break;
                        case "BMP":
                            imageType = ImageType.Bitmap;
                            break;
                        case "PNG":
                            imageType = ImageType.PNG;
                            break;
                        default:
                            imageType = ImageType.Unknown;
                            break;
                    }
                }
            }
            return imageType;
        }

        public static string GetImageExtension(ImageType typeOfImage)
        {
            return GetImageExtension(typeOfImage, true);
        }

        /// <summary>
        /// For Unknown with prefixDot the result is ".".
        /// </summary>
        public static string GetImageExtension(ImageType typeOfImage, bool prefixDot)
        {
            string extension = string.Empty;

            switch (typeOfImage)
            {
                case ImageType.Bitmap:
                    extension = "bmp";
                    break;
                case ImageType.Gif:
                    extension = "gif";
                    break;
                case ImageType.JPEG:
                    extension = "jpg";
                    break;
                case ImageType.PNG:
                    extension = "png";
                    break;
                default:
                    break;
            }
            if (prefixDot)
            {
                extension = "." + extension;
            }

            return extension.Trim();
        }

        public static string GetKeywordReportExtension(KeywordReportOutput repOut, bool prefixDot)
        {
            switch (repOut)
            {
                case KeywordReportOutput.HTML:
                    return GetReportExtension(ReportFileType.HTML, prefixDot);
                case KeywordReportOutput.Text:
                    return GetReportExtension(ReportFileType.Text, prefixDot);
                case KeywordReportOutput.XML:
                    return GetReportExtension(ReportFileType.XML, prefixDot);
                case KeywordReportOutput.RTF:
                    return GetReportExtension(ReportFileType.RTF, prefixDot);
                default:
                    return GetReportExtension(ReportFileType.XML, prefixDot);
            }
        }

        public static string GetReportExtension(ReportFileType typeOfReport, bool prefixDot)
        {
            string extension = string.Empty;

            switch (typeOfReport)
            {
                case ReportFileType.CrystalReportDocument:
                    extension = "rpt";
                    break;
                case ReportFileType.HTML:
                    extension = "html";
                    break;
                case ReportFileType.HTM:
                    extension = "htm";
                    break;
                case ReportFileType.DHTML:
                    extension = "dhtml";
                    break;
                case ReportFileType.XML:
                    extension = "xml";
                    break;
                case ReportFileType.SHTML:
                    extension = "shtml";
                    break;
                case ReportFileType.Text:
                    extension = "txt";
                    break;
                case ReportFileType.RTF:
                    extension = "rtf";
                    break;
                default:
                    extension = "rpt";
                    break;
            }
            if (prefixDot)
            {
                extension = "." + extension;
            }

            return extension;
        }

        /// <summary>
        /// Text shorter than three characters, and names not in the enum such as "pdf", give
        /// CrystalReportDocument. ".htm" parses to HTM, ignoring case.
        /// </summary>
        public static ReportFileType GetReportFileType(string extension)
        {
            ReportFileType retType = ReportFileType.CrystalReportDocument;
            if (!string.IsNullOrEmpty(extension.Trim()) && extension.Length >= 3)
            {
                extension = extension.Trim();
                if (extension[0] == '.')
                {
                    extension = extension.Substring(1, extension.Length - 1);
                }
                try
                {
                    switch (extension.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "rpt":
                            retType = ReportFileType.CrystalReportDocument;
                            break;
                        case "txt":
                            retType = ReportFileType.Text;
                            break;
                        default:
                            retType = (ReportFileType)Enum.Parse(typeof(ReportFileType), extension, true);
                            break;
                    }
                }
                catch
                {
                    retType = ReportFileType.CrystalReportDocument;
                }
            }
            return retType;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only drops references. It deletes no files, because scanning on dispose is switched off
        /// by a constant.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _reportsDirectory = null;
                _temporaryImagesDirectory = null;
                _imagesDirectory = null;
                _reportFile = null;
                _generatedReportFile = null;
                _filesInImageDirectory = null;
                _imagesForHTMLReport = null;
                _businessComponent = null;
                _currentReportConfigurationElement = null;
                _keywordSetup = null;
                _transformedKeywordReportFile = null;

                if (ScanForCleanupOnDispose)
                {
                    ScanForCleanup();
                }
            }
        }

        ~ReportViewerApplet()
        {
            Dispose(true);
        }
        #endregion

        #region FILE AND PATH ACCESS MECHANISMS
        /// <summary>
        /// Decided only by a trailing separator after mapping. "Export\" is a directory, while
        /// "Export" counts as a file.
        /// </summary>
        private bool IsPathDirectory(string path)
        {
            bool isDir = false;
            if (!IsStringEmpty(path))
            {
                path = MapPath(path);
                isDir = (path.EndsWith("\\", StringComparison.InvariantCultureIgnoreCase) || path.EndsWith("/"));
            }
            return isDir;
        }

        private bool IsPathFile(string path)
        {
            return !IsPathDirectory(path);
        }

        private bool UserHasAccess(DirectoryInfo directoryToCheck)
        {
            return UserHasAccess(directoryToCheck, true);
        }

        private bool UserHasAccess(DirectoryInfo directoryToCheck, bool logFailedAccess)
        {
            return UserHasAccess(directoryToCheck.FullName, logFailedAccess);
        }

        private bool UserHasAccess(FileInfo fileToCheck)
        {
            return UserHasAccess(fileToCheck, true);
        }

        private bool UserHasAccess(FileInfo fileToCheck, bool logFailedAccess)
        {
            return UserHasAccess(fileToCheck.FullName, logFailedAccess);
        }

        private bool UserHasAccess(string path, bool logFailedAccess)
        {
            Result oResult;
            return UserHasAccess(path, logFailedAccess, out oResult, ResultSeverity.Success);
        }

        private bool UserHasAccess(string path, bool logFailedAccess, out Result res, ResultSeverity severity)
        {
            return UserHasAccess(path, false, logFailedAccess, out res, severity);
        }

        /// <summary>
        /// Determines whether Page Applets code has access to the specified directory.
        /// </summary>
        /// <param name="path">The path that the Page Applet should have access to.</param>
        /// <returns>True if the Applet has permissions to access the directory; otherwise, false. Returns false in cases of error.</returns>
        private bool UserHasAccess(string path, bool testForModification, bool logFailedAccess, out Result res, ResultSeverity severity)
        {
            bool hasAccess = true;
            StreamWriter writer = null;
            // The probe name carries the temporary prefix. If deleting it fails, a later scan of
            // that directory still removes it.
            string randomFileName = GenerateFileName(".txt");
            res = Result.Success;
            // The message text is fetched before anything fails, so every log entry below can
            // format it with the path and the exception message.
            CurrentErrorMessage = ErrorMessages[32045L];

            if (!IsStringEmpty(path))
            {
                FileIOPermission needsPermission = new FileIOPermission(FileIOPermissionAccess.AllAccess, path);

                try
                {
                    needsPermission.Assert();
                }
                catch (Exception err)
                {
                    if (logFailedAccess)
                    {
                        ServerApplication.LogEntry(ResultSeverity.Warning, LoadLocalString(CurrentErrorMessage, path, err.Message));
                    }
                    res = new Result(32045L, severity, err);
                    hasAccess = false;
                }
                finally
                {
                    if (hasAccess && testForModification)
                    {
                        try
                        {
                            if (!IsPathFile(path))
                            {
                                writer = new StreamWriter(MapPath(CombinePaths(path, randomFileName)), false);
                            }
                            else
                            {
                                writer = new StreamWriter(MapPath(path), false);
                            }
                        }
                        catch (Exception err)
                        {
                            // A failed write probe only sets the result. hasAccess stays true, so
                            // callers that need write access must also test the returned result.
                            res = new Result(32045L, severity, LoadLocalString(CurrentErrorMessage, path, err.Message));
                        }
                        finally
                        {
                            if (!IsNull(writer))
                            {
                                writer.Dispose();
                            }
                            writer = null;
                            // Existence is checked through MapPath. A rooted path is used
                            // unchanged and a relative one is resolved from the application root.
                            if (DoesFileExist(CombinePaths(path, randomFileName)))
                            {
                                try
                                {
                                    File.Delete(MapPath(CombinePaths(path, randomFileName)));
                                }
                                catch (Exception err)
                                {
                                    ServerApplication.LogEntry(ResultSeverity.Warning, LoadLocalString(CurrentErrorMessage, path, err.Message));
                                }
                            }
                        }
                    }
                }
            }
            return hasAccess; 
        }
        #endregion

        /// <summary>
        /// Checks for any items in the export location that are not supposed to be there.
        /// </summary>
        public Result ScanForCleanup(bool keywordReports)
        {
            DirectoryInfo rootWelririxDirectory = null;

            Result oReturn = MapRootWelririxDirectory(ReportViewerAppletDirectory, out rootWelririxDirectory);

            if (oReturn.IsSuccess && ExportDirectoryConfigured && UserHasAccess(ReportExportDirectory) && DirectoryIsParent(rootWelririxDirectory, ReportExportDirectory))
            {
                FileIOPermission rootWelririxDirectoryPermissions = new FileIOPermission(FileIOPermissionAccess.AllAccess, ReportExportDirectory.FullName);
                
                if (!keywordReports)
                {
                    return ScanForCleanup();
                }
                
                // Attempt to perform a HTML cleanup
                List<FileInfo> xmlCandidates = new List<FileInfo>();
                FileInfo[] exportDirectoryFiles;
                ReportFile reportFile;

                try
                {
                    exportDirectoryFiles = ReportExportDirectory.GetFiles(TemporaryFilePrefixSearchPattern);
                    foreach (FileInfo candidate in exportDirectoryFiles)
                    {
                        reportFile = AssociateReportFile(candidate);
                        if (reportFile.FileType == ReportFileType.XML)
                        {
                            xmlCandidates.Add(candidate);
                        }
                    }
                }
                catch (Exception e)
                {
                    oReturn = new Result(32045L, ResultSeverity.Error, e);
                }

                if(oReturn.IsSuccess)
                {
                    foreach (FileInfo removeFile in xmlCandidates)
                    {
                        FileInfo[] exportDirectoryHTMLFiles = ReportExportDirectory.GetFiles(TemporaryFilePrefixSearchPattern);
                        foreach (FileInfo currentHtmFile in exportDirectoryHTMLFiles)
                        {
                            ReportFile candidate = AssociateReportFile(currentHtmFile);
                            if (candidate.IsHTML)
                            {
                                // Remove the HTML file generated from the same XML report.
                                if(candidate.File.Name.Length >= removeFile.Name.Length && StringsMatch(removeFile.Name.Substring(0, removeFile.Name.Length - 5), candidate.File.Name.Substring(0, removeFile.Name.Length - 5)))
                                {
                                    try
                                    {
                                        currentHtmFile.Delete();
                                    }
                                    catch (Exception e)
                                    {
                                        ServerApplication.LogEntry(ResultSeverity.Warning, e.Message);
                                    }
                                }
                            }
                        }
							
                        try
                        {
                            removeFile.Delete();
                        }
                        catch (Exception e)
                        {
                            ServerApplication.LogEntry(ResultSeverity.Warning, e.Message);
                        }
                    }
                }
            }
			oReturn += ScanForCleanup();

            return oReturn;
        }

        /// <summary>
        /// Intent: Handle file deletion tasks different on a different directory or file
        /// than the application context in which it currently resides.
        /// </summary>
        /// <param name="directory">The directory from which to search for files. Should we using the MapPath() method from Page Applets.</param>
        /// <param name="mask">The file name mask to use for all the files in the supplied directory as configured to only contain
        /// the prefix indicator to be used for determining whether or not a fils is eligible for deletion.</param>
        /// <param name="extension">Compare the extension to a config value.</param>
        /// <param name="logExceptions">Specifies whether to log exceptions or trust Result output.</param>
        /// <returns>A Result object indicating the status of the operation.</returns>
        public Result ScanForCleanup(DirectoryInfo directory, string mask, string extension, bool logExceptions)
        {
            Result oReturn = Result.Success;
            FileInfo[] directoryFiles = null;
            List<FileInfo> filesMarkedForDeletion = new List<FileInfo>();
            bool extensionMissing = IsStringEmpty(extension);
            DirectoryInfo rootWelririxDirectory = null;

            oReturn = MapRootWelririxDirectory(ReportViewerAppletDirectory, out rootWelririxDirectory);

            // The gate tests whether the export directory lies under the application root,
            // whatever directory is passed in.
            if (oReturn.IsSuccess && !IsNull(directory) && !IsStringEmpty(mask) && UserHasAccess(directory) && directory.Exists && DirectoryIsParent(rootWelririxDirectory, ReportExportDirectory))
            {
                // Files named mask plus any extension are matched. A non-empty extension protects
                // files with that extension; all others are deleted.
                directoryFiles = directory.GetFiles(mask + ".*"); // Match the file name and keep in mind wild-cards have been included.
                foreach (FileInfo candidateFile in directoryFiles)
                {
                    if (!extensionMissing)
                    {
                        if (!candidateFile.Extension.Equals(extension, StringComparison.InvariantCultureIgnoreCase))
                        {
                            filesMarkedForDeletion.Add(candidateFile);
                        }
                    }
                    else
                    {
                        filesMarkedForDeletion.Add(candidateFile);
                    }
                }
                foreach (FileInfo problemFile in filesMarkedForDeletion)
                {
                    try
                    {
                        problemFile.Delete();
                    }
                    catch (Exception err)
                    {
                        oReturn += new Result(32041L, ResultSeverity.Error, err);
                        
                        if (logExceptions)
                        {
                            ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
                        }
                    }
                }
            }
            return oReturn;
        }

        /// <summary>
        /// Checks for orphans in the reporting directory during forced cleanup.
        /// </summary>
        public Result ScanForCleanup()
        {
            Result oReturn = Result.Success;
            DirectoryInfo rootWelririxDirectory;
            FileInfo[] reportViewerAppletFiles = null;
            FileInfo[] reportExportFiles = null;
            bool isExportDirectory = false;

            SuppressExportDirectoryException = true; // Needs to be used here BECAUSE ReportExportDirectory is used later on directly.

            oReturn += MapRootWelririxDirectory(ReportViewerAppletDirectory, out rootWelririxDirectory);

            if (oReturn.IsSuccess)
            {
                try
                {
                    // With the exception suppressed, a missing export directory reads as null.
                    // DirectoryIsParent treats null as not a parent, so only the export half of
                    // the scan is skipped.
                    isExportDirectory = DirectoryIsParent(rootWelririxDirectory, ReportExportDirectory);

                    // Both scans look for a pattern match for deletion.
                    oReturn += ScanDirectory(ReportViewerAppletDirectory, TemporaryFilePrefixSearchPattern, out reportViewerAppletFiles);
                    if (oReturn.IsSuccess)
                    {
                        if (isExportDirectory && ReportExportDirectory.Exists)
                        {
                            oReturn += ScanDirectory(ReportExportDirectory, TemporaryFilePrefixSearchPattern, out reportExportFiles);
                        }

                        // In both cases above, only proceed with the delete task if the scans worked.
                        if (oReturn.IsSuccess)
                        {
                            if (!IsNull(reportViewerAppletFiles))
                            {
                                // The applet directory is cleaned first. If that deletion fails,
                                // the export files wait for a later scan.
                                oReturn += DeleteFiles(false, AssociateReportFile(reportViewerAppletFiles).ToArray());
                            }
                            if (!IsNull(reportExportFiles) && oReturn.IsSuccess)
                            {
                                // Do not allow any cleanup if the export directory is not below the application root.
                                if (isExportDirectory)
                                {
                                    oReturn += DeleteFiles(false, AssociateReportFile(reportExportFiles).ToArray());
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    oReturn = new Result(32045L, ResultSeverity.Error, err);
                }
            }
            return oReturn;
        }

        /// <summary>
        /// FileInfo resolves a relative name against the process working directory, not the
        /// application root.
        /// </summary>
        private Result DeleteFile(string pathAndFile)
        {
            Result oReturn = Result.Success;
            if (!IsStringEmpty(pathAndFile))
            {
                try
                {
                    oReturn = DeleteFile(new FileInfo(pathAndFile));
                }
                catch (Exception err)
                {
                    oReturn = new Result(32041L, ResultSeverity.Error, err);
                }
            }
            return oReturn;
        }
        
        /// <summary>
        /// Deletes a specified file. Scans a  FileInfo object for existence and makes sure user has proper permissions.
        /// Logs exceptions and allows processing to continue. Returns Result object indicating status of action.
        /// </summary>
        /// <param name="file">FileInfo object identifying the file to delete.</param>
        /// <returns>A Result object reflecting success or failure of the operation.</returns>
        private Result DeleteFile(FileInfo file)
        {
            Result oReturn = Result.Success;
            // The access check runs first. A file that does not exist gives Success.
            if (UserHasAccess(file) && !IsNull(file) && file.Exists)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception err)
                {
                    oReturn += new Result(32041L, ResultSeverity.Error, err);
                    ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
                }
            }
            return oReturn;
        }

        private ReportFile AssociateReportFile(FileInfo file)
        {
            return new ReportFile(GetReportFileType(file.Extension), file);
        }

        private List<ReportFile> AssociateReportFile(params FileInfo[] files)
        { 
            List<ReportFile> reportFiles = new List<ReportFile>();
            foreach(FileInfo file in files)
            {
                reportFiles.Add(AssociateReportFile(file));
            }
            return reportFiles;
        }

        /// <summary>
        /// Encapsulates a means through which to delete a multitude of files.
        /// </summary>
        /// <param name="returnOnFirstError">Terminates delete tasks when the first file does not delete.</param>
        /// <param name="filesToDelete">The list of pre-checked files to delete.</param>
        /// <returns>A Result object indicating the status of the operation.</returns>
        private Result DeleteFiles(bool returnOnFirstError, params ReportFile[] filesToDelete)
        {
            Result oReturn = Result.Success;
            foreach (ReportFile deletable in filesToDelete)
            {
                if (UserHasAccess(deletable.File))
                {
                    try
                    {
                        // For embedded Crystal reports each file is also treated as an HTML
                        // report. Its images are removed from the applet and export image folders.
                        if (ReportTypeIsCrystalEmbedded)
                        {
                            oReturn += DeleteCrystalReportHtmlFile(deletable.File, TemporaryImagesDirectory, new DirectoryInfo(CombinePaths(ReportExportDirectory.FullName, IMAGES_DIRECTORY)));
                        }
                        if(deletable.File.Exists)
                        {
                            try
                            {
                                deletable.File.Delete();
                            }
                            catch (Exception err)
                            {
                                ServerApplication.LogEntry(ResultSeverity.Error, err.Message);
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        oReturn += new Result(32030L, ResultSeverity.Error, err);
                        if (returnOnFirstError)
                        {
                            return oReturn;
                        }
                    }
                }
            }
            return oReturn;
        }

        /// <summary>
        /// Scans a specified directory for any files that match a specific search pattern. Does
        /// not scan sub directories even if configured. Search pattern parameter can be null.
        /// </summary>
        /// <param name="directory">The DirectoryInfo object representing the directory to scan. Must exist and have accessible permissions.</param>
        /// <param name="searchPattern">The search pattern object upon which to Match files. This can have a wildcard suffix after a prefix.</param>
        /// <param name="files">An output parameter that will contain any matched files in a directory that match the given pattern.</param>
        /// <returns>A Result object reflecting success or failure of the operation.</returns>
        private Result ScanDirectory(DirectoryInfo directory, string searchPattern, out FileInfo[] files)
        {
            Result oReturn = Result.Success;
            files = null;
            if (!IsNull(directory) && directory.Exists && UserHasAccess(directory))
            {
                try
                {
                    if (!IsStringEmpty(searchPattern))
                    {
                        files = directory.GetFiles(searchPattern);
                    }
                    else
                    {
                        files = directory.GetFiles();
                    }
                }
                catch (Exception err)
                {
                    oReturn = new Result(32030L, ResultSeverity.Error, err);
                }
            }
            return oReturn;
        }

        /// <summary>
        /// Deletes a Crystal Report in HTML format that has been temporarily generated for the purpose of Reporting.
        /// </summary>
        /// <param name="reportFile">The HTML report file to delete.</param>
        /// <param name="imagesDirectory">The directory that holds specific images used in the image file to delete.</param>
        /// <returns>A Result object indicating success or failure of the operation.</returns>
        private Result DeleteCrystalReportHtmlFile(FileInfo reportFile, params DirectoryInfo[] imagesDirectory)
        {
            Result oReturn = Result.Success;
            if (ReportTypeIsCrystalEmbedded)
            {
                CrystalReportDocument oDoc = new CrystalReportDocument();
                List<DirectoryInfo> onlyRealDirectories = new List<DirectoryInfo>();
                oDoc.ReportFile = reportFile;
                
                // Null and not exists both cause problems.
                foreach (DirectoryInfo directory in imagesDirectory)
                {
                    if (directory != null && directory.Exists)
                    {
                        onlyRealDirectories.Add(directory);
                    }
                }
                foreach (DirectoryInfo location in onlyRealDirectories)
                {
                    oDoc.DirectoryToImages = location;
                    oDoc.DeleteImages();
                }
                
                oReturn = oDoc.DeleteReportFile();
                
                oDoc.Dispose();
                onlyRealDirectories.Clear();
                oDoc = null;
            }
            return oReturn;
        }
        #endregion

        #region ERROR HANDLING

        /// <summary>
        /// Maps each result code to the key of its localized message. Every code looked up through
        /// ErrorMessages must be listed here, or the lookup throws KeyNotFoundException.
        /// </summary>
        private void LoadErrorCodes()
        {
            _errorCodes.Clear();
            _errorCodes.Add(32025L, "ReportAccessDenied");
            _errorCodes.Add(32048L, "UrlWarningMessage");
            _errorCodes.Add(34050L, "EmailAttachmentFileDoesNotExist");
            _errorCodes.Add(32027L, "ReportNotSupported");
            _errorCodes.Add(32049L, "StateValueMissingOrNull");
            _errorCodes.Add(32043L, "DirectoryNotFound");
            _errorCodes.Add(34051L, "ExportPathNotFound");
            _errorCodes.Add(32044L, "FileNotFoundFilename");
            _errorCodes.Add(32042L, "SmtpNotConfigured");
            _errorCodes.Add(32030L, "FileLoadError");
            _errorCodes.Add(32041L, "GeneralException");
            _errorCodes.Add(32039L, "LoadSaveReportException");
            _errorCodes.Add(32033L, "ParameterValueWrongType");
            _errorCodes.Add(32028L, "UrlParameterEncodingFaile");
            _errorCodes.Add(32046L, "InvalidUrl");
            _errorCodes.Add(32047L, "UrlExceedsMaximumLengthForIE");
            _errorCodes.Add(32034L, "OptionValueMissing");
            _errorCodes.Add(34052L, "MicrosoftWordError");
            _errorCodes.Add(34053L, "CrystalReportsNotSupported");
            _errorCodes.Add(32026L, "UnknownReportType");
            _errorCodes.Add(34054L, "FileNotFoundNoFilename");
            _errorCodes.Add(34055L, "ReportExportDirectoryNotFound");
            _errorCodes.Add(34056L, "CouldNotDeleteFile");
            _errorCodes.Add(34057L, "FailedLaunchEmailApplet");
            _errorCodes.Add(34060L, "ProviderError_OleDb");
            _errorCodes.Add(34058L, "ProviderError_Oracle");
            _errorCodes.Add(34059L, "ProviderError_SqlServer");
            _errorCodes.Add(32029L, "ParameterValueMissing");
            _errorCodes.Add(34061L, "UnableToCopyFileToAppletDirectory");
            _errorCodes.Add(34064L, "UrlParameterEncodingFailedUserDefined");
            _errorCodes.Add(34067L, "CrystalException_CouldNotDeleteImages");
            _errorCodes.Add(34068L, "CrystalException_CouldNotDeleteReportFile");
            _errorCodes.Add(34069L, "FailedMonikerParse");
            _errorCodes.Add(34070L, "UnableToLoadComponentID");
            _errorCodes.Add(34071L, "InforReportingUrlInvalid");
            _errorCodes.Add(34072L, "InvalidFileName");
            _errorCodes.Add(34074L, "KeywordReportFailedComponentOutput");
            _errorCodes.Add(32045L, "AccessDenied");
            _errorCodes.Add(32036L, "NullComponent");
            _errorCodes.Add(34065L, "InvalidFilePath");
            _errorCodes.Add(34066L, "InvalidDirectoryPath");
            _errorCodes.Add(long.MaxValue, "FileNotFoundNoFilename");
        }
        #endregion

        #region PRIVATE UTILITIES

        private bool IsReportConfigurationLoaded()
        {
            return ForceReportConfiguration().IsSuccess;
        }

        /// <summary>
        /// Determines eligibility for automatic cleanup of the temporarily generated HTML report and image files.
        /// </summary>
        /// <returns>True if eligible for cleanup; otherwise, false.</returns>
        private bool CanPerformTemporaryFileCleanup()
        {
            return !StateValueIsNull(UniquePhysicalFilePathKey) && AppletReadyToCleanup;
        }

        #region FILE SYSTEM QUERIES
        /// <summary>
        /// Generates a FileInfo object based on a supplied file path.
        /// </summary>
        /// <param name="pathAndFile">The path and file name to create a FileInfo object for.</param>
        /// <returns>A new FileInfo object populated with computed system file properities if valid values are supplied.</returns>
        /// <exception cref="ResultException">If an argument exception occurs it is wrapped and thrown as a ResultException.</exception>
        private FileInfo GenerateFileInfo(string pathAndFile)
        {
            FileInfo fileObj = null;
            try
            {
                fileObj = new FileInfo(pathAndFile);
            }
            catch (Exception err)
			{
				ServerApplication.LogEntry(err.Message);
				CurrentErrorMessage = ErrorMessages[34065L];
                throw new ResultException(new Result(34065L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, err.Message)));
            }
            return fileObj;
        }

        /// <summary>
        /// Generates a new FileInfo object based on a supplied file that may or may not need context mapping information.
        /// </summary>
        /// <param name="pathAndFile">The path and file name to turn into a FileInfo object.</param>
        /// <param name="mapIt">Indicates whether to attempt path normalization and mapping as related to the Application.</param>
        /// <param name="fromRoot">Indicates whether the path is relative to the application root.</param>
        /// <returns>A mapped and normalized instance of FileInfo.</returns>
        /// <exception cref="ResultException">If an argument exception occurs it is wrapped and thrown as a ResultException.</exception>
        private FileInfo GenerateFileInfo(string pathAndFile, bool mapIt, bool fromRoot)
        {
            if (!mapIt)
            {
                return GenerateFileInfo(pathAndFile);
            }
            FileInfo fileObj = null;
            try
            {
                fileObj = new FileInfo(MapPath(pathAndFile, fromRoot));
            }
            catch (Exception err)
			{
				ServerApplication.LogEntry(err.Message);
				CurrentErrorMessage = ErrorMessages[34065L];
				throw new ResultException(new Result(34065L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, err.Message)));
            }
            return fileObj;
        }

        /// <summary>
        /// Generates a FileInfo object based on a directory and file name.
        /// </summary>
        /// <param name="directory">The DirectoryInfo object for grabbing the directory path for a new FileInfo Object.</param>
        /// <param name="fileName">The file name itself for the FileInfo object.</param>
        /// <returns>A FileInfo object representing a file indicated by the supplied file name and DirectoryInfo (as the path).</returns>
        /// <exception cref="ResultException">If an argument exception occurs it is wrapped and thrown as a ResultException.</exception>
        private FileInfo GenerateFileInfo(DirectoryInfo directory, string fileName)
        {
            return GenerateFileInfo(Path.Combine(directory.FullName, fileName));
        }

        /// <summary>
        /// Generates a DirectoryInfo object based on a supplied directory path.
        /// </summary>
        /// <param name="path">The path to enumerate the directories in the object.</param>
        /// <returns>A new DirectoryInfo object populated with computed system file properities if valid values are supplied.</returns>
        /// <exception cref="ResultException">If an argument exception occurs it is wrapped and thrown as a ResultException.</exception>
        private DirectoryInfo GenerateDirectoryInfo(string path)
        {
            DirectoryInfo directoryObj = null;
            try
            {
                directoryObj = new DirectoryInfo(path);
            }
            catch (Exception err)
			{
				ServerApplication.LogEntry(err.Message);
				CurrentErrorMessage = ErrorMessages[34066L];
				throw new ResultException(new Result(34066L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, err.Message)));
            }
            return directoryObj;
        }

        /// <summary>
        /// Generates a new DirectoryInfo object based on a supplied path that might require virtual mapping information.
        /// </summary>
        /// <param name="path">The path to turn into a DirectoryInfo object.</param>
        /// <param name="mapIt">Indicates whether to attempt path normalization and mapping as related to the Application.</param>
        /// <param name="fromRoot">Indicates whether the path is relative to the application root.</param>
        /// <returns>A mapped and normalized instance of DirectoryInfo.</returns>
        /// <exception cref="ResultException">If an argument exception occurs it is wrapped and thrown as a ResultException.</exception>
        private DirectoryInfo GenerateDirectoryInfo(string path, bool mapIt, bool fromRoot)
        {
            if (!mapIt)
            {
                return GenerateDirectoryInfo(path);
            }
            DirectoryInfo directoryObj = null;
            try
            {
                directoryObj = new DirectoryInfo(MapPath(path, fromRoot));
            }
            catch (Exception err)
			{
				ServerApplication.LogEntry(err.Message);
				CurrentErrorMessage = ErrorMessages[34066L];
				throw new ResultException(new Result(34066L, ResultSeverity.Error, LoadLocalString(CurrentErrorMessage, err.Message)));
            }
            return directoryObj;
        }


        /// <summary>
        /// Determines whether or not a supplied key currently contains a value stored in session state. Wrapper for certain operations.
        /// </summary>
        /// <param name="key">The key for the state value to check for corresponding non-null value.</param>
        /// <returns>True if the state value is null.</returns>
        private bool StateValueIsNull(string key)
        {
            return (GetStateValue(key) == null);
        }

        private bool SessionValueIsNull(string key)
        {
            return Page.Session[key] == null;

        }

        private bool SessionValueIsNull(int index)
        {
            return Page.Session[index] == null;
        }
        #endregion
        #endregion
    }
}
