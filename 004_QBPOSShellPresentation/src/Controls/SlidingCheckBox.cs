/*
 * A WPF check box that shows its checked state by sliding a template Border named "slider" left or
 * right. Every IsChecked change goes through the overridden metadata callback to
 * OnIsCheckedChanged and then DoCheckSlider. If the Border was not cached yet, DoCheckSlider sets
 * its position directly at idle priority. Otherwise it animates the translate transform over 0.1
 * seconds. The animation relies on the TransformGroup that ApplyTransform installs, with the
 * translate at index 3.
 */
namespace QBPOSShell.Presentation.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public class SlidingCheckBox : CheckBox
    {
        #region Fields

        private Border _slider;

        /// <summary>
        /// Defaults to 40. It is subtracted from the control's width to get the checked offset.
        /// </summary>
        public static readonly DependencyProperty SliderWidthProperty =
            DependencyProperty.Register("SliderWidth", typeof(double), typeof(SlidingCheckBox),
                                        new FrameworkPropertyMetadata(40.0d));

        #endregion

        #region Constructors

        static SlidingCheckBox()
        {
            //Set the Dependency property DefaultStyleKey.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SlidingCheckBox),
                                                     new FrameworkPropertyMetadata(typeof(SlidingCheckBox)));

            // Keeps the default of false but adds IsCheckedChanged, so every IsChecked change on
            // this type moves the slider.
            IsCheckedProperty.OverrideMetadata(typeof(SlidingCheckBox),
                                               new FrameworkPropertyMetadata(false,
                                                                             FrameworkPropertyMetadataOptions.None,
                                                                             IsCheckedChanged));
        }

        #endregion

        #region Properties

        public double SliderWidth
        {
            set { SetValue(SliderWidthProperty, value); }
            get { return (double)GetValue(SliderWidthProperty); }
        }

        /// <summary>
        /// On first access it forces the template to be applied and looks up the part named
        /// "slider". It stays null if the template has no Border with that name.
        /// </summary>
        internal Border Slider
        {
            get
            {
                if (_slider == null)
                {
                    ApplyTemplate();
                    _slider = GetTemplateChild("slider") as Border;
                }

                return _slider;
            }
            set { _slider = value; }
        }

        #endregion

        #region DependencyProperties

        private static void IsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (SlidingCheckBox)d;
            // A null old value, meaning indeterminate, is treated as unchecked.
            var oldValue = (bool?)e.OldValue == true;
            var newValue = t.IsChecked;
            // An indeterminate new state is ignored, so the slider stays where it was.
            if (newValue != null)
            {
                t.OnIsCheckedChanged(oldValue, newValue.Value);}
        }

        protected virtual void OnIsCheckedChanged(bool oldIsChecked, bool newIsChecked)
        {
            DoCheckSlider(newIsChecked);
        }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Slider = GetTemplateChild("slider") as Border;
        }

        #endregion

        #region HelperMethods

        private void ApplyTransform(bool isChecked)
        {
            if (Slider == null)
            {
                return;
            }

            var tg = new TransformGroup();
            var sct = new ScaleTransform();
            var skt = new SkewTransform(0.0, 0.0);
            var rt = new RotateTransform(0.0);
            // Before layout has run, ActualWidth is 0, so the explicit Width is used instead. For
            // example, with a width of 100 and SliderWidth 40, the checked position is 60.
            double width = ActualWidth == 0 ? Width : ActualWidth;
            double position = isChecked == true ? width - SliderWidth : 0.0;
            var tt = new TranslateTransform(position, 0.0);
            tg.Children.Add(sct);
            tg.Children.Add(skt);
            tg.Children.Add(rt);
            // The translate must stay fourth because the animation's property path targets
            // Children[3].
            tg.Children.Add(tt);
            Slider.RenderTransform = tg;
        }

        private void DoCheckSlider(bool isChecked)
        {
            // Records whether the Border was cached before the Slider getter may load it. A
            // first-time load means no TransformGroup has been installed yet.
            bool sliderNull = _slider == null;
            //Get your SLider.
            if (Slider == null)
            {
                return;
            }

            if (sliderNull)
            {
                Action a = () => ApplyTransform(isChecked);
                // Running at SystemIdle lets layout finish first, so ActualWidth is usually known
                // when the position is set.
                Dispatcher.BeginInvoke(a, System.Windows.Threading.DispatcherPriority.SystemIdle);


                return;
            }
            // The slider is already cached, so the existing transform is animated rather than
            // replaced.
            var sb = new Storyboard();

            var da = new DoubleAnimationUsingKeyFrames();

            //Let the Storyboard know it has a Timeline.
            sb.Children.Add(da);

            //Make sure it has a duration.
            da.Duration = new Duration(TimeSpan.FromSeconds(0.1));

            //Create your Series of KeyFrames
            da.KeyFrames.Add(
                isChecked == true
                    ? new SplineDoubleKeyFrame(ActualWidth - SliderWidth, TimeSpan.FromSeconds(0.1))
                    : new SplineDoubleKeyFrame(0.0, TimeSpan.FromSeconds(0.1)));

            //Setup the Storyboard.
            Storyboard.SetTarget(da, Slider);
            // This path only resolves once ApplyTransform has installed the group. The keyframe
            // uses ActualWidth with no fallback to Width.
            Storyboard.SetTargetProperty(da,
                                         new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));

            //BEGIN!
            sb.Begin();
        }

        #endregion
    }
}
