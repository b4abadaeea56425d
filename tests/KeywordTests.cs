/*
 * Covers keyword reports. Starting one writes an XML file and an HTML file transformed from it
 * into Export, and opens the HTML in a child window. The e-mail variant attaches that HTML file
 * and deletes it once sent. A keyword report without a business object stops with a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Welririx.ReportViewer.Tests
{
    /// <summary>
    /// A keyword report made from the start page's permit through its template and XSLT.
    /// </summary>
    [Collection("Site")]
    public class KeywordTests
    {
        private readonly SiteFixture _site;

        public KeywordTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void OpensTheTransformedReportOrEmailsIt()
        {
            Browser browser = new Browser(_site).StartReport("KeywordReport", "param_Permit=1001", "param_Applicant=Ada", "param_Address=12 Analytical Row");
            string url = browser.CommandUrl("openChild");
            // The file name is H8RPTDEL_, then the report name with underscores for spaces, then
            // digits, an underscore and word characters. The prefix is the one that closing the
            // viewer removes.
            Assert.Matches("^/Export/H8RPTDEL_Permit_letter_\\(keyword\\)\\d+_\\w+\\.html$", url);
            // The XML source must exist beside the HTML, under the same base name.
            Assert.True(File.Exists(_site.WebPath(Path.ChangeExtension(url.TrimStart('/'), ".xml"))));
            string letter = browser.Get(url).Html;
            Assert.Contains("<H1>Permit 1001</H1>", letter);
            Assert.Contains("<P>Address: 12 Analytical Row</P>", letter);

            browser.StartReport("KeywordEmail", "param_Permit=1002", "param_Applicant=Alan", "param_Email=alan@example.org");
            Browser email = browser.Get(browser.CommandUrl("openModal"));
            string attachment = email.Value("ebAttachments");
            Assert.Matches("Permit_letter_by_e-mail_\\(keyword\\)\\d+_\\w+\\.html$", attachment);
            string subject = "Letter " + Guid.NewGuid();
            email.Post("ebFrom=" + email.Value("ebFrom"), "ebTo=alan@example.org", "ebCC=", "ebBCC=", "ebSubject=" + subject,
                "ebAttachments=" + attachment, "HTMLComments=", "__APPLETEVENT=OnClickSendEmail");
            string message = Directory.GetFiles(_site.WebPath("App_Data/Mail"), "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Subject: " + subject));
            // The attachment body is decoded as UTF-8 because it is the HTML letter itself.
            string sent = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Match(message, "filename=\"[^\"]+\\.html\"\\r?\\n\\r?\\n([A-Za-z0-9+/=\\r\\n]+)").Groups[1].Value));
            Assert.Contains("<P>Applicant: Alan</P>", sent);
            Assert.False(File.Exists(attachment));

            // A report without a business object gives a message instead of a window.
            Assert.Equal("No business object was found for the Keyword Report.", browser.StartReport("KeywordNoComponent").Result);
        }
    }
}
