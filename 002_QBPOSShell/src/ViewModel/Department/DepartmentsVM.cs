/*
 * Drives the department list screen. It extends GeneralListVM with EditDepartmentVM as the editor
 * for each record, and it fills in the labels, state key and trace area that the base uses. It
 * builds the side button panel from its own commands plus add-on buttons for the department area.
 * Export, report and print actions pass work to the POS service as text REPL commands built from
 * the current selection. Create, edit and delete are allowed only when the base rule, a per-action
 * ACL scope right and the current store being HQ all hold. The sid constructor does the basic
 * setup first, then adds filter setup and an optional jump to one record.
 */
namespace QBPOSShell.ViewModel.Department
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Autofac;

    using Intuit.LORVIVIO.AddonContracts;
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.QBPOSInterop;
    using Intuit.LORVIVIO.QBPOSInterop.ACL;

    using QBPOSShell.Presentation.Controls;
    using QBPOSShell.Utils;
    using QBPOSShell.ViewModel.Shared;

    using DelegatingCommand = QBPOSShell.Presentation.Controls.DelegatingCommand;

    public class DepartmentsVM : GeneralListVM<EditDepartmentVM>
    {
        /// <summary>
        /// Edit-state key given to the base as EntityEditState; EditDepartmentVM passes the same
        /// literal to its own base.
        /// </summary>
        const string DepartmentREPLState = @"QBPOS\Department";

        readonly Preferences _preferences;
        public DelegatingCommand ExportDepartmentToExcelCommand { get; private set; }
        public DelegatingCommand IwtShowModalCommand { get; private set; }
        public DelegatingCommand IWTReprintCmd { get; private set; }

        /// <summary>
        /// Reads the command properties when it is called, so it must run only after the
        /// constructor has assigned them; otherwise the buttons would get null commands. Edit has
        /// no fixed caption: GetCaption asks EditCaption each time. The Reports button passes
        /// "reports", which ExecuteIwtShowModalCommand handles on its own path.
        /// </summary>
        IEnumerable<IDesignableCommand> DesignableCommands()
        {
            return new Collection<IDesignableCommand>
                    {
                        new SideCommand
                            {
                                Caption = "Copy",
                                ID = "Copy",
                                Command = CopyCommand,
                                Defaultness = Defaultness.PrimaryAction
                            },
                        new SideCommand
                            {
                                Caption = "Delete",
                                ID = "Delete",
                                Command = DeleteCommand,
                                Defaultness = Defaultness.PrimaryAction
                            },
                        new SideCommand
                            {
                                Caption = "Add",
                                ID = "Add",
                                Command = NewCommand
                            },
                        new SideCommand
                            {
                                ID = DefaultEditCaption,
                                Command = EditCommand,
                                GetCaption = () => EditCaption
                            },
                         new SideCommand
                            {
                                Caption = "Export to Excel",
                                ID = "Excel",
                                Command = ExportDepartmentToExcelCommand,
                                Parameter = "ExportDepartmentsToExcel"
                            },
                        new SideCommand
                            {
                                Caption = "Reports",
                                ID = "Reports",
                                Command = IwtShowModalCommand,
                                Parameter = "reports",
                                Defaultness =  Defaultness.PrimaryAction
                            },
                        new SideCommand
                            {
                                Caption = "Print",
                                ID = "Print",
                                Command = IWTReprintCmd
                            },
                    };
        }

        /// <summary>
        /// Chains to the other constructor for all setup, then populates the filter; a sid of 0
        /// skips NavigateTo, so the list opens with no record targeted.
        /// </summary>
        public DepartmentsVM(IComponentContext context, long sid)
            : this(context)
        {
            PopulateFilterWithSort();

            if (sid != 0)
            {
                NavigateTo(sid);
            }
        }

        public DepartmentsVM(IComponentContext context)
            : base(context, "department")
        {
            EntityEditState = DepartmentREPLState;
            EntityName = "Department";
            SideButtonsAreaName = "Department";
            EntityNamePlural = "Departments";
            DetailCaption = "Departments Detail";
            TraceArea = "Department";

            // Sent after TraceArea is set, so the message carries the area "Department".
            Messenger.SendMessage(new ViewOpened { Area = TraceArea });

            _preferences = context.Resolve<Preferences>();
            ReportArea = "Deparment";

            this.ExportDepartmentToExcelCommand = new DelegatingCommand
            {
                ExecuteRequested = ExecuteExportToExcel,
                CanExecuteRequested = CanExecuteExportToExcel
            };

            this.IwtShowModalCommand = new DelegatingCommand
            {
                ExecuteRequested = ExecuteIwtShowModalCommand,
                CanExecuteRequested = CanExecuteIwtShowModalCommand
            };

            this.IWTReprintCmd = new DelegatingCommand
            {
                ExecuteRequested = ExecuteIWTReprintCmd
            };

            // Built last, once all three commands exist; the built-in buttons come first and the
            // add-on buttons for POSArea.Department follow them.
            this.SideCommands = new SideCommands(
                "Department_Buttons",
                POSService,
                DesignableCommands().Concat(AddonSideButtons(POSArea.Department)),
                Preferences);
        }


        /// <summary>
        /// Sends both the selected SIDs and CurrentCommaSIDs, joined by a pipe: with selection
        /// string S and current string C, the REPL text is "ShowModal ExportDepartmentsToExcel
        /// S|C".
        /// </summary>
        private void ExecuteExportToExcel(object obj)
        {
            string ExportStringForSIDs = ServiceHelper.SelectedSIDsToString(SelectionReceiver);
            POSService.REPLCommand(string.Format("ShowModal ExportDepartmentsToExcel {0}|{1}", ExportStringForSIDs, CurrentCommaSIDs));
        }

        /// <summary>
        /// Enabled only by the ECL feature flag; an empty selection does not disable it.
        /// </summary>
        private bool CanExecuteExportToExcel(object arg)
        {
            return Acl.Ecl[@"feature/showmodal/ExportDepartmentsToExcel"];
        }
        /// <summary>
        /// This method and the two overrides below follow one pattern: base rule AND scope right
        /// AND HQ store. Because &amp;&amp; stops at the first false, the ACL and store lookups run
        /// only when the base allows the action.
        /// </summary>
        protected override bool CanDoNew()
        {
            // Can Create Dept if store is HQ, otherwise 
            // Non HQ store can't create dept by very reason
            return base.CanDoNew() && Acl.Scl[ScopeItem.CreateDepartment] && Preferences.Stores.IsCurrentStoreHq;
        }
        protected override bool InternalCanEdit()
        {
            // Can Edit Dept if store is HQ, otherwise 
            // Non HQ store can't create dept by very reason
            return base.InternalCanEdit() && Acl.Scl[ScopeItem.EditDepartment] && Preferences.Stores.IsCurrentStoreHq;
        }
        protected override bool CanDoDelete()
        {
            // Can Delete Dept if store is HQ, otherwise 
            // Non HQ store can't create dept by very reason
            return base.CanDoDelete() && Acl.Scl[ScopeItem.DeleteDepartment] && Preferences.Stores.IsCurrentStoreHq;
        }
        /// <summary>
        /// Pack URI into the presentation assembly's resources; renaming the image there breaks
        /// this path at run time.
        /// </summary>
        protected override Uri AreaImageSourceUri()
        {
            return new Uri("pack://application:,,,/QBPOSShell.Presentation;Component/Image/AreaImages/24x24_Departments.png");
        }

        /// <summary>
        /// The parameter is cast, so it must be a string or null. "reports" runs inside
        /// FakeSwitchableExecute; any other value, including null, which fails the equality test,
        /// calls ExecuteShowModalCommand directly.
        /// </summary>
        private void ExecuteIwtShowModalCommand(object obj)
        {
            if ((string)obj == "reports")
            {
                FakeSwitchableExecute(() =>
                {
                    POSCommands.ExecuteShowModalCommand((string)obj);
                });
            }
            else
            {
                POSCommands.ExecuteShowModalCommand((string)obj);
            }
        }

        /// <summary>
        /// Hands the enablement check for the given modal name to POSCommands.
        /// </summary>
        private bool CanExecuteIwtShowModalCommand(object arg)
        {
            return POSCommands.CanExecuteShowModalCommand((string)arg);
        }


        /// <summary>
        /// Unlike the export, this sends only the selected SIDs, appended after "PrintList
        /// Department ".
        /// </summary>
        private void ExecuteIWTReprintCmd(object obj)
        {
            string sids = Intuit.LORVIVIO.QBPOSInterop.ServiceHelper.SelectedSIDsToString(SelectionReceiver);
            this.POSService.REPLCommand("PrintList Department " + sids);
        }

    }
}
