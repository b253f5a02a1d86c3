using System.Collections.Generic;

using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.BusinessLogic.PetaPoco;

namespace Intuit.LORVIVIO.BusinessLogic.Layout
{
    /// <summary>
    /// Contract for the quick-pick layout. Groups and items come back as delimited strings that
    /// callers split themselves.
    /// </summary>
    public interface ILayoutData
    {
        /// <summary>
        /// GetAllGroups
        /// </summary>
        /// <returns></returns>
        IList<QuickPickGroup> GetAllGroups();
        /// <summary>
        /// GetAllQuickPickItems
        /// </summary>
        /// <param name="sid"></param>
        /// <returns></returns>
        IList<PickUpGroupItem> GetAllQuickPickItems(long sid);
        /// <summary>
        /// GetLayoutGroups method will create the string in below format
        /// groupRowId,groupColId,groupNum,groupRowSpan,groupColSpan^
        /// returns the groups as in the above mentioned format
        /// </summary>
        /// <returns></returns>
        string GetLayoutGroups();
        /// <summary>
        /// GetLayoutItems method will create a string in below format
        /// gSid':'rowId,colId,itemSid_itemSid_itemSid|gSid':'rowId,colId,itemSid_itemSid_itemSid^
        /// </summary>
        /// <returns></returns>
        string GetLayoutItems();

        /// <summary>
        /// SetDBConnection
        /// </summary>
        /// <param name="db"></param>
        void SetDBConnection(Database db);
    }
}
