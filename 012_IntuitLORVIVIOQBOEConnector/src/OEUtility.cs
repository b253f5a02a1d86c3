/*
 * Posts QBO entities through a RestSharpOE client and blocks until every post has finished.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using QboSharp;
using QboSharp.Model;

namespace Intuit.LORVIVIO.QBOEConnector
{
    using QEntity = QboEntity;

    public class OEUtility
    {
        public static IEnumerable<T> GetOEData<T>(RestSharpOE oeRest) where T : QEntity, new()
        {
            return null;
        }

        public static IEnumerable<T> SaveChanges<T>(RestSharpOE oeRest, IEnumerable<T> data) where T : QEntity, new()
        {
            // SelectMany merges each post's response as it arrives, so the order of the results
            // can differ from the input order.
            var result = data
                  .ToObservable()
                  .SelectMany<T, T>(oeRest.PostAsync<T>)
                  .ToListObservable();
            // Blocks the caller until the merged sequence ends, and rethrows an error from a post,
            // before the list is returned.
            result.Wait();
            return result;
        }
    }
}
