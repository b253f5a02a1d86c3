/*
 * Holds the entered last four card digits and reports them as a single "LastFour" parameter.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    public class CardValidationVM : InputVM
    {
        public string LastFour { get; set; }

        public override IEnumerable<System.Tuple<string, string>> Parameters()
        {
            yield return System.Tuple.Create("LastFour", LastFour);
        }
    }
}
