namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// Async result aggregated in command pipeline
    /// </summary>
    public interface IPOSAsyncResult
    {
        /// <summary>
        /// true if subscriber returned success.
        /// </summary>
        bool IsSuccess { get; }
        
        /// <summary>
        /// Message that should be displayed in case of failure.
        /// </summary>
        string Message { get; }
    }
}
