/*
 * View model for the shell's top bar: store name, signed-in user and a menu of user commands. The
 * user name comes from the app handler's stream, and log out, switch user and override are each
 * enabled only while it is non-empty. Switch user and override run REPL commands on the POS
 * service and handle the result on the dispatcher. Switch user also clears the dialog overlay and
 * progress bar and, on a callback error, logs out if the service says it is no longer connected.
 * Commands is rebuilt on every read, so raising its change notification refreshes the menu.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

namespace QBPOSShell.ViewModel
{
    public class TopBarVM : RegionViewModel
    {
        private readonly IComponentContext _context;
        private POSService POSService { get; set; }
        private AccessControlList _acl;
        private readonly DelegatingCommand _callLogout;
        private readonly DelegatingCommand _callSwitchUser;
        private string _userName;
        public DelegatingCommand CallOverride { get; private set; }
        /// <summary>
        /// CanOverride is only read while Commands is built; setting it raises no notification, so
        /// the menu changes on the next Commands refresh.
        /// </summary>
        public bool CanOverride { get; set; }
        public TopBarVM(IComponentContext context)
        {
            _context = context;
            _acl = context.Resolve<AccessControlList>();
            POSService = context.Resolve<POSService>();
            _callLogout = new DelegatingCommand {ExecuteRequested = ExecuteCallLogout, CanExecuteRequested = CanExecuteCallLogout};
            _callSwitchUser = new DelegatingCommand { ExecuteRequested = ExecuteCallSwitchUser, CanExecuteRequested = CanExecuteCallSwitchUser};
            CallOverride = new DelegatingCommand {ExecuteRequested = ExecuteCallOverride, CanExecuteRequested = CanExecuteCallOverride};

            // The Commands menu and the store name are read again once preferences load. The user name
            // follows the app handler's stream.
            context.Resolve<Preferences>().WhenLoaded.Subscribe(_ => PrefsLoaded()).AddToDisposer(this);
            context.Resolve<POSServiceAppHandler>().UserName.Subscribe(name => UserName = name).AddToDisposer(this);
        }

        void ExecuteCallOverride(object obj)
        {
            // call the override command
            POSService.REPLCommand(new RootCommand("SwitchUser override")).OnSuccess().ObserveOnDispatcher().Subscribe(OverrideCompleted);                                        
        }

        bool CanExecuteCallOverride(object arg)
        {
            return !String.IsNullOrEmpty(UserName);
        }

        void OverrideCompleted(REPLCommandProgress cmd)
        {
            // Refresh only re-raises UserName; the new value itself arrives through the app
            // handler's stream.
            Refresh();
        }

        void PrefsLoaded()
        {
            RaisePropertyChanged("Commands");
            RaisePropertyChanged("StoreName");
        }

        public string StoreName
        {
            get
            {
                var prefs = _context.Resolve<Preferences>();
                // Empty when preferences have no current store, for example before they load.
                return prefs.Stores.CurrentStore  != null ? prefs.Stores.CurrentStore.Name : "";
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        public DelegatingCommand SwitchUser => _callSwitchUser;


        public IEnumerable<object> Commands
        {
            get
            {
                // A new list on every get: Log Out and Switch User always, Override when
                // CanOverride is set, then the clock entries whose Vcl value is 0.
                var buttons = new List<object>();

                var cmd = new CommandElement { Caption = "Log Out", Command = _callLogout };
                buttons.Add(cmd);

                cmd = new CommandElement { Caption = "Switch User", Command = _callSwitchUser };
                buttons.Add(cmd);

                if (CanOverride)
                {
                    cmd = new CommandElement { Caption = "Override", Command = CallOverride };
                    buttons.Add(cmd);
                }

                // The separator is added only when at least one clock entry follows it.
                if (((byte)_acl.Vcl["feature/showmodal/clockinout"]) == 0 || ((byte)_acl.Vcl["feature/showmodal/manageClockIns"]) == 0)
                {
                    buttons.Add(new System.Windows.Controls.Separator());

                    if (((byte)_acl.Vcl["feature/showmodal/clockinout"]) == 0)
                    {
                        // The command is looked up by name among the show-modal commands.
                        cmd = new CommandElement { Caption = "Clock In/Out", Command = _context.Resolve<POSCommands>().FindShowModalCommand("clockinout") };
                        buttons.Add(cmd);
                    }

                    if (((byte)_acl.Vcl["feature/showmodal/manageClockIns"]) == 0)
                    {
                        cmd = new CommandElement { Caption = "Manage time clock", Command = _context.Resolve<POSCommands>().FindShowModalCommand("manageClockIns") };
                        buttons.Add(cmd);
                    }
                }
           
                return buttons;
            }
        }


        private bool CanExecuteCallLogout(object arg)
        {
            return !string.IsNullOrEmpty(UserName);
        }

        private void ExecuteCallLogout(object obj)
        {
            _context.Resolve<POSServiceAppHandler>().Logout();
        }
        private bool CanExecuteCallSwitchUser(object arg)
        {
            return !String.IsNullOrEmpty(UserName);
        }

        private void ExecuteCallSwitchUser(object obj)
        {
            POSService.REPLCommand(new RootCommand("SwitchUser")).OnComplete().ObserveOnDispatcher().Subscribe(SwitchUserCompleted);
        }

        private void SwitchUserCompleted(REPLCommandProgress cmd)
        {
            // The overlay and progress bar are cleared whatever the outcome of the switch.
            _context.Resolve<OverlayManager>().DlgOverlay.ClearViewModel(); // remove overlay if it's already displayed
            _context.Resolve<IProgressBar>().IsVisible = false;

            // On a callback error, the service is asked whether it is still connected; any answer
            // other than "true", ignoring case, logs out through the same command as the menu.
            if (cmd.Status == CommandStatus.CommandResponseCallbackError)    // special case
            {
                //test if we are still connected
                string strConnected = POSService.SimpleRESTQuery("security/connected", true);
                bool connected = string.Equals(strConnected, "true", StringComparison.OrdinalIgnoreCase);
                if (!connected)
                    _callLogout.Execute(null);
            }
            else
            {
                var sm = _context.Resolve<ShellVM>();
                // The ShellVM is asked to drop its pre-MFA window only when resolution returned
                // one.
                sm?.RemovePreMFAWindow();
                
                Refresh(); // refresh the username
            }
        }

        public void Refresh()
        {
            RaisePropertyChanged("UserName");
        }
    }
}
