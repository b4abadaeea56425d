/*
 * Tests CrystalReportDocument against real files in a temporary folder: loading the images that an
 * exported HTML report references, deleting the report together with those images, reporting a
 * missing report file, and writing and reading a timestamp comment in the HTML. Each test instance
 * creates its own folder when its fields are initialised, and xUnit calls Dispose after the test
 * to remove that folder recursively. Files written by one test therefore never reach another.
 */
using System;
using System.IO;
using Welririx.Core.ReportViewer;
using Xunit;

namespace Welririx.ReportViewer.Tests
{
    /// <summary>
    /// An exported HTML report and its images, through CrystalReportDocument.
    /// </summary>
    public class CrystalReportDocumentTests : IDisposable
    {
        /// <summary>
        /// The "N" format writes the GUID as 32 hex digits without dashes, so every test instance
        /// gets a folder name of its own.
        /// </summary>
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "crd-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            // true makes the delete recursive, so the images subfolder and anything left in it go
            // with the folder.
            _folder.Delete(true);
        }

        /// <summary>
        /// Every call writes the same file name, so a second call in one test overwrites the first
        /// report.
        /// </summary>
        private FileInfo WriteReport(string html)
        {
            string path = Path.Combine(_folder.FullName, "exportedreport.html");
            File.WriteAllText(path, html);
            return new FileInfo(path);
        }

        [Fact]
        public void LoadsReferencedImagesAndDeletesThemWithTheReport()
        {
            // Three files are written but only one is referenced, so the result shows that
            // LoadImages picks images by reference in the HTML and not by folder or extension.
            DirectoryInfo images = _folder.CreateSubdirectory("images");
            File.WriteAllText(Path.Combine(images.FullName, "chart_1.png"), "png");
            File.WriteAllText(Path.Combine(images.FullName, "other.png"), "png");
            File.WriteAllText(Path.Combine(images.FullName, "notes.txt"), "txt");
            FileInfo report = WriteReport("<HTML><BODY><img src=\"images/chart_1.png\"></BODY></HTML>");

            using (CrystalReportDocument document = new CrystalReportDocument())
            {
                document.ReportFile = report;
                document.DirectoryToImages = images;

                Assert.True(document.LoadImages().IsSuccess);
                Assert.Equal(new[] { "chart_1.png" }, document.ImagesForHTML.ConvertAll(image => image.Name).ToArray());

                // DeleteReportFile removes the report and the loaded image; the checks after the
                // using block show that the unreferenced files survive both this call and Dispose.
                Assert.True(document.DeleteReportFile().IsSuccess);
            }
            Assert.False(File.Exists(report.FullName));
            Assert.False(File.Exists(Path.Combine(images.FullName, "chart_1.png")));
            Assert.True(File.Exists(Path.Combine(images.FullName, "other.png")));
            Assert.True(File.Exists(Path.Combine(images.FullName, "notes.txt")));
        }

        [Fact]
        public void MissingReportFileGivesFileNotFound()
        {
            FileInfo report = WriteReport("<HTML></HTML>");
            using (CrystalReportDocument document = new CrystalReportDocument())
            {
                document.ReportFile = report;
                // ReportHTML is set directly; the file is then deleted and Refresh is called,
                // because FileInfo caches its state and Exists would otherwise still read true.
                document.ReportHTML = "<HTML></HTML>";
                report.Delete();
                report.Refresh();

                Assert.Equal(ResultCodes.FileNotFound, document.LoadImages().Code);
            }
        }

        [Fact]
        public void WritesAndReadsTheTimestampComment()
        {
            FileInfo report = WriteReport("<HTML><BODY>Report</BODY></HTML>");
            using (CrystalReportDocument document = new CrystalReportDocument())
            {
                document.ReportFile = report;
                // OriginalReportTimestamp is not set yet, so the write must leave the file
                // unchanged and clear WroteTimestampToHTMLFile.
                document.WriteReportTimestamp();
                Assert.False(document.WroteTimestampToHTMLFile);
                Assert.Equal("<HTML><BODY>Report</BODY></HTML>", File.ReadAllText(report.FullName));

                document.OriginalReportTimestamp = new DateTime(2026, 11, 2, 8, 30, 5);
                document.WriteReportTimestamp();
                Assert.True(document.WroteTimestampToHTMLFile);
                // The comment must come right after the opening HTML tag, separated by single
                // spaces, and its quoted value may hold neither quotes nor spaces.
                Assert.Matches("^<HTML> <!--\\* WELRIRIX8-TIMESTAMP=\"[^\" ]+\" --> <BODY>", File.ReadAllText(report.FullName));
                // Reading back through the document's own ReportFile must return the same time, to
                // the second.
                Assert.Equal(new DateTime(2026, 11, 2, 8, 30, 5), document.GetReportTimestamp(false));
            }

            // A stamp written by hand in the underscore-and-colon form is read through the
            // FileInfo overload by a fresh document that has no ReportFile set.
            FileInfo stamped = WriteReport("<HTML> <!--* WELRIRIX8-TIMESTAMP=\"2026-12-13_10:15:00\" --> </HTML>");
            using (CrystalReportDocument document = new CrystalReportDocument())
            {
                Assert.Equal(new DateTime(2026, 12, 13, 10, 15, 0), document.GetReportTimestamp(stamped));
            }
        }
    }
}
