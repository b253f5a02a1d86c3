using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Xml.Linq;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Rx operators, and the small value and XML extensions that go with them.
    /// </summary>
    public static class RxExtensions
    {
        /// <summary>
        /// Like TakeWhile, but the first item that fails the predicate is passed on too before
        /// the sequence completes. The predicate runs once per item.
        /// </summary>
        public static IObservable<T> TakeWhileInclusive<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Observable.Create<T>(o => source.Subscribe(x =>
            {
                bool goOn;
                try
                {
                    goOn = predicate(x);
                }
                catch (Exception e)
                {
                    o.OnError(e);
                    return;
                }
                o.OnNext(x);
                if (!goOn)
                    o.OnCompleted();
            }, o.OnError, o.OnCompleted));
        }

        /// <summary>
        /// SelectMany with at most maxConcurrent inner sequences running at once.
        /// </summary>
        public static IObservable<R> SelectSoMany<T, R>(this IObservable<T> source, Func<T, IObservable<R>> selector, int maxConcurrent)
        {
            return source.Select(x => Observable.Defer(() => selector(x))).Merge(maxConcurrent);
        }

        /// <summary>
        /// A sample that answers at once: an item after a quiet interval goes through straight
        /// away; items within the interval after it are held, and the latest of them is emitted
        /// when the interval ends (which starts a new one). On completion a held item is emitted
        /// first.
        /// </summary>
        public static IObservable<T> SampleResponsive<T>(this IObservable<T> source, TimeSpan interval, IScheduler scheduler = null)
        {
            scheduler = scheduler ?? Scheduler.Default;
            return Observable.Create<T>(o =>
            {
                var gate = new object();
                var timer = new SerialDisposable();
                var quiet = true;
                var hasHeld = false;
                var held = default(T);
                Action startInterval = null;
                startInterval = () => timer.Disposable = scheduler.Schedule(interval, () =>
                {
                    lock (gate)
                    {
                        if (!hasHeld)
                        {
                            quiet = true;
                            return;
                        }
                        hasHeld = false;
                        o.OnNext(held);
                        startInterval();
                    }
                });
                var subscription = source.Subscribe(x =>
                {
                    lock (gate)
                    {
                        if (!quiet)
                        {
                            held = x;
                            hasHeld = true;
                            return;
                        }
                        quiet = false;
                        o.OnNext(x);
                        startInterval();
                    }
                }, e =>
                {
                    lock (gate)
                        o.OnError(e);
                }, () =>
                {
                    lock (gate)
                    {
                        if (hasHeld)
                            o.OnNext(held);
                        o.OnCompleted();
                    }
                });
                return new CompositeDisposable(subscription, timer);
            });
        }

        /// <summary>
        /// Pairs each item with the first value of next that comes after it.
        /// </summary>
        public static IObservable<R> Step<T, U, R>(this IObservable<T> source, IObservable<U> next, Func<T, U, R> selector)
        {
            return source.SelectMany(x => next.Take(1).Select(u => selector(x, u)));
        }

        /// <summary>
        /// Passes items on while the gate's latest value is true. When the gate opens, the latest
        /// item that came before is passed on at once.
        /// </summary>
        public static IObservable<T> AndOn<T>(this IObservable<T> source, IObservable<bool> gate)
        {
            return source.CombineLatest(gate.DistinctUntilChanged(), Tuple.Create)
                .Where(x => x.Item2)
                .Select(x => x.Item1);
        }

        /// <summary>
        /// Runs the action for each item, one after another: an item that arrives while an action
        /// runs waits for it to finish. Each finished action gives one Unit.
        /// </summary>
        public static IObservable<Unit> ActionSequencer<T>(this IObservable<T> source, Action<T> action)
        {
            return source.Select(x => Observable.Defer(() =>
            {
                action(x);
                return Observable.Return(Unit.Default);
            })).Concat();
        }

        /// <summary>
        /// On each item, emits the item before it; the first item gives nothing.
        /// </summary>
        public static IObservable<T> Previous<T>(this IObservable<T> source)
        {
            return source.Buffer(2, 1).Where(x => x.Count == 2).Select(x => x[0]);
        }

        /// <summary>
        /// Emits the first item of each run of items with the same key.
        /// </summary>
        public static IObservable<T> DistinctSections<T, K>(this IObservable<T> source, Func<T, K> keySelector)
        {
            return source.DistinctUntilChanged(keySelector);
        }

        /// <summary>
        /// Marks each command as handled and passes it on.
        /// </summary>
        public static IObservable<ExecutedRoutedEventArgs> MarkHandled(this IObservable<ExecutedRoutedEventArgs> source)
        {
            return source.Do(x => x.Handled = true);
        }

        /// <summary>
        /// Adds an "s" unless the count is one.
        /// </summary>
        public static string Pluralize(this string word, int count)
        {
            return count == 1 ? word : word + "s";
        }

        public static TimeSpan Minutes(this int minutes)
        {
            return TimeSpan.FromMinutes(minutes);
        }

        /// <summary>
        /// Null for 0, so the element is left out when added.
        /// </summary>
        public static XElement NonZeroToXml(this long value, XName name)
        {
            return value == 0 ? null : new XElement(name, value);
        }

        /// <summary>
        /// Null when there is no value, so the element is left out when added.
        /// </summary>
        public static XElement NullableToXml(this double? value, XName name)
        {
            return value.HasValue ? new XElement(name, value.Value) : null;
        }

        /// <summary>
        /// Runs the action on the element and returns it, for building XML in one expression.
        /// </summary>
        public static XElement With(this XElement element, Action<XElement> action)
        {
            action(element);
            return element;
        }
    }
}
