/*
 * Tests DocTypeHelper's mapping between document type enums and their display names, in both
 * directions, including the Unknown fallbacks.
 */
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Common
{
    public class DocTypeHelperTests
    {
        [Theory]
        [InlineData(0, "Cash Receipt")]
        [InlineData(2, "Invoice Voucher")]
        [InlineData(4, "Quantity Adjustment")]
        [InlineData(6, "Cash Order")]
        public void StoredDocTypePlusOneNamesTheHistoryRow(int storedDocType, string name)
        {
            // The stored value plus one gives the ExtendedDocType. For example, 2 becomes 3, named
            // "Invoice Voucher".
            Assert.Equal(name, DocTypeHelper.GetDocTypeName((ExtendedDocType)(storedDocType + 1)));
        }

        [Fact]
        public void NamesParseBackIgnoringCaseAndSpaces()
        {
            // Every value except Unknown must parse back from its own name.
            foreach (ExtendedDocType t in System.Enum.GetValues(typeof(ExtendedDocType)))
                if (t != ExtendedDocType.Unknown)
                    Assert.Equal(t, DocTypeHelper.GetExtendedDocType(DocTypeHelper.GetDocTypeName(t)));
            // Names match regardless of case, and with or without spaces.
            Assert.Equal(SaleDocType.SalesOrder, DocTypeHelper.GetSaleDocType("sales order"));
            Assert.Equal(ReceivingDocType.PurchaseOrder, DocTypeHelper.GetReceivingDocType("PurchaseOrder"));
        }

        [Fact]
        public void UnknownNamesAndValuesGiveUnknown()
        {
            Assert.Equal(SaleDocType.Unknown, DocTypeHelper.GetSaleDocType("Nonsense"));
            // A numeric string is not read as a value, so it gives Unknown.
            Assert.Equal(ReceivingDocType.Unknown, DocTypeHelper.GetReceivingDocType("2"));
            Assert.Equal(ExtendedDocType.Unknown, DocTypeHelper.GetExtendedDocType(null));
            // A value outside the enum gives an empty name.
            Assert.Equal("", DocTypeHelper.GetDocTypeName((ExtendedDocType)99));
        }
    }
}
