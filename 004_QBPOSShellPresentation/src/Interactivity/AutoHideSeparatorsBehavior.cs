/*
 * Attached to a Menu, hides separators in a submenu that would otherwise appear at its top,
 * directly after another separator, or at its bottom. Once the menu loads, every nested MenuItem
 * is wired to its SubmenuOpened event. Each time a submenu opens, its direct items are rechecked
 * against their current visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace QBPOSShell.Presentation.Interactivity
{
    public class AutoHideSeparatorsBehavior : Behavior<Menu>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // Wiring waits for Loaded so that the menu's Items are populated before they are
            // walked.
            base.AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.AssociatedObject.Items)
            {
                SetEvent(item);
            }
        }

        /// <summary>
        /// Recurses through MenuItem children at every depth; other items, and the children of
        /// non-MenuItem items, are skipped.
        /// </summary>
        private static void SetEvent(Object o)
        {
            if (!(o is MenuItem))
            {
                return;
            }

            ((MenuItem)o).SubmenuOpened += AutoHideSeparatorsBehavior_SubmenuOpened;
            
            foreach (var innerItem in ((MenuItem)o).Items)
            {
                SetEvent(innerItem);
            }
        }

        private static void AutoHideSeparatorsBehavior_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            CheckSeparators(sender);
        }

        private static void CheckSeparators(Object item)
        {
            if (!(item is MenuItem))
            {
                return;
            }

            // True while no visible MenuItem has been seen since the start of the list or since
            // the last kept separator.
            var firstVisibleItem = true;
            Separator latestHiddenSeparator = null;

            foreach (var subItem in ((MenuItem)item).Items)
            {
                // We'll hanlde separators later. Reset state and continue.
                if (subItem is Separator)
                {
                    // A separator with nothing visible before it, or right after a kept separator,
                    // is collapsed. For example, with [Sep, A, Sep, Sep, B, Sep], the first and
                    // fourth entries are collapsed.
                    if (firstVisibleItem)
                    {
                        ((Separator)subItem).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Kept for now. If no visible MenuItem follows it, it is collapsed after
                        // the loop.
                        latestHiddenSeparator = (subItem as Separator);
                        firstVisibleItem = true;
                    }
                }

                // Testing only menu not separators, could be a submenu.
                if (subItem is MenuItem && ((MenuItem)subItem).Visibility == Visibility.Visible)
                {
                    firstVisibleItem = false;
                }
            }

            // If the list ended on a seperator we should have the last one hidden.
            if (firstVisibleItem && latestHiddenSeparator != null)
            {
                // The list ended with no visible item after the last kept separator, so that
                // trailing separator is collapsed as well. In the example, the sixth entry is
                // collapsed here.
                latestHiddenSeparator.Visibility = Visibility.Collapsed;
            }
        }
    }
}
