/*
 * Tests the pivot table's criteria parsing, typed dimensions and matrix building. NodeCriteria
 * parses a criteria string into a type and normalized text, and CreateTypedDimension turns it into
 * a dimension that compares values. Matrix groups records into cells by an X and a Y property,
 * sums a fact for each cell and for the row and column totals, and puts records that no node
 * accepts under a reserved index.
 */
using System.ComponentModel;
using System.Linq;
using QBPOSShell.Presentation.PivotTable;
using QBPOSShell.Presentation.PivotTable.MatrixData;
using Xunit;

namespace UnitTests.Presentation
{
    public class PivotMatrixTests
    {
        public class Rec
        {
            public string Color { get; set; }
            public int Size { get; set; }
            public string Shape { get; set; }
            public int Qty { get; set; }
        }

        /// <summary>
        /// Reserved matrix indexes for totals and for records that no node matches, as the asserts
        /// below show.
        /// </summary>
        private const ushort Totals = 0x8000;
        private const ushort Other = 0x8002;

        /// <summary>
        /// Looks up a Rec property descriptor by name; the matrix reads record values through it.
        /// </summary>
        private static PropertyDescriptor Prop(string name)
        {
            return TypeDescriptor.GetProperties(typeof(Rec))[name];
        }

        private static IDimension Dimension(string criteria, System.Type type)
        {
            return new NodeCriteria { Criteria = criteria }.CreateTypedDimension(type);
        }

        [Theory]
        [InlineData("1:5-", "Range", "1+:5-")]
        [InlineData(@"a\:b", "Single", "a:b")]
        [InlineData("::null", "Null", "::NULL")]
        [InlineData("::OTHER", "Other", "::OTHER")]
        [InlineData(":5", "OpenRange", ":5+")]
        [InlineData("5:", "OpenRange", "5+:")]
        [InlineData(null, "None", "")]
        public void CriteriaAreParsedAndNormalized(string criteria, string type, string normalized)
        {
            // For "1:5-", both ends get explicit markers and become "1+:5-"; an escaped colon
            // stays a single value; null gives type None and an empty string.
            var nc = new NodeCriteria { Criteria = criteria };

            Assert.Equal(type, nc.Type.ToString());
            Assert.Equal(normalized, nc.Criteria);
        }

        [Fact]
        public void TypedDimensionsMatchTheirValues()
        {
            var range = Dimension("10:20-", typeof(int));
            // For 10:20-, 10 is inside and 20 is outside. Values below the range compare positive
            // and values at or past its upper end compare negative.
            Assert.True(range.CompareValue(9) > 0);
            Assert.Equal(0, range.CompareValue(10));
            Assert.True(range.CompareValue(20) < 0);

            var open = Dimension(":5-", typeof(int));
            // The open range :5- excludes 5 and matches on only one side of it.
            Assert.NotEqual(0, open.CompareValue(5));
            Assert.NotEqual(open.CompareValue(4) == 0, open.CompareValue(6) == 0);

            Assert.Equal(0, Dimension("7", typeof(int)).CompareValue(7));
            // String ranges compare without regard to case, so C falls between b and d.
            Assert.Equal(0, Dimension("b:d", typeof(string)).CompareValue("C"));
            Assert.Equal(0, Dimension("::NULL", typeof(int)).CompareValue(null));
            Assert.NotEqual(0, Dimension("::NULL", typeof(int)).CompareValue(7));
        }

        [Fact]
        public void BuildsCellsAndTotalsFromRecordsByAxisAndFact()
        {
            // Red and red differ only in case, yet the asserts below put them in the same cell.
            var recs = new[]
            {
                new Rec { Color = "Red", Shape = "S", Qty = 2 }, new Rec { Color = "red", Shape = "S", Qty = 3 },
                new Rec { Color = "Blue", Shape = "S", Qty = 4 }, new Rec { Color = "Red", Shape = "M", Qty = 1 },
            };
            var matrix = new Matrix(recs, Prop("Color"), Prop("Shape"));
            // CreateMatrix is called after construction to place the records into cells.
            matrix.CreateMatrix(recs, Prop("Color"), Prop("Shape"));
            matrix.CalculateFacts(Prop("Qty"));

            MatrixKey red1, red2, blue1;
            Assert.True(matrix.TryGetObjectKey(recs[1], out red1));
            matrix.TryGetObjectKey(recs[3], out red2);
            matrix.TryGetObjectKey(recs[2], out blue1);

            Assert.Equal(new[] { recs[0], recs[1] }, matrix.GetItems(red1.IndexX, red1.IndexY).OrderBy(r => ((Rec)r).Qty));
            // Cell Red/S sums 2 and 3 to 5, row Red totals 5 + 1 = 6, and column S totals 2 + 3 +
            // 4 = 9.
            Assert.Equal(5, matrix.GetValue(red1.IndexX, red1.IndexY));
            Assert.Equal(red1.IndexX, red2.IndexX);
            Assert.Equal(6, matrix.GetValue(red1.IndexX, Totals));
            Assert.Equal(9, matrix.GetValue(Totals, blue1.IndexY));
            // Total cells carry sums but no item list.
            Assert.Null(matrix.GetItems(red1.IndexX, Totals));
        }

        [Fact]
        public void RecordsNoNodeTakesAreFoundUnderTheOtherMatrixIndex()
        {
            var recs = new[] { new Rec { Color = "Red", Size = 1 }, new Rec { Color = "Blue", Size = 1 }, new Rec { Color = null, Size = 1 } };
            // The nodes are given explicitly: X has Red and null, Y has 1 and 2 to 3, and Blue
            // matches no X node.
            var matrix = new Matrix(new[] { Dimension("Red", null), Dimension("::NULL", null) }, new[] { Dimension("1", typeof(int)), Dimension("2:3", typeof(int)) });
            matrix.CreateMatrix(recs, Prop("Color"), Prop("Size"));

            MatrixKey blue, none;
            matrix.TryGetObjectKey(recs[1], out blue);
            matrix.TryGetObjectKey(recs[2], out none);

            // Blue goes to the Other index and stays reachable there, while the null color matches
            // the null node.
            Assert.Equal(Other, blue.IndexX);
            Assert.True(matrix.AnyXKeyExists(Other));
            Assert.Equal(new object[] { recs[1] }, matrix.GetItems(Other, blue.IndexY));
            Assert.Equal(new object[] { recs[2] }, matrix.GetItems(none.IndexX, none.IndexY));
        }
    }
}
