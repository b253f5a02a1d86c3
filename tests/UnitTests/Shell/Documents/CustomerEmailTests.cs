/*
 * Runs the e-mail dialog's save command on four inputs. For each, it checks whether the dialog
 * closed with a true result, which address it kept and which error it shows.
 */
using QBPOSShell.ViewModel.Sale;
using Xunit;

namespace UnitTests.Shell.Documents
{
    /// <summary>The customer e-mail dialog keeps an address only when it is a valid one.</summary>
    public class CustomerEmailTests
    {
        [Theory]
        [InlineData("  ann.lee@shop.example.com ", true, "ann.lee@shop.example.com")]
        [InlineData("ann@shop", false, "ann@shop")]
        [InlineData("   ", false, "   ")]
        [InlineData(null, false, null)]
        public void SavingKeepsATrimmedValidAddressOnly(string email, bool saved, string kept)
        {
            var closed = false;
            // CloseAction sets a flag, so the test can see whether the dialog asked to close.
            var dialog = new CustomerEmailDlgVM(null) { Email = email, CloseAction = () => closed = true };
            dialog.SaveEmailCommand.Execute(dialog);
            // A save counts only when Result is true and the dialog closed. A padded valid address
            // is kept trimmed, while an invalid, blank or null value stays as typed and the error
            // is set.
            Assert.Equal(saved, dialog.Result && closed);
            Assert.Equal(kept, dialog.Email);
            Assert.Equal(saved ? null : "Please enter a valid email address", dialog.Error);
        }
    }
}
