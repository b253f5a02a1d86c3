/*
 * Exposes a document's item list to add-ons by turning each add, delete or selection request into
 * either a text command for the POS service's REPL session or a change on the shared DocItemsVM.
 * Every add method ends in one "additem" command, and the service's reply stream is converted to
 * IPOSAsyncResult. Items and SelectedItem wrap raw service data in new DocumentItemAddonAdapter
 * objects on every read. The SelectedItem setter and DeleteItem find the view-model row by
 * matching that wrapped data by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using Intuit.LORVIVIO.AddonContracts;
using Intuit.LORVIVIO.AddonContracts.Host;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.Addons;

namespace QBPOSShell.ViewModel
{
  public class DocumentAddonAdapter<T> :
    EntitySvcAddonAdapter, IPOSDocumentItems where T : DocItemVM
  {
    DocItemsVM<T> _items;

    public DocumentAddonAdapter(
      ServiceData serviceData, POSService service, string replState, 
      DocItemsVM<T> items) :
      base(serviceData, service, replState)
    {
      _items = items;
    }

    #region IPOSDocumentItems Members

    public IObservable<IPOSAsyncResult> AddItem(long listID)
    {
      return InternalAddItem(listID.ToString());
    }

    public IObservable<IPOSAsyncResult> AddItems(IEnumerable<long> listIDs)
    {
      // Joins the IDs with commas into a single additem argument; a single ID is sent bare, so 42
      // gives "additem 42".
      var sb = new StringBuilder();
      foreach (var listID in listIDs)
      {
        sb.Append(listID.ToString());
        if (listIDs.Count() > 1)
        {
          sb.Append(",");
        }
      }

      return InternalAddItem(sb.ToString());
    }

    public IObservable<IPOSAsyncResult> AddItem(string scan)
    {
      return InternalAddItem(scan);
    }

    IObservable<IPOSAsyncResult> InternalAddItem(string scan)
    {
      return Service.REPLCommand(
        new REPLCommand(REPLState, "additem " + scan)).
        ToPOSAsyncResult();
    }

    public IEnumerable<IPOSData> Items
    {
      get
      {
        return ((ServiceDataScope)ServiceData).GetScopeValue("ItemList").
          Select(x =>
            new DocumentItemAddonAdapter(x, Service, REPLState, false));
      }
    }

    public IPOSData SelectedItem
    {
      get {
        if (_items.SelectedItem != null)
        {
          T selection = _items.SelectedItem;
          return new DocumentItemAddonAdapter(selection.Data, Service, REPLState, false);
        }

        return null; 
      }

      set {
        if (value == null)
        {
          _items.SelectedItem = null;
        }
        else
        {
          // A wrapper whose data matches no row leaves the current selection unchanged.
          T item = _items.Items.FirstOrDefault(x => x.Data == ((DocumentItemAddonAdapter)value).ServiceData);
          if (item != null)
          {
            _items.SelectedItem = item;
          }
        }
      }
    }

    public IObservable<IPOSAsyncResult> DeleteItem(IPOSData item)
    {
      var docItem = _items.Items.FirstOrDefault(x => x.Data == ((DocumentItemAddonAdapter)item).ServiceData);
      if (docItem == null)
      {
        // An item with no matching row fails at once, and no command is sent.
        return Observable.Return(new POSAsyncResult() { IsSuccess = false, Message = "Item not found" });
      }

      // The row is flagged invalid before the REPL deletes it by its NaturalPos.
      docItem.IsInvalid = true;
      return Service.REPLCommand(new REPLCommand(
        REPLState, "deleteitem " + docItem.NaturalPos)).ToPOSAsyncResult();
    }

    #endregion
  }
}
