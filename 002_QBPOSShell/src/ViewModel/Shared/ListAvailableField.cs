/*
 * Wraps a field with a designed-in flag; Caption reads straight from Field, so Field must be set
 * first.
 */
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Shared
{
    public class ListAvailableField
    {
        internal IField Field { get; set; }
        public bool IsDesignedIn { get; set; }
        public string Caption
        {
            get { return Field.Caption; }
        }
    }
}
