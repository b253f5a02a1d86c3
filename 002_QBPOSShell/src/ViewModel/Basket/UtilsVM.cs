/*
 * Holds the contents of a basket of inventory items and the view models that edit it. BasketData
 * keeps a list of BasketItem entries, each with an item SID, a quantity, and a price or cost read
 * from the item's service record, and it computes totals and a command string from them. Setting
 * an item's Qty or Money sends a BasketChangeMessage marked as a modification, while Clear and
 * RemoveItem send one marked otherwise. BasketEditVM listens only to the latter and resets its
 * list binding. ProcessSecurity re-reads each item's money to decide which amounts are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.Common;
using QBPOSShell.Utils;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows;
using QBPOSShell.Presentation;
using System.Reactive.Linq;

namespace QBPOSShell.ViewModel.Basket
{
   public class BasketItem
   {
      public BasketItem()
      {
         // Set once, at creation; TimeStamps and LastTimeStamp read it.
         TimeStamp = DateTime.Now;
      }

      public long ItemSID { get; set; }

      private double _qty;
      public double Qty
      {
         get { return _qty; }
         set 
         { 
            _qty = value;
            Messenger.SendMessage(new BasketChangeMessage(true));
         }
      }

      public ServiceData Data { get; set; }
      public DateTime TimeStamp { get; private set; }

      private double? _money;
      public double? Money 
      {
         // While the money is hidden the getter yields null, which makes Total return null and
         // leaves the amount blank in CommandString; the stored value is kept.
         get { return IsMoneyHidden ? null : _money; }
         set 
         { 
            _money = value;
            Messenger.SendMessage(new BasketChangeMessage(true));
         }
      }

      public bool IsMoneyHidden { get; set; }
   }
   
   public class BasketData
   {
      private readonly List<BasketItem> _items = new List<BasketItem>();
      private readonly ServiceDataCache _cache;
      private readonly POSService _service;

      public readonly BasketTargetMessage Message;
      public BasketTarget Target { get { return Message.Target; } }
      public long RefSID { get { return Message.RefSID; } }

      public BasketData(BasketTargetMessage message, ServiceDataCache cache,
         POSService service)
      {
         Message = message;
         _cache = cache;
         _service = service;
      }

      public ObservableWrapper ObservableItems()
      {
         return new ObservableWrapper(_items);
      }

      public void AddItem(long sid)
      {
         // A fresh service record is read on every call, even when the SID is already present. It
         // supplies the money of a new entry, while the entry's Data comes from the cache; a SID
         // already in the basket only has its quantity raised by one.
         BasketItem foundItem = _items.FirstOrDefault(x => x.ItemSID == sid);

         ServiceData newData = new ServiceData(sid, _service.GetInventorySchema(),
            _service);
         ServiceHelper.ReadServiceData(_service, newData);
         if (foundItem == null)
         {
            BasketItem newItem = new BasketItem()
            {
               ItemSID = sid,
               Qty = 1,
               Money = GetMoney(newData),
               Data = _cache.GetSync(sid),
            };

            _items.Add(newItem);
            // Raised after the add so that bindings on the cached record's IsAccented re-read it.
            newItem.Data.RaisePropertyChanged("IsAccented");
         }
         else
         {
            foundItem.Qty += 1;
         }
      }

      private double? GetMoney(ServiceDataScope data)
      {
         // Cost baskets use the vendor-aware order cost, with Context as the vendor name; price
         // baskets read the field named by Context directly.
         if (Message.IsCost)
            return GetOrderCost(data, Message.Context);
         else
            return (double)data.GetFieldValue(Message.Context);
      }

      private static double? GetOrderCost(ServiceDataScope data, string vendor)
      {
         string vendorIndex = "";

         // Vendor names 2 to 5 are searched, and the first match supplies a suffix: a match on
         // VendorName3 reads OrdCost3, while no match or no vendor reads OrdCost.
         if (!string.IsNullOrEmpty(vendor))
            for (int i = 2; i <= 5; i++)
         {
            string name = (string)data.GetFieldValue("VendorName" + i);
            if (name == vendor)
            {
               vendorIndex = i.ToString();
               break;
            }
         }

         double? cost = (double?)data.GetFieldValue("OrdCost" + vendorIndex);
         // A null order cost is returned as it is. A zero cost falls back to Cost times the unit
         // count of the order-by unit of measure: with Cost 2.5 and OrderByUOM equal to UOM2,
         // whose NUnits2 is 12, the result is 30. With no matching unit the multiplier stays 1.
         if (cost == 0)
         {
            double uomMoney = 1.0;
            string orderByUom = (string)data.GetFieldValue("OrderByUOM");
            if (!string.IsNullOrEmpty(orderByUom))
            {
               for (int i = 1; i <= 3; i++)
               {
                  string name = (string)data.GetFieldValue("UOM" + i);
                  if (name == orderByUom)
                  {
                     uomMoney = (double)data.GetFieldValue("NUnits" + i);
                     break;
                  }
               }
            }

            double? regCost = (double?)data.GetFieldValue("Cost");
            cost = regCost * uomMoney;
         }

         return cost;
      }

      public double? Total()
      {
         // Any item whose Money reads null, whether hidden or unset, makes the whole total null.
         // Otherwise the total is the sum of Money times Qty, so 3 x 2 plus 1.5 x 4 gives 12.
         double? ret = 0;
         foreach (BasketItem x in _items)
         {
            if (x.Money == null)
               return null;
            ret += x.Money * x.Qty;
         }
         return ret;
      }

      public int Count()
      {
         return _items.Count();
      }

      public double Qty()
      {
         return _items.Sum(x => x.Qty);
      }

      internal IEnumerable<DateTime> TimeStamps()
      {
         return from x in _items select x.TimeStamp;
      }

      /// <summary>
      /// Enumerable.Max throws InvalidOperationException on an empty basket, so callers need at
      /// least one item.
      /// </summary>
      public DateTime LastTimeStamp()
      {
         return _items.Max(x => x.TimeStamp);
      }

      public string CommandString
      {
         get
         {
            // Each item appends SID:Qty/Money and a comma, as in 17:2/3.5, and an empty basket
            // gives an empty string. A null Money leaves nothing between the slash and the comma.
            string ret = _items.Aggregate("", (agg, x) =>
               agg + x.ItemSID + ':' + x.Qty + '/' + x.Money + ',');
            return ret;
         }
      }

      public void Clear()
      {
         // The records are captured before clearing so that each can still be notified once the
         // items are gone.
         List<ServiceData> affected = _items.Select(x => x.Data).ToList();
         _items.Clear();
         affected.ForEach(x => x.RaisePropertyChanged("IsAccented"));

         Messenger.SendMessage(new BasketChangeMessage(false));
      }

      public void RemoveItem(BasketItem item)
      {
         _items.Remove(item);
         item.Data.RaisePropertyChanged("IsAccented");

         Messenger.SendMessage(new BasketChangeMessage(false));
      }

      public bool ContainsItem(long? id)
      {
         return _items.Find(x => x.ItemSID == id) != null;
      }

      public void UpdateSID(long newSID)
      {
         Message.RefSID = newSID;
      }

      public void ProcessSecurity()
      {
         // Each item's money is re-read, and a null result hides it. Otherwise the item is
         // unhidden first, so that the Money getter returns the stored value rather than null, and
         // a missing stored value is filled from the fresh read.
         _items.ForEach(x =>
         {
            ServiceData newData = new ServiceData(x.ItemSID,
               _service.GetInventorySchema(), _service);
            ServiceHelper.ReadServiceData(_service, newData);
            double? cost = GetMoney(newData);

            if (cost == null)
            {
               x.IsMoneyHidden = true; 
            }
            else
            {
               if (x.IsMoneyHidden)
                  x.IsMoneyHidden = false;
               if (x.Money == null)
                  x.Money = cost;
            }
         });
      }

      public void UnhideMoney()
      {
         _items.ForEach(x => x.IsMoneyHidden = false);
      }
   }

   public class BasketEditVM : RegionViewModel
   {
      public ObservableWrapper List { get; private set; }
      private readonly BasketData _data;

      private readonly AccessControlList _acl;
      public BasketEditVM(BasketData data, POSService service,
         AccessControlList acl)
      {
         _data = data;
         _acl = acl;
         Headers = new Headers(service.GetInventorySchema().Root);
         List = data.ObservableItems();

         // The subscription is registered with this view model's disposer. Only non-modify
         // messages, from Clear and RemoveItem, trigger a Reset, so the bound list re-reads every
         // row.
         ObservableHelper.AddToDisposer(
            Messenger.WhenMessage<BasketChangeMessage>()
            .Where(x => !x.IsModify)
            .Subscribe(x =>
         {
            NotifyBasketChange();
         }), this);
      }

      private void NotifyBasketChange()
      {
         List.RaiseCollectionChanged(
            new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
            System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
      }

      public BasketItem SelectedItem
      {
         get;
         set;
      }

      public BasketData Data
      {
         get { return _data; }
      }

      public Headers Headers { get; private set; }

      public string MoneyTitle
      {
         get { return _data.Message.IsCost ? "Doc. Cost" : "Doc. Price"; }
      }

      public bool IsMoneyReadOnly 
      {
         get 
         {
            // Editing is allowed only when the Scl entry for the basket kind is set: entry 70 for
            // cost baskets and 31 for price baskets.
            return _data.Message.IsCost ? !_acl.Scl[70] : !_acl.Scl[31];
         } 
      }

      public bool IsMoneyVisible
      {
         // Price baskets always show money; cost baskets show it only when Scl entry 46 is set.
         get { return !_data.Message.IsCost || _acl.Scl[46] ; }
      }

      public void RemoveSelected()
      {
         _data.RemoveItem(SelectedItem);
      }

      public delegate BasketEditVM Factory(BasketData data);
   }

   public class Headers
   {
      private readonly ServiceScope _scope;
      public Headers(ServiceScope scope)
      {
         _scope = scope;
      }

      /// <summary>
      /// Looks up a field of the inventory schema root by name and returns its caption.
      /// </summary>
      public string this[string index] { get { return _scope[index].Caption; } }
   }
}
