/*
 * The explicit values 0 to 5 keep each member's number fixed even if the members are reordered.
 */
namespace QBPOSShell.ViewModel
{
    public enum SaleEditSingleFieldsType
    { 
        PromoCode=0,
        Comments=1,
        TaxArea=2,
        PrcLvlFormOnly=3,
        Store=4,
        DocDate=5
    }
}
