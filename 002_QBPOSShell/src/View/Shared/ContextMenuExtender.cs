using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// ContextMenu Behavior
    /// </summary>
    public class ContextMenuExtender:Behavior<ContextMenu>
    {
        /// <summary>
        /// Registers the Commands dependency property with the DependencyPropertyManager.
        /// </summary>
        public static readonly DependencyProperty CommandsProperty =
           DependencyProperty.Register("Commands", typeof(IEnumerable<IDesignableCommand>), typeof(ContextMenuExtender));

        /// <summary>
        /// Gets or Sets list of commands to be inserted into context menu
        /// </summary>
        public IEnumerable<IDesignableCommand> Commands
        {
            get
            {
                return (IEnumerable<IDesignableCommand>)this.GetValue(CommandsProperty);
            }
            set
            {
                this.SetValue(CommandsProperty, value);
            }
        }

        /// <summary>
        /// Called after the behavior is attached to an 
        /// AssociatedObject.
        /// </summary>
        /// <remarks>Override this to hook up functionality 
        /// to the AssociatedObject.</remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Items are added on Loaded and removed on Unloaded, so the add-on entries are rebuilt
            // each time the menu loads and follow the current Commands value.
            this.AssociatedObject.Loaded += new RoutedEventHandler(AssociatedObjectLoaded);
            this.AssociatedObject.Unloaded += new RoutedEventHandler(AssociatedObjectUnloaded);
        }

        /// <summary>
        /// Called when the behavior is being detached 
        /// from its AssociatedObject, but before it has actually
        /// occurred.
        /// </summary>
        /// <remarks>Override this to unhook any 
        /// functionality from the AssociatedObject.</remarks>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removing a new delegate instance works because delegates over the same method and
            // target compare equal.
            this.AssociatedObject.Loaded -= new RoutedEventHandler(AssociatedObjectLoaded);
            this.AssociatedObject.Unloaded -= new RoutedEventHandler(AssociatedObjectUnloaded);
        }

        /// <summary>
        /// Associateds the object loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            if (null == this.Commands)
            {
                return;
            }
            // Each item is inserted at index 0, so add-on commands sit above the existing items in
            // reverse order: Commands A, B, C end up as C, B, A. The Tag marks them for removal on
            // Unloaded.
            this.Commands.Select(x => new MenuItem() { Header = x.Caption, Command = x, Tag = "Addon Item" })
                         .ForEach(x => { this.AssociatedObject.Items.Insert(0, x); });
        }

        /// <summary>
        /// Associateds the object unloaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void AssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            // ToList copies the matches first, since removing from Items while enumerating it
            // would throw. Only items tagged "Addon Item" are removed, so the menu's own items
            // stay.
            this.AssociatedObject.Items.OfType<MenuItem>().Where(x => (string)x.Tag == "Addon Item").ToList()
                    .ForEach(x => { this.AssociatedObject.Items.Remove(x); });
        }
    }
}
