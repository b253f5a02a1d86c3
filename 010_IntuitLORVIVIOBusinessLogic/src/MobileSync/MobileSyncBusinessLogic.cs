/*
 * Reads the departments and inventory rows flagged for mobile sync (MobileSyncStatus 1), and
 * single values from a key-value table, through a PetaPoco Database that SetDBConnection may
 * replace. The inventory query left-joins Department, so each item carries its department's
 * MobileId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.MobileSync
{
    class MobileSyncBusinessLogic : IMobileSyncBusinessLogic
    {
        private Database _db;

        public MobileSyncBusinessLogic(Database db)
        {
            _db = db;
        }

        private const string ValueSql = "SELECT Value FROM KEYVALUESTORAGE WHERE EntryKey=?";
      
        private const string DepartmentMobileSyncSQL = "SELECT DataState, SID, LastUpdateMobile, DeptName, DeptCode, MobileId, MobileSyncToken FROM Department WHERE MobileSyncStatus = 1";

        /// <summary>
        /// dept.MobileId is aliased as Id so it fills MobileSyncItem.Id; items without a matching
        /// department get null there.
        /// </summary>
        private const string InventoryMobileSyncSQL = "SELECT inv.DataState, inv.ItemSID, inv.LastUpdateMobile, inv.Desc1, inv.Desc2, inv.Attr, inv.Size, inv.QBItemType, inv.IsMobile, inv.MobileId, " +
                                                        "inv.MobileSyncToken, inv.ItemNo, inv.Comments, inv.Price1, inv.Price2, inv.Price3, inv.Price4, inv.Price5, dept.MobileId as Id ,inv.TaxCode" +
                                                        " FROM Inventory as inv LEFT JOIN Department as dept ON inv.DeptSID = dept.SID WHERE inv.MobileSyncStatus = 1";

        public void SetDBConnection(Database db)
        {
            _db = db;
        }

        /// <summary>
        /// Returns the stored value only when exactly one row has the key; no match or several
        /// matches give null. Throws when no connection is set.
        /// </summary>
        public string GetValueFromKey(string Key)
        {
            string Value = null;

            if (_db == null)
            {
                throw new Exception("Database connetion is NULL...can't query for key:" + Key);
            }

            List<KeyValueStorage> KeyValueStorages = _db.Query<KeyValueStorage>(ValueSql, Key).ToList();
            if (KeyValueStorages.Count == 1)
            {
                Value = _db.Query<KeyValueStorage>(ValueSql, Key).ToList()[0].Value;
            }
            return Value;
        }

        public List<Department> GetDepartmentsForMobileSync()
        {
            List<Department> modelDepts = _db.Query<Department>(DepartmentMobileSyncSQL).ToList();
            return modelDepts;
        }

        public List<MobileSyncItem> GetInventoryForMobileSync()
        {
            List<MobileSyncItem> modelInvent = _db.Query<MobileSyncItem>(InventoryMobileSyncSQL).ToList();
            return modelInvent;
        }
    }
}
