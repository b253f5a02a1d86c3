using System;
using System.Reactive.Subjects;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// A process-wide message bus. A message goes to the subscribers of its own type. One message
    /// per type can also be held for the next screen, which retrieves it once.
    /// </summary>
    public static class Messenger
    {
        private static class Channel<T>
        {
            public static readonly Subject<T> Messages = new Subject<T>();
            public static readonly object Gate = new object();
            public static T Held;
        }

        public static void SendMessage<T>(T msg)
        {
            Channel<T>.Messages.OnNext(msg);
        }

        public static IObservable<T> WhenMessage<T>()
        {
            return Channel<T>.Messages;
        }

        /// <summary>
        /// Replaces any message of this type held before.
        /// </summary>
        public static void HoldMessage<T>(T msg)
        {
            lock (Channel<T>.Gate)
                Channel<T>.Held = msg;
        }

        /// <summary>
        /// Returns the held message of this type and lets it go, or null when none is held.
        /// </summary>
        public static T RetrieveMessage<T>() where T : class
        {
            lock (Channel<T>.Gate)
            {
                var msg = Channel<T>.Held;
                Channel<T>.Held = null;
                return msg;
            }
        }
    }
}
