// Stand-in for the pie chart control of the AlvaTro charting library (assembly AlvaTro.Windows), a
// renderer: the shell only places it; it draws nothing.
using System.Windows.Controls;

namespace AlvaTro.Windows
{
    public class PieChart : Control
    {
    }
}
