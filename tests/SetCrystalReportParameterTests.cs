/*
 * Calls ReportViewerApplet.SetCrystalReportParameter directly on a CrystalReportDocument, without
 * the site. The document is loaded from a small XML definition in a temporary file with three
 * parameters: a discrete string, a date range and a number. Each test builds a new definition and
 * document and then disposes both, so values set in one test never reach another. The tests read
 * back the values stored on each field.
 */
using System;
using System.IO;
using System.Linq;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Welririx.Core;
using Welririx.Core.ReportViewer;
using Xunit;

namespace Welririx.ReportViewer.Tests
{
    /// <summary>
    /// How ReportViewerApplet.SetCrystalReportParameter gives a value to a discrete or range parameter.
    /// </summary>
    public class SetCrystalReportParameterTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file and returns its path; the constructor then writes
        /// the definition into it.
        /// </summary>
        private readonly string _definition = Path.GetTempFileName();
        private readonly CrystalReportDocument _report = new CrystalReportDocument();

        public SetCrystalReportParameterTests()
        {
            File.WriteAllText(_definition, "<Report title=\"T\"><Parameter name=\"Statuses\" kind=\"StringParameter\" />"
                + "<Parameter name=\"Period\" kind=\"DateParameter\" range=\"true\" /><Parameter name=\"Fee\" kind=\"NumberParameter\" /></Report>");
            _report.Load(_definition);
        }

        public void Dispose()
        {
            _report.Dispose();
            File.Delete(_definition);
        }

        /// <summary>
        /// Finds the field by name, requires the call to succeed, and returns the values now stored
        /// on that field.
        /// </summary>
        private ParameterValues Set(string name, object value)
        {
            ParameterFieldDefinition field = _report.DataDefinition.ParameterFields.Single(f => f.ParameterFieldName == name);
            Assert.True(ReportViewerApplet.SetCrystalReportParameter(_report, field, value).IsSuccess);
            return field.CurrentValues;
        }

        private static ParameterRangeValue Range(ParameterValues values)
        {
            return (ParameterRangeValue)Assert.Single(values);
        }

        [Fact]
        public void DiscreteArrayGivesOneValueEach()
        {
            // Each array element becomes one discrete value, and the integer 7 is stored as the
            // string "7" for a string parameter.
            Assert.Equal(new object[] { "Open", "7" }, Set("Statuses", new object[] { "Open", 7 }).Cast<ParameterDiscreteValue>().Select(v => v.Value));
        }

        [Fact]
        public void RangeTakesNoneOneTwoOrMoreValues()
        {
            // An empty array gives one range with no bound on either side.
            ParameterRangeValue open = Range(Set("Period", new object[0]));
            Assert.Equal(new[] { RangeBoundType.NoBound, RangeBoundType.NoBound }, new[] { open.LowerBoundType, open.UpperBoundType });

            // A single value becomes both the start and the end of the range, parsed to a
            // DateTime.
            ParameterRangeValue day = Range(Set("Period", new[] { "2026-03-15" }));
            Assert.Equal(new DateTime(2026, 3, 15), day.StartValue);
            Assert.Equal(new DateTime(2026, 3, 15), day.EndValue);

            // A null second element leaves the range without an upper bound.
            ParameterRangeValue from = Range(Set("Period", new object[] { "2026-01-01", null }));
            Assert.Equal(new DateTime(2026, 1, 1), from.StartValue);
            Assert.Equal(RangeBoundType.NoBound, from.UpperBoundType);

            // Three or more values for a range parameter are stored as discrete values, not as a
            // range.
            Assert.Equal(new object[] { new DateTime(2026, 1, 1), new DateTime(2026, 2, 1), new DateTime(2026, 3, 1) },
                Set("Period", new[] { "2026-01-01", "2026-02-01", "2026-03-01" }).Cast<ParameterDiscreteValue>().Select(v => v.Value));
        }

        [Fact]
        public void NullLeavesTheParameterAndAnEmptyValueIsNull()
        {
            // null stores no value, an empty string stores one discrete null, and "12.5" is stored
            // as the decimal 12.5.
            Assert.Empty(Set("Fee", null));
            Assert.Null(((ParameterDiscreteValue)Assert.Single(Set("Fee", ""))).Value);
            Assert.Equal(12.5m, ((ParameterDiscreteValue)Assert.Single(Set("Fee", "12.5"))).Value);
        }

        [Fact]
        public void WrongTypeGivesParameterValueWrongType()
        {
            ParameterFieldDefinition fee = _report.DataDefinition.ParameterFields.Single(f => f.ParameterFieldName == "Fee");
            Result result = ReportViewerApplet.SetCrystalReportParameter(_report, fee, new[] { "12", "twelve" });
            // The array holds a value that is not a number, so the call fails with code 32033 and
            // the kind message, and no value is stored at all.
            Assert.Equal(32033L, result.Code);
            Assert.Equal("The value of parameter Fee must be of kind NumberParameter; a System.String was given.", result.Description);
            Assert.Empty(fee.CurrentValues);
        }
    }
}
