/*
 * Dialog view model that can run an "IdleSettle" REPL command and, when OK is pressed, emits the
 * pair (true, disableService) through WhenApproved. While that command runs, _canClose is false,
 * which disables both OK and Cancel. CommandManager.InvalidateRequerySuggested is called after
 * each change so WPF asks the commands' CanExecute again.
 */
using System;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Reactive.Subjects;

namespace QBPOSShell.ViewModel
{
    public class UnauthorizedExistVM : ViewModelDlgBase
    {
        private readonly Subject<Tuple<bool, bool>> _whenApproved = new Subject<Tuple<bool, bool>>();
        private readonly bool _disableService;
        private readonly POSService _service;

        public IObservable<Tuple<bool, bool>> WhenApproved { get { return _whenApproved; } }

        public DelegatingCommand AuthorizeCreditCards { get; private set; }

        private bool _canClose = true;

        public UnauthorizedExistVM(POSService service, bool disableService)
        {
            _service = service;
            _disableService = disableService;
            AuthorizeCreditCards = new DelegatingCommand { ExecuteRequested = DoAuthorize };
        }

        void DoAuthorize(object obj)
        {
            var authCommand = new REPLCommand("", "IdleSettle");
            _canClose = false;
            CommandManager.InvalidateRequerySuggested();
            // AuthComplete runs when the command completes and enables closing again.
            _service.REPLCommand(authCommand).OnComplete().Subscribe(AuthComplete);
        }

        void AuthComplete(object o)
        {
            _canClose = true;
            CommandManager.InvalidateRequerySuggested();
        }

        public override bool OkExecuteEnabled(object arg)
        {
            return _canClose && base.OkExecuteEnabled(arg);
        }

        public override bool CancelExecuteEnabled(object arg)
        {
            return _canClose && base.CancelExecuteEnabled(arg);
        }

        public override void OKExecute(object obj)
        {
            // Sent before the base OK handling, so subscribers get the approval first. Item1 is
            // always true and Item2 is the constructor's flag.
            _whenApproved.OnNext(Tuple.Create(true, _disableService));
            base.OKExecute(obj);
        }
    }
}
