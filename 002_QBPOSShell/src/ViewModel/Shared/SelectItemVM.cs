using System;
using System.Reactive.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.Lookup;
using QBPOSShell.Utils;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Shared
{
    /// <summary>
    /// a dialog that provides ability to find inventory item and close dialog when found
    /// </summary>
    public class SelectItemVM : ViewModelDlgBase
    {
        public GeneralFindItemVM FindItem { get; private set; }

        /// <param name="acl"></param>
        /// <param name="lookup"></param>
        /// <param name="posService"></param>
        /// <param name="parentVM"></param>
        public SelectItemVM(AccessControlList acl, LookupBase<InventoryLookupEntry> lookup,
            POSService posService, ViewModelBase parentVM = null)
        {
            // The parent view model is passed through to the find view model.
            FindItem = new GeneralFindItemVM(acl, lookup, posService, parentVM);
            
            // Any ItemSelectedForQuickPickGroupMessage received closes this dialog through Cancel.
            // The subscription is disposed together with this dialog.
            Messenger
                .WhenMessage<ItemSelectedForQuickPickGroupMessage>()
                .Subscribe(o =>
                {
                    Cancel.Execute(null);
                })
                .AddToDisposer(this);

        }

        /// <summary>
        /// The nested find view model is disposed along with the dialog.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            FindItem.Dispose();
        }
    }
}
