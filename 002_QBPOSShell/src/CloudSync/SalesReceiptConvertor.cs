/*
 * Converts a cloud SalesReceipt into the POS "SalesReceipt" XML element. Header fields are built
 * first, then the With callback appends child elements from the receipt lines in a fixed order:
 * tenders, then receipt-level discount elements, then items. The Discount and Tax overloads return
 * lists of elements, which are nested as children wherever they are passed in. TaxPercent and
 * HasNonTax derive receipt-wide tax values from the item lines. GetEntryMethodCode turns a
 * payment's entry-method string into a numeric code.
 */
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.WebStorage.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace QBPOSShell.CloudSync
{
    public static class SalesReceiptConvertor
    {
        public static XElement ToPOSXml(this SalesReceipt receipt)
        {
            // LINQ to XML ignores null content, so the TaxPercent element is left out entirely
            // when Lines is null, rather than written empty.
            return new XElement("SalesReceipt",
                new XElement("MobileSyncToken", receipt.SyncToken + 1), //Make sure we are greater than the current token.
                new XElement("MobileId", receipt.Id),
                new XElement("Created", receipt.MetaData.CreateTime),
                new XElement("Type", receipt.Type),
                new XElement("Status", receipt.SalesReceiptHeader.ReceiptStatus),
                new XElement("Number", receipt.SalesReceiptHeader.DocNumber),
                new XElement("Store", receipt.SalesReceiptHeader.Store),
                new XElement("Workstation", receipt.SalesReceiptHeader.Workstation),
                new XElement("Cashier", receipt.SalesReceiptHeader.Cashier),
                new XElement("TipReceiver", receipt.SalesReceiptHeader.TipReceiver),
                new XElement("PriceLevel", receipt.SalesReceiptHeader.PriceLevel),
                new XElement("HasNonTax", receipt.Lines != null && receipt.HasNonTax()),
                receipt.Lines == null ? null : receipt.TaxPercent().NullableToXml("TaxPercent")
            ).With(x =>
            {
                // With null Lines only the header is produced, which is why HasNonTax and
                // TaxPercent are guarded above: both enumerate Lines and would throw on null.
                if (receipt.Lines == null)
                    return;

                // Each line with a Payment becomes one Tender. A line that also carries a Discount
                // or SalesItem is emitted again by the later passes, so one line can yield several
                // elements.
                receipt.Lines
                    .Where(x2 => x2.Payment != null)
                    .Select(x2 => new XElement("Tender",
                        new XElement("Amount", x2.Amount),
                        new XElement("Type", x2.Payment.Type),
                        new XElement("TxnId", x2.Payment.TxnId),
                        new XElement("IsActive", x2.Payment.Active),
                        new XElement("IsUsingInTotal", x2.Payment.UseInTotal),
                        new XElement("CashBack", x2.Payment.CashBackAmount),
                        new XElement("Tip", x2.Payment.TipAmount),
                        new XElement("Fee", x2.Payment.Fee),
                        new XElement("Number", x2.Payment.TenderNumber),
                        new XElement("AuthCode", x2.Payment.TenderAuthCode),
                        new XElement("Name", x2.Payment.TenderName),
                        new XElement("EntryMethod", x2.Payment.EntryMethod.GetEntryMethodCode()))
                    ).ForEach(x.Add);

                // Receipt-level discount elements are added loose on the root, not wrapped in a
                // parent, so they appear as sibling Discount, DiscountPercent and DiscountReason
                // elements between the tenders and the items.
                receipt.Lines
                    .Where(x2 => x2.Discount != null)
                    .SelectMany(x2 => x2.Discount.ToPOSXml())
                    .ForEach(x.Add);

                // ItemId is written only when ItemRef has a value. Item-level discount and tax
                // lists are nested inside this Item element.
                receipt.Lines
                    .Where(x2 => x2.SalesItem != null)
                    .Select(x2 => new XElement("Item",
                        new XElement("Price", x2.Amount),
                        x2.SalesItem.ItemRef.HasValue ? new XElement("ItemId", x2.SalesItem.ItemRef) : null,
                        new XElement("ItemNum", x2.SalesItem.ItemNumber),
                        new XElement("Qty", x2.SalesItem.Qty),
                        new XElement("Cost", x2.SalesItem.Cost),
                        new XElement("SerialNo", x2.SalesItem.SerialNumber),
                        x2.SalesItem.Discount == null ? null : x2.SalesItem.Discount.ToPOSXml(),
                        x2.SalesItem.Tax == null ? null : x2.SalesItem.Tax.ToPOSXml())
                    ).ForEach(x.Add);
            });
        }

        /// <summary>
        /// Amount is written when non-zero, including negatives, while Percent must be strictly
        /// positive. For example, Amount 0, Percent 10 and an empty type yield only DiscountPercent
        /// 10. The list may be empty.
        /// </summary>
        public static IEnumerable<XElement> ToPOSXml(this Discount discount)
        {
            var result = new List<XElement>();
            if (discount.Amount.Amount != 0)
                result.Add(new XElement("Discount", discount.Amount.Amount));
            if (discount.Percent > 0)
                result.Add(new XElement("DiscountPercent", discount.Percent));
            if (!string.IsNullOrEmpty(discount.DiscountType))
                result.Add(new XElement("DiscountReason", discount.DiscountType));
            return result;
        }

        /// <summary>
        /// IsTaxable is always emitted, so the list is never empty. Amount 0 with Percent 0 yields
        /// just IsTaxable.
        /// </summary>
        public static IEnumerable<XElement> ToPOSXml(this Tax tax)
        {
            var result = new List<XElement>();
            if (tax.Amount != 0)
                result.Add(new XElement("TaxAmount", tax.Amount));
            if (tax.Percent > 0)
                result.Add(new XElement("TaxPercent", tax.Percent));
            result.Add(new XElement("IsTaxable", tax.Taxable));
            return result;
        }

        /// <summary>
        /// Only the first taxable item line is read, so later taxable lines with a different
        /// percent are not reflected. It returns null when no line is taxable. Lines must not be
        /// null.
        /// </summary>
        public static double? TaxPercent(this SalesReceipt receipt)
        {
            var taxLine = receipt.Lines.FirstOrDefault(x => x.SalesItem != null && x.SalesItem.Tax != null && x.SalesItem.Tax.Taxable);
            if (taxLine != null)
                return taxLine.SalesItem.Tax.Percent;
            return null;
        }

        /// <summary>
        /// This is true when any item line has no Tax or a non-taxable Tax. Lines without a
        /// SalesItem are ignored. Lines must not be null.
        /// </summary>
        public static bool HasNonTax(this SalesReceipt receipt)
        {
            return receipt.Lines.Any(x => x.SalesItem != null && (x.SalesItem.Tax == null || !x.SalesItem.Tax.Taxable));
        }

        /// <summary>
        /// The result is 0 for null or empty input, for names that Enum.Parse rejects (its
        /// exception is caught), and for enum values with no case below.
        /// </summary>
        public static int GetEntryMethodCode(this string entryMethod)
        {
            var result = 0;
            if (string.IsNullOrEmpty(entryMethod))
                return result;

            try
            {
                var entryMode = (EFTMode) Enum.Parse(typeof (EFTMode), entryMethod);
                switch (entryMode)
                {
                    case EFTMode.MANUAL:
                        result = 0; //Manual Entry
                        break;
                    case EFTMode.EMV:
                        result = 4; //Contact Chip
                        break;
                    case EFTMode.SWIPE:
                        result = 2; //Swipe
                        break;
                    case EFTMode.FALLBACK_SWIPE:
                        result = 5; //Fallback Swipe
                        break;
                    case EFTMode.CONTACTLESS_EMV:
                        result = 4; //Contact Chip
                        break;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

    }
}
