/*
 * Checks, on the one site shared by the Site collection, that the start page lists a report button
 * and shows the result line after a report is started.
 */
using Xunit;

namespace Welririx.ReportViewer.Tests
{
    /// <summary>
    /// The start page lists the configured reports and shows what InitView returned.
    /// </summary>
    [Collection("Site")]
    public class StartTests
    {
        private readonly SiteFixture _site;

        public StartTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void ListsTheReportsAndShowsTheResultOfInitView()
        {
            Browser browser = new Browser(_site).Get("Default.aspx");
            Assert.Contains("<button type=\"submit\" name=\"report\" value=\"CrystalEnterprise\">Permit ledger (Crystal Enterprise)</button>", browser.Html);

            // StartReport loads Default.aspx again before it posts, so the page fetched above is
            // not reused.
            Assert.Equal("No data found.", browser.StartReport("FileReportEmpty").Result);
        }
    }
}
