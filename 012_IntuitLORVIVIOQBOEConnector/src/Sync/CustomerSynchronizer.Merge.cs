using System;
using Intuit.LORVIVIO.QBOEConnector.Model;
using QboSharp.Model;

namespace Intuit.LORVIVIO.QBOEConnector.Sync
{
    public partial class CustomerSynchronizer
    {
        /// <summary>
        /// A customer changed on both sides: the names of the side changed last go to both sides
        /// (the POS side on a tie). Keys and versions are set by the providers' Update.
        /// </summary>
        public override Tuple<POSCustomer, Customer> Merge(POSCustomer data1, Customer data2)
        {
            return data1.LastUpdatedTime >= data2.LastUpdatedTime
                ? Tuple.Create(data1, Convert(data1))
                : Tuple.Create(ConvertBack(data2), data2);
        }
    }
}
