/*
 * Shows a modal switcher that lists SwitchToCommand entries and is driven by Ctrl+Tab style keys.
 * Each Tab press moves the selection down the list and wraps to the top, and Escape cancels.
 * Releasing left Ctrl, or double-clicking an entry, closes the window with a positive result. The
 * chosen position is kept in selIndex, which follows the list selection. On load the list is
 * capped at seven rows and focus goes to the first entry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.View
{
    /// <summary>
    /// Interaction logic for CtrlTabWindow.xaml
    /// </summary>
    public partial class CtrlTabWindow : Window
    {
        /// <summary>
        /// Index reported as chosen; -1 means nothing is selected, which makes the key-up close
        /// report false.
        /// </summary>
        public int selIndex;
        /// <summary>
        /// Row height in pixels, used to cap the list at seven rows: 7 * 42 = 294.
        /// </summary>
        private const int Itemheight = 42;
        private readonly List<SwitchToCommand> _switchables;

        public CtrlTabWindow(List<SwitchToCommand> switchers)
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.SizeToContent = SizeToContent.WidthAndHeight; 
            this._switchables = switchers;
            SwitchListBox.ItemsSource = this._switchables;
            SwitchListBox.SelectedIndex = 0; 
            this.KeyUp += Window_KeyUp;
            this.KeyDown += Window_KeyDown; 
        }

        private void SwitchListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.SwitchListBox.SelectedIndex == -1)
            {
                return;
            }
            this.selIndex = this.SwitchListBox.SelectedIndex;
            this.DialogResult = true; 
            this.Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
             // Runs on every key release, but closes only once left Ctrl is no longer held, so
             // releasing Tab while Ctrl is down keeps the window open.
             if (Keyboard.IsKeyUp(Key.LeftCtrl))
             {
                 this.DialogResult = this.selIndex != -1;
                 this.Close();
             }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            { 
                // Wraps past the end: with 3 items, index 2 becomes (2 + 1) % 3 = 0, and -1
                // becomes 0; Items.Count is the divisor, so the list must not be empty here.
                this.SwitchListBox.SelectedIndex = (this.SwitchListBox.SelectedIndex + 1) % (this.SwitchListBox.Items.Count);
            }
            else if (e.Key == Key.Escape)
            {
                this.DialogResult = false; 
                this.Close();
            }
        }

        private void SwitchListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.selIndex = this.SwitchListBox.SelectedIndex;

            if (this.selIndex != -1)
            {
                this.SwitchListBox.ScrollIntoView(this._switchables[this.selIndex]);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.SwitchListBox.Items.Count > 7)
            {
                // For example, 10 items give a height of 294, so the rows past the seventh scroll.
                this.SwitchListBox.Height = 7 * Itemheight;
            }
        }

        private void SwitchListBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.SwitchListBox.SelectedItem != null)
            {
                this.SwitchListBox.SelectedItem = this.SwitchListBox.Items[0];
                // Forces layout so the item container exists before ContainerFromItem is asked for
                // it and focused.
                this.SwitchListBox.UpdateLayout();
                ListBoxItem selectedElement = (ListBoxItem)this.SwitchListBox.ItemContainerGenerator.ContainerFromItem(this.SwitchListBox.SelectedItem);
                selectedElement.Focus();
            }
        }
    }
}
