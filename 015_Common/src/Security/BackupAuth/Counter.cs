namespace Intuit.LORVIVIO.Common.Security.BackupAuth
{
    /// <summary>
    /// One entry of the workstation's PreMFACounters list, serialized with XmlSerializer. Nothing
    /// in the tree reads or writes its contents.
    /// </summary>
    public class Counter
    {
    }
}
