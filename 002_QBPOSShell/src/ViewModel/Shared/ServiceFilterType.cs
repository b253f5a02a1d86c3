/*
 * Kinds of service filter entry, including two actions and a separator.
 */
namespace QBPOSShell.ViewModel.Shared
{
    public enum ServiceFilterType
    {
        Preset,
        Custom,
        ActionCreateFilter,
        ActionManageFilters,
        SeachByKeywords,
        Separator
    }
}
