using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QBPOSShell.Utils;
using QBPOSShell.Presentation.View;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.HomePage
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage
    {

        /// <summary>
        /// This subscription is never disposed, so the page stays subscribed for as long as the
        /// messenger holds it.
        /// </summary>
        public HomePage()
        {
            InitializeComponent();
            OpenIWTMenuCommand = new DelegatingCommand { ExecuteRequested = ExecuteOpenIWTMenu};
            IsEnabledChanged += HomePageIsEnabledChanged;

            //[QBPOS-8318] setting focus properly when returning to home page directly by pressing 9 instead of cancel SO.
            Messenger.WhenMessage<SetHomeFocusMessage>().Subscribe(x => { OnHomeFocusChange(); });
        }

        /// <summary>
        /// [QBPOS-8318] setting focus properly when returning to home page directly by pressing 9 instead of cancel SO.
        /// </summary>
        private void OnHomeFocusChange()
        {
            // Waits half a second before focusing the search box, so that the page switch can
            // settle first; without the delay the focus would not stay. The callback runs on a
            // timer thread, so the focus call is posted to the UI thread.
            Observable.Delay(Observable.Return(0), TimeSpan.FromSeconds(0.5)).Subscribe(
                        (_) => {
                            Dispatcher.BeginInvoke(new Action(SetFocusOnSearchDropDown));
                        });
        }

        public ICommand OpenIWTMenuCommand
        {
            get { return (ICommand)GetValue(OpenIWTMenuCommandProperty); }
            set { SetValue(OpenIWTMenuCommandProperty, value); }
        }

        public void ExecuteOpenIWTMenu(object obj)
        {
            object menu = TryFindResource("iwtButton");
            if (menu is Button)
            {
                MiscUtils.ButtonClick((Button)menu);
            }
        }

        public static readonly DependencyProperty OpenIWTMenuCommandProperty =
        DependencyProperty.Register("OpenIWTMenuCommand", typeof(ICommand), typeof(HomePage));
      

        /// <summary>
        /// Refocuses the search box whenever the page is enabled or disabled, not only when it is
        /// enabled.
        /// </summary>
        private void HomePageIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetFocusOnSearchDropDown();
        }
        public void SetFocusOnSearchDropDown()
        {
            object qFindObject = TryFindResource("qFind");
            if (qFindObject is DropDown)
                XamlHelper.BackgroundFocus((DropDown)qFindObject);
        }

        /// <summary>
        /// Keeps the search box at half the header width (a 1000 px header gives 500 px) and
        /// matches the side home button height to the header height. Nothing happens if the qFind
        /// resource is not a DropDown.
        /// </summary>
        private void HomeHeader_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            object qFindObject = TryFindResource("qFind");
            if (qFindObject != null && qFindObject is DropDown)
            {
                ((DropDown)qFindObject).Width = homeHeader.ActualWidth * 0.50;
                SideButtonsHome.HomeButtonHeight = IWantoHeader.ActualHeight;
            }
        }
        
    }
}
