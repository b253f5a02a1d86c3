namespace Intuit.LORVIVIO.AddonContracts
{
    using System;

    /// <summary>
    /// UI for AccessPoint registration.
    /// </summary>
    public interface IPanel : IAddon, IDisposable
    {
        /// <summary>
        /// UI element caption.
        /// </summary>
        string Caption { get; }
    }
}
