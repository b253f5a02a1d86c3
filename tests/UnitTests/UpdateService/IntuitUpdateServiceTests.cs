/*
 * Drives the update service through its start and stop handlers and uses reflection to reach the
 * private worker thread. It checks that the thread is alive after start and gone after stop.
 */
using System.Reflection;
using System.Threading;
using Intuit.Spc.Esd.WinClient.Application.UpdateService;
using Xunit;

namespace UnitTests.UpdateService
{
    public class IntuitUpdateServiceTests
    {
        // Calls what the Windows service manager calls.
        private class ServiceManager : IntuitUpdateService
        {
            public void Start() { OnStart(new string[0]); }
            public void Stop() { OnStop(); }
        }

        /// <summary>
        /// Reads a private instance field declared on T; a misspelt name makes GetField return
        /// null, and the GetValue call then throws.
        /// </summary>
        private static object Field<T>(object target, string name)
        {
            return typeof(T).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        [Fact]
        public void StartRunsTheWorkerThreadAndStopEndsIt()
        {
            using (var service = new ServiceManager())
            {
                service.Start();
                // Two reads: the service's worker, then that worker's thread.
                var thread = (Thread)Field<UpdateServiceWorker>(Field<IntuitUpdateService>(service, "mUpdateServiceWorker"), "mWorkerThread");
                Assert.True(thread.IsAlive);

                service.Stop();
                // The check runs right after Stop with no wait, so Stop must finish the thread
                // before returning.
                Assert.False(thread.IsAlive);
            }
        }
    }
}
