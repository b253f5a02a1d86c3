/*
 * Exposes one vendor record's fields as read-only properties for binding, each reading a named
 * field from the wrapped ServiceData and casting it. City and State come from the Addr2 and Addr3
 * fields.
 */
namespace QBPOSShell.ViewModel
{
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.QBPOSInterop;

    public class VendorVM : ViewModelBase
    {
        private readonly ServiceData _data;

        public VendorVM(ServiceData data)
        {
            this._data = data;
        }

        public string VendorName
        {
            get
            {
                // A string cast lets a null field value pass through as null.
                return (string)this._data.GetFieldValue("Vendor");
            }
        }

        public string Address
        {
            get
            {
                return (string)this._data.GetFieldValue("Addr1");
            }
        }

        public string City
        {
            get
            {
                return (string)this._data.GetFieldValue("Addr2");
            }
        }

        public string State
        {
            get
            {
                return (string)this._data.GetFieldValue("Addr3");
            }
        }

        public string ZIP
        {
            get
            {
                return (string)this._data.GetFieldValue("ZIP");
            }
        }

        public long VendorSID
        {
            get
            {
                // Unboxing needs the stored value to be a boxed long; any other type or a null
                // throws.
                return (long)this._data.GetFieldValue("VndrSID");
            }
        }
    }
}
