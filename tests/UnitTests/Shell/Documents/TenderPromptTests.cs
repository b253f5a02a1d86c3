/*
 * Checks the answers that the credit, debit, zero-price, e-mail receipt and sale-field prompts
 * build for the engine. The prompts are created without running their constructors, and the tests
 * then set properties or call methods such as CardNumberToSend and Parameters. Made creates the
 * object and writes the named private fields from name/value pairs, using Field to find each
 * field. Field searches the type and each of its base types in turn.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel;
using QBPOSShell.ViewModel.Sale;
using Xunit;

namespace UnitTests.Shell.Documents
{
    /// <summary>
    /// What the card tender dialogs and the sale prompts answer the engine: the card number and voice
    /// authorization by entry mode, the card's expiry, the debit total with cash back, the zero price,
    /// the e-mail address check and the edited sale field.
    /// </summary>
    public class TenderPromptTests
    {
        // The dialogs' constructors need the engine (and WPF's timers), so their rules run on dialogs
        // made without them, holding the values the user entered.
        static T Made<T>(params object[] fieldsAndValues)
        {
            // GetUninitializedObject runs neither the constructor nor field initializers, so every
            // field starts at its default. Arguments must come in name, value pairs: an unpaired
            // last name makes fieldsAndValues[i + 1] throw.
            var vm = (T)FormatterServices.GetUninitializedObject(typeof(T));
            for (var i = 0; i < fieldsAndValues.Length; i += 2)
                Field(typeof(T), (string)fieldsAndValues[i]).SetValue(vm, fieldsAndValues[i + 1]);
            return vm;
        }

        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                // GetField on a derived type does not return private fields declared by a base
                // class, so each level of the hierarchy is searched on its own.
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            // Reached only when no type in the chain declares the field, so a renamed field fails
            // with its name.
            throw new MissingFieldException(name);
        }

        [Fact]
        public void AKeptSwipeIsSentAsSwipedOnlyInManualEntryAndTheVoiceNumberOnlyInVoiceMode()
        {
            // In manual entry a kept swipe is sent as "SWIPE" plus the card number, and the voice
            // authorization reads empty. In voice mode the plain number and the authorization
            // number go out. Once the swipe is cleared, manual entry sends the plain number.
            var credit = Made<CreditPaymentVM>("_creditDlgView", CreditDlgType.EFTManual, "_cardNumber", "4111111111111111", "_cardSwipe", ";4111111111111111=2512?", "_cardAuthNumber", "0042");
            Assert.Equal("SWIPE4111111111111111", credit.CardNumberToSend());
            Assert.Equal("", credit.CardAuthNumber);
            Field(typeof(CreditPaymentVM), "_creditDlgView").SetValue(credit, CreditDlgType.EFTVoice);
            Assert.Equal("4111111111111111", credit.CardNumberToSend());
            Assert.Equal("0042", credit.CardAuthNumber);
            Field(typeof(CreditPaymentVM), "_cardSwipe").SetValue(credit, "");
            Field(typeof(CreditPaymentVM), "_creditDlgView").SetValue(credit, CreditDlgType.EFTManual);
            Assert.Equal("4111111111111111", credit.CardNumberToSend());
        }

        [Fact]
        public void TheExpiryMonthIsPaddedAndATwoDigitYearTakesTheCurrentCentury()
        {
            var credit = Made<CreditPaymentVM>();
            // Month "3" reads back "03". Year "7" becomes the current year's first two digits plus
            // "07", so with a year starting "20" it gives "2007", and the five-digit "20301" is
            // cut to "2030".
            credit.CardExpMonth = "3";
            credit.CardExpYear = "7";
            Assert.Equal("03", credit.CardExpMonth);
            Assert.Equal(DateTime.Now.Year.ToString().Substring(0, 2) + "07", credit.CardExpFullYear);
            credit.CardExpYear = "20301";
            Assert.Equal("2030", credit.CardExpFullYear);
        }

        [Fact]
        public void DebitCashBackCountsOnlyWhenOfferedAndIsFlaggedOverTheLimit()
        {
            var debit = Made<DebitPaymentVM>();
            // The 40 of cash back is left out of the total (20) until CashBackVisible is set, and
            // then the total is 20 + 40 = 60. The over-limit flag turns on only after MaxCashBack
            // (30) is set through reflection and exceeded.
            debit.PaymentAmount = 20;
            debit.CashBackAmount = 40;
            Assert.Equal(20, debit.TotalPayment);
            Assert.False(debit.CashBackMaxErrorVisible);
            debit.CashBackVisible = true;
            typeof(DebitPaymentVM).GetProperty("MaxCashBack").SetValue(debit, 30.0);
            Assert.Equal(60, debit.TotalPayment);
            Assert.True(debit.CashBackMaxErrorVisible);
        }

        [Fact]
        public void TheZeroPricePromptSendsZeroForBadTextAndTheUpdateAnswerOnlyWhenAsked()
        {
            var prompt = Made<SaleItemZeroPriceVM>();
            // Unparsable price text sends "0", and DontAskAgain sends "Y" under "notShow(Y,N)".
            // The "Update(Y,N)" pair is added last, and only once ShowUpdateInvnPrice is on. The
            // expected "12.5" comes from ToString, so it follows the current culture.
            prompt.NewPriceAsText = "abc";
            prompt.DontAskAgain = true;
            Assert.Equal(new[] { Tuple.Create("new price", "0"), Tuple.Create("notShow(Y,N)", "Y") }, prompt.Parameters().ToArray());
            prompt.NewPriceAsText = "12.5";
            prompt.ShowUpdateInvnPrice = true;
            prompt.UpdateInventory = true;
            Assert.Equal(Tuple.Create("Update(Y,N)", "Y"), prompt.Parameters().Last());
            Assert.Equal(12.5.ToString(), prompt.Parameters().First().Item2);
        }

        [Fact]
        public void ATypedEmailAddressIsCheckedBeforeTheReceiptIsSentAndGoesTrimmed()
        {
            var prompt = Made<EMailReceiptVM>();
            // Showing the e-mail field turns on the address check for the choice whose Result is
            // "1". An invalid address makes that choice need evaluation and sets the message. A
            // padded valid address passes, and Parameters sends it trimmed, followed by the
            // action.
            typeof(EMailReceiptVM).GetProperty("ShowEmailField").SetValue(prompt, true);
            var yes = prompt.Choices().First(c => c.Result == "1");
            prompt.Email = "ann@shop";
            Assert.True(prompt.IsChoiceEvaluationRequired(yes));
            Assert.Equal("Please enter a valid email address", prompt.EmailConfirmationVisible);
            prompt.Email = " ann@shop.example.com ";
            prompt.Result = "1";
            Assert.False(prompt.IsChoiceEvaluationRequired(yes));
            Assert.Equal(new[] { Tuple.Create("EMail", "ann@shop.example.com"), Tuple.Create("Action", "1") }, prompt.Parameters().ToArray());
        }

        [Fact]
        public void TheSaleFieldPromptAnswersUnderItsFieldNameAndSendsTheDateSortable()
        {
            // The prompt's class is internal, and Mono aborts checking the shell's friend assemblies
            // (their attributes name WPF), so it is reached through reflection and its public base.
            var type = typeof(SaleEditSingleFieldsType).Assembly.GetType("QBPOSShell.ViewModel.Sale.SaleEditFieldsVM");
            // Created without its constructor. Parameters gives one pair named after
            // FieldTypeForEdit: a date goes out in the sortable "s" format and comments go out as
            // typed.
            var prompt = (InputVM)FormatterServices.GetUninitializedObject(type);
            type.GetProperty("FieldTypeForEdit").SetValue(prompt, SaleEditSingleFieldsType.DocDate);
            type.GetProperty("DocDateValue").SetValue(prompt, new DateTime(2024, 3, 9, 14, 5, 0));
            Assert.Equal(Tuple.Create("DocDate", "2024-03-09T14:05:00"), prompt.Parameters().Single());
            type.GetProperty("FieldTypeForEdit").SetValue(prompt, SaleEditSingleFieldsType.Comments);
            type.GetProperty("CommentsValue").SetValue(prompt, "Gift wrap");
            Assert.Equal(Tuple.Create("Comments", "Gift wrap"), prompt.Parameters().Single());
        }
    }
}
