using System;
using System.Windows.Threading;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Runs an action on the dispatcher once Timeout milliseconds pass without a Ping: each Ping
    /// starts the wait again (type-ahead searches wait for the typing to stop).
    /// </summary>
    public class TimeoutAction
    {
        readonly DispatcherTimer _timer = new DispatcherTimer();

        public TimeoutAction(Action action)
        {
            _timer.Tick += (s, e) => { _timer.Stop(); action(); };
        }

        public int Timeout
        {
            get { return (int)_timer.Interval.TotalMilliseconds; }
            set { _timer.Interval = TimeSpan.FromMilliseconds(value); }
        }

        public void Ping()
        {
            _timer.Stop();
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }
    }
}
