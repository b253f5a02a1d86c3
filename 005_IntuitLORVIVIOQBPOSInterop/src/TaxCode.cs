/*
 * Pairs a numeric Id with its Code text, as held in TaxesPrefs.TaxCodes.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class TaxCode
    {
        public int Id { get; set; }
        public string Code { get; set; }
    }
}
