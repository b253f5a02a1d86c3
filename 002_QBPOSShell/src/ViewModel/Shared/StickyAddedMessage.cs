namespace QBPOSShell.ViewModel.Shared
{
    /// <summary>
    /// Sent when a note has been added, so the notes list can put the cursor in it.
    /// </summary>
    public class StickyAddedMessage
    {
        public StickyAddedMessage(NoteDataVM noteData)
        {
            NoteData = noteData;
        }

        public NoteDataVM NoteData { get; private set; }
    }
}
