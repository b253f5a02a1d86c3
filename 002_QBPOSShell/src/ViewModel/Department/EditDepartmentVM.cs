/*
 * Editor view model for a single department. It is built on EntityVM with the department schema
 * and a DepartmentServiceData, and it exposes the ACL, a field control list over the entity data,
 * and the DI container.
 */
namespace QBPOSShell.ViewModel.Department
{
    using System.Windows;

    using Autofac;

    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.QBPOSInterop;
    using Intuit.LORVIVIO.QBPOSInterop.ACL;

    public class EditDepartmentVM : EntityVM
    {
        readonly IComponentContext _context;
        public AccessControlList Acl { get; private set; }
        public FieldControlList FCL { get; private set; }

        /// <summary>
        /// Provides access to services used by the parent container.
        /// </summary> 
        public IComponentContext Factory { get { return this._context; } }
        /// <summary>
        /// FCL is created after the base has built Data from DepartmentServiceData, which resolves
        /// its own AccessControlList and Preferences.
        /// </summary>
        public EditDepartmentVM(POSService service, IComponentContext context)
            : base(service, @"QBPOS\Department", new DepartmentServiceData(context.Resolve<AccessControlList>(), SchemaHelper.GetDepartmentSchema(service), service, context.Resolve<Preferences>()))
        {
            EntityName = "Department";
            _context = context;
            Acl = context.Resolve<AccessControlList>();
            FCL = new FieldControlList(Data);
        }
    }
}
