/*
 * Checks the yes or no answers of GPSynchronizer.HasGoPaymentAccess when no role permissions are
 * configured. Each call passes three things: a role string made of a fixed prefix and a short role
 * name, an operation, and a get or a put. The synchronizer is built with all four constructor
 * arguments null, so the access check must not need any of them.
 */
using QBPOSShell.CloudSync;
using Xunit;

namespace UnitTests.Shell.CloudSync
{
    /// <summary>
    /// The built-in role permissions of the cloud store (no GoPaymentRolePermissions in the
    /// configuration).
    /// </summary>
    public class RolePermissionTests
    {
        /// <summary>
        /// The prefix every role string starts with; each test appends a short role name to it.
        /// </summary>
        const string Role = "Intuit.ims.gopayment.GoPayment_Core.";
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so each test gets its own
        /// synchronizer.
        /// </summary>
        readonly GPSynchronizer _sync = new GPSynchronizer(null, null, null, null);

        [Fact]
        public void AdminsAndManagersPutDepartmentsItemsAndImages()
        {
            Assert.True(_sync.HasGoPaymentAccess(Role + "admin", GoPayOperation.Inventory, GoPayOperationType.Put));
            Assert.True(_sync.HasGoPaymentAccess(Role + "manager", GoPayOperation.Departments, GoPayOperationType.Put));
            // Admins and managers may put, but an assistant manager may not. Receipts cannot be
            // put even by an admin.
            Assert.False(_sync.HasGoPaymentAccess(Role + "assistmanager", GoPayOperation.Images, GoPayOperationType.Put));
            Assert.False(_sync.HasGoPaymentAccess(Role + "admin", GoPayOperation.Receipts, GoPayOperationType.Put));
        }

        [Fact]
        public void EveryRoleGetsReceipts()
        {
            foreach (var role in new[] { "admin", "manager", "assistmanager", "associate" })
                Assert.True(_sync.HasGoPaymentAccess(Role + role, GoPayOperation.Receipts, GoPayOperationType.Get));
        }

        [Fact]
        public void RolesMatchIgnoringCaseAndAnEmptyRoleMayDoAll()
        {
            // The upper-cased prefix and role still match, so roles compare without regard to
            // case. A string without the prefix is refused, while an empty role passes even a
            // receipt put.
            Assert.True(_sync.HasGoPaymentAccess(Role.ToUpper() + "ASSOCIATE", GoPayOperation.Images, GoPayOperationType.Get));
            Assert.False(_sync.HasGoPaymentAccess("other", GoPayOperation.Images, GoPayOperationType.Get));
            Assert.True(_sync.HasGoPaymentAccess("", GoPayOperation.Receipts, GoPayOperationType.Put));
        }
    }
}
