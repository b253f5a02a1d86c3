namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// The tags of the engine's history reports shown over an entity (the customer lists and the sale read tag 2).
    /// </summary>
    public enum OverlayType
    {
        CustomerHistory = 2,
    }
}
