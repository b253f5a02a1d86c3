/*
 * Supplies the two routed commands, build and break assembly, that EditAssemblyVM listens for and
 * turns into REPL commands.
 */
using System.Windows.Input;

namespace QBPOSShell.ViewModel.Inventory
{
  public static class AssemblyCommands
  {
    private static readonly RoutedCommand CmdBuildAssembly =
      new RoutedCommand("Build Assembly", typeof(AssemblyCommands));

    private static readonly RoutedCommand CmdBreakAssembly =
      new RoutedCommand("Break Assembly", typeof(AssemblyCommands));

    public static RoutedCommand BuildAssembly
    {
      get { return CmdBuildAssembly; }
    }

    public static RoutedCommand BreakAssembly
    {
      get { return CmdBreakAssembly; }
    }
  }
}
