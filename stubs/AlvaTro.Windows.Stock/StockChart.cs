// Stand-in for the stock chart control of the AlvaTro charting library, a renderer compiled into
// 001's AlvaTro.Windows.Stock: it draws no chart and has none of the optional parts (scroller,
// data set selector, period selector) that the shell shows when they exist.
using System.Windows;
using System.Windows.Controls;

namespace AlvaTro.Windows.Stock
{
    public class StockChart : Control
    {
        public UIElement Scroller { get; set; }

        public UIElement DataSetSelector { get; set; }

        public UIElement PeriodSelector { get; set; }
    }
}
