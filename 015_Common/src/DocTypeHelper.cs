using System;
using System.Text.RegularExpressions;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Document types of the inventory history. The order follows the DocType column of
    /// InventoryHistory, which is one less than these values: 0 and 1 are the sales receipts,
    /// 2 and 3 the vouchers, 4 and 5 the adjustments, 6 and 7 the transfer slips.
    /// </summary>
    public enum ExtendedDocType
    {
        Unknown,
        CashReceipt,
        InvoiceReceipt,
        InvoiceVoucher,
        ReturnVoucher,
        QuantityAdjustment,
        CostAdjustment,
        CashOrder,
        InvoiceOrder,
        RaincheckMemo,
        UnloadedVoucher,
        HoldQuantityAdjustment,
        HoldCostAdjustment,
        HeldCashOrder,
        HeldInvoiceOrder,
        PurchaseOrder,
        SalesOrder,
        Layaway,
        WorkOrder,
    }

    /// <summary>
    /// Document types of a customer history row.
    /// </summary>
    public enum SaleDocType
    {
        Unknown,
        Receipt,
        Gift,
        Estimate,
        Return,
        SalesReceipt,
        QuickSale,
        Sales,
        SalesOrder,
        Layaway,
        WorkOrder,
        LayawayPayment,
        BillPayment,
        AcctPayment,
        OpenPayIn,
        OpenPayOut,
    }

    /// <summary>
    /// Document types of a vendor history row.
    /// </summary>
    public enum ReceivingDocType
    {
        Unknown,
        Voucher,
        Credit,
        PurchaseOrder,
    }

    /// <summary>
    /// Turns the document type names of history rows into the enums and back. A name is the enum
    /// member with its words spaced ("Cash Receipt"); parsing ignores case and spaces, and a name
    /// that matches nothing gives Unknown.
    /// </summary>
    public static class DocTypeHelper
    {
        public static SaleDocType GetSaleDocType(string name)
        {
            return Parse(name, SaleDocType.Unknown);
        }

        public static ExtendedDocType GetExtendedDocType(string name)
        {
            return Parse(name, ExtendedDocType.Unknown);
        }

        public static ReceivingDocType GetReceivingDocType(string name)
        {
            return Parse(name, ReceivingDocType.Unknown);
        }

        /// <summary>
        /// A value outside the enum (a stored DocType the enum does not know) gives an empty name.
        /// </summary>
        public static string GetDocTypeName(ExtendedDocType docType)
        {
            if (docType == ExtendedDocType.Unknown || !Enum.IsDefined(typeof(ExtendedDocType), docType))
                return string.Empty;
            return Regex.Replace(docType.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }

        static T Parse<T>(string name, T unknown) where T : struct
        {
            T result;
            if (string.IsNullOrEmpty(name))
                return unknown;
            var key = name.Replace(" ", string.Empty);
            // Enum.TryParse also takes numbers; only names are accepted here.
            if (key.Length == 0 || char.IsDigit(key[0]) || key[0] == '-' || !Enum.TryParse(key, true, out result))
                return unknown;
            return result;
        }
    }
}
