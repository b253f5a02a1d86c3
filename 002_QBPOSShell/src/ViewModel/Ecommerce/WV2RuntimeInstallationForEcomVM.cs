/*
 * Dialog view model that only records whether it was opened from setup and keeps a logger and the
 * DI container; it defines no commands.
 */
namespace QBPOSShell.ViewModel.Ecommerce
{
    using Autofac;
    using Intuit.LORVIVIO.Common;

    public class WV2RuntimeInstallationForEcomVM : ViewModelDlgBase
    {
        public bool FromSetup { get; private set; }

        private readonly ZenvoVel.Logging.Logger _logger;
        private readonly IComponentContext _context;

        public WV2RuntimeInstallationForEcomVM(IComponentContext context, bool fromSetup)
        {
            this.FromSetup = fromSetup;

            _logger = new ZenvoVel.Logging.Logger(GetType());

            this._context = context;
        }
    }
}
