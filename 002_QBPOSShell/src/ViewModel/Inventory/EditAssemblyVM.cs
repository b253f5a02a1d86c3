/*
 * Edits an assembly item on top of EditGrassVM. The build and break routed commands send
 * "buildassembly" or "breakassembly" to the REPL. The service then asks for input by name, and
 * each named request opens a dialog here: a BuildAssemblyVM for the quantity or a StoreSelectorVM
 * for the store. Each dialog is switched to build or break mode once shown, and the input
 * subscriptions are released together with this view model.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using InputEventArgs = Intuit.LORVIVIO.QBPOSInterop.InputEventArgs;

namespace QBPOSShell.ViewModel.Inventory
{
  public class EditAssemblyVM : EditGrassVM
  {
    public AccessControlList Acl { get; private set; }

    public EditAssemblyVM(IComponentContext context, POSService service) :
      base(context, "QBPOS\\Assembly", service, true)
    {
      EntityName = "Assembly";

      Reactive.Commands.
        Where(cmd => cmd.Command == AssemblyCommands.BuildAssembly).
        MarkHandled().
        Subscribe(BuildAssembly);

      Reactive.Commands.
        Where(cmd => cmd.Command == AssemblyCommands.BreakAssembly).
        MarkHandled().
        Subscribe(BreakAssembly);

      Acl = context.Resolve<AccessControlList>();

      Service.InputSub.
        Where(args => args.InputName == "AssemblyToBuild").
        Subscribe(BuildAssemblyInput).
        AddToDisposer(this);

      Service.InputSub.
        Where(args => args.InputName == "AssemblyToBreak").
        Subscribe(BreakAssemblyInput).
        AddToDisposer(this);

      Service.InputSub.
        Where(args => args.InputName == "StoreNumForBuildAssembly").
        Subscribe(BuildAssemblyStoreNumInput).
        AddToDisposer(this);

      Service.InputSub.
        Where(args => args.InputName == "StoreNumForBreakAssembly").
        Subscribe(BreakAssemblyStoreNumInput).
        AddToDisposer(this);
    }

    private void BuildAssembly(ExecutedRoutedEventArgs cmd)
    {
      Service.REPLCommand(REPLState, "buildassembly");
    }

    private void BreakAssembly(ExecutedRoutedEventArgs cmd)
    {
      Service.REPLCommand(REPLState, "breakassembly");
    }

    public void BuildAssemblyInput(InputEventArgs inputArgs)
    {
      // The mode is set on the view model that ShowInput returns, and setting it also sets the OK
      // caption.
      DlgOverlay.ShowInput<BuildAssemblyVM>(inputArgs, "Build Assembly").IsBuild = true;
    }

    public void BreakAssemblyInput(InputEventArgs inputArgs)
    {
      DlgOverlay.ShowInput<BuildAssemblyVM>(inputArgs, "Break Assembly").IsBuild = false;
    }

    private void BuildAssemblyStoreNumInput(InputEventArgs inputArgs)
    {
      DlgOverlay.ShowInput<StoreSelectorVM>(inputArgs, "Build Assembly").IsBuild = true;
    }

    private void BreakAssemblyStoreNumInput(InputEventArgs inputArgs)
    {
      DlgOverlay.ShowInput<StoreSelectorVM>(inputArgs, "Break Assembly").IsBuild = false;
    }

    protected override bool GetIsEditable()
    {
      // The assembly is editable only when its total on hand is zero or less, so 3 units on hand
      // lock it; the field must hold a boxed double for the cast to succeed.
      return (double)((ServiceDataScope)Data).GetFieldValue("TotOnHnd") <= 0;
    }
  }
}
