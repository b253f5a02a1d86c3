/*
 * Gives the customer edit view a date-stamp command that writes the current date and time into a
 * text box found as a resource. It also moves keyboard focus into a popup when it becomes visible
 * and back to the previously focused element when it hides. Both focus moves are queued at
 * SystemIdle priority, so they run after pending layout and input work.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;
using QBPOSShell.View.Shared;

namespace QBPOSShell.View.Customers
{
   public partial class CustomerEditDetail
   {
      private IInputElement _prevFocus;

      public CustomerEditDetail()
      {
         InitializeComponent();
         DateStamp = new DelegatingCommand {ExecuteRequested = ExecuteDateStamp};
      }

      void ExecuteDateStamp(object obj)
      {
         // The text box is looked up as the resource dateStampText; if no such resource is found,
         // the command does nothing.
         var datestampedField = (System.Windows.Controls.TextBox)TryFindResource("dateStampText");
         if (datestampedField == null)
            return;

         // When the box is not focused, it is focused and the caret is put at the end, so the
         // stamp is appended instead of replacing whatever selection it had.
         if (!datestampedField.IsFocused)
         {
            XamlHelper.SetFocus(datestampedField);
            datestampedField.SelectionStart = datestampedField.Text.Length;
            datestampedField.SelectionLength = 0;
         }

         // Replaces the selection, or inserts at the caret, with the current time in the current
         // culture's format, padded by a space on each side, then moves the caret to the end.
         datestampedField.SelectedText = " " + DateTime.Now + " ";
         datestampedField.SelectionStart = datestampedField.Text.Length;
         datestampedField.SelectionLength = 0;
      }

      public ICommand DateStamp { get; private set; }

      private void PopupIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (! (sender is UIElement))
            return;
         if (((UIElement)sender).Visibility == Visibility.Visible)
         {
            // Remembers the element that had focus before the popup appeared, so SetElementFocused
            // can return focus to it once the popup hides.
            _prevFocus = Keyboard.FocusedElement;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(() => XamlHelper.SetFocus((UIElement)sender)));
         }
         else
         {
            if (_prevFocus != null && _prevFocus is UIElement)
               Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(SetElementFocused));
         }
      }

      void SetElementFocused()
      {
         if (_prevFocus == null)
            return;
         XamlHelper.SetFocus((UIElement)_prevFocus);
         // Clearing the field makes a second queued restore a no-op.
         _prevFocus = null;
      }
   }
}
