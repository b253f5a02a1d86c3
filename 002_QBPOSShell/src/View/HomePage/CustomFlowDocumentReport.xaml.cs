/*
 * Renders a flow document supplied as a XAML string: setting ContentFlowDocumentString parses the
 * text and puts the resulting FlowDocument into the flowDocument element.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.IO;
using System.Text;
using System.Windows.Markup;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for CustomFlowDocumentReport.xaml
    /// </summary>
    public partial class CustomFlowDocumentReport : UserControl
    {
        #region ContentFlowDocumentString Dependency Property Registrations

        /// <summary>
        /// AffectsRender makes WPF re-render the control whenever the string changes.
        /// </summary>
        public static readonly DependencyProperty ContentFlowDocumentStringProperty =
            DependencyProperty.Register("ContentFlowDocumentString", typeof(string),
            typeof(CustomFlowDocumentReport), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnContentChanged)));

        /// <summary>
        /// Runs on every value change. Any parse failure clears the shown document instead of
        /// letting the exception escape, including a null string or XAML whose root is not a
        /// FlowDocument.
        /// </summary>
        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	    {
            var instance = (CustomFlowDocumentReport)d;
            try
            {
                instance.flowDocument.Document = (FlowDocument)XamlReader.Load(new MemoryStream(Encoding.UTF8.GetBytes(((string)e.NewValue))));
            }
            catch             {
                instance.flowDocument.Document = (FlowDocument)null;
            }
	    }
        #endregion

        public string ContentFlowDocumentString
        {
            get { return (string)GetValue(ContentFlowDocumentStringProperty); }
            set { SetValue(ContentFlowDocumentStringProperty, value); }
        }

        public CustomFlowDocumentReport()
        {
            InitializeComponent();
        }
    }
}
