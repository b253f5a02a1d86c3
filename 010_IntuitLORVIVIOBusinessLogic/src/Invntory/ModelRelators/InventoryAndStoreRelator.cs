/*
 * Folds consecutive inventory/store row pairs, which must arrive grouped by ItemSID, into one
 * Inventory per item carrying all its stores. MapIt returns each finished item only when the next
 * item starts.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.BusinessLogic.Model;

namespace Intuit.LORVIVIO.BusinessLogic.Invntory.ModelRelators
{
    public class InventoryAndStoreRelator
    {
        public Inventory current = null;

        public Inventory MapIt(Inventory inv, InventoryStore store)
        {
            // A null inventory flushes the last held item; current is not cleared.
            if (inv == null)
                return current;

            if (current != null && current.ItemSID == inv.ItemSID)
            {
                current.Stores.Add(store);
                return null;
            }
            else
            {
                //Switch Prev and Current Processing.  
                //If Invn Switched then take prev record for Processing
                Inventory prev = current;
                current = inv;
                current.Stores = new List<InventoryStore>() { store };
                return prev;
            }
        }
    }
}
