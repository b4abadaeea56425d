/*
 * Runs embedded Crystal reports end to end through the test site. Each report is started from the
 * start page, which must command an openChild to the viewer page. The viewer page must embed the
 * standalone page, and fetching that standalone page gives the rendered output. The tests cover
 * the output formats, the coercion of parameter values to their kinds, the error messages, and the
 * interactive viewer's refresh and release. The Site collection gives every class in it one shared
 * SiteFixture, and xUnit does not run those classes in parallel.
 */
using System.IO;
using Xunit;

namespace Welririx.ReportViewer.Tests
{
    /// <summary>
    /// An embedded Crystal report viewed in the report viewer window.
    /// </summary>
    [Collection("Site")]
    public class CrystalViewTests
    {
        /// <summary>
        /// The paths are site-relative without a leading slash, so command URLs are compared
        /// against "/" plus this value.
        /// </summary>
        private const string Viewer = "Core/ReportViewerApplet/WelririxReportViewer.aspx";
        private const string Report = "Core/ReportViewerApplet/CrystalReportStandalonePage.aspx";
        private readonly SiteFixture _site;

        public CrystalViewTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// The steps follow the order a real browser takes: start the report, check that the child
        /// window is the viewer, fetch the viewer and find the standalone page in it, then fetch
        /// that page. The params values are form fields such as param_Permit=1001.
        /// </summary>
        private Browser View(string report, params string[] fields)
        {
            Browser browser = new Browser(_site).StartReport(report, fields);
            Assert.Equal("/" + Viewer, browser.CommandUrl("openChild"));
            Assert.Contains("CrystalReportStandalonePage.aspx", browser.Get(Viewer).Html);
            return browser.Get(Report);
        }

        [Fact]
        public void RendersAsHtmlPdfWordOrInTheViewer()
        {
            // The form fields param_Permit and param_Applicant come out as the report parameters
            // PermitId and Applicant. The report name alone picks one of four renderings: HTML,
            // PDF, RTF sent as msword, or the interactive viewer.
            Browser browser = View("CrystalHtml", "param_Permit=1001", "param_Applicant=Ada");
            Assert.Equal("text/html", browser.ContentType);
            Assert.Contains("<H1>Building Permit</H1>", browser.Html);
            Assert.Contains("<TR><TD>PermitId</TD><TD>1001</TD></TR>", browser.Html);
            Assert.Contains("<TR><TD>Applicant</TD><TD>Ada</TD></TR>", browser.Html);

            browser = View("CrystalPdf", "param_Permit=1002", "param_Applicant=Alan");
            Assert.Equal("application/pdf", browser.ContentType);
            Assert.StartsWith("%PDF-", browser.Html);
            // The PDF is checked as raw text, so the permit line is found as a PDF text-showing
            // operator.
            Assert.Contains("(PermitId: 1002) Tj", browser.Html);
            Assert.EndsWith("%%EOF\n", browser.Html);

            browser = View("CrystalWord", "param_Permit=1003", "param_Applicant=Grace");
            Assert.Equal("application/msword", browser.ContentType);
            Assert.StartsWith("{\\rtf1", browser.Html);
            Assert.Contains("{\\b Applicant:} Grace", browser.Html);
            Assert.EndsWith("}", browser.Html);

            browser = View("CrystalViewer", "param_Permit=1004", "param_Applicant=Edsger");
            // In the interactive viewer each parameter becomes an input named after the viewer
            // control, then "$", then the parameter name.
            Assert.Contains("name=\"m_cvCrystalViewer$Applicant\" value=\"Edsger\"", browser.Html);
        }

        [Fact]
        public void ParameterValuesAreCoercedToTheirKinds()
        {
            // A two-value date field comes out as a range joined with " .. ", a three-value status
            // field as a list joined with ", ", and "true" as "True".
            Browser browser = View("CrystalTyped", "param_Issued=2026-03-15", "param_Fee=125.50", "param_Paid=true",
                "param_Dates=2026-01-01,2026-06-30", "param_Statuses=Open,Issued,Closed");
            Assert.Contains("<TR><TD>IssuedOn</TD><TD>2026-03-15</TD></TR>", browser.Html);
            Assert.Contains("<TR><TD>Fee</TD><TD>125.50</TD></TR>", browser.Html);
            Assert.Contains("<TR><TD>Paid</TD><TD>True</TD></TR>", browser.Html);
            Assert.Contains("<TR><TD>IssuedBetween</TD><TD>2026-01-01 .. 2026-06-30</TD></TR>", browser.Html);
            Assert.Contains("<TR><TD>Statuses</TD><TD>Open, Issued, Closed</TD></TR>", browser.Html);
        }

        [Fact]
        public void WrongValueMissingFileAndWrongProviderAreReported()
        {
            // Even without a started report, the viewer page still embeds the standalone page.
            Assert.Contains("<iframe src=\"CrystalReportStandalonePage.aspx\"", new Browser(_site).Get(Viewer).Html);

            Browser browser = new Browser(_site).StartReport("CrystalHtml", "param_Permit=abc", "param_Applicant=Ada");
            // A non-numeric value for a number parameter stops the start with a message that names
            // the kind and the .NET type given.
            Assert.Equal("The value of parameter PermitId must be of kind NumberParameter; a System.String was given.", browser.Result);

            Assert.StartsWith("The file " + _site.WebPath("Reports/Missing.rpt") + " could not be loaded.", browser.StartReport("CrystalMissing").Result);

            // A copy of an existing report lets the start succeed. Deleting the copy before the
            // viewer is fetched then gives the standalone page's "was not found" message instead
            // of the load error.
            string missing = _site.WebPath("Reports/Missing.rpt");
            File.Copy(_site.WebPath("Reports/PermitOracle.rpt"), missing, true);
            try
            {
                browser.StartReport("CrystalMissing");
                File.Delete(missing);
                Assert.Contains("The file " + missing + " was not found.", browser.Get(Viewer).Get(Report).Html);
            }
            finally
            {
                // File.Delete does nothing on a missing file, so this cleanup works whether or not
                // the line in the try block ran.
                File.Delete(missing);
            }

            // The viewer reports a provider mismatch on its page instead of failing the start.
            Assert.Contains("The report does not use an SQL Server provider, but the database is SQL Server.", View("CrystalOracle").Html);
        }

        [Fact]
        public void ViewerRefreshShowsNewValuesAndClosingReleasesTheDocument()
        {
            Browser browser = View("CrystalViewer", "param_Permit=1001", "param_Applicant=Ada");
            // Posting the viewer's fields together with Refresh renders the report again with the
            // posted values.
            browser.Post("m_cvCrystalViewer$PermitId=2002", "m_cvCrystalViewer$Applicant=Grace", "m_cvCrystalViewer=Refresh");
            Assert.Contains("name=\"m_cvCrystalViewer$PermitId\" value=\"2002\"", browser.Html);
            Assert.Contains("name=\"m_cvCrystalViewer$Applicant\" value=\"Grace\"", browser.Html);

            // A second Browser, made from the first, posts to the report page after the viewer is
            // closed. The refresh must then show no parameter inputs, because closing released the
            // document.
            Browser report = new Browser(browser);
            browser.Get(Viewer).Post("closing=true");
            Assert.DoesNotContain("m_cvCrystalViewer$PermitId", report.Post("m_cvCrystalViewer=Refresh").Html);
        }
    }
}
