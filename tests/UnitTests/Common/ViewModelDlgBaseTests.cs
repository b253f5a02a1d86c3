/*
 * Exercises the dialog view model base through a minimal subclass whose OK predicate is a public
 * flag. The tests cover the OK and Cancel commands raising their request events, the command
 * elements built from the captions, and disposal of items registered with AddToDisposer.
 */
using System;
using System.Linq;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Common
{
    public class ViewModelDlgBaseTests
    {
        /// <summary>
        /// Overrides only the OK predicate so a test can switch whether OK may run.
        /// </summary>
        private class Dlg : ViewModelDlgBase
        {
            public bool Allowed = true;
            public override bool OkExecuteEnabled(object arg) { return Allowed; }
        }

        [Fact]
        public void OkAndCancelRaiseTheirRequests()
        {
            var dlg = new Dlg();
            var ok = 0;
            var cancel = 0;
            dlg.RequestOK += (s, e) => { Assert.Same(dlg, s); ok++; };
            dlg.RequestCancel += (s, e) => cancel++;

            dlg.OK.Execute(null);
            Assert.Equal(1, ok);
            // Running OK leaves CancelExecuted false; only Cancel sets it.
            Assert.False(dlg.CancelExecuted);

            dlg.Cancel.Execute(null);
            Assert.Equal(1, cancel);
            Assert.True(dlg.CancelExecuted);
        }

        [Fact]
        public void ButtonsFollowTheTextsAndTheOkPredicate()
        {
            var dlg = new Dlg { OKText = "Save" };
            var changed = dlg.CommandElements.ToList();

            Assert.Equal(new[] { "Save", "Cancel" }, changed.Select(x => x.Caption));
            Assert.True(changed[0].IsDefault && changed[1].IsCancel);
            Assert.Same(dlg.OK, changed[0].Command);
            dlg.Allowed = false;
            Assert.False(dlg.OK.CanExecute(null));
        }

        [Fact]
        public void DisposeReleasesWhatWasAddedAndLaterAdditions()
        {
            var dlg = new Dlg();
            var disposed = 0;
            new Disposer(() => disposed++).AddToDisposer(dlg);

            dlg.Dispose();
            Assert.Equal(1, disposed);
            // Adding after Dispose disposes the new item immediately, so the count rises without a
            // second Dispose call.
            new Disposer(() => disposed++).AddToDisposer(dlg);
            Assert.Equal(2, disposed);
        }

        private class Disposer : IDisposable
        {
            private readonly Action _action;
            public Disposer(Action action) { _action = action; }
            public void Dispose() { _action(); }
        }
    }
}
