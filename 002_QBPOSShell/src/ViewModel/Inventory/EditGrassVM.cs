/*
 * Edits an inventory item whose lines are held by GrassItemsVM. The constructor wires a find-item
 * panel, the rows view model and a dialog overlay, then routes the shared document-item commands.
 * Edit opens a quantity and unit dialog, plus and minus change a row's quantity by one, and Remove
 * flags the row and sends "deleteitem" to the REPL. A refresh re-reads the rows and re-raises
 * IsEditable, whose value subclasses decide through GetIsEditable.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Lookup;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace QBPOSShell.ViewModel.Inventory
{
  public class EditGrassVM : EntityVM
  {
    private readonly IComponentContext _context;

    public bool IsAssembly { get; private set; }

    public FindItemVM FindItem { get; private set; }

    public GrassItemsVM ItemsVM { get; private set; }

    public FieldControlList FCL { get; private set; }

    public EditGrassVM(
      IComponentContext context, String replState, POSService service, bool isAssembly) :
      base(service, replState, new InventoryItemVM(null, SchemaHelper.GetInventorySchema(service), service, context.Resolve<Preferences>(), context))
    {
      _context = context;

      IsAssembly = isAssembly;

      // The field list is built over the same data scope the base class received.
      FCL = new FieldControlList((ServiceDataScope)Data);

      DlgOverlay = new OverlayManager(context)
      {
        Name =
          string.Format("{0} Dialog Overlay", GetType())
      };

      FindItem = new FindItemVM(
          context.Resolve<Preferences>(),
          context.Resolve<AccessControlList>(),
          context.Resolve<InventoryLookup>(),
          Service,
          this, null);

      // Drops the find-item panel's misc-item button (shown only while misc sales are on).
      FindItem.CommandElements.RemoveAll(el => el.Caption == "Sell Misc Item");

      ItemsVM = new GrassItemsVM(_context, replState, Data);

      Reactive.Commands.
        Where(cmd => cmd.Command == DocumentItemCommands.Edit).
        MarkHandled().
        Subscribe(EditQtyUnits);

      Reactive.Commands.
        Where(cmd => cmd.Command == DocumentItemCommands.QtyPlus ||
                     cmd.Command == DocumentItemCommands.QtyMinus).
        MarkHandled().
        Subscribe(TickQty);

      Reactive.Commands.
        Where(cmd => cmd.Command == DocumentItemCommands.RemoveItem).
        MarkHandled().
        Subscribe(RemoveItem);
    }

    public override void Dispose()
    {
      // The base is disposed first, then the panel and rows this class created.
      base.Dispose();

      FindItem.Dispose();
      ItemsVM.Dispose();
    }

    private void EditQtyUnits(ExecutedRoutedEventArgs cmd)
    {
      DlgOverlay.EditDocItem(
        this.REPLState,
        new EditItemQtyUOMVM(_context, (GrassItemVM)cmd.Parameter, IsAssembly),
        "");
    }


    /// <summary>
    /// Only QtyPlus and QtyMinus are routed here, so any command other than QtyPlus decrements by
    /// one.
    /// </summary>
    private static void TickQty(ExecutedRoutedEventArgs cmd)
    {
      var item = (DocItemVM)cmd.Parameter;
      if (cmd.Command == DocumentItemCommands.QtyPlus)
      {
        item.Qty += 1;
      }
      else
      {
        item.Qty -= 1;
      }
    }

    private void RemoveItem(ExecutedRoutedEventArgs cmd)
    {
      var item = (DocItemVM)cmd.Parameter;
      // The row is flagged invalid before the REPL deletes it at its NaturalPos, as in the add-on
      // delete path.
      item.IsInvalid = true;
      Service.REPLCommand(new REPLCommand(REPLState, "deleteitem " + item.NaturalPos));
    }

    protected override void RefreshParts()
    {
      base.RefreshParts();

      ItemsVM.RefreshItems();

      // if the grass has new info then we need to update our IsEditable
      RaisePropertyChanged("IsEditable");
    }

    public bool IsEditable
    {
      get { return GetIsEditable(); }
    }

    /// <summary>
    /// Defaults to editable; EditAssemblyVM overrides it.
    /// </summary>
    protected virtual bool GetIsEditable()
    {
      return true;
    }
  }
}
