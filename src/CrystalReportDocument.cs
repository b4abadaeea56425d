/*
 * Extends the Crystal Reports ReportDocument to manage a report exported as an HTML file, together
 * with the image files that HTML references. ReportHTML reads the text from ReportFile on first
 * use. LoadImages scans DirectoryToImages for files with a known image extension, extracts
 * filenames from the img src attributes of the HTML, and adds each matching directory image to
 * ImagesForHTML. DeleteImages and DeleteReportFile delete the files in that list.
 * WriteReportTimestamp embeds a timestamp comment in the HTML file, and GetReportTimestamp reads
 * it back through GetTagValue. ReportFile, and DirectoryToImages for images, must name existing
 * paths first; Dispose nulls the file and list fields and detaches this instance's AppDomain event
 * handlers.
 */
using System;
using System.Collections.Generic;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Welririx.Core.ReportViewer
{
    public class CrystalReportDocument : ReportDocument, IDisposable
    {
        #region Variables
        protected const string m_sCR_IMAGE_SEPARATOR = "_";
        /// <summary>
        /// Index of the first character; IsHTMLFile checks it for a leading dot.
        /// </summary>
        private const int STARTINDEX = 0;

        protected bool isCacheable;
        protected bool shareDBLogonInfo;
        /// <summary>
        /// Backs WroteTimestampToHTMLFile: reset to false at the start of every
        /// WriteReportTimestamp call and set to true only after the file has been rewritten.
        /// </summary>
        protected bool m_bWroteTimestampToFile = false;
        /// <summary>
        /// Used as the path for ReportFile when no FileInfo has been assigned, and passed into the
        /// cache key.
        /// </summary>
        protected string reportName;
        protected TimeSpan cacheTimeOut;
        /// <summary>
        /// Cached HTML text; while it is empty or only whitespace, reading ReportHTML loads it
        /// again from ReportFile.
        /// </summary>
        protected string m_sReportHTML = String.Empty;
        /// <summary>
        /// Bare filenames, without directories, taken from the img src attributes of the HTML by
        /// GetImagesInHTML and matched case-insensitively against the files in the image directory.
        /// </summary>
        protected List<String> m_lImageFilenamesForHTMLReport = new List<String>();
        protected DirectoryInfo m_dDirectoryToImages;
        /// <summary>
        /// Result list of LoadImages and the list DeleteImages deletes from; entries accumulate
        /// across calls until ResetImageList, and AddImage rejects duplicate full paths.
        /// </summary>
        protected List<FileInfo> m_lImagesForHTMLReport = new List<FileInfo>();
        /// <summary>
        /// Image files found in DirectoryToImages by LoadImagesDirectory; needed only while
        /// LoadImages filters them, after which it is cleared.
        /// </summary>
        protected List<FileInfo> m_lImagesInDirectory = new List<FileInfo>();
        /// <summary>
        /// Scratch list filled by GetFilesInDirectory and emptied again in the finally block of
        /// LoadImagesDirectory.
        /// </summary>
        protected List<FileInfo> m_lFilesInDirectory = new List<FileInfo>();
        protected FileInfo m_fReportFileInfo;
        protected FileInfo m_fTemporaryReportFileToLoad;
        /// <summary>
        /// Nullable so an unset stamp can be told apart; OriginalReportTimestamp maps null to
        /// DateTime.MinValue, which WriteReportTimestamp reads as no timestamp.
        /// </summary>
        protected DateTime? m_dOriginalReportTimestamp;

        #endregion

        #region Properties

        public virtual bool IsCacheable
        {
            get
            {
                return isCacheable;
            }
            set
            {
                isCacheable = value;
            }
        }

        public virtual bool ShareDBLogonInfo
        {
            get
            {
                return shareDBLogonInfo;
            }
            set
            {
                shareDBLogonInfo = value;
            }
        }

        public virtual TimeSpan CacheTimeOut
        {
            get { return this.cacheTimeOut; }
            set { this.cacheTimeOut = value; }
        }

        /// <summary>
        /// Returns a fresh, unconfigured instance; no field of this instance, such as the report
        /// file or the image lists, is carried over.
        /// </summary>
        public virtual ReportDocument CreateReport()
        {
            return new CrystalReportDocument();
        }


        /// <summary>
        /// this.GetType() passes the runtime type, so an instance of a subclass contributes its own
        /// type to the key rather than CrystalReportDocument.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request)
        {

            return RequestContext.BuildCompleteCacheKey(request, reportName, this.GetType(),
                                                    this.ShareDBLogonInfo);
        }

        public DateTime OriginalReportTimestamp
        {
            get
            {
                // DateTime.MinValue stands for not set, so a stored value equal to MinValue reads
                // the same as none.
                if (!m_dOriginalReportTimestamp.HasValue)
                    return DateTime.MinValue;

                return m_dOriginalReportTimestamp.Value;
            }
            set { m_dOriginalReportTimestamp = value; }
        }

        public bool WroteTimestampToHTMLFile
        {
            get { return m_bWroteTimestampToFile; }
            set { m_bWroteTimestampToFile = value; }
        }

        public List<FileInfo> ImagesForHTML
        {
            get
            {
                return m_lImagesForHTMLReport;
            }
            set
            {
                // An empty list is ignored and the current one kept, so this setter cannot clear
                // the list; ResetImageList does that. A non-empty list replaces the field by
                // reference, so later changes through either reference are shared.
                if (value.Count > 0)
                    m_lImagesForHTMLReport = value;

            }
        }

        public DirectoryInfo DirectoryToImages
        {
            get
            {
                // Never returns null: an unset directory is replaced by the root of the current
                // drive before returning.
                return ForceDirectoryToImages();
            }
            set
            {
                m_dDirectoryToImages = value;
            }
        }

        /// <summary>
        /// The fallback is stored in the field, so after the first read DirectoryToImages keeps
        /// pointing at that root until it is set again.
        /// </summary>
        private DirectoryInfo ForceDirectoryToImages()
        {
            try
            {
                if (m_dDirectoryToImages == null)
                    m_dDirectoryToImages = new DirectoryInfo("\\");
            }
            catch
            {
                m_dDirectoryToImages = new DirectoryInfo("\\");
            }       

            return m_dDirectoryToImages;
        }

        public FileInfo ReportFile
        {
            get
            {
                // With no assigned FileInfo, a new one is built from reportName on each read, so
                // repeated reads return different objects; the FileInfo constructor throws when
                // reportName is null or empty.
                if (this.m_fReportFileInfo != null)
                    return m_fReportFileInfo;
                else
                    return new FileInfo(this.reportName);

            }
            set
            {
                // A file that does not exist yet is ignored and the previous value kept; a null
                // value throws NullReferenceException.
                if (value.Exists)
                    m_fReportFileInfo = value;
            }

        }
        public virtual string ReportHTML
        {
            get
            {
                Result r = Result.Success;
                // Lazy load: only an empty or whitespace cache triggers LoadHTML, which needs
                // ReportFile to exist and to have an HTML extension.
                if (String.IsNullOrEmpty(m_sReportHTML.Trim()))
                {
                    try
                    {
                        r = LoadHTML();
                        if (r.IsSuccess)
                            return m_sReportHTML.Trim();

                        // This ResultException is caught by the handler below and wrapped again,
                        // so every load failure reaches the caller as a ResultException carrying a
                        // GeneralException result.
                        throw new ResultException(r);

                    }
                    catch (Exception e)
                    {
                        throw new ResultException(new Result(ResultCodes.GeneralException, ResultSeverity.Error, e));
                    }
                    
                }
                else
                {
                    // The returned text is trimmed, while the stored field keeps any surrounding
                    // whitespace.
                    return m_sReportHTML.Trim();
                }
            }
            set
            {                
                m_sReportHTML = value;                
            }
        }

        public FileInfo TemporaryHTMLFile
        {
            get
            {
                return m_fTemporaryReportFileToLoad;
            }
            set
            {
                // Only existing files are accepted; GetReportTimestamp(true) reads this file, so
                // it must be assigned before that call.
                if (value.Exists)
                    m_fTemporaryReportFileToLoad = value;
            }

        }

        private List<String> ImageFilenamesForHTMLReport
        {
            get
            {
                return m_lImageFilenamesForHTMLReport;
            }
            set
            {
                // As with the other list setters, an empty list is ignored; GetImagesInHTML clears
                // the list before assigning, so an HTML page without images still leaves it empty.
                if (value.Count > 0)
                    m_lImageFilenamesForHTMLReport = value;

            }
        }

        private List<FileInfo> ImagesInDirectory
        {
            get
            {
                return m_lImagesInDirectory;
            }
            set
            {
                if (value.Count > 0)
                    m_lImagesInDirectory = value;
            }
        }

        private List<FileInfo> FilesInImagesDirectory
        {
            get
            {
                return m_lFilesInDirectory;
            }
            set
            {
                if (value.Count > 0)
                    m_lFilesInDirectory = value;
            }
        }
        #endregion
        #region Interface Methods

        public Result LoadImages()
        {
            Result r = Result.Success;

            // Reading ReportHTML may load the file, and it throws ResultException if that fails;
            // this branch is reached when the loaded HTML file is empty or holds only whitespace.
            if (String.IsNullOrEmpty(this.ReportHTML))
            {
                r = new Result(ResultCodes.GeneralException, ResultSeverity.Error,
                                new Exception("ReportHTML property has not been set. Export the report as HTML and assign the ReportHTML property before using this method."));
            }
            else if (this.ReportFile == null || !this.ReportFile.Exists)
            {
                // if ReportFile is blank this is a problem.
                r = new Result(ResultCodes.FileNotFound, ResultSeverity.Error,
                                new Exception("ReportFile property has not been set or file is not found."));
            }
            else
            {
                // No errors :)
                r = LoadImagesDirectory();
                // The order matters: LoadImagesDirectory fills ImagesInDirectory, GetImagesInHTML
                // fills the filename list, and only then can each directory image be tested
                // against those names.
                if (r.IsSuccess)
                {
                    GetImagesInHTML();
                    foreach (FileInfo fi in ImagesInDirectory)
                    {
                        // AddImage without a flag skips files that no longer exist and any full
                        // path already in ImagesForHTML, so calling LoadImages twice adds no
                        // duplicates.
                        if (ImageFilenameInFilenamesForReport(fi))
                            this.AddImage(fi);
                    }
                    // The directory list is only an intermediate step; the matched images remain
                    // in ImagesForHTML.
                    ResetImagesInDirectoryList();
                }
            }
            return r;
        }

        /// <summary>
        /// Fills ImagesInDirectory with the files of DirectoryToImages whose extension maps to a
        /// known ImageType. Returns DirectoryNotFound when the directory does not exist; an unset
        /// directory falls back to the drive root.
        /// </summary>
        private Result LoadImagesDirectory()
        {
            Result r = Result.Success;

            if (!this.DirectoryToImages.Exists)
                r = new Result(ResultCodes.DirectoryNotFound, ResultSeverity.Error,
                                new Exception("DirectoryToImages property is not instantiated or the directory is not found."));
            else
            {
                // Both lists are cleared first, so files from an earlier scan or another directory
                // are not mixed in.
                ResetImagesInDirectoryList();
                ResetFilesInDirectoryList();
                GetFilesInDirectory(ref m_lFilesInDirectory, this.DirectoryToImages);

                try
                {
                    foreach (FileInfo fi in this.DirectoryToImages.GetFiles())
                    {
                        if (ReportViewerApplet.GetImageType( fi.Extension ) != ImageType.Unknown)
                            m_lImagesInDirectory.Add(fi);
                    }
                }
                catch (Exception e)
                {
                    // An exception while listing stops the scan; files added before it stay in
                    // ImagesInDirectory and the error is returned as a Result.
                    r = new Result(ResultCodes.GeneralException, ResultSeverity.Error, e);
                }
                finally
                {
                    ResetFilesInDirectoryList();
                }
            }
            return r;
        }
        public void AddImage(FileInfo image)
        {
            this.AddImage(image, false);
        }

        /// <summary>
        /// A missing file is added only when addIfNotExist is true; in either case, a file whose
        /// full path is already listed is skipped.
        /// </summary>
        public void AddImage(FileInfo image, bool addIfNotExist)
        {
            if (addIfNotExist || image.Exists)
                if (!ImageInList(image))
                    m_lImagesForHTMLReport.Add(image);
        }
        public void AppendImages(List<FileInfo> images)
        {
            AppendImages(images, false);
        }
        /// <summary>
        /// Each file goes through AddImage, so the same existence and duplicate rules apply to
        /// every element; a null list throws.
        /// </summary>
        public void AppendImages(List<FileInfo> images, bool addIfNotExist)
        {
            foreach (FileInfo fi in images)
                this.AddImage(fi, addIfNotExist);
        }

        public bool ImageExists(FileInfo image)
        {
            return image.Exists;
        }
        public bool ImageExists(string pathAndFile)
        {
            return File.Exists(pathAndFile.Trim());
        }

        /// <summary>
        /// Linear scan comparing trimmed full paths while ignoring case, so two paths that differ
        /// only in letter case count as the same image.
        /// </summary>
        public bool ImageInList(FileInfo image)
        {
            string pathAndFilename = image.FullName.Trim();
            foreach (FileInfo fi in this.ImagesForHTML)
                if (pathAndFilename.Equals(fi.FullName.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// Compares only the file name, not its directory, against each name taken from the HTML,
        /// ignoring case; an image named chart.png in any directory matches src="img/CHART.PNG".
        /// </summary>
        public bool ImageFilenameInFilenamesForReport(FileInfo image)
        {
            string filename = image.Name.Trim().ToUpper();
            foreach (String s in m_lImageFilenamesForHTMLReport)
                if (filename.Equals(s.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    return true;

            return false;
        }

        /// <summary>
        /// List.Remove uses the Equals method of FileInfo, which FileInfo does not override, so
        /// only the same instance that was added is removed, not another FileInfo for the same
        /// path.
        /// </summary>
        public void RemoveAnImage(FileInfo image)
        {
            m_lImagesForHTMLReport.Remove(image);
        }

       
        public void RemoveImages(List<FileInfo> images)
        {
            foreach (FileInfo fi in images)
                this.RemoveAnImage(fi);
        }
        /// <summary>
        /// Clears the result list in place; this is the only public way to empty it, since the
        /// ImagesForHTML setter ignores empty lists.
        /// </summary>
        public void ResetImageList()
        {
            m_lImagesForHTMLReport.Clear();
        }

        private void ResetImagesInDirectoryList()
        {
            m_lImagesInDirectory.Clear();
        }

        private void ResetFilesInDirectoryList()
        {
            m_lFilesInDirectory.Clear();
        }
        private void ResetImageFilenamesForHTMLReportList()
        {
            m_lImageFilenamesForHTMLReport.Clear();
        }

        private void ResetAllLists()
        {
            this.ResetFilesInDirectoryList();
            this.ResetImageFilenamesForHTMLReportList();
            this.ResetImageList();
            this.ResetImagesInDirectoryList();
        }

        private void GetFilesInDirectory(ref List<FileInfo> fileList, DirectoryInfo directoryToParse)
        {
            GetFilesInDirectory(ref fileList, directoryToParse, false);
        }
        /// <summary>
        /// With append false, the list is cleared first. A file is added only when no listed file
        /// has the same trimmed name ignoring case, so in append mode a.png from a second directory
        /// is skipped if A.PNG is already listed, whatever its directory.
        /// </summary>
        private void GetFilesInDirectory(ref List<FileInfo> fileList, DirectoryInfo directoryToParse, bool append)
        {
            bool bConflict = false;
            if (!append)
                fileList.Clear();
            if (directoryToParse.Exists)
            {
                FileInfo[] arrFileInfo = directoryToParse.GetFiles();
                foreach (FileInfo a in arrFileInfo)
                {
                    foreach (FileInfo c in fileList)
                    {
                        if (c.Name.Trim().ToLower().Equals(a.Name.Trim().ToLower()))
                        {
                            bConflict = true;
                            break;
                        }
                    }

                    if (!bConflict)
                        fileList.Add(a);
                    // Reset for the next directory file, since the flag is shared across
                    // iterations.
                    bConflict = false;
                }
            }
        }


        /// <summary>
        /// This method simply deletes the images in the <ImagesForHTML> that exist. Useful for cleaning out old reports
        /// from a particular directory.
        /// </summary>
        /// <returns></returns>
        public Result DeleteImages()
        {
            Result r = Result.Success;
            List<String> exceptionMessages = new List<String>();
            String newExceptionMessage = String.Empty;
  
            // Reloads the images first, so the list holds those referenced by the current HTML
            // plus any added earlier; if LoadImages fails, nothing is deleted and its result is
            // returned.
            r = this.LoadImages();
            if (r.IsSuccess)
            {
                foreach (FileInfo image in ImagesForHTML)
                {
                    try
                    {
                        image.Delete();
                    }
                    catch (Exception e)
                    {
                        // A failed delete does not stop the loop; each message is kept for the
                        // combined warning and is also logged.
                        exceptionMessages.Add("Unable to delete " + image.FullName + " : " + e.Message);
                        ServerApplication.LogEntry(ResultSeverity.Error, e.Message);
                    

                    }
                }
            }

            // Any failure replaces the result with a FileLoadError warning whose message joins
            // every failure with a newline. Deleted entries stay in ImagesForHTML.
            if (exceptionMessages.Count > 0)
            {
                newExceptionMessage = String.Join("\n", exceptionMessages.ToArray());

                Exception oException = new Exception(newExceptionMessage);
                r = new Result(ResultCodes.FileLoadError, ResultSeverity.Warning, oException);
            }

            return r;
        }

        /// <summary>
        /// Nothing happens when the report file does not exist. Otherwise the images are removed
        /// first, and only when DirectoryToImages exists. The report file is deleted only if the
        /// accumulated result is still a success.
        /// </summary>
        public Result DeleteReportFile()
        {
            Result r = Result.Success;



            try
            {
                if (this.ReportFile != null && this.ReportFile.Exists)
                {
                    if (this.DirectoryToImages.Exists)
                        r += this.DeleteImages();
                    if (r.IsSuccess)
                    {
                        try
                        {
                            this.ReportFile.Delete();
                        }
                        catch (System.Exception e)
                        {
                            r += new Result(34056L, ResultSeverity.Error, e);
                            ServerApplication.LogEntry(ResultSeverity.Error, e.Message);
                        }
                    }
                    
                }

                
            }
            catch (Exception e)
            {
                // Also catches exceptions thrown out of DeleteImages, such as the ResultException
                // that ReportHTML raises when the HTML cannot be loaded.
                r += new Result(ResultCodes.FileLoadError, ResultSeverity.Error, e);
            }

            return r;

        }

        /// <summary>
        /// Accepts an extension with or without the leading dot and compares case-insensitively. A
        /// dot is stripped only when the text is longer than three characters: ".html" becomes
        /// "html" and matches, while ".ht" keeps its dot, is compared as it is and returns false.
        /// Empty or whitespace input returns false.
        /// </summary>
        private bool IsHTMLFile(String extension)
        {


            bool b = false;

            extension = extension.Trim();
            if (!String.IsNullOrEmpty(extension))
            {
                if (extension[STARTINDEX] == '.' && extension.Length > 3)
                {
                    extension = extension.Substring(1, extension.Length - 1);
                    return IsHTMLFile(extension);
                }

                if (extension.Length >= 3)
                {
                    switch (extension.ToLower())
                    {
                        case "htm":
                        case "html":
                        case "shtml":
                        case "shtm":
                        case "dhtml":
                        case "dhtm":
                            b = true;
                            break;
                        default:
                            b = false;
                            break;
                    }
                }
            }
            return b;

        }
        private bool IsHTMLFile(FileInfo file)
        {
            return IsHTMLFile(file.Extension);
        }



        /// <summary>
        /// Reads the whole file with File.ReadAllText into the cache through the ReportHTML setter,
        /// and reports failures as Result values instead of throwing. An empty file succeeds and
        /// leaves an empty cache.
        /// </summary>
        private Result LoadHTML()
        {

            // A null or missing ReportFile stops here, before the extension check.
            Result r = TestReportFile();

            if (r.IsSuccess)
            {
                if (!IsHTMLFile(ReportFile))
                    r = new Result(ResultCodes.FileLoadError, ResultSeverity.Error,
                                    new Exception("ReportFile is not an HTML file; must be a valid HTML file in " +
                                                  "order to use LoadHTML() method."));
                else
                {
                    try
                    {
                        this.ReportHTML = File.ReadAllText(ReportFile.FullName);
                    }
                    catch (Exception e)
                    {
                        r = new Result(ResultCodes.GeneralException, ResultSeverity.Error, e);
                    }

                }
            }
            return r;
        }
        /// <summary>
        /// Returns NULLComponent for a null ReportFile, FileNotFound for a missing file, and
        /// GeneralException when the ReportFile getter itself throws, for example on an empty
        /// reportName.
        /// </summary>
        private Result TestReportFile()
        {
            Result r = Result.Success;


            try
            {
                if (ReportFile == null)
                {
                    r = new Result(ResultCodes.NULLComponent, ResultSeverity.Error,
                        new Exception("ReportFile property is null. Unable to load ReportFile."));
                }
                else if (!ReportFile.Exists)
                {
                    r = new Result(ResultCodes.FileNotFound, ResultSeverity.Error,
                                    new Exception("ReportFile property cannot find file " + ReportFile.FullName));
                }
            }
            catch (Exception e)
            {
                r = new Result(ResultCodes.GeneralException, ResultSeverity.Error, e);
            }

            return r;
        }

        /// <summary>
        /// Rebuilds the filename list from the current HTML; reading ReportHTML here may itself
        /// load the file.
        /// </summary>
        private void GetImagesInHTML()
        {
            #region GetImagesInHTML Method
            // Selects the parser: false uses the regular expression in ExtractImageSrc, true uses
            // the character scan in ParseImgTags.
            bool bUseParseTags = false;

            ResetImageFilenamesForHTMLReportList();
            if (bUseParseTags)
            {
                ParseImgTags();
            }
            else
            {
                // Requires the literal text <html> in any letter case; a page whose html tag
                // carries attributes, such as <html lang="en">, yields no filenames.
                if (!String.IsNullOrEmpty(this.ReportHTML.Trim()) && this.ReportHTML.ToLower().Contains("<html>") )
                {
                    this.ImageFilenamesForHTMLReport = ExtractImageSrc(this.ReportHTML);
                }
                
            }
            #endregion
        }

        /// <summary>
        /// Each match is an img tag whose attributes before and after src are name=value pairs in
        /// double or single quotes, separated by whitespace; an unquoted attribute value prevents a
        /// match. Only the filename part of each src value is kept, so src="images/chart_1.png"
        /// yields chart_1.png. Duplicates are kept.
        /// </summary>
        private List<String> ExtractImageSrc(String piHtmlText)
        {

            List<String> larrImgRelativeSources = new List<String>();

            Regex loHtmlRegex =
                new Regex("<img\\W+(?:\\w+=(?:\"[^\"]*\"|'[^']*')\\s+)*/?src\\s*=\\s*(?:\"(?<value>[^\"]*)\"|" +
                    "'(?<value>[^']*)')(?:\\s+\\w+=(?:\"[^\"]*\"|'[^']*'))*\\s*/?>", RegexOptions.IgnoreCase);
            for (Match loSrcQuery = loHtmlRegex.Match(piHtmlText); loSrcQuery.Success; loSrcQuery = loSrcQuery.NextMatch())
            {
                if (loSrcQuery.Groups["value"].Success)
                    larrImgRelativeSources.Add(Path.GetFileName(loSrcQuery.Groups["value"].Value));
            }
            return larrImgRelativeSources;
        }

        /// <summary>
        /// Character-scan alternative to ExtractImageSrc: for each "&lt;img " it copies the tag up
        /// to '&gt;', reads the src value with GetTagValue and keeps the filename part.
        /// </summary>
        private void ParseImgTags()
        {
            #region ParseImgTags Method
            String line = String.Empty;
            String goal = "img ";
            String attribute = " src";
            String value = String.Empty;
            char startTag = '<';
            char endTag = '>';
            char tagAssignment = '=';
            char tagDecorator = '\"';

            // After the report is loaded, read through the text to find the images referenced in the HTML. This is
            // to reduce the dependency on the image directory and have a more streamlined report.
            if (!String.IsNullOrEmpty(this.ReportHTML.Trim()) && this.ReportHTML.ToLower().Contains("<html>"))
            {

                // Since the process isn't happening on the same report, must eventually clear old values.
                this.ResetImageFilenamesForHTMLReportList();

                // IsSafeToSubstring(5, i, length) ensures the four characters after '<' exist
                // before Substring reads them. The inner copy loop leaves i on '>', which the
                // outer i++ then steps past.
                for (int i = 0; i < this.ReportHTML.Length; i++)
                {
                    // We've found a possible index for the goal start.
                    if (this.ReportHTML[i] == startTag && IsSafeToSubstring(goal.Length + 1, i, this.ReportHTML.Length) && this.ReportHTML.Substring(i + 1, goal.Length).ToLower().Equals(goal))
                    {
                        // Get the text from start to end of image tag. 

                        for (; i < this.ReportHTML.Length && this.ReportHTML[i] != endTag; i++)
                            line += Convert.ToString(this.ReportHTML[i]);

                        // This scenario processes common errors from the HTML tags.
                        if (line[line.Length - 1] != endTag)
                            line += endTag;

                        // find the value in the image tag.
                        value = GetTagValue(line, attribute, startTag, endTag, tagAssignment, tagDecorator);

                        // Get just the filename without relative references.
                        value = GetFileName(value);

                        if (!String.IsNullOrEmpty(value.Trim()))
                        {
                            m_lImageFilenamesForHTMLReport.Add(value.Trim());
                        }
                        // Cleared so the next tag starts from an empty buffer.
                        line = String.Empty;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns the text after the last '/' or '\', or the whole trimmed text when there is
        /// none; "../img/a.png" gives "a.png", and a path ending in a slash gives an empty string.
        /// </summary>
        private String GetFileName(String pathAndFile)
        {
            String sFile = String.Empty;
            pathAndFile = pathAndFile.Trim();

            if (!String.IsNullOrEmpty(pathAndFile))
            {
                // we search backwards for the first slash it finds.
                for (int i = pathAndFile.Length - 1; i >= 0; i--)
                {
                    if (pathAndFile[i] == '\\' || pathAndFile[i] == '/')
                        break;
                    else
                        sFile = Convert.ToString(pathAndFile[i]) + sFile;
                }
            }
            return sFile;
        }
        /// <summary>
        /// Returns the value of attribute="value" within a single tag string. The tag must start
        /// with startTag and end with endTag. Its inner text is split on spaces, and the first
        /// token that starts with the attribute name followed by the assignment character is read.
        /// Matching is case-sensitive, and a value containing a space is cut at that space because
        /// the split comes first.
        /// </summary>
        private string GetTagValue(string line, string attribute, char startTag, char endTag, char assignment, char decorator)
        {
            #region GetTagValue Method
            
            
            String value = String.Empty;
            String token = String.Empty;
            char delimiter = ' ';
            bool beginFound = false;
            bool endFound = false;
            bool escapeLoop = false;
            bool assignOccurred = false;
            bool postAssign = false;
            attribute = attribute.Trim();
            line = line.Trim();

            if (!String.IsNullOrEmpty(line) || !String.IsNullOrEmpty(attribute))
            {
                // Besides the shape checks, no marker character may be the space, since the space
                // is the split delimiter.
                if (startTag != delimiter &&
                    endTag != delimiter &&
                    assignment != delimiter &&
                    decorator != delimiter &&
                    line[0] == startTag &&
                    line[line.Length - 1] == endTag &&
                    line.Length >= 3)
                {
                    // Trim begin and end tags.
                    line = line.Substring(1, line.Length - 2);

                    if (!String.IsNullOrEmpty(line.Trim()) && line.Length > 1)
                    {
                        // split string and check for attributes.
                        string[] splitter = line.Split(delimiter);
                        int j;
                        for (int i = 0; i < splitter.Length; i++)
                        {
                            token = splitter[i].Trim();
                            // IsSafeToSubstring here requires the token to be longer than the
                            // attribute; the further checks require at least two characters after
                            // the name, with the assignment character directly after it, so for
                            // src="a.png" token[3] is '='.
                            if (IsSafeToSubstring(attribute.Length, 0, token.Length) &&
                                token.Substring(0, attribute.Length).Equals(attribute) &&
                                attribute.Length + 2 < token.Length &&
                                token[attribute.Length + 1] != delimiter &&
                                token[attribute.Length] == assignment)
                            {
                                // strip the attribute value
                                beginFound = false;
                                // Starts two past the name, skipping the assignment character and
                                // the one after it, normally the opening quote, so the first
                                // decorator met is the closing quote. For src="a.png" the loop
                                // starts at 'a', copies a.png and sets beginFound on the closing
                                // quote.
                                for (j = attribute.Length + 2; j < token.Length; j++)
                                {
                                    if (token[j] == decorator && !beginFound)
                                        beginFound = true;
                                    else if (token[j] == decorator && beginFound != false)
                                        postAssign = true;
                                    else if (token[j] == delimiter)
                                    {
                                        if (!beginFound)
                                            postAssign = true;
                                        else
                                            assignOccurred = true;
                                    }
                                    else
                                        assignOccurred = true;

                                    if (assignOccurred)
                                        value += Convert.ToString(token[j]);

                                    assignOccurred = false;

                                    // A second decorator after beginFound, or a delimiter before
                                    // it, ends the search; the two index assignments below force
                                    // both loops to exit.
                                    if (postAssign)
                                    {
                                        endFound = true;
                                        escapeLoop = true;
                                    }

                                    if (endFound) // out of the token loop
                                        j = token.Length;
                                    if (escapeLoop) // out of the splitter loop.
                                        i = splitter.Length;
                                }
                            }
                        }
                    }
                }
            }
            return value.Trim();


            #endregion
        }

        /// <summary>
        /// True when lengthToSub characters starting at index fit inside a text of length
        /// lengthOfText. lengthToSub must also be strictly less than the text length, so (4, 0, 4)
        /// returns false while (4, 0, 5) returns true; a negative index or length returns false.
        /// </summary>
        private bool IsSafeToSubstring(int lengthToSub, int index, int lengthOfText)
        {
            bool b = true;
            if (index >= lengthOfText ||
                index < 0 ||
                lengthToSub < 0 ||
                lengthToSub >= lengthOfText)
                b = false;
            else if (index + lengthToSub - 1 >= lengthOfText)
                b = false;

            return b;
        }
        public bool ReportFileExists()
        {
            if (this.ReportFile == null)
                return false;
            else
                return this.ReportFile.Exists;
        }
        /// <summary>
        /// Inserts a comment with OriginalReportTimestamp after each uppercase "&lt;HTML&gt;" and
        /// rewrites the file, but only when OriginalReportTimestamp is set.
        /// </summary>
        public void WriteReportTimestamp()
        {
            // Cleared first, so a skipped or failed run reports false.
            WroteTimestampToHTMLFile = false;
            String stringToMatch = "<HTML>";
            // Nothing is written when OriginalReportTimestamp was never set, since it then reads
            // as DateTime.MinValue.
            if (this.ReportFile.Exists && OriginalReportTimestamp != DateTime.MinValue)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(this.ReportFile.FullName))
                    {
                        // The file text replaces the cached ReportHTML, so after this call the
                        // cache matches the rewritten file.
                        this.ReportHTML = sr.ReadToEnd();
                    }

                    if (!String.IsNullOrEmpty(this.ReportHTML))
                    {
                        // String.Replace is case-sensitive, so a lowercase <html> gets no comment,
                        // though the file is still rewritten below; each call inserts one more
                        // comment after every match.
                        this.ReportHTML = this.ReportHTML.Replace(stringToMatch, stringToMatch + GenerateTimeStampComment(OriginalReportTimestamp));
                    }

                    // StreamWriter overwrites the whole file, using its default UTF-8 encoding.
                    using (StreamWriter sw = new StreamWriter(this.ReportFile.FullName))
                    {
                        sw.Write(this.ReportHTML);
                    }
                    // Reached only after the write completes. Any exception above is swallowed by
                    // the empty catch and leaves the flag false, so callers check
                    // WroteTimestampToHTMLFile to learn the outcome.
                    WroteTimestampToHTMLFile = true;
                }
                catch
                {
                }

            }
        }

        /// <summary>
        /// true reads TemporaryHTMLFile, which must have been assigned; false reads ReportFile.
        /// </summary>
        public DateTime GetReportTimestamp(Boolean useTemporaryReportFile)
        {
            if (useTemporaryReportFile)
                return GetReportTimestamp(this.TemporaryHTMLFile);
            else
                return GetReportTimestamp(this.ReportFile);
        }
        /// <summary>
        /// Returns DateTime.MinValue when the file is missing, holds no timestamp comment, or the
        /// value cannot be parsed. The whole trimmed file is handed to GetTagValue as if it were
        /// one tag, which relies on the file starting with '&lt;' and ending with '&gt;'.
        /// </summary>
        public DateTime GetReportTimestamp(FileInfo htmlFileToLoad)
        {
            
            DateTime d = DateTime.MinValue;
            String reportText = String.Empty;
            String stampValue = String.Empty;

            char startTag = '<';
            char endTag = '>';
            char tagAssignment = '=';
            char tagDecorator = '\"';

            
            if (htmlFileToLoad.Exists)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(htmlFileToLoad.FullName))
                    {
                        reportText = sr.ReadToEnd();
                    }

                    reportText = reportText.Trim();
                        
                    if (!String.IsNullOrEmpty(reportText))
                    {
                        stampValue = GetTagValue(reportText, "WELRIRIX8-TIMESTAMP",
                            startTag, endTag, tagAssignment, tagDecorator);
                    }

                    if (!String.IsNullOrEmpty(stampValue.Trim()))
                    {
                        // Undoes the underscore substitution made by GenerateTimeStampComment.
                        // Convert.ToDateTime parses with the current culture, so the stamp reads
                        // back only under a culture that accepts the format it was written in.
                        stampValue = stampValue.Replace('_', ' ');
                        d = Convert.ToDateTime(stampValue.Trim());
                    }

                }
                catch
                {
                    //toss it out...return DateTime.Minvalue;
                }
            }
            return d;
        }

        /// <summary>
        /// Builds the comment that WriteReportTimestamp inserts. The DateTime is formatted with the
        /// current culture and its spaces become underscores, so the quoted value stays a single
        /// token when GetTagValue splits the document on spaces.
        /// </summary>
        private String GenerateTimeStampComment(DateTime timeToPut)
        {

            String timePlaceHolder = "{TS}";

            String commentToEmbed = " <!--* WELRIRIX8-TIMESTAMP=\"" + timePlaceHolder + "\" --> ";

            return commentToEmbed.Replace(timePlaceHolder, Convert.ToString(timeToPut).Replace(' ', '_'));
        }

        public string MapPath(string path)
        {
            return MapPath(path, true);
        }

        /// <summary>
        /// Paths that IsPhysicalPath recognises are returned unchanged. Others are mapped with
        /// HttpContext.Current.Server.MapPath, so a current HTTP request is required. With useRoot
        /// true, reports/a.htm becomes ~\reports/a.htm and resolves under the application root;
        /// paths already starting with ~\ or ~/ are left as they are.
        /// </summary>
        public string MapPath(string path, bool useRoot)
        {
            if (!IsPhysicalPath(path))
            {
                if (!path.StartsWith(@"~\") && !path.StartsWith("~/"))
                {
                    if (useRoot)
                        path = @"~\" + path;
                }

                return HttpContext.Current.Server.MapPath(path.Trim());
            }
            else
                return path;
        }

        /// <summary>
        /// True when the path contains ":\\", e.g. "C:\\reports", a physical drive path.
        /// </summary>
        private bool IsPhysicalPath(String path)
        {
            bool b = false;
            for (int i = 0; i < path.Length; i++)
            {
                // Only a colon directly followed by a backslash counts, so UNC paths and
                // C:/reports return false and go through Server.MapPath.
                if (path[i] == ':' && i + 1 < path.Length)
                {
                    if (path[i + 1] == '\\')
                    {
                        b = true;
                        break;
                    }
                }
            }
            return b;
        }


            #endregion

        #region Disposal Methods 
        /// <summary>
        /// Runs the full cleanup, then suppresses the finalizer, which would otherwise still run
        /// for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads the private _domainUnload and _processExit fields of AppDomain by reflection to
        /// reach their handler lists. It then unsubscribes every handler whose target object is
        /// this instance, so those events no longer hold a reference to it.
        /// </summary>
        private void CleanGlobalEvents()
        {
            
            Delegate[] arrDelegates;
            // GetField returns null if the runtime has no field by this name (Mono has neither);
            // there is then no handler list to clean.
            Delegate delegatedDomainEvents = (Delegate)typeof(AppDomain).GetField("_domainUnload",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue
                    (AppDomain.CurrentDomain);
            arrDelegates = delegatedDomainEvents?.GetInvocationList() ?? new Delegate[0];
            Delegate d;

            for (short iCounter = 0; iCounter < arrDelegates.Length; iCounter++)
            {
                d = arrDelegates[iCounter];
                // Static handlers have a null Target and are left alone.
                if (d.Target != null && d.Target.Equals(this))
                    AppDomain.CurrentDomain.DomainUnload -= (EventHandler)d;
            }

            Delegate delegatedProcessEvents = (Delegate)typeof(AppDomain).GetField("_processExit",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue
                    (AppDomain.CurrentDomain);
            arrDelegates = delegatedProcessEvents?.GetInvocationList() ?? new Delegate[0];

            for (short iCounter = 0; iCounter < arrDelegates.Length; iCounter++)
            {
                d = arrDelegates[iCounter];
                if (d.Target != null && d.Target.Equals(this))
                    AppDomain.CurrentDomain.ProcessExit -= (EventHandler)d;
            }
        }
        /// <summary>
        /// All work happens only when disposing is true; the finalizer path does nothing here and
        /// does not call base. Afterwards the list fields are null, so AddImage, ResetImageList or
        /// LoadImages throw NullReferenceException if the instance is used again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // cleanup managed objects.
                if (m_lImagesForHTMLReport != null)
                    m_lImagesForHTMLReport = null;
                if (m_dDirectoryToImages != null)
                    m_dDirectoryToImages = null;
                if (m_lImagesInDirectory != null)
                    m_lImagesInDirectory = null;
                if (m_fReportFileInfo != null)
                    m_fReportFileInfo = null;
                if (m_lFilesInDirectory != null)
                    m_lFilesInDirectory = null;
                if (m_lImageFilenamesForHTMLReport != null)
                    m_lImageFilenamesForHTMLReport = null;
                if (m_fTemporaryReportFileToLoad != null)
                    m_fTemporaryReportFileToLoad = null;

                // This is simply polymorphism, the class needs to cleanout some stuff we didn't write (Crystal)
                this.Close();

                // This is for custom disposal.
                base.Dispose(disposing);

                // Remove Global Events.
                this.CleanGlobalEvents();

                // Collect the resources.
                GC.Collect();
                // Blocks until the finalizers queued by the preceding collection have run, so
                // Dispose does not return before then.
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Calls Dispose(false), which does no cleanup in this class.
        /// </summary>
        ~CrystalReportDocument()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
