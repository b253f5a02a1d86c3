namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    using System;
    /// <summary>
    /// Row shape for quick-pick button groups.
    /// </summary>
    public class QuickPickGroup
    {
        public long SID { get; set; }
        public Nullable<int> DataState { get; set; }
        public Nullable<System.DateTime> CreationDate { get; set; }
    }
}
