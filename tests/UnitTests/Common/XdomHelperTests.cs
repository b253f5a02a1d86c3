/*
 * Checks the XElement reading and building helpers against parsed XML. Readers return typed values
 * when the node exists and a per-type default otherwise: an empty string, -1 for a missing int
 * attribute, false, 0, or null for ids, sync tokens and cloud strings. Builders return null
 * instead of an element for zero or null values.
 */
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Common
{
    public class XdomHelperTests
    {
        [Fact]
        public void ReadsPresentValues()
        {
            var el = XElement.Parse("<a n='4' b='true'><s>x</s><i>12</i><l>9000000000</l><p><q>deep</q></p><Id>42</Id><Tok>3</Tok><e k='v'/></a>");

            Assert.Equal(4, el.AttributeInt("n"));
            Assert.True(el.AttributeBool("b"));
            Assert.Equal("x", el.ElementString("s"));
            Assert.Equal(12, el.ElementInt("i"));
            Assert.Equal(9000000000L, el.ElementLong("l"));
            // Reads the nested path p, then q.
            Assert.Equal("deep", el.ElementsString("p", "q"));
            Assert.Equal("v", el.ElementAttributeString("e", "k"));
            Assert.Equal(42UL, el.ElementId("Id"));
            Assert.Equal(3U, el.ElementSyncToken("Tok"));
        }

        [Fact]
        public void MissingOrEmptyValuesGiveTheirDefaults()
        {
            var el = XElement.Parse("<a><Id/><Id0>0</Id0><Tok/><Ref/><Cloud/></a>");

            Assert.Equal("", el.ElementString("s"));
            Assert.Equal(-1, el.AttributeInt("n"));
            Assert.False(el.AttributeBool("b"));
            Assert.Equal(0, el.ElementInt("i"));
            Assert.Equal("", el.ElementsString("p", "q"));
            // An empty Id and an Id of 0 both read as null, whereas ElementULong gives 0 for an
            // empty element.
            Assert.Null(el.ElementId("Id"));
            Assert.Null(el.ElementId("Id0"));
            Assert.Null(el.ElementSyncToken("Tok"));
            Assert.Equal(0UL, el.ElementULong("Ref"));
            Assert.Null(el.ElementStringCloud("Cloud"));
            Assert.Null(el.ElementStringCloud("Missing"));
        }

        [Fact]
        public void XmlBuildersLeaveOutEmptyValues()
        {
            Assert.Null(0L.NonZeroToXml("SID"));
            Assert.Equal("<SID>5</SID>", 5L.NonZeroToXml("SID").ToString());
            Assert.Null(((double?)null).NullableToXml("Tax"));
            // With runs the action on the element and returns that same element.
            Assert.Equal("<r><c /></r>", new XElement("r").With(x => x.Add(new XElement("c"))).ToString(SaveOptions.DisableFormatting));
        }
    }
}
