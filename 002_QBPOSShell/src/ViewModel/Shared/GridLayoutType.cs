/*
 * Grid layout choice: List, DocItems or DocItemsFormer.
 */
namespace QBPOSShell.ViewModel.Shared
{    
    public enum GridLayoutType
    {
        List,
        DocItems,
        DocItemsFormer
    }
}
