using System;
using Autofac;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// The application's Autofac container, set once at start-up by the composition root.
    /// </summary>
    public static class ComponentContextProvider
    {
        public static IComponentContext Context { get; set; }
    }

    /// <summary>
    /// Sent to put the keyboard focus back on the home page.
    /// </summary>
    public class SetHomeFocusMessage
    {
    }

    /// <summary>Shows (Show) or hides the quick-pick panel of the sale screen.</summary>
    public class QuickPickMessage
    {
        public bool Show { get; set; }
    }

    /// <summary>Sent by the sale screen to put the keyboard focus on the customer lookup.</summary>
    public class FocusCustomerLookUpMessage
    {
        public bool Show { get; set; }
    }

    /// <summary>
    /// Sent when the list of documents in progress changes. SwitchToNextWindow asks to switch
    /// away from the document SwitchingFrom.
    /// </summary>
    public class InProgressChanged
    {
        public bool SwitchToNextWindow { get; set; }
        public NavTrace SwitchingFrom { get; set; }
    }

    /// <summary>
    /// What a navigation trace is. Traces read back from storage have the default,
    /// IN_PROGRESS: documents left open.
    /// </summary>
    public enum NavigationTraceType
    {
        IN_PROGRESS,
        MENUITEM,
        SEPARATOR,
        FAKETRACE,
        DatabaseTrace,
        MemoryTrace,
        Save,
    }

    /// <summary>
    /// One entry of the "switch to" navigation history.
    /// </summary>
    public class NavTrace
    {
        public long ID { get; set; }
        public string Area { get; set; }
        public string Caption { get; set; }
        public long RefSID { get; set; }
        public DateTime When { get; set; }
        public string Extras { get; set; }
        public int ItemsCount { get; set; }
        public double Total { get; set; }
        public NavigationTraceType navTraceType { get; set; }

        /// <summary>
        /// A fake trace (Home) is switched to at once, without saving where the user was.
        /// </summary>
        public bool IsFakeTrace
        {
            get { return navTraceType == NavigationTraceType.FAKETRACE; }
        }
    }
}
