namespace Intuit.LORVIVIO.QBPOSInterop.ACL
{
    /// <summary>
    /// Named indexes into the security control list (AccessControlList.Scl). Departments are
    /// created, edited and deleted under the inventory rights that the item list checks (42-44).
    /// </summary>
    public static class ScopeItem
    {
        public const int CreateDepartment = 42;
        public const int EditDepartment = 43;
        public const int DeleteDepartment = 44;
    }
}

namespace Intuit.LORVIVIO.QBPOSInterop.ACL
{
    /// <summary>Named indexes into the security control list: customizing document item columns is right 100, as the former receipt checks it.</summary>
    public static class AclSclFields
    {
        public const int ItemCustomization = 100;
    }
}

namespace Intuit.LORVIVIO.QBPOSInterop.ACL
{
    /// <summary>Named indexes into the security control list: editing a detail pane's layout is the layout customizing right.</summary>
    public static class SCFuncs
    {
        public const int kUIeditlayout = AclSclFields.ItemCustomization;
    }
}
