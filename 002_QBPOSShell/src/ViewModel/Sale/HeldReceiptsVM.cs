/*
 * Builds the list view for held receipts by specialising the general sales-history view model. The
 * constructor names the area, sends a ViewOpened message with it, builds the filter and sort,
 * navigates to the requested record, and then assembles the side buttons from a fixed command set
 * plus add-on buttons for the held-receipt area. The overrides turn off creating records, prefix
 * the help entity name with "Held", keep the intro panel's hidden flag on a controller resolved
 * from the container, and drop one more field from the list columns. Deleting a held receipt also
 * broadcasts an InProgressChanged message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autofac;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Utils;

namespace QBPOSShell.ViewModel.Sale
{
    public class HeldReceiptsVm : GeneralSalesHistoryVm
    {
        protected override Uri AreaImageSourceUri()
        {
            return new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_held_receipts.png");
        }

        /// <summary>
        /// The InProgressChanged message goes out only after the base deletion has returned, so
        /// listeners hear of the change after the record has been handled.
        /// </summary>
        protected override void Deleted()
        {
            base.Deleted();
            Messenger.SendMessage(new InProgressChanged());
        }

        /// <summary>
        /// Supplies the default side buttons. The first four set Defaultness to Normal, Unhold sets
        /// none, and the last five are shown only when AclVisibility allows their ShowModal path.
        /// Several buttons share one command (IwtShowModalCommand, NewCustomerOrderCommand) and are
        /// told apart only by Parameter. Unhold reuses EditCommand, so reopening a held receipt
        /// goes through the same path as editing one.
        /// </summary>
        IEnumerable<IDesignableCommand> DesignableCommands()
        {
            return new Collection<IDesignableCommand>
            {
                new SideCommand
                {
                    Caption = "Make a Sale",
                    ID = "Sales",
                    Command = IwtREPLCommand,
                    Parameter = "sale",
                    Defaultness = Defaultness.Normal
                },
                new SideCommand
                {
                    Caption = "Reprint",
                    ID = "Reprint",
                    Command = IWTReprintCmd,
                    Defaultness = Defaultness.Normal
                },
                new SideCommand
                {
                    Caption = "Delete",
                    ID = "Delete",
                    Command = DeleteCommand,
                    Defaultness = Defaultness.Normal
                },
                new SideCommand
                {
                    Caption = "Reports",
                    ID = "Reports",
                    Command = IwtShowModalCommand,
                    Parameter = "reports",
                    Defaultness = Defaultness.Normal
                },
                new SideCommand
                {
                    Caption = "Unhold",
                    ID = "Unhold",
                    Command = EditCommand
                },
                new SideCommand
                {
                    Caption = "Create Payout",
                    ID = "Payout",
                    Command = IwtShowModalCommand,
                    Parameter = "Payout",
                    GetVisibility = AclVisibility("ShowModal/Payout")
                },
                new SideCommand
                {
                    Caption = "Make Sales Order",
                    ID = "NewSO",
                    Command = NewCustomerOrderCommand,
                    Parameter = "NewSO",
                    GetVisibility = AclVisibility("ShowModal/newSO")
                },
                new SideCommand
                {
                    Caption = "Make Layaway",
                    ID = "newLayaway",
                    Command = NewCustomerOrderCommand,
                    Parameter = "newLayaway",
                    GetVisibility = AclVisibility("ShowModal/newLayaway")
                },
                new SideCommand
                {
                    Caption = "Make Work Order",
                    ID = "newWO",
                    Command = NewCustomerOrderCommand,
                    Parameter = "newWO",
                    GetVisibility = AclVisibility("ShowModal/newWO")
                },
                new SideCommand
                {
                    Caption = "Run End of Day",
                    ID = "EndOfDay",
                    Command = IwtShowModalCommand,
                    Parameter = "EOD",
                    GetVisibility = AclVisibility("ShowModal/EOD")
                }

            };
        }


        /// <summary>
        /// sid defaults to 0 and is handed to NavigateTo only after PopulateFilterWithSort, so the
        /// filter and sort exist before navigation. TraceArea is assigned before the ViewOpened
        /// message is built, so the message carries the area name.
        /// </summary>
        public HeldReceiptsVm(IComponentContext context, long sid = 0)
            : base(context, true)
        {
            TraceArea = "Held Receipt";
            Messenger.SendMessage(new ViewOpened { Area = TraceArea });
            TraceCaption = "Held Receipts";

            PopulateFilterWithSort();

            NavigateTo(sid);

            IPDId = 62;
            IPDLearnMoreID = 81;
            IPDInterceptUrlid = 82;
            EditingAvailable = true;
            AddingAvailable = false;

            EntityNameForDelete = "HeldReceipt";

            SideButtonsAreaName = "HeldReceipt";
            // Side commands are built last, after the other settings. They combine this class's
            // commands with the add-on buttons registered for POSArea.HeldReceipt and are passed
            // the POS service and Preferences along with the "HeldReceipt_Buttons" name.
            SideCommands = new SideCommands
                ("HeldReceipt_Buttons",
                POSService,
                DesignableCommands().Concat(AddonSideButtons(POSArea.HeldReceipt)),
                Preferences);
        }

        /// <summary>
        /// Always returns false, matching AddingAvailable = false in the constructor, so this list
        /// never offers creating a record.
        /// </summary>
        protected override bool CanDoNew()
        {
            return false;
        }

        protected override string HelpEntityName()
        {
            return "Held " + base.HelpEntityName();
        }

        /// <summary>
        /// Reads the same IPDController flag that HideIPD sets, so once HideIPD has run, this
        /// returns false for as long as the container hands out that controller.
        /// </summary>
        public override bool IPDVisible()
        {
            return !Context.Resolve<IPDController>().HeldReceiptsIPDHidden;
        }

        public override void HideIPD()
        {
            Context.Resolve<IPDController>().HeldReceiptsIPDHidden = true;
        }

        /// <summary>
        /// The Held Receipts List View does not show the field "Payment Method" (295)
        /// </summary>
        internal override IEnumerable<int> FieldsToRemove()
        {
            // Keeps every field the base removes and appends one more, so the list shows the
            // base's columns minus these.
            return base.FieldsToRemove().Concat(new[] { 295 });
        }
    }
}
