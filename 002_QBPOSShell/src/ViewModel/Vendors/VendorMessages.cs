namespace QBPOSShell.ViewModel.Vendors
{
    /// <summary>The business picked in the vendor name box (a Merchant), or null when the text no longer matches it.</summary>
    public class ComboboxSelectedItem
    {
        public object SelectedItem { get; set; }
    }

    /// <summary>The vendor name box was cleared: the suggested fields go too.</summary>
    public class ClearComboboxSelectedItem
    {
    }

    /// <summary>New business suggestions are bound to the vendor name box.</summary>
    public class ComboboxDataBinded
    {
    }

    /// <summary>Opens or closes the vendor name box's suggestion list.</summary>
    public class OpenDropDownInVendorComboBox
    {
        public OpenDropDownInVendorComboBox(bool isDropdownOpen) { IsDropdownOpen = isDropdownOpen; }
        public bool IsDropdownOpen { get; private set; }
    }
}
