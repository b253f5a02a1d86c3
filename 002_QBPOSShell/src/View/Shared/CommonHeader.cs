using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// A list's header: its search box and the "I want to" button (resource "iwtButton"), which opens
    /// the IWTMenu the list gives it.
    /// </summary>
    public class CommonHeader : UserControl
    {
        public static readonly DependencyProperty IWTMenuProperty = DependencyProperty.Register("IWTMenu", typeof(ContextMenu), typeof(CommonHeader));

        private readonly GeneralListSearch _search = new GeneralListSearch();

        public ContextMenu IWTMenu
        {
            get { return (ContextMenu)GetValue(IWTMenuProperty); }
            set { SetValue(IWTMenuProperty, value); }
        }

        public CommonHeader()
        {
            var iwt = new Button { Content = "I want to..." };
            iwt.Click += (s, e) =>
            {
                var menu = (ContextMenu)GetValue(IWTMenuProperty);
                if (menu == null) return;
                menu.PlacementTarget = iwt;
                menu.IsOpen = true;
            };
            Resources["iwtButton"] = iwt;
            var panel = new DockPanel();
            DockPanel.SetDock(iwt, Dock.Right);
            panel.Children.Add(iwt);
            // Added last, so with the DockPanel's default last-child fill the search box takes the
            // width the right-docked button leaves.
            panel.Children.Add(_search);
            Content = panel;
        }

        public GeneralListSearch GetSearchBox()
        {
            return _search;
        }
    }
}
