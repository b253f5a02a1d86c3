/*
 * Arms a download timer that fires once per call. ScheduleDownload waits the normal frequency
 * without forcing; ScheduleDownloadNow waits the retry frequency with the forced flag set. Both
 * read their minutes from FileParser, so ParseFile must have run first. When the timer fires it is
 * stopped and disposed, then a download runs and the downloader's callback is raised.
 */
using System;
using Intuit.LORVIVIO.DynamicConfigEngine.Utils.Downloader;
using Newtonsoft.Json;

namespace Intuit.LORVIVIO.DynamicConfigEngine
{
    class Scheduler
    {
        private static readonly Lazy<Scheduler> _lazyInstance = new Lazy<Scheduler>(() => new Scheduler(), true);
        public static Scheduler Instance { get { return _lazyInstance.Value; } }

        /// <summary>
        /// Only one reference is kept. Each StartDownloadScheduler call replaces it without
        /// stopping a timer that is already running.
        /// </summary>
        System.Timers.Timer _timer;

        public void ScheduleDownload()
        {
            FileDownload.Instance.IsScheduledDownloadForced = false;
            StartDownloadScheduler(FileParser.Instance.Frequency);
        }

        public void ScheduleDownloadNow()
        {
            int frequency = FileParser.Instance.RetryFrequency;
            FileDownload.Instance.IsScheduledDownloadForced = true;
            StartDownloadScheduler(frequency);
        }

        public void StartDownloadScheduler(int frequecyMin)
        {
            try
            {
                _timer = new System.Timers.Timer();
                // Example: 1440 minutes gives 86,400,000 ms. Zero or negative minutes make the
                // Interval setter throw, and that exception is rethrown.
                _timer.Interval = (TimeSpan.FromMinutes((double)frequecyMin)).TotalMilliseconds;
                _timer.AutoReset = true;
                _timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
                _timer.Start();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // AutoReset is true, but the timer is stopped and disposed here first, so each
                // schedule fires only once until a schedule method is called again.
                _timer.Stop();
                _timer.Dispose();
                FileDownload.Instance.DownloadFile();
                FileDownload.Instance.OnCallback();
            }
            catch (Exception ex)
            {
                // Errors are only traced and nothing is rethrown from the timer callback.
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

    }
}
