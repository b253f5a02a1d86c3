namespace QBPOSShell.View.HomePage
{
    using System.Windows;
    using System.Windows.Media;
    using QBPOSShell.Properties;
    using QBPOSShell.ViewModel.Reports;
    
    using System.Windows.Threading;
    using System.Windows.Controls;
    using System;
    using AlvaTro.Windows;
    using AlvaTro.Windows.Stock;

    /// <summary>
    /// Interaction logic for ReportsWidget.xaml
    /// </summary>
    public partial class ReportsWidget : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the ReportsWidget class.
        /// </summary>
        public ReportsWidget()
        {
            InitializeComponent();

            this.Loaded += ReportsWidget_Loaded;
        }

        /// <summary>
        /// Invoked when the controlled is fully loaded.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// Instance containing the event data.
        /// </param>
        private void ReportsWidget_Loaded(object sender, RoutedEventArgs e)
        {
            // Only when a navigator state was saved is the stored report state reapplied after
            // layout.
            if (!string.IsNullOrEmpty(Settings.Default.NavigatorState))
            {
                // Use the dispatcher to make sure the loading of the window when it's not margin is done first.
                // But don't use the Loaded event as we don't know when it will happen.
                this.Dispatcher.BeginInvoke((Action)ApplyVisualState, DispatcherPriority.ContextIdle);
            }

            // On state change save the state, so it can be restored.
            this.ReportStates.CurrentStateChanged += new EventHandler<VisualStateChangedEventArgs>(this.States_CurrentStateChanged);
        }

        /// <summary>
        /// this method will be invoked to apply visual state
        /// </summary>
        private void ApplyVisualState()
        {
            // Setting the synchronizer pushes the state through the two-way binding to
            // SelectedReportState.
            this.ReportStateSynchronizer.VisualState = Settings.Default.ReportState;
        }

        /// <summary>
        /// Invoked on state change.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// Instance containing the event data.
        /// </param>
        private void States_CurrentStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // Saved on every state change so the next load can restore it.
            Settings.Default.ReportState = this.ReportStateSynchronizer.VisualState;
        }

        /// <summary>
        /// Re-calculate the content sizing.
        /// </summary>
        private void UpdateContentSizing()
        {
            // Sizing is measured from the parent's height, not this control's own.
            DependencyObject container = VisualTreeHelper.GetParent(this.contentGrid);
            if (!(container is FrameworkElement))
            {
                return;
            }

            double totalHeight = ((FrameworkElement)container).ActualHeight;
            // The chart row aims for three quarters of the width, e.g. 400 wide gives 300 high.
            double mTGChartWSD = this.contentGrid.ActualWidth * .75;                       

            // Rows 0, 1 and 3 are the button, picker and label; what is left is shared by chart
            // row 2 and list row 4.
            double reportHeight = totalHeight - this.contentGrid.RowDefinitions[0].ActualHeight - this.contentGrid.RowDefinitions[1].ActualHeight -
                this.contentGrid.RowDefinitions[3].ActualHeight;

            // If the chart plus the list's minimum fits, the list gets the rest and the chart
            // keeps its ratio.
            if (reportHeight > mTGChartWSD + this.lbxMemorizedReports.MinHeight)
            {
                this.contentGrid.RowDefinitions[4].MinHeight = reportHeight - mTGChartWSD;
                this.contentGrid.RowDefinitions[4].MaxHeight = reportHeight - mTGChartWSD;

                // The list is kept 10 below its row height.
                this.lbxMemorizedReports.Height = this.contentGrid.RowDefinitions[4].MinHeight - 10;
            }
            else
            {
                // Otherwise the list is pinned at its minimum and the chart takes what is left,
                // which may be negative.
                mTGChartWSD = reportHeight - this.lbxMemorizedReports.MinHeight;
                this.contentGrid.RowDefinitions[4].MinHeight = this.lbxMemorizedReports.MinHeight;
                this.contentGrid.RowDefinitions[4].MaxHeight = this.lbxMemorizedReports.MinHeight;
            }

            if (mTGChartWSD <= 190)
            {
                // The chart row never goes below 190, even if the total then overflows.
                mTGChartWSD = 190;
            }

            this.contentGrid.RowDefinitions[2].MinHeight = mTGChartWSD;
            this.contentGrid.RowDefinitions[2].MaxHeight = mTGChartWSD;

            // Leaves a 10 margin; the floor of 10 never applies here, since the value is at least
            // 190.
            double controlHeight = mTGChartWSD > 20 ? mTGChartWSD - 10 : 10;
            this.reportControls.Height = controlHeight;

            // Uses actual sizes from the last layout, so the chart follows on the next pass; sizes
            // of 10 or less are skipped.
            if (reportControls.ActualHeight > 10 && reportControls.ActualWidth > 10)
            {
                SalesTrendsChart.Height = (double)(reportControls.ActualHeight - 10);
                SalesTrendsChart.Width = (double)(reportControls.ActualWidth - 10);

                if (SalesTrendsChart.Scroller != null)
                {
                    SalesTrendsChart.Scroller.Visibility = Visibility.Visible;
                }

                if (SalesTrendsChart.DataSetSelector != null)
                {
                    SalesTrendsChart.DataSetSelector.Visibility = Visibility.Visible;
                }

                if (SalesTrendsChart.PeriodSelector != null)
                {
                    SalesTrendsChart.PeriodSelector.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// On size changed use the re-calculate the content sizing.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// Instance containing the event data.
        /// </param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateContentSizing();
        }
    }
}
