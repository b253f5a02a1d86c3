/*
 * Code-behind for a wizard page whose button lets the user pick an existing backup or database
 * file and copies its path into the altFileName text box.
 */
using QBPOSShell.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.ConnectionWizardPages
{
    public partial class BackupSelectionPage : UserControl
    {
        public BackupSelectionPage()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // CheckFileExists is true, so only existing files are accepted. The first filter
            // matches either a .qpb backup or a file named exactly qbpos.db, and the starting
            // folder comes from the current text.
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                FileName = altFileName.Text,
                DefaultExt = ".qpb",
                Filter = "QBPOS Company Files(*.qpb;qbpos.db)|*.qpb;qbpos.db|QBPOS Backup Files (*.qpb)|*.qpb|QBPOS Database Files (qbpos.db)|qbpos.db|All Files (*.*)|*.*",
                CheckFileExists = true,
                CheckPathExists = true,
                RestoreDirectory = true,
                InitialDirectory = string.IsNullOrEmpty(altFileName.Text) ? "" : System.IO.Path.GetDirectoryName(altFileName.Text),
            };

            bool? result = dlg.ShowDialog();
            // The text box is only overwritten when the dialog returns true, so cancelling keeps
            // the previous path.
            if (result == true)
                altFileName.Text = dlg.FileName;
        }
    }
}
