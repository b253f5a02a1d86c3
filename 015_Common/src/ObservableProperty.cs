using System;
using System.Reactive.Subjects;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// A value that can be watched: a subscriber gets the current value at once, then each new
    /// one.
    /// </summary>
    public class ObservableProperty<T> : IObservable<T>
    {
        private readonly BehaviorSubject<T> _value = new BehaviorSubject<T>(default(T));

        public T Value
        {
            get { return _value.Value; }
            set { _value.OnNext(value); }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _value.Subscribe(observer);
        }
    }
}
