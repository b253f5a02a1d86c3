/*
 * Backs the build-or-break assembly dialog: it shows the maximum count from the input's "Max"
 * parameter, takes a quantity that starts at 1, and returns that quantity as the "Number"
 * parameter.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QBPOSShell.ViewModel.Inventory
{
  public class BuildAssemblyVM : InputVM
  {
    private readonly POSService _posService;
    private readonly Dictionary<string, string> _inputParameters;
    private bool _isBuild;

    public BuildAssemblyVM(POSService posService)
    {
      _posService = posService;
      _inputParameters = InputParameters(_posService);
      Qty = 1;
    }

    public override IEnumerable<Tuple<string, string>> Parameters()
    {
      yield return Tuple.Create("Number", Qty.ToString());
    }

    public bool IsBuild
    {
      get { return _isBuild; }
      set
      {
        // Parent must already be an InputDlgVM when this is set, because the OK button caption
        // follows the mode.
        _isBuild = value;
        ((InputDlgVM)Parent).OKText = (_isBuild) ? "Build" : "Break";
      }
    }

    public string AvailText
    {
      get
      {
        if (!IsBuild)
        {
          return "Maximum number you can break:";
        }

        return "Maximum number you can build from the quantity on hand:";
      }
    }
   

    public string AvailCount
    {
      // Throws if the input parameters have no "Max" entry.
      get { return _inputParameters["Max"]; }
    }

    public string QtyText
    {
      get
      {
        if(!IsBuild)
        {
          return "Qty to break:";
        }

        return "Qty to build:";
      }
    }

    public int Qty { get; set; }

  }
}
