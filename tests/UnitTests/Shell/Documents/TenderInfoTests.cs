/*
 * Builds TenderInfo lines with no owner and checks what they show. The checks cover the totals
 * label for each tender type, tip-only lines and the amount they add to the total, and which lines
 * can be removed or appear in the total. They also cover the tip text and receiver, the sale type
 * label, the card detail labels and the authorization line. Most tests build their line with the
 * Tender helper; a few use the constructors directly to set TenderInactive or the authorization
 * fields.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel;
using Xunit;

namespace UnitTests.Shell.Documents
{
    /// <summary>
    /// How a tender line reads in the tender list and totals, and which tenders can be removed.
    /// </summary>
    public class TenderInfoTests
    {
        /// <summary>
        /// Passes null as the first constructor argument; the name and number stay null unless
        /// given.
        /// </summary>
        static TenderInfo Tender(TenderInfoType type, double amount, string name = null, string number = null)
        {
            return new TenderInfo(null, type, amount) { TenderName = name, TenderNumber = number };
        }

        /// <summary>
        /// Each row gives a type, a name, a number and the label expected. Cash ignores the name
        /// and number, and a check adds "#" and the number only when there is one. A credit card
        /// reads "name number Credit", cash back leaves out the kind word, and account and deposit
        /// lines have fixed text.
        /// </summary>
        [Theory]
        [InlineData(TenderInfoType.tiCash, "Visa", "1234", "Cash")]
        [InlineData(TenderInfoType.tiCheck, null, "101", "Check #101")]
        [InlineData(TenderInfoType.tiCheck, null, null, "Check")]
        [InlineData(TenderInfoType.tiCreditCard, "Visa", "1234", "Visa 1234 Credit")]
        [InlineData(TenderInfoType.tiCashBack, "Debit", "5678", "Debit 5678")]
        [InlineData(TenderInfoType.tiGiftCert, null, "77", "Gift Certificate #77")]
        [InlineData(TenderInfoType.tiGiftCard, "Gift", "99", "Gift  #99")]
        [InlineData(TenderInfoType.tiOnCredit, null, null, "Account Charge")]
        [InlineData(TenderInfoType.tiDeposit, null, null, "Deposit Used")]
        public void TheTotalsLabelNamesTheTenderByItsType(TenderInfoType type, string name, string number, string label)
        {
            Assert.Equal(label, Tender(type, 10, name, number).TenderTotalsPureLabel);
        }

        [Fact]
        public void ATipOnlyLineIsLabelledAndCountedAsItsTip()
        {
            var tip = Tender(TenderInfoType.tiCash, 10);
            tip.TipOnly = true;
            tip.TipAmount = 2;
            // A tip-only line is labelled with its tender kind and "Tip" and adds its tip (2) to
            // the total, not its amount of 10. The copy constructor keeps the tip-only state. An
            // ordinary 10 cash line adds -10.
            Assert.Equal("Cash Tip", tip.TenderTotalsLabel);
            Assert.Equal(2, tip.TenderAmountAsTotal);
            Assert.Equal("Cash Tip", new TenderInfo(tip).TenderTotalsLabel);
            Assert.Equal(-10, Tender(TenderInfoType.tiCash, 10).TenderAmountAsTotal);
        }

        [Fact]
        public void CashBackAndInactiveTendersCannotBeRemoved()
        {
            Assert.False(Tender(TenderInfoType.tiCashBack, 10).CanRemoveTender);
            Assert.False(new TenderInfo(null, TenderInfoType.tiCash, 10) { TenderInactive = true }.CanRemoveTender);
            Assert.True(Tender(TenderInfoType.tiCash, 10).CanRemoveTender);
        }

        [Fact]
        public void OnlyPositiveGiftAccountAndDepositTendersShowInTheTotal()
        {
            // Cash shows in the total even at -5. A deposit shows at 5 but not at -5, and a gift
            // card at 0 does not show.
            Assert.True(Tender(TenderInfoType.tiCash, -5).ShowInTotal);
            Assert.True(Tender(TenderInfoType.tiDeposit, 5).ShowInTotal);
            Assert.False(Tender(TenderInfoType.tiDeposit, -5).ShowInTotal);
            Assert.False(Tender(TenderInfoType.tiGiftCard, 0).ShowInTotal);
        }

        [Fact]
        public void TheTipShowsOnCardAndAccountTendersOnly()
        {
            var credit = Tender(TenderInfoType.tiCreditCard, 10);
            credit.TipAmount = 1.5;
            var account = Tender(TenderInfoType.tiOnCredit, 10);
            account.TipAmount = 1.5;
            var cash = Tender(TenderInfoType.tiCash, 10);
            cash.TipAmount = 1.5;
            // A credit card tip uses the number format "N" after "Tip", and an account tip uses
            // the currency format "C" after "Tip:", both in the current culture. A cash tip gives
            // no string and an empty tip label.
            Assert.Equal(string.Format("Tip {0:N}", 1.5), credit.TenderTipAmountStr);
            Assert.Equal(string.Format("Tip: {0:C}", 1.5), account.TenderTipAmountStr);
            Assert.Null(cash.TenderTipAmountStr);
            Assert.Equal("", cash.TipLabel);
            Assert.Equal("Tip", credit.TipLabel);
        }

        [Fact]
        public void ACardTipGoesToItsReceiverOnlyOnceAuthorized()
        {
            var credit = Tender(TenderInfoType.tiCreditCard, 10);
            credit.TipAmount = 1;
            credit.TipReceiver = "Ann";
            // On a credit card the receiver reads empty until EftStatus becomes 1, then returns
            // the value set earlier. On a gift card it reads back at once.
            Assert.Equal("", credit.TipReceiver);
            credit.EftStatus = 1;
            Assert.Equal("Ann", credit.TipReceiver);
            var gift = Tender(TenderInfoType.tiGiftCard, 10);
            gift.TipAmount = 1;
            gift.TipReceiver = "Ann";
            Assert.Equal("Ann", gift.TipReceiver);
        }

        [Fact]
        public void TheSaleTypeSaysRedeemOrRechargeForGiftsAndSaleOrRefundOtherwise()
        {
            // A positive gift card reads "Redeem", and an inactive negative gift certificate reads
            // "Recharge Voided". Negative cash reads "Refund", and a positive credit card with a
            // name and number reads "Sale Approved".
            Assert.Equal("Redeem", Tender(TenderInfoType.tiGiftCard, 5).EftSaleTypeLabel);
            Assert.Equal("Recharge Voided", new TenderInfo(null, TenderInfoType.tiGiftCert, -5) { TenderInactive = true }.EftSaleTypeLabel);
            Assert.Equal("Refund", Tender(TenderInfoType.tiCash, -5).EftSaleTypeLabel);
            Assert.Equal("Sale Approved", Tender(TenderInfoType.tiCreditCard, 5, "Visa", "1234").EftSaleTypeLabel);
        }

        [Fact]
        public void CardDetailsShowForCardTendersWithANumber()
        {
            var credit = Tender(TenderInfoType.tiCreditCard, 5, "Visa", "4111111111111111");
            credit.EftExpMonth = 4;
            credit.EftExpYear = 27;
            // TenderNumberLast4 returns the last four characters of a long number but a shorter
            // number whole, as "12" shows. The expiry label has no padding ("4/27"). The status
            // label is empty until EftStatus is set to 2, when it reads "Voided"; a cash line has
            // an empty method label.
            Assert.Equal("1111", credit.TenderNumberLast4());
            Assert.Equal("Manual", credit.EftMethodLabel);
            Assert.Equal("Exp.Date 4/27", credit.EftExpDateLabel);
            Assert.Equal("", credit.EftStatusLabel);
            credit.EftStatus = 2;
            Assert.Equal("Voided", credit.EftStatusLabel);
            Assert.Equal("", Tender(TenderInfoType.tiCash, 5, null, "12").EftMethodLabel);
            Assert.Equal("12", Tender(TenderInfoType.tiCash, 5, null, "12").TenderNumberLast4());
        }

        [Fact]
        public void TheAuthorizationLineJoinsCodeAndReference()
        {
            // The authorization code and reference are joined by three spaces; without a code only
            // the "Ref:" part is shown.
            Assert.Equal("Auth: A1   Ref: R2", new TenderInfo { EftAuth = "A1", EftRef = "R2" }.AuthInfo);
            Assert.Equal("Ref: R2", new TenderInfo { EftRef = "R2" }.AuthInfo);
        }
    }
}
