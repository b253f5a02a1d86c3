/*
 * Dialog view model for e-commerce authorization. It carries whether it was opened from setup, a
 * settable token expiration in seconds, and the dialog's Cancel under the name CancelCommand.
 */
namespace QBPOSShell.ViewModel.Ecommerce
{
    using Autofac;
    using Intuit.LORVIVIO.Common;

    public class EcommerceAuthVM : ViewModelDlgBase
    {
        public bool FromSetup { get; private set; }

        /// <summary>
        /// Default token expiration, counted in seconds; OAuthTokensExpiration reads it and
        /// overwrites it with no range check.
        /// </summary>
        private int _expirationSeconds = 31104000;

        private readonly ZenvoVel.Logging.Logger _logger;
        private readonly IComponentContext _context;

        public EcommerceAuthVM(IComponentContext context, bool fromSetup)
        {
            this.FromSetup = fromSetup;

            _logger = new ZenvoVel.Logging.Logger(GetType());

            this._context = context;
        }

        public int OAuthTokensExpiration
        {
            get
            {
                return this._expirationSeconds;
            }
            set { this._expirationSeconds = value; }
        }

        /// <summary>
        /// The dialog's Cancel, by the name the view calls it.
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand
        {
            get { return Cancel; }
        }
    }
}
