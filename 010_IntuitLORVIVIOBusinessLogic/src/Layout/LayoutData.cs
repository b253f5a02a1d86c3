/*
 * Reads quick-pick layout data for this workstation through the PetaPoco Database, binding each
 * "?" placeholder positionally. The two layout getters select the Layout text stored for this
 * computer's name and area, returning the first row or an empty string. The group and item getters
 * read active QuickPickGroup rows and the inventory rows joined to one group. All four getters use
 * the shared _db, which SetDBConnection can replace after construction, and log exceptions instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Layout
{
    public class LayoutData : ILayoutData
    {
        private string _getLayoutItemsSql = string.Empty;
        private string _layoutGroupsSql = string.Empty;
        private readonly string _computerName;
        /// <summary>
        /// Only groups with DataState 0 are read, newest CreationDate first.
        /// </summary>
        private const string _getGroupsSql = "SELECT * FROM QBPOS.QuickPickGroup where DataState=0 ORDER BY CreationDate DESC";

        /// <summary>
        /// Quantity, price and cost are cast to NUMERIC(18,2) so they come back with two decimals;
        /// the single "?" is matched against QuickPickGroup.SID, and only groups with DataState 0
        /// return rows.
        /// </summary>
        private const string _itemSql =
            @"select QBPOS.QuickPickItem.ItemPos, QBPOS.Inventory.ItemSID , CAST(QBPOS.Inventory.QtyStore1 AS NUMERIC(18,2)) AS QtyStore1,CAST(Price1 AS NUMERIC(18,2)) AS Price1,QBPOS.Inventory.Size,CAST(QBPOS.Inventory.Cost AS NUMERIC(18,2)) AS Cost,QBPOS.Inventory.Desc1,QBPOS.Inventory.DeptName,QBPOS.QuickPickGroup.DataState From QBPOS.Inventory JOIN QBPOS.QuickPickItem ON QBPOS.Inventory.ItemSID = QBPOS.QuickPickItem.ItemSID Join QBPOS.QuickPickGroup ON  QBPOS.QuickPickGroup.SID = QBPOS.QuickPickItem.SID where QBPOS.QuickPickGroup.SID=? and QBPOS.QuickPickGroup.DataState= 0";

        private Database _db;
        private readonly ZenvoVel.Logging.Logger _logger;

        public LayoutData(Database db)
        {
            // The name is read once here, so every later layout query uses the computer name as it
            // was at construction.
            _computerName = Environment.GetEnvironmentVariable("COMPUTERNAME").ToString();
            // Area 'QP' holds saved item positions; area 'QPTags' below holds group layout; both
            // are filtered by _computerName.
            _getLayoutItemsSql = "select Layout from WorkstationLayout where Area='QP' and ComputerName = ?";
            _layoutGroupsSql = "select Layout from WorkstationLayout where Area='QPTags' and ComputerName = ?";
            _db = db;
            _logger = new ZenvoVel.Logging.Logger(GetType());
            _logger.Debug("LayOutData: db object set by the construtor.");
        }

        public void SetDBConnection(Database db)
        {
            // Replaces the connection for all later queries; the queries themselves are unchanged.
            _db = db;
            _logger.Debug("LayOutData: db object set by SetDBConnection.");
        }

        /// <summary>
        /// Get All Layout Groups
        /// </summary>
        public string GetLayoutGroups()
        {
            try
            {
                if (_db != null)
                {
                    var items = _db.Query<string>(_layoutGroupsSql, _computerName);
                    if (items != null && items.Any())
                    {
                        // The query has no ORDER BY, so if several rows match, whichever the
                        // database returns first wins.
                        return items.FirstOrDefault();
                    }
                }
                else
                {
                    _logger.Debug("GetLayoutGroups : db is null returning empty string.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("GetLayoutGroups Error : " + ex.Message);
            }
            // Reached when _db is null, no row matches, or the query threw.
            return string.Empty;
        }

        public IList<PickUpGroupItem> GetAllQuickPickItems(long itemSid)
        {
            try
            {
                if (_db != null)
                {
                    // itemSid is bound to QuickPickGroup.SID in _itemSql, so this returns the
                    // items of that group.
                    List<PickUpGroupItem> items = _db.Query<PickUpGroupItem>(_itemSql, itemSid).ToList();
                    // An empty result becomes null, so callers get null alike for no rows, a null
                    // _db, or an error.
                    return items.Any() ? items : null;
                }
                _logger.Debug("GetAllQucikPickItems : db is null returning empty string.");
            }
            catch (Exception ex)
            {
                _logger.Error("Layout Groups Error : " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get all groups from the quickpickgroup
        /// </summary>
        public IList<QuickPickGroup> GetAllGroups()
        {
            try
            {
                if (_db != null)
                {
                    List<QuickPickGroup> items = _db.Query<QuickPickGroup>(_getGroupsSql).ToList();
                    // Unlike GetAllQuickPickItems, an empty list is returned as is; null means
                    // only a null _db or an error.
                    return items;
                }
                _logger.Debug("GetAllGroups : db is null returning empty string.");
            }
            catch (Exception ex)
            {
                _logger.Error("GetAllGroups Error : " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// get Postions that this client has save.
        /// </summary>
        public string GetLayoutItems()
        {
            try
            {
                if (_db != null)
                {
                    var items = _db.Query<string>(_getLayoutItemsSql, _computerName);
                    if (items != null && items.Any())
                    {
                        // Returns the saved 'QP' layout text for this computer; an empty string
                        // means none was found.
                        return items.FirstOrDefault();
                    }
                }
                else
                {
                    _logger.Debug("GetLayoutItems : db is null returning empty string.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("GetLayoutItems Error : " + ex.Message);
            }
            return string.Empty;
        }
    }
}
