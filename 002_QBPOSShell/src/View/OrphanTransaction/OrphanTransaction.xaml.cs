/*
 * WPF user control code-behind; its only behavior is building the control from the paired XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using Intuit.LORVIVIO.BusinessLogic.Receipt;
using Intuit.LORVIVIO.Esd;
using QBPOSShell.Presentation.ListDataGrid;
using System.Reactive;
using QBPOSShell.Presentation;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.View.OrphanTransaction
{
    public partial class OrphanTransaction : UserControl
    {
        public OrphanTransaction()
        {
            // Loads the XAML-declared elements; fields for named elements stay null until this
            // call runs.
            InitializeComponent();
        }

    }
}
