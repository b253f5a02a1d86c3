/*
 * Splash screen that stays up for at least one second, then hides once the caller has set
 * IsDismissed. A one-shot DispatcherTimer started on Loaded and the IsDismissed setter each check
 * the other's state, so whichever comes last calls Hide. When the control stops being visible, it
 * records that it is closed and raises Dismissed. SetImage and SetDescription fill in content and
 * start its show animations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Intuit.LORVIVIO.Common;
using ZenvoVel.Logging;

namespace QBPOSShell.Presentation.View
{
    public partial class Splash :ISplash
    {
        /// <summary>
        /// Non-null while the minimum display time is still running; the tick sets it back to null.
        /// </summary>
        private DispatcherTimer _splashTimer;
        private bool _isDismissed;
        /// <summary>
        /// Set once the control becomes invisible, so a later IsDismissed of true does not call
        /// Hide again.
        /// </summary>
        private bool _isClosed;
        private readonly Logger _logger;

        public Splash()
        {
            _logger=new Logger(GetType());
            InitializeComponent();
            Loaded += Splash_Loaded;
            IsVisibleChanged += Splash_IsVisibleChanged;
        }
    

        public event EventHandler<EventArgs> Dismissed;

        private void InvokeDismissed()
        {
            var ev = Dismissed;
            if (ev != null) ev(this, new EventArgs());
        }


        void Splash_Loaded(object sender, RoutedEventArgs e)
        {
            // automatically hide the splash after x seconds
            _logger.Inform("Creating splash timer");
            _splashTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000),
                DispatcherPriority.Normal,
                delegate(object param, EventArgs args)
                {
                    _logger.Inform("Splash timed out");

                    // The timer is stopped and dropped on its first tick, so it fires once and the
                    // setter sees null from then on.
                    _splashTimer.Stop(); //kill the timer
                    _splashTimer = null; //detatch the timer

                    // If the caller has not dismissed the splash yet, it stays up until
                    // IsDismissed is set true.
                    if (!IsDismissed) return; // no more work to do

                    _logger.Inform("Splash closed by timer");

                    Hide();
                }, Dispatcher);
            _splashTimer.Start();
        }

        void Splash_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible) return;
            _isClosed = true;
            InvokeDismissed();
        }

        public bool IsDismissed
        {
            get { return _isDismissed; }
            set
            {
                _isDismissed = value;

                // Hides only when true is set after the timer has run and before the splash has
                // closed. If true is set during the first second, the tick does the hiding
                // instead.
                if (!value || _splashTimer != null || _isClosed) return;

                _logger.Inform("Splash closed by caller");
                Hide();
            }
        }
        public void SetImage(BitmapImage img)
        {
            logoImage.Source = img;
            //get the animation sequence
            var storyboard = (Storyboard)FindResource("ShowLogoStoryboard");
            if (storyboard == null) return;
            // The same logo storyboard is started separately on the image and on the text, and
            // each gets its own run.
            logoImage.BeginStoryboard(storyboard);
            logoText.BeginStoryboard(storyboard);

            storyboard = (Storyboard)FindResource("ShowLogoStoryboardBackgtound");
            if (storyboard == null) return;
            logoBackground.BeginStoryboard(storyboard);
        }

        public void SetDescription(string description)
        {
            desc.Text = description;
            var storyboard = (Storyboard)FindResource("ShowDescriptionStoreboard");
            if (storyboard != null) desc.BeginStoryboard(storyboard);
        }
    }
}
