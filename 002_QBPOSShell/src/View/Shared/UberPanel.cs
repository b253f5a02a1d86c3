/*
 * Lays out Expander children either in equal-width columns filled round-robin or, when
 * IsSelfExpanding, through LayoutHelper groupings bounded by the main window's height.
 * AttachPanels reorders the children per PanelLayout, requires every Tag to be a non-empty and
 * unique string, optionally hooks the expand and collapse handlers, and records an entry for each
 * child not yet tracked. Measure and arrange return early until PanelLayout has entries, filled by
 * AttachPanels or the Layout setter. Expanding or collapsing a panel updates its entry and raises
 * LayoutChanged, and Layout and XmlLayout turn PanelLayout into and out of XML. Arrange recomputes
 * the column count with the same rule measure uses, then places children through
 * AnimatedPanelHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.View;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// Persisted state of one Expander, keyed by its Tag: its index among the children and whether
    /// it is expanded.
    /// </summary>
    public class PanelLayoutElement
    {
        public String ID { get; set; }
        public Int32  Position { get; set; }
        public Boolean Expanded { get; set; }
    }

    public class UberPanel : Panel
    {
		public Boolean IsAnimationEnabled { get; set; }
        public Boolean AddSpaceForScrollbar { get; set; }
        public Boolean IsSelfExpanding { get; set; }
        public List<PanelLayoutElement> PanelLayout { get; private set; }



        #region Fields
        /// <summary>
        /// Starts true so that untracked expanders open during measure. It is turned off by the
        /// first measure that runs after IsLoaded.
        /// </summary>
        private Boolean _autoExpand = true;
        /// <summary>
        /// Size returned by the last completed MeasureOverride. Arrange compares it with the final
        /// size to choose the self-expanding path.
        /// </summary>
        private Size _panelDesiredSize;
        /// <summary>
        /// Child sizes computed during a self-expanding measure and reused by ArrangeOverride.
        /// </summary>
        private IEnumerable<Size> _sizes;
        #endregion

        public UberPanel()
		{
		    AddSpaceForScrollbar = true;
            PanelLayout = new List<PanelLayoutElement>();
		}

        #region Events
        public event EventHandler LayoutChanged;
		public void InvokeLayoutChanged( EventArgs e)
		{
			// Copies the handler to a local before testing it for null, so that unsubscribing
			// between the test and the call cannot cause a null call.
			EventHandler handler = LayoutChanged;
			if ( handler != null)
				handler( this, e);
		}
        #endregion

        #region Layout Management
        /// <summary>
        /// Every child must be an Expander, because each one is cast without a check.
        /// </summary>
        internal void AttachPanels( Boolean attachEvents)
        {
            List<String> tags = new List<String>();

            Boolean layoutListIsEmpty = (PanelLayout.Count == 0);
            //First: order the panels as directed by the Layout element if it is not empty
            if (!layoutListIsEmpty)
            {
                // Moves each tagged child to its entry's Position, processing entries in list
                // order, so a later move can shift a child placed earlier. If Position is past the
                // end, the child is appended and Position is rewritten. For example, with 3
                // children and Position 5, the child is removed, Count becomes 2, and the child is
                // added with Position set to 2.
                foreach(PanelLayoutElement item in PanelLayout)
                {
                    for (Int32 i = 0; i < Children.Count; i++)
                        {
                            Expander panel = (Expander)Children[i];
                            if (!String.IsNullOrEmpty((String)panel.Tag) && String.Equals((String)panel.Tag, item.ID))
                            {
                                if (i == item.Position)
                                    break;

                                Children.RemoveAt(i);
                                if (item.Position < Children.Count)
                                {
                                    Children.Insert(item.Position,panel);
                                    break;
                                }
                                else
                                {
                                    Children.Add(panel);
                                    item.Position = Children.Count - 1;
                                    break;
                                }
                            }
                        }
                    
                }
            }
            //Second: make sure all Panel have a name and not more than one named with the same name; we cannot stamp down the algorithm without that guarantee
            //We attach expanded\collapsed events in all panels
            for (Int32 i = 0; i < Children.Count; i++)
            {
                Expander panel = (Expander)Children[i];
                //Set tag to not null so we can identify all children panels for future; we always expand panel after that
                if (!IsSelfExpanding)
                panel.IsExpanded = true;

                // A child with a null or empty Tag throws, since PanelLayout entries and the event
                // handlers find panels only by Tag.
                if (String.IsNullOrEmpty((String)panel.Tag))
                    throw new Exception("Expander panel must have non zero tag property");

                // A Tag already seen in this pass throws, because lookups by ID would otherwise
                // match the wrong panel.
                if (tags.IndexOf((String)panel.Tag) >= 0)
                    throw new Exception("Duplicate expander panel tag");


                tags.Add((String)panel.Tag);
                //Attach event handlers
                if ( attachEvents )
                {
                    panel.Collapsed += PanelCollapsed;
                    panel.Expanded += PanelExpanded;
                }


                // When a layout was already loaded, existing entries keep their stored Position
                // and Expanded values and only new tags are appended. When none was loaded, every
                // child gets an entry holding its current index and state.
                if (!layoutListIsEmpty) //if the configurator layout sequence data doesn't exist, we wouldn't add collapsed\expanded data to it
                    if (PanelLayout.Any(t => String.Equals(t.ID, (String)panel.Tag)))
                        continue;

                var element = new PanelLayoutElement { Expanded = panel.IsExpanded, ID = (String)panel.Tag, Position = i };

                     PanelLayout.Add(element);
            }
        }

        /// <summary>
        /// Untagged senders, and tags with no PanelLayout entry, are ignored, so LayoutChanged is
        /// raised only for tracked panels.
        /// </summary>
        private void PanelExpanded(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty((String)(((Expander)sender).Tag)))
                return;
            var panel = PanelLayout.Find(p => String.Equals(p.ID, (String)(((Expander)sender).Tag)));
            if( panel == null ) return;

            panel.Expanded = true;

            // Expanding and collapsing doesn't always result in a layout change (depending how you use UberPanel) so
            // always fire this event so client apps can save that layout info down
            InvokeLayoutChanged( null );
        }

        private void PanelCollapsed(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty((String)(((Expander)sender).Tag)))
                return;
            var panel = PanelLayout.Find(p => String.Equals(p.ID, (String)(((Expander)sender).Tag)));
            if (panel == null) return;
            panel.Expanded = false;

            // Expanding and collapsing doesn't always result in a layout change (depending how you use UberPanel) so
            // always fire this event so client apps can save that layout info down
            InvokeLayoutChanged( null );
        }

        /// <summary>
        /// Builds a Layout element with one Panel child per entry. For example, a single entry
        /// gives &lt;Layout&gt;&lt;Panel ID="a" Position="0" Expanded="true" /&gt;&lt;/Layout&gt;.
        /// </summary>
        public XElement XmlLayout
        {
            get 
            { 
            var model =   new XElement(( XName)"Layout",
                                        PanelLayout.Select(p => new XElement ( (XName)"Panel",
                                                                               new XAttribute((XName)"ID",p.ID),
                                                                               new XAttribute((XName)"Position",p.Position),
                                                                               new XAttribute((XName)"Expanded",p.Expanded))));
            return model;
            }
        }

        public String Layout
        {
            get { return XmlLayout.ToString(); }

            // A null or empty value leaves PanelLayout unchanged, and XElement.Parse throws on
            // malformed XML. The Layout element is looked up as a child of the parsed root, and
            // when found it replaces the whole list.
            set
            {
                if (String.IsNullOrEmpty(value))
                    return;
                var xElement = XElement.Parse(value).Element((XName)"Layout");

                if (xElement == null)
                    return;
              PanelLayout = new List<PanelLayoutElement>(xElement.Elements((XName)"Panel").Select(el1 => new PanelLayoutElement
                  {
                      ID = XdomHelper.AttributeString(el1, (XName)"ID"),
                      Position = XdomHelper.AttributeInt(el1, (XName)"Position"),
                      Expanded = XdomHelper.AttributeBool(el1, (XName) "Expanded")
                  })
                  );

            }
        }

        #endregion

        /// <summary>
        /// Visible and IsEnabled are not the same
        /// </summary>
        private IEnumerable<FrameworkElement> VisibleChildren()
        {
            // Children that are Hidden or Collapsed are both excluded. Enumerating the query casts
            // every child to FrameworkElement.
            return from FrameworkElement x in InternalChildren
                   where x.Visibility == Visibility.Visible
                   select x;
        }

        /// <summary>
        /// Make sure we don't return a Size with Height = double.MaxValue, but 
        /// returnt he actual desired Size of the element.
        /// </summary>
        private IEnumerable<Size> ChildrenSizes()
        {
            // Each width is MinWidth plus the horizontal margins. Height is measured with
            // unbounded space, and the expanded state is applied before measuring so that it shows
            // in DesiredSize.
            return VisibleChildren().Select( x =>
                   {
                       var width = x.MinWidth + x.Margin.Left + x.Margin.Right;
                       CheckChildExpanded( x );
                       x.Measure( new Size( width, double.PositiveInfinity ) );
                       return new Size( width, x.DesiredSize.Height );
                   } );
        }

        

        #region Calculation of ColumnCount

        /// <summary>
        /// Starts with one column per visible child. Whenever a visible child's MinWidth exceeds
        /// the truncated column width minus its margins, one column is dropped and the scan
        /// restarts at index 0. For example, with width 1000, three visible children, MinWidth 400
        /// and no margins: 333 is too narrow, so the count falls to 2, and 500 fits. Returns 0 when
        /// even a single column is too narrow.
        /// </summary>
        private int ColumnCount(double availableWidth)
        {
            //количетсво дочерних элементов
            var colCount = VisibleChildren().Count();
            if (colCount == 0)
                return 0;

            //Высчитываем ширину автоматического столбца, в результате получаем ширину дочерних элементов
            var concreteWidth = Convert.ToInt32(Math.Truncate(availableWidth / colCount));
                                                             
            //проверяем минимальные размеры дочерних элементов, если ширина автоматического столбца (concreteWidth)
            //меньше, чем минимальная ширина элемента, то уменьшаем количество столбцов


            //в цикле проверяем каждый элемент
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                FrameworkElement child = (FrameworkElement)InternalChildren[i];
                if (child.Visibility == Visibility.Visible)
                {
                    if (child.MinWidth > concreteWidth - child.Margin.Left - child.Margin.Right)
                    {
                        // уменьшаем количество столбцов на единицу
                        colCount--;
                        if (colCount == 0)
                            return 0; //останавливаем элемент, для которого еще раз идет отрисовка, по сути дальше только отрисовку будет
                        //проходить
                        //высчитываем новую ширину столбца
                        concreteWidth = Convert.ToInt32(Math.Truncate(availableWidth / colCount));
                        i = -1;
                    }
                }
            }
            return colCount;
        }

        #endregion

        #region Calculation of Height

        /// <summary>
        /// Child j goes in column j modulo colCount, so hidden children still take a slot but add
        /// no height. For example, with five children and two columns, column 0 holds 0, 2, 4 and
        /// column 1 holds 1, 3. The result is the height of the tallest column.
        /// </summary>
        private double CalculateHeight(double availableWidth, int colCount)
        {
            double totalHeight = 0;
            //ширина столбца
            var concreteWidth = availableWidth / colCount;

            for (int currentCol = 0; currentCol < colCount; currentCol++)
            {
                double columnHieght = 0;

                for (int j = currentCol; j < InternalChildren.Count; j += colCount)
                {
                    var child = InternalChildren[j];
                    if (child.Visibility == Visibility.Visible)
                    {
                        CheckChildExpanded(child);
                        var size = new Size(concreteWidth, double.PositiveInfinity);
                        child.Measure(size);
                        columnHieght += child.DesiredSize.Height;
                        if (totalHeight < columnHieght)
                            totalHeight = columnHieght;
                    }
                }
            }

            return totalHeight;
        }

        /// <summary>
        /// A stored Expanded state always wins. Otherwise the child is forced open only while
        /// _autoExpand is still true, so untracked panels are no longer forced open once the panel
        /// is loaded.
        /// </summary>
        private void CheckChildExpanded(UIElement child)
        {
            PanelLayoutElement panelLayout;
            if (!String.IsNullOrEmpty((String)((Expander) child).Tag))
            {
              panelLayout =
                    PanelLayout.Find(p => String.Equals(p.ID, (String)((Expander)child).Tag));
                if (panelLayout != null)
                {
                    ((Expander) child).IsExpanded = panelLayout.Expanded;
                    return;
                }

                if (_autoExpand)
                    ((Expander) child).IsExpanded = true;
            }
            else
            {
                if(_autoExpand)
                ((Expander) child).IsExpanded = true;
            }
        }

        /// <summary>
        /// Reserves 18 units of width when the parent is a ScrollViewer whose vertical bar is not
        /// currently visible and AddSpaceForScrollbar is set. Otherwise it reserves none.
        /// </summary>
        private double ScrollBarPadding()
        {
            return this.Parent is ScrollViewer && ((ScrollViewer)this.Parent).ComputedVerticalScrollBarVisibility != Visibility.Visible && AddSpaceForScrollbar
                       ? 18
                       : 0;
        }
        #endregion

        #region MeasureOverride

        protected override Size MeasureOverride( Size availableSize )
        {
           
            // Until children exist and PanelLayout has entries, the panel simply reports its
            // current actual size.
            if (InternalChildren.Count == 0 || PanelLayout.Count == 0)
            {
                availableSize.Width = ActualWidth;
                availableSize.Height = ActualHeight;
                return availableSize;
            }
            // Unbounded or zero sizes fall back to the actual size. If the width is still zero,
            // for example before the first arrange, the panel measures as empty.
            if (double.IsInfinity( availableSize.Width ) || availableSize.Width == 0)
                availableSize.Width = ActualWidth;
            if(double.IsInfinity( availableSize.Height ) || availableSize.Height == 0)
                availableSize.Height = ActualHeight;

            if(double.IsInfinity( availableSize.Width ) || availableSize.Width == 0)
            {
                availableSize.Width = 0;
                availableSize.Height = 0;
                return availableSize;
            }

            double scrollBarPadding = ScrollBarPadding();

            // The column path uses this padded width. The self-expanding path below uses the
            // unpadded width and adds the padding to the total width instead.
            var availableWidth = Math.Max( availableSize.Width - ScrollBarPadding(), 0 );

            double height;
            if( IsSelfExpanding )
            {
                _sizes = ChildrenSizes().Memoize();

                // Height budget for the self-expanding layout is the main window's height minus
                // 60. A negative result falls back to the available height.
                var height2 = ( Application.Current.MainWindow.Height - 60 );

                if( height2 < 0 ) height2 = availableSize.Height;
                

                var groupedSizes = LayoutHelper
                    .OptimizeHorizontally( _sizes, new Size( availableSize.Width, height2 ) )
                    .Memoize();

                height = LayoutHelper.MaxHeight( groupedSizes );
                availableSize.Width = LayoutHelper.TotalWidth( groupedSizes ) + scrollBarPadding;

            }
            else
            {
                var colCount = ColumnCount( availableWidth );
                // With no usable column, this returns before _panelDesiredSize is updated, so
                // arrange still compares against the previous value.
                if( colCount == 0 )
                    return availableSize;

                height = CalculateHeight( availableWidth, colCount );
            }

            _panelDesiredSize = new Size( availableSize.Width, height );

            // After load, auto-expansion stops, so later measures no longer force open the panels
            // that have no stored state.
            if( IsLoaded )
                _autoExpand = false;

            return _panelDesiredSize;
        }



        #endregion

        #region ArrangeOverride

		public void SetAnimationEnabled()
		{
			IsAnimationEnabled = true;
		}

	    protected override Size ArrangeOverride( Size finalSize )
	    {
            if (InternalChildren.Count == 0 || PanelLayout.Count == 0) return finalSize;
	        var scrollBarPadding = ScrollBarPadding();

	        var availableWidth = Math.Max( finalSize.Width - scrollBarPadding, 0 );

	        // The self-expanding arrangement runs only when the final size equals the measured
	        // size after truncation to integers. Any other final size falls through to the column
	        // layout below.
	        if( IsSelfExpanding && (int)_panelDesiredSize.Height == (int)finalSize.Height && (int)_panelDesiredSize.Width == (int)finalSize.Width)
	        {
                var groupedSizes = LayoutHelper
                      .OptimizeHorizontally( _sizes, new Size( finalSize.Width, finalSize.Height ) )
                      .Memoize();

                // Rectangles computed from _sizes are paired in order with the visible children.
                // Zip stops at the shorter sequence, so any surplus on either side is not
                // arranged.
                LayoutHelper.HorizontalLayout( _sizes, LayoutHelper.ColumnWidths( groupedSizes ) )
                    .Zip( VisibleChildren(), ( r, el ) => new { r, el } )
                    .ForEach( x => AnimatedPanelHelper.ArrangeChild( this, x.el, x.r, IsAnimationEnabled ? TimeSpan.FromMilliseconds( 200 ) : TimeSpan.FromMilliseconds( 0 ) ) );
	            
	            return finalSize;
	        } 

            // Like ColumnCount, this starts from the visible children and truncates the widths,
            // so the column count matches the one used when measuring.
            var colCount = VisibleChildren().Count();
            if (colCount == 0)
                return finalSize;
            // Recomputes the column count with the same rule as ColumnCount, over a fresh scan, so
            // arrange and measure agree on the number of columns.
            var widthPartition = (double)Convert.ToInt32(Math.Truncate(availableWidth / colCount));

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                FrameworkElement child = (FrameworkElement)InternalChildren[i];
                if (child.Visibility == Visibility.Visible)
                {
                    if (child.MinWidth > widthPartition - child.Margin.Left - child.Margin.Right)
                    {
                        // уменьшаем количество столбцов на единицу
                        colCount--;
                        if (colCount == 0)
                            return finalSize; //останавливаем элемент, для которого еще раз идет отрисовка, по сути дальше только отрисовку будет
                        //проходить
                        //высчитываем новую ширину столбца
                        widthPartition = Convert.ToInt32(Math.Truncate(availableWidth / colCount));
                        i = -1;
                    }
                }
            }

            for (int currentCol = 0; currentCol < colCount; currentCol++)
            {
                var currentHeight = 0d;

                // Uses the same round-robin assignment as CalculateHeight. Each visible child is
                // stacked under the previous one in its column at its measured desired height.
                for (int j = currentCol; j < InternalChildren.Count; j += colCount)
                {
                    var child = InternalChildren[j];
                    if (child.Visibility == Visibility.Visible)
                    {

                        // The column's left edge is its index times the truncated width, and each
                        // child is stretched to the full column width.
                        var x = currentCol * widthPartition;
                        
                        Size size = new Size { Height = child.DesiredSize.Height, Width = Convert.ToDouble(widthPartition) };

                        Rect rect = new Rect(
                                new Point(x, currentHeight),
                                size);

                        // Moves each child to its rectangle over 200 ms when animation is enabled,
                        // or immediately otherwise.
                        AnimatedPanelHelper.ArrangeChild( this, child, rect, IsAnimationEnabled ? TimeSpan.FromMilliseconds( 200 ) : TimeSpan.FromMilliseconds( 0 ) );

                        currentHeight += child.DesiredSize.Height;

                    }
                }
            }

            return finalSize;

        }

        #endregion

    }
}
