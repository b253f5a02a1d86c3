using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

namespace QBPOSShell.ViewModel.Customers
{
    /// <summary>
    /// The rewards panel of a customer: the customer's record (rewards, credit, notes fields) it
    /// shares with the screen that shows it, editable on the customer's edit screen.
    /// </summary>
    public class RewardsVM : ViewModelBase
    {
        public RewardsVM(IComponentContext context)
        {
            Preferences = context.Resolve<Preferences>();
        }

        public Preferences Preferences { get; private set; }
        public AccessControlList Acl { get; set; }
        public POSService POSService { get; set; }
        public ServiceData Data { get; set; }
        public bool EditMode { get; set; }
        public string REPLState { get; set; }

        /// <summary>Reads the customer's record again and refreshes the panel.</summary>
        public void ReloadData()
        {
            if (Data != null && Data.Id.HasValue)
                Data.ReRead();
            RaisePropertyChanged(string.Empty);
        }
    }
}
