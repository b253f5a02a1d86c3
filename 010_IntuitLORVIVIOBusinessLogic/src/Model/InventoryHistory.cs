/*
 * Holds one inventory history row. The query mapper fills properties by column name, so each
 * property name must match its column. The Nullable properties are the ones that can take NULL
 * column values.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
    using System;
    public class InventoryHistory
    {
        public string HistoryType { get; set; }
        
        public int rownum { get; set; }
        
        public long HistorySID { get; set; }
        
        public long ItemSID { get; set; }
        
        public long DocSID { get; set; }
        
        public int Store { get; set; }
        
        public Nullable<int> DocNumber { get; set; }
        
        public Nullable<int> DocType { get; set; }
        
        public Nullable<int> DocTxnStatus { get; set; }
        
        public Nullable<byte> Purged { get; set; }
        
        public string DocDetails { get; set; }
        
        public Nullable<decimal> QtyNew { get; set; }
        
        public Nullable<decimal> QtyDiff { get; set; }
        
        public Nullable<decimal> CostNew { get; set; }
        
        public Nullable<decimal> CostDiff { get; set; }
        
        public Nullable<decimal> ExtPrice { get; set; }
        
        public Nullable<System.DateTime> DocDate { get; set; }
    }
}
