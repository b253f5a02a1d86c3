/*
 * Drives the wizard base view model through a subclass whose next pages come from a queue and
 * whose back refresh swaps page 2 for a chosen replacement. The tests check that GoNext pushes the
 * current page onto the protected history, that GoBack returns through it via RefreshPrevPage, and
 * that Reset clears the history and asks GetFirstPage again. Each test calls Reset first to set
 * the starting page.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Common
{
    public class WizardTests
    {
        private class Wizard : WizardBaseVm
        {
            public readonly Queue<WizardPage> Next = new Queue<WizardPage>();
            public WizardPage Replacement;
            public WizardPage ShownFirst;

            public Wizard() : base(Dispatcher.CurrentDispatcher) { }
            public int HistoryCount { get { return _history.Count; } }
            protected override WizardPage GetFirstPage(object arg)
            {
                // With no page chosen, returns page 1 for the base to show. Otherwise it shows the
                // page itself and returns null, so the base keeps that page and records no
                // history.
                if (ShownFirst == null)
                    return new WizardPage(1, WizardPageType.Normal);
                SetCurrentPage(ShownFirst);
                return null;
            }
            /// <summary>
            /// An empty queue returns null, which the base treats as staying on the current page,
            /// as the second test shows.
            /// </summary>
            protected override WizardPage ProcessCurrentPage(object arg) { return Next.Count > 0 ? Next.Dequeue() : null; }
            /// <summary>
            /// Only page 2 is replaced when the wizard steps back to it; null for any other page
            /// keeps the page taken from history.
            /// </summary>
            protected override WizardPage RefreshPrevPage(WizardPage prevPage) { return prevPage.PageId == 2 ? Replacement : null; }
        }

        [Fact]
        public void NextKeepsHistoryAndBackReturnsThroughIt()
        {
            var wizard = new Wizard();
            wizard.Reset(null);
            wizard.Next.Enqueue(new WizardPage(2, WizardPageType.Normal));
            wizard.Next.Enqueue(new WizardPage(3, WizardPageType.Normal));

            wizard.GoNext(null);
            wizard.GoNext(null);
            Assert.Equal(3, wizard.CurrentPage.PageId);
            Assert.Equal(2, wizard.HistoryCount);

            wizard.Replacement = new WizardPage(22, WizardPageType.Normal);
            wizard.GoBack(null);
            // History holds pages 1 and 2, and stepping back to 2 yields its replacement, 22.
            Assert.Equal(22, wizard.CurrentPage.PageId);
            wizard.GoBack(null);
            Assert.Equal(1, wizard.CurrentPage.PageId);
            Assert.False(wizard.CanGoBack(null));
        }

        [Fact]
        public void NextThatReturnsNoPageStaysAndResetForgetsHistory()
        {
            var wizard = new Wizard();
            wizard.Reset(null);

            wizard.GoNext(null);
            Assert.Equal(1, wizard.CurrentPage.PageId);
            // Setting a page directly also records the previous one, so going back becomes
            // possible.
            wizard.SetCurrentPage(new WizardPage(5, WizardPageType.Normal));
            Assert.True(wizard.CanGoBack(null));

            wizard.Reset(null);
            Assert.Equal(1, wizard.CurrentPage.PageId);
            Assert.Equal(0, wizard.HistoryCount);
        }

        [Fact]
        public void FirstPageTheWizardShowsItselfStays()
        {
            // As replace store does: its progress page is shown by GetFirstPage, which returns null.
            var progress = new WizardPage(107, WizardPageType.ActionPage);
            var wizard = new Wizard { ShownFirst = progress };
            wizard.Reset(null);
            Assert.Same(progress, wizard.CurrentPage);
            Assert.Equal(0, wizard.HistoryCount);
        }
    }
}
