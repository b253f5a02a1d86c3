namespace Intuit.LORVIVIO.QBPOSInterop.ACL
{
    /// <summary>
    /// Security rights of the cloud area, checked through AccessControlList.Scl; the value is the
    /// right's number in "security/{n}", after those of SCLPatterns.
    /// </summary>
    public enum ControlSecurity
    {
        IP_CloudPilot = 2
    }
}
