using System.Collections.Generic;
using System.Linq;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// The quick-pick panel of a document: the items of each quick-pick group (from the company
    /// database), a pick adding the item to the document of the state.
    /// </summary>
    public class QuickItemPickVM : ViewModelBase
    {
        readonly BusinessLogicProvider _logic;
        bool _shown;

        public QuickItemPickVM(IComponentContext context, OverlayManager ownerOverlay, string replState)
        {
            var service = context.Resolve<POSService>();
            _logic = context.Resolve<BusinessLogicProvider>();
            PickItem = new DelegatingCommand { ExecuteRequested = item => service.REPLCommand(replState, "additem " + ((PickUpGroupItem)item).ItemSID) };
            RefreshMoney();
        }

        /// <summary>The items of each group, in the groups' order.</summary>
        public IList<IList<PickUpGroupItem>> Groups { get; private set; }

        public DelegatingCommand PickItem { get; private set; }

        /// <summary>Whether the panel is shown (the voucher's view follows it, the sale's the message).</summary>
        public bool IsShown { get { return _shown; } }

        /// <summary>Shows or hides the panel beside the document's items.</summary>
        public void Toggle()
        {
            _shown = !_shown;
            RaisePropertyChanged("IsShown");
            Messenger.SendMessage(new QuickPickMessage { Show = _shown });
        }

        /// <summary>Rereads the items, with their current price and quantity.</summary>
        public void RefreshMoney()
        {
            var layout = _logic.LayoutData;
            Groups = layout == null ? new List<IList<PickUpGroupItem>>()
                : (layout.GetAllGroups() ?? Enumerable.Empty<Intuit.LORVIVIO.BusinessLogic.Model.QuickPickGroup>())
                    .Select(g => layout.GetAllQuickPickItems(g.SID) ?? new List<PickUpGroupItem>()).ToList();
            RaisePropertyChanged("Groups");
        }
    }
}
