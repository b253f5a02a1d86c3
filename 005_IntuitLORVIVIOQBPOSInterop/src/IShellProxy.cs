namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Two teardown hooks; ForceClose is read-only here, while IsClosing can also be set.
    /// </summary>
    public interface IShellProxy
    {
        void CleanupBeforeDestroy();
        void UpdateBindingBeforeExit();

        /// <summary>
        /// This will be set to true when shell is closing.
        /// </summary>
        bool IsClosing { get; set; }
        /// <summary>
        /// This will be set to true when shell is forced to close.
        /// </summary>
        bool ForceClose { get; }
    }
}
