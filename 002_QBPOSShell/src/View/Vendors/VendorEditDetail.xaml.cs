/*
 * Drives a searchable vendor combo box. Typed keys, other than navigation and modifier keys, ping
 * a TimeoutAction whose action, DoQuickSearch, pushes the typed text to the bound source; pasting
 * is handled as a V key press. Messenger messages link the view to other code:
 * OpenDropDownInVendorComboBox opens the drop-down once per search, and ComboboxDataBinded moves
 * the caret. Selections go out as ComboboxSelectedItem when the drop-down closes or focus leaves.
 * _selectedId remembers the last committed Merchant so that a later focus loss does not resend it.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Presentation;
using QBPOSShell.Presentation.CustomComboBox;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Vendors;

namespace QBPOSShell.View.Vendors
{
    /// <summary>
    /// Interaction logic for VendorEditDetail.xaml
    /// </summary>
    public partial class VendorEditDetail : UserControl
    {

        private readonly TimeoutAction _timeout;
        private long _selectedId;
        private string _lastSearchString;
        /// <summary>
        /// Lets OpenDrpoDown act only once; DoQuickSearch sets it back to true, so each search can
        /// open the drop-down one time.
        /// </summary>
        private bool Isfirsttime = true;
        public VendorEditDetail()
        {
            this.InitializeComponent();
            Messenger.WhenMessage<OpenDropDownInVendorComboBox>().Subscribe(OpenDrpoDown);
            Messenger.WhenMessage<ComboboxDataBinded>().Subscribe(OnComboBoxDataBinded);
            _timeout = new TimeoutAction(DoQuickSearch)
            {
                Timeout = 200
            };
            // Hooked to KeyUp, so the text already includes the released key when OnKeyPress reads
            // its length.
            this.VendorListComboBox.KeyUp += new KeyEventHandler(this.EditKeyDown);
            this.VendorListComboBox.LostFocus += new RoutedEventHandler(this.TextBoxLostFocus);
            this.VendorListComboBox.OnExecutePasteCommand = () => OnKeyPress(Key.V);
        }
        private void VendorListComboBox_OnDropDownClosed(object sender, EventArgs e)
        {
            SelectItem();
            if (VendorListComboBox.SelectedItem != null && VendorListComboBox.SelectedItem is Merchant)
            {
                this._selectedId = ((Merchant)VendorListComboBox.SelectedItem).id;
            }
            // Waits half a second, then moves the caret through the dispatcher, because the
            // delayed callback runs off the UI thread.
            Observable.Return(0).Delay(TimeSpan.FromSeconds(0.5)).Subscribe(unused =>
                                                                           {
                                                                               SetFocusOnSearchDropDown();
                                                                           });
        }
        private void SetFocusOnSearchDropDown()
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, new Action(() =>
                                                      {
                                                          VendorListComboBox.SetCaretPositionToEnd();
                                                      }));
        }
        private void SelectItem()
        {
            if (VendorListComboBox.Text != null && !string.IsNullOrEmpty(VendorListComboBox.Text))
            {
                object temp = null;
                // The item is sent only when its name matches the text exactly; otherwise null is
                // sent, e.g. text "Acm" with "Acme" selected sends null.
                if (VendorListComboBox.SelectedItem != null && ((Merchant)VendorListComboBox.SelectedItem).name == VendorListComboBox.Text)
                    temp = VendorListComboBox.SelectedItem;
                Messenger.SendMessage(new ComboboxSelectedItem { SelectedItem = temp });
                BindingExpression bng = VendorListComboBox.GetBindingExpression(ComboBox.TextProperty);
                if (bng != null)
                {
                    // Pushes the typed text to the bound property after the selection message has
                    // gone out.
                    bng.UpdateSource();
                }
            }
        }
        private void OpenDrpoDown(object isdropdownopen)
        {

            if (Isfirsttime == true)
            {
                VendorListComboBox.IsDropDownOpen = ((OpenDropDownInVendorComboBox)isdropdownopen).IsDropdownOpen;
                Isfirsttime = false;
            }
        }
        private void OnComboBoxDataBinded(object obj)
        {
            VendorListComboBox.SetCaretPosition();
        }
        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (VendorListComboBox.SelectedItem != null && VendorListComboBox.SelectedItem is Merchant)
            {
                var tempid = ((Merchant)VendorListComboBox.SelectedItem).id;
                // Resends only when the selection changed since the last commit, so a selection
                // already sent by OnDropDownClosed is not repeated.
                if (tempid != this._selectedId)
                {
                    this.SelectItem();
                    this._selectedId = tempid;
                }
            }
            // Every focus loss closes the drop-down and stops the pending search.
            this.VendorListComboBox.IsDropDownOpen = false;
            this._timeout.Stop();
        }


        private void EditKeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyPress(e.Key);
        }
        private void OnKeyPress(Key key)
        {
            // Text of two characters or fewer, e.g. "ab", or a Tab key closes the drop-down; the
            // key is still checked for a search below.
            if (((VendorListComboBox.Text != null && VendorListComboBox.Text.Length <= 2) || key == Key.Tab))
            {
                VendorListComboBox.IsDropDownOpen = false;
            }
            else
            {
                if (VendorListComboBox.IsDropDownOpen == true && VendorListComboBox.SelectedIndex == -1 && key == Key.Down && VendorListComboBox.Items != null && VendorListComboBox.Items.Count > 1)
                {
                    VendorListComboBox.IsDropDownOpen = false;
                    VendorListComboBox.IsDropDownOpen = true;

                }
            }

            if (key == Key.Return)
            {
                // Enter records the text and returns before the ping, so it does not start a
                // search.
                this._lastSearchString = this.VendorListComboBox.Text;
                return;
            }
            else
            {
                switch (key)
                {
                    case Key.Space:
                    case Key.Up:
                    case Key.Down:
                    case Key.End:
                    case Key.Home:
                    case Key.Right:
                    case Key.Left:
                    case Key.LeftShift:
                    case Key.RightShift:
                    case Key.Escape:
                    case Key.Tab:
                        // None of these keys pings the search; Space is among them, so typing a
                        // space alone does not trigger a search.
                        break;
                    default:
                        this._timeout.Ping();
                        break;
                }
            }
        }

        private void DoQuickSearch()
        {
            BindingExpression binding = VendorListComboBox.GetBindingExpression(ComboBox.TextProperty);
            // Skips a missing binding and text ending in a space, e.g. "Acme ".
            if (VendorListComboBox.Text != null && binding != null && !VendorListComboBox.Text.EndsWith(" "))
            {
                // Rearms OpenDrpoDown before the source update, so an OpenDropDownInVendorComboBox
                // message sent after this update takes effect.
                Isfirsttime = true;
                binding.UpdateSource();
                if (VendorListComboBox.Text != null && VendorListComboBox.Text.Length <= 2)
                {
                    Isfirsttime = true;
                    // Text of two characters or fewer also tells listeners to clear the selected
                    // item.
                    Messenger.SendMessage(new ClearComboboxSelectedItem());
                }
            }


        }
    }
}
