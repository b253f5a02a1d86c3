namespace Intuit.LORVIVIO.AddonContracts
{
    using System;
    using System.Reactive.Linq;

    /// <summary>
    /// Contains extension methods for IPOSAsyncResult type
    /// </summary>
    public static class POSAsyncExtensions
    {
        /// <summary>
        /// Returns successful responses only
        /// </summary>
        public static IObservable<IPOSAsyncResult> OnSuccess(this IObservable<IPOSAsyncResult> source)
        {
            // This only filters and does not subscribe. With OnFailure, each result passes exactly
            // one of the two. A null element throws here.
            return source.Where(cmd => 
                cmd.IsSuccess);
        }

        /// <summary>
        /// Returns failure responses only
        /// </summary>
        public static IObservable<IPOSAsyncResult> OnFailure(this IObservable<IPOSAsyncResult> source)
        {
            return source.Where(cmd => 
                !cmd.IsSuccess);
        }
    }
}
