using System.IO;
using Intuit.LORVIVIO.QBPOSInterop;
using Xunit;

namespace UnitTests.Shell.ConnectionWizard
{
    /// <summary>
    /// The connection wizard's Back Up page (BackupCompanyWizardPage) as its view sets it.
    /// </summary>
    public class BackupPageTests
    {
        [Fact]
        public void TypedFileThatExistsNeedsReplaceTicked()
        {
            var file = Path.GetTempFileName();
            try
            {
                var page = new BackupCompanyWizardPage(7);
                // Typing the file ticks "This file:", and the radio group unticks the default location.
                page.AlternateLocation = file;
                Assert.True(page.UseAlternateLocation);
                page.UseDefaultLocation = false;
                Assert.False(page.CanGoNext());

                page.DoOverrideBackup = true;
                Assert.True(page.CanGoNext());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
