using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// The sale's tender buttons; like the bottom bar, it raises events so the parent can move focus
    /// outside the bar on Tab past the last button or Shift+Tab before the first.
    /// </summary>
    public partial class PaymentBtns
    {
        public event EventHandler OnChangeFocusOnTab;
        public event EventHandler OnChangeFocusToParentOnShiftTab;

        public PaymentBtns()
        {
            InitializeComponent();
            PreviewKeyDown += PaymentBtns_PreviewKeyDown;
        }

        void PaymentBtns_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Tab)
                return;
            var shown = ShownButtons().ToList();
            if (shown.Count == 0)
                return;
            var back = e.KeyboardDevice.Modifiers == ModifierKeys.Shift;
            var handler = back ? OnChangeFocusToParentOnShiftTab : OnChangeFocusOnTab;
            if (handler == null || e.OriginalSource != (back ? shown.First() : shown.Last()))
                return;
            handler(this, null);
            e.Handled = true;
        }

        /// <summary>
        /// Coming back with Shift+Tab lands on the last button that can take focus.
        /// </summary>
        public void GetFocusOnShiftTab()
        {
            XamlHelper.SetFocus(ShownButtons().LastOrDefault());
        }

        IEnumerable<Button> ShownButtons()
        {
            return buttons.Children.OfType<Button>().Where(b => b.IsVisible && b.IsEnabled);
        }
    }
}
