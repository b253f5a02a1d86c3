/*
 * Drives a minimal WizardBaseVm subclass whose first page is a normal page and whose processing
 * always returns a finish page. The test checks that Next on a finish page ends the wizard through
 * CancelWizard instead of processing the page again. Counters on the subclass record how often
 * processing and cancelling ran, and the base's page history is read to show that it ends up
 * empty.
 */
using System.Windows.Threading;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Shell.ConnectionWizard
{
    /// <summary>
    /// The connection wizard's page flow (015's WizardBaseVm) on its Finish pages ("Connected
    /// Successfully", the backup done page).
    /// </summary>
    public class WizardFinishTests
    {
        private class Wizard : WizardBaseVm
        {
            /// <summary>
            /// Incremented by ProcessCurrentPage; Ended is incremented by CancelWizard before it
            /// calls the base.
            /// </summary>
            public int Processed;
            public int Ended;

            /// <summary>
            /// The base needs a dispatcher, so the test thread's own dispatcher is passed.
            /// </summary>
            public Wizard() : base(Dispatcher.CurrentDispatcher) { }
            /// <summary>
            /// Exposes the base's protected page history so the test can check it after the wizard
            /// ends.
            /// </summary>
            public int HistoryCount { get { return _history.Count; } }
            protected override WizardPage GetFirstPage(object arg) { return new WizardPage(1, WizardPageType.Normal); }
            protected override WizardPage ProcessCurrentPage(object arg) { Processed++; return new WizardPage(1000, WizardPageType.Finish); }
            public override void CancelWizard(object obj) { Ended++; base.CancelWizard(obj); }
        }

        [Fact]
        public void NextOnAFinishPageEndsTheWizard()
        {
            var wizard = new Wizard();
            // Reset starts the wizard before the first GoNext, which processes page 1 and moves to
            // the finish page.
            wizard.Reset(null);
            wizard.GoNext(null);
            Assert.Equal(WizardPageType.Finish, wizard.CurrentPage.PageType);
            Assert.Equal(0, wizard.Ended);

            // The second Next ends the wizard without processing again: Ended becomes 1, Processed
            // stays 1 and the history is empty.
            wizard.GoNext(null);
            Assert.Equal(1, wizard.Ended);
            Assert.Equal(1, wizard.Processed);
            Assert.Equal(0, wizard.HistoryCount);
        }
    }
}
