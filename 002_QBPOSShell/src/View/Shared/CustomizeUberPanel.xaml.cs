/*
 * Builds a draggable window that lets the user reorder a set of expanders, and mirrors each move
 * onto the wrap panel that hosts them. When the window loads, every expander in Panels is wrapped
 * in an InternalPanel that carries a preview height, and the window height is sized to the tallest
 * preview. The up, down and drop handlers move the entries in Panels, and in InternalPanels for up
 * and down, then call MovePanel on the wrap panel with the same indices. After each move,
 * property-change notifications for CanGoUp and CanGoDown refresh the button bindings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QBPOSShell.Presentation.Utils;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// Pairs an expander with the height its preview takes when scaled to a width of 200.
    /// </summary>
    public class InternalPanel
    {
        public Expander Panel { get; set; }
        public double PanelHeight { get; set; }
    }

    /// <summary>
    /// Interaction logic for CustomizeUberPanel.xaml
    /// </summary>
    public partial class CustomizeUberPanel : INotifyPropertyChanged
    {
        public CustomizeUberPanel()
        {
            InitializeComponent();
            DataContext = this;
	        Loaded += CustomizeUberPanelLoaded;
        }

        void CustomizeUberPanelLoaded(object sender, RoutedEventArgs e)
        {
            // Panels must already be assigned by the caller before the window loads, because the
            // list is built from it here.
            InternalPanels = new ObservableCollection<InternalPanel>();
	        double maxHeight = 0;
                // The preview height keeps the expander's aspect ratio at a width of 200; a 400 by
                // 300 expander gives 200/400*300 = 150.
                foreach(var iPanel in Panels.Select(panel => new InternalPanel()
                {
                    PanelHeight = 200/panel.ActualWidth * panel.ActualHeight,
                    Panel = panel
                }))
                {
                    // A zero-width expander gives an infinite or NaN height, and neither can
                    // become the maximum, so it does not size the window.
                    if (!double.IsInfinity(iPanel.PanelHeight) && maxHeight < iPanel.PanelHeight)
                    {
                        maxHeight = iPanel.PanelHeight;
                    }
                    InternalPanels.Add(iPanel);
                    
                }
	            // The window is 150 units taller than the tallest preview, so a 150 maximum gives
	            // 300.
	            Height = maxHeight + 150;
	        RaisePropertyChanged("InternalPanels");
        }
        public UberWrapPanel Panel { get; set; }
        public ObservableCollection<Expander> Panels { get; set; }
        public ObservableCollection<InternalPanel> InternalPanels { get; private set; }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
   
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            var eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(name));
            }
        }

        public void RaisePropertyChangedAsync(string name)
        {
            ThreadPool.QueueUserWorkItem(param => RaisePropertyChanged(name));
        }

        private void UpButtonClick(object sender, RoutedEventArgs e)
        {
            var index = list.SelectedIndex;
            if (index <= 0)
            {
                return;
            }
            // InternalPanels, Panels and the wrap panel are moved with the same indices so the
            // three orders stay in step.
            InternalPanels.Move(list.SelectedIndex, list.SelectedIndex - 1);
            Panels.Move(index, index - 1);
            list.ScrollIntoView(list.Items[list.SelectedIndex]);
            RefreshButtons();
            if(Panel != null)
                Panel.MovePanel(index, index - 1);

        }

        private void DownButtonClick(object sender, RoutedEventArgs e)
        {
            var index = list.SelectedIndex;
            // No selection, or the last item selected, leaves nothing to move down.
            if (index < 0 || index >= InternalPanels.Count - 1)
            {
                return;
            }
            InternalPanels.Move(index, index + 1);
            Panels.Move(index, index + 1);
            list.ScrollIntoView(list.Items[list.SelectedIndex]);
            RefreshButtons();
            if(Panel != null)
                Panel.MovePanel(index, index + 1);
        }

        private void ListPreviewDropped(object sender, RoutedEventArgs e)
        {
            var args = (DropEventArgs)e;
            // Dropping an item back at its own index changes nothing, so no move or refresh is
            // done.
            if (args.InsertAt == args.RemoveAt)
            {
                return;
            }

            Panels.Move(args.RemoveAt, args.InsertAt);
            RefreshButtons();
            if(Panel != null)
                Panel.MovePanel(args.RemoveAt, args.InsertAt);
        }

        /// <summary>
        /// Pressing the mouse on the border drags the whole window.
        /// </summary>
        private void BorderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshButtons();
        }

        private void RefreshButtons()
        {
            RaisePropertyChanged("CanGoUp");
            RaisePropertyChanged("CanGoDown");
        }

        public bool CanGoUp
        {
            get
            {
                return list.SelectedIndex > 0;
            }
        }

        public bool CanGoDown
        {
            get
            {
                return list.SelectedIndex < list.Items.Count - 1;
            }
        }
    }
}
