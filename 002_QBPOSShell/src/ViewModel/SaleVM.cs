/*
 * Runs the sale receipt screen: it turns button presses into text commands for the POS engine
 * (POSService) and turns the engine's input prompts and state changes into dialogs shown over the
 * receipt. The constructor wires every command and subscription, builds the item list, payment,
 * shipping and customer-lookup parts, then calls UpdateDocument once, after the parts that
 * UpdateDocumentParts reads already exist. Each time the document is re-read, UpdateDocumentParts
 * pushes totals into PaymentVm, rebuilds the Customer view model from the BillToLookup and
 * BillToCustSID fields and refreshes the price level and quick picks. Field edits go through a
 * round trip: a SetInput command makes the engine raise a SetInput prompt, that prompt opens a
 * dialog, and a successful result is written back with FldSetCommand. Subscriptions are tied to
 * this object's lifetime through AddToDisposer or released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Autofac;
using Autofac.Core;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using InputEventArgs = Intuit.LORVIVIO.QBPOSInterop.InputEventArgs;
using QBPOSShell.Lookup;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Basket;
using QBPOSShell.ViewModel.Customers;
using QBPOSShell.ViewModel.Sale;
using QBPOSShell.ViewModel.Shared;
using QBPOSShell.View.Sale;
using REPLCommand = Intuit.LORVIVIO.QBPOSInterop.REPLCommand;
using System.Windows.Media;
using System.Reactive;
using Intuit.LORVIVIO.AddonContracts;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// View model for the receipt document; it specializes DocumentVM for SaleItemVM lines and
    /// fills in the sale-specific parts that the base class leaves open, such as held-document
    /// lookup, print enabling, basket targeting and document-part refresh.
    /// </summary>
    public class SaleVM : DocumentVM<SaleItemVM>
    {
        /// <summary>
        /// Engine state path used for this receipt; dialogs opened from this screen pass it so the
        /// engine knows which document they act on.
        /// </summary>
        public const string SaleREPLState = "QBPOS\\Sale";
        /// <summary>
        /// Top-level engine state; only the sticky-notes dialog opens under it instead of the sale
        /// state.
        /// </summary>
        private const string RootREPLState = "QBPOS";
        /// <summary>
        /// Subscription that reacts to added misc items; it has no AddToDisposer call, so Dispose
        /// releases it explicitly.
        /// </summary>
        private readonly IDisposable _miscItemCommands;
        /// <summary>
        /// Report helper that fills CustomerHistory with the current customer's history each time
        /// UpdateDocumentParts finds a customer on the receipt.
        /// </summary>
        private readonly ReportExecuteHelper _detailReport;
        /// <summary>
        /// Backing field for Customer; set only through the property so the dependent change
        /// notifications fire.
        /// </summary>
        private Customers.CustomerVM _customer;

        /// <summary>
        /// Commands bound by the view and by the side buttons; each is created in the constructor
        /// and points at one Execute handler below, and some also have a CanExecute check.
        /// </summary>
        public DelegatingCommand SellMiscItem { get; private set; }
        public DelegatingCommand TakeReturnItem { get; private set; }
        public DelegatingCommand GetSaleDiscount { get; private set; }
        public DelegatingCommand GoToSalesHistory { get; private set; }
        public DelegatingCommand NewCustomer { get; private set; }
        public DelegatingCommand ViewCustomer { get; private set; }
        public DelegatingCommand RemoveCustomer { get; private set; }
        public DelegatingCommand EditSaleFields { get; private set; }
        public DelegatingCommand EditComments { get; private set; }
        public DelegatingCommand EditDocQtyCommand { get; private set; }
        public DelegatingCommand GetStore { get; private set; }
        public DelegatingCommand GetCashierAssociate { get; private set; }
        public DelegatingCommand IwtShowModalCommand { get; private set; }
        public DelegatingCommand GetShippingInfo { get; private set; }
        public DelegatingCommand AddGiftCertificate { get; private set; }
        public DelegatingCommand AddGiftCard { get; private set; }
        public DelegatingCommand GiftCardBalance { get; private set; }
        public DelegatingCommand PayChargeAccount { get; private set; }
        public DelegatingCommand PrintDocumentOrDefPayment { get; private set; }
        public DelegatingCommand ConvertToSO { get; private set; }
        public DelegatingCommand CloseIPD { get; private set; }
        public DelegatingCommand LearnMore { get; private set; }
        public DelegatingCommand FocusCustomers { get; private set; }

        /// <summary>
        /// Replaced with a new wrapper over the report data on every document update that has a
        /// customer, and handed to the CustomerVM built in the same update.
        /// </summary>
        public ObservableWrapper CustomerHistory { get; set; }


        /// <summary>
        /// Constructor; the order matters because UpdateDocument near the end reads PaymentVm,
        /// DocItemsVM and _detailReport, so those must be assigned before it runs.
        /// </summary>
        public SaleVM(IComponentContext context) : base(context, SchemaType.Sale)
        {
            // REPLState is set first because the item list built below receives it and sends its
            // commands in that state.
            REPLState = SaleREPLState;
            StateCommand = "Sale";
            EntityName = "Receipt";
            SideButtonsAreaName = "Receipt";

            TraceArea = "Receipt";
            TraceCaption = "Receipt";

            HoldSecID = 165;

            // Picks out successful AddItemCommands that carry the same item ID that
            // ExecuteSellMiscItem sends, whatever started the command.
            var miscCommand = POSService.CommandSub.Where(cmd =>
                cmd.Command is AddItemCommand &&
                ((AddItemCommand)cmd.Command).ItemID == "1000000009" &&
                cmd.Status == CommandStatus.Success);

            // For each such success, SelectMany waits for the next document reload (Take(1)) and
            // then passes on the original command, so MiscItemAdded reads DocItemsVM only after
            // the data reflects the newly added line.
            _miscItemCommands = miscCommand.SelectMany(cmd => WhenDocumentReloaded.Take(1), (cmd, us) => cmd).Subscribe(MiscItemAdded);

            // Commands with a CanExecuteRequested delegate are gated by an access-list entry, a
            // preference or a POSCommands check; the others have no gate of their own here.
            SellMiscItem = new DelegatingCommand { ExecuteRequested = ExecuteSellMiscItem };
            TakeReturnItem = new DelegatingCommand {ExecuteRequested = ExecuteTakeReturnItem, CanExecuteRequested = CanExecuteTakeReturnItem };
            GetSaleDiscount = new DelegatingCommand {ExecuteRequested = ExecuteGetSaleDiscount};
            GoToSalesHistory = new DelegatingCommand { ExecuteRequested = ExecuteGoToSalesHistory, CanExecuteRequested = CanGoToSalesHistory };
            NewCustomer = new DelegatingCommand { ExecuteRequested = ExecuteNewCustomer, CanExecuteRequested = CanExecuteNewCustomer};
            ViewCustomer = new DelegatingCommand {ExecuteRequested = ExecuteViewCustomer};
            RemoveCustomer = new DelegatingCommand {ExecuteRequested = ExecuteRemoveCustomer};
            EditSaleFields = new DelegatingCommand { ExecuteRequested = ExecuteEditSaleFields };
            EditComments = new DelegatingCommand { ExecuteRequested = ExecuteEditComments };
            EditDocQtyCommand = new DelegatingCommand { ExecuteRequested = ExecuteEditDocQtyCommand };
            GetShippingInfo = new DelegatingCommand { ExecuteRequested = ExecuteGetShippingInfo };
            GetStore = new DelegatingCommand { ExecuteRequested = ExecuteGetStore, CanExecuteRequested = CanExecuteGetStore};
            GetCashierAssociate = new DelegatingCommand { ExecuteRequested = ExecuteGetCashierAssociate };
            IwtShowModalCommand = new DelegatingCommand {ExecuteRequested = ExecuteIwtShowModalCommand,
                CanExecuteRequested = CanExecuteIwtShowModalCommand};
            AddGiftCard = new DelegatingCommand { ExecuteRequested = ExecuteAddGiftCard};
            GiftCardBalance = new DelegatingCommand
            {
                ExecuteRequested = ExecuteGiftCardBalance,
                CanExecuteRequested = CanExecuteGiftCardBalance
            };
            PayChargeAccount = new DelegatingCommand { ExecuteRequested = ExecutePayChargeAccount};
            PrintDocumentOrDefPayment = new DelegatingCommand {ExecuteRequested = ExecutePrintDocumentOrDefPayment};
            AddGiftCertificate = new DelegatingCommand { ExecuteRequested = ExecuteAddGiftCertificate };
            ConvertToSO = new DelegatingCommand {ExecuteRequested = ExecuteConvertToSO, CanExecuteRequested = CanExecuteConvertToSO};
            CloseIPD = new DelegatingCommand(){ExecuteRequested = ExecuteCloseIPD};
            LearnMore = new DelegatingCommand() {ExecuteRequested = ExecuteLearnMoreCommand};
            ShowMessages = new DelegatingCommand { ExecuteRequested = ExecuteShowMessages };
            FocusCustomers = new DelegatingCommand {ExecuteRequested = ExecuteFocusCustomers};
            
            // Customer search box for the receipt, given the customer scan handler so scanned
            // customer codes go to it; it is disposed in Dispose.
            FindCustomer = new FindCustomerVM(Acl, Context.Resolve<CustomerLookup>(), POSService, this) { ScanHandler = ScanHandlers.GetHandler(POSScanType.Customer) };

            // Pack URI that loads the area icon as a resource from the presentation assembly.
            Uri resourceUri = new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_receipt.png");
            AreaImageSource = new BitmapImage(resourceUri);

            // The item list shares this document's engine state, data and dialog overlay, so its
            // edits act on the same receipt.
            DocItemsVM = new SaleItemsVM(Context, REPLState, Data, DlgOverlay);
            // Payment part that receives totals from UpdateDocumentParts; it must exist before
            // UpdateDocument is called below.
            PaymentVm = new PaymentVM(context,this);
            // Created before UpdateDocument so the first update can already load customer history.
            _detailReport = new ReportExecuteHelper(POSService);
            _detailReport.PrepareReportInstance(2);

            // The shipping panel's edit action reuses the same handler as the Ship Items side
            // button, so the Shipping Manager check applies to both paths.
            ShippingOptionsVM = new ShippingOptionsVM(context, Data, true)
                                   {EditShipping = () => ExecuteGetShippingInfo(null)};

            // Column customizer for receipt item lines; the dictionary pairs the original-price
            // column with the user-discount column, and the star column is set to one of the
            // listed IDs.
            Customizer = new ListCustomizer(POSService, SchemaType, Reactive, "ReceiptItem", new[] {5, 6, 7, 8, 10, 33, 41, 49, 65},
                new Dictionary<string, string>() { {"Data.DocItemOrigPrc", "Data.DocItmUsrDisc"} }) {StarColumnID = 5};

            // Side buttons are this class's designable commands followed by any add-on buttons
            // registered for the Receipt area, stored under the Sale_Buttons key.
            SideCommands = new SideCommands("Sale_Buttons", POSService, DesignableCommands().Concat(AddonSideButtons(POSArea.Receipt)), Preferences);

            // First refresh of totals, customer and price level, run now that every part it
            // touches has been created.
            UpdateDocument();

            // Routes the item list's EditQty command to the quantity editor.
            Reactive.Commands.Where(cmd => cmd.Command == SaleItemCommands.EditQty).Subscribe(
                EditQty);

            // Entering the engine's Customer state opens the customer editor over the receipt, when the
            // receipt is the screen shown (a list shown over it edits its own customers).
            POSService.StateSub.Where(state => state == "QBPOS\\Customer" && Context.Resolve<ShellVM>().Overlay.ViewModel == this)
                .Subscribe(EditCustomer).AddToDisposer(this);
            // A focus request sent through the messenger from elsewhere is handled the same way as
            // the FocusCustomers command.
            Messenger.WhenMessage<FocusCustomerLookUpMessage>().Subscribe(_ => ExecuteFocusCustomers(null)).AddToDisposer(this);

            // Each engine input prompt is matched by name to the dialog that answers it; the
            // insufficient-quantity and zero-price prompts share one handler and differ only by
            // the flag.
            POSService.InputSub.Where(args => args.InputName == "NotEnoughQty").Subscribe(
                args =>  ExecuteSaleItemZeroQtyOrPrice(args, true)).AddToDisposer(this);
            POSService.InputSub.Where(args => args.InputName == "Zero_item_price").Subscribe(
                args => ExecuteSaleItemZeroQtyOrPrice(args, false)).AddToDisposer(this);
            // Every subscription in this block is added to this object's disposer, so the prompts
            // stop opening dialogs once the view model is disposed.
            POSService.InputSub.Where(args => args.InputName == "Apply_Reward")
                .Subscribe(ExecuteSaleItemRedeemRewardDlg)
                .AddToDisposer(this);
            POSService.InputSub.Where(args => args.InputName == "Change_Price_Level")
                .Subscribe(ExecuteSalePriceLevelChangeDlg)
                .AddToDisposer(this);
            POSService.InputSub.Where(args => args.InputName == "EmailReceipt")
                .Subscribe(ExecuteSaleEmailReceiptDlg)
                .AddToDisposer(this);
            POSService.InputSub.Where(args => args.InputName == "Apply_Customer_Discount")
                .Subscribe(ExecuteSaleApplyCustomerDiscountDlg)
                .AddToDisposer(this);
            POSService.InputSub.Where(args => args.InputName == "Select_Item_Customer_Coupon")
                .Subscribe(ExecuteSaleScanItemTypeDlg)
                .AddToDisposer(this);
            // SetInput is the prompt the engine raises after ExecuteEditSaleFields sends its
            // SetInput command; the dialog opened here collects the new field value.
            POSService.InputSub.Where(args => args.InputName == "SetInput").Subscribe(
                ExecuteSaleSaleEditFieldsDlg).AddToDisposer(this);
            POSService.InputSub.Where(args => args.InputName == "Change")
                .Subscribe(ExecuteSalePaymentChangeDlg).AddToDisposer(this);
            POSService.InputSub.Where(args => args.InputName == "TipAmount")
                .Subscribe(ExecuteSaleTipsAmountDlg)
                .AddToDisposer(this);
            // Gift certificate and gift card sale prompts share one handler, selected by the flag.
            POSService.InputSub.Where(args => args.InputName == "GiftCertificateInfo")
                .Subscribe(args => ExecuteSaleAddGiftDlg(args, true)).AddToDisposer(this);
            POSService.InputSub.Where(args => args.InputName == "GiftCardInfo")
                .Subscribe(args => ExecuteSaleAddGiftDlg(args, false)).AddToDisposer(this);
            // Card validation prompts can arrive while a credit payment dialog is open; the
            // handler deals with that dialog first.
            POSService.InputSub.Where(args => args.InputName == "CardValidation")
                .Subscribe(ExecuteCardValidationDlg)
                .AddToDisposer(this);
            // Loads the promotional panel text from the engine's REST interface; any exception in
            // the queries or XML parsing is caught and ignored, leaving the properties null so
            // IsIPDVisible stays false.
            try
            {
                string response = POSService.RESTQuery("IPD/57");
                var content = XElement.Parse(response);
                IPDContent = content.Value;

                // The second response carries either a link or inline content, chosen by its url
                // attribute.
                string response2 = POSService.RESTQuery("IPD/66");
                var content2 = XElement.Parse(response2);
                string value2 = content2.Value;
                // When url is true the value becomes IPDLearnMoreURL, otherwise
                // IPDLearnMoreContent; ExecuteLearnMoreCommand later prefers the URL whenever it
                // is non-empty.
                bool valueurl = content2.AttributeBool("url");
                if (valueurl)
                    IPDLearnMoreURL = value2;
                else
                    IPDLearnMoreContent = value2;
            }
            catch
            {
            }

            BottomIPDId = 86;
            BottomIPDLearnMoreID = 87;
            BottomIPDInterceptUrlid = 88;
        }
        /// <summary>
        /// A sale is not a cost document, so the base class treats its prices as selling prices.
        /// </summary>
        internal override bool IsCost()
        {
            return false;
        }

        /// <summary>
        /// Resetting the flag to false before setting true makes each request a fresh change of
        /// value, so a repeated focus request is not lost when the flag is already true.
        /// </summary>
        private void ExecuteFocusCustomers(object obj)
        {
            FindCustomer.RequestFocus = false;
            FindCustomer.RequestFocus = true;
        }

        /// <summary>
        /// Opens the cashier/associate part of the sale in Create mode with its own edit view
        /// model.
        /// </summary>
        private void ExecuteGetCashierAssociate(object obj)
        {
            var vm = DlgOverlay.EditEntityPart(SaleREPLState, SchemaType.Sale, "Sale_CashierAssociate", EntityPartMode.Create, data => new SaleCashierAssociateEditVM(POSService, data));
            vm.Caption = "Enter Cashier/Associate";
        }

        /// <summary>
        /// Opens the store part of the sale for editing; the side button is also shown only when
        /// the feature list allows Store.
        /// </summary>
        private void ExecuteGetStore(object obj)
        {
            var vm = DlgOverlay.EditEntityPart(SaleREPLState, SchemaType.Sale, "Change_Store", EntityPartMode.Create, data => new SaleStoreEditVM(data));
            vm.Caption = "Enter Store";
        }

        private bool CanExecuteGetStore(object arg)
        {
            return Acl.Scl[30];
        }

        /// <summary>
        /// Setting Customer also raises change notifications for IsCustomerCompany and
        /// CustPONumber, since both read the current customer or document.
        /// </summary>
        public Customers.CustomerVM Customer
        {
            get { return _customer; }
            set
            {
                _customer = value;
                RaisePropertyChanged("Customer");
                RaisePropertyChanged("IsCustomerCompany");
                RaisePropertyChanged("CustPONumber");
            }
        }

        /// <summary>
        /// Reads the purchase order number straight from document data, returning null when the
        /// field is unset.
        /// </summary>
        public string CustPONumber
        {
            get
            {
                var field = Data.GetFieldValue("CustPONumber");
                if (field != null)
                    return (string) field;
                return null;
            }
            // The setter only sends the field change to the engine; the getter shows the new value
            // after CommandComplete re-reads the data.
            set
            {
                POSService.REPLCommand(new FldSetCommand(REPLState, "CustPONumber", value)).Subscribe(
                    CommandComplete);
            }
        }

        ///<summary>
        ///Rereads data after any command that did not fail.
        ///</summary>
        private void CommandComplete(REPLCommandProgress cmd)
        {
            // Any status other than Fail triggers a re-read of the document data.
            if (cmd.Status != CommandStatus.Fail)
                Data.ReRead();
        }

        /// <summary>
        /// True only when a customer is present, is a company and the Pro feature set is enabled.
        /// </summary>
        public bool IsCustomerCompany
        {
            get
            {
                return Customer != null && Customer.IsCompany && Preferences.IsProFeatured;
            }
        }
        /// <summary>
        /// The customer panel is visible unless the engine marks the BillToLookup field hidden;
        /// IsIPDVisible uses this to keep the promotional panel out of its way.
        /// </summary>
        public bool IsCustomerVisible
        {
            get
            {
                return !Data.Attributes["BillToLookup", "IsHidden"];
            }
        }

        /// <summary>
        /// Builds the receipt's designable side buttons; Enforced entries are flagged as default
        /// buttons, and visibility is given as delegates so it follows current preferences and
        /// access rights. Several entries share EditSaleFields or ConvertToSO and differ only by
        /// Parameter, which selects the field to edit or the document type to convert to.
        /// </summary>
        private IEnumerable<IDesignableCommand> DesignableCommands()
        {
            return new Collection<IDesignableCommand>
               {
                   QuickPickCommand,
                   new SideCommand
                       {
                           Caption = "Add New Item",
                           ID = "NewItem",
                           Command = NewInventoryItem,
                           Defaultness = Defaultness.Enforced,
                           GetVisibility = () => Preferences.Stores.IsCurrentStoreHq
                       },
                   new SideCommand
                       {
                           Caption = "Give Discount",
                           ID = "Discount",
                           Command = GetSaleDiscount,
                           Defaultness = Defaultness.Enforced
                       },
                   new SideCommand
                       {
                           Caption = "Accept Return",
                           ID = "AcceptReturn",
                           Command = TakeReturnItem,
                           Defaultness = Defaultness.Enforced
                       },
                   new SideCommand
                       {
                           Caption = "Sales History",
                           ID = "SalesHistory",
                           Command = GoToSalesHistory
                       },
                       new SideCommand
                       {
                           Caption="Cashier/Associate",
                           ID = "ClerkCashier",
                           Command = GetCashierAssociate,
                           Defaultness = Defaultness.Enforced
                       },
                   new SideCommand
                       {
                           Caption = "Ship Items",
                           ID = "ShipItems",
                           Command = GetShippingInfo,
                           GetVisibility = AclVisibility("ShowModal/UseShipping"),
                           Defaultness = Defaultness.Enforced
                       },
                   new SideCommand
                       {
                           GetCaption = () => NotesLabel,
                           ID = "ShowMessages",
                           Command = ShowMessages,
                           Defaultness = Defaultness.Enforced
                       },
                   new SideCommand
                       {
                           Caption = "Sell Misc Item",
                           ID = "MiscItem",
                           Command = SellMiscItem,
                           GetVisibility = () => Preferences.General.CanSellMiscItem
                       },
                   new SideCommand
                       {
                           Caption = "Gift Card",
                           ID = "GiftCard",
                           Command = AddGiftCard,
                           GetVisibility = () => PaymentVm.IsGiftCardTenderVisible
                       },
                   new SideCommand
                       {
                           Caption = "Gift Certificate",
                           ID = "GiftCertificate",
                           Command = AddGiftCertificate,
                           GetVisibility = () => PaymentVm.IsGiftCertificateTenderVisible
                       },
                   new SideCommand
                       {
                           Caption = "Add New Customer",
                           ID = "NewCustomer",
                           Command = NewCustomer,
                           GetVisibility = AclVisibility("NewCustomer/")
                       },
                   new SideCommand
                       {
                           Caption = "Add New Special Order Item",
                           ID = "NewSpecialItem",
                           Command = MakeSpecialOrderItem,
                           GetVisibility = AclVisibility("showmodal/NewSpecialOrderItem")
                       },
                          new SideCommand
                       {
                           Caption="Add/Edit Promo Code",
                           ID = "PromoCode",
                           Command = EditSaleFields,
                           Parameter = SaleEditSingleFieldsType.PromoCode
                       }, 
                       new SideCommand
                       {
                           Caption="Add/Edit Receipt Notes",
                           ID = "Notes",
                           Command = EditComments
                       }, 
                       new SideCommand
                       {
                           Caption = "Change Tax Location",
                           ID ="TaxArea",
                           Command = EditSaleFields,
                           Parameter = SaleEditSingleFieldsType.TaxArea
                       }, 
                       new SideCommand
                       {
                           Caption = "Change Price Level",
                           ID = "PrcLvl",
                           Command = EditSaleFields,
                           Parameter = SaleEditSingleFieldsType.PrcLvlFormOnly
                       }, 
                       new SideCommand
                       {
                           Caption = "Change Date",
                           ID = "DocDate",
                           Command = EditSaleFields,
                           Parameter = SaleEditSingleFieldsType.DocDate
                       },

                       new SideCommand
                       {
                           Caption = "Create Payout",
                           ID = "Payout",
                           Command = IwtShowModalCommand,
                           Parameter = "payout",
                           GetVisibility = AclVisibility("ShowModal/payout")
                       },
                       new SideCommand
                       {
                           Caption = "Convert To Sales Order",
                           ID = "ConvertToSO",
                           Command = ConvertToSO,
                           Parameter = "SO",
                           GetVisibility = AclVisibility("ShowModal/newSO")
                       },
                       new SideCommand
                       {
                           Caption = "Convert To Layaway",
                           ID = "ConvertToLay",
                           Command = ConvertToSO,
                           Parameter = "Layaway",
                           GetVisibility = AclVisibility("ShowModal/newLayaway")
                       },
                       new SideCommand
                       {
                           Caption = "Convert To Work Order",
                           ID = "ConvertToWO",
                           Command = ConvertToSO,
                           Parameter = "WO",
                           GetVisibility = AclVisibility("ShowModal/newWO")
                       },
                       new SideCommand
                       {
                           Caption = "Check Gift Card Balance",
                           ID = "CheckGCBalance",
                           Command = GiftCardBalance,
                           GetVisibility = AclVisibility("ShowModal/checkGiftCardBalance")
                       },
                       new SideCommand
                       {
                           Caption = "Take Payment for Charge Account",
                           ID = "TakeAccountPayment",
                           Command = PayChargeAccount,
                           GetVisibility = () => PaymentVm.IsAccountTenderVisible
                       },
					  new SideCommand
                       {
                           Caption = "Open Cash Drawer",
                           ID = "OpenDrawer",
                           Command = IwtShowModalCommand,
                           Parameter = "openCashDrawer",
                           GetVisibility = AclVisibility("ShowModal/openCashDrawer")
                       },
                      new SideCommand
                      {
                          Caption="Change Store",
                          ID ="Store",
                          Command = GetStore,
                          GetVisibility = FclVisibility("Store")
                      },
                       new SideCommand
                       {
                           Caption = "Override",
                           ID = "Override",
                           Command = TopBar.CallOverride,
                           GetVisibility = () => !String.IsNullOrEmpty(Context.Resolve<POSServiceAppHandler>().UserName.Value)
                       }
               };
        }


        /// <summary>
        /// Shows the Learn More dialog under the sale state, giving it the link when one was loaded
        /// and otherwise the inline content; both carry the same intercept command.
        /// </summary>
        private void ExecuteLearnMoreCommand(object obj)
        {
            LearnMoreVM LearnMoreVM;

            if (!String.IsNullOrEmpty(IPDLearnMoreURL))
                LearnMoreVM = new LearnMoreVM(Preferences)
                              {
                                  NavigateURL = IPDLearnMoreURL,
                                  InterceptCommand = IPDInterceptCommand
                              };
            else
                LearnMoreVM = new LearnMoreVM(Preferences)
                              {
                                  IPDLearnMoreContent = IPDLearnMoreContent, 
                                  InterceptCommand = IPDInterceptCommand
                              };
            Context.Resolve<ShellVM>().DlgOverlay.ShowViewModel(SaleREPLState, LearnMoreVM);
        }

        /// <summary>
        /// Hides the top promotional panel through the shared IPDController flag and raises
        /// IsIPDVisible, which is computed and would not update on its own.
        /// </summary>
        private void ExecuteCloseIPD(object obj)
        {
            Context.Resolve<IPDController>().SaleIPDHidden = true;
            RaisePropertyChanged("IsIPDVisible");
        }

        /// <summary>
        /// Shown only for the pc_POS edition, when not dismissed, when the customer panel is hidden
        /// and when promotional content was loaded.
        /// </summary>
        public bool IsIPDVisible
        {
            get { return Preferences.License.Edition == QBPOSEdition.pc_POS &&
                         !Context.Resolve<IPDController>().SaleIPDHidden && 
                         !IsCustomerVisible &&
                         !String.IsNullOrEmpty(IPDContent); }
        }

        /// <summary>
        /// Inline Learn More content, used when the loaded value was not marked as a URL.
        /// </summary>
        public string IPDLearnMoreContent { get; set; }

        public string IPDContent { get; private set; }

        public string IPDLearnMoreURL { get; private set; }

        /// <summary>
        /// The bottom panel's hidden state lives in the shared IPDController, so dismissing it
        /// lasts beyond this instance.
        /// </summary>
        public override bool BottomIPDVisible()
        {
            return !Context.Resolve<IPDController>().BottomSaleIPDHidden;
        }

        public override void HideBottomIPD()
        {
            Context.Resolve<IPDController>().BottomSaleIPDHidden = true;
        }

        private bool CanExecuteConvertToSO(object arg)
        {
            return Acl.Scl[180];
        }

        /// <summary>
        /// Sends the conversion command with the side button's parameter appended, for example
        /// "SaleToSO Layaway" for the Convert To Layaway button.
        /// </summary>
        private void ExecuteConvertToSO(object obj)
        {
            POSService.REPLCommand("SaleToSO " + obj);
        }

        private bool CanExecuteNewCustomer(object arg)
        {
            return Acl.Scl[84];
        }

        /// <summary>
        /// Finds the price level whose name matches the document's PrcLvlFormOnly field and builds
        /// the reason as QBPrc plus its one-based index; for a match with Index 2 the reason is
        /// QBPrc3, and with no match it falls back to QBPrc1.
        /// </summary>
        internal override BasketTargetMessage BasketTargetMessage()
        {
            PriceLevel maybePl =  Preferences.PriceLevels.FirstOrDefault(x => x.PriceLevelName == (string)Data.GetFieldValue("PrcLvlFormOnly"));
            var target = BasketManager.SchemaToTarget(SchemaType);
            string reason = "QBPrc" + ((maybePl == null) ? 1 : (maybePl.Index + 1));
            return new BasketTargetMessage(target, DataSID, false, reason);
        }

        /// <summary>
        /// Disposes the base parts first, then the payment part, the customer search and the
        /// misc-item subscription created in the constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            PaymentVm.Dispose();
            FindCustomer.Dispose();
            _miscItemCommands.Dispose();
        }


        /// <summary>
        /// Item IDs from 1000000003 to 1000000005 are handled here and never reach the base editor:
        /// 1000000003 and 1000000004, the IDs that the gift card and gift certificate commands add,
        /// are edited by the engine through EditItem with the line's position, and 1000000005 opens
        /// the charge-account payment instead.
        /// </summary>
        protected override void EditDocItem(ExecutedRoutedEventArgs cmd)
        {
            DocItemVM docItem = (DocItemVM) cmd.Parameter;
            var item1 = docItem.ItemSID;
            if(item1 <= 1000000005L && item1 >= 1000000003L)
            {
                switch (item1)
                {
                    case 1000000003L:
                    case 1000000004L:
                        POSService.REPLCommand(new REPLCommand(REPLState, "EditItem " + docItem.NaturalPos));
                        break;
                    case 1000000005L:
                        ExecutePayChargeAccount(null);
                        break;
                }
                return;
            }
            base.EditDocItem(cmd);            
        }

        /// <summary>
        /// Opens the price and discount editor for a line, set to either price or quantity editing,
        /// and returns the overlay's edit view model so callers can attach to its events. Item
        /// search focus is released while the editor is open and restored by the one-shot handler
        /// below when the overlay changes view model.
        /// </summary>
        private DocItemEditVM EditQtyPrice(SaleItemVM vm, bool isPriceEditing)
        {
            var vvm = new EditItemPriceVM(vm);
            FindItem.RequestFocus = false;
            var isv = DlgOverlay.EditDocItem(SaleREPLState, vvm, "");
            DlgOverlay.ViewModelChanged += DlgOverlayViewModelChangedEditQtyPrice;
            isv.Caption = "Price & Discount";
            if (isPriceEditing)
                vvm.IsPriceEditing = true;
            else
                vvm.IsQtyEditing = true;
            vvm.Parent = isv;
            return isv;
        }

        /// <summary>
        /// Unsubscribes itself before restoring focus, so it runs once for each editor opened.
        /// </summary>
        private void DlgOverlayViewModelChangedEditQtyPrice(object sender, EventArgs e)
        {
            DlgOverlay.ViewModelChanged -= DlgOverlayViewModelChangedEditQtyPrice;
            FindItem.RequestFocus = true;
        }

        /// <summary>
        /// Opens the same editor in quantity mode.
        /// </summary>
        private void EditQty(SaleItemVM vm)
        {
           EditQtyPrice(vm, false);
        }

        /// <summary>
        /// Routed-command form; the command parameter must be the SaleItemVM line to edit.
        /// </summary>
        private void EditQty(ExecutedRoutedEventArgs cmd)
        {
            EditQty((SaleItemVM) cmd.Parameter);
        }

        /// <summary>
        /// Does nothing when no line is selected or the selected line does not allow price editing.
        /// </summary>
        private void ExecuteEditDocQtyCommand(object obj)
        {
            if (DocItemsVM.SelectedItem == null)
                return;
            if (!DocItemsVM.SelectedItem.IsPriceEditable)
                return;

            EditQty(DocItemsVM.SelectedItem);
        }


        /// <summary>
        /// Sends "SetInput" with the enum name, for example "SetInput TaxArea"; the engine answers
        /// with the SetInput prompt handled by ExecuteSaleSaleEditFieldsDlg, and a successful
        /// result is saved by CmdSetInputCommandNotify.
        /// </summary>
        private void ExecuteEditSaleFields(object obj)
        {
            var type = (SaleEditSingleFieldsType) obj;
            POSService.REPLCommand(new REPLCommand(SaleREPLState, string.Format("SetInput {0}", type))).Subscribe(
                CmdSetInputCommandNotify
            );
         }

        /// <summary>
        /// Receipt notes use the same SetInput round trip with the Comments field.
        /// </summary>
        private void ExecuteEditComments(object obj)
        {
            ExecuteEditSaleFields(SaleEditSingleFieldsType.Comments);
        }

        /// <summary>
        /// Shown always when a promo code is required, otherwise only when the document already has
        /// a non-empty promo code.
        /// </summary>
        public bool PromoCodeVisible
        {
            get
            {
                if (Preferences.General.PromoCodeRequired)
                    return true;

                var field = Data.GetFieldValue("PromoCode");
                return (field != null) && !string.IsNullOrEmpty((string)field);
            }
        }

        /// <summary>
        /// A new brush is created on each read; the required-code color is used only when the
        /// preference requires a promo code.
        /// </summary>
        public Brush PromoCodeColor
        {
            get
            {
                if (Preferences.General.PromoCodeRequired)
                    return new SolidColorBrush(Color.FromArgb(255, 187, 94, 70));// 0xFFBB5E46;

                return new SolidColorBrush(Colors.Black); // 0xFF000000;
            }
        }

        /// <summary>
        /// Shown only when the document date differs from today, compared as short date strings so
        /// the time of day is ignored; a missing date hides it.
        /// </summary>
        public bool DocDateVisible
        {
            get
            {
                var field = Data.GetFieldValue("DocDate");
                if(field != null)
                {
                    var docDate = (DateTime)field;
                    return  !string.Equals( docDate.ToShortDateString(),DateTime.Today.ToShortDateString());
                }
                return false;
            }
        }

        /// <summary>
        /// The field name is the last word of the sent command, so "SetInput PromoCode" stores the
        /// dialog's result in PromoCode; non-success statuses write nothing.
        /// </summary>
        private void CmdSetInputCommandNotify(REPLCommandProgress cmd)
        {
            if (cmd.Status == CommandStatus.Success)
            {
                POSService.REPLCommand(
                    new FldSetCommand(SaleREPLState, cmd.Command.Command.Split(' ').Last(), cmd.ResultInfo));
            }
        }

        /// <summary>
        /// Chooses the dialog title and pre-fills the current field value by the prompt's key; an
        /// unmatched key leaves the title empty and the default value unchanged.
        /// </summary>
        public void ExecuteSaleSaleEditFieldsDlg(InputEventArgs inputArgs)
        {
            string title = "";
            if (inputArgs.InputKey == SaleEditSingleFieldsType.PromoCode.ToString())
            {
                title = "Add/Edit Promo Code";
                inputArgs.DefaultValue = (string)Data.GetFieldValue("PromoCode");
            }else if (inputArgs.InputKey == SaleEditSingleFieldsType.Comments.ToString())
            {
                title = "Add/Edit Receipt Notes";
                inputArgs.DefaultValue = (string)Data.GetFieldValue("Comments");
            }else if (inputArgs.InputKey == SaleEditSingleFieldsType.TaxArea.ToString())
            {
                title = "Change Tax Location";
                inputArgs.DefaultValue = (string)Data.GetFieldValue("TaxArea");
            }else if (inputArgs.InputKey == SaleEditSingleFieldsType.PrcLvlFormOnly.ToString())
            {
                title = "Change Price Level";
                inputArgs.DefaultValue = (string)Data.GetFieldValue("PrcLvlFormOnly");
            }else if (inputArgs.InputKey == SaleEditSingleFieldsType.DocDate.ToString())
            {
                title = "Change Document Date";
                // The date is converted with ToString rather than cast to string as the other
                // fields are.
                inputArgs.DefaultValue = Data.GetFieldValue("DocDate").ToString();
            }

            DlgOverlay.ShowInput<SaleEditFieldsVM>(inputArgs, title);
        }

        /// <summary>
        /// Sets IsPinned before asking the engine to start a new customer at the root level.
        /// </summary>
        private void ExecuteNewCustomer(object obj)
        {
            IsPinned = true;
            POSService.REPLCommand(new RootCommand("newcustomer"));
        }

        /// <summary>
        /// Counts the use for feature tracking, loads the current customer's full record by SID and
        /// shows it read-only; if the user confirms, the engine is told to edit that customer, for
        /// example "edit 42 customer".
        /// </summary>
        private void ExecuteViewCustomer(object obj)
        {
            
            FeatureTrackingDataForSplunk.Instance.IncrementCounterToAnalyticsDictionary("MoreInfoCount", FeatureName.CustomerManagement);
            var data = new CustomerServiceData(Acl, SchemaHelper.GetCustomerSchema(POSService), POSService, Preferences) { Id = Customer.CustomerSID };
            ServiceHelper.ReadServiceData(POSService, data); 
        
            var vm = new EntityViewVM(POSService, new ViewCustomerVM(Acl, POSService, data, Context));
            vm.RequestOK += (s, args) =>
                                {
                                    IsPinned = true;
                                    POSService.REPLCommand(new RootCommand("edit " + Customer.CustomerSID + " customer"));
                                };
            DlgOverlay.ShowViewModel(REPLState, vm);
        }

        /// <summary>
        /// Clearing BillToLookup detaches the customer; the next UpdateDocumentParts sees an empty
        /// value and sets Customer to null.
        /// </summary>
        private void ExecuteRemoveCustomer(object obj)
        {
            POSService.REPLCommand(new FldSetCommand(REPLState, "BillToLookup", ""));
        }
        /// <summary>
        /// The global discount part opens in Modify mode, unlike the Create mode used for the
        /// cashier, store and shipping parts.
        /// </summary>
        private void ExecuteGetSaleDiscount(object obj)
        {
            EntityPartEditVM vm = DlgOverlay.EditEntityPart(SaleREPLState, SchemaType.Sale, "Sale_GlobalDiscount",
                                                           EntityPartMode.Modify,
                                                           data => new GlobalDiscountVM(data));
            vm.Caption = "Price & Discount";
        }

        /// <summary>
        /// Refuses to edit shipping once a Shipping Manager shipment exists and tells the user how
        /// to remove it; otherwise opens the shipping part.
        /// </summary>
        private void ExecuteGetShippingInfo(object obj)
        {
            if (ShippingOptionsVM != null && ShippingOptionsVM.IsValidShipmentWithShipManager())
            {
                Context.Resolve<IMessageBox>().ShowMessage("A shipment has already been created in the Shipping Manager.\r\nTo remove it, Choose Delete from the Options menu in the shipping area.");
                return;
            }

            var vm = DlgOverlay.EditEntityPart(SaleREPLState, SchemaType.Sale, "Sale_ShippingInfo", EntityPartMode.Create, data => new ShippingInfoVM(Context, data));
            vm.Caption = "Enter Shipping Information";
        }

        /// <summary>
        /// Adds the misc item; once the add succeeds and the document reloads, MiscItemAdded opens
        /// the price editor for it.
        /// </summary>
        private void ExecuteSellMiscItem(object obj)
        {
            POSService.REPLCommand(new AddItemCommand(SaleREPLState, "1000000009"));
        }

        /// <summary>
        /// Adds the gift card item by ID through a raw additem command, flagged as ProgressHandled.
        /// </summary>
        private void ExecuteAddGiftCard(object obj)
        {
            POSService.REPLCommand(new REPLCommand(SaleREPLState, "additem 1000000003")
                {
                    ProgressHandled = true
                });
        }

        private bool CanExecuteGiftCardBalance(object arg)
        {
            return Preferences.Merchant.UseGiftCards;
        }
        
        private void ExecuteGiftCardBalance(object obj)
        {
            DlgOverlay.ShowViewModel(SaleREPLState, () => new GiftCardBalanceVM(Context, this));
        }
        
        private void ExecutePayChargeAccount(object obj)
        {
            PaymentVm.DoPayChargeAccount();
        }

        /// <summary>
        /// Adds the gift certificate item by ID under the sale state.
        /// </summary>
        private void ExecuteAddGiftCertificate(object obj)
        {
            POSService.REPLCommand(SaleREPLState, "additem 1000000004");
        }

        /// <summary>
        /// Connects the sticky notes view model before showing it at the root engine state.
        /// </summary>
        private void ExecuteShowMessages(object obj)
        {
            StickyNotesDlgVM vm = new StickyNotesDlgVM(Context);
            ((StickyNotesVM)vm.Entity).Connected();
            DlgOverlay.ShowViewModel(RootREPLState, vm);
        }

        /// <summary>
        /// The parameter is the modal name carried by the side button, such as payout or
        /// openCashDrawer, and POSCommands decides both availability and execution.
        /// </summary>
        private bool CanExecuteIwtShowModalCommand(object arg)
        {
            return POSCommands.CanExecuteShowModalCommand((string)arg);
        }

        private void ExecuteIwtShowModalCommand(object obj)
        {
            POSCommands.ExecuteShowModalCommand((string)obj);
        }

        public DelegatingCommand ShowMessages { get; private set; }

        /// <summary>
        /// A modified receipt can be put on hold; an unmodified one offers the list of held
        /// receipts instead.
        /// </summary>
        public string PutOnHoldButtonLabel
        {
            get
            {
                if (Data.IsModified)
                    return "Put on Hold";
                return "Held Receipts";
            }
        }

        protected override void CallForHeldDocuments()
        {
            POSCommands.ExecuteUICommand("heldreceipts");
        }

        /// <summary>
        /// Printing is allowed only when the balance due is known and exactly zero and the receipt
        /// has at least one line.
        /// </summary>
        protected override bool CanExecutePrintDocument(object arg)
        {
            return PaymentVm != null && PaymentVm.BalanceDue.HasValue && 
                PaymentVm.BalanceDue.Value == 0 && DocItemsVM.Items.Count > 0;
        }

        /// <summary>
        /// Prints when printing is allowed; otherwise, for a modified receipt, starts the
        /// merchant's default tender. A tender with no case here, or a tender command that cannot
        /// execute, leaves the call doing nothing.
        /// </summary>
        private void ExecutePrintDocumentOrDefPayment(object obj)
        {
            if (PrintDocument.CanExecute(this))
            {
                PrintDocument.Execute(this);
            }
            else
            {
                if (!Data.IsModified)
                    return;

                DelegatingCommand command = null;
                switch (Preferences.Merchant.DefaultTender)
                {
                    case TenderInfoType.Cash:
                        command = PaymentVm.TakeCash;
                        break;
                    case TenderInfoType.Check:
                        command = PaymentVm.TakeCheck;
                        break;
                    case TenderInfoType.CreditCard:
                        command = PaymentVm.TakeCredit;
                        break;
                    case TenderInfoType.DebitCard:
                        command = PaymentVm.TakeDebit;
                        break;
                    case TenderInfoType.GIFTCERT:
                        command = PaymentVm.TakeGiftCertificate;
                        break;
                    case TenderInfoType.GIFTCARD:
                        command = PaymentVm.TakeGiftCard;
                        break;
                    case TenderInfoType.AccountInfo:
                        command = PaymentVm.TakePaymentOnAccount;
                        break;
                }
                if (command != null && command.CanExecute(null))
                    command.Execute(null);
            }
        }

        /// <summary>
        /// Pushes item totals into the payment part, then rebuilds customer details; it runs on
        /// every document update, including the first one from the constructor.
        /// </summary>
        protected override void UpdateDocumentParts()
        {
            if (PaymentVm != null)
            {
                PaymentVm.TotalItems = TotalItems;
                PaymentVm.TotalReturnItems = TotalReturnItems;
                PaymentVm.TotalNoItems = TotalNoItems;
                PaymentVm.TotalNoReturnItems = TotalNoReturnItems;
                PaymentVm.RefreshTotals();
            }
            // An empty or null BillToLookup means no customer, in which case no history or record
            // is loaded and Customer becomes null.
            bool hasCustomer = !String.IsNullOrEmpty((string) Data.GetFieldValue("BillToLookup"));
            CustomerServiceData custData = null;
            if (hasCustomer)
            {
                if (_detailReport != null)
                {
                    CustomerHistory = new ObservableWrapper(_detailReport.ReportData);
                    // Runs the history report synchronously for the customer SID with partial
                    // loading, for example "&SID=42&PartialLoad=True".
                    _detailReport.RunReportSynchronously(String.Format("&SID={0}&PartialLoad={1}", (long)Data.GetFieldValue("BillToCustSID"), true));
                }
                custData = new CustomerServiceData(Acl, SchemaHelper.GetCustomerSchema(POSService), POSService, Preferences) { Id = (long)Data.GetFieldValue("BillToCustSID") };
                ServiceHelper.ReadServiceData(POSService, custData);
               
            }
            // The rewards view model is built even without a customer, with null data and edit
            // mode off.
            var rewardsVm = new RewardsVM(Context) {Acl = Acl, POSService = POSService, Data = custData, EditMode = false, REPLState = ""};
            var customerCanGoToSalesHistory = CanGoToSalesHistory(this);
            Customer = hasCustomer ? new Customers.CustomerVM(CustomerHistory, Data, rewardsVm, customerCanGoToSalesHistory) : null;
            // Keeps item search on the document's current price level so looked-up prices match
            // the receipt.
            FindItem.SetCurrentPriceLevel((string)Data.GetFieldValue("PrcLvlFormOnly"));
            QuickPick.RefreshMoney();
        }

        ///<summary>
        /// Allows editing qty and price when adding misc item.
        ///</summary>
        private void MiscItemAdded(REPLCommandProgress command)
        {
            // The line position is captured before the editor opens so that cancelling deletes the
            // misc line that was just added, for example "deleteitem 3", even if the selection
            // moves.
            int miscItemPos = DocItemsVM.SelectedItem.NaturalPos;
            EditQtyPrice(DocItemsVM.SelectedItem, true).
                RequestCancel += (_, __) => POSService.REPLCommand(new REPLCommand(SaleREPLState, "deleteitem "+ miscItemPos));
        }

        /// <summary>
        /// Opens the customer editor for the engine's Customer state; on save it sets BillToLookup
        /// to the edited customer's CustSID, and the editor returns to the Sale state.
        /// </summary>
        private void EditCustomer(string state)
        {
            DlgOverlay.EditEntity<EditCustomerVM>(state, (sender, args) => POSService.REPLCommand(new FldSetCommand(REPLState, "BillToLookup", args.EntityData.GetFieldValue("CustSID"))) ).ReturnToState = StateCommand;
        }

        /// <summary>
        /// Return handling is delegated to the shell, passing this receipt's overlay.
        /// </summary>
        private void ExecuteTakeReturnItem(object obj)
        {
            Context.Resolve<ShellVM>().ExecuteIwtTakeReturnItem(DlgOverlay);
        }

        public bool CanExecuteTakeReturnItem(object obj)
        {
            return Acl.Scl[32];

        }

        private bool CanGoToSalesHistory(object arg)
        {
            return POSCommands.CanExecuteUICommand("Receipts");
        }

        /// <summary>
        /// Saves the navigation trace through the trace storage, then switches to the receipts list
        /// when the trace sequence completes.
        /// </summary>
        private void ExecuteGoToSalesHistory(object obj)
        {
            SwitchTrace.Subscribe(x => new NavigationTracePOSStorage(POSService).SaveTrace(x),
                                  () => POSCommands.ExecuteUICommand("Receipts"));
        }

       
        /// <summary>
        /// Releases item search focus and opens the insufficient-quantity or zero-price input; a
        /// matching one-shot handler restores focus when the overlay changes view model.
        /// </summary>
        public void ExecuteSaleItemZeroQtyOrPrice(InputEventArgs inputArgs, bool askForQty)
        {
            if(askForQty)
            {
                FindItem.RequestFocus = false;
                DlgOverlay.ShowInput<SaleItemZeroQtyVM>(inputArgs, "Insufficient Quantity");
                DlgOverlay.ViewModelChanged += DlgOverlayViewModelChangedZeroQty;
            }
            else
            {
                FindItem.RequestFocus = false;
                DlgOverlay.ShowInput<SaleItemZeroPriceVM>(inputArgs, "Zero Item Price");
                DlgOverlay.ViewModelChanged += DlgOverlayViewModelChangedZeroPrice;
            }
        }

        /// <summary>
        /// Separate handlers for price and quantity let each remove only its own subscription.
        /// </summary>
        private void DlgOverlayViewModelChangedZeroPrice(object sender, EventArgs e)
        {
            DlgOverlay.ViewModelChanged -= DlgOverlayViewModelChangedZeroPrice;
            FindItem.RequestFocus = true;
        }

        private void DlgOverlayViewModelChangedZeroQty(object sender, EventArgs e)
        {
            DlgOverlay.ViewModelChanged -= DlgOverlayViewModelChangedZeroQty;
            FindItem.RequestFocus = true;
        }

        public void ExecuteSaleItemRedeemRewardDlg(InputEventArgs inputArgs)
        {
            DlgOverlay.ShowInput<SaleItemRedeemRewardVM>(inputArgs, "Redeem Customer Reward?");
        }

        public void ExecuteSalePriceLevelChangeDlg(InputEventArgs inputArgs)
        {
            DlgOverlay.ShowInput<PriceLevelChangeVM>(inputArgs, "Price Level Change?");
        }

        public void ExecuteSaleEmailReceiptDlg(InputEventArgs inputArgs)
        {
            DlgOverlay.ShowInput<EMailReceiptVM>(inputArgs, "E-mail Receipt");
        }

        public void ExecuteSaleApplyCustomerDiscountDlg(InputEventArgs inputArgs)
        {
            DlgOverlay.ShowInput<ApplyCustomerDiscountVM>(inputArgs, "Apply Discount");
        }

        public void ExecuteSaleScanItemTypeDlg(InputEventArgs inputArgs)
        {
            DlgOverlay.ShowInput<ScanItemTypeVM>(inputArgs, "What type of information is this?");
        }

        public void ExecuteSalePaymentChangeDlg(InputEventArgs inputArgs)
        {
            DlgOverlay.ShowInput<PaymentChangeVM>(inputArgs, "Change");
        }

        /// <summary>
        /// Uses the OverlayManager's dialog overlay rather than this view model's own overlay
        /// property.
        /// </summary>
        public void ExecuteSaleTipsAmountDlg(InputEventArgs inputArgs)
        {
            Context.Resolve<OverlayManager>().DlgOverlay.ShowInput<TipsAmountVM>(inputArgs, "Tip Amount");
        }

        /// <summary>
        /// The flag from the prompt subscription selects the certificate or the card dialog.
        /// </summary>
        public void ExecuteSaleAddGiftDlg(InputEventArgs inputArgs, bool giftCertificate)
        {
            if(giftCertificate)
                DlgOverlay.ShowInput<SellNewGiftVM>(inputArgs, "Sell Gift Certificate");
            else
                DlgOverlay.ShowInput<SellNewGiftCardVM>(inputArgs, "Sell Gift Card");
        }

        /// <summary>
        /// Opens the balance dialog under whatever engine state the prompt came from rather than
        /// the fixed sale state.
        /// </summary>
        public void ExecuteSaleGiftCardBalanceDlg(InputEventArgs inputArgs)
        {
            DlgOverlay.ShowViewModel(inputArgs.ReplState, () => new GiftCardBalanceVM(Context, this));
        }
        public void ExecuteCardValidationDlg(InputEventArgs inputArgs)
        {
            var paymentVM = DlgOverlay.ViewModel as CreditPaymentVM;
            if (paymentVM != null)
                paymentVM.ObfuscateLastFour();
            Context.Resolve<OverlayManager>().DlgOverlay.ShowInput<CardValidationVM>(inputArgs, "Card Validation");
        }
        public FindCustomerVM FindCustomer { get; set; }
        public PaymentVM PaymentVm { get; set; }
        public ShippingOptionsVM ShippingOptionsVM { get; set; }
        /// <summary>
        /// True when any of the listed shipping fields has a value; with no document data it is
        /// false.
        /// </summary>
        public bool HasShippingInfo
        {
            get
            {
                if (Data == null)
                    return false;

                var fields = new[]
                                 {
                                     "ShipDate",
                                     "ShippingProvider",
                                     "TrackingNum",
                                     "ShipToFullName",
                                     "ShipToAddr1",
                                     "ShipToAddr2",
                                     "ShipToAddr3",
                                     "ShipToZip"
                                 };

                return fields.Select(field => Data.GetFieldValue(field)).Any(o => o != null);
            }
        }

        /// <summary>
        /// Supplies add-ons with an adapter bound to this document's data, engine, state and item
        /// list; a new adapter is made on each call of the returned factory.
        /// </summary>
        protected override Func<DocumentAddonAdapter<SaleItemVM>> AddonAdapterFactory()
        {
            return () => new SaleAddonAdapter(Data, POSService, REPLState, DocItemsVM);
        }
    }
}
