using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.ACL;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// The user-level commands of the POS, by kind: REPL commands, ShowModal dialogs of the legacy
    /// program and UI areas of the shell. The catalogue is the engine's feature list
    /// (Feature elements with Command = kind and Argument = name); enable and visibility come from
    /// the access control list. UI commands run the command the shell gives with RegisterUICommand.
    /// </summary>
    public class POSCommands
    {
        const string ReplKind = "REPL";
        const string ShowModalKind = "ShowModal";
        const string UIKind = "UI";

        private readonly POSService _service;
        private readonly AccessControlList _acl;
        private readonly Dictionary<string, SideCommand> _commands = new Dictionary<string, SideCommand>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ICommand> _uiTargets = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase);

        public POSCommands(POSService service, AccessControlList acl)
        {
            _service = service;
            _acl = acl;
        }

        /// <summary>
        /// True once the attributes were refreshed after a logon.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// True when the last read of the feature list succeeded.
        /// </summary>
        public bool Loaded { get; private set; }

        public IEnumerable<IDesignableCommand> AllList
        {
            get { lock (_commands) return _commands.Values.ToList(); }
        }

        /// <summary>
        /// Reads the feature list again, which resets enable and visibility, and tells the commands'
        /// bindings to refresh.
        /// </summary>
        public void RefreshAttributes()
        {
            var features = _service.RESTQuery("Feature/Search");
            lock (_commands)
            {
                Loaded = false;
                _acl.Reset();
                if (features != null)
                {
                    var root = XElement.Parse(features);
                    _acl.Initialize(root);
                    foreach (var feature in root.Elements("Feature"))
                        GetCommand(feature.AttributeString("Command"), feature.AttributeString("Argument"), feature.AttributeString("Caption"));
                    Loaded = true;
                }
                Initialized = true;
            }
            foreach (var command in AllList)
            {
                command.RaisePropertyChanged("Caption");
                command.RaisePropertyChanged("IsVisible");
            }
        }

        SideCommand GetCommand(string kind, string name, string caption)
        {
            SideCommand command;
            var key = kind + "/" + name;
            if (!_commands.TryGetValue(key, out command))
            {
                command = new SideCommand
                {
                    ID = key,
                    Caption = string.IsNullOrEmpty(caption) ? name : caption,
                    Group = kind,
                    GetVisibility = () => _acl.Vcl["Feature/" + key] == Visibility.Visible,
                    Command = new DelegatingCommand
                    {
                        ExecuteRequested = _ => ExecuteCommand(kind, name),
                        CanExecuteRequested = _ => CanExecuteCommand(kind, name)
                    }
                };
                _commands.Add(key, command);
            }
            return command;
        }

        IDesignableCommand Find(string kind, string name)
        {
            SideCommand command;
            lock (_commands)
                return _commands.TryGetValue(kind + "/" + name, out command) ? command : null;
        }

        public IDesignableCommand FindReplCommand(string name)
        {
            return Find(ReplKind, name);
        }

        public IDesignableCommand FindShowModalCommand(string name)
        {
            return Find(ShowModalKind, name);
        }

        public IDesignableCommand FindUICommand(string name)
        {
            return Find(UIKind, name);
        }

        /// <summary>
        /// Gives the shell's command for a UI area; it also enters the catalogue.
        /// </summary>
        public void RegisterUICommand(string name, ICommand command)
        {
            lock (_commands)
            {
                _uiTargets[name] = command;
                GetCommand(UIKind, name, null);
            }
        }

        /// <summary>
        /// Enabled when the feature (its first word for arguments such as "reports 5") is enabled.
        /// </summary>
        public bool CanExecuteCommand(string kind, string argument)
        {
            var name = (argument ?? "").Split(' ')[0];
            if (kind == UIKind)
            {
                ICommand target;
                lock (_commands)
                    if (!_uiTargets.TryGetValue(name, out target))
                        return false;
            }
            return _acl.Ecl["Feature/" + kind + "/" + name];
        }

        public void ExecuteCommand(string kind, string argument)
        {
            switch (kind)
            {
                case ShowModalKind:
                    _service.REPLCommand(new ShowModalCommand(argument));
                    break;
                case UIKind:
                    ICommand target;
                    lock (_commands)
                        _uiTargets.TryGetValue(argument, out target);
                    if (target != null)
                        target.Execute(argument);
                    break;
                case ReplKind:
                    _service.REPLCommand(new RootCommand(argument));
                    break;
                default:
                    _service.REPLCommand(new RootCommand(kind + " " + argument));
                    break;
            }
        }

        public bool CanExecuteReplCommand(string name) { return CanExecuteCommand(ReplKind, name); }
        public void ExecuteReplCommand(string name) { ExecuteCommand(ReplKind, name); }
        public bool CanExecuteShowModalCommand(string name) { return CanExecuteCommand(ShowModalKind, name); }
        public void ExecuteShowModalCommand(string name) { ExecuteCommand(ShowModalKind, name); }
        public bool CanExecuteUICommand(string name) { return CanExecuteCommand(UIKind, name); }
        public void ExecuteUICommand(string name) { ExecuteCommand(UIKind, name); }

        /// <summary>
        /// Opens a document of the given type (e.g. "SO", "WO", "PO") in the legacy program.
        /// </summary>
        public void ShowDocumnentsInLegacy(string docType, string sid)
        {
            ExecuteShowModalCommand(docType + " " + sid);
        }
    }
}
