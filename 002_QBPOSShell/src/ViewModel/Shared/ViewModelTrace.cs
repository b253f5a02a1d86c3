/*
 * Pairs a SchemaType with a RefSID to identify one record by type.
 */
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Shared
{
    public class ViewModelTrace
    {
        public SchemaType Type { get; set; }

        public long RefSID { get; set; }
    }
}
