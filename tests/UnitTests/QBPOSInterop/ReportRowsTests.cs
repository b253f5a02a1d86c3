/*
 * Parses a report page's column descriptions, fills a value array from one data row, and passes it
 * and a detail row to ReportExecuteHelper, then reads the bound rows by generated field name and
 * by caption.
 */
using System.Linq;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using Xunit;

namespace UnitTests.QBPOSInterop
{
    /// <summary>
    /// A report results page turned into bindable rows, as ReportData hands it to the helper.
    /// </summary>
    public class ReportRowsTests
    {
        static readonly XElement Page = XElement.Parse(
            "<Report><Columns><ColDesc colId='0' dataType='String'>Item</ColDesc><ColDesc colId='1' dataType='Double' sortable='true'>Qty</ColDesc></Columns>" +
            "<DetailColumns><ColDesc colId='0'>Store</ColDesc></DetailColumns></Report>");

        [Fact]
        public void DataAndDetailRowsAreReadByColumn()
        {
            var columns = ReportHelper.ParseColumnDescription(Page.Element("Columns"));
            var details = ReportHelper.ParseColumnDescription(Page.Element("DetailColumns"));
            // A ColDesc without a colId attribute yields no column.
            Assert.Empty(ReportHelper.ParseColumnDescription(XElement.Parse("<Columns><ColDesc>Item</ColDesc></Columns>")));
            var helper = new ReportExecuteHelper(null);
            helper.ProcessReportColumns(columns, details);

            var values = new object[2];
            // Each value goes to the slot of its colID, converted by that column's dataType; colID
            // 7 has no slot in the two-element array and is skipped.
            ReportHelper.FillReportingValues(values, XElement.Parse("<DataRow><ColData colID='0' value='Boots'/><ColData colID='1' value='2.5'/><ColData colID='7' value='x'/></DataRow>").Elements("ColData"), columns);
            // A null parent creates a top-level row in ReportData; passing that row as the parent
            // next adds a detail row under it.
            var row = (ReportDataRow)helper.ProcessReportRow(null, values, RowType.Data);
            helper.ProcessReportRow(row, new object[] { "Store 2" }, RowType.Data);

            // Fields are named Column followed by the column id.
            Assert.Equal("Boots", helper.ReportData.Single()["Column0"]);
            // The caption lookup ignores case, so qty finds Qty, whose value is the double 2.5.
            Assert.Equal(2.5, row[helper.ReportFieldByCaption("qty", null)]);
            Assert.Equal("Store 2", row.Details.Single()["Column0"]);
            Assert.True(columns[1].Sortable);
        }
    }
}
