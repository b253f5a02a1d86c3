using System;
using System.Threading;

namespace ZenvoVel.Logging.Util
{
    /// <summary>
    ///     Provides useful methods for working with <see cref="Exception"/>s.
    /// </summary>
    internal static class ExceptionExtensions
    {
        /// <summary>
        ///     Determines if the given <paramref name="this"/> <see cref="Exception"/> should always be rethrown;
        ///     this action would be intended to satisfy FxCop rule CA1031.
        /// </summary>
        /// <remarks>
        ///     The exceptions considered important are <see cref="StackOverflowException"/>,
        ///     <see cref="OutOfMemoryException"/> and <see cref="ThreadAbortException"/>.
        /// </remarks>
        /// <param name="this">Specifies the <see cref="Exception"/> to check.</param>
        /// <returns>
        ///     Returns <see langword="true"/> if the exception should be rethrown; otherwise <see langword="false"/>.
        /// </returns>
        internal static Boolean IsImportant(this Exception @this)
        {
            // A null exception is treated as not important, so callers that rethrow only important
            // ones let it pass.
            if (null == @this) { return false; }
            // These types signal process or thread failure; catching and discarding them would
            // leave the program in an undefined state.
            return @this is StackOverflowException || @this is OutOfMemoryException || @this is ThreadAbortException;
        }
    }
}
