/*
 * Holds the shared routed commands for a document line (edit, quantity up or down, unit-of-measure
 * choice, quantity flip and removal); view models such as EditGrassVM pick out a command by
 * comparing against these instances.
 */
using System.Windows.Input;

namespace QBPOSShell.ViewModel
{
  public static class DocumentItemCommands
  {
    /// <summary>
    /// Each command is created once, named for display and owned by this class, so comparing
    /// commands by reference works across the whole program.
    /// </summary>
    private static readonly RoutedCommand CmdEdit = 
      new RoutedCommand("Edit Item", typeof(DocumentItemCommands));

    private static readonly RoutedCommand CmdQtyPlus =
      new RoutedCommand("Qty Plus", typeof(DocumentItemCommands));

    private static readonly RoutedCommand CmdQtyMinus =
      new RoutedCommand("Qty Minus", typeof(DocumentItemCommands));

    private static readonly RoutedCommand CmdChooseUOM =
      new RoutedCommand("Choose UOM", typeof(DocumentItemCommands));

    private static readonly RoutedCommand CmdFlipQty =
      new RoutedCommand("Flip Qty", typeof(DocumentItemCommands));

    private static readonly RoutedCommand CmdRemoveItem =
      new RoutedCommand("Remove Item", typeof(DocumentItemCommands));

    public static RoutedCommand Edit
    {
      get { return CmdEdit; }
    }

    public static RoutedCommand QtyPlus
    {
      get { return CmdQtyPlus; }
    }

    public static RoutedCommand QtyMinus
    {
      get { return CmdQtyMinus; }
    }

    public static RoutedCommand ChooseUOM
    {
      get { return CmdChooseUOM; }
    }

    public static RoutedCommand FlipQty
    {
      get { return CmdFlipQty; }
    }

    public static RoutedCommand RemoveItem
    {
      get { return CmdRemoveItem; }
    }
  } 
}
