/*
 * Page that, on its first load, copies the session key of the current report document into the
 * hidden reportID field. When a later post carries a form value closing of true, it disposes the
 * CrystalReportDocument stored under that key and removes it from the session.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security;
using Welririx.Core;
using Welririx.UI.Web;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Web;

namespace Welririx.Core.ReportViewer
{
    public class WelririxReportViewer : System.Web.UI.Page
    {
        protected HtmlForm reportViewer;
        protected HiddenField reportID;

        protected void Page_Load(object sender, EventArgs e)
        {
            ReportInfo ReportInfoFromCustomParameters = null;
            if (!IsPostBack)
            {
                // Without a ReportInfo in the session, for example after the session has expired,
                // there is no report to release and the id stays empty.
                ReportInfoFromCustomParameters = (ReportInfo)Session[SessionConstants.ReportInfo]; 
                if (ReportInfoFromCustomParameters != null)
                    reportID.Value = ReportInfoFromCustomParameters.ReportDocumentSessionId;
            }


            object closingValue = Request.Form["closing"];
            // Boolean.Parse accepts only true or false in any letter case, so any other closing
            // value throws FormatException.
            if (closingValue != null && Boolean.Parse(closingValue.ToString()) && !String.IsNullOrEmpty(reportID.Value))
            {
                // as yields null when the entry is missing or of another type, and nothing is then
                // disposed.
                CrystalReportDocument rsd = Session[this.reportID.Value] as CrystalReportDocument;
                if (rsd != null)
                {
                    rsd.Dispose();
                    Session.Remove(Convert.ToString(this.reportID.Value));
                }
            }   
        }
    }
}
