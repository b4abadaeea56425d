/*
 * Declares the shared report types: enums for email delivery, image formats and report file
 * formats, a ReportFile struct pairing a FileInfo with its format, and the numeric result codes
 * used in Result values.
 */
using System;
using System.IO;
using System.Resources;

namespace Welririx.Core.ReportViewer
{
    public enum EmailDeliveryType
    {
        Body,
        Attachment,
        None
    }

    /// <summary>
    /// The image scan in CrystalReportDocument keeps only files whose extension maps to a value
    /// other than Unknown.
    /// </summary>
    public enum ImageType
    {
        JPEG,
        PNG,
        Bitmap,
        Gif,
        Unknown
    }
    public enum ReportFileType
    {
        CrystalReportDocument,
        HTM, 
        HTML,
        SHTML,
        DHTML,
        XML,
        RTF,
        Text
    }
    /// <summary>
    /// As a struct, default(ReportFile) has a null File and FileType CrystalReportDocument, the
    /// first enum member with value 0; copies share the same FileInfo.
    /// </summary>
    public struct ReportFile 
    {
        private FileInfo _file;
        private ReportFileType _typeOfFile;
        public ReportFileType FileType 
        {
            get { return _typeOfFile; }
            set { _typeOfFile = value; }
        }
        public FileInfo File 
        {
            get { return _file; }
            set { _file = value; }
        }
        /// <summary>
        /// Derived from FileType alone, not from the file's extension: CrystalReportDocument, XML
        /// and Text give false, and every other type, RTF included, gives true.
        /// </summary>
        public Boolean IsHTML
        {
            get
            {
                bool isHTML = false;
                switch (FileType)
                {
                    case ReportFileType.CrystalReportDocument:
                    case ReportFileType.XML:
                    case ReportFileType.Text:
                        isHTML = false;
                        break;
                    case ReportFileType.RTF:
                    default:
                        isHTML = true;
                        break;
                }
                return isHTML;
            }
        }

        public ReportFile(ReportFileType fileType, FileInfo file)
        {
            _typeOfFile = fileType;
            _file = file;
        }
    }
    
    #region Result Exception
    /// <summary>
    /// The codes run consecutively from 32025 to 32049, except that 32048 is absent;
    /// CrystalReportDocument reports FileNotFound, DirectoryNotFound, GeneralException and others
    /// through them.
    /// </summary>
    [Obsolete("This functionality has been moved to Welririx.Core.ResultCodes.Reports")]
    public struct ResultCodes
    {
        public const Int64 ReportAccessDenied = 32025L;
        public const Int64 UnknownReportType = 32026L;
        public const Int64 UnsupportedReportType = 32027L;
        public const Int64 UrlParameterEncodingFailed = 32028L;
        public const Int64 ParameterValueMissing = 32029L;
        public const Int64 FileLoadError = 32030L;
        public const Int64 ParameterConfigurationMissing = 32031L;
        public const Int64 ParameterValueNull = 32032L;
        public const Int64 ParameterValueWrongType = 32033L;
        public const Int64 OptionValueMissing = 32034L;
        public const Int64 UnableToSetCrystalReportParameters = 32035L;
        public const Int64 NULLComponent = 32036L;
        public const Int64 LogOnException = 32037L;
        public const Int64 DataSourceException = 32038L;
        public const Int64 LoadSaveReportException = 32039L;
        public const Int64 EngineException = 32040L;
        public const Int64 GeneralException = 32041L;
        public const Int64 SmtpNotConfigured = 32042L;
        public const Int64 DirectoryNotFound = 32043L;
        public const Int64 FileNotFound = 32044L;
        public const Int64 AccessDenied = 32045L;
        public const Int64 InvalidUrl = 32046L;
        public const Int64 UrlExceedsMaximumLengthForIE = 32047L;        
        public const Int64 StateValueMissingOrNull = 32049L;
    }
    #endregion
}
