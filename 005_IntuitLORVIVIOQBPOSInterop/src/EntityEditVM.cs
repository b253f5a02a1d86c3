using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using System.Reactive.Subjects;
using Intuit.LORVIVIO.WebStorage;
#if DEBUG
#endif

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class EntityEditVM : CombinedDlgVM
    {
        // supports F12 feature
        private static readonly string[] F12States = new string[] { "QBPOS\\InventoryItem", "QBPOS\\Customer", "QBPOS\\Vendor" };
        private readonly string _replState;
        private readonly IEntity _entityIntf;

        bool _includeBackToMainView;

        bool _isDrillMode;
        public EntityEditVM(POSService service, string replState, object entity, AddonLoader addonLoader)
            : base(service, entity, false)
        {
            OKText = "Save";
            _replState = replState;
            _entityIntf = entity as IEntity;
            //listen for show back to main view and include in extra command
            _entityIntf.WhenBackToMainView.Subscribe(x =>
            {
                CheckBackToMainViewButton(x);
            });

            Caption = (_entityIntf.IsBrandNew ? "Add " : "Edit ") + _entityIntf.EntityName;


            // save and close command
            var uiCmd = Reactive.Commands.Where(p => p.Command == ApplicationCommands.Save || p.Command == ApplicationCommands.Close).Take(1).MarkHandled();
            var update = uiCmd.SelectMany(u => this.Reactive.UpdateBinding(), (c, u) => new { uiCmd = c, u });
            var sendCmd = update.SelectMany(a => ((EntityVM)entity).CmdNoError, (a, u1) => new { a, u1 });
            var command = sendCmd.SelectMany(a =>
                service.REPLCommand(new REPLCommand(_replState, a.a.uiCmd.Command == ApplicationCommands.Save ? "save" : "close")).OnSuccess(),
                (a, cmd) => a.a.uiCmd);

            command.Repeat()
                .Do(_ =>
                {
                    ((IDisposable)_entityIntf).Dispose();
                })
                .ObserveOnDispatcher()
                .Subscribe(CloseSuccessful);
            // drill down command
            Reactive.Commands.Where(cmd => cmd.Command == ShellCommands.DrillDown).MarkHandled()
                .Subscribe(HandleDrillDown);

            // go back command
            Reactive.Commands.Where(cmd => cmd.Command == ShellCommands.GoBack).MarkHandled()
                .Subscribe(HandleGoBack);

            // back to main view command
            Reactive.Commands.Where(cmd => cmd.Command == ShellCommands.BackToMainView).MarkHandled()
                     .Subscribe(HandleBackToMainView);


            // save as
            if (F12States.Contains(replState))
            {
                // Supports F12 function
                var save = Reactive.Commands.Where(p => p.Command == ApplicationCommands.SaveAs).Take(1).MarkHandled();
                var saveU = save.SelectMany(u => this.Reactive.UpdateBinding(), (s, u) => new { save = s, u });
                var sendCmd2 = saveU.SelectMany(a => ((EntityVM)entity).CmdNoError, (a, u1) => new { a, u1 });
                var command2 = sendCmd2.SelectMany(a =>
                    service.REPLCommand(new REPLCommand(_replState, SaveAndNextCommand())).OnSuccess(),
                    (a, cmd) => a.a.save);

                command2.Repeat().Subscribe();

                if (!_entityIntf.IsBrandNew)
                {
                    _entityIntf.WhenSIDChanged.Select(x =>
                    {
                        return Tuple.Create((RoutedCommand)ApplicationCommands.SaveAs, NextSID(x).HasValue);
                    }).Subscribe(Reactive.CanExecuteObserver);
                }

                Reactive.CanExecute += ReactiveCanExecute;
            }
            if (F12States.Contains(replState))
            {
                AttachAddons(addonLoader);
            }

        }

        private void CheckBackToMainViewButton(bool b)
        {
            _includeBackToMainView = b;
            RaisePropertyChanged("CommandElements");
        }
        private void HandleDrillDown(ExecutedRoutedEventArgs args)
        {
            if (_entityIntf.DrillDown(args.Parameter))
            {
                IsDrillMode = true;
            }
        }

        private void HandleGoBack(ExecutedRoutedEventArgs args)
        {
            IsDrillMode = false;
            _entityIntf.GoBack();
        }

        private void HandleBackToMainView(ExecutedRoutedEventArgs args)
        {
            IsDrillMode = false;
            _entityIntf.BackToMainView();
        }


        private bool IsDrillMode
        {
            get
            {
                return _isDrillMode;
            }
            set
            {
                _isDrillMode = value;
                RaisePropertyChanged("CommandElements");
                RaisePropertyChanged("ExtraCommandElements");
            }
        }

        private void ReactiveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.SaveAs)
            {
                e.CanExecute = _entityIntf.IsBrandNew || NextSID(_entityIntf.ID).HasValue;
            }
        }


        private void AttachAddons(AddonLoader addonLoader)
        { 
            var area = AddonMapper.SchemaToArea(_entityIntf.SchemaType, EntityAreaType.Edit);

            addonLoader.GetWorkers(area).AddToDisposer(this);
            PanelsContainer panelsContainer = addonLoader.GetPanels(area);

            panelsContainer.AddToDisposer(this);
            panelsContainer.Expanders.ForEach(_ =>
            {
            }); 


            _entityIntf.AddonDataObserver = addonLoader.AddonChangeObserver;
            if (panelsContainer.Expanders.Count() <= 0)
            {
                return;
            }
            _entityIntf.AddonPanels = panelsContainer.Expanders;
        }




        public string ReturnToState
        {
            get;
            set;
        }

        #region Fun with F12

        // F12 support
        public List<long> SIDs { get; set; }

        protected override IEnumerable<CommandElement> GetCommandElements()
        {
            if (IsDrillMode)
            {
                return new List<CommandElement>()
                {
                    new CommandElement()
                    {
                        Caption = "Back",
                        Command = ShellCommands.GoBack,
                        IsDefault = true
                    }
                };
            }
            else
            {
                List<CommandElement> commands = new List<CommandElement>()
                {
                    new CommandElement()
                    {
                        Caption = OKText,
                        Command = ApplicationCommands.Save,
                        IsDefault = true
                    },
                    new CommandElement()
                    {
                        Caption = CancelText,
                        Command = ApplicationCommands.Close,
                        IsCancel = true
                    }
                };
                if (_includeBackToMainView)
                {
                    //insert into 0
                    commands.Insert(0, new CommandElement()
                        {
                            Caption = "Back",
                            Command = ShellCommands.BackToMainView
                        }
                    );
                }
                return commands;
            }
        }



        protected override IEnumerable<CommandElement> GetExtraCommandElements()
        {
            if (!F12States.Contains(_replState) || IsDrillMode || !Service.ExtraCommandEnable)
                return null;

            return new List<CommandElement>
            {
                new CommandElement()
                {
                    Caption = _entityIntf.IsBrandNew ? "Save & New" : "Save & Next",
                    Command = ApplicationCommands.SaveAs,
                    ToolTip = "F12"
                }
            };
        }

        private long? NextSID(long sid)
        {
            if (SIDs == null)
            {
                return null;
            }
            var index = SIDs.IndexOf(sid);
            if (index < 0 || index + 1 >= SIDs.Count)
            {
                return null;
            }
            return SIDs[index + 1];
        }

        private string SaveAndNextCommand()
        {
            if (_entityIntf.IsBrandNew)
            {
                return "saveandnew";
            }

            var nextSID = NextSID(_entityIntf.ID);
            if (!nextSID.HasValue)
            {
                return "saveandnext 0";
            }

            return "saveandnext " + nextSID;
        }

        #endregion

        internal event EventHandler<EntityEventArgs> SavedSuccess;
        void CloseSuccessful(ExecutedRoutedEventArgs args)
        {
            if (args.Command == ApplicationCommands.Save && SavedSuccess != null)
                SavedSuccess(this, new EntityEventArgs(((EntityVM)Entity).Data));
            if (!string.IsNullOrEmpty(ReturnToState))
            {
                Service.REPLCommand(ReturnToState);
            }
            // The engine has saved or closed the entity: the overlay takes the edit off.
            if (args.Command == ApplicationCommands.Save)
                OKExecute(null);
            else
                CancelExecute(null);
        }
    }
}
