/*
 * Drives a debounced text search box (TB) and a criteria ComboBox (CB). Each key release in TB
 * pings a TimeoutAction. When that timeout elapses, or when Return is pressed, the box's text is
 * pushed to its binding source. The bound source therefore receives search text only at those
 * moments, not on every keystroke. _lastSearchString stops the timeout callback from pushing text
 * that has not changed, ignoring case. While the drop-down is open, the items' default view is
 * filtered, and the filter is cleared on close. Separator entries get disabled containers and
 * their own template from FilterItemTemplateSelector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// UserControl code behind file for GeneralListSearch.xaml that bundles the list's criteria
    /// filter (text search by name or number) and the list's criteria dropdown (a ComboBox of property-name to property-value combinations to pre-filter on)
    /// </summary>
    public partial class GeneralListSearch
    {
        public static DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register( "WatermarkText", typeof( String ), typeof( GeneralListSearch ) );

        /// <summary>
        /// Defaults to 500. OnTimeoutChanged copies every later change into the private
        /// TimeoutAction.
        /// </summary>
        public static readonly DependencyProperty TimeoutProperty =
            DependencyProperty.Register( "Timeout", typeof( Int32 ), typeof( GeneralListSearch ), new FrameworkPropertyMetadata( 500, OnTimeoutChanged ) );

        /// <summary>
        /// Text most recently pushed to the binding source. It starts as null, so the first elapsed
        /// timeout with any non-null text performs a search.
        /// </summary>
        String _lastSearchString;
        private readonly TimeoutAction _timeout;

        public GeneralListSearch()
        {
            InitializeComponent();
            // Copies the property's value at construction time into the TimeoutAction. Values
            // assigned after this point reach it only through OnTimeoutChanged.
            _timeout = new TimeoutAction( TimeElapsed ) {Timeout = Timeout};

            // KeyUp is routed to EditKeyDown, so the timeout is pinged on key release rather than
            // on key press.
            TB.KeyUp += EditKeyDown;
            TB.LostFocus += TextBoxLostFocus;

            // Containers for CB's items exist only once the generator reports ContainersGenerated.
            // Separators can be disabled only after that.
            CB.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        // Search-by-string items are already selectable in their DataTemplate.  To prevent weird highlights when selecting
        //	a new criteria value, just don't let the user select the search-by-string selections for the ComboBox.
        private void ItemContainerGenerator_StatusChanged( object sender, EventArgs e )
        {
            if ( CB.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated ) return;

            for ( var ii = 0; ii < CB.Items.Count; ++ii )
            {
                // ContainerFromIndex yields null for an index that has no container, hence the
                // check before disabling. Every item is cast to ServiceFilter, so CB is expected
                // to hold only ServiceFilter items.
                var item = (ComboBoxItem)CB.ItemContainerGenerator.ContainerFromIndex( ii );

                if( item != null )
                    item.IsEnabled = ( ( (ServiceFilter)CB.Items[ii] ).FilterType != ServiceFilterType.Separator);
            }
        }

        private void TextBoxLostFocus( object sender, RoutedEventArgs e )
        {
            // Stops the pending timeout when focus leaves the box.
            _timeout.Stop();
        }

        private void EditKeyDown( object sender, KeyEventArgs e )
        {
            // Return searches at once. Recording the text first means a timeout that elapses
            // afterwards sees equal text and does nothing.
            if( e.Key == Key.Return )
            {
                _lastSearchString = TB.Text;
                DoQuickSearch();

                return;
            }

            _timeout.Ping();
        }

        private void TimeElapsed()
        {
            var currentSearchString = TB.Text;

            // Case-insensitive comparison. For example, after "ABC" has been searched, an elapsed
            // timeout with "abc" in the box pushes nothing.
            if( String.Compare( currentSearchString, _lastSearchString, true ) == 0 )
                return;

            _lastSearchString = currentSearchString;
            DoQuickSearch();
        }

        private void DoQuickSearch()
        {
            // Pushes TB's current text to the bound source. If Text has no binding, the expression
            // is null and nothing happens.
            var item = TB.GetBindingExpression( TextBox.TextProperty );

            if( item != null )
                item.UpdateSource();
        }

        #region DependencyProeprties

        /// <summary>
        /// WatermarkText member; this is the informational text displayed in the find text box when the box is unfocused
        /// </summary>
        public String WatermarkText
        {
            get { return (String)GetValue( WatermarkTextProperty ); }
            set { SetValue( WatermarkTextProperty, value ); }
        }

        /// <summary>
        /// Keeps the TimeoutAction's interval in step with the dependency property.
        /// </summary>
        private static void OnTimeoutChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (GeneralListSearch)d )._timeout.Timeout = ( (GeneralListSearch)d ).Timeout;
        }

        /// <summary>
        /// Timeout property; determines how long the text box will wait between key presses before it begins the search
        /// </summary>
        public Int32 Timeout
        {
            get { return (Int32)GetValue( TimeoutProperty ); }
            set { SetValue( TimeoutProperty, value ); }
        }
        #endregion

        private void CB_DropDownOpened( object sender, EventArgs e )
        {
            if( sender is ComboBox )
            {
                // GetDefaultView returns the same view for the same collection, so this filter
                // also applies to any other control bound to that view while the drop-down is
                // open.
                var view = (CollectionView)CollectionViewSource.GetDefaultView( ( sender as ComboBox ).ItemsSource );

                // Items that are not ServiceFilter always pass. A ServiceFilter is shown only when
                // its Criteria is non-empty and its type is not SeachByKeywords, so keyword-search
                // entries and entries with empty Criteria are hidden from the open list.
                view.Filter = o => ( !( o is ServiceFilter ) || (
                                        ( !String.IsNullOrEmpty( ( o as ServiceFilter ).Criteria ) )
                                     && ( ( o as ServiceFilter ).FilterType != ServiceFilterType.SeachByKeywords )
                                       ) );
            }
        }

        private void CB_DropDownClosed( object sender, EventArgs e )
        {
            if( sender is ComboBox )
            {
                var view = (CollectionView)CollectionViewSource.GetDefaultView( ( sender as ComboBox ).ItemsSource );

                // Removing the filter restores every entry once the list closes.
                view.Filter = null;
            }
        }
    }

    public class FilterItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Static caches shared by every selector instance. Each is resolved from the resources of
        /// the first container that asks for it and is reused afterwards.
        /// </summary>
        private static DataTemplate _filterItemTemplate, _separatorItemTemplate;

        public override DataTemplate SelectTemplate( object item, DependencyObject container )
        {
            DataTemplate dataTemplate = null;

            if(   ( item != null ) 
               && ( container != null ) 
               && ( container is FrameworkElement ) )
            {
                var element = container as FrameworkElement;

                // Assumes every non-null item is a ServiceFilter. Separator items get the
                // separator template and all other items get the filter template.
                if( ( (ServiceFilter)item ).FilterType == ServiceFilterType.Separator )
                {
                    if( _separatorItemTemplate == null ) 
                        _separatorItemTemplate = element.TryFindResource( "separatorItemTemplate" ) as DataTemplate;
                    dataTemplate = _separatorItemTemplate;
                }
                else
                {
                    if( _filterItemTemplate == null ) 
                        _filterItemTemplate = element.TryFindResource( "filterItemTemplate" ) as DataTemplate;
                    dataTemplate = _filterItemTemplate;
                }
            }
            
            // Falls back to the base selector when the item or container is null, or when the
            // resource lookup found no DataTemplate.
            return dataTemplate ?? base.SelectTemplate( item, container );
        }
    }
}
