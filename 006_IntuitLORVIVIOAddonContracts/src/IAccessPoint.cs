namespace Intuit.LORVIVIO.AddonContracts
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Access Point is POS Area&lt;-&gt;Button association.
    /// </summary>
    public interface IAccessPoint : IAddon, IDisposable, ICommand
    {
        /// <summary>
        /// UI element caption. "Login", "Start Shift", "Close Shift"
        /// </summary>
        string Caption { get; }
    }

    /// <summary>
    /// This is the MEF metadata view for AccessPointMetadata. Renaming AccessPoint or Area on only
    /// one side breaks matching of imported access points.
    /// </summary>
    public interface IAccessPointMetadata
    {
        /// <summary>
        /// Predefined set of COMMANDS. Represents controls placement on POS.
        /// </summary>
        POSAccessPoint AccessPoint { get; }

        /// <summary>
        /// POS part: Receipt, Voucher, Customer
        /// </summary>
        POSArea Area { get; }
    }
}
