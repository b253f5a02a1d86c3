namespace QBPOSShell.ViewModel
{
    /// <summary>The vendor list's security rights (the numbers VendorsVM checks).</summary>
    public enum VendorListId { Add = 57 }
}
