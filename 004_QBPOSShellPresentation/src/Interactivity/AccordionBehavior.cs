/*
 * Turns a Grid's Expander children into an accordion: once the grid loads the first expander is
 * opened, and any expand or collapse bubbling up to the grid leaves exactly one tracked expander
 * open. The open expander's row gets star height and the other rows Auto, so the open one fills
 * the remaining space. The _isHandling flag stops the handler from reacting to the Expanded and
 * Collapsed events that its own changes raise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace QBPOSShell.Presentation.Interactivity
{
    public class AccordionBehavior : Behavior<Grid>
    {
        private readonly RoutedEventHandler _expandHandler;
        private bool _isHandling;
        private List<Expander> _expanders;

        //Constructor
        public AccordionBehavior()
        {
            // Kept in a field so the same delegate can be removed in OnDetaching.
            this._expandHandler = new RoutedEventHandler(this.HandleExpand);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.AddHandler(Expander.ExpandedEvent, _expandHandler);
            base.AssociatedObject.AddHandler(Expander.CollapsedEvent, _expandHandler);
            base.AssociatedObject.Loaded += new RoutedEventHandler(AssociatedObject_Loaded);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            base.AssociatedObject.RemoveHandler(Expander.ExpandedEvent, _expandHandler);
            base.AssociatedObject.RemoveHandler(Expander.CollapsedEvent, _expandHandler);

            base.AssociatedObject.Loaded -= new RoutedEventHandler(AssociatedObject_Loaded);
        }

        #region Private Methods
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Only direct children of the grid are collected, in child order; nested expanders are
            // not tracked.
            _expanders = new List<Expander>(
                         from UIElement el in base.AssociatedObject.Children
                         where el is Expander
                         select (Expander)el);

            _expanders[0].IsExpanded = true;
        }

        private void HandleExpand(object sender, RoutedEventArgs e)
        {
            if (_isHandling)
            {
                return;
            }

            _isHandling = true;

            try
            {
                var exp = (Expander)e.Source;
                var index = _expanders.IndexOf(exp);
                if (exp.IsExpanded == false)
                {
                    // Collapsing an expander opens the next one instead, or the previous one when
                    // it is the last.
                    exp = _expanders[index + 1 < _expanders.Count ? index + 1 : --index];
                }

                foreach (Expander expander in _expanders)
                {
                    expander.IsExpanded = ((object)expander == (object)exp);
                    // Each expander's Grid.Row selects the row definition to resize.
                    base.AssociatedObject.RowDefinitions[(int)expander.GetValue(Grid.RowProperty)].Height = ((object)expander == (object)exp) ? new GridLength(1.0, GridUnitType.Star) : GridLength.Auto;
                }
            }
            finally
            {
                _isHandling = false;
            }
        }
        #endregion
    }
}
