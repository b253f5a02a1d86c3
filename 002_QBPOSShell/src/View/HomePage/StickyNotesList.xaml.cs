/*
 * Shows notes in one of two list boxes, one for sticky tiles and one for a list, and collapses or
 * expands that area. The collapsed state comes from the DataContext's IsMessagesCollapsed
 * property, read by reflection. Before loading, the state is only recorded and is applied on
 * Loaded. Later property changes apply at once. A StickyAddedMessage from the Messenger queues
 * focusing of the new note's text box. PanelWidth sets the expanded width and is ignored while
 * collapsed.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Utils;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for StickyNotesList.xaml
    /// </summary>
    public partial class StickyNotesList : UserControl
    {
        // Using a DependencyProperty as the backing store for PanelWidth.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PanelWidthProperty =
            DependencyProperty.Register("PanelWidth", typeof(double), typeof(StickyNotesList), new FrameworkPropertyMetadata(200.0, PanelWidthChanged));

        /// <summary>
        /// Written only when the DataContext changes and read only in the Loaded handler.
        /// </summary>
        private bool _isCollapsed;

        public StickyNotesList()
        {
            InitializeComponent();
            DataContextChanged += StickyNotesListDataContextChanged;
            Loaded += StickyNotesListLoaded;
            // The subscription is made per instance here, and no unsubscription appears in this
            // class.
            Messenger.WhenMessage<StickyAddedMessage>().Subscribe(x => NoteAdded(x.NoteData));
        }

        private void NoteAdded(NoteDataVM noteData)
        {
            Action delegateNoteAdded = () => DoNoteAdded(noteData);
            // SystemIdle priority runs the focus after higher-priority work such as layout, giving
            // the ListBox a chance to generate the container for the new note first.
            Dispatcher.BeginInvoke(delegateNoteAdded, System.Windows.Threading.DispatcherPriority.SystemIdle);
        }

        private void DoNoteAdded(NoteDataVM noteData)
        {
            // Searches whichever view is currently visible, falling back to the plain list when
            // the sticky tiles are hidden.
            ListBox listbox = lbxStickies.IsVisible ? lbxStickies : lbxList;
            // Despite its name, this holds the index of the first note whose DocSID matches; -1
            // means no match, and the method does nothing.
            int noteCount = -1;
            for (int iNote = 0; iNote < listbox.Items.Count; iNote++)
            {
                NoteDataVM note = listbox.Items[iNote] as NoteDataVM;
                if (note != null && noteData.DocSID == note.DocSID)
                {
                    noteCount = iNote;
                    break;
                }
            }
            if (noteCount < 0) return;

            DependencyObject visual = listbox.ItemContainerGenerator.ContainerFromItem(listbox.Items[noteCount]);
            // ContainerFromItem returns null when no container exists for the item, such as an
            // item not yet realised; then no focus is set.
            if (visual == null) return;

            TextBox txtNote = visual.FindChild<TextBox>();
            if (txtNote != null)
            {
                XamlHelper.SetFocus(txtNote);
            }
        }

        /// <summary>
        /// A null DataContext is ignored; otherwise the current state is recorded for Loaded, and
        /// later property changes on the new context are observed.
        /// </summary>
        void StickyNotesListDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null) return;
 
            // handle isCollapse changed
            CheckCollapsed(false);
            ((INotifyPropertyChanged)DataContext).PropertyChanged += StickyNotesListPropertyChanged;
        }

        void StickyNotesListPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("IsMessagesCollapsed")) return;
            // Passing true applies the visual change immediately, because the control is already
            // set up.
            CheckCollapsed(true);
        }

        void StickyNotesListLoaded(object sender, RoutedEventArgs e)
        {
            if (_isCollapsed)
            {
                Collapse();
            }
            else
            {
                Expand();
            }
        }

        /// <summary>
        /// Reading the property by reflection lets any DataContext with a bool IsMessagesCollapsed
        /// work; a missing property or a non-bool value changes nothing. With storyboard true, the
        /// view collapses or expands immediately and the flag is left as it was; with false, only
        /// the flag is set.
        /// </summary>
        private void CheckCollapsed(bool storyboard)
        {
            PropertyInfo pi = DataContext.GetType().GetProperty("IsMessagesCollapsed");
            if (pi == null) return;

            object o = pi.GetValue(DataContext, null);
            if (!(o is bool)) return;

            bool isCollapsed = (bool)o;
            if (isCollapsed)
            {
                if (storyboard)
                {
                    Collapse();
                }
                else
                {
                    _isCollapsed = true;
                }
            }
            else
            {
                if (storyboard)
                {
                    Expand();
                }
                else _isCollapsed = false;
            }
        }

        public void PanelWidthChanged()
        {
            // While collapsed, the width stays at the collapsed layout's width; the latest
            // PanelWidth is applied by ExpandStoryboardCompleted on the next expand.
            if (collapsedLayout.Visibility == Visibility.Visible) return;
            layout.Width = PanelWidth;
        }

        private void Collapse()
        {
            collapsedLayout.Visibility = Visibility.Visible;
            gridStickies.Visibility = Visibility.Collapsed;
            // Notes are hidden and the width shrinks only after the collapsed layout is visible.
            CollapseStoryboardCompleted();
        }

        private void Expand()
        {
            notes.Visibility = Visibility.Visible;
            // Hiding the collapsed layout before the width is set lets later PanelWidth changes
            // take effect again.
            collapsedLayout.Visibility = Visibility.Collapsed;
            ExpandStoryboardCompleted();
        }

        private void ExpandStoryboardCompleted()
        {
            layout.Width = PanelWidth;
            gridStickies.Visibility = Visibility.Visible;
        }

        private void CollapseStoryboardCompleted()
        {
            notes.Visibility = Visibility.Collapsed;
            layout.Width = collapsedLayout.Width;
        }

        /// <summary>
        /// Static callback registered in the property metadata, where the default is 200; it
        /// forwards to the instance method.
        /// </summary>
        private static void PanelWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StickyNotesList me = (StickyNotesList)d;
            me.PanelWidthChanged();
        }


        #region -------------- Members ----------------

        /// <summary>
        /// Expose PanelWidth property
        /// </summary>
        public double PanelWidth
        {
            get { return (double)GetValue(PanelWidthProperty); }
            set { SetValue(PanelWidthProperty, value); }
        }
        #endregion ------------- End Members ---------
    }
}
