/*
 * Hosts Expander panels in the panels element and stores their arrangement through Service under
 * LayoutID. On Loaded it keeps the children from markup, swapping Addon-tagged ones for
 * AddonPanels, or else fills the element from Panels and AddonPanels; then it loads the stored
 * layout and posts later layout changes back. CustomizeCommand, gated by Acl, opens a dialog given
 * this control and Panels in child order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using System.Xml.Linq;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.Shared
{
  /// <summary>
  /// Interaction logic for UberWrapPanel.xaml
  /// </summary>
  public partial class UberWrapPanel : UserControl
  {
    public static readonly DependencyProperty LayoutIDProperty =
        DependencyProperty.Register("LayoutID", typeof(string),
        typeof(UberWrapPanel));

    public static readonly DependencyProperty ServiceProperty =
        DependencyProperty.Register("Service", typeof(POSService),
        typeof(UberWrapPanel));

    public static readonly DependencyProperty AclProperty =
        DependencyProperty.Register("Acl", typeof(AccessControlList),
        typeof(UberWrapPanel));

    public static DependencyProperty PanelsProperty = DependencyProperty.Register("Panels", typeof(ObservableCollection<System.Windows.Controls.Expander>),
      typeof(UberWrapPanel));

    public static DependencyProperty AddonPanelsProperty = DependencyProperty.Register("AddonPanels", typeof(IEnumerable<System.Windows.Controls.Expander>),
      typeof(UberWrapPanel));

    public UberWrapPanel()
    {
      // Given an empty collection here because the property is registered with no default value,
      // and Loaded enumerates it.
      Panels = new ObservableCollection<System.Windows.Controls.Expander>();
      InitializeComponent();
      Loaded += UberWrapPanelLoaded;
      CustomizeCommand = new DelegatingCommand
                           {
                             ExecuteRequested = ExecuteCustomizeCommand,
                             CanExecuteRequested = CanExecuteCustomizeCommand
                           };
    }

    private void ExecuteCustomizeCommand(object obj)
    {
      // Panels is rebuilt from the live child order so the dialog starts from what is shown.
      RearrangePanels();
      var customizeUberPanel = new CustomizeUberPanel {Owner = Application.Current.MainWindow, Panels = Panels, Panel = this};
      customizeUberPanel.ShowDialog();
    }

    private void RearrangePanels()
    {
      Panels.Clear();
      for (int i = 0; i < panels.Children.Count; i++)
      {
        // Every child must be an Expander here; any other element makes the cast throw.
        Panels.Add((Expander) panels.Children[i]);
      }
    }

    private bool CanExecuteCustomizeCommand(object arg)
    {
      // With no Acl set, customizing is always allowed; otherwise the kUIeditlayout entry of Scl
      // decides.
      return Acl == null || Acl.Scl[SCFuncs.kUIeditlayout];
    }

    public ICommand CustomizeCommand { get; private set; }
    public bool AddSpaceForScrollbar
    {
      get
      {
        return panels.AddSpaceForScrollbar;
      }
      set
      {
        panels.AddSpaceForScrollbar = value;
      }
    }
    public bool IsSelfExpanding
    {
      get
      {
        return panels.IsSelfExpanding;
      }
      set
      {
        panels.IsSelfExpanding = value;
      }
    }
    public string LayoutID
    {
      get { return (string)GetValue(LayoutIDProperty); }
      set { SetValue(LayoutIDProperty, value); }
    }
    public POSService Service
    {
      get { return (POSService)GetValue(ServiceProperty); }
      set { SetValue(ServiceProperty, value); }
    }

    public AccessControlList Acl
    {
      get { return (AccessControlList)GetValue(AclProperty); }
      set { SetValue(AclProperty, value); }
    }

    void SaveLayout()
    {
      // Without a Service or a non-empty LayoutID nothing is stored; the same guard makes
      // LoadLayout a no-op.
      if (Service == null || string.IsNullOrEmpty(LayoutID))
      {
        return;
      }
      Service.RESTQuery(string.Format("post layout/{0} {1}", LayoutID, panels.XmlLayout));
    }
    void PanelsLayoutChanged(object sender, EventArgs e)
    {
      SaveLayout();
    }
    void LoadLayout()
    {
      if (Service == null || string.IsNullOrEmpty(LayoutID))
      {
        return;
      }
      panels.Layout = Service.RESTQuery("layout/" + LayoutID);
    }

    public void MovePanel(int from, int to)
    {
      // The index to counts in the list after removal: moving from 0 to 2 turns [A, B, C] into [B,
      // C, A].
      var p = panels.Children[from];
      panels.Children.RemoveAt(from);
      panels.Children.Insert(to, p);

      // Each Expander's entry in PanelLayout, matched by Tag, gets its new child index as
      // Position; the first untagged Expander ends the loop and the move is not saved.
      for (int i = 0; i < panels.Children.Count; i++)
      {
        if (panels.Children[i] is Expander)
        {
          var tag = (string) ((UIElement) panels.Children[i]).GetValue(FrameworkElement.TagProperty);
          if (string.IsNullOrEmpty(tag))
          {
            // No tag. We can't move this so just forget about it.
            return;
          }
          var item = panels.PanelLayout.Find(p1 => string.Equals(p1.ID, tag));
          if (item != null)
          {
            item.Position = i;
          }
        }
      }
      SaveLayout();
    }

    void UberWrapPanelLoaded(object sender, RoutedEventArgs e)
    {
      // True when markup already put children in the inner element; it picks which branch below
      // fills it.
      var panels = this.panels.Children.Count > 0;
      if (AddonPanels != null && panels)
      {
        (from x in this.panels.Children.Cast<UIElement>() where x is Expander && ((string)((Expander)x).Tag ?? string.Empty).StartsWith("Addon") select x).ToArray().ForEach(x => this.panels.Children.Remove(x));
        AddonPanels.ForEach(p => this.panels.Children.Add(p));
      }
      if (panels)
      {
        // LayoutChanged is detached around LoadLayout and AttachPanels, so any change raised while
        // the stored layout is applied is not posted back by SaveLayout.
        this.panels.LayoutChanged -= PanelsLayoutChanged;
        var isAnimationEnabled = this.panels.IsAnimationEnabled;
        this.panels.IsAnimationEnabled = false;
        LoadLayout();
        this.panels.AttachPanels(false);

        // Measure and arrange are queued at Render priority, and animation is switched back on
        // later at ContextIdle, after that first pass.
        Dispatcher.BeginInvoke(new Action(this.panels.InvalidateMeasure), DispatcherPriority.Render);
        Dispatcher.BeginInvoke(new Action(this.panels.InvalidateArrange), DispatcherPriority.Render);
        if (isAnimationEnabled)
        {
          Dispatcher.BeginInvoke(new Action(this.panels.SetAnimationEnabled), DispatcherPriority.ContextIdle);
        }
        this.panels.LayoutChanged += PanelsLayoutChanged;
        return;
      }
      else
      {
        var mw = 0d;
        Panels.ForEach(p => this.panels.Children.Add(p));
        if (AddonPanels != null)
        {
          AddonPanels.ForEach(p => this.panels.Children.Add(p));
        }
        Panels.ForEach(p =>
        {
          var mmw = p.MinWidth + p.Margin.Left + p.Margin.Right;
          if (mmw > mw)
            mw = mmw;
        });
        // MinWidth fits the widest Panels entry: MinWidth 200 with margins 5 and 5 gives 210, plus
        // this control's margins 4 and 4 and 18 gives 236.
        MinWidth = mw + Margin.Right + Margin.Left + 18;
      }
      LoadLayout();
      // Here the handler is attached after LoadLayout but before AttachPanels, so changes raised
      // by AttachPanels(true) reach SaveLayout.
      this.panels.LayoutChanged += PanelsLayoutChanged;
      this.panels.AttachPanels(true);
      Dispatcher.BeginInvoke(new Action(this.panels.InvalidateMeasure), DispatcherPriority.ContextIdle);
      Dispatcher.BeginInvoke(new Action(this.panels.InvalidateArrange), DispatcherPriority.ContextIdle);

      Dispatcher.BeginInvoke(new Action(this.panels.SetAnimationEnabled), DispatcherPriority.ContextIdle);
      customizeMenu.Command = CustomizeCommand;
    }

    public ObservableCollection<System.Windows.Controls.Expander> Panels
    {
      get { return (ObservableCollection<System.Windows.Controls.Expander>)GetValue(PanelsProperty); }
      set { SetValue(PanelsProperty, value); }
    }
    public IEnumerable<System.Windows.Controls.Expander> AddonPanels
    {
      get { return (IEnumerable<System.Windows.Controls.Expander>)GetValue(AddonPanelsProperty); }
      set { SetValue(AddonPanelsProperty, value); }
    }
  }
}
