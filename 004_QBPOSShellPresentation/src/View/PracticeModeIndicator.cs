/*
 * Shows a text indicator whose "flashing" storyboard runs while the control is visible and pauses
 * when it is hidden. IsVisibleChanged drives this through the IsBlinking setter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Interaction logic for PracticeModeIndicator.xaml
    /// </summary>
    public partial class PracticeModeIndicator
    {
        private readonly Storyboard _sb; // used to make the text box blink

        public PracticeModeIndicator()
        {
            InitializeComponent();
            IsVisibleChanged += PracticeModeIndicatorIsVisibleChanged;
            // TryFindResource yields null when the resource is absent, and the cast keeps null.
            // IsBlinking then always reads false and ignores sets.
            _sb = (Storyboard) TryFindResource("flashing");
        }

        private void PracticeModeIndicatorIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsBlinking = (bool) e.NewValue;
        }

        public bool IsBlinking
        {
            get
            {
                return _sb != null && !_sb.GetIsPaused();
            }
            set
            {
                if (_sb == null) return;

                // Showing calls Begin and then Resume. Hiding only pauses, which is the state the
                // getter checks.
                if (value)
                {
                    _sb.Begin();
                    _sb.Resume();
                }
                else _sb.Pause();
            }
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Text.  
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof (string), typeof (PracticeModeIndicator)); 
    }
}
