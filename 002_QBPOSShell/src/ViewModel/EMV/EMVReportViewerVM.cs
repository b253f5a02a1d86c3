/*
 * Dialog wrapper that shows an EMVReportProcessorVM as its content under the given title. Both
 * button flags are false, so the dialog offers no command buttons of its own.
 */
namespace QBPOSShell.ViewModel.EMV
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Intuit.LORVIVIO.QBPOSInterop;
    using Autofac;
    using ZenvoVel.Logging;
    using System.Windows.Input;
    using Intuit.LORVIVIO.Common;

    class EMVReportViewerVM : CombinedDlgVM
    {
        private readonly IComponentContext _context;
        private readonly OverlayManager _parentDlgOverlay;
        private readonly bool _needsCancel;
        private readonly bool _needsOK;
        /// <summary>
        /// The processor view model, and so the whole report preview, is built during this base
        /// constructor call.
        /// </summary>
        public EMVReportViewerVM(IComponentContext context, OverlayManager parentDlgOverlay, ArrayList reportContent, string Title, EmvConstants.ReportFormat format)
            : base(context.Resolve<POSService>(), new EMVReportProcessorVM(context, parentDlgOverlay, reportContent, format), false)
        {
            _context = context;
            _parentDlgOverlay = parentDlgOverlay;
            Caption = Title;
            _needsCancel = false;
            _needsOK = false;
        }

        public System.Windows.Input.ICommand Cancel
        {
            get
            {
                return _cancel;
            }
        }

        public System.Windows.Input.ICommand OK
        {
            get
            {
                return base.OK;
            }
        }

        /// <summary>
        /// The predicate ignores the element and stays false while both flags are false, so every
        /// base command element is filtered out and the list is empty.
        /// </summary>
        protected override IEnumerable<CommandElement> GetCommandElements()
        {
            return base.GetCommandElements().Where(ce => _needsCancel || _needsOK);
        }
    }

}
