/*
 * Base lookup row; SID is its key in the lookup dictionaries.
 */
namespace QBPOSShell.Lookup
{
    public class LookupEntryBase
    {
        public long SID { get; set; }
    }
}
