/*
 * Tests the cell recycler, which hands back returned objects before creating new ones, and the
 * index at which a dropped row is inserted.
 */
using System.Collections.Generic;
using QBPOSShell.Presentation.PivotTable;
using QBPOSShell.Presentation.Utils;
using Xunit;

namespace UnitTests.Presentation
{
    public class RecyclerAndReorderTests
    {
        [Fact]
        public void RecyclerReusesReturnedCellsBeforeCreatingNewOnes()
        {
            var recycler = new ContentRecycler<List<int>>();
            var first = recycler.Get();

            recycler.Recycle(first);

            Assert.Same(first, recycler.Get());
            Assert.NotSame(first, recycler.Get());
        }

        /// <summary>
        /// A row of -1 inserts at the count, 4, but within the same list the index is one less, 3.
        /// </summary>
        [Theory]
        [InlineData(2, 4, false, 2)]
        [InlineData(-1, 4, false, 4)]
        [InlineData(-1, 4, true, 3)]
        [InlineData(1, 4, true, 1)]
        public void DropRowGivesTheInsertIndex(int row, int count, bool sameList, int insertAt)
        {
            Assert.Equal(insertAt, ItemsReorder.InsertIndex(row, count, sameList));
        }
    }
}
