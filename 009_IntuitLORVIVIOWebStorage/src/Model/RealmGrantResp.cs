/*
 * Wraps a list of realm-grant pairs as a single response object.
 */
using System.Collections.Generic;

namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class RealmGrantResp
    {
        public List<RealmGrant> RealmGrants { get; set; }
    }
}
