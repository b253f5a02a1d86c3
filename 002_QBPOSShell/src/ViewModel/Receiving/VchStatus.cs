namespace QBPOSShell.ViewModel.Receiving
{
    /// <summary>A voucher's DataState: 0 saved, 1 held (the held-voucher list filters on DataState 1).</summary>
    public enum VchStatus
    {
        Open = 0,
        Pending = 1
    }
}
