namespace Intuit.LORVIVIO.AddonContracts
{
    /// <summary>
    /// POS predefined commands. 
    /// </summary>
    public enum POSAccessPoint
    {
        /// <summary>
        /// Item addition plug-in
        /// </summary>
        WantToMenuItem,

        /// <summary>
        /// POS side button
        /// </summary>
        SideButton
    }
}
