/*
 * Specializes the voucher list for receiving history, the non-held variant of
 * GeneralReceiveHistoryVm. One constructor opens on a given voucher id and the other runs a
 * keyword search. Both announce the view, set the IPD ids, create PrintTags and then build the
 * side buttons from a fixed list plus add-on buttons for the receiving-history area. PrintTags
 * reprints tags for the rows selected inside the voucher detail, not for the vouchers selected in
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Lookup;
using QBPOSShell.Utils;
using System.Windows.Input;

namespace QBPOSShell.ViewModel.Receiving
{
    public class ReceiveHistoryVm : GeneralReceiveHistoryVm
    {
        IEnumerable<IDesignableCommand> DesignableCommands()
        {
            // Three buttons have conditional visibility: Make a PO and Financial Detail depend on
            // AclVisibility keys, and Billing Info on IsBillingInfoVisible.
            return new SideCommand[]
                   {
                       new SideCommand {Caption = "Reprint", ID = "Reprint",     Command = IWTReprintCmd, Defaultness = Defaultness.One},
                       new SideCommand {Caption = "Print Tags", ID = "PrintTags", Command = PrintTags, Defaultness = Defaultness.One},
                       new SideCommand {Caption = "Receive Items", ID = "Receive",   Command = IwtREPLCommand, Defaultness = Defaultness.One, Parameter = "newvoucher"},
                       new SideCommand {Caption = "Return To Vendor", ID = "ReturnItems", Command = ReturnItems, Defaultness = Defaultness.One},
                       new SideCommand {Caption = "Copy", ID = "Copy", Command = CopyCommand, Defaultness = Defaultness.One},
                       new SideCommand {Caption = "Reverse", ID = "Reverse",   Command = IWTReverseCmd, Defaultness = Defaultness.One},   
                       new SideCommand {Caption = "Reports", ID = "Reports",  Command = IwtShowModalCommand, Parameter = "reports", Defaultness = Defaultness.One},                              
                       new SideCommand {Caption = "Send as E-mail", ID = "EMail",   Command = EMailCommand},                       
                       new SideCommand {Caption = "Make a PO", ID = "MakePO",  Command = IwtShowModalCommand, Parameter = "newPO", 
                           GetVisibility = AclVisibility("ShowModal/newPO")}, 
                       new SideCommand {Caption = "Discount/Fee/Freight", ID = "Discount",  Command = DiscountFeeFreight},                      
                       new SideCommand {Caption = "Billing Info", ID = "BillingInfo",  Command = BillingInfo,
                           GetVisibility = () => IsBillingInfoVisible}, 
                       new SideCommand {Caption = "Show Vendor Detail", ID = "VendorDetail",  Command = ShowVendor},              
                       new SideCommand {Caption = "Financial Detail", ID = "Financial",  Command = ViewInQuickBooks,
                           GetVisibility = AclVisibility("ShowModal/IsQBFSSynched")}, 
                   };
        }

        public ICommand PrintTags { get; private set; }

        public ReceiveHistoryVm(IComponentContext context, long sid) : base(context, false)
        {
            TraceArea = "Former Voucher";
            Messenger.SendMessage(new ViewOpened
            {
                Area = TraceArea
            });
            TraceCaption = "Receiving History";
            PopulateFilterWithSort();
            // An id of 0 means there is no voucher to open, so NavigateTo is skipped.
            if (sid != 0)
            {
                NavigateTo(sid);
            }
            IPDId = 64;
            IPDLearnMoreID = 75;
            IPDInterceptUrlid = 76;
			// PrintTags must exist before DesignableCommands runs below, because the array
			// captures the command value at that moment; assigning it afterwards would leave the
			// Print Tags button holding null.
			PrintTags = new DelegatingCommand
             {
                 ExecuteRequested = PrintTagsExecute,
                 CanExecuteRequested = CanPrintTags
             };

            SideCommands = new SideCommands("FormerVoucher_Buttons",
                                            POSService,
                                            DesignableCommands().Concat(AddonSideButtons(POSArea.ReceivingHistory)), Preferences);
        }

        public ReceiveHistoryVm(IComponentContext context, string keyword) : base(context, false)
        {
            TraceArea = "Former Voucher";
            Messenger.SendMessage(new ViewOpened { Area = TraceArea });
            TraceCaption = "Receiving History";
            // The keyword is stored before PopulateKeyword and NavigateTo(0) run; this constructor
            // never navigates to a specific voucher id.
            KeywordSearchProtected = keyword;
            PopulateKeyword();
            NavigateTo(0);
            IPDId = 64;
            IPDLearnMoreID = 75;
            IPDInterceptUrlid = 76;
			PrintTags = new DelegatingCommand
             {
                 ExecuteRequested = PrintTagsExecute,
                 CanExecuteRequested = CanPrintTags
             };
			
            // Same ordering rule as the other constructor: PrintTags is already assigned when the
            // side buttons are built.
            SideCommands = new SideCommands("FormerVoucher_Buttons",
                                            POSService,
                                            DesignableCommands().Concat(AddonSideButtons(POSArea.ReceivingHistory)), Preferences);
        }

        bool CanPrintTags(object arg)
        {
            // Checks the detail's own SelectionReceiver, not the list's selection, and casts
            // DetailEntry to FormerVoucherVM.
            return ((FormerVoucherVM)DetailEntry).SelectionReceiver.HasSelection;
        }

        void PrintTagsExecute(object obj)
        {
            if (!((FormerVoucherVM) DetailEntry).SelectionReceiver.HasSelection)
            {
                return;
            }
            var lastSelection = ((FormerVoucherVM) DetailEntry).SelectionReceiver.LastSelection;
            // Each selected row's NaturalPos value is followed by a comma, so the list ends with
            // one. Example: voucher 42 with rows whose NaturalPos are 1 and 3 sends "RePrintTags
            // 42 Voucher/1,3,".
            var naturalPOSIDs = String.Concat(lastSelection.Cast<ServiceDataScope>().Select(ds => ds.GetFieldValue("NaturalPos") + ","));
            POSService.REPLCommand(new RootCommand(String.Format("RePrintTags {0} {1}/{2}", DetailEntry.Id, "Voucher", naturalPOSIDs)));
        }

        public override bool IPDVisible()
        {
            // Visible until HideIPD sets the receiving-history flag on the IPDController from the
            // container.
            return Context.Resolve<IPDController>().ReceivingHistoryIPDHidden == false;
        }

        public override void HideIPD()
        {
            Context.Resolve<IPDController>().ReceivingHistoryIPDHidden = true;
        }
    }
}
