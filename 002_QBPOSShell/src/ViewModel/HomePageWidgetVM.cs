/*
 * Backs the home-page widget: it holds the navigator view model and the persisted home-page state,
 * and re-checks that state against the access list after preferences load or the service
 * reconnects.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using QBPOSShell.Properties;
using QBPOSShell.ViewModel.Shared;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;

namespace QBPOSShell.ViewModel
{
  public class HomePageWidgetVM : RegionViewModel
  {
    private bool _helperRectVisible;

    public RegionViewModel GettingStartedPageVM { get; set; }

    public RegionViewModel NavigatorPageVM { get; set; }

    public AccessControlList Acl { get; private set; }

    public HomePageWidgetVM(IComponentContext context, AccessControlList acl, MainMenuVM mainMenu)
    {
      Acl = acl;

      NavigatorPageVM = new NavigatorVM(context, mainMenu);

      // Preference loading and every Connected change after the first are merged, throttled to 0.2
      // s and then delayed 1 s, so a burst of events leads to one UpdateSecurity call.
      Observable.Merge(
        context.Resolve<Preferences>().WhenLoaded,
        context.Resolve<POSService>().ConnectionStateChanges.Where(csc => csc == ConnectionStateChange.Connected).Skip(1).Select(_ => Unit.Default)).
        Throttle(TimeSpan.FromSeconds(0.2)).Delay(TimeSpan.FromSeconds(1)).
        Subscribe(_ => UpdateSecurity());
    }

    void UpdateSecurity()
    {
      // Only state 2 is checked: without the WidgetNavigatorV2 right it falls back to 0, and the
      // binding is told to re-read the state either way.
      if (Settings.Default.HomePageState != 2)
        return;

      if (!Acl.Scl[(int)SCLevel.WidgetNavigatorV2])
      {
        Settings.Default.HomePageState = 0;
      }

      RaisePropertyChanged("HomePageState");
    }

    public int HomePageState
    {
      get { return Settings.Default.HomePageState; }
      set { Settings.Default.HomePageState = value; }
    }

    public bool HelperRectVisible
    {
      get { return _helperRectVisible; }

      set
      {
        _helperRectVisible = value;
        RaisePropertyChanged("HelperRectVisible");
      }
    }
  }
}
