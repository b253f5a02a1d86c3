/*
 * Shows the usage-study permission control and handles its learn-more link. When the link is
 * clicked, the embedded image is copied to the user's Internet cache folder and the embedded HTML
 * page is read. The page's <IMAGE_FILE_PATH> placeholder is replaced with the copied image's path,
 * and the page is written to the same folder and opened by the shell's default handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenvoVel.Logging;

namespace QBPOSShell.View.AskPermission
{
	public partial class AskPermissionForUserStudy : UserControl
	{
		private Logger _logger;
		public AskPermissionForUserStudy()
		{
			_logger = new Logger(GetType());
			InitializeComponent();

			// Find the navigation hyperlink
			var hyperlink = fdContainer.Document.FindName("LearnMoreAboutUsageStudyLink") as Hyperlink;

			// Add Event Handler
			hyperlink.RequestNavigate += link_RequestNavigate;
		}

		/// <summary>
		/// Errors in either write stage are logged, not thrown, so a failed image copy still lets
		/// the page be written and opened, just without its picture.
		/// </summary>
		private void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			var imagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "UsageStudyPref.png");
			try
			{
				var imageByteReader = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Images/UsageStudyPref.png"));
				using (var reader = new BinaryReader(imageByteReader.Stream))
				{
					var image = reader.ReadBytes((Int32)imageByteReader.Stream.Length);
					File.WriteAllBytes(imagePath, image);
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
			
			const string url = @"pack://application:,,,/html/UsageStudyLearnMorePage.htm";
			var file = System.Windows.Application.GetResourceStream(new Uri(url));
			if (file == null) return;
			var codeString = string.Empty;

			using (var tr = new StreamReader(file.Stream))
			{
				codeString = tr.ReadToEnd();
			}
			codeString = codeString.Replace("<IMAGE_FILE_PATH>", imagePath);

			var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "UsageStudyLearnMorePage.htm");
			try
			{
				File.WriteAllText(filePath, codeString);

				var psi = new ProcessStartInfo
				{
					FileName = filePath,
					UseShellExecute = true
				};

				// Disposing at once only releases the Process handle; the opened viewer keeps
				// running.
				using (Process.Start(psi)) { }
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}
	}
}
