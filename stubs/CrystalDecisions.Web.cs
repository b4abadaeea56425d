// Stand-in for the Crystal Reports web viewer (CrystalDecisions.Web), which cannot be had here.
// CrystalReportViewer renders its ReportSource (a ReportDocument) as plain HTML: the title, a text input
// per parameter named UniqueID + "$" + parameter name holding the current values, and a submit button
// named UniqueID ("Refresh") that posts back to the viewer itself. When the postback is raised the
// posted inputs are read into ParameterFieldInfo as one discrete value each (converted to the
// parameter's kind; an input that does not convert, or is empty for a non-string parameter, is left out).
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Web
{
    /// <summary>Which panel the viewer shows beside the report.</summary>
    public enum ToolPanelViewType { None, GroupTree, ParameterPanel }

    /// <summary>A web control that posts back with parameter values.</summary>
    public class CrystalReportViewerBase : WebControl, IPostBackEventHandler
    {
        public CrystalReportViewerBase() : base(HtmlTextWriterTag.Div)
        {
            ParameterFieldInfo = new ParameterFields();
        }

        /// <summary>The parameter values posted back to the viewer.</summary>
        public ParameterFields ParameterFieldInfo { get; set; }

        /// <summary>Reads the posted parameter values into ParameterFieldInfo.</summary>
        public virtual void RaisePostBackEvent(string eventArgument)
        {
            LoadPostedValues();
        }

        /// <summary>The definition of the named parameter, or null.</summary>
        protected virtual ParameterFieldDefinition FindParameter(string name) { return null; }

        private void LoadPostedValues()
        {
            ParameterFieldInfo.Clear();
            if (Page == null)
                return;
            NameValueCollection form = Page.Request.Form;
            string prefix = UniqueID + "$";
            foreach (string key in form.AllKeys.Where(k => k != null && k.StartsWith(prefix, StringComparison.Ordinal)))
            {
                string name = key.Substring(prefix.Length);
                ParameterFieldDefinition definition = FindParameter(name);
                ParameterValueKind kind = definition == null ? ParameterValueKind.StringParameter : definition.ParameterValueKind;
                string text = form[key] ?? "";
                if (text.Length == 0 && kind != ParameterValueKind.StringParameter)
                    continue;
                object value;
                try
                {
                    value = ValueText.Parse(text, kind);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    continue;
                }
                ParameterField field = new ParameterField { Name = definition == null ? name : definition.ParameterFieldName };
                field.CurrentValues.Add(new ParameterDiscreteValue { Value = value });
                if (!ParameterFieldInfo.Contains(field.Name))
                    ParameterFieldInfo.Add(field);
            }
        }
    }

    /// <summary>Shows a report document as HTML with its parameters and a Refresh button.</summary>
    public class CrystalReportViewer : CrystalReportViewerBase
    {
        /// <summary>The report to show: a ReportDocument.</summary>
        public object ReportSource { get; set; }

        /// <summary>Whether the group tree is shown; this viewer has none.</summary>
        public bool DisplayGroupTree { get; set; }

        /// <summary>The panel shown beside the report; this viewer has none.</summary>
        public ToolPanelViewType ToolPanelView { get; set; }

        protected override ParameterFieldDefinition FindParameter(string name)
        {
            ReportDocument report = ReportSource as ReportDocument;
            return report == null ? null : report.DataDefinition.ParameterFields.FirstOrDefault(
                p => string.Equals(p.ParameterFieldName, name, StringComparison.OrdinalIgnoreCase));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            ReportDocument report = ReportSource as ReportDocument;
            if (report == null)
                return;
            writer.RenderBeginTag(HtmlTextWriterTag.H2);
            writer.WriteEncodedText(report.Title);
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            int index = 0;
            foreach (ParameterFieldDefinition parameter in report.DataDefinition.ParameterFields)
            {
                string inputId = ClientID + "_p" + index++;
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.AddAttribute(HtmlTextWriterAttribute.For, inputId);
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.WriteEncodedText(parameter.ParameterFieldName);
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
                writer.AddAttribute(HtmlTextWriterAttribute.Id, inputId);
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$" + parameter.ParameterFieldName);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, parameter.CurrentValues.ToText());
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "submit");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, "Refresh");
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }
}
