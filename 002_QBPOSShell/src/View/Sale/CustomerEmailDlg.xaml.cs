using System.Windows;
using System.Windows.Controls;
using System.Web;
using System.Runtime.Serialization.Json;
using Intuit.LORVIVIO.BusinessLogic.Receipt;
using Intuit.LORVIVIO.Esd;
using Intuit.LORVIVIO.BusinessLogic.AddOn;
using Intuit.LORVIVIO.BusinessLogic.Settings;
using Intuit.LORVIVIO.WebStorage.IPD.Actions;
using Intuit.LORVIVIO.QBPOSInterop.Customer;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.SalesReceipt;
using Intuit.LORVIVIO.BusinessLogic.OTA;
using Intuit.LORVIVIO.QBPOSInterop.Datamodelgroup;
using Intuit.LORVIVIO.BusinessLogic.Sale;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Presentation.ListDataGrid;
using Intuit.LORVIVIO.BusinessLogic.Customer;
using Intuit.LORVIVIO.BusinessLogic.Server;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for CustomerEmailDlg.xaml
    /// </summary>
    public partial class CustomerEmailDlg : Window
    {
        /// <summary>
        /// Sizes itself to its content and cannot be resized, so the e-mail box keeps its 250
        /// minimum width; the red label below it stays empty until text is set on it.
        /// </summary>
        public CustomerEmailDlg()
        {
            InitializeComponent();
        }
    }
}
