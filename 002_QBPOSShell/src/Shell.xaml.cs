using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Properties;

namespace QBPOSShell
{
    /// <summary>
    /// The main window: shows the shell's regions and lets the app handler run the exit handshake.
    /// </summary>
    public partial class Shell : Window, IShellProxy
    {
        public Shell()
        {
            InitializeComponent();
        }

        public bool IsClosing { get; set; }

        /// <summary>
        /// Set to close without asking the engine, e.g. while an update is being installed.
        /// </summary>
        public bool ForceClose { get; set; }

        public void CleanupBeforeDestroy()
        {
            DataContext = null;
        }

        /// <summary>
        /// Writes the text box being edited into its binding, since it loses no focus on exit.
        /// </summary>
        public void UpdateBindingBeforeExit()
        {
            var textBox = Keyboard.FocusedElement as TextBox;
            var binding = textBox == null ? null : textBox.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
                binding.UpdateSource();
        }

        protected override void OnClosed(EventArgs e)
        {
            Settings.Default.Save();
            base.OnClosed(e);
        }
    }
}
