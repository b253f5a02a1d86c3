/*
 * Kind of credit dialog: no merchant service, or one EFT entry method.
 */
namespace QBPOSShell.ViewModel.Sale
{
    public enum CreditDlgType
    {
        NoMerchantService,
        EFTPinPad,
        EFTManual,
        EFTSwipe,
        EFTVoice 
    }
}
