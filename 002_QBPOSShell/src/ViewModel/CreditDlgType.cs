/*
 * Names each credit dialog kind: no merchant service, or one of several EFT card entry modes.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ViewModel;
using QBPOSShell.Presentation;
using System.Reactive.Linq;
using System.Reactive.Concurrency;

namespace QBPOSShell.ViewModel
{
    public enum CreditDlgType
    {
        /// <summary>
        /// Zero, so an unset CreditDlgType value means no merchant service.
        /// </summary>
        NoMerchantService = 0,

        EFTPinPad = 1,

        EFTManual = 2,

        EFTSwipe = 3,

        EFTVoice = 4,
    };
}
