/*
 * Covers reports that open at an address. Starting them from the start page gives an openWindow,
 * openChild or openIFrame command whose URL the tests compare, or a result message when the report
 * cannot be built. The cases include static and parameter query values, the confirmation asked for
 * an over-long URL, row keys from a grid, encoding by kind, file-system and attachment reports, a
 * reporting server, and the Crystal Enterprise parameter syntax.
 */
using System;
using System.Linq;
using Xunit;

namespace Welririx.ReportViewer.Tests
{
    /// <summary>
    /// Reports that open at an address, started from the start page.
    /// </summary>
    [Collection("Site")]
    public class OpenReportTests
    {
        private const string ReportUrl = "http://localhost:8080/Reports/UrlReport.html";
        private readonly SiteFixture _site;

        public OpenReportTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void UrlReportOpensWithStaticAndParameterValues()
        {
            Browser browser = new Browser(_site).StartReport("UrlReport", "param_Permit=10 01#2", "param_Applicant=Ada");
            // The static Format=HTML comes first. In the permit value only '#' is escaped, as %23,
            // and the space is left as it is.
            Assert.Equal(ReportUrl + "?Format=HTML&PermitId=10 01%232&Applicant=Ada", browser.CommandUrl("openWindow"));
        }

        [Fact]
        public void LongUrlAsksAndYesDropsTheTrailingValues()
        {
            // 400 values from A1000 to A1399, each five characters plus a comma, make 2399
            // characters for Applicant alone, which pushes the URL past its limit.
            string applicants = string.Join(",", Enumerable.Range(1000, 400).Select(i => "A" + i));
            Browser browser = new Browser(_site).StartReport("UrlReport", "param_Permit=1001", "param_Applicant=" + applicants);
            string[] box = Assert.Single(browser.Commands);
            // Indexes 2 and 4 of the message box hold the title and the event name. Index 3 is the
            // applet id that the answer is posted back to.
            Assert.Equal(new[] { "messageBox", "Results Warning", "OnConfirmUrlExceedLength" }, new[] { box[0], box[2], box[4] });

            string url = browser.Post("__APPLET=" + box[3], "__APPLETEVENT=OnConfirmUrlExceedLength", "__APPLETARGS=Yes").CommandUrl("openWindow");
            Assert.StartsWith(ReportUrl + "?Format=HTML&PermitId=1001&Applicant=A1000,A1001,", url);
            // Answering Yes drops values from the end until the URL is between 1991 and 2000
            // characters long. The ending pattern shows that the cut falls between whole values,
            // not inside one.
            Assert.True(url.Length <= 2000 && url.Length > 1990, url.Length.ToString());
            Assert.Matches(",A1\\d\\d\\d$", url);

            browser.StartReport("UrlReport", "param_Permit=1001", "param_Applicant=" + applicants);
            // Answering No opens nothing.
            Assert.Empty(browser.Post("__APPLET=" + browser.Commands[0][3], "__APPLETEVENT=OnConfirmUrlExceedLength", "__APPLETARGS=No").Commands);
        }

        [Fact]
        public void LookupReportTakesTheKeysOfTheSelectedRows()
        {
            // Rows 0 and 2, the first and third rows, give the keys 1001 and 1003 as one
            // comma-separated value.
            Browser browser = new Browser(_site).StartReport("UrlLookup", "GridRow=0", "GridRow=2");
            Assert.Equal(ReportUrl + "?PermitKeys=1001,1003", browser.CommandUrl("openWindow"));

            // With no row selected the start stops with a message and sends no command.
            Assert.Equal("A report parameter has no value; select at least one row.", browser.StartReport("UrlLookup").Result);
            Assert.Empty(browser.Commands);
        }

