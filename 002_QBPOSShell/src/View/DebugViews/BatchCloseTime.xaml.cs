using System;
using System.Windows;

namespace QBPOSShell.View.DebugViews
{
    /// <summary>
    /// Shows the merchant account's batch close hour and sets it to local midnight or clears it
    /// through SetTime (-1 clears).
    /// </summary>
    public partial class BatchCloseTime : Window
    {
        public BatchCloseTime()
        {
            InitializeComponent();
        }

        public Action<int> SetTime { get; set; }

        /// <summary>
        /// Local midnight as a UTC hour, 0..23 (never the clearing -1).
        /// </summary>
        private void SetMidnightClick(object sender, RoutedEventArgs e)
        {
            SetTime((24 + (DateTime.UtcNow - DateTime.Now).Hours) % 24);
        }

        private void ClearClick(object sender, RoutedEventArgs e)
        {
            SetTime(-1);
        }
    }
}
