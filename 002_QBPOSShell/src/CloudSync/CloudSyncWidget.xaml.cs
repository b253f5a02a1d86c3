using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.CloudSync
{
  /// <summary>
  /// Interaction logic for CloudSyncWidget.xaml
  /// </summary>
  public partial class CloudSyncWidget : UserControl
  {
    public CloudSyncWidget()
    {
      InitializeComponent();
    }
  }
}
