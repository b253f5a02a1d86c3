/*
 * Holds a list of POSEntity-derived items in CdmCollections, with no behavior.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.WebStorage.Model;

namespace Intuit.LORVIVIO.WebStorage
{
    public class QueryResponce<T> where T:POSEntity, new()
    {
        public List<T> CdmCollections { get; set; }
    }
}
