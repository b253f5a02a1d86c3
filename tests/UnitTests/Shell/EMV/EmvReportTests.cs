/*
 * Gives XmlDataReader a small pad parameter document with three tagged sections: one holding a
 * single value, one of AID entries with labels and one of public keys. nodeRead fills a list with
 * one dictionary per entry of the named section, keyed by the tags of the entry's children.
 * GetCAPKKeys then takes the key list and one AID entry and returns the keys that belong to that
 * AID.
 */
using System.Collections.Generic;
using System.Linq;
using QBPOSShell.ViewModel;
using Xunit;

namespace UnitTests.Shell.EMV
{
    /// <summary>
    /// The EMV reports' rows, as the report classes read them from the pad's parameter XML.
    /// </summary>
    public class EmvReportTests
    {
        /// <summary>
        /// The first AID entry has two Label children, and the key section has two keys whose
        /// 0x9F06 matches the first AID and one that matches the second.
        /// </summary>
        const string PadXml =
            "<x><node>" +
            "<node tag='0x1300'><node><node tag='0x9F35'>22</node></node></node>" +
            "<node tag='0x1000'>" +
            "<node><node tag='0x9F06'>A0 00 00 00 03 10 10</node><node tag='Label'>VISA</node><node tag='Label'>second</node></node>" +
            "<node><node tag='0x9F06'>A0 00 00 00 04 10 10</node><node tag='Label'>MASTERCARD</node></node>" +
            "</node>" +
            "<node tag='0x1100'>" +
            "<node><node tag='0x9F06'>00 00 00 03 10</node><node tag='0x9F22'>92</node></node>" +
            "<node><node tag='0x9F06'>00 00 00 04 10</node><node tag='0x9F22'>EF</node></node>" +
            "<node><node tag='0x9F06'>00 00 00 03 10</node><node tag='0x9F22'>94</node></node>" +
            "</node>" +
            "</node></x>";

        [Fact]
        public void ReadsTheEntriesOfTheAskedSectionOnlyAndKeepsATagsFirstValue()
        {
            var entries = new List<Dictionary<string, string>>();
            // Only the two entries under 0x1000 are read, in order. The repeated Label keeps its
            // first value, "VISA", and not "second".
            new XmlDataReader(PadXml).nodeRead(entries, "0x1000");

            Assert.Equal(new[] { "VISA", "MASTERCARD" }, entries.Select(e => e["Label"]));
            Assert.Equal("A0 00 00 00 04 10 10", entries[1]["0x9F06"]);
        }

        [Fact]
        public void PicksTheCardSchemesPublicKeysByTheAidsRegisteredId()
        {
            var reader = new XmlDataReader(PadXml);
            var aids = new List<Dictionary<string, string>>();
            var keys = new List<Dictionary<string, string>>();
            reader.nodeRead(aids, "0x1000");
            reader.nodeRead(keys, "0x1100");

            // The two keys for the first AID come back in document order, and the key for the
            // second AID is left out.
            Assert.Equal(new[] { "92", "94" }, reader.GetCAPKKeys(keys, aids[0]).Select(k => k["0x9F22"]));
        }
    }
}
