/*
 * Header user control with a horizontally scrolling menu and a cloud sync popup. Two buttons page
 * the menu left or right, and they are shown only while the scroll viewer's computed horizontal
 * scrollbar is visible. A left click on the progress indicator opens the sync popup. While the
 * popup is open, the control listens to the widget view model's RequestCancel event so the widget
 * can close it. Closing the popup removes that handler and clears the widget's statistics.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for the Menu
    /// </summary>
    public partial class Header : UserControl
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public Header()
        {
            InitializeComponent();
        }
        #endregion

        #region Event handlers

        private void ScrollRightButtonClick(object sender, RoutedEventArgs e)
        {
            // Scrolls the menu right by one viewport width.
            menuScrollViewer.PageRight();
        }

        private void ScrollLeftButtonClick(object sender, RoutedEventArgs e)
        {
            menuScrollViewer.PageLeft();
        }

        //Hide the button when scroll bar is hidden
        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The computed scrollbar visibility is already a Visibility value, so both buttons
            // copy it directly; when the menu fits and the bar is hidden or collapsed, the arrows
            // disappear too.
            scrollRightButton.Visibility = this.menuScrollViewer.ComputedHorizontalScrollBarVisibility;
            scrollLeftButton.Visibility = this.menuScrollViewer.ComputedHorizontalScrollBarVisibility;

        }
        #endregion

        private void CircularProgressBarMouseUp(object sender, MouseButtonEventArgs e)
        {
            // only react to the Left mouse button
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // Opening the popup raises its Opened event, which wires up SyncPopupOpened.
            syncPopup.IsOpen = true;
        }

        private void SyncPopupOpened(object sender, EventArgs e)
        {
            // The widget's Close raises RequestCancel; here it closes the popup.
            ((CloudSync.CloudSyncWidgetVM)cloudSyncWidget.DataContext).RequestCancel += SyncWidgetCancel;
        }

        private void SyncWidgetCancel(object sender, EventArgs e)
        {
            syncPopup.IsOpen = false;
        }

        private void SyncPopupClosed(object sender, EventArgs e)
        {
            var datacontext = (CloudSync.CloudSyncWidgetVM)cloudSyncWidget.DataContext;
            datacontext.RequestCancel -= SyncWidgetCancel;
            // Clearing the statistics on close means the next opening starts from empty counts.
            datacontext.ClearStatistics();
        }
    }
}
