/*
 * Counts and lists receipts without changing them. One query counts ship-to rows that have a
 * carrier set. The other finds receipts with DataState 2, tender type 3, 5 or 9 and no mobile
 * flag, and either lists them with customer and EFT details or counts them.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Receipt
{
    using System.Collections.Generic;
    using System.Linq;
    using Intuit.LORVIVIO.BusinessLogic.PetaPoco;
    using Model;
    public class ReceiptBusinessLogic : IReceiptBusinessLogic
    {
        private Database _db;
        private const string ShippedReceipts = "SELECT count(*) FROM RECEIPTSHIPTO {0}";
        /// <summary>
        /// Each EftRecord row of a receipt yields its own result row. Receipts with no customer or
        /// no EFT record still appear, with nulls in those columns, newest SID first.
        /// </summary>
        private const string OrphanReceiptQuery = "Select R.SID,R.ReceiptNum,R.Store,R.Workstation,R.TenderType,R.Cashier,R.Total,Convert(varchar(10),R.ReceiptDate,110) as RecptDate,Convert(varchar(10),R.ReceiptTime,108) as RecptTime,R.TAXAMOUNT, C.FNAME + ' ' + C.LNAME AS CUSTOMERNAME,E.EftCardNumber,E.EftCrdType,E.EftStatus,E.EftSID,E.EftAuth,E.EftMisc,E.EftAmount from Receipt R  LEFT JOIN CUSTOMER C ON C.SID = R.BILLTOSID "+
                                             " LEFT JOIN EftRecord E on E.ReceiptSID = R.SID  WHERE R.DATASTATE=2 and (R.TenderType=3 or R.TenderType=5 or R.TenderType=9) and R.IsMobile = 0 order by R.SID desc";
        /// <summary>
        /// Uses the same filter as the list query, so it matches GetOrphanReceipts().Count. The join
        /// also counts each EftRecord separately.
        /// </summary>
        private const string OrphanReceiptQueryCnt = "Select count(*)  from  Receipt R Left join EftRecord E on E.ReceiptSID = R.SID WHERE R.DATASTATE=2 and (R.TenderType=3 or R.TenderType=5 or R.TenderType=9) and R.IsMobile = 0";

        public ReceiptBusinessLogic(Database db)
        {
            _db = db;
        }

        public void SetDBConnection(Database db)
        {
            _db = db;
        }
        
        /// <summary>
        /// Counts RECEIPTSHIPTO rows whose ShipCarrier is above 0, with the int placed in the SQL
        /// unquoted.
        /// </summary>
        public int GetShippingMgrUsage()
        {
            var whereclause =
                new SqlWhereClause().AddWhereField("ShipCarrier", ">", 0);

            return _db.ExecuteScalar<int>(string.Format(ShippedReceipts, whereclause));
        }

        public List<OrphanReceipt> GetOrphanReceipts()
        {
            List<OrphanReceipt> orphan = _db.Query<OrphanReceipt>(OrphanReceiptQuery).ToList();

            return orphan;
        }

        public int GetOrphanReceiptsCount()
        {
            // FirstOrDefault yields 0 if the query returns no row.
            int count = _db.Query<int>(OrphanReceiptQueryCnt).FirstOrDefault();
            return count;
        }
        
    }
}
