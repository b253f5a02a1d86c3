/*
 * Tests DelegatingCommand: CanExecute follows the predicate, CanExecuteChanged is raised by hand,
 * and repeated Execute calls within the given interval are dropped.
 */
using System.Threading;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Common
{
    public class DelegatingCommandTests
    {
        [Fact]
        public void CanExecuteFollowsThePredicateAndDefaultsToTrue()
        {
            var allowed = false;
            // The predicate is called on each CanExecute, so it sees the current value of allowed.
            var command = new DelegatingCommand { CanExecuteRequested = x => allowed };

            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));
            // With no predicate, CanExecute gives true.
            Assert.True(new DelegatingCommand().CanExecute(null));
        }

        [Fact]
        public void CustomTriggerRaisesCanExecuteChangedOnlyByHand()
        {
            var command = new DelegatingCommand(CanExecuteChangeTrigger.Custom);
            var raised = 0;
            command.CanExecuteChanged += (s, e) => raised++;

            // With the Custom trigger, the event fires once for this one call.
            command.RasiseCanExecuteChanged();
            Assert.Equal(1, raised);
        }

        [Fact]
        public void ExecuteWithinTheIntervalIsIgnored()
        {
            var runs = 0;
            // The number 200 is the interval in milliseconds during which a repeated Execute is
            // ignored.
            var command = new DelegatingCommand(200) { ExecuteRequested = x => runs++ };

            command.Execute(null);
            command.Execute(null);
            Assert.Equal(1, runs);

            // 250 ms is past the 200 ms interval, so the next call runs.
            Thread.Sleep(250);
            command.Execute(null);
            Assert.Equal(2, runs);
        }
    }
}
