/*
 * Backs the store choice for building or breaking assemblies: it lists the stores from
 * preferences, preselects the current one and returns its number as the "StoreNo" parameter.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;

namespace QBPOSShell.ViewModel.Inventory
{
  public class StoreSelectorVM : InputVM
  {
    private bool _isBuild;

    public IEnumerable<StoreInfo> Stores { get; set; }

    public StoreInfo SelectedStore { get; set; }

    public string Prompt
    {
      get
      {
        return string.Format("Choose the store for which you would like to {0} assemblies.", (IsBuild) ? "build" : "break");
      }
    }

    public bool IsBuild
    {
      get { return _isBuild; }
      set
      {
        _isBuild = value;
        ((InputDlgVM)Parent).OKText = (_isBuild) ? "Build" : "Break";
      }
    }

    public StoreSelectorVM(Preferences prefs)
    {
      Stores = prefs.Stores.StoreList;
      SelectedStore = prefs.Stores.CurrentStore;
    }

    public override IEnumerable<Tuple<string, string>> Parameters()
    {
      // SelectedStore must be non-null here, which relies on the constructor's current-store
      // default.
      yield return Tuple.Create("StoreNo", SelectedStore.StoreNo.ToString());
    }
  }
}
