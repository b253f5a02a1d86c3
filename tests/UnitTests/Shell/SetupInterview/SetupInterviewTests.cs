/*
 * Tests setup-interview rules that need no running engine. One test covers a hardware row, whose
 * text and button change once it has preferences. One covers a card status, split on its newline,
 * whose hide label depends on the tender command's status. One covers an engine state and action
 * set from their names as strings.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.ViewModel;
using Xunit;

namespace UnitTests.Shell.SetupInterview
{
    /// <summary>
    /// The setup interview's rules that run without the engine: the hardware rows, the card status
    /// lines and the engine state that blocks signing out.
    /// </summary>
    public class SetupInterviewTests
    {
        [Fact]
        public void AHardwareRowShowsItsDeviceOnlyOnceItHasPreferences()
        {
            // Value is set first, but the row still shows the placeholder prompt because
            // PrefExists is not yet set.
            var row = new HardwareItem { DeviceTitle = "Cash Drawer", Value = "Drawer 1" };
            Assert.Equal("Click Setup to use this device", row.Value);
            Assert.Equal("Setup", row.ButtonText);

            // Setting PrefExists alone makes the stored device name appear and changes the button
            // text.
            row.PrefExists = true;
            Assert.Equal("Drawer 1", row.Value);
            Assert.Equal("Configure / Test", row.ButtonText);
            // A row built with only LineLabel is expected to offer no setup button.
            Assert.False(new HardwareItem { LineLabel = "Receipts" }.ShowSetupButton);
        }

        [Fact]
        public void TheCardStatusSplitsInTwoLinesAndOffersHideWhileTheCommandRuns()
        {
            var status = new EFTCardProcessStatus(null, null) { CanShowHideLabel = true };
            // The text before the newline becomes line one, and the troubleshooter prompt after it
            // shows the troubleshooter link instead of a second status line.
            status.CardProcessStatus = "Declined\nClick here to launch EFT Troubleshooter";
            Assert.Equal("Declined", status.CardProcessStatus1);
            Assert.True(status.IsEFTTroubleshooterVisible);
            Assert.False(status.IsStatus2Visible);

            // With CanShowHideLabel true, a command in Progress shows the hide label.
            status.TenderCommandStatus = CommandStatus.Progress;
            Assert.True(status.HideLabelVisible);
            // Reset clears the hide label and empties the second line.
            status.Reset();
            Assert.False(status.HideLabelVisible);
            Assert.Equal("", status.CardProcessStatus2);
        }

        [Fact]
        public void PendingVoiceAuthorizationsAreReadFromTheEngineState()
        {
            var state = new ApplicationState();
            state.SetStateType("SyncServicesInProgress");
            state.SetApplicationAction("VoiceAuth", false);
            Assert.Equal(ApplicationStateType.SyncServicesInProgress, state.StateType);
            // Actions is a flag set, so the test masks out VoiceAuth rather than comparing the
            // whole value.
            Assert.Equal(ApplicationActions.VoiceAuth, state.Actions & ApplicationActions.VoiceAuth);
        }
    }
}
