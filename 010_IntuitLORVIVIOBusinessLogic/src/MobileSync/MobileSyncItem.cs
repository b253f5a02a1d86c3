/*
 * Row shape for inventory sent to mobile sync, filled by column name from the Inventory sync
 * query. Its nullable members take database nulls.
 */
using System;

namespace Intuit.LORVIVIO.BusinessLogic.MobileSync
{
   public   class MobileSyncItem
    {
       public long ItemSID { get; set; }
       public long SID { get; set; }
       public Nullable<int> ItemNO { get; set; }
       public Nullable<int> DataState { get; set; }
       public Nullable<int> QBItemType { get; set; }
       public Nullable<int> TaxCode { get; set; }       
       public string Comments { get; set; }
       public string Desc1 { get; set; }
       public string Desc2 { get; set; }
       public string Attr { get; set; }
       public string Size { get; set; }
       public Nullable<decimal> Price1 { get; set; }
       public Nullable<decimal> Price2 { get; set; }
       public Nullable<decimal> Price3 { get; set; }
       public Nullable<decimal> Price4 { get; set; }
       public Nullable<decimal> Price5 { get; set; }
       public Nullable<byte> IsMobile { get; set; }
       public Nullable<long> MobileId { get; set; }
       /// <summary>
       /// Holds the department's MobileId, which the sync query selects under this alias.
       /// </summary>
       public Nullable<long> Id { get; set; }
       public Nullable<DateTime> LastUpdateMobile { get; set; }
       public Nullable<int> MobileSyncToken { get; set; }
       public Nullable<int> DepartmentRef { get; set; }
    }
}
