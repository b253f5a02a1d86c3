/*
 * Holds command names as compile-time strings, each equal to its constant's name without the
 * "Command" suffix, e.g. NewCustomerCommand is "NewCustomer".
 */
namespace QBPOSShell.Utils
{
  /// <summary>
  /// Because these are const, their values are copied into every referencing assembly at compile
  /// time, so changing one requires rebuilding the code that uses it.
  /// </summary>
  public class QBPOSFeatureCommandConstant
  {
    public const string NewCustomerCommand = "NewCustomer";
    public const string NewItemCommand = "NewItem";
    public const string LogOutCommand = "LogOut";
    public const string TakeReturnItemCommand = "TakeReturnItem";
    public const string ReturnItemsCommand = "ReturnItems"; 
    public const string ReceiptListCommand = "ReceiptList";
    public const string InventoryListCommand = "InventoryList";
    public const string CustomerListCommand = "CustomerList";
    public const string HeldReceiptListCommand = "HeldReceiptList";
    public const string AddonsCommand = "Addons";
    public const string VoucherListCommand = "VoucherList";
    public const string HeldVoucherListCommand = "HeldVoucherList";
    public const string NewReturnVoucherCommand = "NewReturnVoucher";
    public const string MASServiceCommand = "MASService";
    public const string QuickFindSelectedCommand = "QuickFindSelected";
    public const string ShowModalReportCommand = "ShowModalReport";
    public const string VendorListCommand = "VendorList";
    public const string NewDepartmentCommand = "NewDepartment";
    public const string NewVendorCommand = "NewVendor";
    public const string DepartmentListCommand = "DepartmentList";

  }
}
