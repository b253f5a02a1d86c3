/*
 * Keeps a MultiSelector's selection in step with outside code in both directions. Each selection
 * change is pushed to the bound MultiSelectReceiver, and each MultiSelectMessage from the
 * Messenger is applied to the control as the set of items that should be selected. The wiring is
 * made on Loaded and removed on Unloaded, so the control takes part only while it is loaded.
 * StyleMultiSelectMessage and MultiSelectMessage each carry a list of selected items.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.Presentation.Interactivity
{
    public class StyleMultiSelectMessage
    {
        public StyleMultiSelectMessage(IList selectedItems)
        {
            SelectedItems = selectedItems;
        }

        public IList SelectedItems { get; private set; }
    }

    public class MultiSelectMessage
    {
        public MultiSelectMessage(IList selectedItems)
        {
            SelectedItems = selectedItems;
        }

        public IList SelectedItems { get; private set; }
    }

    public class MultiSelectRelay : Behavior<MultiSelector>
    {
        public static readonly DependencyProperty ReceiverProperty =
            DependencyProperty.Register("Receiver", typeof(MultiSelectReceiver), typeof(MultiSelectRelay));

        /// <summary>
        /// Subscription to MultiSelectMessage, created on Loaded and disposed on Unloaded; a later
        /// Loaded creates a new one.
        /// </summary>
        private IDisposable _multiSelectSub;

        public MultiSelectReceiver Receiver
        {
            get { return (MultiSelectReceiver)GetValue(ReceiverProperty); }
            set { SetValue(ReceiverProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += AssociatedObjectLoaded;
            this.AssociatedObject.Unloaded += AssociatedObjectUnloaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= AssociatedObjectLoaded;
            this.AssociatedObject.Unloaded -= AssociatedObjectUnloaded;
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            this.AssociatedObject.SelectionChanged += SelectionChanged;
            // Pushes the selection that already exists at load time, because SelectionChanged was
            // not hooked before this point.
            if (Receiver != null)
                Receiver.SelectionChanged(this.AssociatedObject.SelectedItems);
            _multiSelectSub = Messenger.WhenMessage<MultiSelectMessage>().Subscribe(x =>
                {
                    var currentSelectedItems = this.AssociatedObject.SelectedItems.Cast<object>().Memoize();
                    var layoutSelectedItems = x.SelectedItems.Cast<object>().Memoize();

                    // The difference is taken in both directions so that only the changed items
                    // are touched: with current {A, B} and message {B, C}, C is added and A is
                    // removed, while B stays selected.
                    object[] itemsToRemove = currentSelectedItems.Except(layoutSelectedItems).ToArray();
                    object[] itemsToAdd = layoutSelectedItems.Except(currentSelectedItems).ToArray();

                    // ToArray has already evaluated both differences, so editing SelectedItems
                    // here does not change the lists being applied.
                    itemsToAdd.ForEach(y => this.AssociatedObject.SelectedItems.Add(y));
                    itemsToRemove.ForEach(y => this.AssociatedObject.SelectedItems.Remove(y));
                });
        }

        private void AssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            this.AssociatedObject.SelectionChanged -= SelectionChanged;
            _multiSelectSub.Dispose();
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Receiver != null)
                Receiver.SelectionChanged(this.AssociatedObject.SelectedItems);
        }
    }
}
