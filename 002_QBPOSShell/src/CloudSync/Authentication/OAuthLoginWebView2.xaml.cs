/*
 * Runs an OAuth2 sign-in inside a WebView2 browser hosted in a WPF user control and raises
 * LoginDone once the redirect produces a successful sign-in. The constructor fixes a data folder
 * under the temp directory; the Loaded handler builds the WebView2 environment on that folder,
 * clears cookies, asks POSRest for the login URL and navigates to it. NavigationStarting catches
 * the native redirect URI and a few recovery and signup links, handing them to POSRest or the
 * system shell and cancelling them in the browser. DOMContentLoaded ends the loading state,
 * ProcessFailed shows a generic error, and unloading ends the browser process and deletes the data
 * folder. Each outcome is reported to IAnalyticsLogger under appcontext Webview2BrowserLogin.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using ZenvoVel.Logging;
using Microsoft.Web.WebView2.Core;
using QBPOSShell.Properties;
using QBPOSShell.Util;
using QBPOSShell.ViewModel;

namespace QBPOSShell.CloudSync.Authentication
{
    /// <summary>
    /// Interaction logic for OAuthLoginWebView2.xaml
    /// </summary>
    [ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public partial class OAuthLoginWebView2 : UserControl
    {
        private readonly Logger _logger;
        public delegate void LoginDoneEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised only from NavigationStarting, after SignInWithWebAuthorizationResponse returns
        /// true; the sender is this control and the event args are null.
        /// </summary>
        public event LoginDoneEventHandler LoginDone;

        /// <summary>
        /// Every failure path shows this text through ShowMessage, and a rejected redirect also
        /// sends it as the analytics Error value.
        /// </summary>
        readonly string GenericErrorMessage = "Network error during login. Please try again later.";
        /// <summary>
        /// Set by InitializeBrowser in the constructor, used as the WebView2 user data folder in
        /// Loaded and deleted in CloseBrowser, so all three must see the same path.
        /// </summary>
        private string userDataFolder = ""; // Make this unique if you have multiple WebView controls in the same app
        /// <summary>
        /// Read once by reflection in Loaded, then passed to GetOAuth2LoginUrl and checked in
        /// DOMContentLoaded; it stays false when the DataContext has no IsUserIdReadonly property.
        /// </summary>
        private bool _isUserIdReadonly;
        private readonly ShellVM _shellVM;

        public OAuthLoginWebView2()
        {
            InitializeComponent();
            // Must run before Loaded fires so that userDataFolder is filled in when the WebView2
            // environment is created.
            InitializeBrowser();
            _logger = new Logger(this.GetType());
            Loaded += OAuthLogin_Loaded;
            _shellVM = ComponentContextProvider.Context.Resolve<ShellVM>();
        }
        ~OAuthLoginWebView2()
        {
        }
        /// <summary>
        /// Being async void, it lets nothing escape: every exception ends in one of the catch
        /// blocks, is logged and is sent to analytics. The order matters: the environment and
        /// CoreWebView2 must exist before the settings, cookies and event handlers are touched.
        /// </summary>
        private async void OAuthLogin_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts with no extra browser arguments, language or target version, and with
                // single sign-on through the OS account turned off.
                CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions(null, null, null, false);
                if (QBPOSShell.Properties.Settings.Default.WebEnvironment == WebEnvironment.Production)
                {
                    // Only the Production environment makes the browser detect proxy settings
                    // automatically.
                    options.AdditionalBrowserArguments = "--proxy-auto-detect";
                }                
                _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded CreateAsync start");
                // A null browser folder makes WebView2 use the installed runtime, with its profile
                // kept in userDataFolder.
                var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
                _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded CreateAsync end");
                _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded EnsureCoreWebView2Async start");
                // CoreWebView2 stays null until this completes, so every later use of it depends
                // on this await.
                await LoginWebBrowser.EnsureCoreWebView2Async(env);
                _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded EnsureCoreWebView2Async end");

                LoginWebBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                LoginWebBrowser.CoreWebView2.Settings.AreDevToolsEnabled = false;

                //Clear cookies
                _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded clearBrowserCookies start");
                // Clears every cookie in this profile through the DevTools protocol, so an earlier
                // session does not carry over into the sign-in page; "{}" is the empty parameter
                // object.
                await LoginWebBrowser.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCookies", "{}");
                _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded clearBrowserCookies end");

                // Reflection lets any DataContext type supply the flag. The value's text is
                // parsed, so "True" gives true and any other text gives false. A null DataContext
                // or a null property value throws here and lands in the outer catch.
                var isUserIdReadonlyProperty = DataContext.GetType().GetProperty("IsUserIdReadonly");
                if (isUserIdReadonlyProperty != null)
                {
                    bool.TryParse(isUserIdReadonlyProperty.GetValue(DataContext, null).ToString(), out _isUserIdReadonly);
                }
            
                var posRest = ComponentContextProvider.Context.Resolve<POSRest>();
                KeyValueStorage kvStorage = ComponentContextProvider.Context.Resolve<KeyValueStorage>();
                // Hides the browser behind the status text until DOMContentLoaded calls
                // ShowInProgress(false).
                ShowInProgress(true, "Loading...");

                // POSRest's current value is kept when reading the setting throws; otherwise the
                // setting wins, so a setting of 3600 is written back as 3600.
                int seconds = posRest.OAuthTokensExpiration; // default value
                try
                {
                    seconds = QBPOSShell.Properties.Settings.Default.OAuthTokenExpirationTimeInSeconds;
                }
                catch (Exception) { }
                _logger.Inform($"Setting OAuth expiration time in seconds: {seconds}");
                posRest.OAuthTokensExpiration = seconds;

                string loginUrl = string.Empty;
                // When no payments login is known yet, ShellVM is asked to load the payments auth
                // info for "Sysadmin" before the user name is chosen.
                if (String.IsNullOrEmpty(posRest.PaymentsWebLogin))
                {
                    _shellVM.LoadPaymentsAuthInfo("Sysadmin");
                }

                string userName = string.Empty;
                // A stored PaymentsUserName takes priority. Only when it is null or empty does
                // PaymentsWebLogin supply the name.
                if (String.IsNullOrEmpty(kvStorage["PaymentsUserName"]))
                {
                    userName = posRest.PaymentsWebLogin;
                }
                else
                {
                    userName = kvStorage["PaymentsUserName"];
                }

                try
                {
                    _logger.Debug("OAuthLoginWebView2 OAuthLogin_Loaded loginUrl start");
                    // Runs the async call on the thread pool and blocks on Result, so its failures
                    // arrive as an AggregateException and are handled by the catch below.
                    loginUrl = Task.Run(async () => await posRest.GetOAuth2LoginUrl(userName, _isUserIdReadonly)).Result;
                }
                catch (Exception ex)
                {
                    _logger.Error($"An error while logging in: {ex}");

                    this.ShowMessage(this.GenericErrorMessage);
                    var analyticsLogger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
                    analyticsLogger.LogInfoAsync((args2, result) => _logger.Error(string.Format("Sent:{0}", result)),
                        NameValuePair.NewPair("appcontext", "Webview2BrowserLogin"),
                        NameValuePair.NewPair("status", "failed"),
                        NameValuePair.NewPair("Error", ex.Message)
                    );
                    // Returning before the handlers are attached means the browser never navigates
                    // and the error message stays on screen.
                    return;
                }

                // The handlers are attached before Source is set, so the events of the first
                // navigation are seen.
                Dispatcher.Invoke(() =>
                {
                    LoginWebBrowser.NavigationStarting += LoginWebBrowser_NavigationStarting;
                    _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded LoginWebBrowser_NavigationCompleted init");
                    LoginWebBrowser.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
                    LoginWebBrowser.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
                    _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded Source init");
                    // An empty or malformed loginUrl throws UriFormatException here, which the
                    // outer catch handles.
                    LoginWebBrowser.Source = new Uri(loginUrl);
                    LoginWebBrowser.Unloaded += LoginWebBrowser_Unloaded;
                    // The cookie is scoped to the login URL with path "/" and is added after
                    // navigation has been requested.
                    CoreWebView2Cookie cookie =  LoginWebBrowser.CoreWebView2.CookieManager.CreateCookie("CookieName", "CookieValue", loginUrl, "/");

                    LoginWebBrowser.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
                });

              
            }
            catch (Exception ex)
            {
                // Logged at Debug level and shown to no one, so when this runs after
                // ShowInProgress(true) the "Loading..." state stays in place.
                _logger.Debug($"OAuthLogin_Loaded Exception: {ex.Message}");
                var analyticsLogger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
                analyticsLogger.LogInfoAsync((args2, result) => _logger.Error(string.Format("Sent:{0}", result)),
                    NameValuePair.NewPair("appcontext", "Webview2BrowserLogin"),
                    NameValuePair.NewPair("status", "failed"),
                    NameValuePair.NewPair("Error", ex.Message)
                );
            }
        }
        /// <summary>
        /// Handles a crash of a WebView2 runtime process by disposing the browser and showing the
        /// generic error. The finally block sends analytics in every case, with
        /// exceptionOnSigninclose left empty unless the cleanup itself threw.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            string exception = string.Empty;
            try
            {
                _logger.Debug($"OAuthLoginWebView2 CoreWebView2_ProcessFailed");
                _logger.Debug($"OAuthLoginWebView2:ProcessDescription={e.ProcessDescription} ProcessFailedKind={e.ProcessFailedKind} Reason={e.Reason}");
                // Once disposed, the control cannot show any more pages.
                LoginWebBrowser.Dispose();
                ShowMessage(GenericErrorMessage);
            }
            catch (Exception ex)
            {
                exception = ex.Message;
                _logger.Error("OAuthLoginWebView2 CoreWebView2_ProcessFailed " + ex.Message);
            }
            finally
            {
                var analyticsLogger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
                analyticsLogger.LogInfoAsync((args2, result) => _logger.Error(string.Format("Sent:{0}", result)),
                    NameValuePair.NewPair("appcontext", "Webview2BrowserLogin"),
                    NameValuePair.NewPair("status", "ProcessFailed"),
                    NameValuePair.NewPair("ProcessDescription", e.ProcessDescription),
                    NameValuePair.NewPair("ProcessFailedKind", e.ProcessFailedKind.ToString()),
                    NameValuePair.NewPair("Reason", e.Reason.ToString()),
                    NameValuePair.NewPair("exceptionOnSigninclose", exception)
                );
            }
        }

        /// <summary>
        /// Runs on each page's DOM content and ends the loading state each time. The
        /// credential-expired notice is shown only when all three hold: the user id is read-only,
        /// ShellVM reports the auth as migrated and a non-empty Realm is stored.
        /// </summary>
        private void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            _logger.Debug($"OAuthLoginWebView2 CoreWebView2_DOMContentLoaded");
            ShowInProgress(false, "");
            CredentialExpiredTextBlock.Visibility = _isUserIdReadonly && _shellVM.IsAuthMigrated() && !string.IsNullOrEmpty(ComponentContextProvider.Context.Resolve<KeyValueStorage>()["Realm"]) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LoginWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            _logger.Debug($"OAuthLoginWebView2 LoginWebBrowser_Unloaded");
            CloseBrowser();
        }

        private void InitializeBrowser()
        {
            // The folder is named after the executable, so with temp set to C:\Temp and module
            // QBPOSShell.exe it becomes C:\Temp\QBPOSShell.exe.WebView2, shared by every running
            // copy of that executable.
            userDataFolder = Environment.GetEnvironmentVariable("temp") + "\\" + Process.GetCurrentProcess().MainModule.ModuleName + ".WebView2";
        }

        /// <summary>
        /// Checks three cases in order and the first match wins. Any other URI navigates normally
        /// inside the browser.
        /// </summary>
        private void LoginWebBrowser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs args)
        {
            _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded NavigationStarting start");
            var posRest = ComponentContextProvider.Context.Resolve<POSRest>();

            if (args.Uri.StartsWith(posRest.NativeRedirectUri))
            {
                _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded NativeRedirectUri start");
                var url = new Uri(args.Uri);
                // Blocks while POSRest exchanges the redirect URI for a sign-in; true raises
                // LoginDone and logs Completed, false shows the generic error.
                if (Task.Run(async () => await posRest.SignInWithWebAuthorizationResponse(url)).Result)
                {
                    if (this.LoginDone != null)
                    {
                        this.LoginDone(this, null);
                    }
                    var analyticsLogger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
                    analyticsLogger.LogInfoAsync((args2, result) => _logger.Error(string.Format("Sent:{0}", result)),
                      NameValuePair.NewPair("appcontext", "Webview2BrowserLogin"),
                      NameValuePair.NewPair("status", "Completed")
                    );
                    _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded NativeRedirectUri completed");
                }
                else
                {
                    ShowMessage(GenericErrorMessage);
                    var analyticsLogger = ComponentContextProvider.Context.Resolve<IAnalyticsLogger>();
                    analyticsLogger.LogInfoAsync((args2, result) => _logger.Error(string.Format("Sent:{0}", result)),
                        NameValuePair.NewPair("appcontext", "Webview2BrowserLogin"),
                        NameValuePair.NewPair("status", "failed"),
                        NameValuePair.NewPair("Error", GenericErrorMessage)
                    );
                    _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded NativeRedirectUri Error {GenericErrorMessage}");
                }

                // Cancelled whatever the outcome, so the browser never loads the redirect URI
                // itself.
                args.Cancel = true;
            }
            else if (args.Uri.Contains("nativeapp"))
            {
                // Matches "nativeapp" anywhere in the URI, case-sensitively, and sends the user to
                // password recovery in the default browser instead.
                _logger.Debug($"OAuthLoginWebView2 OAuthLogin_Loaded nativeapp");
                // The host name is filled in from AccountCreator.WebEnvString.
                string nativeAppUrl = $"https://accounts{AccountCreator.WebEnvString()}.identity.example/password-recovery.html";
                LaunchUrl(nativeAppUrl);
                args.Cancel = true;
            }
            else if (args.Uri.Contains("plain-signup.html") || args.Uri.Contains("plain-oauth-signup.html"))
            {
                // Either signup page leads to this same external signup address.
                string signinUrl = "http://signup.pos.example/posmsv11test?posver=12&p_prioritycode=possetupv12";
                LaunchUrl(signinUrl);
                args.Cancel = true;

            }
        }
        /// <summary>
        /// UseShellExecute makes the OS open the URL with its default handler. Disposing the
        /// Process object afterward does not close the program it launched.
        /// </summary>
        private void LaunchUrl(string url)
        {
            using (var p = new System.Diagnostics.Process())
            {
                var ps = new ProcessStartInfo(url)
                {
                    UseShellExecute = true,
                    FileName = url
                };
                p.StartInfo = ps;
                p.Start();
            }
        }

        /// <summary>
        /// Shows exactly one of the status text and the browser, and the progress bar follows the
        /// same flag.
        /// </summary>
        private void ShowInProgress(bool inProgress, string message)
        {
            StatusTextBlock.Text = message;
            if (inProgress)
            {
                StatusTextBlock.Visibility = Visibility.Visible;
                LoginWebBrowser.Visibility = Visibility.Collapsed;
            }
            else
            {
                StatusTextBlock.Visibility = Visibility.Collapsed;
                LoginWebBrowser.Visibility = Visibility.Visible;
            }
            var progressService = ComponentContextProvider.Context.Resolve<IProgressBar>();
            progressService.IsVisible = inProgress;
        }
        /// <summary>
        /// Like ShowInProgress(true), except the progress bar is hidden, so the message stands as
        /// the final state.
        /// </summary>
        private void ShowMessage(string message)
        {
            StatusTextBlock.Text = message;
            StatusTextBlock.Visibility = Visibility.Visible;
            LoginWebBrowser.Visibility = Visibility.Collapsed;

            var progressService = ComponentContextProvider.Context.Resolve<IProgressBar>();
            progressService.IsVisible = false;
        }

        /// <summary>
        /// Public, and also called when the browser unloads. It throws if CoreWebView2 was never
        /// created; the catch logs it and the folder is left in place. The browser process is ended
        /// first because it uses the files in the data folder.
        /// </summary>
        public void CloseBrowser()
        {
            try
            {
                _logger.Inform("CloseBrowser started");
                _logger.Inform("CloseBrowser BrowserProcessId");
                KillProcess(LoginWebBrowser.CoreWebView2.BrowserProcessId);
                _logger.Inform("CloseBrowser KillProcess completed");
                DirectoryInfo dir = new DirectoryInfo(userDataFolder);
                RecursiveDelete(dir);
                _logger.Inform("CloseBrowser RecursiveDelete completed");
            }
            catch (Exception ex)
            {
                _logger.Error("CloseBrowser " + ex.Message);
            }
        }

        /// <summary>
        /// Scans all processes for the id and stops at the first match. An id that isn't found does
        /// nothing, and a failed Kill is only logged.
        /// </summary>
        private void KillProcess(uint pid)
        {
            try
            {
                Process[] processList = Process.GetProcesses();

                foreach (Process process in processList)
                {
                    if (process.Id == pid)
                    {
                        process.Kill();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("KillProcess " + ex.Message);
            }
        }
        /// <summary>
        /// Deletes depth-first: subfolders, then files, then the folder itself. Each failure is
        /// logged and skipped so that one locked file does not stop the rest, and a missing folder
        /// is a no-op.
        /// </summary>
        private void RecursiveDelete(DirectoryInfo baseDir)
        {
            try
            {
                if (!baseDir.Exists)
                {
                    return;
                }

                foreach (DirectoryInfo dir in baseDir.EnumerateDirectories())
                {
                    RecursiveDelete(dir);
                }

                foreach (FileInfo file in baseDir.GetFiles())
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("RecursiveDelete " + ex.Message);
                    }
                }
                try
                {
                    // The recursive flag also removes anything a failed file delete left behind,
                    // unless it is still locked, in which case the error is logged.
                    baseDir.Delete(true);
                }
                catch (Exception ex)
                {
                    _logger.Error("RecursiveDelete " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("RecursiveDelete " + ex.Message);
            }
        }
    }
}
