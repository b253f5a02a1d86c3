/*
 * Lets the user pick the sale's store from the Store field's lookup values, mapping between the
 * stored text and a list index.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    internal class SaleStoreEditVM : EntityPartVM
    {
        public List<string> Stores { get; private set; }
        public SaleStoreEditVM(ServiceData data): base(data)
        {
            Stores = new List<string>();
            var storeField = Data.ScopeSchema.GetServiceFieldByName("Store");
            if (null == storeField || null == storeField.LookupValues) {
                return;
            }

            foreach (var lookup in storeField.LookupValues) {
                Stores.Add(lookup);
            }
        }
        public int StoreNo
        {
            get
            {
                var text = (string)Data.GetFieldValue("Store");
                // Returns the index of the first entry starting with the stored text, or -1 if
                // none; setting writes Stores[value], so an index outside the list throws.
                return Stores.FindIndex(e=>e.StartsWith(text));
            }
            set
            {
                Data.SetFieldValue("Store", Stores[value]);
            }
        }
    }
}
