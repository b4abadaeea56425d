// Stand-in for the export part of the Crystal Reports engine (CrystalDecisions.CrystalReports.Engine),
// which cannot be had here. Each format gets the plainest document that shows the report title and the
// current parameter values: an <HTML> page (HTML40, HTML32), a one-page PDF in Helvetica
// (PortableDocFormat), an RTF document that Word opens (WordForWindows, served as application/msword)
// and the report definition itself with its current values (CrystalReport).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>Writes a report as a document of an export format.</summary>
    internal static class ReportExporter
    {
        /// <summary>The document bytes, with the content type and file extension of the format.</summary>
        internal static byte[] Export(ReportDocument report, ExportFormatType format, out string contentType, out string extension)
        {
            string title = report.Title;
            List<KeyValuePair<string, string>> values = report.DataDefinition.ParameterFields
                .Select(p => new KeyValuePair<string, string>(p.ParameterFieldName, p.CurrentValues.ToText())).ToList();
            switch (format)
            {
                case ExportFormatType.HTML32:
                case ExportFormatType.HTML40:
                    contentType = "text/html";
                    extension = ".htm";
                    return new UTF8Encoding(false).GetBytes(Html(title, values, format == ExportFormatType.HTML32));
                case ExportFormatType.PortableDocFormat:
                    contentType = "application/pdf";
                    extension = ".pdf";
                    return Pdf(title, values);
                case ExportFormatType.WordForWindows:
                    contentType = "application/msword";
                    extension = ".doc";
                    return Encoding.ASCII.GetBytes(Rtf(title, values));
                case ExportFormatType.CrystalReport:
                    contentType = "application/x-rpt";
                    extension = ".rpt";
                    // Writes the definition as XML text, unlike Crystal Reports, which saves .rpt
                    // files in a binary compound-file format.
                    return new UTF8Encoding(false).GetBytes(new XDocument(report.WriteDefinition()).ToString());
                default:
                    throw new EngineException("Export format not supported: " + format);
            }
        }

        private static string Html(string title, List<KeyValuePair<string, string>> values, bool html32)
        {
            StringBuilder html = new StringBuilder(html32
                ? "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2 Final//EN\">\n"
                : "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\n");
            html.Append("<HTML>\n<HEAD>\n<META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\n<TITLE>")
                .Append(HttpUtility.HtmlEncode(title)).Append("</TITLE>\n</HEAD>\n<BODY>\n<H1>")
                .Append(HttpUtility.HtmlEncode(title)).Append("</H1>\n<TABLE border=\"1\">\n<TR><TH>Parameter</TH><TH>Value</TH></TR>\n");
            foreach (KeyValuePair<string, string> value in values)
                html.Append("<TR><TD>").Append(HttpUtility.HtmlEncode(value.Key)).Append("</TD><TD>")
                    .Append(HttpUtility.HtmlEncode(value.Value)).Append("</TD></TR>\n");
            return html.Append("</TABLE>\n</BODY>\n</HTML>\n").ToString();
        }

        private static byte[] Pdf(string title, List<KeyValuePair<string, string>> values)
        {
            StringBuilder text = new StringBuilder("BT /F1 18 Tf 72 740 Td (" + PdfText(title) + ") Tj /F1 11 Tf 16 TL T*");
            foreach (KeyValuePair<string, string> value in values)
                text.Append(" T* (").Append(PdfText(value.Key + ": " + value.Value)).Append(") Tj");
            text.Append(" ET");

            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream"
            };
            // Every character is one byte (PdfText keeps to Latin-1), so string lengths are byte offsets.
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return pdf.ToString().Select(c => (byte)c).ToArray();
        }

        /// <summary>A PDF string body: \ ( ) escaped, control characters as spaces, others outside Latin-1 as '?'.</summary>
        private static string PdfText(string s)
        {
            StringBuilder text = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\\' || c == '(' || c == ')')
                    text.Append('\\').Append(c);
                else if (c < ' ')
                    text.Append(' ');
                else
                    text.Append(c > 0xFF || (c >= 0x7F && c < 0xA0) ? '?' : c);
            }
            return text.ToString();
        }

        private static string Rtf(string title, List<KeyValuePair<string, string>> values)
        {
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0\fswiss Helvetica;}}\f0\fs22{\b\fs36 ")
                .Append(RtfText(title)).Append(@"}\par\par ");
            foreach (KeyValuePair<string, string> value in values)
                rtf.Append(@"{\b ").Append(RtfText(value.Key)).Append(@":} ").Append(RtfText(value.Value)).Append(@"\par ");
            return rtf.Append("}").ToString();
        }

        /// <summary>RTF text: \ { } escaped, characters outside ASCII as \uN?.</summary>
        private static string RtfText(string s)
        {
            StringBuilder text = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\\' || c == '{' || c == '}')
                    text.Append('\\').Append(c);
                else if (c < ' ' || c > '~')
                    text.Append(@"\u").Append((short)c).Append('?');
                else
                    text.Append(c);
            }
            return text.ToString();
        }
    }
}
