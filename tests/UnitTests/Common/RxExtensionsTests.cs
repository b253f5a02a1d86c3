/*
 * Checks the project's Rx operators by pushing values through arrays or subjects and collecting
 * what each operator emits. The subject-based tests depend on the order of OnNext calls across two
 * sources. The sampling test uses a HistoricalScheduler, so time moves only when AdvanceBy is
 * called.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Common
{
    public class RxExtensionsTests
    {
        [Fact]
        public void TakeWhileInclusiveEmitsTheFirstFailingItemThenCompletes()
        {
            // Counts predicate calls to show the operator stops asking after the first false: 1
            // and 2 pass, 3 fails but is still emitted, and 4 and 5 are never tested.
            var calls = 0;
            var result = new[] { 1, 2, 3, 4, 5 }.ToObservable()
                .TakeWhileInclusive(x => { calls++; return x < 3; })
                .ToList().Wait();

            Assert.Equal(new[] { 1, 2, 3 }, result);
            Assert.Equal(3, calls);
        }

        [Fact]
        public void StepPairsEachItemWithTheNextValueAfterIt()
        {
            var items = new Subject<string>();
            var states = new Subject<int>();
            var result = new List<string>();
            items.Step(states, (x, s) => x + s).Subscribe(result.Add);

            // Trace: state 0 arrives before any item and yields nothing. "a" waits for the next
            // state, 1, giving "a1". State 2 has no waiting item. "b" pairs with 3.
            states.OnNext(0);
            items.OnNext("a");
            states.OnNext(1);
            states.OnNext(2);
            items.OnNext("b");
            states.OnNext(3);

            Assert.Equal(new[] { "a1", "b3" }, result);
        }

        [Fact]
        public void AndOnPassesItemsOnlyWhileTheGateIsOpen()
        {
            var items = new Subject<int>();
            var gate = new Subject<bool>();
            var result = new List<int>();
            items.AndOn(gate).Subscribe(result.Add);

            // 1 arrives before the gate has any value and is dropped, 2 passes after true, and 3
            // is dropped after false.
            items.OnNext(1);
            gate.OnNext(true);
            items.OnNext(2);
            gate.OnNext(false);
            items.OnNext(3);

            Assert.Equal(new[] { 1, 2 }, result);
        }

        [Fact]
        public void PreviousEmitsTheItemBeforeEachNewOne()
        {
            // Three inputs give two outputs because each value is emitted only once a newer one
            // arrives, so the last value, 7, never goes out, and null passes like any other value.
            var result = new long?[] { 5, null, 7 }.ToObservable().Previous().ToList().Wait();

            Assert.Equal(new long?[] { 5, null }, result);
        }

        [Fact]
        public void DistinctSectionsKeepsTheFirstItemOfEachRunOfKeys()
        {
            var result = new[] { "a1", "a2", "b1", "a3" }.ToObservable()
                .DistinctSections(x => x[0]).ToList().Wait();

            Assert.Equal(new[] { "a1", "b1", "a3" }, result);
        }

        [Fact]
        public void SampleResponsiveLetsTheFirstItemThroughAndTheLatestAtTheEndOfTheInterval()
        {
            var scheduler = new HistoricalScheduler();
            var items = new Subject<int>();
            var result = new List<int>();
            items.SampleResponsive(TimeSpan.FromSeconds(1), scheduler).Subscribe(result.Add);

            // The first item goes out at once. 2 and 3 arrive within the interval and collapse to
            // the latest, 3, which is emitted when the clock reaches one second. After a further
            // quiet interval, 4 passes straight through.
            items.OnNext(1);
            Assert.Equal(new[] { 1 }, result);
            items.OnNext(2);
            items.OnNext(3);
            scheduler.AdvanceBy(TimeSpan.FromSeconds(1));
            Assert.Equal(new[] { 1, 3 }, result);
            scheduler.AdvanceBy(TimeSpan.FromSeconds(1));
            items.OnNext(4);

            Assert.Equal(new[] { 1, 3, 4 }, result);
        }
    }
}
