/*
 * Code-behind for a WPF view whose OK button opens the WebView2 runtime folder inside the Point of
 * Sale install directory in the shell, if that folder exists.
 */
using System;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows;
using System.IO;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.Ecommerce
{
    public partial class WV2RuntimeInstallationForEcomView : UserControl
    {
        public WV2RuntimeInstallationForEcomView()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string wv2InstallPath = "";
            // On a 64-bit OS this takes the Program Files (x86) folder; otherwise it takes plain
            // Program Files.
            if (System.Environment.Is64BitOperatingSystem)
            {
                wv2InstallPath += System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
            }
            else
            {
                wv2InstallPath += System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            }
            wv2InstallPath += String.Format("\\ExampleVendor\\QuickBooks Desktop Point of Sale {0}\\",VersionManager.CurrentVersion);
            // The version segment already ends in a backslash, so the path holds a doubled
            // separator.
            wv2InstallPath += "\\Drivers\\WebView2Runtime";
            // If the folder is missing, the click does nothing and no message appears.
            if (Directory.Exists(wv2InstallPath))
            {
                System.Diagnostics.Process cmd = new System.Diagnostics.Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = wv2InstallPath;
                // Shell execution with the open verb opens the directory itself instead of trying
                // to run it as an executable.
                startInfo.UseShellExecute = true;
                startInfo.Verb = "open";
                cmd.StartInfo = startInfo;
                cmd.Start();
            }           
        }
    }
}
