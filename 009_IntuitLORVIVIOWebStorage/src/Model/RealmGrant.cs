/*
 * Pairs one realm id with the list of grants it holds.
 */
using System.Collections.Generic;

namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class RealmGrant
    {
        public string RealmId { get; set; }
        public List<Grant> Grant { get; set; }
    }
}
