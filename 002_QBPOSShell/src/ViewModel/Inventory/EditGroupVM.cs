/*
 * Sets up the shared grass editing view model for groups, passing a fixed group path and naming
 * the entity "Group".
 */
using Autofac;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Inventory
{
    public class EditGroupVM : EditGrassVM
    {
        public EditGroupVM(IComponentContext context, POSService service)
            : base(context, "QBPOS\\Group", service, false)
        {
            EntityName = "Group";
        }
    }
}
