/*
 * Builds its visible content at run time from a XAML string in ContentDocument. Each change to the
 * string replaces whatever was shown before.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Interaction logic for RunTimeContentPresenter.xaml
    /// </summary>
    public partial class RunTimeContentPresenter
    {

        public RunTimeContentPresenter()
        {
            InitializeComponent();
        }
        // Using a DependencyProperty as the backing store for ContentDocument.  
        public static readonly DependencyProperty ContentDocumentProperty =
            DependencyProperty.Register("ContentDocument", typeof(string), typeof(RunTimeContentPresenter),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnContentChanged));
        public string ContentDocument
        {
            get { return (string) GetValue(ContentDocumentProperty); }
            set { SetValue(ContentDocumentProperty, value); }
        }

        /// <summary>
        /// The old content is cleared first. A null or empty string, text that fails to parse, or
        /// markup whose root is not a UIElement therefore leaves the presenter empty. The
        /// exceptions from the last two cases are caught and dropped.
        /// </summary>
        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rcp = (RunTimeContentPresenter)d;
            rcp.contentPlacement.Children.Clear();
            if (string.IsNullOrEmpty((string) e.NewValue))
                return;

            // XamlReader.Parse needs the markup's root to declare the WPF XAML namespaces. The
            // parsed object is cast to UIElement before it is added.
            try
            {
#pragma warning disable 168
                // The text is parsed directly as a string.
                var c=(UIElement)XamlReader.Parse((string)e.NewValue);
#pragma warning restore 168
                rcp.contentPlacement.Children.Add(c);
            }
            catch
            {
            }
        
        }
       
    }
}
