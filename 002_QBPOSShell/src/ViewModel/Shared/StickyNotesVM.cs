/*
 * Keeps the notes list for the shell: it reads all notes from the POS service, orders the system
 * reminder and EMV help notes first, and exposes a search-filtered copy through an observable
 * wrapper. Two lists are kept side by side: _listItems holds every loaded note and
 * _filteredListItems the ones matching SearchTerm, and changes reach bindings as collection
 * notices on the wrapper plus a Title refresh. Add, edit and remove send text queries to the
 * service and then patch the lists locally, while change notices for the notes entity reload
 * everything and a reminders-reload event swaps in only the system note. View mode and collapse
 * state are kept in user settings.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using System.Xml.Linq;

namespace QBPOSShell.ViewModel.Shared
{
    public class StickyNotesVM : RegionViewModel
    {
        private readonly IComponentContext _context;
        private readonly POSServiceAppHandler _appSrvHndler;
        public POSService Service { get; set; }
        protected POSCommands POSCommands { get; set; }

        private bool _isMessagesCollapsed;

        public DelegatingCommand ToggleMessages { get; private set; }

        private readonly List<NoteDataVM> _listItems = new List<NoteDataVM>();

        public ObservableWrapper ListItems
        {
            get { return _filteredResults; }
        }

        private readonly List<NoteDataVM> _filteredListItems = new List<NoteDataVM>();

        private ServiceSchema _schema;
        private bool _notesLoaded;

        public StickyNotesVM(IComponentContext context, bool isEmbedded)
        {
            _context = context;
            this._appSrvHndler = _context.Resolve<POSServiceAppHandler>();
            this.Service = _context.Resolve<POSService>();
            // Any change to the notes entity reloads the whole list, on the UI dispatcher so the
            // bound collections are touched from the UI thread.
            this.Service.ChangeSub.Where(lc => lc.EntityType == SchemaType.Notes).ObserveOnDispatcher().Subscribe(lc =>
            {
                LoadNotes();
            }).AddToDisposer(this);

            POSCommands = context.Resolve<POSCommands>();
            // Add, remove and edit are only allowed while the POS command layer reports the
            // application ready.
            AddNewNote = new DelegatingCommand { ExecuteRequested = ExecuteAddNewNote, CanExecuteRequested = CanExecuteRepl };
            RemoveNote = new DelegatingCommand { ExecuteRequested = ExecuteRemoveNote, CanExecuteRequested = CanExecuteRepl };
            EditNote = new DelegatingCommand { ExecuteRequested = ExecuteEditNote, CanExecuteRequested = CanExecuteRepl };
            ToggleView = new DelegatingCommand { ExecuteRequested = ExecuteToggleView };
            GoToInventoryReminders = new DelegatingCommand { ExecuteRequested = ExecuteGoToInventoryReminders, CanExecuteRequested = CanExecuteGoToInventoryReminders };
            GoToEMVLearnMore = new DelegatingCommand { ExecuteRequested = ExecuteGoToEMVLearnMore };

            this.IsEmbedded = isEmbedded;
            _filteredResults = new ObservableWrapper(_filteredListItems);
            // The stored setting records list mode, so sticky mode is its inverse;
            // ExecuteToggleView writes it back the same way.
            StickyVisible = !Properties.Settings.Default.StickyVisibleAsList;
            if (this.IsEmbedded)
            {
                // Only the embedded view restores its collapsed state from settings; the dialog
                // copy starts expanded.
                this.IsMessagesCollapsed = Properties.Settings.Default.Messages_Collapsed;
            }
            ToggleMessages = new DelegatingCommand { ExecuteRequested = ExecuteToggleMessages };
            Service.EventSub.Where(evt => evt.Equals("SYS:ReloadReminders")).ObserveOnDispatcher().Subscribe(HandleReloadReminders).AddToDisposer(this);
        }

        /// <summary>
        /// Rereads every note but keeps only the fresh system note, which replaces the old one at
        /// the top of the full list; other notes are left as they were. Without a loaded schema
        /// nothing has been read yet, so there is nothing to refresh.
        /// </summary>
        private void HandleReloadReminders(string s)
        {
            if (_schema == null)
                return;

            var tmpDataList = ServiceHelper.ReadDataList(Service, _schema);
            var tmpVMList = tmpDataList.Select(InitializeNoteVMFromServiceData).ToList();
            var existingSystemNoteVM = _listItems.Find(x => x.SystemNote);
            if (existingSystemNoteVM != null)
                _listItems.Remove(existingSystemNoteVM);

            var reloadedSystemNoteVM = tmpVMList.Find(x => x.SystemNote);
            if (reloadedSystemNoteVM == null)
                return;

            _listItems.Insert(0, reloadedSystemNoteVM);
            UpdateFilteredResults();
            // An empty property name tells bindings that every property, Title and ListItems
            // included, may have changed.
            RaisePropertyChanged("");
        }

        private void ExecuteToggleMessages(object obj)
        {
            this.IsMessagesCollapsed = !this.IsMessagesCollapsed;
        }

        /// <summary>
        /// Every set, even to the same value, raises a change and stores the value in settings.
        /// </summary>
        public bool IsMessagesCollapsed
        {
            get { return _isMessagesCollapsed; }
            set
            {
                _isMessagesCollapsed = value;
                RaisePropertyChanged("IsMessagesCollapsed");
                Properties.Settings.Default.Messages_Collapsed = value;
            }
        }

        bool CanExecuteRepl(object sender)
        {
            return this.POSCommands.CanExecuteShowModalCommand("IsApplicationReady");
        }
        bool CanExecuteGoToInventoryReminders(object arg)
        {
            return this.POSCommands.CanExecuteShowModalCommand("reminders");
        }
        void ExecuteGoToInventoryReminders(object obj)
        {
            this.POSCommands.ExecuteCommand("ShowModal", "reminders");
        }
        void ExecuteGoToEMVLearnMore(object obj)
        {
            this.POSCommands.ExecuteCommand("EMVReceiptHelpcontext", "15057");
        }

        /// <summary>
        /// Runs from NoteDataVM.NoteText on each text change: stamps the current user as author and
        /// the current local time, then sends the whole note as XML in a put to note/{DocSID}.
        /// LastModified uses the sortable "s" format, which carries no time zone.
        /// </summary>
        private void ExecuteEditNote(Object obj)
        {
            NoteDataVM notevm = obj as NoteDataVM;
            if (notevm == null)
                return;

            notevm.Author = _appSrvHndler.UserName.Value;
            notevm.LastModified = DateTime.Now;

            XElement rootNode = new XElement("Note");
            rootNode.Add(new XElement("Clerk", notevm.Clerk));
            rootNode.Add(new XElement("EventMessage", notevm.NoteText));
            rootNode.Add(new XElement("LastModified", notevm.LastModified.ToString("s")));

            String retCode = this.Service.SimpleRESTQuery(String.Format("put note/{0} {1}", notevm.DocSID, rootNode), false);
        }

        /// <summary>
        /// Removes the note from both lists and tells bindings about that single item; Title is
        /// refreshed even when no note had that SID.
        /// </summary>
        private void DeleteNoteBySID(String sid)
        {
            List<NoteDataVM> tmpListItems = _listItems.ToList();
            NoteDataVM tmpNote = tmpListItems.Find(a => a.DocSID == sid);
            if (tmpNote != null)
            {
                this._listItems.Remove(tmpNote);
                this._filteredListItems.Remove(tmpNote);
                this._filteredResults.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, tmpNote));
                Service.ProcessChanges();
            }
            RaisePropertyChanged("Title");
        }

        private void ExecuteRemoveNote(Object obj)
        {
            // The command parameter is taken as the DocSID itself, so the view has to pass the
            // note's SID rather than the note object.
            String sid = obj.ToString();
            NoteDataVM tmpNote = _listItems.Find(a => a.DocSID == sid);
            if (tmpNote != null)
            {
                // The system note is not deleted on the service; it is only dropped from the local
                // lists until the next load brings it back.
                if (!tmpNote.SystemNote)
                {
                    String retCode = this.Service.SimpleRESTQuery(String.Format("delete note/{0}", tmpNote.DocSID), false);
                }
                DeleteNoteBySID(sid);
            }
        }

        private void ExecuteToggleView(object obj)
        {
            StickyVisible = !StickyVisible;
            Properties.Settings.Default.StickyVisibleAsList = !this.StickyVisible;
        }

        /// <summary>
        /// Posts a new note with the trimmed current user as clerk and a single-space message, and
        /// takes the service reply as the new note's id. A null or non-numeric reply adds nothing.
        /// On success the note is read back, appended to both lists regardless of SearchTerm, and
        /// announced with a StickyAddedMessage.
        /// </summary>
        private void ExecuteAddNewNote(Object obj)
        {
            XElement rootNode = new XElement("Note");
            rootNode.Add(new XElement("Clerk", _appSrvHndler.UserName.Value.Trim()));
            rootNode.Add(new XElement("EventMessage", " "));

            String retCode = this.Service.SimpleRESTQuery(String.Format("post note/current {0}", rootNode), false);
            if (retCode == null)
                return;

            long id;
            if ((Int64.TryParse(retCode, out id)))
            {
                this.NotesLoaded = true;
                var serviceData = new ServiceData(null, _schema, Service) { Id = id };
                ServiceHelper.ReadServiceData(Service, serviceData);

                NoteDataVM newNote = InitializeNoteVMFromServiceData(serviceData);

                _listItems.Add(newNote);
                _filteredListItems.Add(newNote);
                _filteredResults.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newNote));
                RaisePropertyChanged("Title");

                Service.ProcessChanges();

                Intuit.LORVIVIO.Common.Messenger.SendMessage(new StickyAddedMessage(newNote));
            }
        }

        /// <summary>
        /// Initializing is set first in the initializer and cleared at the end, so assigning
        /// NoteText from the service does not run EditNote and save the note again. DocSID is
        /// assigned before NoteText, which the NoteText setter needs.
        /// </summary>
        private NoteDataVM InitializeNoteVMFromServiceData(ServiceData serviceData)
        {
            var noteVM = new NoteDataVM(this, _context.Resolve<AccessControlList>())
            {
                Initializing = true,
                DocSID = serviceData.GetFieldValue("DocSID").ToString(),
                Author = (String)serviceData.GetFieldValue("Clerk"),
                LastModified = (DateTime)serviceData.GetFieldValue("LastModified"),
                NoteText = (String)serviceData.GetFieldValue("EventMessage"),
                RemoveNote = RemoveNote
            };

            //Set SystemAction button for the System Reminder and EMVHelp notes
            if (noteVM.SystemNote)
            {
                noteVM.SystemActionLinkTitle = "Go to Inventory Reminders";
                noteVM.PerformSystemAction = GoToInventoryReminders;
            }
            else if (noteVM.EMVHelpNote)
            {
                noteVM.EMVActionLinkTitle = "Learn more";
                noteVM.PerformEMVAction = GoToEMVLearnMore;
            }

            noteVM.Initializing = false;
            return noteVM;
        }

        public ICommand AddNewNote { get; private set; }
        public ICommand RemoveNote { get; private set; }
        public ICommand EditNote { get; private set; }
        public ICommand ToggleView { get; private set; }
        public bool IsEmbedded { get; private set; }
        protected ICommand GoToInventoryReminders { get; private set; }
        protected ICommand GoToEMVLearnMore { get; private set; }

        private bool _stickyVisible = true;
        public bool StickyVisible
        {
            get { return _stickyVisible; }
            set
            {
                if (_stickyVisible != value)
                {
                    _stickyVisible = value;
                    RaisePropertyChanged("StickyVisible");
                    RaisePropertyChanged("ListVisible");
                }
            }
        }

        public bool ListVisible
        {
            get { return !StickyVisible; }
        }
        public void Connected()
        {
            LoadNotes();
        }

        public void Disconnected()
        {
            //We need to clear the old data and then reload new in case of offline -> online
            //Since QG data is not there when loading offline.
            _filteredListItems.Clear();
            // Only the filtered list is cleared here; _listItems is emptied by LoadNotes when
            // Connected runs.
            _filteredResults.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Appends every note from the service, loading the notes schema on first use, then moves
        /// the system note to index 0 and the EMV help note right after it. Example: loaded order
        /// A, EMV, System becomes System, EMV, A; with no system note, i stays 0 and EMV goes
        /// first.
        /// </summary>
        private void LoadUserNotes()
        {
            int i = 0;
            if (_schema == null)
                _schema = SchemaHelper.GetNotesSchema(Service);
            var tmpDataList = ServiceHelper.ReadDataList(Service, _schema);
            foreach (var r in tmpDataList)
            {
                _listItems.Add(InitializeNoteVMFromServiceData(r));
            }
            var systemNoteVM = _listItems.Find(x => x.SystemNote);
            if (systemNoteVM != null)
            {
                _listItems.Remove(systemNoteVM);
                _listItems.Insert(i, systemNoteVM);
                i += 1;
            }
            var EMVNoteVM = _listItems.Find(x => x.EMVHelpNote);
            if (EMVNoteVM != null)
            {
                _listItems.Remove(EMVNoteVM);
                _listItems.Insert(i, EMVNoteVM);
            }
        }

        /// <summary>
        /// Rebuilds from scratch: the full list is cleared before reading so repeated loads do not
        /// duplicate notes.
        /// </summary>
        private void LoadNotes()
        {
            NotesLoaded = false;
            _listItems.Clear();
            LoadUserNotes();
            UpdateFilteredResults();
            // update the listitems
            RaisePropertyChanged("");
        }

        /// <summary>
        /// An empty or null SearchTerm keeps every note; otherwise a note is kept when its text
        /// contains the term ignoring case, and notes with null text are dropped. Example: term
        /// "call" keeps "Call back" and "Recall" but not "Order". A Reset notice follows because
        /// the whole filtered list was rebuilt.
        /// </summary>
        private void UpdateFilteredResults()
        {

            this.NotesLoaded = false;
            _filteredListItems.Clear();
            _filteredListItems.AddRange(_listItems.FindAll(a =>
                   (String.IsNullOrEmpty(SearchTerm) || (a.NoteText != null && a.NoteText.IndexOf(this.SearchTerm, StringComparison.OrdinalIgnoreCase) != -1))));

            _filteredResults.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            RaisePropertyChanged("Title");
        }

        public bool NotesLoaded
        {
            get { return _notesLoaded; }
            set
            {
                if (_notesLoaded != value)
                {
                    _notesLoaded = value;
                    RaisePropertyChanged("NotesLoaded");
                }
            }
        }

        private string _searchTerm;
        /// <summary>
        /// Each new term rebuilds the filtered list at once; setting the same term again does
        /// nothing.
        /// </summary>
        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                if (_searchTerm != value)
                {
                    _searchTerm = value;
                    this.UpdateFilteredResults();
                    RaisePropertyChanged("SearchTerm");
                }
            }
        }

        private readonly ObservableWrapper _filteredResults;

        /// <summary>
        /// Without a search term the filtered list is counted: 0 gives "No messages", 1 gives "1
        /// Message", 4 gives "Messages (4)". With a term the full list is counted again using the
        /// same match as UpdateFilteredResults, giving for example "2 messages containing".
        /// </summary>
        public string Title
        {
            get
            {
                int count = this.ListItems == null ? 0 : this.ListItems.Count;
                if (string.IsNullOrEmpty(this.SearchTerm))
                {
                    switch (count)
                    {
                        case 0:
                            return "No messages";
                        case 1:
                            return string.Format("{0} Message", count);
                        default:
                            return string.Format("Messages ({0})", count);
                    }
                }

                count = _listItems.Count(a => string.IsNullOrEmpty(this.SearchTerm) || (a.NoteText != null && a.NoteText.IndexOf(this.SearchTerm, StringComparison.OrdinalIgnoreCase) != -1));
                switch (count)
                {
                    case 0:
                        return "No messages containing";
                    case 1:
                        return string.Format("{0} message containing", count);
                    default:
                        return string.Format("{0} messages containing", count);
                }
            }
        }


    }
}
