/*
 * Broadcasts decorator actions, each paired with the type it targets, to every current subscriber
 * of Decorators; subscribers see only pairs published after they subscribe.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class Jinxer
    {
        private readonly Subject<Tuple<Action<object>, Type>> _decorators = new Subject<Tuple<Action<object>, Type>>();

        public IObservable<Tuple<Action<object>, Type>> Decorators
        {
            get { return _decorators; }
        }

        private void Jinx(Action<object> decorate, Type type)
        {
            _decorators.OnNext(Tuple.Create(decorate, type));
        }

        public void JinxVM<T>(Action<T> decorate)
        {
            // The wrapper casts its argument to T, so invoking it with any other type throws.
            Action<object> decorator = o => decorate((T)o);

            Jinx(decorator, typeof(T));
        }
    }
}
