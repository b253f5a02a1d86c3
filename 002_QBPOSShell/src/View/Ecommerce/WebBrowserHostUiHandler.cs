using System.Reflection;
using System.Windows.Controls;

namespace QBPOSShell.View.Ecommerce
{
    /// <summary>
    /// Host settings for a WPF WebBrowser: ScriptErrorsSuppressed sets the browser's Silent flag,
    /// now if its ActiveX exists and again on each navigation.
    /// </summary>
    public class WebBrowserHostUiHandler
    {
        private readonly WebBrowser _browser;
        private bool _suppressed;

        public WebBrowserHostUiHandler(WebBrowser browser)
        {
            _browser = browser;
            _browser.Navigated += (s, e) => Apply();
        }

        public bool ScriptErrorsSuppressed
        {
            get { return _suppressed; }
            set { _suppressed = value; Apply(); }
        }

        private void Apply()
        {
            var ax = typeof(WebBrowser).GetProperty("AxIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(_browser);
            ax?.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, ax, new object[] { _suppressed });
        }
    }
}
