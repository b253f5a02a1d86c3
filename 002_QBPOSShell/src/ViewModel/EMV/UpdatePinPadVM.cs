/*
 * A view model for a PIN pad update dialog. On construction it reads a version string through REST
 * queries and picks one of three starting states: an unsupported message, an automatic background
 * refresh, or a prompt that enables the UpdatePinPad command. Running that command disconnects the
 * pad, runs an external utility executable hidden, and maps the utility's exit code to header,
 * message, colour and command flags. Background work runs on thread-pool tasks, and their
 * continuations pass property updates to the main dispatcher. SetEMVDEBIT is used by both refresh
 * paths, and a one-minute timer counts down the minutes shown during an update.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.Properties;
using ZenvoVel.Logging;
using QBPOSShell.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Threading;
using Intuit.LORVIVIO.BusinessLogic.EMVParameters;
using Intuit.LORVIVIO.WebStorage;
using QBPOSShell.ViewModel;
using System.Text;

namespace QBPOSShell.ViewModel.EMV
{
	public class UpdatePinPadVM : ViewModelBase
    {
		private IComponentContext _context;
		private readonly Intuit.LORVIVIO.QBPOSInterop.POSService _posService;
		private string _PinpadText;
		private readonly ZenvoVel.Logging.Logger _logger;
		/// <summary>
		/// Rebuilt on each update run from the stored comma-separated serial list; a successful
		/// update appends the current serial and writes the whole text back.
		/// </summary>
		private StringBuilder PinpadSerialNumber;

		private string _PinpadHeaderText;
		private bool _fileTampered;
		private bool _hyperShow;
		public DelegatingCommand UpdatePinPad { get; private set; }
		public DelegatingCommand Cancel { get; private set; }
		/// <summary>
		/// Filled from the GetPinpadDeviceSerialNumber query; passed to SetEMVDEBIT and included in
		/// the analytics entry after an update.
		/// </summary>
		private string SerialNumber = string.Empty;
		/// <summary>
		/// Minutes shown in the countdown; an update run resets it to 45 and each timer tick lowers
		/// it by one until it reaches zero.
		/// </summary>
		private int timeLeft = 2;
		/// <summary>
		/// Static, so all instances share one field; each constructor replaces it with a new Timer.
		/// </summary>
		private static System.Timers.Timer aTimer;

		/// <summary>
		/// These plain flags are read by CanExecuteCancel and CanExecutePinPadUpgrade; setting them
		/// raises no PropertyChanged event.
		/// </summary>
		public bool canCancel { set; get; }
		public bool canUpdate { set; get; }
		public string PinpadText
		{
			set
			{
				_PinpadText = value;
				base.RaisePropertyChanged("PinpadText");
			}
			get
			{
				return _PinpadText;
			}
		}

		public bool FileTampered
		{
			set
			{
				_fileTampered = value;
				base.RaisePropertyChanged("FileTampered");
			}
			get
			{
				return _fileTampered;
			}
		}

		public string PinpadHeaderText
		{
			set
			{
				_PinpadHeaderText = value;
				base.RaisePropertyChanged("PinpadHeaderText");
			}
			get
			{
				return _PinpadHeaderText;
			}
		}
		public bool HyperShow
		{
			set
			{
				_hyperShow = value;
				base.RaisePropertyChanged("HyperShow");
			}
			get
			{
				return _hyperShow;
			}
		}
		public UpdatePinPadVM(IComponentContext context, OverlayManager parentDlgOverlay)
		{
			_context = context;
			_posService = context.Resolve<Intuit.LORVIVIO.QBPOSInterop.POSService>();
			IAnalyticsLogger analyticsLogger = _context.Resolve<IAnalyticsLogger>();
			_logger = new ZenvoVel.Logging.Logger(GetType());
			canCancel = true;
			HyperShow = false;
			Cancel = new DelegatingCommand
			{
				CanExecuteRequested = CanExecuteCancel,
				ExecuteRequested = ExecuteCancel
			};
			UpdatePinPad = new DelegatingCommand { CanExecuteRequested = CanExecutePinPadUpgrade, ExecuteRequested = ExecutePinpadUpdateWizard };
			ShowProgressBar = false;
			IsProgressActive = false;
			ShowTime = false;

			aTimer = new System.Timers.Timer();

			fcolor = "Black";

			string rbaversion = "";
			rbaversion = CommonUtils.GetRestQueryResult(_context, "RBAVersion");
			int rbaversionnumber = 0;
			if(!string.IsNullOrEmpty(rbaversion))
            {
				rbaversion = rbaversion.Replace(".", "");
				Int32.TryParse(rbaversion, out rbaversionnumber);
			}

			// Only the exact text TRUE counts as already applied in the check below.
			var isNewEMVApplied = CommonUtils.GetRestQueryResult(_context, "IsNewEMVApplied");

			// Version 130 stops here with canUpdate left false, so only Cancel is usable and no
			// serial is read.
			if (rbaversionnumber.Equals(130))
            {
				SuccessMessageText = "You’re using a PIN Pad that we no longer support!";
				PinpadHeaderText = "Update not supported";
				fcolor = "Red";
				HyperShow = true;
				return;
			}
			else if (rbaversionnumber.Equals(2301) && !isNewEMVApplied.Equals("TRUE"))
			{
				// Version 2301 without the new parameters applied refreshes automatically: both
				// commands are disabled while a background task runs SetEMVDEBIT, waits, re-reads
				// the serial and asks the pad to reconnect.
				SerialNumber = CommonUtils.GetRestQueryResult(_context, "GetPinpadDeviceSerialNumber");
				IntialText = false;
				RefreshText = true;
				timeLeft = 1;
				IsProgressActive = true;
				PinpadHeaderText = "Refreshing your PIN Pad";
				ProgressMessageText = "Refreshing PIN Pad. Please do not disconnect the device.";
				canUpdate = false;
				canCancel = false;
				Task.Run(() =>
				{
					SetEMVDEBIT(SerialNumber);
					List<NameValuePair> pairs = new List<NameValuePair>();
					pairs.Add(NameValuePair.NewPair("Status", "EMV_Swapped"));
					analyticsLogger.LogInfo(pairs.ToArray());
					// A fixed 60-second pause comes before the serial is re-read and the reconnect
					// query is sent; the progress state stays active throughout.
					Thread.Sleep(60000);
					SerialNumber = CommonUtils.GetRestQueryResult(_context, "GetPinpadDeviceSerialNumber");
					var op = CommonUtils.GetRestQueryResult(_context, "ReconnectPinpad");
					Thread.Sleep(2000);
				})
					.ContinueWith((o) =>
					{
						// Bound properties are set here, so this runs on the main dispatcher; any
						// exception in the task body shows the failure text, and either outcome
						// re-enables Cancel.
						Action action = () =>
						{
							IsProgressActive = false;
							RefreshText = false;
							if (o.IsFaulted)
							{
								_logger.Inform("PIN pad refresh failed: " + o.Exception);
								fcolor = "Red";
								SuccessMessageText = "Pin Pad update failed!";
								PinpadHeaderText = "Update Failed";
								canCancel = true;
								return;
							}
							fcolor = "Green";
							SuccessMessageText = "PIN Pad updated successfully!";
							PinpadHeaderText = "Update Completed";
							canCancel = true;
						};
						_posService.MainDispatcher.BeginInvoke(action, DispatcherPriority.Background);

					});
				return;
			}

			// This is the default state for every other version, including 0 from an empty result:
			// the update prompt with both commands enabled.
			SerialNumber = CommonUtils.GetRestQueryResult(_context, "GetPinpadDeviceSerialNumber");
			PinpadHeaderText = "Please update your PIN Pad now to enable EMV debit";
			timeLeft = 45;
			canUpdate = true;
			IntialText = true;
			canCancel = true;
		}

		private bool CanExecutePinPadUpgrade(object arg)
		{
			return canUpdate;
		}
		private bool CanExecuteCancel(object arg)
		{
			return canCancel;
		}
		private void ExecuteCancel(object obj)
		{
			var shellVM = _context.Resolve<ShellVM>();
			shellVM.DlgOverlay.ClearViewModel();
		}
		private bool _showProgressBar;
		public bool ShowProgressBar
		{
			set
			{
				_showProgressBar = value;
				base.RaisePropertyChanged("ShowProgressBar");
			}
			get
			{
				return _showProgressBar;
			}
		}
		private string _progressMessageText;
		public string ProgressMessageText
		{
			set
			{
				// Setting the same text again appends a space so the stored value changes: setting
				// "Wait" twice stores "Wait ", and a third set stores "Wait" again.
				var space = _progressMessageText == value ? " " : "";
				_progressMessageText = value + space;
				base.RaisePropertyChanged("ProgressMessageText");
			}
			get
			{
				return _progressMessageText;
			}
		}
		private string _successMessageText;
		public string SuccessMessageText
		{
			set
			{
				_successMessageText = value;
				base.RaisePropertyChanged("SuccessMessageText");
			}
			get
			{
				return _successMessageText;
			}
		}

		private bool _IntialText;
		public bool IntialText
		{
			set
			{
				_IntialText = value;
				base.RaisePropertyChanged("IntialText");
			}
			get
			{
				return _IntialText;
			}
		}

		private bool _RefreshText;
		public bool RefreshText
		{
			set
			{
				_RefreshText = value;
				base.RaisePropertyChanged("RefreshText");
			}
			get
			{
				return _RefreshText;
			}
		}

		private bool _isProgressActive;
		public bool IsProgressActive
		{
			set
			{
				_isProgressActive = value;
				base.RaisePropertyChanged("IsProgressActive");
			}
			get
			{
				return _isProgressActive;
			}
		}

		private bool _showTime;
		public bool ShowTime
		{
			set
			{
				_showTime = value;
				base.RaisePropertyChanged("ShowTime");
			}
			get
			{
				return _showTime;
			}
		}

		private bool _showVTime;
		public bool ShowVTime
		{
			set
			{
				_showVTime = value;
				base.RaisePropertyChanged("ShowVTime");
			}
			get
			{
				return _showVTime;
			}
		}

		private string _TimeLeft;
		public string TimeLeft
		{
			set
			{
				_TimeLeft = value;
				base.RaisePropertyChanged("TimeLeft");
			}
			get
			{
				return _TimeLeft;
			}
		}

		private string _fcolor;
		public string fcolor
		{
			set
			{
				_fcolor = value;
				base.RaisePropertyChanged("fcolor");
			}
			get
			{
				return _fcolor;
			}
		}

		/// <summary>
		/// Starts the update. It disables both commands and shows progress and a 45-minute
		/// countdown. A background task then disconnects the pad and runs the utility beside this
		/// assembly with StartWithNoUIMode, waiting for it to exit.
		/// </summary>
		private void ExecutePinpadUpdateWizard(object obj)
		{
			int exitCode = 0;
			IAnalyticsLogger analyticsLogger = _context.Resolve<IAnalyticsLogger>();
			IntialText = false;
			canUpdate = false;
			ShowProgressBar = true;
			IsProgressActive = true;
			ShowTime = true;
			PinpadText = "";
			canCancel = false;
			//Reverting back to 45 mins after rereleasing 19.1.11.22
			timeLeft = 45;
			TimeLeft = " " + timeLeft + " Mins";
			aTimer.AutoReset = true;
			aTimer.Start();
			aTimer.Elapsed += timer1_Tick;

			// Each tick is one minute, matching the unit of the displayed countdown.
			aTimer.Interval = 60000;
			HyperShow = false;
			aTimer.Enabled = true;
			PinpadHeaderText = "Updating your PIN Pad"; 
			ProgressMessageText = "Wait for the update to finish. Don’t disconnect your PIN Pad.";
			////Writing pinpad serial numbers collection
			PinpadSerialNumber = new StringBuilder();
			KeyValueStorage kvs = _context.Resolve<KeyValueStorage>();
			// Seeds the builder with the stored serial list so a successfully updated serial can
			// be appended later.
			PinpadSerialNumber.Append(kvs["PinPadSerialNosToBeUpdateEMVParameter"]);
			Task.Run(() =>
			{
				CommonUtils.GetRestQueryResult(_context, "DisconnectPinpad");
				
				string FEUPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"BELRANIX350PinpadUpdateUtility.exe");
				string FEUarg = @"StartWithNoUIMode";
				ProcessStartInfo start = new ProcessStartInfo();

				start.FileName = FEUPath;
				start.WindowStyle = ProcessWindowStyle.Hidden;
				start.CreateNoWindow = true;
				start.Arguments = FEUarg;

				using (Process proc = Process.Start(start))
				{
					proc.StartInfo.UseShellExecute = false;
					// This blocks the worker thread, not the UI, until the utility exits; the exit
					// code goes into the captured local that the continuation switches on.
					proc.WaitForExit();
					exitCode = proc.ExitCode;
				}
			})
			.ContinueWith((o) =>
			{
				Action action = () =>
				{
					// Each listed exit code sets its own header, message, colour and flags; an
					// unlisted code hits default and leaves the progress display as it was.
					switch (exitCode)
					{
						case 5:
							fcolor = "Green";
							SuccessMessageText = "Your PIN Pad is up to date. No further action is required.";
							PinpadHeaderText = "Update not required";
							ShowProgressBar = false;
							IsProgressActive = false;
							canCancel = true;
							ShowTime = false;
							ShowVTime = false;
							break;
						// This case sets FileTampered for the view and clears the progress message
						// instead of setting a success message.
						case -5:
							fcolor = "Red";
							ProgressMessageText = "";
							PinpadHeaderText = "Update Canceled!";
							FileTampered = true;
							ShowProgressBar = false;
							IsProgressActive = false;
							canCancel = true;
							ShowTime = false;
							ShowVTime = false;
							break;
						case 0:
							SuccessMessageText = "Pin Pad update failed!";
							PinpadHeaderText = "Update Failed";
							fcolor = "Red";
							ShowProgressBar = false;
							IsProgressActive = false;
							canUpdate = false;
							canCancel = true;
							ShowTime = false;
							ShowVTime = false;
							break;
						case 1:
							{
								// Code 1 continues in another task: wait 90 s, reconnect, wait 60
								// s, SetEMVDEBIT, wait 60 s, reconnect again, wait 90 s, then log
								// one analytics entry. That is 300 seconds before the result
								// appears.
								Task.Run(() =>
								{
									Thread.Sleep(90000);
									
									List<NameValuePair> pairs = new List<NameValuePair>();
									var op = CommonUtils.GetRestQueryResult(_context, "ReconnectPinpad");

									Thread.Sleep(60000);
									SetEMVDEBIT(SerialNumber);
									pairs.Add(NameValuePair.NewPair("Status", "EMV_Swapped"));


									Thread.Sleep(60000);
									op = CommonUtils.GetRestQueryResult(_context, "ReconnectPinpad");
									
									Thread.Sleep(90000);

									pairs.Add(NameValuePair.NewPair("appcontext", "POS_PinPad_Updater"));
									pairs.Add(NameValuePair.NewPair("UpdatedVia", "POS_Actionbutton"));
									pairs.Add(NameValuePair.NewPair("Serial Number", SerialNumber));
									analyticsLogger.LogInfo(pairs.ToArray());
								})
								.ContinueWith((p) =>
								{
									Action action1 = () =>
									{
										ShowProgressBar = false;
										IsProgressActive = false;
										// A fault from any step of the task, including SetEMVDEBIT
										// or a reconnect query, shows the failure state and skips
										// saving the serial.
										if (p.IsFaulted)
										{
											_logger.Inform("PIN pad update failed: " + p.Exception);
											SuccessMessageText = "Pin Pad update failed!";
											PinpadHeaderText = "Update Failed";
											fcolor = "Red";
											canCancel = true;
											canUpdate = false;
											ShowTime = false;
											ShowVTime = false;
											return;
										}
										SuccessMessageText = "PIN Pad updated successfully!";
										PinpadHeaderText = "Update Completed";
										canCancel = true;
										canUpdate = false;
										ShowTime = false;
										ShowVTime = false;
										fcolor = "Green";
										// The serial and a trailing comma are appended, so a
										// stored "A1," with serial B2 becomes "A1,B2,"; the whole
										// text then replaces the stored value.
										PinpadSerialNumber.Append(SerialNumber + ',');
										//24894 - Noticed timing issue even though writing and reading db are sequentially. Changed it to direct write instead of append.
										kvs["PinPadSerialNosToBeUpdateEMVParameter"] = PinpadSerialNumber.ToString();
										_logger.Inform("PIN pad:" + SerialNumber + " is upgraded and saved to the keyvalue storage and need to refresh the cap keys");

									};
									_posService.MainDispatcher.BeginInvoke(action1, DispatcherPriority.Background);

								});
							}
							break;
						case -1:
							SuccessMessageText = "Your PIN Pad is not connected." + System.Environment.NewLine + " Make sure your PIN Pad is connected, then restart the update.";
							PinpadHeaderText = "Update Failed";
							fcolor = "Red";
							ShowProgressBar = false;
							IsProgressActive = false;
							canUpdate = false;
							canCancel = true;
							ShowTime = false;
							ShowVTime = false;
							break;
						case -2:
							SuccessMessageText = "Pin Pad update failed!";
							PinpadHeaderText = "Update Failed";
							fcolor = "Red";
							ShowProgressBar = false;
							IsProgressActive = false;
							canUpdate = false;
							canCancel = true;
							ShowTime = false;
							ShowVTime = false;
							break;
						case -3:
							SuccessMessageText = "You’re using a PIN Pad that we no longer support!";
							PinpadHeaderText = "Update not supported";
							fcolor = "Red";
							HyperShow = true;
							ShowProgressBar = false;
							IsProgressActive = false;
							canCancel = true;
							canUpdate = false;
							ShowTime = false;
							ShowVTime = false;
							break;
						case -4:
							SuccessMessageText = "We can’t update your PIN Pad because it is not supported by Intuit Payment Services!";
							PinpadHeaderText = "Update not supported";
							fcolor = "Red";
							ShowProgressBar = false;
							IsProgressActive = false;
							canCancel = true;
							canUpdate = false;
							ShowTime = false;
							ShowVTime = false;
							break;
						default:
							break;

					}

				};
				_posService.MainDispatcher.BeginInvoke(action, DispatcherPriority.Background);

			});

		}

		/// <summary>
		/// Called once per minute. It counts down to zero, then hides the countdown, stops the
		/// timer and shows ShowVTime if progress is still active.
		/// </summary>
		private void timer1_Tick(Object sender, EventArgs e)
		{
			if(timeLeft > 0)
            {
				timeLeft--;
				TimeLeft = " " + timeLeft + " Mins";

			}
            else
            {
				ShowTime = false;
				aTimer.Stop();
				if(IsProgressActive)
				ShowVTime = true;
			}
		}

		/// <summary>
		/// Sets the EMV data file and the applied flag through REST queries, then writes the EMV
		/// parameter record for the given serial. Which resource and fixed string argument are used
		/// depends on the web environment.
		/// </summary>
		public void SetEMVDEBIT(string serialnumber)
        {
			
				List<NameValuePair> pairs = new List<NameValuePair>();
				
				POSService posSvc = _context.Resolve<POSService>();
				var output1 = posSvc.RESTQuery(string.Format("setup/SetEMVDAT EMVDEBIT.XML"));
				var output2 = posSvc.RESTQuery(string.Format("setup/SetIsNewEMVApplied TRUE"));
				//Write emvparameter file content with new machine deviceid
				var emvParameterBusinessLogic = ComponentContextProvider.Context.Resolve<Intuit.LORVIVIO.BusinessLogic.BusinessLogicProvider>().EMVParameter;
				var env = _context.Resolve<POSRest>();
				if (env != null)
				{
					// The listed environments write the PROD_EMVDEBIT resource and return early;
					// any other environment, or a null POSRest, falls through to the QA_EMVDEBIT
					// write.
					if (env.WebEnvironment == WebEnvironment.Int || env.WebEnvironment == WebEnvironment.Beta || env.WebEnvironment == WebEnvironment.Dev
					    || env.WebEnvironment == WebEnvironment.P2 || env.WebEnvironment == WebEnvironment.Ie4 || env.WebEnvironment == WebEnvironment.Ie2 || env.WebEnvironment == WebEnvironment.Ie21)
					{
						emvParameterBusinessLogic.Write(serialnumber, "1528761600000", Resource.PROD_EMVDEBIT, (byte)0, "BELRANIX350");
						return;
					}
				}
				emvParameterBusinessLogic.Write(serialnumber, "1526601600000", Resource.QA_EMVDEBIT, (byte)0, "BELRANIX350");
		}


	}
}
