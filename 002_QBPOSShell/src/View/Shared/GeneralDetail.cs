/*
 * Builds a detail pane in code: a bold caption docked on top, over a content area for the entry,
 * both bound by path to the inherited DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.Shared
{
    /// <summary>A list's detail pane: the current entry (the list's DetailEntry) under the list's DetailCaption.</summary>
    public class GeneralDetail : UserControl
    {
        public GeneralDetail()
        {
            var caption = new TextBlock { FontWeight = FontWeights.Bold };
            caption.SetBinding(TextBlock.TextProperty, "DetailCaption");
            DockPanel.SetDock(caption, Dock.Top);
            var entry = new ContentControl();
            entry.SetBinding(ContentProperty, "DetailEntry");
            var panel = new DockPanel();
            panel.Children.Add(caption);
            // Added last so the DockPanel's default last-child fill gives the entry all the space
            // left under the caption.
            panel.Children.Add(entry);
            Content = panel;
        }
    }
}
