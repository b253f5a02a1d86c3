namespace Intuit.LORVIVIO.QBPOSInterop.ACL
{
    /// <summary>
    /// Security rights of the home page, checked through AccessControlList.Scl; the value is the
    /// right's number in "security/{n}", after those of ControlSecurity.
    /// </summary>
    public enum SCLevel
    {
        WidgetNavigatorV2 = 3
    }
}
