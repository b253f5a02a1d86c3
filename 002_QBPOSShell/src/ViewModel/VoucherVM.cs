/*
 * Builds the voucher document screen on top of DocumentVM. The constructor names the engine state,
 * wires the vendor lookup, the received-item list, column customizing and side buttons, loads the
 * document once, and then listens for the engine's zero-cost input request. Field edits and
 * commands reach the engine through POSService with REPLState as their state path, so the vendor
 * removal and the item list act on the same voucher.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Lookup;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Receiving;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// The voucher screen (receiving items from a vendor) of the engine's voucher state: the vendor,
    /// the received lines with their cost, the zero-cost prompt, hold and print.
    /// </summary>
    public class VoucherVM : DocumentVM<ReceiveItemVM>
    {
        public const string VoucherREPLState = @"QBPOS\Voucher";

        public VoucherVM(IComponentContext context) : base(context, SchemaType.Voucher)
        {
            REPLState = VoucherREPLState;
            StateCommand = "newvoucher";
            EntityName = "Voucher";
            SideButtonsAreaName = "Voucher";
            TraceArea = "Voucher";
            TraceCaption = "Voucher";
            AreaImageSource = new BitmapImage(new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_voucher.png"));

            FindVendor = new FindVendorVM(Preferences, Acl, context.Resolve<VendorLookup>(), POSService, this);
            // Removes the vendor by setting this state's Vendor field in the engine to an empty
            // string.
            RemoveVendor = new DelegatingCommand { ExecuteRequested = _ => POSService.REPLCommand(new FldSetCommand(REPLState, "Vendor", "")) };
            DocItemsVM = new ReceiveItemsVM(Context, REPLState, Data, DlgOverlay);
            Customizer = new ListCustomizer(POSService, SchemaType, Reactive, "VoucherItem", Enumerable.Empty<int>(), null) { StarColumnID = 5 };
            // The side buttons are the quick pick, then an Add New Item button marked default,
            // then whatever add-ons contribute for the voucher area, in that order.
            SideCommands = new SideCommands("Voucher_Buttons", POSService,
                new IDesignableCommand[] { QuickPickCommand, new SideCommand { Caption = "Add New Item", ID = "NewItem", Command = NewInventoryItem, Defaultness = Defaultness.Default } }
                    .Concat(AddonSideButtons(POSArea.Voucher)), Preferences);

            // Runs only after the item list, customizer and side commands above have been
            // assigned.
            UpdateDocument();

            // Each engine input request named Zero_item_cost opens the zero-cost dialog over the
            // screen, and the subscription ends when this object is disposed.
            POSService.InputSub.Where(args => args.InputName == "Zero_item_cost")
                .Subscribe(args => DlgOverlay.ShowInput<ReceiveItemZeroCostVM>(args, "Zero Item Cost")).AddToDisposer(this);
        }

        public FindVendorVM FindVendor { get; private set; }
        public DelegatingCommand RemoveVendor { get; private set; }

        internal override bool IsCost()
        {
            return true;
        }

        protected override void CallForHeldDocuments()
        {
            POSCommands.ExecuteUICommand("heldvouchers");
        }

        protected override bool CanExecutePrintDocument(object arg)
        {
            return DocItemsVM.Items.Count > 0;
        }

        protected override Func<DocumentAddonAdapter<ReceiveItemVM>> AddonAdapterFactory()
        {
            // Returns a factory, so each call of it builds a new adapter over the same data, state
            // path and item list.
            return () => new DocumentAddonAdapter<ReceiveItemVM>(Data, POSService, REPLState, DocItemsVM);
        }

        public override void Dispose()
        {
            // Base disposal runs first, then the vendor lookup, which the constructor created and
            // this class therefore disposes itself.
            base.Dispose();
            FindVendor.Dispose();
        }
    }
}
