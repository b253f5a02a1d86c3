using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for SaleCustomerDetail.xaml
    /// </summary>
    public partial class SaleCustomerDetail : UserControl
    {
        /// <summary>
        /// Occurs when [on change focus on tab].
        /// </summary>
        public event EventHandler OnChangeFocusOnTab;

        /// <summary>
        /// The _PastDueStoryboard
        /// </summary>
        private Storyboard _pastDueStoryboard;
        /// <summary>
        /// The _reward popup
        /// </summary>
        private readonly Popup _rewardPopup;
        /// <summary>
        /// The _credit popup
        /// </summary>
        private readonly Popup _creditPopup;
        /// <summary>
        /// The _notes popup
        /// </summary>
        private readonly Popup _notesPopup;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaleCustomerDetail"/> class.
        /// </summary>
        public SaleCustomerDetail()
        {
            InitializeComponent();
            // The past-due storyboard is looked up on Loaded. Until then _pastDueStoryboard is
            // null and Customer changes are ignored.
            this.Loaded += new RoutedEventHandler(SaleCustomerDetailLoaded);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SaleCustomerDetailDataContextChanged);
            // The popups are resources of this control, so they are resolved once here and
            // anchored to their buttons. A missing reward popup leaves _rewardPopup null, and its
            // handlers then do nothing.
            object resource = this.TryFindResource("rewardPopup");
            if (resource != null && resource is Popup)
            {
                this._rewardPopup = resource as Popup;
                this._rewardPopup.PlacementTarget = rewardsButton;
            }
            resource = this.TryFindResource("creditPopup");
            // The notes popup and the Tab handler on the remove button are wired only inside this
            // branch, so both depend on the credit popup resource being found.
            if (resource != null && resource is Popup)
            {
                this._creditPopup = resource as Popup;
                this._creditPopup.PlacementTarget = creditButton;
                resource = this.TryFindResource("notesPopup");
                this._notesPopup = resource as Popup;
                this._notesPopup.PlacementTarget = notes;
                btnRemoveCustomer.KeyDown += new KeyEventHandler(btnRemoveCustomer_KeyDown);
            }
        }

        #region Tab KeyEvent
        /// <summary>
        /// Handles the KeyDown event of the btnRemoveCustomer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        void btnRemoveCustomer_KeyDown(object sender, KeyEventArgs e)
        {
            // Any Tab except Shift+Tab alone raises OnChangeFocusOnTab. The key is not marked
            // handled, so normal tab navigation still happens as well.
            if (e.Key == Key.Tab && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {
                if (this.OnChangeFocusOnTab != null)
                {
                    // Handlers receive null event args and must not read them.
                    this.OnChangeFocusOnTab.Invoke(this, null);
                }
            }
        }
        #endregion

        /// <summary>
        /// The is past due visible Event Handler
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void SaleCustomerDetailLoaded(object sender, RoutedEventArgs e)
        {
            object resource = this.TryFindResource("PastDueStoryboard");
            // If no Storyboard resource is found, _pastDueStoryboard stays null and the past-due
            // alert never plays.
            if (resource == null || !(resource is Storyboard))
            {
                return;
            }
            _pastDueStoryboard = (Storyboard)resource;
            // Starts stopped; DataContextPropertyChanged then begins or stops it for each
            // customer.
            _pastDueStoryboard.Stop();
        }

        /// <summary>
        /// Handles the DataContextChanged event of the SaleCustomerDetail control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SaleCustomerDetailDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }
            // Any non-null data context must implement INotifyPropertyChanged, since the result is
            // used without a check.
            INotifyPropertyChanged propertyChanged = this.DataContext as INotifyPropertyChanged;
            propertyChanged.PropertyChanged += new PropertyChangedEventHandler(DataContextPropertyChanged);
        }

        /// <summary>
        /// Handles the PropertyChanged event of the DataContext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void DataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to changes of the Customer property, and only after Loaded has found the
            // storyboard.
            if (_pastDueStoryboard == null || !e.PropertyName.Equals("Customer"))
            {
                return;
            }
            // Values are read by property name, so the data context must expose Customer, and the
            // customer IsPastDueApplicable, under exactly these names.
            object customer = this.DataContext.GetProperty<object>("Customer");
            if (customer == null)
            {             
                // No customer means no alert.
                _pastDueStoryboard.Stop();
                return;
            }
            object isPastDueApplicable = customer.GetProperty<object>("IsPastDueApplicable");
            // The alert plays only for a boxed bool true; null, false or a non-bool value stops
            // it.
            if (isPastDueApplicable != null && isPastDueApplicable is bool && (bool)isPastDueApplicable == true)
            {
                _pastDueStoryboard.Begin();
                return;
            }
            else
            {
                _pastDueStoryboard.Stop();
            }
        }

        /// <summary>
        /// Handles the Click event of the NotesButton.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NotesButtonClick(object sender, RoutedEventArgs e)
        {
            // Each popup stays null when its resource is missing, so every open and close checks
            // it first.
            if (null != _notesPopup)
            {
                _notesPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// If mouse left the notes button we need to close the popup instance
        /// Handles the Leave event of the NotesButton.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NotesExit(object sender, RoutedEventArgs e)
        {
            // The notes popup acts as a hover: a click opens it and leaving the button closes it.
            if (null != _notesPopup)
            {
                _notesPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Handles the Click event of the RewardsButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void RewardsButtonClick(object sender, RoutedEventArgs e)
        {
            if (null != _rewardPopup)
            {
                _rewardPopup.IsOpen = true;
            }
        }

        /// <summary>
        /// If mouse left the credit or wards button we need to close the popup instance
        /// Handles the Leave event of the RewardsButton or CreditButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ClosePopup(object sender, RoutedEventArgs e)
        {
            // One leave handler serves both the rewards and credit buttons, so it closes both
            // popups. Closing a popup that is not open has no effect.
            if (null != _rewardPopup)
            {
                _rewardPopup.IsOpen = false;
            }
            if (null != _creditPopup)
            {
                _creditPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Handles the Click event of the CreditButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void CreditButtonClick(object sender, RoutedEventArgs e)
        {
            if (null != _creditPopup)
            {
                _creditPopup.IsOpen = true;
            }
        }

        public void GetFocusToCloseRemoveBtn()
        {
            XamlHelper.SetFocus(this.btnRemoveCustomer);
        }
    }
}
