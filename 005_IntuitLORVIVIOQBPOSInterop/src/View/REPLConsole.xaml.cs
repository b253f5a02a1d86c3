/*
 * A window that sends each line typed into its entry box to the POSService REPL when Return is
 * pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop.View
{
    public partial class REPLConsole : Window
    {
        private readonly POSService _service;

        public REPLConsole(POSService service)
        {
            _service = service;
            InitializeComponent();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // The box is cleared only after REPLCommand returns, ready for the next line.
                _service.REPLCommand(tbEntry.Text);
                tbEntry.Text = "";
            }
        }
    }


}
