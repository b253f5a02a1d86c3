/*
 * A trigger that runs its actions each time Subscription changes, provided Value is empty or
 * equals the new Subscription. Both properties default to empty, so with no Value set, every
 * change fires. Example: with Value "Saved", a change from empty to "Saved" fires, and a further
 * change to "Other" doesn't. Setting the same Subscription again raises no change and fires
 * nothing, and changing Value alone never fires.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System.Windows;
    using WpfInteractivity = System.Windows.Interactivity;

    public class DataTriggerPlus : WpfInteractivity.TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty SubscriptionProperty =
            DependencyProperty.Register("Subscription", typeof(string), typeof(DataTriggerPlus),
                new FrameworkPropertyMetadata("", OnSubscriptionChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(DataTriggerPlus),
                new FrameworkPropertyMetadata(""));

        public string Subscription
        {
            get { return (string)GetValue(SubscriptionProperty); }
            set { SetValue(SubscriptionProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnSubscriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // GetValue already returns the new Subscription while this change callback runs.
            var value = (string)d.GetValue(ValueProperty);
            var subscription = (string)d.GetValue(SubscriptionProperty);
            if (string.IsNullOrEmpty(value) || value == subscription)
            {
                ((DataTriggerPlus)d).InvokeActions(null);
            }
        }
    }
}
