/*
 * Covers reports sent by e-mail. Starting an e-mail report opens a modal e-mail page whose fields
 * are prefilled from the report and its parameters. Posting that form with an applet event either
 * sends the message or closes the page. The tests read the sent messages as .eml files from the
 * site's mail folder and check which temporary files remain afterwards.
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
    /// An embedded Crystal report e-mailed from the e-mail page, and its temporary files cleaned up.
    /// </summary>
    [Collection("Site")]
    public class EmailTests
    {
        private readonly SiteFixture _site;

        public EmailTests(SiteFixture site)
        {
            _site = site;
        }

        /// <summary>
        /// The start must give exactly one command: openModal with size 700 by 656 and its title.
        /// Index 1, the modal URL, carries a per-applet query value, so it is dropped from the
        /// comparison and checked only by its prefix.
        /// </summary>
        private Browser OpenEmail(string report)
        {
            Browser browser = new Browser(_site).StartReport(report, "param_Permit=1001", "param_Applicant=Ada", "param_Email=ada@example.org");
            string[] modal = Assert.Single(browser.Commands);
            Assert.Equal(new[] { "openModal", "700", "656", "Welririx8 Report Email Message" }, modal.Where((a, i) => i != 1).ToArray());
            Assert.StartsWith("/Core/ReportViewerApplet/ReportEmail.aspx?applet=", modal[1]);
            return browser.Get(modal[1]);
        }

        /// <summary>
        /// From, To and the comments are posted back as the page prefilled them. Only CC, subject
        /// and attachment vary, and __APPLETEVENT names the handler to run.
        /// </summary>
        private Browser Send(Browser email, string subject, string cc, string attachment)
        {
            return email.Post("ebFrom=" + email.Value("ebFrom"), "ebTo=" + email.Value("ebTo"), "ebCC=" + cc, "ebBCC=", "ebSubject=" + subject,
                "ebAttachments=" + attachment, "HTMLComments=" + email.Value("HTMLComments"), "__APPLETEVENT=OnClickSendEmail");
        }

        /// <summary>
        /// Every subject holds a new GUID, so messages from other tests or earlier runs never
        /// match. Single fails if the message is missing or was sent twice.
        /// </summary>
        private string Sent(string subject)
        {
            return Directory.GetFiles(_site.WebPath("App_Data/Mail"), "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Subject: " + subject));
        }

        [Fact]
        public void AttachmentIsSentAndDeleted()
        {
            Browser email = OpenEmail("CrystalEmailPdf");
            string attachment = email.Value("ebAttachments");
            Assert.Equal("reports@welririx.example", email.Value("ebFrom"));
            Assert.Equal("ada@example.org", email.Value("ebTo"));
            // The exported attachment is placed directly in the site's Export folder.
            Assert.Equal(_site.WebPath("Export"), Path.GetDirectoryName(attachment));
            Assert.Contains("LabelTip=\"Attachment: " + Path.GetFileName(attachment) + "\"", email.Html);

            string subject = "Permit " + Guid.NewGuid();
            // A successful send gives one command, close.
            Assert.Equal("close", Assert.Single(Send(email, subject, "bob@example.org", attachment).Commands)[0]);
            string message = Sent(subject);
            Assert.Contains("From: reports@welririx.example", message);
            Assert.Contains("To: ada@example.org", message);
            Assert.Contains("Cc: bob@example.org", message);
            // The regex takes the base64 body that follows the PDF part's filename header and a
            // blank line. It is decoded as ASCII, which is enough to find the PDF's text
            // operators.
            string pdf = Encoding.ASCII.GetString(Convert.FromBase64String(Regex.Match(message, "filename=\"[^\"]+\\.pdf\"\\r?\\n\\r?\\n([A-Za-z0-9+/=\\r\\n]+)").Groups[1].Value));
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains("(PermitId: 1001) Tj", pdf);
            // Sending also deletes the exported attachment.
            Assert.False(File.Exists(attachment));
        }

        [Fact]
        public void AttachmentOutsideTheReportFoldersIsRefusedAndCloseDeletesTheAttachment()
        {
            Browser email = OpenEmail("CrystalEmailPdf");
            string attachment = email.Value("ebAttachments");
            // A second Browser stays on the e-mail page so that it can post the close event later.
            Browser window = new Browser(email);
            // An existing file outside the export folder is refused through a validation command
            // on ebAttachments as if it did not exist, and that file is left in place.
            Assert.Equal(new[] { "validation", "ebAttachments", "Attachment file does not exist." }, Assert.Single(Send(email, "Refused", "", _site.WebPath("Reports/Permit.rpt")).Commands));
            Assert.True(File.Exists(_site.WebPath("Reports/Permit.rpt")));

            // Closing with the real attachment path deletes that attachment.
            Assert.Equal("close", Assert.Single(window.Post("ebAttachments=" + attachment, "__APPLETEVENT=OnClickCloseEmail").Commands)[0]);
            Assert.False(File.Exists(attachment));
        }

        [Fact]
        public void HtmlReportIsTheBodyAndItsFileIsRemoved()
        {
            Browser email = OpenEmail("CrystalEmailHtml");
            Assert.Contains("<H1>Building Permit</H1>", email.Value("HTMLComments"));
            // For an HTML-body report the rendered HTML becomes the message comments. No
            // attachment is set, and no exported file named after the report remains in Export.
            Assert.Equal("", email.Value("ebAttachments"));
            Assert.Empty(Directory.GetFiles(_site.WebPath("Export"), "Permit_by_e-mail_(Crystal,_HTML_body)*"));

            string subject = "Permit body " + Guid.NewGuid();
            Send(email, subject, "", "");
            Assert.Contains("<TR><TD>Applicant</TD><TD>Ada</TD></TR>", Sent(subject));
        }

        [Fact]
        public void ClosingTheViewerRemovesItsDocumentAndTheMarkedFiles()
        {
            // Files with the H8RPTDEL_ prefix, in the applet folder and in Export, must be removed
            // when the viewer closes. Files without the prefix must stay. The content written to
            // them does not matter.
            string[] marked = { "Core/ReportViewerApplet/H8RPTDEL_Old.htm", "Export/H8RPTDEL_Letter.xml", "Export/H8RPTDEL_Letter.html", "Export/H8RPTDEL_Permit.pdf" };
            string[] kept = { "Core/ReportViewerApplet/Kept.htm", "Export/Kept.pdf" };
            foreach (string file in marked.Concat(kept))
            {
                File.WriteAllText(_site.WebPath(file), "<HTML></HTML>");
            }
            try
            {
                Browser browser = new Browser(_site).StartReport("CrystalViewer", "param_Permit=1001", "param_Applicant=Ada");
                Assert.Contains("Building Permit", browser.Get("Core/ReportViewerApplet/WelririxReportViewer.aspx").Get("Core/ReportViewerApplet/CrystalReportStandalonePage.aspx").Html);

                // The close is posted from the start page, not from the viewer.
                Assert.Equal("Report viewer closed.", browser.Get("Default.aspx").Post("close=1").Result);
                // After the close the standalone page no longer renders the report, so its
                // document has been released.
                Assert.DoesNotContain("Building Permit", browser.Get("Core/ReportViewerApplet/CrystalReportStandalonePage.aspx").Html);
                Assert.All(marked, file => Assert.False(File.Exists(_site.WebPath(file)), file));
                Assert.All(kept, file => Assert.True(File.Exists(_site.WebPath(file)), file));
            }
            finally
            {
                // All six files are deleted in any case, so a failed check leaves nothing behind
                // for later runs.
                foreach (string file in marked.Concat(kept))
                {
                    File.Delete(_site.WebPath(file));
                }
            }
        }
    }
}
