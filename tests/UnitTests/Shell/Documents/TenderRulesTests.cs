/*
 * Tests two static PaymentVM rules, the parsing of the store's tender list and the check for card
 * track data. It also tests the quick-amount buttons of CashPaymentVM. Cash creates the dialog
 * without its constructor, sets the private _balanceDue and _paidAmount fields by reflection, and
 * then sets PaymentAmount. Press calls the private ExecuteTenderCash with a CashTenderEnum value,
 * the way a button press does.
 */
using System.Reflection;
using System.Runtime.Serialization;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel;
using Xunit;

namespace UnitTests.Shell.Documents
{
    /// <summary>
    /// The tender bar's rules: which tenders the store takes, what counts as card track data, and
    /// the cash dialog's quick-amount buttons.
    /// </summary>
    public class TenderRulesTests
    {
        [Fact]
        public void TheStoresTenderListTurnsOnItsTendersOnly()
        {
            // The comma list of "tk" names becomes an array of flags indexed by TenderInfoType:
            // listed tenders are true and the others false. An empty string gives no true flags.
            var tenders = PaymentVM.ParseAvailableTenders("tkCheck,tkGiftCard,tkDeposit");
            Assert.True(tenders[(int)TenderInfoType.Check] && tenders[(int)TenderInfoType.GiftCard] && tenders[(int)TenderInfoType.Deposit]);
            Assert.False(tenders[(int)TenderInfoType.Cash] || tenders[(int)TenderInfoType.Credit] || tenders[(int)TenderInfoType.Account]);
            Assert.DoesNotContain(true, PaymentVM.ParseAvailableTenders(""));
        }

        /// <summary>
        /// A sentinel alone is not enough: 16 characters starting with ";" are refused, while 19
        /// starting with "%B" pass. Nineteen digits with no sentinel are refused, and so is null.
        /// </summary>
        [Theory]
        [InlineData(";4111111111111111=2512?", true)]
        [InlineData("%B4111111111111111^", true)]
        [InlineData("41111111111111112512?", true)]
        [InlineData(";411111111111111", false)]
        [InlineData("4111111111111111111", false)]
        [InlineData(null, false)]
        public void TrackDataIsALongSwipeWithASentinel(string swipe, bool isTrack)
        {
            Assert.Equal(isTrack, PaymentVM.IsTrackData(swipe));
        }

        // The dialog's constructor needs WPF (its routed-command bridge), so the buttons are pressed on
        // a dialog made without it, holding what is due and what was paid.
        static CashPaymentVM Cash(double balanceDue, double paid, double amount)
        {
            var cash = (CashPaymentVM)FormatterServices.GetUninitializedObject(typeof(CashPaymentVM));
            typeof(CashPaymentVM).GetField("_balanceDue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cash, balanceDue);
            typeof(CashPaymentVM).GetField("_paidAmount", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cash, paid);
            cash.PaymentAmount = amount;
            return cash;
        }

        static void Press(CashPaymentVM cash, CashTenderEnum button)
        {
            typeof(CashPaymentVM).GetMethod("ExecuteTenderCash", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cash, new object[] { button });
        }

        [Fact]
        public void AQuickBillAddsToTheAmountOrReplacesItWhenAllIsSelected()
        {
            // Twenty adds to the current 7.5, giving 27.5. With IsAllSelected set, Five replaces
            // the amount, giving 5.
            var cash = Cash(7.5, 0, 7.5);
            Press(cash, CashTenderEnum.Twenty);
            Assert.Equal(27.5, cash.PaymentAmount);
            cash.IsAllSelected = true;
            Press(cash, CashTenderEnum.Five);
            Assert.Equal(5, cash.PaymentAmount);
        }

        [Fact]
        public void ExactIsWhatWasPaidPlusWhatIsDue()
        {
            // Exact sets the amount to paid plus due, 10 + 5 = 15, whatever amount was there
            // before. With nothing paid it gives 5.
            var cash = Cash(5, 10, 10);
            Press(cash, CashTenderEnum.Exact);
            Assert.Equal(15, cash.PaymentAmount);
            cash = Cash(5, 0, 0);
            Press(cash, CashTenderEnum.Exact);
            Assert.Equal(5, cash.PaymentAmount);
        }

        [Fact]
        public void NextDollarRoundsUpAndClearEmpties()
        {
            // 12.01 rounds up to 13, and pressing again at 13 leaves it at 13, so a whole amount
            // is not raised. Clear sets 0.
            var cash = Cash(12.01, 0, 12.01);
            Press(cash, CashTenderEnum.NextDollar);
            Assert.Equal(13, cash.PaymentAmount);
            Press(cash, CashTenderEnum.NextDollar);
            Assert.Equal(13, cash.PaymentAmount);
            Press(cash, CashTenderEnum.Clear);
            Assert.Equal(0, cash.PaymentAmount);
        }
    }
}
