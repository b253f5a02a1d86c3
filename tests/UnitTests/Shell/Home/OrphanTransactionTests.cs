/*
 * Builds three EftRecordInfo records and checks the text shown for their card type and status
 * codes. A gift card number reads back masked to its last four digits, while the other numbers
 * read back as given.
 */
using QBPOSShell.ViewModel.OrphanTransaction;
using Xunit;

namespace UnitTests.Shell.Home
{
    /// <summary>
    /// The card records under an orphan receipt, as the orphan transactions screen shows them.
    /// </summary>
    public class OrphanTransactionTests
    {
        [Fact]
        public void AGiftCardShowsOnlyItsLastFourDigitsAndEachCardItsKindAndStatus()
        {
            // Type 2 reads "Gift", 0 "Credit" and 1 "Debit". Status 2 reads "Voided", 1
            // "Authorized" and 0 "None".
            var gift = new EftRecordInfo { EftCrdType = 2, EftStatus = 2, EftCardNumber = "6006491234567890" };
            var credit = new EftRecordInfo { EftCrdType = 0, EftStatus = 1, EftCardNumber = "4111111111111111" };
            var debit = new EftRecordInfo { EftCrdType = 1, EftStatus = 0, EftCardNumber = "xxxx2222" };

            Assert.Equal(new[] { "Gift", "Voided", "Credit", "Authorized", "Debit", "None" },
                new[] { gift.EftCrdTypeDesc, gift.EftStatusDesc, credit.EftCrdTypeDesc, credit.EftStatusDesc, debit.EftCrdTypeDesc, debit.EftStatusDesc });
            // The 16-digit gift number reads back as twelve "X" characters and "7890".
            Assert.Equal(new[] { "XXXXXXXXXXXX7890", "4111111111111111", "xxxx2222" },
                new[] { gift.EftCardNumber, credit.EftCardNumber, debit.EftCardNumber });
        }
    }
}
