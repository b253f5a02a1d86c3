/*
 * Hooks the control's Loaded event so that, once the visual tree exists, the expanders inside the
 * details element stop expanding on their own.
 */
using System.Windows;
using System.Windows.Controls;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;


namespace QBPOSShell.View.Customers
{
   public partial class CustomerDetail : UserControl
   {
      public CustomerDetail()
      {
         InitializeComponent();
         this.Loaded += CustomerDetail_Loaded;
      }

      void CustomerDetail_Loaded(object sender, RoutedEventArgs e)
      {
         details.expanders.IsSelfExpanding = false;
      }
   }
}
