/*
 * Describes the header, lines, payments, discounts, money, sales items and tax of a receipt for
 * XmlSerializer. A line can carry a payment, a discount or a sold item, and an item can carry its
 * own discount and tax. Members marked with an explicit namespace are written in the shared schema
 * namespace, while unmarked members declare none.
 */
using System;
using System.Xml.Serialization;

namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class SalesReceiptHeader
    {
        /// <summary>
        /// DocNumber and TxnDate are nullable, so an unset value stays null rather than 0 or
        /// DateTime.MinValue.
        /// </summary>
        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public int? DocNumber { get; set; }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public DateTime? TxnDate { get; set; }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public string PrivateNote { get; set; }

        public string ReceiptStatus { get; set; }
        public ulong? ReceiptRef { get; set; }
        public int Store { get; set; }
        public int Workstation { get; set; }
        public string TaxLocation { get; set; }
        public string Cashier { get; set; }
        public string TipReceiver { get; set; }
        public int PriceLevel { get; set; }
        
    }

    /// <summary>
    /// Payment, Discount and SalesItem are independent properties, and nothing here enforces that
    /// only one of them is set.
    /// </summary>
    public class Line
    {
        public int? LineNum { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public double? Amount { get; set; }
        public string ItemType { get; set; }
        public Payment Payment { get; set; }
        public Discount Discount { get; set; }
        public SalesItem SalesItem { get; set; }
        public ulong? OrigSalesReceiptRef { get; set; }
        public ulong? DepartmentRef { get; set; }
    }

    public class Payment
    {
        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public string TxnId { get; set; }
        public string Type { get; set; }
        public bool Active { get; set; }
        public bool UseInTotal { get; set; }
        public double CashBackAmount { get; set; }
        public double TipAmount { get; set; }
        public double Fee { get; set; }
        public string TenderNumber { get; set; }
        public string TenderName { get; set; }
        public string TenderAuthCode { get; set; }
        public string EntryMethod { get; set; }
    }

    public class Discount
    {
        public string DiscountType { get; set; }
        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public Money Amount { get; set; }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public double Percent { get; set; }
    }

    public class Money
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create Money when reading
        /// XML.
        /// </summary>
        public Money()
        {
        }

        /// <summary>
        /// For example, new Money(12.5) sets Amount to 12.5.
        /// </summary>
        public Money(double amount)
        {
            Amount = amount;
        }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public double Amount { get; set; }
    }

    public class SalesItem
    {
        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public ulong? ItemRef { get; set; }

        [XmlElement(Namespace = "http://www.intuit.com/sb/cdm/v3")]
        public double Qty { get; set; }
        public int ItemNumber { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// Cost is kept as text, unlike the numeric Qty.
        /// </summary>
        public string Cost { get; set; }
        /// <summary>
        /// This is an item-level discount, separate from a discount given on its own Line.
        /// </summary>
        public Discount Discount { get; set; }
        public Tax Tax { get; set; }
    }

    public class Tax
    {
        public double Amount { get; set; }
        public double Percent { get; set; }
        public int TaxVersion { get; set; }
        public bool Taxable { get; set; }
    }
}
