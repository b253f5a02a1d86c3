/*
 * Handles the OK button of a WebView2-runtime prompt by building the path of a bundled runtime
 * folder under the program's install directory. It opens that folder in the Windows shell so the
 * user can run the installer there.
 */
using Intuit.LORVIVIO.Common;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.CloudSync.Authentication
{
	/// <summary>
	/// Interaction logic for WebView2RuntimeInstallation.xaml
	/// </summary>
	public partial class WebView2RuntimeInstallation : UserControl
	{
		public WebView2RuntimeInstallation()
		{
			InitializeComponent();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			string WebView2RuntimeInstallationPath = "";
			// A 64-bit Windows keeps 32-bit programs under the x86 Program Files folder, so the
			// path starts there. On 32-bit Windows it starts in the plain Program Files folder.
			if (Environment.Is64BitOperatingSystem)
			{
				WebView2RuntimeInstallationPath += Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
			}
			else
			{
				WebView2RuntimeInstallationPath += Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			}
			// The install folder name includes VersionManager.CurrentVersion, so the path only
			// exists for the version currently running.
			WebView2RuntimeInstallationPath += string.Format("\\Intuit\\QuickBooks Desktop Point of Sale {0}\\",VersionManager.CurrentVersion);
			WebView2RuntimeInstallationPath += "\\Drivers\\WebView2Runtime";
			// If the folder is absent, the click does nothing and shows no message.
			if (System.IO.Directory.Exists(WebView2RuntimeInstallationPath))
			{
				// Prepare the process to run
				ProcessStartInfo startInfo = new ProcessStartInfo();
				startInfo.FileName = WebView2RuntimeInstallationPath;
				// Shell execution with the "open" verb on a directory path opens it in the file
				// browser instead of starting a program.
				startInfo.UseShellExecute = true;
				startInfo.Verb = "open";
				// Open the installer folder
				Process.Start(startInfo);
			}
		}
	}
}
