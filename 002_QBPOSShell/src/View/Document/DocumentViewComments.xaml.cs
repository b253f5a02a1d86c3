/*
 * Code-behind for the DocumentViewComments user control; its constructor only calls
 * InitializeComponent to build the control from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace QBPOSShell.View.Document
{
    /// <summary>
    /// Interaction logic for DocumentViewComments.xaml
    /// </summary>
    public partial class DocumentViewComments : UserControl
    {
        public DocumentViewComments()
        {
            InitializeComponent();            
        }
    }
}
