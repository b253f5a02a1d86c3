using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.Utils
{
    /// <summary>
    /// A list screen's side buttons: the screen's own commands, then the add-ons' ones, under the
    /// name of the layout (e.g. "Customer_Buttons") that places them.
    /// </summary>
    public class SideCommands
    {
        public SideCommands(string name, POSService service, IEnumerable<IDesignableCommand> commands, Preferences preferences)
        {
            Name = name;
            Commands = commands.ToList();
        }

        public string Name { get; private set; }
        public IList<IDesignableCommand> Commands { get; private set; }

        /// <summary>The buttons to show now: the visible ones, in their order.</summary>
        public IEnumerable<IDesignableCommand> Visible { get { return Commands.Where(c => c.IsVisible); } }
    }
}
