/*
 * Mode for editing a customer: normal, discount or shipping.
 */
namespace QBPOSShell.ViewModel.Customers
{
    public enum CustomerEditMode
    {
        Normal, Discount, Shipping
    };
}
