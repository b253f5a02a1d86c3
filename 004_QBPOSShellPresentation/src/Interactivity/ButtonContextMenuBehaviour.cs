/*
 * Opens a button's own ContextMenu as a drop-down when the button is clicked. A custom placement
 * callback puts the menu just below the button, or just above it when IsInverted is set.
 * OnAttached wires Loaded and Unloaded, and those two handlers add and remove the mouse and click
 * handlers, so the handlers follow the button in and out of the visual tree. Click sets up and
 * opens the menu and sets _wasOpen; the menu's Closed event undoes the setup and clears the flag.
 * A right-button release is swallowed and runs RightClickCommand instead.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using WpfInteractivity = System.Windows.Interactivity;

    /// <summary>
    /// Dev notes: Custom behavior that places the ContextMenu under the left corner of a button
    /// Attach this behavior to a button that has an attached ContextMenu property; clicking the button
    /// opens the popup below it, or above it when inverted.
    /// </summary>
    public class ButtonContextMenuBehaviour : WpfInteractivity.Behavior<Button>
    {
        /// <summary>
        /// Registered without metadata, so the default is null, and a right click then only
        /// suppresses the menu.
        /// </summary>
        public static readonly DependencyProperty RightClickCommandProperty = DependencyProperty.Register(
            "RightClickCommand",
            typeof(ICommand),
            typeof(ButtonContextMenuBehaviour));

        /// <summary>
        /// True from the click that opens the menu until the menu raises Closed; read by the
        /// left-button-down handler.
        /// </summary>
        private bool _wasOpen;

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += this.AssociatedObjectLoaded;
            this.AssociatedObject.Unloaded += this.AssociatedObjectUnloaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= this.AssociatedObjectLoaded;
            this.AssociatedObject.Unloaded -= this.AssociatedObjectUnloaded;
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Input handlers are added on Loaded and removed on Unloaded, so a button that is
            // unloaded and loaded again gets them back.
            this.AssociatedObject.PreviewMouseRightButtonUp += this.AssociatedObjectPreviewMouseRightButtonUp;
            this.AssociatedObject.PreviewMouseLeftButtonDown += this.AssociatedObjectPreviewMouseLeftButtonDown;
            this.AssociatedObject.Click += this.AssociatedObjectClick;
        }

        private void AssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            this.AssociatedObject.PreviewMouseRightButtonUp -= this.AssociatedObjectPreviewMouseRightButtonUp;
            this.AssociatedObject.PreviewMouseLeftButtonDown -= this.AssociatedObjectPreviewMouseLeftButtonDown;
            this.AssociatedObject.Click -= this.AssociatedObjectClick;
        }

        // toggle button functionality
        private void AssociatedObjectPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the tunnelling left-button-down keeps the button from seeing the press, so
            // no Click starts and pressing the button again does not reopen the open menu.
            if (this._wasOpen)
            {
                // mark as handled if it was previously open, otherwise leave it alone
                e.Handled = true;
            }
        }

        public bool IsInverted { get; set; }

        /// <summary>
        /// The returned offset is relative to the placement target's top-left corner. With a
        /// 30-pixel-high button the menu goes to (20, 32), 2 pixels below the bottom edge.
        /// Inverted, with a 100-pixel-high menu it goes to (20, -102), so the menu's bottom edge
        /// sits 2 pixels above the button. PopupPrimaryAxis.None gives no preferred axis for
        /// shifting the popup when it doesn't fit.
        /// </summary>
        private CustomPopupPlacement[] PlacePopup(Size popupsize, Size targetsize, Point offset)
        {
            if (!this.IsInverted)
            {
                return new[]
                {
                    new CustomPopupPlacement(
                        new Point(20, this.AssociatedObject.ActualHeight + 2),
                        PopupPrimaryAxis.None)
                };
            }
            else
            {
                return new[]
                {
                    new CustomPopupPlacement(
                        new Point(20, -this.AssociatedObject.ContextMenu.ActualHeight - 2),
                        PopupPrimaryAxis.None)
                };
            }
        }

        private void AssociatedObjectClick(object sender, RoutedEventArgs e)
        {
            // Requires the button to have a ContextMenu. The placement is set again on every click
            // because ContextMenuClosed clears the callback and the target.
            this.AssociatedObject.ContextMenu.Placement = PlacementMode.Custom;
            this.AssociatedObject.ContextMenu.PlacementTarget = this.AssociatedObject;
            this.AssociatedObject.ContextMenu.CustomPopupPlacementCallback = this.PlacePopup;
            // Subscribed on each opening and removed again in ContextMenuClosed, so only one
            // Closed handler is attached at a time.
            this.AssociatedObject.ContextMenu.Closed += this.ContextMenuClosed;
            this.AssociatedObject.ContextMenu.IsOpen = true;
            this._wasOpen = this.AssociatedObject.ContextMenu.IsOpen;
        }

        private void ContextMenuClosed(object sender, RoutedEventArgs e)
        {
            // Clears the placement settings so the menu no longer refers to this behavior or the
            // button after it closes.
            if (this.AssociatedObject.ContextMenu != null)
            {
                this.AssociatedObject.ContextMenu.Closed -= this.ContextMenuClosed;
                this.AssociatedObject.ContextMenu.CustomPopupPlacementCallback = null;
                this.AssociatedObject.ContextMenu.PlacementTarget = null;
            }

            this._wasOpen = false;
        }

        public ICommand RightClickCommand
        {
            get { return (ICommand)this.GetValue(RightClickCommandProperty); }
            set { this.SetValue(RightClickCommandProperty, value); }
        }
        
        /// <summary>
        /// Handling the release while a ContextMenu is present keeps the right button from opening
        /// the menu the default way; the optional command runs with a null parameter instead.
        /// </summary>
        private void AssociatedObjectPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.AssociatedObject.ContextMenu != null)
            {
                e.Handled = true;
                if (this.RightClickCommand != null && this.RightClickCommand.CanExecute(null))
                {
                    this.RightClickCommand.Execute(null);
                }
            }
        }
    }
}
