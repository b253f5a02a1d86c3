/*
 * Closes a WPF popup when a mouse button is released in the application's main window outside an
 * element named "Popup_Border". SetPopup stores the popup once: either the control itself or the
 * first Popup child of a Grid. SubscribePreviewMouseUpEvent then attaches a tunnelling mouse-up
 * handler to the main window. On the first qualifying release, that handler closes the popup and
 * detaches itself. SetPopup must run before such a release, because ClosePopup reads the stored
 * popup directly.
 */
using Intuit.LORVIVIO.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QBPOSShell.Utils
{
    class PopupClosingBehaviour : IPopupClosingBehaviour
    {
        private System.Windows.Controls.Primitives.Popup _popUp;
        public bool CanClosePopup(MouseEventArgs e)
        {
            // Walks up from the element actually clicked; a release inside the popup's border
            // finds it, so closing is refused.
            Border border = XamlHelper.FindAncestorElementByName<System.Windows.Controls.Border>(e.OriginalSource as DependencyObject, "Popup_Border");

            bool popupNotClosed = (border != null) ? border.Name.Equals("Popup_Border") : false;
            return !popupNotClosed;
        }

        public void ClosePopup()
        {
            _popUp.IsOpen = false;

        }

        public void SetPopup(System.Windows.FrameworkElement control)
        {
            // Only the first successful call stores a popup; later calls are ignored.
            if (_popUp == null)
            {
                if (control is System.Windows.Controls.Primitives.Popup)
                {
                    _popUp = control as System.Windows.Controls.Primitives.Popup;
                }
                else if (control is System.Windows.Controls.Grid)
                {
                    System.Windows.Controls.Grid grid = control as System.Windows.Controls.Grid;
                    foreach (Object child in grid.Children)
                    {
                        if (child is System.Windows.Controls.Primitives.Popup)
                        {
                            _popUp = child as System.Windows.Controls.Primitives.Popup;
                            // Takes the first Popup among the Grid's direct children only.
                            break;
                        }
                    }
                }
            }
        }

        public void SubscribePreviewMouseUpEvent()
        {
            // Removing before adding keeps at most one handler attached, however often this is
            // called.
            Application.Current.MainWindow.PreviewMouseUp -= MainWindow_PreviewMouseUp;
            Application.Current.MainWindow.PreviewMouseUp += MainWindow_PreviewMouseUp;
        }
        public void UnSubscribePreviewMouseUpEvent()
        {
            Application.Current.MainWindow.PreviewMouseUp -= MainWindow_PreviewMouseUp;
        }

        void MainWindow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (CanClosePopup(e))
            {
                ClosePopup();
                UnSubscribePreviewMouseUpEvent();
            }
        }
    }
}
