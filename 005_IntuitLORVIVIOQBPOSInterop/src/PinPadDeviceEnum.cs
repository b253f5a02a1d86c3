namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// None is 0, so Ingenico entries follow as 1 to 4 and Telium as 5 and 6.
    /// </summary>
    public enum PinPadDeviceEnum
    {
        None = 0,

        // Ingenico
        Ingenico3010,
        Ingenico2100,
        Ingenico3070,
        Ingenico6580,

        // telium
        TeliumBELRANIX300,
        TeliumLane5000,

        // The names the shell's callers use for the two Telium pads.
        BELRANIXPinPad = TeliumBELRANIX300,
        Lane5000PinPad = TeliumLane5000,
        Lane5000 = TeliumLane5000,
        Lane_5000 = TeliumLane5000

    }
}
