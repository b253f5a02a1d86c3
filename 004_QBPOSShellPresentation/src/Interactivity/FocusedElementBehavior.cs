/*
 * Gives keyboard focus to the associated element through XamlHelper.SetFocus, once after it loads
 * and again whenever FocusSignal changes. The load-time focus is skipped when IsActive is false or
 * SkipStartupFocus is true; FocusSignal changes ignore both properties.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System.Windows;
    using System.Windows.Threading;

    using Intuit.LORVIVIO.Common;

    using WpfInteractivity = System.Windows.Interactivity;

    public class FocusedElementBehavior : WpfInteractivity.Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty SkipStartupFocusProperty = DependencyProperty.Register(
            "SkipStartupFocus",
            typeof(bool),
            typeof(FocusedElementBehavior),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to true, so the element takes focus on load unless this is set otherwise.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive",
            typeof(bool),
            typeof(FocusedElementBehavior),
            new PropertyMetadata(true));

        /// <summary>
        /// Only a change fires the callback, so a binding has to flip the value, in either
        /// direction, to request focus again. Setting the same value does nothing.
        /// </summary>
        public static readonly DependencyProperty FocusSignalProperty = DependencyProperty.Register(
            "FocusSignal",
            typeof(bool),
            typeof(FocusedElementBehavior),
            new FrameworkPropertyMetadata(OnFocusSignalChanged));

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += this.FocusedElementBehaviorLoaded;
        }

        private void FocusedElementBehaviorLoaded(object sender, RoutedEventArgs e)
        {
            if (!this.IsActive || this.SkipStartupFocus)
            {
                return;
            }

            var action = new System.Action(
                                            () =>
                                                {
                                                    XamlHelper.SetFocus(this.AssociatedObject);
                                                });

            // Background priority runs the focus call only after pending higher-priority
            // dispatcher work, such as layout and rendering, is done.
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.Background);
        }

        public bool SkipStartupFocus
        {
            get { return (bool)this.GetValue(SkipStartupFocusProperty); }
            set { this.SetValue(SkipStartupFocusProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)this.GetValue(IsActiveProperty); }
            set { this.SetValue(IsActiveProperty, value); }
        }

        public bool FocusSignal
        {
            get { return (bool)this.GetValue(FocusSignalProperty); }
            set { this.SetValue(FocusSignalProperty, value); }
        }

        private static void OnFocusSignalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            XamlHelper.SetFocus(((FocusedElementBehavior)d).AssociatedObject);
        }
    }
}
