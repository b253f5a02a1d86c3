/*
 * Shows the notes list as a standalone dialog by wrapping a non-embedded StickyNotesVM in
 * CombinedDlgVM with the caption "Messages".
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Collections.Generic;

namespace QBPOSShell.ViewModel.Shared
{
    public class StickyNotesDlgVM : CombinedDlgVM
    {
        public StickyNotesDlgVM(IComponentContext context) :
            base(context.Resolve<POSService>(), new StickyNotesVM(context, false), false)
        {
            this.Caption = "Messages";
        }

        public IEnumerable<CommandElement> CommandElements
        {
            get
            {
                // A new list is built on every read: New runs the wrapped notes model's
                // AddNewNote, and Close runs the dialog's Cancel and is marked as the cancel
                // button.
                var list = new List<CommandElement>()
                {
                    new CommandElement() {Caption = "New", Command = ((StickyNotesVM) Entity).AddNewNote},
                    new CommandElement() {Caption = "Close", Command = Cancel, IsCancel = true},
                };
                return list;
            }
        }
    }
}
