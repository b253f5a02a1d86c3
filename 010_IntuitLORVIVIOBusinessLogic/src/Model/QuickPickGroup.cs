namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    /// <summary>
    /// Row shape for quick-pick button groups.
    /// </summary>
    public class QuickPickGroup
    {
        public long SID { get; set; }
    }
}
