/*
 * Code-behind for the sale screen. It links its child controls into a keyboard cycle: Tab moves
 * from the items grid to the payment buttons, then the bottom bar, then the side home buttons, and
 * Shift+Tab walks back. It shows or hides the customer detail strip whenever the data context's
 * Customer property changes, animating when the storyboards have been found. While loaded, it
 * shows or hides the quick-pick panel in response to QuickPickMessage. The storyboards are only
 * looked up in Loaded, so customer changes before that switch the strip instantly.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using QBPOSShell.Properties;
using QBPOSShell.Utils;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for Sale.xaml
    /// </summary>
    public partial class Sale
    {
        /// <summary>
        /// Each child hook is behind a null check, so a missing named element only drops its link
        /// from the focus cycle.
        /// </summary>
        public Sale()
        {
            InitializeComponent();
            OpenIWTMenuCommand = new DelegatingCommand { ExecuteRequested = ExecuteOpenIWTMenu };
            RequestFocusForGridInDocItemsCommand = new DelegatingCommand { ExecuteRequested = ExecuteRequestFocusForGridInDocItems};
            Loaded += SaleLoaded;
            Unloaded += SaleUnloaded;
            // The customer strip is first set up here, and later by SalePropertyChanged once this
            // handler has subscribed to the context.
            DataContextChanged += SaleDataContextChanged;

            if (items != null)
            {
                items.OnChangeFocusOnTab += items_OnChangeFocusToParent;
                items.OnChangeFocusOnShiftTab += items_OnChangeFocusOnShiftTab;
            }

            if (paymentbtns != null)
            {
                paymentbtns.OnChangeFocusOnTab += paymentbtns_OnChangeFocusToParent;
                paymentbtns.OnChangeFocusToParentOnShiftTab += paymentbtns_OnChangeFocusToParentOnShiftTab;
            }

            if (salebar != null)
            {
                salebar.OnChangeFocusOnTab += salebar_OnChangeFocusToParent;
                salebar.OnChangeFocusToParentOnShiftTab += salebar_OnChangeFocusToParentOnShiftTab;
            }

            if (saleCustomerDetail != null)
            {
                saleCustomerDetail.OnChangeFocusOnTab += saleCustomerDetail_OnChangeFocusToParent;
            }
        }

        /// <summary>
        /// Shift+Tab from the bottom bar goes back into the payment buttons.
        /// </summary>
        void salebar_OnChangeFocusToParentOnShiftTab(object sender, EventArgs e)
        {
            paymentbtns.GetFocusOnShiftTab();
        }

        /// <summary>
        /// Shift+Tab from the payment buttons re-enters the items grid from its end rather than its
        /// start.
        /// </summary>
        void paymentbtns_OnChangeFocusToParentOnShiftTab(object sender, EventArgs e)
        {
            if (items != null && items != null)
            {
                items.RequestFocusForGridInReverseOrder();
            }
        }

        public ICommand OpenIWTMenuCommand
        {
            get { return (ICommand)GetValue(OpenIWTMenuCommandProperty); }
            set { SetValue(OpenIWTMenuCommandProperty, value); }
        }
       

        public ICommand RequestFocusForGridInDocItemsCommand
        {
            get { return (ICommand)GetValue(RequestFocusForGridInDocItemsProperty); }
            set { SetValue(RequestFocusForGridInDocItemsProperty, value); }
        }

        public void ExecuteRequestFocusForGridInDocItems(object obj)
        {
            if (items != null)
            {
                items.RequestFocusForGrid();
            }
        }
        public void ExecuteOpenIWTMenu(object obj)
        {
            // The button is looked up from the header's resource scope, not the page's; anything
            // that is not a Button is ignored.
            object menu = header.TryFindResource("iwtButton");
            if (menu is Button)
            {
                MiscUtils.ButtonClick((Button)menu);
            }
        }

        public static readonly DependencyProperty OpenIWTMenuCommandProperty =
         DependencyProperty.Register("OpenIWTMenuCommand", typeof(ICommand), typeof(Sale));

        public static readonly DependencyProperty RequestFocusForGridInDocItemsProperty =
        DependencyProperty.Register("RequestFocusForGridInDocItemsCommand", typeof(ICommand), typeof(Sale));

        /// <summary>
        /// A null context returns early. The cast requires the context to implement
        /// INotifyPropertyChanged, or it throws.
        /// </summary>
        private void SaleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null) return;
            CheckCustomer();
            ((INotifyPropertyChanged)DataContext).PropertyChanged += SalePropertyChanged;
        }

        /// <summary>
        /// With no customer, the strip is collapsed with height 0 at once if the back storyboard is
        /// not known yet; otherwise the back animation runs and its Completed handler collapses it.
        /// With a customer, the strip becomes visible and either animates in or jumps to a height
        /// of 32.
        /// </summary>
        private void CheckCustomer()
        {
            var customer = MiscUtils.GetProperty<object>(DataContext, "Customer");
            if (customer == null)
            {
                if (_customerStoryboardBack == null)
                {
                    saleCustomerDetail.Visibility = Visibility.Collapsed;  //make sure to be always gone
                    saleCustomerDetail.Height = 0;                  //make sure to be always gone  
                }
                else
                    _customerStoryboardBack.Begin();
            }
            else {
                saleCustomerDetail.Visibility = Visibility.Visible;
                if (_customerStoryboard == null)
                    saleCustomerDetail.Height = 32;
                else
                    _customerStoryboard.Begin();
            }

        }

        void SalePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to Customer affects the strip; all other property changes are ignored.
            if (!e.PropertyName.Equals("Customer")) return;
            CheckCustomer();
        }

        /// <summary>
        /// Each storyboard is kept only if the resource is really a Storyboard. If the back
        /// storyboard is missing, the method returns before setting IsDataContextChangedDone on the
        /// context, so that flag is only set once both animations can be used.
        /// </summary>
        void SaleLoaded(object sender, RoutedEventArgs e)
        {
            _quickPickSub = Messenger.WhenMessage<QuickPickMessage>().Subscribe(x =>
            {
                ShowQuickPick(x.Show);
            });

            var custSB = TryFindResource("CustomerStoryboard");
            if (custSB != null && custSB is Storyboard)
            {
                _customerStoryboard = (Storyboard)custSB;
            }

            var custSBBack = TryFindResource("CustomerStoryboardBack");
            if (custSBBack == null || !(custSBBack is Storyboard))
                return;
            
            _customerStoryboardBack = (Storyboard)custSBBack;
            _customerStoryboardBack.Completed += CustomerStoryboardBackCompleted;
            MiscUtils.SetProperty(DataContext, "IsDataContextChangedDone", true);
        }

        /// <summary>
        /// The quick-pick width is saved as a fraction of the items width, not in pixels: for
        /// example, 300 wide over 1200 stores 0.25. Nothing is saved while the panel is collapsed.
        /// </summary>
        void SaleUnloaded(object sender, RoutedEventArgs e)
        {
            _quickPickSub.Dispose();
            if (quickPick.Visibility == Visibility.Visible)
            {
                Settings.Default.QuickPickWidth = quickPick.Width / items.ActualWidth;
            }
        }

        void CustomerStoryboardBackCompleted(object sender, EventArgs e)
        {
            //we should only make it invisible here, otherwise there is time lag of the animate
            //can flick when new customer selected & SO created
            saleCustomerDetail.Visibility = Visibility.Collapsed;
        }

        void ShowQuickPick(bool show)
        {
            if (show)
            {
                 quickPick.Visibility = Visibility.Visible;
            }
            else
            {
                 quickPick.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Tab out of the items grid goes to the payment buttons and clears the focus-scope flag
        /// that the bottom-bar step sets on the side buttons.
        /// </summary>
        void items_OnChangeFocusToParent(object sender, EventArgs e)
        {
            paymentbtns.Focusable = true;
            paymentbtns.Focus();
            FocusManager.SetIsFocusScope(sideHomePageButtons, false);
        }
        /// <summary>
        /// Tab out of the payment buttons goes to the bottom bar.
        /// </summary>
        void paymentbtns_OnChangeFocusToParent(object sender, EventArgs e)
        {
            salebar.Focusable = true;
            XamlHelper.SetFocus(salebar);
            salebar.Focus();
            FocusManager.SetIsFocusScope(sideHomePageButtons, false);
        }
        /// <summary>
        /// Tab out of the bottom bar enables the side home buttons, makes them a focus scope and
        /// sets homeAndWindows as the focused element inside that scope.
        /// </summary>
        void salebar_OnChangeFocusToParent(object sender, EventArgs e)
        {
            sideHomePageButtons.IsEnabled = true;
            sideHomePageButtons.Focusable = true;
            XamlHelper.SetFocus(sideHomePageButtons);
            sideHomePageButtons.Focus();
            FocusManager.SetIsFocusScope(sideHomePageButtons, true);
            FocusManager.SetFocusedElement(sideHomePageButtons, sideHomePageButtons.homeAndWindows);
        }
        /// <summary>
        /// Tab from the customer strip returns to the grid only while the strip is shown.
        /// </summary>
        void saleCustomerDetail_OnChangeFocusToParent(object sender, EventArgs e)
        {
            if (items != null && saleCustomerDetail.Visibility == Visibility.Visible)
            {
                items.RequestFocusForGrid();
            }
        }
        /// <summary>
        /// A plain Tab, or Tab with any modifier other than Shift alone, jumps straight to the grid
        /// while the strip is collapsed, since a collapsed strip cannot take focus.
        /// </summary>
        private void Customer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && e.KeyboardDevice.Modifiers != ModifierKeys.Shift && saleCustomerDetail.Visibility == Visibility.Collapsed)
            {
                if (items != null)
                {
                    if (items != null)
                    {
                        items.RequestFocusForGrid();
                    }
                }
            }
        }
      

        public bool InEditingMode
        {
            // False when there is no items control.
            get { return items != null && items.InEditMode; }
        }

        /// <summary>
        /// Shift+Tab out of the grid goes to the strip's close/remove button when the strip is
        /// shown. Otherwise it ends the grid edit and asks, by message, for the customer lookup to
        /// take focus.
        /// </summary>
        void items_OnChangeFocusOnShiftTab(object sender, EventArgs e)
        {
            if (saleCustomerDetail.Visibility == Visibility.Visible)
            {
                saleCustomerDetail.GetFocusToCloseRemoveBtn();
            }
            else
            {
                items.DatagridEndEdit();
                Messenger.SendMessage(new FocusCustomerLookUpMessage { Show = true });
       

            }
        }
        #region Fields
        /// <summary>
        /// The subscription lives from Loaded to Unloaded; both storyboards stay null until Loaded
        /// finds them.
        /// </summary>
        private IDisposable _quickPickSub;
        private Storyboard _customerStoryboard;
        private Storyboard _customerStoryboardBack;
        #endregion
       
    }
}    
