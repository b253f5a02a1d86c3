using System;
using System.Linq;
using System.Reactive.Subjects;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.Addons;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// One overlay layer of the shell: holds the view model shown over the screen (with the REPL
    /// state it belongs to) until it is cleared. The shell's overlay has a dialog layer (DlgOverlay)
    /// and a top layer (TopOverlay) above it. A dialog view model clears itself from its layer when
    /// it asks for OK or Cancel.
    /// </summary>
    public class OverlayManager : IDisposable
    {
        private static readonly Subject<object> _shown = new Subject<object>();
        private readonly IComponentContext _context;
        private OverlayManager _dlgOverlay, _topOverlay;

        public OverlayManager(IComponentContext context)
        {
            _context = context;
        }

        public string Name { get; set; }

        public object ViewModel { get; private set; }

        public event EventHandler ViewModelChanged;

        /// <summary>
        /// Every view model an overlay shows, and the content of each dialog shown.
        /// </summary>
        public static IObservable<object> WhenShown
        {
            get { return _shown; }
        }

        public bool IsShellSwitching { get; set; }

        public string LastViewSaved { get; set; }

        public OverlayManager DlgOverlay
        {
            get { return _dlgOverlay ?? (_dlgOverlay = new OverlayManager(_context) { Name = "Dialog Overlay" }); }
        }

        public OverlayManager TopOverlay
        {
            get { return _topOverlay ?? (_topOverlay = new OverlayManager(_context) { Name = "Top Overlay" }); }
        }

        public void ShowViewModel(string state, object viewModel)
        {
            Unhook();
            ViewModel = viewModel;
            var dlg = viewModel as ViewModelDlgBase;
            if (dlg != null)
            {
                dlg.RequestOK += DialogClosed;
                dlg.RequestCancel += DialogClosed;
            }
            RaiseViewModelChanged();
            _shown.OnNext(viewModel);
            var combined = viewModel as CombinedDlgVM;
            if (combined != null && combined.Entity != null)
                _shown.OnNext(combined.Entity);
        }

        public T ShowViewModel<T>(string state, Func<T> createViewModel)
        {
            var viewModel = createViewModel();
            ShowViewModel(state, viewModel);
            return viewModel;
        }

        /// <summary>
        /// The form some callers use with a view model already made; the type argument is not used.
        /// </summary>
        public void ShowViewModel<T>(string state, object viewModel)
        {
            ShowViewModel(state, viewModel);
        }

        public void ClearViewModel()
        {
            if (ViewModel == null)
                return;
            Unhook();
            ViewModel = null;
            RaiseViewModelChanged();
        }

        /// <summary>
        /// Shows a message of the REPL with its answer choices.
        /// </summary>
        public void ShowMessage(InputEventArgs args)
        {
            ShowInput<REPLMessageVM>(args, "Message");
        }

        public void ShowMessage(string message)
        {
            ShowViewModel("", new MessageBoxDlgVM(message, false) { Caption = "Information" });
        }

        public T ShowInput<T>(InputEventArgs args, string caption) where T : InputVM
        {
            return ShowInput<T>(args, (service, input) => new InputDlgVM(service, input) { Caption = caption });
        }

        /// <summary>
        /// Creates the input view model, puts it in the dialog createDialog makes and shows that in
        /// the input's state. Returns the input view model. The input is then handled: no message
        /// box repeats it.
        /// </summary>
        public T ShowInput<T>(InputEventArgs args, Func<POSService, T, CombinedDlgVM> createDialog) where T : InputVM
        {
            _context.Resolve<POSServiceAppHandler>().InputProcessed();
            var service = _context.Resolve<POSService>();
            var input = Create<T>();
            var dialog = createDialog(service, input);
            input.Parent = dialog;
            input.Args = args;
            ShowViewModel(args.ReplState, dialog);
            return input;
        }

        /// <summary>
        /// Shows the edit dialog of a new entity view model in its state; savedSuccess hears of
        /// each successful save.
        /// </summary>
        public EntityEditVM EditEntity<T>(string state, EventHandler<EntityEventArgs> savedSuccess = null) where T : EntityVM
        {
            var dialog = new EntityEditVM(_context.Resolve<POSService>(), state, Create<T>(), _context.Resolve<AddonLoader>());
            if (savedSuccess != null)
                dialog.SavedSuccess += savedSuccess;
            ShowViewModel(state, dialog);
            return dialog;
        }

        /// <summary>
        /// Shows the dialog of one part (partName) of the document of type schemaType the engine is
        /// editing in state, with the part view model createPart makes over the document's data.
        /// </summary>
        public EntityPartEditVM EditEntityPart(string state, SchemaType schemaType, string partName, EntityPartMode mode, Func<ServiceData, EntityPartVM> createPart)
        {
            var service = _context.Resolve<POSService>();
            var data = new ServiceData(null, SchemaHelper.GetEntitySchema(service, schemaType), service);
            ServiceHelper.ReadServiceData(service, data);
            return ShowViewModel(state, () => new EntityPartEditVM(service, state, data, partName, mode, createPart));
        }

        /// <summary>Shows the edit dialog of a document line in state, with the line layout layoutName.</summary>
        public DocItemEditVM EditDocItem(string state, IDocItem item, string layoutName = null)
        {
            return ShowViewModel(state, () => new DocItemEditVM(_context.Resolve<POSService>(), item, layoutName));
        }

        /// <summary>
        /// Resolves T, or builds it with its constructor's parameters taken from the container.
        /// </summary>
        T Create<T>()
        {
            if (_context.IsRegistered<T>())
                return _context.Resolve<T>();
            var ctor = typeof(T).GetConstructors().OrderBy(c => c.GetParameters().Length).First();
            var parameters = ctor.GetParameters()
                .Select(p => p.ParameterType == typeof(IComponentContext) ? _context : _context.Resolve(p.ParameterType))
                .ToArray();
            return (T)ctor.Invoke(parameters);
        }

        void DialogClosed(object sender, EventArgs e)
        {
            if (sender == ViewModel)
                ClearViewModel();
        }

        void Unhook()
        {
            var dlg = ViewModel as ViewModelDlgBase;
            if (dlg != null)
            {
                dlg.RequestOK -= DialogClosed;
                dlg.RequestCancel -= DialogClosed;
            }
        }

        void RaiseViewModelChanged()
        {
            var handler = ViewModelChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            ClearViewModel();
            if (_dlgOverlay != null) _dlgOverlay.Dispose();
            if (_topOverlay != null) _topOverlay.Dispose();
        }
    }
}
