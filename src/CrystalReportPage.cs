/*
 * Serves a Crystal Reports document kept in ASP.NET session state, either through the in-page
 * viewer or as a Word, PDF or HTML export written straight to the response. On a first request
 * Page_Load reads a ReportInfo from session and calls InitializeReportDocument, which opens the
 * document, binds ad-hoc data, fills missing parameters and logs on to the database, subreports
 * included. It then stores the document under the ReportInfo's key and passes it to RenderReport
 * and the viewer. On postbacks OnInit reattaches the stored document, and RaisePostBackEvent
 * copies the viewer's parameter values back into it and renders again. The session key travels
 * between requests as the page's whole view state.
 */
namespace Welririx.Core.ReportViewer
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Web;
	using Welririx.Core.ReportViewer;
	using CrystalDecisions.CrystalReports.Engine;
	using Welririx.UI.Web.Controls;
	using System.IO;

	/// <summary>
	/// Summary description for CrystalReportPage.
	/// </summary>
	[System.Obsolete("THIS PAGE IS DEPRECATED.  CRYSTAL REPORTS ARE NOW SHOWN IN THE NON-WELRIRIX ASPX PAGE: \"CrystalReportStandalonePage.aspx\"")]
	public class CrystalReportPage : Page
	{
		protected NavigationBar NavigationBar1;
		protected CrystalDecisions.Web.CrystalReportViewer CrystalReportViewer1;
		protected global::System.Web.UI.WebControls.Panel Panel1;
		protected CrystalDecisions.Web.CrystalReportViewer CrystalViewer;


		private void Page_Load(object sender, System.EventArgs e)
		{
			
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Subscribes Page_Load before base.OnInit raises the Init event, so the handler is in
		/// place for the Load stage.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
	

	/// <summary>
	/// The new ASPX page replaces the Welririx class-based page above.
	/// The new pages sets up all its requirements not in the Page_Load
	/// but rather within the Form Designer code, which is executed in
	/// a later lifecycle event stage i.e. OnInit.  Doing this ensures
	/// that all the super classes are initialized and can then be
	/// references properly within this respective child class.
	/// </summary>
	public class CrystalReportStandalonePage : System.Web.UI.Page
	{
		#region - - - - - PRIVATE MEMBER VARIABLES - - - - - - - - - - -

		/// <summary>
		/// One helper instance per request; it is used for HTML export, directory checks and
		/// localized message lookup through Applet.
		/// </summary>
		private ReportViewerApplet _reportViewer = new ReportViewerApplet();
		/// <summary>
		/// RenderReport sets this to false for every output type except Crystal, where the document
		/// is left for the viewer to display.
		/// </summary>
		private bool _isCrystalReport = true;
		private const bool WARN_USER_ON_PARAMETER_ERRORS = false;
		private const bool CONTINUE_ON_PARAMETER_ERRORS = true;
		private bool _needToCleanup = false;
		/// <summary>
		/// Session key whose value marks the current report as ad-hoc; InitializeReportDocument
		/// treats a missing entry as false and passes a present value to Convert.ToBoolean.
		/// </summary>
		private string _isAdhocReportKey = "ISADHOCREPORT";
		private string _currentErrorMessage = string.Empty;
		/// <summary>
		/// Set to true by each catch block in Page_Load.
		/// </summary>
		private bool _exceptionCleanup = false;
		private bool _hasFailedParameter = false;
		/// <summary>
		/// Session key of the current document; it is null until read from ReportInfo or restored
		/// by LoadViewState.
		/// </summary>
		private string _reportDocumentSessionId = null;
		/// <summary>
		/// Maps result codes to resource key names; it is filled on first use through
		/// ErrorMessages.
		/// </summary>
		private Dictionary<long, string> _errorCodes = new Dictionary<long, string>();
		private List<string> _failedParams = null;
		/// <summary>
		/// Filename used in the Content-Disposition header when WriteToBrowser gets none.
		/// </summary>
		private const string DEFAULTHTMLFILE = "exportedreport.html";
		/// <summary>
		/// Relative path, resolved to a physical directory through _reportViewer.MapPath.
		/// </summary>
		private const string HTMLOUTPUTIMAGEDIRECTORY = "images/";

		#endregion - - - - - PRIVATE MEMBER VARIABLES - - - - - - - - - - -

        #region - - - - - PRIVATE INSTANCE PROPERTIES - - - - - - - - - - -
        /// <summary>
        /// Loads the table lazily whenever it is empty; LoadErrorCodes clears before refilling, so
        /// a reload never adds duplicates. Looking up a code that is not in the table throws
        /// KeyNotFoundException from the dictionary indexer.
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

		/// <summary>
		/// Holds the resource key name of the last error, not the localized text; LoadLocalString
		/// turns the key into the message.
		/// </summary>
		private string CurrentErrorMessage
		{
			get { return _currentErrorMessage; }
			set { _currentErrorMessage = value; }
		}

		private ReportViewerApplet Applet
		{
			get { return this._reportViewer; }
		}

		private bool CleanupOnException
		{
			get { return this._exceptionCleanup; }
			set { this._exceptionCleanup = value; }
		}


		/// <summary>
		/// Creates the list on first read, so assigning null only means the next read returns a
		/// fresh empty list.
		/// </summary>
		private List<string> FailedReportParameters
		{
			get 
			{ 
				if( _failedParams == null)
				{
					_failedParams = new List<string>();
				}
				return _failedParams;
			}
			set { _failedParams = value; }
		}

		private bool WarnUserOnReportParameterErrors
		{
			// Returns the compile-time constant, here false.
			get{ return WARN_USER_ON_PARAMETER_ERRORS; }
		}

		private bool ContinueOnReportParameterErrors
		{
            // Returns the compile-time constant, here true.
            get { return CONTINUE_ON_PARAMETER_ERRORS; }
		}
		#endregion - - - - - PRIVATE INSTANCE PROPERTIES - - - - - - - - - - -

		#region - - - - - OVERRIDE METHODS - - - - - -

		/// <summary>
		/// new method used to trap 'Print' event by the report viewer object
		/// </summary>
		/// <param name="sourceControl"></param>
		/// <param name="eventArgument"></param>
		protected override void RaisePostBackEvent(System.Web.UI.IPostBackEventHandler sourceControl, string eventArgument)
		{		
			// Lets the base class dispatch the postback first. Only when the source control's
			// exact type is CrystalReportViewer does it resync and re-render the document; GetType
			// equality does not match subclasses.
			CrystalReportDocument crdoc = null;
			try 
			{
				try
				{
					base.RaisePostBackEvent(sourceControl, eventArgument);
				}
				catch(System.Threading.ThreadAbortException)
				{
					
					//Ignore this exception as this is a clean exception within .net
					//that occurs with a Response.Redirect or Response.Close or what.
				}
				finally
				{
					if(sourceControl.GetType() == typeof(CrystalDecisions.Web.CrystalReportViewer))
					{
						// A document missing from session under the key is rebuilt from ReportInfo
						// by LoadCrystalReport.
						if(Session[_reportDocumentSessionId] == null)
						{
							this.LoadCrystalReport();
						}

						// If the rebuild failed, LoadCrystalReport removed the key and this cast
						// yields null. The next member access then throws, and the outer catch
						// wraps the exception.
						crdoc = (CrystalReportDocument) Session[_reportDocumentSessionId];

						//update any parameter values passed from the Crystal Report Viewer
						CrystalDecisions.Web.CrystalReportViewerBase crb = (CrystalDecisions.Web.CrystalReportViewerBase) sourceControl; //CR 6656

						// Each parameter is copied on its own, so a name the viewer has no entry
						// for, or a value the document rejects, is skipped without stopping the
						// rest.
						foreach(ParameterFieldDefinition baseParam in crdoc.DataDefinition.ParameterFields)
						{
							try
							{
								string key = baseParam.ParameterFieldName;
								crdoc.SetParameterValue(key, crb.ParameterFieldInfo[key].CurrentValues);
							}
							catch(System.Exception)
							{
								
							}
						}

						// Uses the output type stored in session; for Crystal output nothing is
						// written here and the viewer shows the updated session copy.
						RenderReport(crdoc);
					}
				}
			}
			catch(System.Exception ex)
			{
				// Any failure in the block is wrapped with code 32041, which LoadErrorCodes maps
				// to "GeneralException", at SEVERE severity.
				throw new ResultException( new Result(32041L, ResultSeverity.SEVERE, ex ));
			}
			finally
			{
				crdoc = null;
			}
		}

		

		
		
		/// <summary>
		/// This method validates that the report parameters are valid prior to report export
		/// Report parameters are not validated for HTML output; the null values are handled by
		/// setting the display control to false.
		/// </summary>
		/// <param name="crDoc"></param>
		/// <returns></returns>
		private bool ReportParametersValid(CrystalReportDocument crDoc)
		{
			// Starts false, so a null document or a document with no parameters counts as invalid.
			// A parameter passes if it has at least one current value or a formula name, and the
			// first one with neither is logged and ends the scan with false. Example: A has one
			// value and B has none; A sets the result to true, then B resets it to false and
			// breaks out of the loop.
			bool valid = false;
			if (crDoc != null)
			{
				string parameterName = string.Empty;

				foreach (CrystalDecisions.CrystalReports.Engine.ParameterFieldDefinition crystalReportParam in crDoc.DataDefinition.ParameterFields)
				{
					parameterName = crystalReportParam.ParameterFieldName;
					if (crystalReportParam.CurrentValues.Count > 0 || !string.IsNullOrEmpty(crystalReportParam.FormulaName))
					{
						valid = true;
					}
					else
					{
						valid = false;
						ServerApplication.LogEntry(ResultSeverity.WARNING, string.Format("Attempt to export report failed.  Param value {0} was not set", parameterName));
						break;
					}
				}			
			}
			return valid;
		}

		private bool ReportHasParameters(CrystalReportDocument crDoc)
		{
			// A null document reports no parameters rather than throwing.
			bool hasParams = false;
			if (crDoc != null)
			{
				hasParams = crDoc.DataDefinition.ParameterFields.Count > 0;
			}
			return hasParams;
		}



		#endregion - - - - - OVERRIDE METHODS - - - - - -


		#region - - - - - PRIVATE HELPER METHODS - - - - - - - - - - - -

		/// <summary>
		/// This method renders the report regardless of type: HTML,PDF, or Crystal
		/// </summary>
		/// <param name="oReport">CrystalReportDocument object to be exported</param>
		private void RenderReport(CrystalReportDocument oReport)
		{
			// Export the report based on what the output user selected before
			// viewing.
			Result oResult = Result.Success;
			// The session value is converted to a string and mapped to a ReportOutput by
			// ReportViewerApplet.GetReportType.
			ConfigurationNew.Derived.Reports.ReportOutput reportOutput = ReportViewerApplet.GetReportType(Converter.CastToString(this.Page.Session[ReportViewerApplet.SessionVariable_ReportOutput]));

			switch (reportOutput)
			{
				case ConfigurationNew.Derived.Reports.ReportOutput.Word:
					this._isCrystalReport = false;
					// Word and PDF are streamed into the current response under the name
					// "ExportedReport"; the false argument asks for inline display rather than an
					// attachment.
					oReport.ExportToHttpResponse(CrystalDecisions.Shared.ExportFormatType.WordForWindows, HttpContext.Current.Response, false, "ExportedReport");
					break;
				case ConfigurationNew.Derived.Reports.ReportOutput.PDF:
					_isCrystalReport = false;
					oReport.ExportToHttpResponse(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, HttpContext.Current.Response, false, "ExportedReport");
					break;
				case ConfigurationNew.Derived.Reports.ReportOutput.HTML:
					_isCrystalReport = false;
					// The export is directed to the applet directory; the generated file is then
					// read back and sent through WriteToBrowser, which clears and closes the
					// response.
					_reportViewer.CopyToAppletDirectory = false;
					oResult = this._reportViewer.ExportFileHTML(oReport, _reportViewer.ReportViewerAppletDirectory);
					if (oResult.IsSuccess)
					{
						using (StreamReader sr = new StreamReader(_reportViewer.GeneratedReportFile.FullName))
						{
							WriteToBrowser(sr.ReadToEnd());
						}
					}
					else
					{
						// A failed HTML export is thrown as a ResultException carrying the
						// export's own Result.
						throw new ResultException(oResult);
					}
					break;
                // For Crystal output nothing is written; the caller binds the session document to
                // the viewer.
                case ConfigurationNew.Derived.Reports.ReportOutput.Crystal:
                    break;
				// Unrecognised output types write nothing and are marked as not Crystal.
				default:
					_isCrystalReport = false;
					break;
			}
		}

		

		private Result LoadCrystalReport()
		{
			// Repeats the first-request steps of Page_Load, but it neither disposes a previous
			// document nor renders. When session holds no ReportInfo it returns success and leaves
			// the key and session untouched.
			Result oResult = Result.Success;
			

			//get the ASPX-level session ReportInfo object - these are serialized into the page by the applet
			CrystalReportDocument oReport;
			ReportInfo info = (ReportInfo)Session[Welririx.UI.Web.SessionConstants.ReportInfo];
			if (info != null)
			{
				_reportDocumentSessionId = info.ReportDocumentSessionId;
				oResult = this.InitializeReportDocument(info, out oReport);
				if (oResult.IsSuccess)
				{
					Session[_reportDocumentSessionId] = oReport;
					m_lbError.Visible = false;
				}
				else
				{
					// On failure the key is removed so that a later request finds no half-built
					// document and rebuilds it.
					Session.Remove(_reportDocumentSessionId);
					m_lbError.Text = oResult.Description;
				}
			}
			return oResult;
		}

		private void WriteToBrowser(string toWrite)
		{
			// Falls back to DEFAULTHTMLFILE, because the empty filename is replaced in the
			// two-argument overload.
			this.WriteToBrowser(toWrite, string.Empty);
		}

		private void WriteToBrowser(string toWrite, string filename)
		{
			// Content that is empty after trimming writes nothing and leaves the response as it
			// was.
			if(!String.IsNullOrEmpty(toWrite.Trim()))
			{
				if(String.IsNullOrEmpty(filename.Trim()))
				{
					filename = DEFAULTHTMLFILE;
				}
				// Write the html to the browser for viewing
				this.Response.Clear();
				// Clearing the headers drops any content type or disposition set earlier, so the
				// browser receives only the HTML headers below.
				this.Response.ClearHeaders();
				this.Response.AddHeader("Content-Disposition", "inline;filename=" + filename);
				this.Response.ContentType="text/html";
				this.Response.Write(toWrite.Trim());
				this.Response.Flush();
				// Close ends the connection after the flush, so nothing the page renders later
				// reaches the client.
				this.Response.Close();
			}
			
		}

		

		private bool DoesHTMLImagesDirectoryExist()
		{
			// Delegates to the applet helper with the relative images path.
			return _reportViewer.DoesDirectoryExist(HTMLOUTPUTIMAGEDIRECTORY);
		}

		private Result MakeHTMLImagesDirectory()
		{
			Result oResult = Result.Success;
			try
			{
				// CreateDirectory succeeds when the directory already exists; any exception
				// becomes a 32041 result instead of propagating.
				System.IO.Directory.CreateDirectory(_reportViewer.MapPath(HTMLOUTPUTIMAGEDIRECTORY));
			}
			catch (System.Exception ex)
			{
				oResult = new Result(32041L, ResultSeverity.SEVERE, ex);
			}
			return oResult;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
            try
            {
                // The viewer properties are looked up by reflection, so a viewer type that lacks
                // either property is skipped: GetProperty returns null and nothing is set.
                Type cvType = typeof(CrystalDecisions.Web.CrystalReportViewer);

                // Hide the Group Tree.
                System.Reflection.PropertyInfo displayGroupTreeProperty = cvType.GetProperty("DisplayGroupTree");
                if (displayGroupTreeProperty != null)
                    displayGroupTreeProperty.SetValue(m_cvCrystalViewer, false, null);

                // Hide the Tool Panel.
                System.Reflection.PropertyInfo toolPanelViewProperty = cvType.GetProperty("ToolPanelView");
                if (toolPanelViewProperty != null)
                    toolPanelViewProperty.SetValue(m_cvCrystalViewer, null, null);

                // Check for errors while loading the report.
                bool boolNoErrors = true;

                // Only the first request builds the document; on postbacks OnInit reattaches the
                // stored document and RaisePostBackEvent re-renders it.
                if (!IsPostBack)
                {
                    // get the ASPX-level session ReportInfo object - these are serialized into the page by the applet
                    ReportInfo info = (ReportInfo)Session[Welririx.UI.Web.SessionConstants.ReportInfo];
                    if (info != null)
                    {
                        _reportDocumentSessionId = info.ReportDocumentSessionId;
                        CrystalReportDocument oReport;
                        // The new document is built before the old one is disposed, so both exist
                        // briefly under the same key.
                        Result oResult = this.InitializeReportDocument(info, out oReport);
                        // A document of an earlier request under the same key is released first.
                        CrystalReportDocument oPreviousReport = Session[_reportDocumentSessionId] as CrystalReportDocument;
                        if (oPreviousReport != null)
                            oPreviousReport.Dispose();
                        // On success the new document replaces the disposed one; on failure the
                        // key is removed. Either way session never keeps the disposed previous
                        // document.
                        if (oResult.IsSuccess)
                        {
                            Session[_reportDocumentSessionId] = oReport;
                            m_lbError.Visible = false;
                        }
                        else
                        {
                            Session.Remove(_reportDocumentSessionId);
                            m_lbError.Text = oResult.Description;
                            boolNoErrors = false;
                        }

                        if (boolNoErrors)
                        {
                            // For Word, PDF and HTML the report is written to the response here;
                            // for Crystal output only the viewer binding below produces output.
                            RenderReport(oReport);

                            if (_reportDocumentSessionId != null)
                            {
                                // Reads the document back from session rather than using oReport,
                                // so the viewer shows exactly what postbacks will later find under
                                // the key.
                                CrystalReportDocument oViewReport = (CrystalReportDocument)Session[_reportDocumentSessionId];
                                if (oViewReport != null)
                                {
                                    this.m_cvCrystalViewer.ReportSource = oViewReport;
                                    m_lbError.Visible = false;
                                }
                                else
                                {
                                    m_lbError.Text = "Report document missing from session";
                                    boolNoErrors = false;
                                }
                            }
                            else
                            {
                                m_lbError.Text = "ViewState value missing";
                                boolNoErrors = false;
                            }
                        }
                    }
                }
            }
            catch (CrystalDecisions.CrystalReports.Engine.LogOnException ex)
            {
                // Each handler maps its exception type to a localized resource key, with the
                // exception message as the argument. It writes the text straight into the response
                // and sets the cleanup flag. Handlers run from the specific engine exceptions to
                // EngineException and then Exception, so each error meets its most specific
                // handler.
                this.m_lbError.Text = Applet.LoadLocalString("CrystalException_IncorrectLogonParameters", new string[] { ex.Message });
                Response.Write(this.m_lbError.Text);
                this._exceptionCleanup = true;
            }
            catch (CrystalDecisions.CrystalReports.Engine.DataSourceException ex)
            {
                this.m_lbError.Text = Applet.LoadLocalString("CrystalException_DatabaseError", new string[] { ex.Message });
                Response.Write(this.m_lbError.Text);
                this._exceptionCleanup = true;
            }
            catch (CrystalDecisions.CrystalReports.Engine.LoadSaveReportException ex)
            {
                this.m_lbError.Text = Applet.LoadLocalString("CrystalException_UnableToLoadReport", new string[] { ex.Message });
                Response.Write(this.m_lbError.Text);
                this._exceptionCleanup = true;
            }
            catch (CrystalDecisions.CrystalReports.Engine.EngineException ex)
            {
                this.m_lbError.Text = Applet.LoadLocalString("CrystalException_UnableToLoadReport", new string[] { ex.Message });
                Response.Write(this.m_lbError.Text);
                this._exceptionCleanup = true;
            }
            catch (Exception ex)
            {
                this.m_lbError.Text = Applet.LoadLocalString("CrystalException_UnableToLoadReport", new string[] { ex.Message });
                Response.Write(this.m_lbError.Text);
                this._exceptionCleanup = true;
            }
        }

		private DataSet GetAdHocReportQueryDataSet()
		{
			DataSet adHocDataset = null;
			// Scans every session key and returns the DataSet of any key containing the marker
			// substring. If several keys match, the last one in key order wins; if none match, the
			// result is null.
			int sesVarCount = HttpContext.Current.Session.Count;
			for (int i = 0; i < sesVarCount; i++)
			{
				string sesName = Converter.CastToString(HttpContext.Current.Session.Keys[i]);
				if(sesName.IndexOf("GenericAdhocReportDataSet") >= 0)
				{
					adHocDataset = (System.Data.DataSet) HttpContext.Current.Session[sesName];
				}
			}
			return adHocDataset;
		}

		private Result SetAdhocParameter(System.Data.DataSet genericDataSet, ref CrystalReportDocument oReport)
		{
			Result oResult = Result.Success;
            // Always sets exactly five report parameters, Column0 to Column4, from the captions of
            // the first table's first five columns. Missing columns get an empty string and extra
            // columns are ignored. Example: with three columns, Column0 to Column2 get captions
            // and Column3 and Column4 get "".
            int columnCount = 5;
            for (int index = 0; index < columnCount; index++)
            {
                string caption = "";
                // A dataset without tables throws at Tables[0]; the caller's catch absorbs that.
                if (genericDataSet.Tables[0].Columns.Count > index)
                {
                    caption = genericDataSet.Tables[0].Columns[index].Caption;
                }
                else
                {
                    caption = "";
                }
                oReport.SetParameterValue("Column" + Converter.CastToString(index), caption);
            }
			return oResult;
		}

		
		
		private Result InitializeReportDocument(ReportInfo info, out CrystalReportDocument oReport)
		{
			// Results are combined with += through the steps in order: open the file, bind ad-hoc
			// data, assign missing parameters, then log on to the database.
			Result oResult = Result.Success;
			try
			{
				oResult = ReportViewerApplet.OpenDocument(info.ReportFileName, out oReport);
		
				//if we have an ad-hoc report, then we need to bind the ad-hoc dataset to the
				//crystal report object.  If not, then just go straight to report export
				bool isAdhocReport = Convert.ToBoolean(Page.Session[this._isAdhocReportKey] != null ? Page.Session[this._isAdhocReportKey] : false);
				if(isAdhocReport && oResult.IsSuccess)
				{
					try
					{						
						// The dataset is fetched twice, once for binding and once for captions;
						// both scans return the same session entry.
						DataSet genericDataset = this.GetAdHocReportQueryDataSet();						
                        oReport.SetDataSource(genericDataset);

						oResult += SetAdhocParameter(this.GetAdHocReportQueryDataSet(), ref oReport);
					}
					catch(Exception)
					{
						//this may have been a legit report - continue regardless of error result
						oResult = Result.Success;
					}
				}
			}
			catch(Exception ex)
			{
                // The out parameter must be definitely assigned on this path, since OpenDocument
                // may have thrown before assigning it.
                oResult = new Result(32041L, ResultSeverity.SEVERE, ex);
				oReport = null;
			}
			
			if(oResult.IsSuccess)
			{
				foreach(object paramVal in info.ReportParameters)
				{
					paramVal.ToString();
				}
				foreach (CrystalDecisions.CrystalReports.Engine.ParameterFieldDefinition crystalReportParam in oReport.DataDefinition.ParameterFields)
				{
					Result oParamResult = Result.Success;
					string parameterName = crystalReportParam.ParameterFieldName;
					//CR 6656
					//Check if the report parameters were already set through the URL action.
					object paramVal = null;
					// Only parameters with no current values are touched, so values already
					// present on the document are kept.
					if(crystalReportParam.CurrentValues.Count == 0)
					{
						//CR 6656
						bool needsAssign = true;
						// A parameter name absent from info.ReportParameters is left unset and not
						// counted as a failure; IDictionary.Contains checks keys.
						if(oParamResult.IsSuccess == true && info.ReportParameters.Contains(parameterName) == false)
						{
							needsAssign = false;
						}

						if(oParamResult.IsSuccess == true)
						{								
							if(needsAssign == true)
							{
								paramVal = info.ReportParameters[parameterName];
								oParamResult += ReportViewerApplet.SetCrystalReportParameter(oReport, crystalReportParam, paramVal);
							}
						}						
						//CR 696
						if(oParamResult.HasFailed)
						{
							// Only failed parameter results are merged, so one bad value fails the
							// whole load while the loop still tries every remaining parameter.
							oResult += oParamResult;
						}
					}
				}

				//if we are dealing with an embedded database type report,
				//then we need to log on to the database using the vendor (CR), or Provider (QE_LogonProperties in RPT (XSD)
				if(oResult.IsSuccess)
				{
					// Logon happens only for the two connectivity values below, compared exactly
					// and case-sensitively; any other value skips it.
					string sessionConnectivity = Converter.CastToString(Page.Session[ReportViewerApplet.SessionVariable_Connectivity]);
					if (sessionConnectivity.Equals("Welririx8 Database") ||
						sessionConnectivity.Equals("Infor Public Sector Database"))
					{
						// Logon failures are merged into the result that Page_Load or
						// LoadCrystalReport acts on.
						oResult += this.Logon(oReport, info.DatabaseServer, info.DatabaseName, info.DatabaseLogin,
							info.DatabasePassword, info.DatabaseVendor); //CR 6656

						//let the report handle any errors on logon
					}	
				}					
			}
			return oResult;
			
		}

		private Result Logon(CrystalReportDocument cr, string server, string db, string id, string pass, string DBVendor) 
		{
			Result oResult = Result.Success;
			// Create a Connection Info object.
			CrystalDecisions.Shared.ConnectionInfo crConnInfo = new CrystalDecisions.Shared.ConnectionInfo();
			// A single ConnectionInfo is built and shared by the main report and every subreport.
			crConnInfo.ServerName = server;
			crConnInfo.DatabaseName = db;
			crConnInfo.UserID = id;
			crConnInfo.Password = pass;
			// The provider check gates everything: on a mismatch no table receives logon info.
			oResult += CheckDatabaseProvider(cr, DBVendor); //CR 6656
			if(oResult.IsSuccess)
			{
				oResult += this.ApplyLogon(cr, crConnInfo);
			}

			// Failing to use the logon info on the report object AND on the subreports can cause
			// one of the worst wastes of time in the world, the minute long password validation for each table/subreport
			// within the report.  Nasty.
			if (oResult.IsSuccess)
			{
				foreach (CrystalDecisions.CrystalReports.Engine.ReportObject crReportObject in cr.ReportDefinition.ReportObjects)
				{
					if (crReportObject.Kind == CrystalDecisions.Shared.ReportObjectKind.SubreportObject)
					{
						CrystalDecisions.CrystalReports.Engine.SubreportObject crSubreportObject = (CrystalDecisions.CrystalReports.Engine.SubreportObject)crReportObject;
						// OpenSubreport returns the named subreport's own document, whose tables
						// need the same connection; the loop stops at the first subreport that
						// fails.
						oResult += this.ApplyLogon(cr.OpenSubreport(crSubreportObject.SubreportName), crConnInfo);
						if (!oResult.IsSuccess)
						{
							break;
						}
					}
				}
			}
			return oResult;
		}

		
		private Result ApplyLogon(CrystalDecisions.CrystalReports.Engine.ReportDocument cr, CrystalDecisions.Shared.ConnectionInfo ci)
		{
			Result oResult = Result.Success;
			try
			{
				// Each table's existing LogOnInfo keeps its other settings; only its
				// ConnectionInfo is replaced before the info is applied. An exception stops the
				// loop and leaves later tables untouched.
				foreach (CrystalDecisions.CrystalReports.Engine.Table ReportTable in cr.Database.Tables)
				{
					CrystalDecisions.Shared.TableLogOnInfo TableLogonInfo = ReportTable.LogOnInfo;
					TableLogonInfo.ConnectionInfo = ci;
					ReportTable.ApplyLogOnInfo(TableLogonInfo);
					// Strip any qualifier from the table location.
					if (ReportTable.Location.IndexOf(".") > 0)
					{
						// Keeps only the text after the last dot: "a.b.Orders" becomes "Orders". A
						// location whose only dot is at index 0 fails the > 0 test and stays as it
						// is.
						ReportTable.Location = ReportTable.Location.Substring(ReportTable.Location.LastIndexOf(".") + 1);
					}
					else
					{
						ReportTable.Location = ReportTable.Location;
					}
				}
			}
			catch (Exception ex)
			{
				oResult = new Result(32041L, ResultSeverity.SEVERE, ex);
			}
			return oResult;
		}

		private Result CheckDatabaseProvider(CrystalReportDocument cr, string DBVendor)
		{
			Result oResult = Result.Success;

			// Only the first table's connection attributes are inspected; a report with no tables
			// passes.
			if (cr.Database.Tables.Count > 0)
			{
				CrystalDecisions.Shared.NameValuePair2 queType = cr.Database.Tables[0].LogOnInfo.ConnectionInfo.Attributes.Collection.LookupNameValuePair("QE_DatabaseType");
				// An OLE DB type requires logon properties with a Provider entry; a missing entry
				// at either level gives 34060.
				if (queType != null && queType.Value.ToString().Equals("OLE DB (ADO)"))
				{
					CrystalDecisions.Shared.NameValuePair2 queProp = cr.Database.Tables[0].LogOnInfo.ConnectionInfo.Attributes.Collection.LookupNameValuePair("QE_LogonProperties");
					if (queProp != null)
					{
						CrystalDecisions.Shared.DbConnectionAttributes nvpProvider = (CrystalDecisions.Shared.DbConnectionAttributes)queProp.Value;
						CrystalDecisions.Shared.NameValuePair2 nvp = nvpProvider.Collection.LookupNameValuePair("Provider");
						if (nvp != null)
						{
							// The vendor comparison upper-cases DBVendor, and that vendor's
							// provider must contain "ORA" in any case. For other vendors the
							// provider must contain "SQL" as written: "SQLOLEDB" passes but
							// "sqloledb" gives 34059.
							if (DBVendor.ToUpper().Equals("ORACLE"))
							{
								if (nvp.Value.ToString().ToUpper().IndexOf("ORA") <= -1)
								{
									// A code maps to a resource key, which LoadLocalString turns
									// into localized text; the key itself is kept in
									// CurrentErrorMessage.
									this.CurrentErrorMessage = this.ErrorMessages[34058L];
									oResult = new Result(34058L, ResultSeverity.SEVERE, Applet.LoadLocalString(CurrentErrorMessage));
								}
							}
							else if (nvp.Value.ToString().IndexOf("SQL") <= -1)
							{
								this.CurrentErrorMessage = this.ErrorMessages[34059L];
								oResult = new Result(34059L, ResultSeverity.SEVERE, Applet.LoadLocalString(CurrentErrorMessage));
							}
						}
						else
						{
							this.CurrentErrorMessage = this.ErrorMessages[34060L];
							oResult = new Result(34060L, ResultSeverity.SEVERE, Applet.LoadLocalString(CurrentErrorMessage));
						}
					}
					else
					{
						this.CurrentErrorMessage = this.ErrorMessages[34060L];
						oResult = new Result(34060L, ResultSeverity.SEVERE, Applet.LoadLocalString(CurrentErrorMessage));
					}
				}
                else if (queType != null && (queType.Value.ToString().Equals("Field Definitions Only") || queType.Value.ToString().Equals("ADO.NET (XML)")))
                {
                    //By Pass Error
                }
                else
				{
					// Any other database type, or a missing one, is rejected with 34060.
					this.CurrentErrorMessage = this.ErrorMessages[34060L];
					oResult = new Result(34060L, ResultSeverity.SEVERE, Applet.LoadLocalString(CurrentErrorMessage));
				}
			}
			return oResult;
		}

		#endregion  - - - - - PRIVATE HELPER METHODS - - - - - - - - - -

		#region - - - - - CR 6656 - - - - - - -

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// View state is loaded only after Init, so here the key can come from ReportInfo
			// alone; without a ReportInfo the view-state message is shown.
			if(IsPostBack)
			{
				ReportInfo info = (ReportInfo)Session[Welririx.UI.Web.SessionConstants.ReportInfo];
				if (info != null)
				{
					_reportDocumentSessionId = info.ReportDocumentSessionId;

				}
				if(_reportDocumentSessionId != null)
				{
					CrystalReportDocument oViewReport = (CrystalReportDocument)Session[_reportDocumentSessionId];
					if(oViewReport != null)
					{
						// The viewer gets its source during Init, before it handles its own
						// postback events.
						this.m_cvCrystalViewer.ReportSource = oViewReport;
						m_lbError.Visible = false;
					}
					else
					{
						m_lbError.Text = "Report document missing from session";
					}
				}
				else
				{
					m_lbError.Text = "ViewState value missing";
				}
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		
		protected override void LoadViewState(object savedState)
		{
            // The page's own view state is just the key string, and base is not called, so the
            // page's ViewState bag is neither saved nor restored.
            _reportDocumentSessionId = (string)savedState;
		}

		protected override object SaveViewState() 
		{
            // A null key is saved as null and restored as null on the next postback.
            return _reportDocumentSessionId;
		}

		private Result CoerceCrystalType(ref object oActualValue, CrystalDecisions.Shared.ParameterValueKind oParamKind, string sParamName)
		{
			Result oResult = Result.Success;
			// Normalizes the value first: null stays null, and a business Component is replaced by
			// its PrimaryKey. For non-string kinds an empty string becomes null, and null is
			// returned as success with no conversion.
			if (oActualValue == null)
			{
				oActualValue = null;
			}
			else if (oActualValue is Welririx.Core.Business.Component)
			{
				oActualValue = ((Welririx.Core.Business.Component)oActualValue).PrimaryKey;
			}
			else
			{ 
				if (oParamKind != CrystalDecisions.Shared.ParameterValueKind.StringParameter && oActualValue as string == string.Empty)
				{
					oActualValue = null;
				}
			}
			
			if (oActualValue != null)
			{
				try
				{
					 
					// Strings are parsed with the current culture before the general conversion.
					// Example: "12.5" for a NumberParameter is parsed to double 12.5, then
					// converted to decimal 12.5. Kinds not listed pass through unchanged.
					switch (oParamKind)
					{
						case CrystalDecisions.Shared.ParameterValueKind.StringParameter:
							oActualValue = System.Convert.ToString(oActualValue);
							break;
						case CrystalDecisions.Shared.ParameterValueKind.DateParameter:
						case CrystalDecisions.Shared.ParameterValueKind.DateTimeParameter:
						case CrystalDecisions.Shared.ParameterValueKind.TimeParameter:
							if (oActualValue is string)
							{
								oActualValue = System.DateTime.Parse((string)oActualValue);
							}
							oActualValue = System.Convert.ToDateTime(oActualValue);
							break;
						case CrystalDecisions.Shared.ParameterValueKind.BooleanParameter:
							if (oActualValue is string)
							{
								oActualValue = bool.Parse((string)oActualValue);
							}
							oActualValue = System.Convert.ToBoolean(oActualValue);
							break;
						case CrystalDecisions.Shared.ParameterValueKind.NumberParameter:
						case CrystalDecisions.Shared.ParameterValueKind.CurrencyParameter:
							if (oActualValue is string)
							{
								oActualValue = double.Parse((string)oActualValue);
							}
							oActualValue = System.Convert.ToDecimal(oActualValue);
							break;
					}
				}
				catch (System.Exception)
				{
					// Any conversion failure yields 32033, with the parameter name, the kind and
					// the value's runtime type as message arguments.
					this.CurrentErrorMessage = ErrorMessages[32033L];
                    oResult = new Result(32033L, ResultSeverity.SEVERE, Applet.LoadLocalString(CurrentErrorMessage, sParamName, oParamKind.ToString(), oActualValue.GetType().FullName));
				}
			}
			return oResult;
			
		}
        #endregion - - - - - CR 6656 - - - - - - -

        #region - - - - - PRIVATE METHODS - - - - - -

        private void LoadErrorCodes()
        {
            // Clearing first keeps repeated loads safe; Add throws on a duplicate key, so each
            // code may appear only once in the list.
            this._errorCodes.Clear();
            this._errorCodes.Add(32025L, "ReportAccessDenied");
            this._errorCodes.Add(32048L, "UrlWarningMessage");
            this._errorCodes.Add(34050L, "EmailAttachmentFileDoesNotExist");
            this._errorCodes.Add(32027L, "ReportNotSupported");
            this._errorCodes.Add(32049L, "StateValueMissingOrNull");
            this._errorCodes.Add(32043L, "DirectoryNotFound");
            this._errorCodes.Add(34051L, "ExportPathNotFound");
            this._errorCodes.Add(32044L, "FileNotFoundFilename");
            this._errorCodes.Add(32042L, "SmtpNotConfigured");
            this._errorCodes.Add(32030L, "FileLoadError");
            this._errorCodes.Add(32041L, "GeneralException");
            this._errorCodes.Add(32039L, "LoadSaveReportException");
            this._errorCodes.Add(32033L, "ParameterValueWrongType");
            this._errorCodes.Add(32028L, "UrlParameterEncodingFaile");
            this._errorCodes.Add(32046L, "InvalidUrl");
            this._errorCodes.Add(32047L, "UrlExceedsMaximumLengthForIE");
            this._errorCodes.Add(32034L, "OptionValueMissing");
            this._errorCodes.Add(34052L, "MicrosoftWordError");
            this._errorCodes.Add(34053L, "CrystalReportsNotSupported");
            this._errorCodes.Add(32026L, "UnknownReportType");
            this._errorCodes.Add(34054L, "FileNotFoundNoFilename");
            this._errorCodes.Add(34055L, "ReportExportDirectoryNotFound");
            this._errorCodes.Add(34056L, "CouldNotDeleteFile");
            this._errorCodes.Add(34057L, "FailedLaunchEmailApplet");
            this._errorCodes.Add(34060L, "ProviderError_OleDb");
            this._errorCodes.Add(34058L, "ProviderError_Oracle");
            this._errorCodes.Add(34059L, "ProviderError_SqlServer");
            this._errorCodes.Add(32029L, "ParameterValueMissing");
            this._errorCodes.Add(34061L, "UnableToCopyFileToAppletDirectory");
            this._errorCodes.Add(34063L, "ParameterNotSupplied");
            this._errorCodes.Add(long.MaxValue, "FileNotFoundNoFilename");
        }

		#endregion - - - - - PRIVATE METHODS - - - - - - - - - - - - - - 
        #region  - - - - - CONTROLS USED - - - - - - -

        /// <summary>
        /// Class defines the controls on the page.
        /// </summary>
        protected CrystalDecisions.Web.CrystalReportViewer m_cvCrystalViewer;
        /// <summary>
        /// Class defines the controls on the page.
        /// </summary>
        protected System.Web.UI.WebControls.Label m_lbError;
        /// <summary>
        /// Class defines the controls on the page.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField m_hfClosing;

        #endregion  - - - - - CONTROLS USED - - - - - - -
    }

	/// <summary>
	/// Read from session under SessionConstants.ReportInfo; it carries the report file, its
	/// parameters, the connection details and the session key for the document.
	/// </summary>
	internal class ReportInfo
	{
		#region - - - - - MEMBER VARIABLES - - - - - - -
		private System.Collections.IDictionary m_oReportParameters;
		
		private string m_sReportTitle;
		private string m_sDatabaseName;
		private string m_sDatabaseServer;
		private string m_sDatabaseLogin;
		private string m_sDatabasePassword;
		private string m_sReportFileName;
		private string m_sReportDocumentSessionId;
		private string m_sDBVendor;

		#endregion - - - - - MEMBER VARIABLES - - - - - - -

		#region - - - - - PUBLIC INSTANCE PROPERTIES - - - - -
		/// <summary>
		/// Key under which the page stores the document in session and carries it through view
		/// state.
		/// </summary>
		public string ReportDocumentSessionId
		{
			get{ return this.m_sReportDocumentSessionId; }
			set{ m_sReportDocumentSessionId = value; }
		}

		/// <summary>
		/// Keyed by Crystal parameter name; the page uses Contains and the indexer to fill
		/// parameters that have no current values.
		/// </summary>
		public System.Collections.IDictionary ReportParameters
		{
			get{ return this.m_oReportParameters; }
			set{ m_oReportParameters = value; }
		}

		public string ReportFileName
		{
			get{ return this.m_sReportFileName; }
			set{ m_sReportFileName = value; }
		}

		public string ReportTitle
		{
			get{ return this.m_sReportTitle; }
			set{ m_sReportTitle = value; }
		}

		public string DatabaseName
		{
			get{ return this.m_sDatabaseName; }
			set{ m_sDatabaseName = value; }
		}

		
		public string DatabaseServer
		{
			get{ return this.m_sDatabaseServer; }
			set{ m_sDatabaseServer = value; }
		}

		public string DatabaseLogin
		{
			get{ return this.m_sDatabaseLogin; }
			set{ m_sDatabaseLogin = value; }
		}

		/// <summary>
		/// Copied into ConnectionInfo.Password when the report logs on.
		/// </summary>
		public string DatabasePassword
		{
			get{ return this.m_sDatabasePassword; }
			set{ m_sDatabasePassword = value; }
		}
		/// CR 6656
		public string DatabaseVendor
		{
			get { return this.m_sDBVendor; }
			set { m_sDBVendor = value; }
		}
		#endregion - - - - - PUBLIC INSTANCE PROPERTIES - - - - -

	}

	/// <summary>
	/// Summary description for ReportOptionsPage.
	/// </summary>
	public class ReportOptionsPage : Page
	{
		
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.GroupArea _gbOptions;

		private void Page_Load(object sender, System.EventArgs e)
		{


		}

		#region Web Form Designer generated code
		/// <summary>
		/// Subscribes the empty Page_Load before base.OnInit raises Init.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
