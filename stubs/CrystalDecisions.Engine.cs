// Stand-in for the Crystal Reports engine (CrystalDecisions.CrystalReports.Engine): a renderer that
// cannot be had here. ReportDocument.Load reads a plain XML report definition of this stand-in's own
// instead of a real .rpt file:
//
//   <Report title="Sales">
//     <Parameter name="Region" kind="StringParameter" range="false">
//       <Value>North</Value>                      (optional current discrete values; <Value/> is null)
//       <Range start="1" end="9" lower="BoundInclusive" upper="BoundExclusive"/>   (optional ranges)
//     </Parameter>
//     <Table name="Orders" location="dbo.Orders">
//       <Attribute name="QE_DatabaseType" value="OLE DB (ADO)"/>
//       <Attribute name="QE_ServerDescription" value="SQLSERVER"/>
//       <LogonProperty name="Provider" value="SQLOLEDB"/>
//     </Table>
//     <Subreport name="Detail"> ...the same children as Report... </Subreport>
//   </Report>
//
// kind is a ParameterValueKind name (default StringParameter); range="true" makes the parameter
// DiscreteOrRangeKind.RangeValue, anything else DiscreteValue. Values are invariant text (dates
// yyyy-MM-dd[ HH:mm:ss]); a missing start/end of a Range means no bound unless lower/upper say otherwise.
// Each Attribute becomes a pair of the table's ConnectionInfo.Attributes.Collection; the LogonProperty
// elements together become the pair "QE_LogonProperties" whose Value is a DbConnectionAttributes.
// A file that cannot be read or is not this XML throws LoadSaveReportException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>A report loaded from a definition file, with its parameters, tables and subreports.</summary>
    public class ReportDocument : System.ComponentModel.Component
    {
        private XElement _definition;
        private string _fileName;
        private DataSet _dataSource;
        private readonly Dictionary<string, ReportDocument> _subreports = new Dictionary<string, ReportDocument>(StringComparer.OrdinalIgnoreCase);

        public ReportDocument() { Clear(); }

        /// <summary>The path the report was loaded from.</summary>
        public string FileName { get { return _fileName; } }

        public DataDefinition DataDefinition { get; private set; }

        public Database Database { get; private set; }

        public ReportDefinition ReportDefinition { get; private set; }

        /// <summary>The report title (the file name without extension if the definition has none).</summary>
        internal string Title { get; private set; }

        /// <summary>The data set given by SetDataSource, or null.</summary>
        internal DataSet DataSource { get { return _dataSource; } }

        /// <summary>Loads the report definition at the path; throws LoadSaveReportException if it cannot.</summary>
        public virtual void Load(string filename)
        {
            XElement root;
            try
            {
                using (FileStream stream = File.OpenRead(filename))
                {
                    root = XDocument.Load(stream).Root;
                }
                if (root.Name.LocalName != "Report")
                    throw new FormatException("The root element is not <Report>.");
                Clear();
                Read(root, Path.GetFileNameWithoutExtension(filename));
            }
            catch (Exception e)
            {
                Clear();
                throw new LoadSaveReportException("Load report failed: " + filename + ". " + e.Message, e);
            }
            _fileName = filename;
        }

        /// <summary>Unloads the report.</summary>
        public virtual void Close()
        {
            foreach (ReportDocument subreport in _subreports.Values)
                subreport.Close();
            Clear();
        }

        /// <summary>Sets the current values of the named parameter; throws EngineException for an unknown name.</summary>
        public virtual void SetParameterValue(string name, object val)
        {
            ParameterFieldDefinition field = DataDefinition.ParameterFields.FirstOrDefault(
                p => string.Equals(p.ParameterFieldName, name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
                throw new EngineException("Invalid parameter field name: " + name);

            ParameterValues values = new ParameterValues();
            if (val is ParameterValues)
                values.AddRange((ParameterValues)val);
            else if (val is Array)
                values.AddRange(((Array)val).Cast<object>().Select(o => o as ParameterValue ?? new ParameterDiscreteValue { Value = o }));
            else
                values.Add(val as ParameterValue ?? new ParameterDiscreteValue { Value = val });
            field.CurrentValues = values;
        }

        /// <summary>Keeps the data set the report is to show.</summary>
        public virtual void SetDataSource(DataSet dataSet) { _dataSource = dataSet; }

        /// <summary>The named subreport (the same document on each call); throws EngineException if there is none.</summary>
        public virtual ReportDocument OpenSubreport(string subreportName)
        {
            ReportDocument subreport;
            if (_subreports.TryGetValue(subreportName ?? "", out subreport))
                return subreport;

            XElement element = _definition == null ? null : _definition.Elements("Subreport").FirstOrDefault(
                s => string.Equals((string)s.Attribute("name"), subreportName, StringComparison.OrdinalIgnoreCase));
            if (element == null)
                throw new EngineException("Invalid subreport name: " + subreportName);
            subreport = new ReportDocument();
            subreport.Read(element, subreportName);
            subreport._fileName = _fileName;
            _subreports[subreportName] = subreport;
            return subreport;
        }

        /// <summary>Writes the report in the format to the file.</summary>
        public virtual void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            string contentType, extension;
            File.WriteAllBytes(fileName, ReportExporter.Export(this, formatType, out contentType, out extension));
        }

        /// <summary>Writes the report in the format as the whole response, inline or as an attachment, and ends the
        /// response: what the page writes after it is not sent.</summary>
        public virtual void ExportToHttpResponse(ExportFormatType formatType, HttpResponse response, bool asAttachment, string attachmentName)
        {
            string contentType, extension;
            byte[] bytes = ReportExporter.Export(this, formatType, out contentType, out extension);
            response.Clear();
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", (asAttachment ? "attachment" : "inline") + "; filename=\"" + attachmentName + extension + "\"");
            response.BinaryWrite(bytes);
            response.Flush();
            response.SuppressContent = true;
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>The definition with the current parameter values and table locations.</summary>
        internal XElement WriteDefinition()
        {
            XElement copy = _definition == null ? new XElement("Report", new XAttribute("title", Title)) : new XElement(_definition);
            copy.Elements("Parameter").Remove();
            copy.AddFirst(DataDefinition.ParameterFields.Select(p => new XElement("Parameter",
                new XAttribute("name", p.ParameterFieldName),
                new XAttribute("kind", p.ParameterValueKind),
                new XAttribute("range", p.DiscreteOrRangeKind == DiscreteOrRangeKind.RangeValue ? "true" : "false"),
                p.CurrentValues.Select(WriteValue))));
            foreach (XElement element in copy.Elements("Table"))
            {
                Table table = Database.Tables.FirstOrDefault(t => t.Name == (string)element.Attribute("name"));
                if (table != null)
                    element.SetAttributeValue("location", table.Location);
            }
            return copy;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        private void Clear()
        {
            _definition = null;
            _fileName = null;
            _dataSource = null;
            _subreports.Clear();
            Title = string.Empty;
            DataDefinition = new DataDefinition(new List<ParameterFieldDefinition>());
            Database = new Database(new List<Table>());
            ReportDefinition = new ReportDefinition(new List<ReportObject>());
        }

        /// <summary>Reads a Report or Subreport element.</summary>
        private void Read(XElement element, string defaultTitle)
        {
            _definition = element;
            Title = (string)element.Attribute("title") ?? defaultTitle;
            DataDefinition = new DataDefinition(element.Elements("Parameter").Select(ReadParameter).ToList());
            Database = new Database(element.Elements("Table").Select(ReadTable).ToList());
            List<ReportObject> objects = new List<ReportObject> { new ReportObject("Title", ReportObjectKind.TextObject) };
            objects.AddRange(element.Elements("Subreport").Select(s => new SubreportObject(RequiredName(s))));
            ReportDefinition = new ReportDefinition(objects);
        }

        private static ParameterFieldDefinition ReadParameter(XElement element)
        {
            string kindName = (string)element.Attribute("kind");
            ParameterValueKind kind = kindName == null ? ParameterValueKind.StringParameter
                : (ParameterValueKind)Enum.Parse(typeof(ParameterValueKind), kindName, true);
            ParameterFieldDefinition field = new ParameterFieldDefinition(RequiredName(element), kind,
                (string)element.Attribute("range") == "true" ? DiscreteOrRangeKind.RangeValue : DiscreteOrRangeKind.DiscreteValue);
            foreach (XElement value in element.Elements())
            {
                if (value.Name == "Value")
                {
                    field.CurrentValues.Add(new ParameterDiscreteValue { Value = value.IsEmpty ? null : ValueText.Parse(value.Value, kind) });
                }
                else if (value.Name == "Range")
                {
                    string start = (string)value.Attribute("start"), end = (string)value.Attribute("end");
                    field.CurrentValues.Add(new ParameterRangeValue
                    {
                        StartValue = start == null ? null : ValueText.Parse(start, kind),
                        EndValue = end == null ? null : ValueText.Parse(end, kind),
                        LowerBoundType = ReadBound(value, "lower", start),
                        UpperBoundType = ReadBound(value, "upper", end)
                    });
                }
            }
            return field;
        }

        private static RangeBoundType ReadBound(XElement range, string attribute, string value)
        {
            string bound = (string)range.Attribute(attribute);
            if (bound != null)
                return (RangeBoundType)Enum.Parse(typeof(RangeBoundType), bound, true);
            return value == null ? RangeBoundType.NoBound : RangeBoundType.BoundInclusive;
        }

        private static Table ReadTable(XElement element)
        {
            ConnectionInfo connection = new ConnectionInfo();
            connection.Attributes.Collection.AddRange(element.Elements("Attribute").Select(
                a => new NameValuePair2(RequiredName(a), (string)a.Attribute("value") ?? "")));
            if (element.Elements("LogonProperty").Any())
            {
                DbConnectionAttributes logon = new DbConnectionAttributes();
                logon.Collection.AddRange(element.Elements("LogonProperty").Select(
                    a => new NameValuePair2(RequiredName(a), (string)a.Attribute("value") ?? "")));
                connection.Attributes.Collection.Add(new NameValuePair2("QE_LogonProperties", logon));
            }
            string name = RequiredName(element);
            return new Table(name, (string)element.Attribute("location") ?? name, connection);
        }

        private static string RequiredName(XElement element)
        {
            string name = (string)element.Attribute("name");
            if (string.IsNullOrEmpty(name))
                throw new FormatException("<" + element.Name + "> has no name.");
            return name;
        }

        private static XElement WriteValue(ParameterValue value)
        {
            ParameterRangeValue range = value as ParameterRangeValue;
            if (range == null)
                return ((ParameterDiscreteValue)value).Value == null ? new XElement("Value") : new XElement("Value", value.ToText());
            return new XElement("Range",
                range.LowerBoundType == RangeBoundType.NoBound ? null : new XAttribute("start", ValueText.Format(range.StartValue)),
                range.UpperBoundType == RangeBoundType.NoBound ? null : new XAttribute("end", ValueText.Format(range.EndValue)),
                new XAttribute("lower", range.LowerBoundType),
                new XAttribute("upper", range.UpperBoundType));
        }
    }

    /// <summary>The data part of a report: its parameters.</summary>
    public class DataDefinition
    {
        internal DataDefinition(IList<ParameterFieldDefinition> parameters) { ParameterFields = new ParameterFieldDefinitions(parameters); }

        public ParameterFieldDefinitions ParameterFields { get; private set; }
    }

    /// <summary>The parameters of a report.</summary>
    public class ParameterFieldDefinitions : ReadOnlyCollection<ParameterFieldDefinition>
    {
        internal ParameterFieldDefinitions(IList<ParameterFieldDefinition> list) : base(list) { }
    }

    /// <summary>One report parameter and its current values.</summary>
    public class ParameterFieldDefinition
    {
        internal ParameterFieldDefinition(string name, ParameterValueKind kind, DiscreteOrRangeKind discreteOrRange)
        {
            ParameterFieldName = name;
            ParameterValueKind = kind;
            DiscreteOrRangeKind = discreteOrRange;
            CurrentValues = new ParameterValues();
        }

        public string ParameterFieldName { get; private set; }

        /// <summary>Empty: a parameter is not a formula.</summary>
        public string FormulaName { get { return string.Empty; } }

        public ParameterValueKind ParameterValueKind { get; private set; }

        public DiscreteOrRangeKind DiscreteOrRangeKind { get; private set; }

        public ParameterValues CurrentValues { get; internal set; }
    }

    /// <summary>The database part of a report: its tables.</summary>
    public class Database
    {
        internal Database(IList<Table> tables) { Tables = new Tables(tables); }

        public Tables Tables { get; private set; }
    }

    /// <summary>The tables of a report.</summary>
    public class Tables : ReadOnlyCollection<Table>
    {
        internal Tables(IList<Table> list) : base(list) { }
    }

    /// <summary>A report table with its location and log-on information.</summary>
    public class Table
    {
        internal Table(string name, string location, ConnectionInfo connection)
        {
            Name = name;
            Location = location;
            LogOnInfo = new TableLogOnInfo { ConnectionInfo = connection };
        }

        public string Name { get; private set; }

        public string Location { get; set; }

        public TableLogOnInfo LogOnInfo { get; private set; }

        /// <summary>Keeps the log-on information given.</summary>
        public void ApplyLogOnInfo(TableLogOnInfo logonInfo) { LogOnInfo = logonInfo; }
    }

    /// <summary>The layout part of a report: its objects.</summary>
    public class ReportDefinition
    {
        internal ReportDefinition(IList<ReportObject> objects) { ReportObjects = new ReportObjects(objects); }

        public ReportObjects ReportObjects { get; private set; }
    }

    /// <summary>The objects of a report.</summary>
    public class ReportObjects : ReadOnlyCollection<ReportObject>
    {
        internal ReportObjects(IList<ReportObject> list) : base(list) { }
    }

    /// <summary>An object placed on a report.</summary>
    public class ReportObject
    {
        internal ReportObject(string name, ReportObjectKind kind)
        {
            Name = name;
            Kind = kind;
        }

        public string Name { get; private set; }

        public ReportObjectKind Kind { get; private set; }
    }

    /// <summary>A subreport placed on a report.</summary>
    public class SubreportObject : ReportObject
    {
        internal SubreportObject(string subreportName) : base(subreportName, ReportObjectKind.SubreportObject) { }

        public string SubreportName { get { return Name; } }
    }

    /// <summary>An error of the report engine.</summary>
    public class EngineException : Exception
    {
        public EngineException(string message) : base(message) { }
        public EngineException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Logging on to a report's database failed.</summary>
    public class LogOnException : EngineException
    {
        public LogOnException(string message) : base(message) { }
    }

    /// <summary>A report's data source failed.</summary>
    public class DataSourceException : EngineException
    {
        public DataSourceException(string message) : base(message) { }
    }

    /// <summary>A report could not be loaded or saved.</summary>
    public class LoadSaveReportException : EngineException
    {
        public LoadSaveReportException(string message, Exception inner) : base(message, inner) { }
    }
}
