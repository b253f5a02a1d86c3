/*
 * Holds one sticky note for display and editing, owned by a StickyNotesVM that builds it from
 * service data. Editing the text of a user note calls back into the parent's EditNote command,
 * which stamps author and time and saves the note; the Initializing flag holds this off while the
 * parent fills in fields. Two fixed DocSID values mark the system reminder note and the EMV help
 * note, which the parent gives extra action links; only the system note counts as not a user note.
 */
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace QBPOSShell.ViewModel.Shared
{
    public class NoteDataVM : ViewModelBase
    {
        private readonly StickyNotesVM _parentVM;

        private string _noteText;
        private string _author;
        private string _clerk;
        private DateTime _lastModified;

        public AccessControlList Acl { get; private set; }

        public NoteDataVM(StickyNotesVM parentVM, AccessControlList acl)
        {
            _parentVM = parentVM;
            Acl = acl;
        }

        public string Clerk
        {
            set
            {
                if (_clerk != value)
                {
                    _clerk = value;
                    RaisePropertyChanged("Clerk");
                }
            }
            get { return _clerk; }
        }

        /// <summary>
        /// Setting Author also copies the value into Clerk; reading it returns the clerk with a " -
        /// " prefix (clerk "Admin" gives " - Admin") or null when no clerk is set.
        /// </summary>
        public string Author
        {
            set
            {
                if (_author != value)
                {
                    _author = value;
                    RaisePropertyChanged("Author");
                    Clerk = value;
                }
            }
            get
            {
                if (Clerk != null)
                {
                    return " - " + Clerk;
                }
                return null;
            }
        }

        public string NoteText
        {
            get { return _noteText; }
            set
            {
                if (_noteText != value)
                {
                    _noteText = value;
                    // SystemNote is checked first and reads DocSID, so DocSID must be set before
                    // NoteText; the parent's object initializer keeps that order. System notes and
                    // notes still initializing are not saved back.
                    if (!this.SystemNote && !Initializing)
                        _parentVM.EditNote.Execute(this);
                    RaisePropertyChanged("NoteText");
                }
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1921:NoMagicValues")] //Magic Value for POS
        public bool SystemNote
        {
            // Compared case-insensitively against a fixed DocSID; a null DocSID throws here, since
            // Equals is called on it.
            get { return this.DocSID.Equals("1000000010", StringComparison.OrdinalIgnoreCase); }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1921:NoMagicValues")] //Magic Value for POS
        public bool EMVHelpNote
        {
            get { return this.DocSID.Equals("1000000011", StringComparison.OrdinalIgnoreCase); }
        }

        public bool UserNote
        {
            // Only the system note is excluded, so the EMV help note still counts as a user note.
            get { return !SystemNote; }
        }

        public string SystemActionLinkTitle
        {
            get;
            set;
        }

        public ICommand PerformSystemAction
        {
            get;
            set;
        }

        public string EMVActionLinkTitle
        {
            get;
            set;
        }

        public ICommand PerformEMVAction
        {
            get;
            set;
        }

        public string DocSID
        {
            get;
            set;
        }

        public DateTime LastModified
        {
            get { return _lastModified; }
            set
            {
                _lastModified = value;
                RaisePropertyChanged("LastModified");
            }
        }

        public ICommand RemoveNote
        {
            get;
            set;
        }

        /// <summary>
        /// Set true by the parent while it fills the note from service data, so NoteText changes
        /// then do not trigger a save.
        /// </summary>
        public bool Initializing { get; set; }

        public bool NotesLoaded
        {
            get { return _parentVM.NotesLoaded; }
        }
    }
}
