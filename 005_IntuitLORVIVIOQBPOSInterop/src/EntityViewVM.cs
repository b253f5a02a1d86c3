/*
 * View-only dialog over an EntityContentVM, with an OK button labelled Edit and a Cancel button
 * labelled Close. DrillDown and GoBack commands arriving through the base ReactiveVM are passed to
 * the content. A drill down that the content accepts switches the dialog to a single Back button.
 * GoBack restores the normal buttons before the content resets its overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /* ----------------------------------------------------------------------------
    ** A viewmodel for an EntityViewDlg control, this maintains the viewmodel object
    * --------------------------------------------------------------------------*/
    public class EntityViewVM : CombinedDlgVM
    {
        private readonly EntityContentVM _entity;
        private bool _isDrillMode;

        /* ----------------------------------------------------------------------------
        ** Construct a new Entity View Dialog view model class
        * --------------------------------------------------------------------------*/
        public EntityViewVM(POSService service, EntityContentVM entity) : base(service, entity)
        {
            _entity = entity;
            OKText = "Edit";
            CancelText = "Close";
            Reactive.Commands.Where(cmd => cmd.Command == ShellCommands.DrillDown).MarkHandled().Subscribe(HandleDrillDown);
            Reactive.Commands.Where(cmd => cmd.Command == ShellCommands.GoBack).MarkHandled().Subscribe(HandleGoBack);
        }

        private void HandleDrillDown(ExecutedRoutedEventArgs args)
        {
            // Drill mode starts only when the content reports that it handled the parameter; a
            // false return leaves the buttons unchanged.
            if (_entity.DrillDown(args.Parameter))
            {
                IsDrillMode = true;
            }
        }
        
        private void HandleGoBack(ExecutedRoutedEventArgs args)
        {
            // Drill mode is left before the content's GoBack runs, so the buttons switch back even
            // when the content has no overlay to clear.
            IsDrillMode = false;
            _entity.GoBack();
        }

        /* ----------------------------------------------------------------------------
        ** Determines whether the parent dialog allows for the drill down mode
        * --------------------------------------------------------------------------*/
        private bool IsDrillMode
        {
            get { return _isDrillMode; }
            set
            {
                _isDrillMode = value;
                // The change is raised for CommandElements rather than for this flag, because the
                // button list is what depends on it.
                RaisePropertyChanged("CommandElements");
            }
        }

        /* ----------------------------------------------------------------------------
        ** Determines whether the parent dialog allows for the Hide Edit option  
        * --------------------------------------------------------------------------*/
        public bool HideEdit { get; set; }

        /* ----------------------------------------------------------------------------
        ** Determines whether the Ok Button should be enabled
        * --------------------------------------------------------------------------*/
        public override bool OkExecuteEnabled(object arg)
        {
            // The cast holds because the constructor accepts only an EntityContentVM as the
            // entity; OK stays disabled whenever the content refuses edits.
            return base.OkExecuteEnabled(arg) && ((EntityContentVM)Entity).CanEdit();
        }

        /* ----------------------------------------------------------------------------
        ** Override the captions based on drill down mode and entity
        * --------------------------------------------------------------------------*/
        protected override IEnumerable<CommandElement> GetCommandElements()
        {
            // In drill mode the base buttons and HideEdit are ignored, and Back is the only
            // command and the default one.
            if (IsDrillMode)
            {
                return new List<CommandElement>()
                        {
                            new CommandElement
                                {
                                    Caption = "Back", 
                                    Command = ShellCommands.GoBack,
                                    IsDefault = true
                                }
                        };
            }

            // HideEdit removes only the OK (Edit) button and keeps every other base button.
            return !HideEdit ? base.GetCommandElements() : base.GetCommandElements().Where(ce => ce.Command != OK);
        }
    }
}
