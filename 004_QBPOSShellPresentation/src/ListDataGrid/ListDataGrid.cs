using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QBPOSShell.Presentation.ListDataGrid
{
    /// <summary>
    /// use to show account lists
    /// </summary>
    public class ListDataGrid : DataGrid
    {
        private ScrollBar _verticalScroollBar;
        /// <summary>
        /// Constructor
        /// </summary>
        public ListDataGrid()
        {
            Loaded += ListDataGridLoaded;
        }

        private void ListDataGridLoaded(object sender, RoutedEventArgs e)
        {
            // Needs a ListScrollViewer named DG_ScrollViewer in the template. Without one, no
            // scroll tooltip is ever raised.
            ScrollViewer = GetTemplateChild("DG_ScrollViewer") as ListScrollViewer;

            if (ScrollViewer == null) return;
            _verticalScroollBar = ScrollViewer.VerticalScrollBar;

            if (_verticalScroollBar == null) return;
            // ScrollBar.Scroll fires only for user interaction with the bar, not for programmatic
            // scrolling.
            _verticalScroollBar.Scroll += VerticalScrollControllerScroll;
        }

        /// <summary>
        /// Scroll bar
        /// </summary>
        public ListScrollViewer ScrollViewer { get; private set;}

        private void VerticalScrollControllerScroll(object sender, ScrollEventArgs e)
        {
            // Handlers of ShowToolTip along the route get the thumb position and range. With
            // CanContentScroll true these are in rows, so Position 50 of Maximum 200 is a quarter
            // of the way down.
            GeneralListCommands.ShowToolTip.Execute(
                new ListDataGridScrollEventArgs()
                {
                    Position = e.NewValue,
                    Maximum = _verticalScroollBar.Maximum
                }, this);
        }

        /// <summary>
        /// The accessibility automation is performed by the CreateAutomationPeer() method, not by OnCreateAutomationPeer(), 
        /// so whatever your OnCreateAutomationPeer() method does will be ignored unless it "escapes" with the return overridden peer.
        /// </summary>
        /// <returns></returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Returning null gives the grid no automation peer, so UI automation does not walk its
            // rows.
            return null;
        }
    }

    /// <summary>
    /// Ddefine all the general command using in the listdatagrid
    /// </summary>
    public static class GeneralListCommands
    {
        private static readonly RoutedCommand CmdShowToolTip = 
            new RoutedCommand("Show ToolTip", typeof(GeneralListCommands));
        /// <summary>
        /// Show IAccountListView ToolTip Command
        /// </summary>
        public static RoutedCommand ShowToolTip
        {
            get { return CmdShowToolTip; }
        }
    }

    public class ListDataGridScrollEventArgs : EventArgs
    {
        public double Position { get; set; }
        public double Maximum { get; set; }
    }

    public class ListScrollViewer : ScrollViewer
    {
        static ListScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ListScrollViewer), new FrameworkPropertyMetadata(typeof(ListScrollViewer)));
        }

        public ListScrollViewer()
        {
            // Logical scrolling makes scroll bar values count items rather than pixels.
            CanContentScroll = true;
        }

        public ScrollBar VerticalScrollBar
        {
            // Looked up on every get, and null until the template is applied.
            get { return GetTemplateChild("PART_VerticalScrollBar") as ScrollBar; }
        }
    }
}
