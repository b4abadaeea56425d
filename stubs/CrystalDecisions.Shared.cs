// Stand-in for the shared types of Crystal Reports (CrystalDecisions.Shared): the enums, parameter
// values, connection information and cache key helper that the report viewer code uses. The Crystal
// Reports runtime cannot be had here, so these are plain classes holding what they are given.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace CrystalDecisions { }

namespace CrystalDecisions.Shared
{
    /// <summary>Formats a report can be exported to.</summary>
    public enum ExportFormatType { NoFormat, CrystalReport, WordForWindows, PortableDocFormat, HTML32, HTML40 }

    /// <summary>Value type of a report parameter.</summary>
    public enum ParameterValueKind
    {
        NumberParameter, CurrencyParameter, BooleanParameter, DateParameter, StringParameter, DateTimeParameter, TimeParameter
    }

    /// <summary>Whether a parameter takes discrete values, ranges or both.</summary>
    public enum DiscreteOrRangeKind { DiscreteValue, RangeValue, DiscreteAndRangeValue }

    /// <summary>How one end of a range value is bounded.</summary>
    public enum RangeBoundType { NoBound, BoundExclusive, BoundInclusive }

    /// <summary>Kind of an object placed on a report.</summary>
    public enum ReportObjectKind { TextObject, SubreportObject }

    /// <summary>One value of a parameter: discrete or range.</summary>
    public abstract class ParameterValue
    {
        /// <summary>The value as plain text (invariant culture).</summary>
        internal abstract string ToText();
    }

    /// <summary>A single parameter value.</summary>
    public class ParameterDiscreteValue : ParameterValue
    {
        public object Value { get; set; }

        internal override string ToText() { return ValueText.Format(Value); }
    }

    /// <summary>A range parameter value; both ends are inclusive unless set otherwise.</summary>
    public class ParameterRangeValue : ParameterValue
    {
        public ParameterRangeValue()
        {
            LowerBoundType = RangeBoundType.BoundInclusive;
            UpperBoundType = RangeBoundType.BoundInclusive;
        }

        public object StartValue { get; set; }
        public object EndValue { get; set; }
        public RangeBoundType LowerBoundType { get; set; }
        public RangeBoundType UpperBoundType { get; set; }

        internal override string ToText()
        {
            return (LowerBoundType == RangeBoundType.NoBound ? "" : ValueText.Format(StartValue)) + " .. "
                + (UpperBoundType == RangeBoundType.NoBound ? "" : ValueText.Format(EndValue));
        }
    }

    /// <summary>The current values of a parameter.</summary>
    public class ParameterValues : List<ParameterValue>
    {
        /// <summary>All values as text, separated by ", ".</summary>
        internal string ToText() { return string.Join(", ", this.Select(v => v.ToText())); }
    }

    /// <summary>A parameter as carried by the web viewer.</summary>
    public class ParameterField
    {
        public ParameterField() { CurrentValues = new ParameterValues(); }

        public string Name { get; set; }
        public ParameterValues CurrentValues { get; set; }
    }

    /// <summary>Parameters by name; the indexer of an unknown name throws KeyNotFoundException.</summary>
    public class ParameterFields : KeyedCollection<string, ParameterField>
    {
        public ParameterFields() : base(StringComparer.OrdinalIgnoreCase) { }

        protected override string GetKeyForItem(ParameterField item) { return item.Name; }
    }

    /// <summary>A named value of a connection attribute list.</summary>
    public class NameValuePair2
    {
        public NameValuePair2(object name, object value)
        {
            Name = name;
            Value = value;
        }

        public object Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>A list of named values.</summary>
    public class NameValuePairs2 : List<NameValuePair2>
    {
        /// <summary>The first pair of that name (ignoring case), or null if there is none.</summary>
        public NameValuePair2 LookupNameValuePair(object name)
        {
            return this.FirstOrDefault(p => string.Equals(Convert.ToString(p.Name), Convert.ToString(name), StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Attributes of a database connection, such as QE_DatabaseType and QE_LogonProperties.</summary>
    public class DbConnectionAttributes
    {
        public DbConnectionAttributes() { Collection = new NameValuePairs2(); }

        public NameValuePairs2 Collection { get; set; }
    }

    /// <summary>Where and as whom a table logs on.</summary>
    public class ConnectionInfo
    {
        public ConnectionInfo() { Attributes = new DbConnectionAttributes(); }

        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public DbConnectionAttributes Attributes { get; set; }
    }

    /// <summary>Log-on information of one report table.</summary>
    public class TableLogOnInfo
    {
        public TableLogOnInfo() { ConnectionInfo = new ConnectionInfo(); }

        public ConnectionInfo ConnectionInfo { get; set; }
    }

    /// <summary>The request a cached report is made for.</summary>
    public class RequestContext
    {
        /// <summary>A cache key of the report type, report name and whether database log-on is shared.</summary>
        public static string BuildCompleteCacheKey(RequestContext request, string reportName, Type reportType, bool shareDBLogonInfo)
        {
            return string.Join("|", reportType == null ? "" : reportType.FullName, reportName ?? "", shareDBLogonInfo ? "shared" : "own");
        }
    }

    /// <summary>Converts parameter values to and from invariant text.</summary>
    internal static class ValueText
    {
        /// <summary>Dates as yyyy-MM-dd (with HH:mm:ss if there is a time), others invariant; null is "".</summary>
        internal static string Format(object value)
        {
            if (value is DateTime)
            {
                DateTime d = (DateTime)value;
                return d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Parses text as a value of the kind; throws FormatException if it is not one.</summary>
        internal static object Parse(string text, ParameterValueKind kind)
        {
            switch (kind)
            {
                case ParameterValueKind.NumberParameter:
                case ParameterValueKind.CurrencyParameter:
                    return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
                case ParameterValueKind.BooleanParameter:
                    return bool.Parse(text);
                case ParameterValueKind.DateParameter:
                case ParameterValueKind.DateTimeParameter:
                case ParameterValueKind.TimeParameter:
                    return DateTime.Parse(text, CultureInfo.InvariantCulture);
                default:
                    return text;
            }
        }
    }
}
