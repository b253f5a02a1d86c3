/*
 * Backs the shipping part of a sale form, bound to the sale's ServiceData. Construction resolves
 * preferences and POSService from the container and creates the address editor.
 * FieldValueInitialization then fills in a default shipping provider on brand-new sales and loads
 * the address list. SendToUps builds one UPSShipping command string from the ship-to fields. It
 * sends the string as a sale state command for a new sale, or in the edit-receipt REPL state for
 * an existing one, then closes the parent form when the command reports back.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Esd;
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;

namespace QBPOSShell.ViewModel.Sale
{
    public class ShippingInfoVM : EntityPartVM
    {
        private readonly Preferences _prefs;
        private readonly POSService _posService;
        /// <summary>
        /// Captured once from data.IsBrandNew; it chooses how the UPS command is sent and whether
        /// the amount is editable.
        /// </summary>
        private readonly bool _newSale;

        /// <summary>
        /// REPL state used for the UPS command when an existing receipt is being edited.
        /// </summary>
        private const string EditSaleREPLState = @"QBPOS\EditReceipt";

        public ShippingInfoEditVM InfoEditVM { get; private set; }

        public ShippingInfoVM(IComponentContext context, ServiceData data)
            : base(data)
        {
            _prefs = context.Resolve<Preferences>();
            _posService = context.Resolve<POSService>();
            _newSale = data.IsBrandNew;

            InfoEditVM = new ShippingInfoEditVM(_posService, data);

            SendToUps = new DelegatingCommand {ExecuteRequested = ExecuteSendToUps };
            UsingShippingManager = _prefs.Sales.UseShipManager;
        }
        public override void FieldValueInitialization()
        {
            base.FieldValueInitialization();
            // Only a new sale with no provider yet gets the default, so a value already on the
            // data is kept.
            if (_newSale && Data.GetFieldValue("ShippingProvider") == null)
            {
                Data.SetFieldValue("ShippingProvider", _prefs.Sales.DefaultShippingProvider);
            }
            InfoEditVM.InitShippingAddressList();
        }
        private void ExecuteSendToUps(object obj)
        {
            // Each value follows its key and is closed by the "%01" separator sequence;
            // Convert.ToString turns a null field into an empty string, so missing fields still
            // appear with empty values. City and State are read from ShipToAddr2 and ShipToAddr3.
            string param = "UPSShipping ShippingName=" + InfoEditVM.SelectedShippingAddressName
                + "\"%01\"Company=" + Convert.ToString(Data.GetFieldValue("ShipToCustCompany"))
                + "\"%01\"FullName=" + Convert.ToString(Data.GetFieldValue("ShipToFullName"))
                + "\"%01\"Street=" + Convert.ToString(Data.GetFieldValue("ShipToAddr1"))
                + "\"%01\"Street2=" + Convert.ToString(Data.GetFieldValue("ShipToStreet2"))
                + "\"%01\"City=" + Convert.ToString(Data.GetFieldValue("ShipToAddr2"))
                + "\"%01\"State=" + Convert.ToString(Data.GetFieldValue("ShipToAddr3"))
                + "\"%01\"ZIP=" + Convert.ToString(Data.GetFieldValue("ShipToZip"))
                + "\"%01\"Phone=" + Convert.ToString(Data.GetFieldValue("ShipToPhone1")) + "\"%01\"\"";

            if (_newSale)
            {
                // Only the OnSuccess path is subscribed, and it closes the form through
                // Parent.Cancel; the subscription is tied to this VM's disposer.
                _posService
                    .REPLCommand(new SaleStateCommand(param))
                    .OnSuccess()
                    .Subscribe(_ => Parent.Cancel.Execute(Parent.Cancel))
                    .AddToDisposer(this);
            }
            else
            {
                // For an edited receipt, completion with any outcome is passed on to
                // CloseEditReceipt.
                _posService
                    .REPLCommand(new REPLCommand(EditSaleREPLState, param))
                    .OnComplete()
                    .Subscribe(CloseEditReceipt)
                    .AddToDisposer(this);
            }
        }

        private void CloseEditReceipt(REPLCommandProgress replCommandProgress)
        {
            // The parent's state subscription is disposed first; the parent then closes through OK
            // on success and through Cancel on any other status.
            Parent.StateSubscription.Dispose();

            if (replCommandProgress.Status == CommandStatus.Success)
            {
                Parent.OK.Execute(Parent.OK);
            }
            else
            {
                Parent.Cancel.Execute(Parent.Cancel);
            }
        }
        public List<string> ShippingProviders => _prefs.Sales.ShippingProviders;
        public bool UsingShippingManager { get; private set; }
        public DelegatingCommand SendToUps { get; private set; }

        /// <summary>
        /// The amount can be edited only on new sales.
        /// </summary>
        public bool CanEditAmount => _newSale;

    }
}
