/*
 * Specializes the voucher list for held vouchers. It passes true to the base, which adds the
 * DataState filter and turns Edit into Unhold, then re-enables editing so the Unhold side button,
 * bound to EditCommand, can run. The side buttons combine a fixed set with add-on buttons for the
 * held-vouchers area. Deleting a voucher also broadcasts InProgressChanged.
 */
using System.Collections.Generic;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Lookup;
using QBPOSShell.Utils;
using System.Linq;

namespace QBPOSShell.ViewModel.Receiving
{
    public class HeldVouchersVm : GeneralReceiveHistoryVm
    {
        private IEnumerable<IDesignableCommand> DesignableCommands()
        {
            // Unhold is the only button here without Defaultness.One.
            return new SideCommand[]
                   {
                       new SideCommand {Caption = "Reprint", ID = "Reprint", Command = IWTReprintCmd, Defaultness = Defaultness.One},
                       new SideCommand {Caption = "Delete", ID = "Delete", Command = DeleteCommand, Defaultness = Defaultness.One},
                       new SideCommand {Caption = "Receive Items", ID = "Receive", Command = IwtREPLCommand, Parameter = "newvoucher", Defaultness = Defaultness.One},
                       new SideCommand {Caption = "Reports", ID = "Reports", Command = IwtShowModalCommand, Parameter = "reports", Defaultness = Defaultness.One},
                       new SideCommand {Caption = "Unhold", ID = "Unhold", Command = EditCommand},                       
                   };
        }

        protected override System.Uri AreaImageSourceUri()
        {
            return new System.Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_held_vouchers.png");
        }

        protected override void Deleted()
        {
            base.Deleted();
            Messenger.SendMessage(new InProgressChanged() );
        }

        public HeldVouchersVm(IComponentContext context, long sid = 0)
            : base(context, true)
        {
            TraceArea = "Held Voucher";
            Messenger.SendMessage(new ViewOpened
            {
                Area = TraceArea
            });
            TraceCaption = "Held Vouchers";
            PopulateFilterWithSort();
            // sid defaults to 0 and reaches NavigateTo unchanged, whereas ReceiveHistoryVm skips
            // NavigateTo for 0.
            NavigateTo(sid);
            IPDId = 65;
            IPDLearnMoreID = 77;
            IPDInterceptUrlid = 78;
            // Overrides the base constructor's EditingAvailable = false, because unholding goes
            // through the edit path.
            EditingAvailable = true;
            AddingAvailable = false;                                    
            SideButtonsAreaName = "HeldVoucher";        
            EntityNameForDelete = "HeldVoucher";            
            // Built last, after every command used in DesignableCommands exists. That array
            // captures command values when it is called, so a command assigned later would be null
            // in its button.
            SideCommands = new SideCommands("HeldVoucher_Buttons",
																								POSService,
																								DesignableCommands().Concat(AddonSideButtons(POSArea.HeldVouchers)), Preferences);
        }

        protected override bool CanDoNew()
        {
            return false;
        }

        protected override string HelpEntityName()
        {
            return "Held " + base.HelpEntityName();
        }

        public override bool IPDVisible()
        {
            // The IPD panel stays visible until HideIPD sets the held-vouchers flag on the
            // IPDController from the container.
            return Context.Resolve<IPDController>().HeldVouchersIPDHidden == false;
        }

        public override void HideIPD()
        {
            Context.Resolve<IPDController>().HeldVouchersIPDHidden = true;
        }

        internal override IEnumerable<int> FieldsToRemove()
        {
            return base.FieldsToRemove().Concat(new int[] { 310 });
        }
    }
}
