namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// Marker of every add-on kind the host loads: access points, panels, scan and add-item handlers.
    /// </summary>
    public interface IAddon
    {
    }
}
