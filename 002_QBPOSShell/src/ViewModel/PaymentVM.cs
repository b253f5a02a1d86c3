/*
 * A view model for the payment panel of a sale, built on WPF and Autofac. It turns the sale
 * document's tender list into per-tender totals and display rows. It also turns button commands
 * and service input prompts into tender dialogs shown in the sale's overlay. Commands send REPL
 * commands to the point-of-sale service, which answers with "Tender" input events that open the
 * matching dialog. Card payments go through an optional card-type step and report progress back
 * into the open dialog. The nested handler answers the service's follow-up prompts from whichever
 * dialog view model the overlay currently holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;
using InputEventArgs = Intuit.LORVIVIO.QBPOSInterop.InputEventArgs;
using Intuit.LORVIVIO.Common;
using System.Collections.ObjectModel;
using QBPOSShell.ViewModel.Sale;
using System.Windows.Threading;
using QBPOSShell.Presentation;

namespace QBPOSShell.ViewModel
{
  public class PaymentVM : RegionViewModel
  {
    #region Private Data

    private readonly IComponentContext _context;
    private readonly POSService _posService;
    private readonly ServiceHandler _posServiceHandler;
    private readonly SaleVM _saleVM;
    private readonly ServiceData _data;
    private readonly Preferences _preferences;
    /// <summary>
    /// Holds one accept flag per credit card type, sized one slot larger than the card-type enum's
    /// member count, and indexed by the enum's integer value. LoadAvailableCreditCards clears every
    /// slot before it sets the accepted ones.
    /// </summary>
    private readonly bool[] _creditCards = new bool[1 + Enum.GetValues(typeof(CreditCardTypeEnum)).Length];
    private bool _acceptDebitVisible;
    /// <summary>
    /// Holds one flag per TenderInfoType, indexed by the enum's integer value. Null makes
    /// CanPayByTender allow every tender, but LoadPreferences in the constructor always replaces it
    /// with an array.
    /// </summary>
    private bool[] _canUseTenders;
    /// <summary>
    /// Backing field for CashChange; RefreshTotals writes it, and the getter hides it while the
    /// document is unmodified.
    /// </summary>
    private double _cashChange;
    /// <summary>
    /// Backing field for CashBack, summed from debit tenders in RefreshTotals.
    /// </summary>
    private double _cashBack;

    #endregion     

    /// <summary>
    /// The commands are created before LoadPreferences runs, and their CanExecute checks read the
    /// tender flags that it loads. The sale's document data is shared with the sale view model
    /// rather than copied, so RefreshTotals always reads its current tender list.
    /// </summary>
    public PaymentVM(IComponentContext context, SaleVM saleVM)
    {
      _context = context;
      _saleVM = saleVM;
      _data = _saleVM.Data;
      _preferences = context.Resolve<Preferences>();
      _posService = context.Resolve<POSService>();
      // The nested handler is created and owned here, so Dispose releases it along with this view
      // model.
      _posServiceHandler = new ServiceHandler(_context, _posService, this);
      Tenders = new List<TenderInfo>();
      TendersForTotal = new ObservableCollection<TenderInfo>();

      // initialize commands
      TakeCash = new DelegatingCommand(1000) {
        ExecuteRequested = DoTakeCash,
        CanExecuteRequested = CanDoTakePayment
      };
      // Every tender command except debit shares CanDoTakePayment. Debit has its own gate, which
      // also needs the debit preferences.
      TakeCheck = new DelegatingCommand(1000) {
        ExecuteRequested = DoTakeCheck,
        CanExecuteRequested = CanDoTakePayment
      };
      TakeCredit = new DelegatingCommand(1000) {
        ExecuteRequested = DoTakeCredit,
        CanExecuteRequested = CanDoTakePayment
      };
      TakeDebit = new DelegatingCommand(1000) {
        ExecuteRequested = DoTakeDebit,
        CanExecuteRequested = CanDoTakeDebit
      };
      TakeGiftCertificate = new DelegatingCommand(1000) {
        ExecuteRequested = DoTakeGiftCertificate,
        CanExecuteRequested = CanDoTakePayment
      };
      TakeGiftCard = new DelegatingCommand(1000) {
        ExecuteRequested = DoTakeGiftCard,
        CanExecuteRequested = CanDoTakePayment
      };
      TakePaymentOnAccount = new DelegatingCommand(1000) {
        ExecuteRequested = DoTakePaymentOnAccount,
        CanExecuteRequested = CanDoTakePayment
      };
      TakeDepositPayment = new DelegatingCommand(1000) {
        ExecuteRequested = DoTakeDepositPayment,
        CanExecuteRequested = CanDoTakePayment
      };

      // -1 marks that no refresh has run yet. RefreshTotals records the deposit count only once,
      // on its first run, and IsDepositTenderVisible uses that count.
      PaidDepositCount = -1;
      LoadPreferences();

      // subscriptions
      _posService.InputSub
        .Where(args => (args.InputName == "Tender") && (args.InputKey == "CashAmt"))
        .Subscribe(ShowTakeCashDialog)
        .AddToDisposer(this);

      // The plain and EFT credit keys open the same dialog, and the flag tells it which flow to
      // use.
      _posService.InputSub.Where(args => (args.InputName == "Tender") && (args.InputKey == "CreditAmt"))
        .Subscribe(args => ShowTakeCreditDialog(args, false))
        .AddToDisposer(this);

      _posService.InputSub.Where(args => (args.InputName == "Tender") && (args.InputKey == "EFTCreditAmt"))
        .Subscribe(args => ShowTakeCreditDialog(args, true))
        .AddToDisposer(this);

      // Debit has three entry keys: plain, EFT, and EFT with swipe. They map to the isEFT and
      // showSwipe flags as (false,false), (true,false) and (true,true).
      _posService.InputSub.Where(args => (args.InputName == "Tender") && (args.InputKey == "DebitAmt"))
        .Subscribe(args => ShowTakeDebitDialog(args, false, false))
        .AddToDisposer(this);

      _posService.InputSub.Where(args => (args.InputName == "Tender") && (args.InputKey == "EFTDebitAmt"))
        .Subscribe(args => ShowTakeDebitDialog(args, true, false))
        .AddToDisposer(this);

      _posService.InputSub.Where(args => (args.InputName == "Tender") && (args.InputKey == "EFTDebitSwipeAmt"))
        .Subscribe(args => ShowTakeDebitDialog(args, true, true))
        .AddToDisposer(this);

      // This prompt is matched by input name alone, with no key check, and it opens the non-EFT
      // debit dialog.
      _posService.InputSub.Where(args => args.InputName == "ShowDebitPayment").Subscribe(args => ShowTakeDebitDialog(args, false, false))
        .AddToDisposer(this);

      _posService.InputSub.Where(args => (args.InputName == "Tender") && (args.InputKey == "CheckAmt"))
        .Subscribe(ShowTakeCheckDialog)
        .AddToDisposer(this);

      _posService.InputSub.Where(args => (args.InputName == "Tender") && (args.InputKey == "GiftAmt"))
        .Subscribe(ShowTakeGiftCertificateDialog)
        .AddToDisposer(this);

      // Gift card keys follow the credit pattern: the same dialog, with a flag for EFT processing.
      _posService.InputSub
        .Where(args => (args.InputName == "Tender") && (args.InputKey == "GiftCardAmt"))
        .Subscribe(args => ShowTakeGiftCardDialog(args, false))
        .AddToDisposer(this);

      _posService.InputSub
        .Where(args => (args.InputName == "Tender") && (args.InputKey == "EFTGiftCardAmt"))
        .Subscribe(args => ShowTakeGiftCardDialog(args, true))
        .AddToDisposer(this);

      _posService.InputSub
        .Where(args => (args.InputName == "Tender") && (args.InputKey == "AccountAmt"))
        .Subscribe(ShowTakePaymentOnAccountDialog)
        .AddToDisposer(this);

      _posService.InputSub
        .Where(args => (args.InputName == "Tender") && (args.InputKey == "DepositAmt"))
        .Subscribe(ShowTakeDepositPaymentDialog)
        .AddToDisposer(this);

      // Receives the device's answer to the CreditTypeCommand that DoTakeEFTPayment sends when the
      // card type is chosen on the device. It is handled on the dispatcher so that the follow-up
      // command starts from the UI thread.
      _posService.CommandSub
        .Where(cmd => cmd.Command is CreditTypeCommand)
        .ObserveOnDispatcher()
        .OnSuccess()
        .Subscribe(HandleCreditTypeCommand)
        .AddToDisposer(this); 
    }

    /// <summary>
    /// No payment can start while any overlay dialog is open. A null or empty parameter means no
    /// specific tender and is allowed. Any other value must parse as a TenderInfoType name that the
    /// preferences allow. For example, "Check" is allowed only when check is in the available
    /// tenders, and an unknown name is refused.
    /// </summary>
    private bool CanDoTakePayment(object arg)
    {
      if (_saleVM.DlgOverlay.ViewModel != null)
        return false;
      if (arg == null || String.IsNullOrEmpty((string)arg))
        return true;
      TenderInfoType tenderCode;
      if (Enum.TryParse((string)arg, out tenderCode))
        return CanPayByTender(tenderCode);
      return false;
    }

    /// <summary>
    /// The base class is disposed first, and then the service handler, which this class created
    /// itself.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      _posServiceHandler.Dispose();
    }

    /// <summary>
    /// Builds one display row from a tender scope in the document. indexPos is passed by reference
    /// and incremented after each use, so rows built from the same counter get IDs 0, 1, 2 and so
    /// on. A tip receiver is read from the document only when the tip amount is non-zero; otherwise
    /// it is an empty string.
    /// </summary>
    public static TenderInfo MakeNewTenderInfo(ServiceData docData, TenderInfoType tenderType, ServiceDataScope scope, ref int indexPos)
    {
      string tenderNumber = Convert.ToString(scope.GetFieldValue("TenderNumber"));
      if (tenderType == TenderInfoType.Credit || tenderType == TenderInfoType.Debit)
      {
        // hide the cc numbers except last five
        if (!string.IsNullOrEmpty(tenderNumber) && tenderNumber.StartsWith("XXXXXXX"))
        {
          // Masked card numbers are lowercased and cut to their last five characters. For example,
          // "XXXXXXXXXXXX1234" becomes "xxxxxxxxxxxx1234" and then "x1234". Numbers that are not
          // masked with the seven-X prefix are kept as they are.
          tenderNumber = tenderNumber.Replace('X', 'x');
          if (tenderNumber.Length > 5)
            tenderNumber = tenderNumber.Substring(tenderNumber.Length - 5, 5);
        }
      }
      double tipAmount = Convert.ToDouble(scope.GetFieldValue("TipAmount"));
      var tipReceiver = tipAmount == 0 ? "" : (string)docData.GetFieldValue("TipReceiver");
      return new TenderInfo {
        DocData = docData,
        TenderInfoType = tenderType, 
        TenderName = Convert.ToString(scope.GetFieldValue("TenderName")), 
        TenderID = indexPos++,
        TenderNumber = tenderNumber,
        TenderAmount = Convert.ToDouble(scope.GetFieldValue("TenderAmount")),
        TipAmount = tipAmount,
        TipReceiver = tipReceiver,
        CashBackAmount = Convert.ToDouble(scope.GetFieldValue("CashBackAmount")), 
        TenderInactive = Convert.ToBoolean(scope.GetFieldValue("TenderInactive")),
        EftMethod = Convert.ToInt32(scope.GetFieldValue("EftMethod")),
        EftStatus = Convert.ToInt32(scope.GetFieldValue("EftStatus")),
        EftSaleType = Convert.ToInt32(scope.GetFieldValue("EftSaleType")),
        EftCrdPresent = Convert.ToBoolean(scope.GetFieldValue("EftCrdPresent")),
        EftCrdType = Convert.ToInt32(scope.GetFieldValue("EftCrdType")),
        EftExpMonth = Convert.ToInt32(scope.GetFieldValue("EftExpMonth")),
        EftExpYear = Convert.ToInt32(scope.GetFieldValue("EftExpYear")),
        EftBalance = Convert.ToDouble(scope.GetFieldValue("EftBalance")),
        EftAuth = Convert.ToString(scope.GetFieldValue("EftAuth")),
        EftRef = Convert.ToString(scope.GetFieldValue("EftRef"))
      };
    }

    /// <summary>
    /// Each document entry of the given numeric type becomes its own row in Tenders, and the method
    /// returns the sum of their amounts. The count of entries comes back through tenderCount. The
    /// ID counter restarts at 0 for every call, so row IDs are unique only within one tender type.
    /// </summary>
    private double LoadOneTender(ServiceDataScopeList tenders, int tenderIndex, TenderInfoType tenderType, out int tenderCount)
    {
      double paidAmount = 0;
      IEnumerable<ServiceDataScope> tenderDetails = tenders.Where(t => (int)t.GetFieldValue("TenderType") == tenderIndex);
      int idIndexPos = 0;
      tenderCount = 0;
      foreach (var scope in tenderDetails)
      {
        var tenderInfo = MakeNewTenderInfo(_data, tenderType, scope, ref idIndexPos);
        paidAmount += tenderInfo.TenderAmount;
        this.Tenders.Add(tenderInfo);
        tenderCount++;
      }
      return paidAmount;
    }

    /// <summary>
    /// Rebuilds every tender row and paid total from the document's TenderList. The numeric type
    /// codes map to TenderInfoType values as follows: 1 cash, 2 check, 3 credit, 4 debit, 5 gift
    /// card, 6 account, 7 gift certificate, 8 deposit. Tenders is cleared first, so each call
    /// replaces the previous rows rather than adding to them.
    /// </summary>
    public void RefreshTotals()
    {
      Tenders.Clear();
      var tenders = ((ServiceDataScope)_data).GetScopeValue("TenderList");

      // Cash is combined into a single row. Only positive type-1 amounts count as paid, so tenders
      // of 50 and -7.25 give PaidCashAmount 50.
      double totalAmount = tenders
          .Where(t => (int)t.GetFieldValue("TenderType") == 1 && (double)t.GetFieldValue("TenderAmount") > 0)
          .Sum(tt => ((double)tt.GetFieldValue("TenderAmount")));
      if (totalAmount > 0)
        Tenders.Add(new TenderInfo(_data, TenderInfoType.Cash, totalAmount));

      PaidCashAmount = totalAmount;
      this.RaisePropertyChanged("PaidCashAmount");

      // For some reason QBPOS added a minus sign
      CashChange = -tenders
          .Where(t => (int)t.GetFieldValue("TenderType") == 1 && (double)t.GetFieldValue("TenderAmount") < 0)
          .Sum(tt => ((double)tt.GetFieldValue("TenderAmount")));

      // The same out variable is reused for each tender type, so each count must be read before
      // the next LoadOneTender call overwrites it.
      int paidCount;
      PaidCheckAmount = LoadOneTender(tenders, 2, TenderInfoType.Check, out paidCount);
      this.RaisePropertyChanged("PaidCheckAmount");
      PaidCreditAmount = LoadOneTender(tenders, 3, TenderInfoType.Credit, out paidCount);
      this.RaisePropertyChanged("PaidCreditAmount");
      PaidCreditCount = paidCount;
      this.RaisePropertyChanged("PaidCreditCount");
      PaidDebitAmount = LoadOneTender(tenders, 4, TenderInfoType.Debit, out paidCount);
      this.RaisePropertyChanged("PaidDebitAmount");
      // The gift count adds gift certificates and gift cards together. For example, 2 certificates
      // and 1 card give PaidGiftCount 3.
      PaidGiftAmount = LoadOneTender(tenders, 7, TenderInfoType.GiftCertificate, out paidCount);
      this.RaisePropertyChanged("PaidGiftAmount");
      PaidGiftCount = paidCount;
      PaidGiftCardAmount = LoadOneTender(tenders, 5, TenderInfoType.GiftCard, out paidCount);
      this.RaisePropertyChanged("PaidGiftCardAmount");
      PaidGiftCount += paidCount;
      this.RaisePropertyChanged("PaidGiftCount");
      PaidTotalGiftAmount = PaidGiftAmount + PaidGiftCardAmount;
      this.RaisePropertyChanged("PaidTotalGiftAmount");
      PaidAccountAmount = LoadOneTender(tenders, 6, TenderInfoType.Account, out paidCount);
      this.RaisePropertyChanged("PaidAccountAmount");
      PaidDepositAmount = LoadOneTender(tenders, 8, TenderInfoType.Deposit, out paidCount);
      // The deposit count is captured only on the first refresh, while it is still -1. Later
      // refreshes leave it alone even if deposits change.
      if (PaidDepositCount == -1)
        PaidDepositCount = paidCount;
      this.RaisePropertyChanged("PaidDepositAmount");
      this.RaisePropertyChanged("IsDepositTenderVisible");

      // TendersForTotal is rebuilt from copies rather than shared instances. For each active row
      // that has ShowInTotal set and a positive tip, a tip-only copy is added just before the
      // tender copy.
      this.TendersForTotal.Clear();
      this.CashBack = 0;
      foreach (var tender in this.Tenders)
      {
        // Supposedly real QBPOS will allow you to refund 0.0 tenders but doesnt currently
        if (!tender.TenderInactive && tender.ShowInTotal)
        {
          if (tender.TipAmount > 0)
            TendersForTotal.Add(new TenderInfo(tender) {TipOnly = true});
          TendersForTotal.Add(new TenderInfo(tender));
        }
        // Cash back is summed from every debit row, including inactive ones and those hidden from
        // the total.
        if (tender.TenderInfoType == TenderInfoType.Debit)
          CashBack += tender.CashBackAmount;
      }

      // An empty property name tells WPF bindings that every property changed. This covers the
      // computed getters such as BalanceDue, the labels and the visibility flags.
      RaisePropertyChanged(string.Empty); // forces re evaluation of total dependencies
      // Makes WPF query every command's CanExecute again, so the tender buttons reflect the new
      // totals.
      CommandManager.InvalidateRequerySuggested(); // because for some reason my property change triggers dont work reliably
    }

    /// <summary>
    /// Returns the first row of the given type, or null if there is none. For cash it is the single
    /// combined row that RefreshTotals builds.
    /// </summary>
    private TenderInfo FindCombineAmountTender(TenderInfoType tendertype)
    {
      foreach (var tender in Tenders)
      {
        if (tender.TenderInfoType == tendertype)
          return tender;
      }
      return null;
    }

    public void CloseDlgOverlay()
    {
      _saleVM.DlgOverlay.ClearViewModel();
    }

    /// <summary>
    /// The cash dialog itself opens later, from the "CashAmt" input this command leads the service
    /// to send. The notify handler only closes the overlay once the command finishes.
    /// </summary>
    private void DoTakeCash(object obj)
    {
      _posService.REPLCommand(new REPLCommand("QBPOS\\Sale", "cash"))
        .ObserveOnDispatcher()
        .Subscribe(CmdTenderCommandNotify);
    }

    /// <summary>
    /// Ignores progress updates and closes the overlay on any final status, whether success or
    /// failure.
    /// </summary>
    private void CmdTenderCommandNotify(REPLCommandProgress cmd)
    {
      if (cmd.Status == CommandStatus.Progress)
        return;
      CloseDlgOverlay();
    }

    /// <summary>
    /// Applies only while the overlay shows an EFT payment dialog. Every update copies the status,
    /// and copies the result text when it is present, into the dialog's card status.
    /// </summary>
    private void CmdCreditCommandNotify(REPLCommandProgress cmd)
    {
      EFTPaymentVM curVM;
      if ((curVM = _saleVM.DlgOverlay.ViewModel as EFTPaymentVM) == null)
        return;
      curVM.CardProcessStatus.TenderCommandStatus = cmd.Status;
      if (!string.IsNullOrEmpty(cmd.ResultInfo))
        curVM.CardProcessStatus.CardProcessStatus = cmd.ResultInfo;
      if (cmd.Status == CommandStatus.Progress)
        return;
      // From here on the command has finished, so navigation is locked and authorization stops
      // before any branch runs.
      curVM.NavigateDisabled = true;
      curVM.IsCardAuthorizing = false;
      if (!curVM.IsEFTService)
        CloseDlgOverlay();
      else if (cmd.Status == CommandStatus.Fail)
      {
        // A failure caused by the user cancelling is left as it is. Any other failure flags the
        // dialog and sends the same tender command again, so the user can retry the card.
        if (curVM.CancelExecuted)
          return;
        curVM.AuthorizeFailed = true;
        if (curVM.TenderType == TenderInfoType.Credit)
          DoTakeCredit(null);
        else if (curVM.TenderType == TenderInfoType.Debit)
          DoTakeDebit(null);
        else if (curVM.TenderType == TenderInfoType.GiftCard)
          DoTakeGiftCard(null);
      }
      else if ((cmd.Status == CommandStatus.Success) && curVM.IsEFTService)
      {
        // On EFT success the dialog stays open for three seconds, so the approval can be seen. The
        // one-shot timer then closes it and prints the receipt if the merchant prints on approval
        // and nothing is left due.
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        timer.Tick += (obj, e1) =>
        {
          ((DispatcherTimer)obj).Stop();
          CloseDlgOverlay();
          if (_preferences.Merchant.PrintOnApproval && BalanceDue != null && BalanceDue == 0)
            _saleVM.PrintDocument.Execute(null);
        };
        timer.Start();
      }
    }

    internal void ShowTakeCashDialog(InputEventArgs inputArgs)
    {
      // Each Show method first acknowledges the input and brings the document up to date, then
      // builds the dialog lazily through the overlay's factory. The input's ReplState goes to the
      // dialog so that it can answer the service.
      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.UpdateDocument();
      var cashTender = FindCombineAmountTender(TenderInfoType.Cash);
      // Passes the already-paid cash from the combined cash row, or 0 when no cash has been taken.
      var paidcash = cashTender != null ? cashTender.TenderAmount : 0;
      _saleVM.DlgOverlay.ShowViewModel(
        "QBPOS\\Sale",
        () => new CashPaymentVM(_context, this, inputArgs.ReplState, BalanceDue ?? 0, paidcash)
      );
    }

    private void DoTakeCredit(object obj)
    {
      DoTakeEFTPayment("Credit");
    }

    private void DoTakeDebit(object obj)
    {
      DoTakeEFTPayment("Debit");
    }

    public bool IsAcceptDebit { get; private set; }

    /// <summary>
    /// Visible only when the merchant preference accepts debit and debit is also among the
    /// available tenders.
    /// </summary>
    public bool AcceptDebitVisible
    {
      get { return _acceptDebitVisible && CanPayByTender(TenderInfoType.Debit); }
      private set { 
        _acceptDebitVisible = value;
        RaisePropertyChanged("AcceptDebitVisible");
      }
    }

    /// <summary>
    /// Debit also needs the debit and PIN pad preferences, and requires cash to be an allowed
    /// tender.
    /// </summary>
    private bool CanDoTakeDebit(object arg)
    {
      return _saleVM.DlgOverlay.ViewModel == null && AcceptDebitVisible && IsAcceptDebit && CanPayByTender(TenderInfoType.Cash);
    }

    private void DoTakeGiftCard(object obj)
    {
      DoTakeEFTPayment("GiftCard");
    }

    /// <summary>
    /// When the hardware lets the card type be chosen on the device, the tender first goes through
    /// a CreditTypeCommand. The result arrives on the CommandSub subscription and continues in
    /// HandleCreditTypeCommand. Otherwise the sale state command is sent straight away.
    /// </summary>
    private void DoTakeEFTPayment(string tender)
    {
      if (_preferences.Hardware.CanSelectCardTypeOnDevice)
        _posService.REPLCommand(new CreditTypeCommand(tender));
      else
        CallTakeEFTPayment(tender);
    }

    private void CallTakeEFTPayment(string tender)
    {
      // Progress is marked as handled here, so every status update reaches CmdCreditCommandNotify
      // and the dialog can show live authorization text.
      _posService.REPLCommand(new SaleStateCommand(tender) { ProgressHandled = true })
        .ObserveOnDispatcher()
        .Subscribe(CmdCreditCommandNotify);
    }

    private void HandleCreditTypeCommand(REPLCommandProgress cmd)
    {
      String tender = ((CreditTypeCommand) cmd.Command).Tender;
      // The device's answer replaces the requested tender only when it is non-empty and differs
      // from it, ignoring case. For example, a request of "Credit" with an answer of "Debit" sends
      // Debit, while an answer of "credit" keeps Credit.
      if (!(string.IsNullOrEmpty(cmd.ResultInfo) || string.Equals(cmd.ResultInfo, tender, StringComparison.OrdinalIgnoreCase)))
        tender = cmd.ResultInfo;

      CallTakeEFTPayment(tender);
    }

    internal void ShowTakeCreditDialog(InputEventArgs inputArgs, bool isEFT)
    {
      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.UpdateDocument();
      _saleVM.DlgOverlay.ShowViewModel(
        "QBPOS\\Sale",
        () => new CreditPaymentVM(_context, this, inputArgs.ReplState, Tenders, isEFT)
      );
      CallInitForEFTPayment();
    }

    internal void ShowTakeDebitDialog(InputEventArgs inputArgs, bool isEFT, bool showSwipe)
    {
      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.UpdateDocument();

      _saleVM.DlgOverlay.ShowViewModel(
        "QBPOS\\Sale",
        () => new DebitPaymentVM(_context, this, inputArgs.ReplState, Tenders, isEFT, showSwipe)
      );
      CallInitForEFTPayment();
    }

    /// <summary>
    /// Init runs only if the overlay's current view model is an EFT payment dialog, so the non-EFT
    /// dialogs are left alone.
    /// </summary>
    private void CallInitForEFTPayment()
    {
      var curVM = _saleVM.DlgOverlay.ViewModel as EFTPaymentVM;
      if (curVM != null)
        curVM.Init();
    }

    /// <summary>
    /// No range check is made here; the index is the card type's integer value.
    /// </summary>
    public bool CreditCardCanBeAccepted(CreditCardTypeEnum cardType)
    {
      return _creditCards[(int) cardType];
    }

    /// <summary>
    /// The preference is a comma-separated list of tokens. Unknown tokens are skipped without an
    /// error, and an empty list leaves every card refused.
    /// </summary>
    private void LoadAvailableCreditCards(string cardsValue)
    {
      for (int i = 0; i < _creditCards.Count(); i++)
        _creditCards[i] = false;
      if (string.IsNullOrEmpty(cardsValue))
        return;
      var cards = cardsValue.Split(',');
      foreach (var s in cards)
      {
        switch (s)
        {
          case "accVisa":
            _creditCards[(int) CreditCardTypeEnum.Visa] = true;
            break;
          case "accMaster":
            _creditCards[(int) CreditCardTypeEnum.Master] = true;
            break;
          case "accDiscover":
            _creditCards[(int) CreditCardTypeEnum.Discover] = true;
            break;
          case "accAmex":
            _creditCards[(int) CreditCardTypeEnum.Amex] = true;
            break;
          case "accDinners":
            _creditCards[(int) CreditCardTypeEnum.Diners] = true;
            break;
          case "accJCB":
            _creditCards[(int) CreditCardTypeEnum.JCB] = true;
            break;
        }
      }
    }

    /// <summary>
    /// Returns true for every tender only before the flags are loaded. After LoadPreferences, an
    /// empty AvailableTenders preference makes every tender unavailable.
    /// </summary>
    public bool CanPayByTender(TenderInfoType tender)
    {
      if (_canUseTenders == null)
        return true;
      return _canUseTenders[(int)tender];
    }

    /// <summary>
    /// Every slot starts false, and each comma-separated text marks the slot of the type that
    /// Preferences maps it to.
    /// </summary>
    public static bool[] ParseAvailableTenders(string prefsTenders)
    {
      var tenders = new bool[Enum.GetValues(typeof(TenderInfoType)).Length];
      for (int i = 0; i < tenders.Count(); i++)
        tenders[i] = false;
      if (string.IsNullOrEmpty(prefsTenders))
        return tenders;
      var tenderTexts = prefsTenders.Split(',');
      foreach (var s in tenderTexts)
      {
        var tenderInfoType = Preferences.PosTenderTextToTenderInfoType(s);
        tenders[(int) tenderInfoType] = true;
      }
      return tenders;
    }

    public bool IsCreditTenderVisible { get { return CanPayByTender(TenderInfoType.Credit); } }
    public bool IsCheckTenderVisible { get { return CanPayByTender(TenderInfoType.Check); } }
    public bool IsGiftTenderVisible { get { return CanPayByTender(TenderInfoType.GiftCertificate) || CanPayByTender(TenderInfoType.GiftCard); } }
    public bool IsGiftCardTenderVisible { get { return CanPayByTender(TenderInfoType.GiftCard); } }
    public bool IsGiftCertificateTenderVisible { get { return CanPayByTender(TenderInfoType.GiftCertificate); } }
    public bool IsAccountTenderVisible { get { return CanPayByTender(TenderInfoType.Account); } }
    /// <summary>
    /// Deposits are offered only when allowed and when the first refresh found at least one deposit
    /// tender.
    /// </summary>
    public bool IsDepositTenderVisible { get { return CanPayByTender(TenderInfoType.Deposit) && PaidDepositCount > 0; } }

    private void DoTakeCheck(object obj)
    {
      _posService.REPLCommand(new REPLCommand("QBPOS\\Sale", "check"))
        .ObserveOnDispatcher()
        .Subscribe(CmdTenderCommandNotify);
    }

    internal void ShowTakeCheckDialog(InputEventArgs inputArgs)
    {
      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.UpdateDocument();
      // The existing check row, if any, is handed to the dialog along with the balance due, where
      // null counts as 0, and the current cash change.
      var tender = FindCombineAmountTender(TenderInfoType.Check);

      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.DlgOverlay.ShowViewModel(
        "QBPOS\\Sale",
        () => new CheckPaymentVM(_context, inputArgs.ReplState, _data, tender, BalanceDue ?? 0, CashChange)
      );
    }

    private void DoTakeGiftCertificate(object obj)
    {
      _posService.REPLCommand(new REPLCommand("QBPOS\\Sale", "gift"))
        .ObserveOnDispatcher()
        .Subscribe(CmdTenderCommandNotify);
    }

    internal void ShowTakeGiftCertificateDialog(InputEventArgs inputArgs)
    {
      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.UpdateDocument();
      var tender = FindCombineAmountTender(TenderInfoType.GiftCertificate);

      _saleVM.DlgOverlay.ShowViewModel(
        "QBPOS\\Sale",
        () => new GiftPaymentVM(_context, inputArgs.ReplState, _data, tender, BalanceDue ?? 0, CashChange)
      );
    }

    internal void ShowTakeGiftCardDialog(InputEventArgs inputArgs, bool eft)
    {
      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.UpdateDocument();

      _saleVM.DlgOverlay.ShowViewModel(
        "QBPOS\\Sale",
        () => new GiftCardPaymentVM(_context, this, inputArgs.ReplState, Tenders, eft)
      );
      CallInitForEFTPayment();
    }

    private void DoTakePaymentOnAccount(object obj)
    {
      _posService.REPLCommand(new REPLCommand("QBPOS\\Sale", "account"))
        .ObserveOnDispatcher()
        .Subscribe(CmdTenderCommandNotify);
    }

    /// <summary>
    /// Hands JinxVM an action that calls InitForPaymentOnAccount on an account payment view model,
    /// then starts the normal account tender command.
    /// </summary>
    public void DoPayChargeAccount()
    {
      Action<AccountPaymentVM> jinxAction = vm => { vm.InitForPaymentOnAccount(); };
      _context.Resolve<Jinxer>().JinxVM(jinxAction);
      DoTakePaymentOnAccount(this);
    }

    internal void ShowTakePaymentOnAccountDialog(InputEventArgs inputArgs)
    {
      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.UpdateDocument();
      var tender = FindCombineAmountTender(TenderInfoType.Account);

      _saleVM.DlgOverlay.ShowViewModel(
        "QBPOS\\Sale",
        () => new AccountPaymentVM(_context, inputArgs.ReplState, _data, tender, BalanceDue ?? 0, CashChange)
      );
    }

    private void DoTakeDepositPayment(object obj)
    {
      _posService.REPLCommand(new REPLCommand("QBPOS\\Sale", "deposit"))
        .ObserveOnDispatcher()
        .Subscribe(CmdTenderCommandNotify);
    }

    internal void ShowTakeDepositPaymentDialog(InputEventArgs inputArgs)
    {
      _context.Resolve<POSServiceAppHandler>().InputProcessed();
      _saleVM.UpdateDocument();
      var tender = FindCombineAmountTender(TenderInfoType.Deposit);

      _saleVM.DlgOverlay.ShowViewModel(
        "QBPOS\\Sale",
        () => new DepositPaymentVM(_context, inputArgs.ReplState, _data, tender, BalanceDue ?? 0, CashChange)
      );
    }

    /// <summary>
    /// Can be called again to reapply changed preferences. It rebuilds the card flags and the
    /// tender flags from scratch.
    /// </summary>
    public void LoadPreferences()
    {
      MerchantNumber = _preferences.Merchant.MerchantNumber;
      LoadAvailableCreditCards(_preferences.Merchant.AcceptCreditCards);
      _canUseTenders = ParseAvailableTenders(_preferences.Merchant.AvailableTenders);
      AcceptDebitVisible = _preferences.Merchant.AcceptDebit;
      // Debit can be taken only when both the debit preference and the PIN pad debit preference
      // are on.
      IsAcceptDebit = _preferences.Merchant.DebitEnabled && _preferences.Merchant.PPadDebitEnabled;
    }

    public List<TenderInfo> Tenders { get; private set; }

    public ObservableCollection<TenderInfo> TendersForTotal { get; private set; }

    public string MerchantNumber { get; private set; }

    public bool Modified
    {
      get { return _data.IsModified; }
    }

    public double? Subtotal
    {
      // Null while the document is unmodified, so the display can show nothing. Once modified, a
      // missing field reads as 0. Tax, BalanceDue and Change follow the same rule.
      get { return !Modified ? new double?() : ((double?) _data.GetFieldValue("Subtotal")) ?? 0; }
    }

    public string SubtotalLabel
    {
      get
      {
        if (!Modified)
          return "SubTotal";
        var priceLevel = (string) _data.GetFieldValue("PrcLvlFormOnly");
        // The label is prefixed only for a price level other than the default. For example, level
        // "B" gives "(B) SubTotal".
        if (string.IsNullOrEmpty(priceLevel) || priceLevel.Equals(_preferences.DefaultPriceLevel.PriceLevelName))
          return "SubTotal";
        return string.Format("({0}) SubTotal", priceLevel);
      }
    }

    public string TaxLabel
    {
      get
      {
        if (!Modified)
          return "Tax";
        var taxarea = (string) _data.GetFieldValue("TaxArea");
        // The label is prefixed only for a tax area other than the default tax location, for
        // example "(North) Tax".
        if (string.IsNullOrEmpty(taxarea) || taxarea.Equals(_preferences.Taxes.DefaultTaxLocation.Name))
          return "Tax";
        return string.Format("({0}) Tax", taxarea);
      }      
    }

    public double Discount
    {
      // Unlike Subtotal, this is never null and reads 0 while the document is unmodified or the
      // field is missing. Shipping and Total follow the same rule.
      get { return ((double?) _data.GetFieldValue("Discount")) ?? 0; }
    }

    public double? Tax
    {
      get { return !Modified ? new double?() : ((double?) _data.GetFieldValue("DocTax")) ?? 0; }
    }

    public double Shipping
    {
      get { return ((double?) _data.GetFieldValue("Shipping")) ?? 0; }
    }

    public double Total
    {
      get { return ((double?) _data.GetFieldValue("Total")) ?? 0; }
    }

    /// <summary>The receipt's quantities sold and returned, and its counts of those lines (the sale sets them).</summary>
    public double TotalItems { get; set; }
    public double TotalReturnItems { get; set; }
    public int TotalNoItems { get; set; }
    public int TotalNoReturnItems { get; set; }

    public double? BalanceDue
    {
      get { return !Modified ? new double?() : ((double?) _data.GetFieldValue("Due")) ?? 0; }
    }

    public double? Change
    {
      get { return !Modified ? new double?() : ((double?) _data.GetFieldValue("Change")) ?? 0; }
    }

    /// <summary>
    /// Reads 0 while the document is unmodified. The setter notifies the two properties computed
    /// from it.
    /// </summary>
    public double CashChange
    {
      get { return Modified ? _cashChange : 0; }
      set { 
        _cashChange = value; 
        RaisePropertyChanged("CashChange");
        RaisePropertyChanged("IsCashChange");
        RaisePropertyChanged("CashChangeTotal");
      }
    }

    public double CashBack
    {
      get { return Modified ? _cashBack : 0; }
      set { 
        _cashBack = value;
        RaisePropertyChanged("CashBack");
        RaisePropertyChanged("IsCashChange");
        RaisePropertyChanged("CashChangeTotal");
      }
    }

    public bool IsCashChange
    {
      // True when there is either cash change or debit cash back to hand out.
      get { return (CashChange > 0) || (CashBack > 0); }
    }

    public double CashChangeTotal
    {
      // For example, 2.50 change plus 20 cash back gives 22.50 to hand over.
      get { return CashChange + CashBack; }
    }

    public Brush BalanceForeground
    {
      // A null BalanceDue compares as not greater than 0, so an unmodified document shows black.
      get { return new SolidColorBrush(BalanceDue > 0 ? Colors.Crimson : Colors.Black); }
    }

    public double PaidCashAmount { get; private set; }
    public double PaidCheckAmount { get; private set; }
    public double PaidCreditAmount { get; private set; }
    public double PaidCreditCount { get; private set; }
    public double PaidDebitAmount { get; private set; }
    public double PaidGiftAmount { get; private set; }
    public double PaidGiftCardAmount { get; private set; }
    public double PaidTotalGiftAmount { get; private set; }
    public double PaidGiftCount { get; private set; }
    public double PaidAccountAmount { get; private set; }
    public double PaidDepositAmount { get; private set; }
    public int PaidDepositCount { get; private set; }


    #region Commands
    public DelegatingCommand TakeCash { get; private set; }

    public DelegatingCommand TakeCheck { get; private set; }

    public DelegatingCommand TakeCredit { get; private set; }

    public DelegatingCommand TakeDebit { get; private set; }

    public DelegatingCommand TakeGiftCertificate { get; private set; }

    public DelegatingCommand TakeGiftCard { get; private set; }

    public DelegatingCommand TakePaymentOnAccount { get; private set; }

    public DelegatingCommand TakeDepositPayment { get; private set; }
    #endregion

    /// <summary>
    /// Treats a string as raw card track data when it is longer than 16 characters and either
    /// starts with a '%' or ';' start sentinel or ends with a '?' end sentinel. For example, a
    /// 10-character string starting with ';' is too short and gives false.
    /// </summary>
    public static bool IsTrackData(string swipe)
    {
      return (!string.IsNullOrEmpty(swipe) && (swipe.Length > 16) &&
              ((swipe[0] == ';') || (swipe[0] == '%') || swipe.EndsWith(("?"))));
    }

    /// <summary>
    /// Answers the service's follow-up input prompts during a tender by reading from the dialog
    /// currently shown in the parent's overlay. When that dialog is not of the expected type, most
    /// prompts get "cancelinput", and the yes/no and amount prompts get a neutral default.
    /// </summary>
    private class ServiceHandler : POSServiceHandler
    {
      private readonly PaymentVM _parent;

      public ServiceHandler(IComponentContext context, POSService service, PaymentVM parent) : base(context, service)
      {
        _parent = parent;
      }

      protected override void InputRequested(InputEventArgs e)
      {
        // Input names not listed here get no reply and no InputProcessed call from this handler.
        switch (e.InputName)
        {
          case "ManualCredit": 
            Context.Resolve<POSServiceAppHandler>().InputProcessed();
            var curVM = _parent._saleVM.DlgOverlay.ViewModel as CreditPaymentVM;
            // Answers "Yes" only when the open credit dialog is in EFT manual or voice entry mode.
            Service.REPLCommand(e.ReplState, 
              curVM != null && (curVM.CreditDlgView == CreditDlgType.EFTManual || curVM.CreditDlgView == CreditDlgType.EFTVoice) ? "Yes" : "No");
            break;
          case "UsePINPad": 
            Context.Resolve<POSServiceAppHandler>().InputProcessed();
            // This is from configuring their ingenico pinpad as required during the Merchant Setup wizard. It is not one of our AppHosts.
            var paymentVM = _parent._saleVM.DlgOverlay.ViewModel as EFTPaymentVM;
            Service.REPLCommand(e.ReplState, paymentVM != null && paymentVM.UsePINPadSetting() ? "Yes" : "No");
            break;
          case "TipCollected":
            // Other keys under this name are not answered here.
            if (e.InputKey == "Amount")
            {
              // quickbooks has a timing problem that we need to wait for it to show a gray tip textbox 
              Context.Resolve<POSServiceAppHandler>().InputProcessed();

              var vm1 = _parent._saleVM.DlgOverlay.ViewModel;
              // The service's default tip amount is copied into the open EFT or account dialog's
              // payment amount and then sent back unchanged as the answer.
              if (vm1 is EFTPaymentVM) (vm1 as EFTPaymentVM).PaymentAmount = Convert.ToDouble(e.DefaultValue);
              else if (vm1 is AccountPaymentVM) (vm1 as AccountPaymentVM).PaymentAmount = Convert.ToDouble(e.DefaultValue);
              Service.REPLCommand(e.ReplState, e.DefaultValue);
            }
            break;
          case "EFTDebitCashback":
          case "DebitCashback":
            Context.Resolve<POSServiceAppHandler>().InputProcessed();
            var debitVM = _parent._saleVM.DlgOverlay.ViewModel as DebitPaymentVM;

            // QBPOS has a bug of never sending down SaleState=EFTDebit. avoid causing unresponsiveness on their service
            Service.REPLCommand(e.ReplState, debitVM == null ? "0" : debitVM.CashBackAmount.ToString());
            break;
          case "Enter_Check_number":
          case "Enter_Gift_Certificate_number":
            Context.Resolve<POSServiceAppHandler>().InputProcessed();
            var checkVM = _parent._saleVM.DlgOverlay.ViewModel as CheckPaymentVM;
            Service.REPLCommand(e.ReplState, checkVM == null ? "cancelinput" : checkVM.TenderNumber);
            break;
          case "Enter_Gift_Card_number":
          case "Enter_EFT_Gift_Card_number":
            Context.Resolve<POSServiceAppHandler>().InputProcessed();
            var giftCardVM = _parent._saleVM.DlgOverlay.ViewModel as GiftCardPaymentVM;
            Service.REPLCommand(e.ReplState, giftCardVM == null ? "cancelinput" : giftCardVM.TenderNumber);
            // The card number is sent first, and only then is the dialog's tender number turned
            // back into its display form.
            if (giftCardVM != null)
              giftCardVM.UpdateTenderNumberToHumanMode();
            break;
          case "DeleteGiftCard":
            // Only the CardID key is answered; other keys under this name get no reply.
            if (e.InputKey.Equals("CardID"))
            {
              Context.Resolve<POSServiceAppHandler>().InputProcessed();
              var giftCardVM1 = _parent._saleVM.DlgOverlay.ViewModel as GiftCardPaymentVM;

              // QBPOS is inconsistent on whether this is a datamodel/command thing or just a plain old input cued by datamodel sub/pub
              //  for non eft payment we see the latter which is sorta bad and neccessitates this check
              Service.REPLCommand(e.ReplState, giftCardVM1 == null ? "cancelinput" : giftCardVM1.CardID.ToString());
            }
            break;
          case "Credit_card_type":
            Context.Resolve<POSServiceAppHandler>().InputProcessed();
            var creditVM = _parent._saleVM.DlgOverlay.ViewModel as CreditPaymentVM;
            // Sends "1" when no credit dialog is open or the dialog has no merchant service.
            // Otherwise it sends the selected card type's integer value.
            Service.REPLCommand(e.ReplState, creditVM == null || creditVM.CreditDlgView == CreditDlgType.NoMerchantService ? "1" : ((int) creditVM.CreditCardType).ToString());
            break;
          case "DeleteCredit":
            if (e.InputKey.Equals("CardID"))
            {
              Context.Resolve<POSServiceAppHandler>().InputProcessed();
              var creditVM1 = _parent._saleVM.DlgOverlay.ViewModel as CreditPaymentVM;
              Service.REPLCommand(e.ReplState, creditVM1 == null ? "cancelinput" : creditVM1.CardID.ToString());
            }
            break;
          case "Swipe":
            // QBPOS does not write anything to the PINPad that asks them to swipe card, the pinpad goes blank
            Context.Resolve<POSServiceAppHandler>().InputProcessed();
            var paymentVM1 = _parent._saleVM.DlgOverlay.ViewModel as EFTPaymentVM;
            // Only the "Card Swipe" key gets a reply; any other key is acknowledged but not
            // answered.
            switch (e.InputKey)
            {
              case "Card Swipe":
                Service.REPLCommand(e.ReplState, paymentVM1 != null ? paymentVM1.GetFullCardSwipe() : "cancelinput");
                break;
            }
            break;
          case "EFTData":
            Context.Resolve<POSServiceAppHandler>().InputProcessed();
            var creditVM2 = _parent._saleVM.DlgOverlay.ViewModel as CreditPaymentVM;
            // Each card field is read from the open credit dialog. A key that is not listed is
            // acknowledged but gets no reply.
            switch (e.InputKey)
            {
              case "CardNum":
                Service.REPLCommand(e.ReplState, creditVM2 != null ? creditVM2.CardNumberToSend() : "cancelinput");
                break;
              case "ExpMonth":
                Service.REPLCommand(e.ReplState, creditVM2 != null ? creditVM2.CardExpMonth : "cancelinput");
                break;
              case "ExpYear":
                Service.REPLCommand(e.ReplState, creditVM2 != null ? creditVM2.CardExpFullYear : "cancelinput");
                break;
              case "ZIP":
                Service.REPLCommand(e.ReplState, creditVM2 != null ? creditVM2.CardZip : "cancelinput");
                break;
              case "StreetAddress":
                Service.REPLCommand(e.ReplState, creditVM2 != null ? creditVM2.CardStreetAddress : "cancelinput");
                break;
              case "CVV":
                Service.REPLCommand(e.ReplState, creditVM2 != null ? creditVM2.CardCVC : "cancelinput");
                break;
              case "AuthNumber":
                Service.REPLCommand(e.ReplState, creditVM2 != null ? creditVM2.CardAuthNumber : "cancelinput");
                break;
            }
            break;
        }
      }
    }

    /// <summary>
    /// Progress is always navy. Success and Fail turn green and red unless ignoreStatusColor is
    /// set, and then they stay black, as every other status does.
    /// </summary>
    public static Color GetCommandStatusColor(CommandStatus status, bool ignoreStatusColor)
    {
      var color = Colors.Black;
      switch (status)
      {
        case CommandStatus.Progress:
          color = Colors.Navy;
          break;
        case CommandStatus.Success:
          if (!ignoreStatusColor)
            color = Colors.Green;
          break;
        case CommandStatus.Fail:
          if (!ignoreStatusColor)
            color = Colors.Red;
          break;
      }
      return color;
    }
  }
}
