/*
 * Tests MiscUtils helpers: sort keys from two strings, inclusive ranges, reading and writing
 * properties by name, and the compliance rewrite of document designs.
 */
using System;
using System.Linq;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Common
{
    public class MiscUtilsTests
    {
        private class Item
        {
            public decimal? QtyStore2 { get; set; }
            public bool Done { get; set; }
            public string ReadOnly { get { return "r"; } }
        }

        [Fact]
        public void StringsToKeySortsByTheFirstStringBeforeTheSecond()
        {
            var names = new[] { Tuple.Create("Van Dyke", "Ann"), Tuple.Create("Van", "Zed"), Tuple.Create("Smithe", "Al"), Tuple.Create("Smith", "John") };

            // Sorting by the key orders by the first string before the second. "Smith" comes
            // before "Smithe", and "Van" with "Zed" comes before "Van Dyke" with "Ann".
            var sorted = names.OrderBy(x => MiscUtils.StringsToKey(x.Item1, x.Item2), StringComparer.CurrentCulture).Select(x => x.Item1);

            Assert.Equal(new[] { "Smith", "Smithe", "Van", "Van Dyke" }, sorted);
        }

        [Fact]
        public void NormalizeOrdersTheRangeAndBetweenIncludesItsEnds()
        {
            // The ends are given in reverse order; the range becomes 3 to 7 and includes both
            // ends.
            var range = MiscUtils.Normalize(7, 3);

            Assert.True(MiscUtils.Between(3, range));
            Assert.True(MiscUtils.Between(7, range));
            Assert.False(MiscUtils.Between(8, range));
            Assert.False(MiscUtils.Between(2, range));
        }

        [Fact]
        public void PropertiesAreReadAndWrittenByName()
        {
            var item = new Item { QtyStore2 = 4 };

            Assert.Equal(4m, MiscUtils.GetProperty<decimal?>(item, "QtyStore2"));
            MiscUtils.SetProperty(item, "Done", true);
            Assert.True(item.Done);
            // Writing a property that has no setter does not throw; the value stays "r".
            MiscUtils.SetProperty(item, "ReadOnly", "x");
            Assert.False(item.GetProperty<bool>("Missing"));
            // A missing property gives the type's default, and a null target gives null.
            Assert.Null(((object)null).GetProperty<object>("Done"));
        }

        [Fact]
        public void ApplyComplianceRejectsAnUnreadableDesign()
        {
            var changes = "";

            // A well-formed design that needs no change returns true and leaves changes empty.
            Assert.True(MiscUtils.ApplyCompliance("img", "<Design/>", ref changes));
            Assert.Equal("", changes);
            // Markup that is not well-formed, with its tag left open, returns false.
            Assert.False(MiscUtils.ApplyCompliance("img", "<Design>", ref changes));
        }
    }
}
