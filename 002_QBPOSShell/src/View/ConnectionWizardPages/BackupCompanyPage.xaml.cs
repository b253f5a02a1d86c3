/*
 * Code-behind for a wizard page whose button opens a file dialog to choose the backup target and
 * writes the chosen path back into the altFileName text box.
 */
using QBPOSShell.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.ConnectionWizardPages
{
    public partial class BackupCompanyPage : UserControl
    {
        public BackupCompanyPage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // CheckFileExists is false so a new backup name can be entered. The dialog starts in
            // the folder of the current text; for example, "C:\Backups\store.qpb" starts it in
            // "C:\Backups".
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Back Up Company",
                FileName = altFileName.Text,
                DefaultExt = ".qpb",
                Filter = "QBPOS Backup Files (*.qpb)|*.qpb|All Files (*.*)|*.*",
                CheckFileExists = false,
                CheckPathExists = true,
                RestoreDirectory = true,
                InitialDirectory = string.IsNullOrEmpty(altFileName.Text) ? "" : System.IO.Path.GetDirectoryName(altFileName.Text)
            };

            bool? result = dlg.ShowDialog();
            // A cancelled dialog returns false or null, which leaves the text box unchanged.
            if (result == true)
                altFileName.Text = dlg.FileName;
        }
    }
}
