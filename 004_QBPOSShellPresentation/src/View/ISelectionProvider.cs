using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Block of functions used in keys navigation in SelectorMode.
    /// </summary>
    public interface ISelectorSelector
    {
        IEnumerable<Selector> GetSelectors();
        /// <summary>
        /// Receives both the proposed and the current selector and returns the one to use.
        /// </summary>
        Selector SelectSelector(Selector newSelector, Selector oldSelector);
    }

    /// <summary>
    /// Besides arrows, includes Enter, F2 and paging keys, so handlers must expect non-directional
    /// values.
    /// </summary>
    public enum NavigateDirection
    {
        Left,
        Right,
        Up,
        Down,
        Enter,
        F2,
        PageUp,
        PageDown,
        Home,
        End
    }
}
