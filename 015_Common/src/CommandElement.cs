/*
 * Holds the settings of one dialog button: its caption, tooltip, the ICommand it runs, and whether
 * it is the default or cancel choice.
 */
using System.Windows.Input;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// One button of a dialog.
    /// </summary>
    public class CommandElement
    {
        public string Caption { get; set; }
        public ICommand Command { get; set; }
        public bool IsDefault { get; set; }
        public bool IsCancel { get; set; }
        public string ToolTip { get; set; }
    }
}
