/*
 * Covers the report options dialog, reports opened from a dashboard, and the access check. The
 * options report first opens a modal page with one checkbox for each option, and posting that page
 * opens the report with the choices as query values. A dashboard name picks its report or leads to
 * a message box, and a report whose access id the user lacks stops with a message.
 */
using Xunit;

namespace Welririx.ReportViewer.Tests
{
    /// <summary>
    /// The report options page, the dashboard report preview and the access check.
    /// </summary>
    [Collection("Site")]
    public class OptionsDashboardAccessTests
    {
        private const string ReportUrl = "http://localhost:8080/Reports/UrlReport.html";
        private readonly SiteFixture _site;

        public OptionsDashboardAccessTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void OptionsPageAsksEachOptionAndShowReportPassesTheChoices()
        {
            Browser browser = new Browser(_site).StartReport("OptionsReport", "param_Permit=1001");
            string[] modal = Assert.Single(browser.Commands);
            // Index 1, the modal URL, is checked by its prefix only.
            Assert.Equal(new[] { "openModal", "336", "336", "Report Options" }, new[] { modal[0], modal[2], modal[3], modal[4] });
            Assert.StartsWith("/Core/ReportViewerApplet/ReportOptionsPage.aspx?applet=", modal[1]);

            browser.Get(modal[1]);
            // Carriage returns are removed so that the check does not depend on line endings; the
            // legend text is indented with tabs.
            Assert.Contains("<legend>\n\t\t\tReport Options\n\t\t</legend>", browser.Html.Replace("\r", ""));
            Assert.Contains("<input id=\"cbOption_ShowFees\" type=\"checkbox\" name=\"cbOption_ShowFees\" /><label for=\"cbOption_ShowFees\">Show fees</label>", browser.Html);
            Assert.Contains("<label for=\"cbOption_ShowInspections\">Show inspections</label>", browser.Html);

            // Only ShowFees is posted, because a browser sends nothing for an unchecked box, and
            // so ShowInspections comes out False.
            browser.Post("cbOption_ShowFees=on", "__APPLETEVENT=OnShowReport");
            Assert.Equal(ReportUrl + "?PermitId=1001&ShowFees=True&ShowInspections=False", browser.CommandUrl("openWindow"));
            // After opening the report window, a second command closes the options dialog.
            Assert.Equal("close", browser.Commands[1][0]);
        }

        [Fact]
        public void DashboardReportOpensOrIsNotAssociated()
        {
            Browser browser = new Browser(_site).Get("Default.aspx").Post("dashboard=1", "DashboardName=PermitDashboard", "param_Permit=1001");
            Assert.Equal(ReportUrl + "?View=Dashboard&PermitId=1001", browser.CommandUrl("openWindow"));

            browser.Get("Default.aspx").Post("dashboard=1", "DashboardName=Unknown");
            // An unknown dashboard name gives a message box with only its text set.
            Assert.Equal(new[] { "messageBox", "No report is associated with this item.", "", "", "" }, Assert.Single(browser.Commands));
        }

        [Fact]
        public void ReportOfAnAccessIdTheUserLacksIsRefused()
        {
            Browser browser = new Browser(_site).StartReport("RestrictedReport");
            // The message gives the missing access id, and no command is sent.
            Assert.Equal("You do not have access to this report (access id 900).", browser.Result);
            Assert.Empty(browser.Commands);

            Assert.Equal(ReportUrl, browser.StartReport("GrantedReport").CommandUrl("openWindow"));
        }
    }
}
