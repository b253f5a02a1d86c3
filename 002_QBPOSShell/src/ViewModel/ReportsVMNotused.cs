/*
 * A view model that resolves a POSService from the Autofac context in its constructor, then hands
 * that one service to a new ReportData, a new ReportRunner and ReportHelper's configuration
 * reader. Its Close command routes through ExecuteCloseCommand, which sends "closeall" to the same
 * service.
 */
namespace QBPOSShell.ViewModel
{
    using System.Collections.Generic;
    using Autofac;
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.QBPOSInterop;

    /// <summary>
    /// This class is not used
    /// </summary>
    internal class ReportsVMNotused : ViewModelBase
    {
        private IComponentContext _context;
        private readonly ReportData _reportData;
        private readonly ReportRunner _reportRunner;
        private POSService Service { get; set; }
        
        /// <summary>
        /// Gets the close.
        /// </summary>
        /// <value>The close.</value>
        public DelegatingCommand Close { get; private set; }

        public List<ReportType> ReportConfiguration { get; set; }

        public ReportRunner ReportRunner
        {
            get { return _reportRunner; }
        }

        public ReportsVMNotused(IComponentContext context)
        {
            _context = context;
            // Resolved first because the three statements after it, and the Close handler later,
            // all use Service.
            Service = context.Resolve<POSService>();
            _reportData = new ReportData(Service);
            _reportRunner = new ReportRunner(Service);
            Close = new DelegatingCommand() { ExecuteRequested = ExecuteCloseCommand };
            ReportConfiguration = ReportHelper.ReadReportConfiguration(Service);
        }

        private void ExecuteCloseCommand(object obj)
        {
            Service.REPLCommand("closeall");
        }
    }
}
