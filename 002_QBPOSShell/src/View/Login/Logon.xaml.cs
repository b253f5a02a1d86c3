/*
 * Logon view that moves keyboard focus to the user name box when it loads and again each time it
 * becomes enabled, so typing can start without a click; it also logs a debug message when built.
 */
using System.Windows;
using System.Windows.Controls;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;

namespace QBPOSShell.View.Login
{
    /// <summary>
    /// Interaction logic for Logon.xaml
    /// </summary>
    public partial class Logon : UserControl
    {
        private readonly Logger _logger;

        #region constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public Logon()
        {
            // The logger is created before InitializeComponent so it can be used during setup.
            _logger = new Logger(GetType());
            InitializeComponent();
            Loaded += Logon_Loaded;
            IsEnabledChanged += Logon_IsEnabledChanged;
            _logger.Debug("logon initialized");
        }
        #endregion

        #region event handlers
        private void Logon_Loaded(object sender, RoutedEventArgs e)
        {
            XamlHelper.SetFocus(edUserName);
        }

        private void Logon_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to enabled moves focus; becoming disabled leaves focus alone.
            if (!IsEnabled) return;
            XamlHelper.SetFocus(edUserName);
        }
        #endregion
    }
}
