/*
 * Gives a login view a command whose every run pushes one Unit onto WhenWebLoginDone, so
 * subscribers learn that the web login finished. It also holds an access-token string that raises
 * PropertyChanged when set, and checks whether the installed WebView2 runtime is new enough. The
 * command's CanLogin always returns true, so the command is never disabled. The version check is
 * independent and can be called at any time.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Subjects;
using System.ComponentModel;
using System.Linq.Expressions;

using Autofac;
using ZenvoVel.Logging;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Microsoft.Web.WebView2.Core;



namespace QBPOSShell.CloudSync.Authentication
{
	internal class OAuthLoginWebView2VM : INotifyPropertyChanged
	{
		public IObservable<Unit> WhenWebLoginDone
		{
			get
			{
				return _whenWebLoginDone;
			}
		}
		/// <summary>
		/// Backs WhenWebLoginDone and is fed only by DoLogin; it is never completed or errored
		/// here, so subscribers stay attached for the object's lifetime.
		/// </summary>
		readonly Subject<Unit> _whenWebLoginDone = new Subject<Unit>();

		private string _oAuthAccessTokens;
		/// <summary>
		/// The minimum runtime version, compared as a version.
		/// </summary>
		private const string minimumVersionText = "86.0.616.0";

		//
		// Summary:
		//     Occurs when a property value changes.
		public event PropertyChangedEventHandler PropertyChanged;

		private readonly Logger _logger;
		private readonly IComponentContext _context;

		public OAuthLoginWebView2VM(IComponentContext context)
		{
			_logger = new Logger(GetType());
			_context = context;

			// The command calls back into this instance, so it must be built in the constructor
			// before any view binds to LoginCommand.
			LoginCommand = new DelegatingCommand
			{
				ExecuteRequested = DoLogin,
				CanExecuteRequested = CanLogin
			};
		}

		private bool CanLogin(object arg)
		{
			return true;
		}

		private void DoLogin(object obj)
		{
			// Each execution emits exactly one notification and carries no data; subscribers must
			// read other state, such as OAuthAccessTokens, themselves.
			_whenWebLoginDone.OnNext(new Unit());
		}



		public string OAuthAccessTokens
		{
			get { return _oAuthAccessTokens; }
			set
			{
				_oAuthAccessTokens = value;
				// The event is raised on every set, even if the value is unchanged, and the
				// literal name must match the property for bindings to refresh.
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("OAuthAccessTokens"));
			}
		}

		public bool IsUserIdReadonly { get; set; }
		public DelegatingCommand LoginCommand { get; private set; }


		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local first means a handler removed on another thread
			// between the null check and the call cannot cause a null invocation.
			PropertyChangedEventHandler propertyChanged = PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Returns true only when a runtime is reported and its version is at least
		/// minimumVersionText; any failure, including no runtime or a non-numeric string, yields false
		/// after logging.
		/// </summary>
		public bool CheckWebview2RuntimeInstalledVersion()
		{
			bool install = false;
			try
			{
				string retValue = CoreWebView2Environment.GetAvailableBrowserVersionString();
				_logger.Inform(retValue);
				if (CoreWebView2Environment.CompareBrowserVersions(retValue, OAuthLoginWebView2VM.minimumVersionText) >= 0)
				{
					install = true;
				}
			}
			catch (Exception ex)
			{
				_logger.Error($"GetWebview2RuntimeInstalledVersion {ex.Message}");
			}
			return install;
		}
	}
}
