namespace QBPOSShell.ViewModel.Sale
{
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.BusinessLogic;
    using QBPOSShell.Presentation;    
    using System.Linq.Expressions;
    using System.Windows.Controls;

    public static class PaymentsFunctions
    {
        /// <summary>
        /// Check if the code is skippable authorization code
        /// </summary>
        /// <param name="eftAuth">auth code</param>
        /// <returns>true if check is skippable authorization</returns>
        public static bool IsSkippableAuth(this string eftAuth) 
        {
            // Only the exact one-character string "*" counts; null, empty or padded values such as
            // " *" return false.
            return (eftAuth == "*");
        }
    }
}
