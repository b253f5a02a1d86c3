/*
 * Plain data holder for one filter choice: criteria text, caption, filter type and a default flag.
 */
namespace QBPOSShell.ViewModel.Shared
{
    public class ServiceFilter
    {
        public string Criteria { get; set; }

        public string Caption { get; set; }

        public ServiceFilterType FilterType { get; set; }

        public bool IsDefault { get; set; }
    }
}
