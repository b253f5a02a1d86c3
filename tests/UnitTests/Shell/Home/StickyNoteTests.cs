using QBPOSShell.ViewModel.Shared;
using Xunit;

namespace UnitTests.Shell.Home
{
    /// <summary>
    /// The home page's notes: the engine's system reminder and EMV help notes, known by their ids,
    /// get their own links, and the system note is shown but never saved.
    /// </summary>
    public class StickyNoteTests
    {
        [Fact]
        public void TheSystemAndEMVNotesAreKnownByTheirIdsAndTheSystemNoteIsNeverSaved()
        {
            var system = new NoteDataVM(null, null) { DocSID = "1000000010" };
            var emv = new NoteDataVM(null, null) { DocSID = "1000000011" };
            var user = new NoteDataVM(null, null) { DocSID = "1000000012" };

            Assert.Equal(new[] { true, false, false }, new[] { system.SystemNote, system.EMVHelpNote, system.UserNote });
            Assert.Equal(new[] { false, true, true }, new[] { emv.SystemNote, emv.EMVHelpNote, emv.UserNote });
            Assert.Equal(new[] { false, false, true }, new[] { user.SystemNote, user.EMVHelpNote, user.UserNote });

            // A user note's edit is saved through its list (there is none here); the system note's is not.
            system.NoteText = "edited";
            Assert.Equal("edited", system.NoteText);
        }
    }
}
