using System;
using System.Reflection;
using System.Xml;
using Welririx.Core.Business;

namespace Welririx.Core.DataOutput
{
    /// <summary>
    /// Writes a component's data for a keyword report.
    /// </summary>
    public interface IKeywordSetup
    {
        Result DoComponentOutput(IComponent component, string templatePath, string outputFile);
    }

    /// <summary>
    /// Writes the values of a component that a keyword template names (//_KEYWORDS/_KEYWORD/@_NAME) as an
    /// XML file, &lt;_REPORT&gt; with an element per keyword, for the report's XSLT.
    /// </summary>
    public class KeywordSetup : Component, IKeywordSetup
    {
        public Result DoComponentOutput(IComponent component, string templatePath, string outputFile)
        {
            Result oResult = Result.Success;
            XmlDocument template = null;
            oResult += XmlUtils.LoadXMLDomFromFile(templatePath, ref template);
            if (oResult.IsSuccess)
            {
                XmlDocument output = new XmlDocument();
                XmlElement report = output.CreateElement("_REPORT");
                output.AppendChild(report);
                foreach (XmlAttribute name in template.SelectNodes("//_KEYWORDS/_KEYWORD/@_NAME"))
                {
                    PropertyInfo property = component.GetType().GetProperty(name.Value);
                    XmlElement keyword = output.CreateElement(name.Value);
                    keyword.InnerText = property == null ? string.Empty : Converter.CastToString(property.GetValue(component, null));
                    report.AppendChild(keyword);
                }
                output.Save(outputFile);
            }
            return oResult;
        }
    }
}
