/*
 * Code-behind for a user control that exposes three dependency properties, an alignment flag, a
 * caption string and arbitrary content, so that markup can set or bind them; beyond loading its
 * markup it holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.HomePage.Navigator {
    /// <summary>
    /// Interaction logic for NavigatorArea.xaml
    /// </summary>
    public partial class NavigatorArea : UserControl {
        public NavigatorArea() {
            InitializeComponent();
        }

        public bool RightAligned {
            get { return (bool)GetValue(RightAlignedProperty); }
            set { SetValue(RightAlignedProperty, value); }
        }

        public string Caption {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public object NavigatorContent {
            get { return GetValue(NavigatorContentProperty); }
            set { SetValue(NavigatorContentProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so RightAligned defaults to false and no change callback
        /// runs.
        /// </summary>
        public static readonly DependencyProperty RightAlignedProperty =
            DependencyProperty.Register("RightAligned", typeof(bool), typeof(NavigatorArea));

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(NavigatorArea));

        /// <summary>
        /// Typed as object, so any value, whether a UI element or a plain data object, can be
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty NavigatorContentProperty =
            DependencyProperty.Register("NavigatorContent", typeof(object), typeof(NavigatorArea));
    }
}
