using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Query text and result are both plain strings; no typed rows come back.
    /// </summary>
    public interface IServiceStorage
    {
        /// <summary>
        /// Execute the query and return the result if any.
        /// </summary>
        /// <param name="query"></param>
        /// <returns>Result or String.Empty</returns>
        string ExecuteQuery(string query);
    }
}