        [Fact]
        public void UrlParametersAreEncodedByKindAndOtherTypesAreRefused()
        {
            Browser browser = new Browser(_site).StartReport("UrlTyped", "param_Permit=1001", "param_Issued=2026-03-15", "param_Fee=125.50", "param_Paid=true", "param_Statuses=Open,Issued");
            string url = browser.CommandUrl("openWindow");
            string[] query = url.Substring(url.IndexOf('?') + 1).Split('&');
            // The date's text depends on the server culture, so it is parsed and not compared as
            // text.
            Assert.Equal(new DateTime(2026, 3, 15), DateTime.Parse(query[0].Substring("Issued=".Length)));
            // Decimal and multi-value fields keep their posted text, a bool becomes "True", and
            // Owner appears as OWNER_1001 although no Owner field was posted.
            Assert.Equal(new[] { "Fee=125.50", "Paid=True", "Statuses=Open,Issued", "Owner=OWNER_1001" }, query.Skip(1).ToArray());

            // A grid state parameter cannot be turned into a URL, so the start stops with a
            // message that names its type.
            Assert.Equal("The parameter value of type Welririx.UI.Web.Controls.GridState cannot be put into a URL.", browser.StartReport("UrlGrid").Result);
        }

        [Fact]
        public void FileSystemReportOpensTheFileOrFindsNoData()
        {
            Browser browser = new Browser(_site).StartReport("FileReport");
            Assert.Equal(_site.BaseUrl + "Reports/PermitSummary.html", browser.CommandUrl("openChild"));
            Assert.Contains("Open permits: 3", browser.Get(browser.CommandUrl("openChild")).Html);

            // A file report with no data gives a message instead of a window.
            Assert.Equal("No data found.", browser.StartReport("FileReportEmpty").Result);
        }

        [Fact]
        public void AttachmentReportOpensTheCatalogUrl()
        {
            Browser browser = new Browser(_site).StartReport("AttachmentReport");
            Assert.Equal(_site.BaseUrl + "Attachments/site-plan-1001.txt", browser.CommandUrl("openChild"));
            Assert.Contains("Site plan of permit 1001", browser.Get(browser.CommandUrl("openChild")).Html);
        }

        [Fact]
        public void ReportingServerReportOpensInAnIFrameOrRefusesAnInvalidUrl()
        {
            Browser browser = new Browser(_site).StartReport("InforReport", "param_Permit=1001");
            // Reporting-server reports open in an iframe with the parameters added to the server
            // address.
            Assert.Equal("http://localhost:8080/ReportServer/Pages/ReportViewer.aspx?PermitId=1001", browser.CommandUrl("openIFrame"));

            // An address without scheme or host is refused, and no command is sent.
            Assert.Equal("The reporting server address is not valid: ReportServer/Pages/ReportViewer.aspx", browser.StartReport("InforBadUrl").Result);
            Assert.Empty(browser.Commands);
        }

        [Fact]
        public void CrystalEnterpriseReportEncodesSingleRangeAndMultipleValues()
        {
            // Crystal Enterprise names each parameter with a prefix: lsS for a single value, lsR
            // for a range in brackets with "..", and lsM for several values, each in its own
            // brackets.
            Browser browser = new Browser(_site).StartReport("CrystalEnterprise", "param_Permit=1001", "param_Dates=2026-01-01,2026-06-30", "param_Statuses=Open,Issued,Closed");
            Assert.Equal("http://localhost:8080/CrystalEnterprise/viewrpt.cwr?sPath=[Permits],[Ledgers]&sDocName=PermitLedger&apsuser=guest"
                + "&lsSPermitId=1001&lsRIssuedBetween=[2026-01-01..2026-06-30]&lsMStatus=[Open],[Issued],[Closed]", browser.CommandUrl("openChild"));

            browser.StartReport("CrystalEnterprise", "param_Permit=1001", "param_Dates=,2026-06-30", "param_Statuses=Open");
            // An empty lower bound gives an open "(" with no start value. A single status switches
            // from lsM to lsS without brackets.
            Assert.EndsWith("&lsSPermitId=1001&lsRIssuedBetween=(..2026-06-30]&lsSStatus=Open", browser.CommandUrl("openChild"));
        }
    }
}
