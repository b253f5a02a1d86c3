using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using Intuit.LORVIVIO.WebStorage;
using QBPOSShell.CloudSync;
using QBPOSShell.CloudSync.Authentication;
using QBPOSShell.Lookup;
using QBPOSShell.Presentation.View;
using QBPOSShell.Properties;
using QBPOSShell.ViewModel;
using QBPOSShell.ViewModel.Basket;
using QBPOSShell.ViewModel.Shared;
using ZenvoVel.Logging;
using ZenvoVel.Logging.Logs;

namespace QBPOSShell
{
    /// <summary>
    /// Builds the shell: the log, the container, the splash and the main window, then connects to
    /// the engine. Runs inside Application.Run, so it starts no dispatcher loop of its own.
    /// </summary>
    public class Bootstrapper
    {
        /// <summary>
        /// The workstation's data folder (shared by every login), created when missing; ends with a
        /// separator.
        /// </summary>
        public static string DataFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intuit", "QBPOSShell");
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        public void Run()
        {
            var log = new LogMultiplexor();
            log.RegisterLog(new TimedRollingFileLog(DataFolder() + "QBPOSShell", TimedRollingSchedule.Daily, TimedRollingTimeBasis.Local));
            Logger.Log = log;

            var shell = new Shell();
            var builder = new ContainerBuilder();
            builder.RegisterModule<POSServiceModule>();
            builder.RegisterInstance(shell).As<Window>().As<IShellProxy>();
            builder.RegisterType<ShellVM>().SingleInstance();
            builder.RegisterType<ProgressBar>().As<IProgressBar>().SingleInstance();
            // The realm flow points it at the settings' environment and hosts, before anything (the batch
            // close hour, the engine's web environment, the cloud clients) reads them.
            builder.RegisterType<POSRest>().SingleInstance().OnActivated(e => e.Context.Resolve<RealmFlow>());
            builder.RegisterType<MASProcessor>();
            builder.RegisterType<IPDController>().SingleInstance();
            builder.RegisterInstance(new AnalyticsLogger { EnableAnalyticsLogging = Settings.Default.AnalyticsLogging }).As<IAnalyticsLogger>();
            // Cloud sync, payments and e-commerce.
            builder.RegisterType<RealmFlow>().SingleInstance();
            builder.RegisterType<SessionFlow>().SingleInstance();
            builder.RegisterType<CredentialsFlow>().SingleInstance();
            builder.RegisterType<ActivationFlow>().SingleInstance();
            builder.RegisterType<AuthenticationFlow>().SingleInstance();
            builder.RegisterType<GPSynchronizer>().SingleInstance();
            builder.RegisterType<MTLProcessor>().SingleInstance();
            builder.RegisterType<DocServiceAPI>().SingleInstance();
            builder.RegisterType<DataExchangerAPI>().SingleInstance();
            builder.RegisterType<QuickBaseAPI>().SingleInstance();
            builder.RegisterType<EcommerceAuthentication>().SingleInstance();
            builder.RegisterType<CloudSyncWidgetVM>().SingleInstance();
            builder.RegisterType<PaymentsWidgetVM>().SingleInstance();
            // Lists
            builder.RegisterType<CustomerLookup>().SingleInstance();
            builder.RegisterType<InventoryLookup>().SingleInstance();
            builder.RegisterType<VendorLookup>().SingleInstance();
            builder.RegisterType<DepartmentLookup>().SingleInstance();
            builder.RegisterType<BasketManager>().SingleInstance();
            builder.RegisterType<BasketEditVM>();
            // Home page and menus: the update service's client, by the service's name.
            builder.RegisterInstance(new EsdHelper(new Intuit.Spc.Esd.WinClient.Application.UpdateService.IntuitUpdateService().ServiceName));
            var container = builder.Build();
            ComponentContextProvider.Context = container;
            LookupInitializer.InitializeLookups(container);

            var service = container.Resolve<POSService>();
            service.analyticsLogger = container.Resolve<IAnalyticsLogger>();
            // Its constructor watches the engine's connection, on which the hourly e-commerce check starts.
            container.Resolve<EcommerceAuthentication>();
            // Its constructor follows the payments connection (PaymentsMessage, the preferences at logon).
            container.Resolve<PaymentsWidgetVM>();
            var shellVM = container.Resolve<ShellVM>();
            // A decorator waits for the next view model of its type that an overlay shows, or a dialog holds.
            container.Resolve<Jinxer>().Decorators
                .SelectMany(decorator => OverlayManager.WhenShown
                    .Where(vm => decorator.Item2.IsInstanceOfType(vm))
                    .Take(1)
                    .Select(vm => Tuple.Create(decorator.Item1, vm)))
                .Subscribe(d => d.Item1(d.Item2));

            // Setup interview: the screen of the engine's setup state (the "setup" command).
            shellVM.RegisterStateScreen(@"QBPOS\Setup", () => shellVM.CreateSetupInterview(@"QBPOS\Setup"));
            // Documents: the receipt of the engine's sale state and the voucher of its voucher state, the
            // same one while the engine stays in the state.
            shellVM.RegisterStateScreen(SaleVM.SaleREPLState, () => shellVM.Overlay.ViewModel as SaleVM ?? new SaleVM(container));
            shellVM.RegisterStateScreen(VoucherVM.VoucherREPLState, () => shellVM.Overlay.ViewModel as VoucherVM ?? new VoucherVM(container));

            var splash = new Splash();
            splash.Show();
            shell.DataContext = shellVM;
            Application.Current.MainWindow = shell;
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            shell.Show();

            container.Resolve<POSServiceAppHandler>().ApplicationSplash = splash;
            container.Resolve<AddonLoader>().LoadAddons();
            service.AttachCallbacks();
        }
    }
}
