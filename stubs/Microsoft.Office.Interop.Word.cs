// Stand-in for Microsoft Word through COM (Microsoft.Office.Interop.Word), which cannot be had here.
// Only a never-called private overload of ReportViewerApplet.AddReportBody uses it; every call into
// Word throws NotSupportedException.
using System;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>The Word application.</summary>
    public class ApplicationClass
    {
        public Documents Documents { get { return new Documents(); } }

        public Document ActiveDocument { get { throw new NotSupportedException("Microsoft Word is not available."); } }

        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            throw new NotSupportedException("Microsoft Word is not available.");
        }
    }

    /// <summary>The open documents of Word.</summary>
    public class Documents
    {
        public Document Open(ref object fileName, ref object confirmConversions, ref object readOnly, ref object addToRecentFiles,
            ref object passwordDocument, ref object passwordTemplate, ref object revert, ref object writePasswordDocument,
            ref object writePasswordTemplate, ref object format, ref object encoding, ref object visible,
            ref object openAndRepair, ref object documentDirection, ref object noEncodingDialog, ref object xmlTransform)
        {
            throw new NotSupportedException("Microsoft Word is not available.");
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
            throw new NotSupportedException("Microsoft Word is not available.");
        }
    }

    /// <summary>A Word document.</summary>
    public class Document
    {
        public Range Content { get { throw new NotSupportedException("Microsoft Word is not available."); } }
    }

    /// <summary>A range of a Word document.</summary>
    public class Range
    {
        public string Text { get { throw new NotSupportedException("Microsoft Word is not available."); } }
    }
}
