/*
 * Pairs a role identifier with one GoPay operation and its operation type.
 */
namespace QBPOSShell.CloudSync
{
    public class RolePermission
    {
        public string RoleId { get; set; }
        public GoPayOperation Operation { get; set; }
        public GoPayOperationType OperationType { get; set; }
    }
}
