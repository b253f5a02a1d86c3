using QBPOSShell.ViewModel;

namespace QBPOSShell.View.HomePage.Navigator
{
    /// <summary>
    /// The navigator's employee area: the clock-in count and commands it shows are the navigator's own.
    /// </summary>
    public class EmployeeNavigatorVM
    {
        public EmployeeNavigatorVM(NavigatorVM navigator)
        {
        }
    }
}
