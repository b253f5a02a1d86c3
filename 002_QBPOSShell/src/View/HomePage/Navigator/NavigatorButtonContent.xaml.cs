/*
 * Code-behind for a button's content control that carries dependency properties for caption, fill,
 * margins, a green flag, a drop-down flag and a badge count, and derives a short badge label from
 * the count. When BadgeCount changes, the static callback in its metadata forwards to an
 * overridable instance method, which raises PropertyChanged for BadgeText so that bindings on that
 * computed, non-dependency property refresh. DropDown exposes a named element from the markup so
 * that other code, such as POSNavigator, can anchor a menu to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace QBPOSShell.View.HomePage.Navigator {
    /// <summary>
    /// Interaction logic for NavigatorButtonContent.xaml
    /// </summary>
    public partial class NavigatorButtonContent : UserControl,INotifyPropertyChanged {

        /// <summary>
        /// Used here for BadgeText, which is a plain computed property and so gets no automatic
        /// change notification from the dependency property system.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the element named dropDown in the markup; POSNavigator uses it as the context
        /// menu's placement target when IsDropDown is true.
        /// </summary>
        public ContentControl DropDown { get { return dropDown; } }

        /// <summary>
        /// Raises a property changed event for the specified property name
        /// </summary>
        /// <param name="name">The property name used to help efficiently look-up the property</param>
        public void RaisePropertyChanged(string name) {
            // Checks for subscribers first, because invoking a null delegate would throw
            // NullReferenceException.
            if (PropertyChanged != null){
                PropertyChanged(this,new PropertyChangedEventArgs(name));
            }
        }
        public NavigatorButtonContent() {
            InitializeComponent();
        }

        public bool IsGreen {
            get { return (bool)GetValue(IsGreenProperty); }
            set { SetValue(IsGreenProperty, value); }
        }

        public string Caption {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public Brush Fill {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Thickness ContentMargin {
            get { return (Thickness)GetValue(ContentMarginProperty); }
            set { SetValue(ContentMarginProperty, value); }
        }

        public Thickness PopupMargin {
            get { return (Thickness)GetValue(PopupMarginProperty); }
            set { SetValue(PopupMarginProperty, value); }
        }

        public int BadgeCount {
            get { return (int)GetValue(BadgeCountProperty); }
            set { SetValue(BadgeCountProperty, value); }
        }

        /// <summary>
        /// Static callback from BadgeCountProperty's metadata; by now the property already holds
        /// the new value, so reading BadgeCount matches e.NewValue.
        /// </summary>
        private static void OnBadgeCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var content = (NavigatorButtonContent)d;
            var oldBadgeCount = (int)e.OldValue;
            var newBadgeCount = content.BadgeCount;
            content.OnBadgeCountChanged(oldBadgeCount, newBadgeCount);
        }

        /// <summary>
        /// Virtual so that derived controls can react to count changes; an override that skips the
        /// base call would stop BadgeText notifications.
        /// </summary>
        protected virtual void OnBadgeCountChanged(int oldBadgeCount, int newBadgeCount) {
            RaisePropertyChanged("BadgeText");
        }

        public string BadgeText {
            get {
                // Zero or negative gives null (no label), 1 through 99 gives the digits, and
                // anything larger is capped, e.g. 7 gives "7" and 150 gives "99+".
                return BadgeCount <= 0 ? null : BadgeCount <= 99 ? BadgeCount.ToString() : "99+";
            }
        }

        public bool IsDropDown {
            get { return (bool)GetValue(IsDropDownProperty); }
            set { SetValue(IsDropDownProperty, value); }
        }

        public static readonly DependencyProperty IsGreenProperty =
            DependencyProperty.Register("IsGreen", typeof(bool), typeof(NavigatorButtonContent));

        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(NavigatorButtonContent));

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(NavigatorButtonContent));

        /// <summary>
        /// Defaults to a margin of 1 on every side, while PopupMargin below defaults to 0.
        /// </summary>
        public static readonly DependencyProperty ContentMarginProperty =
            DependencyProperty.Register("ContentMargin", typeof(Thickness), typeof(NavigatorButtonContent),
                new FrameworkPropertyMetadata(new Thickness(1.0)));

        public static readonly DependencyProperty PopupMarginProperty =
            DependencyProperty.Register("PopupMargin", typeof(Thickness), typeof(NavigatorButtonContent),
                new FrameworkPropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Starts at 0, so BadgeText starts null; the callback fires only when the value actually
        /// changes, so setting the same count again raises nothing.
        /// </summary>
        public static readonly DependencyProperty BadgeCountProperty =
            DependencyProperty.Register("BadgeCount", typeof(int), typeof(NavigatorButtonContent),
                new FrameworkPropertyMetadata((int)0, OnBadgeCountChanged));

        public static readonly DependencyProperty IsDropDownProperty =
            DependencyProperty.Register("IsDropDown", typeof(bool), typeof(NavigatorButtonContent));
    }
}
