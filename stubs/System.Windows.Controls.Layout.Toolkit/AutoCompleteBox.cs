// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit): the code
// names the type only as the owner of a dependency property.
namespace System.Windows.Controls
{
    public class AutoCompleteBox : Control
    {
    }
}
