/*
 * Puts a watermark on a TextBox through WatermarkAdorner, holding the bindable settings and
 * keeping the adorner in step with the box. On Loaded it subscribes to FontSize changes, caches
 * the adorner layer, adds one adorner and refreshes it; on Unloaded it drops that subscription and
 * removes the WatermarkAdorners on the box. Focus, enabled, visibility, text and font-size changes
 * all lead to CheckAdorner, which copies current settings onto the adorner and asks it to redraw.
 * The cached layer _al is the shared state: while it is null, CheckAdorner does nothing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace QBPOSShell.Presentation.Interactivity
{
    public class WatermarkBehaviour : Behavior<TextBox>
    {
        public static readonly DependencyProperty BrushColorProperty;
        public static readonly DependencyProperty WatermarkTextProperty;
        public static readonly DependencyProperty WatermarkTextAlignmentProperty;
        public static readonly DependencyProperty HideIfFocusedProperty;

        /// <summary>
        /// Set on Loaded and cleared on detaching; stays null if no load has yet built an adorner.
        /// </summary>
        private AdornerLayer _al;

        /// <summary>
        /// Only WatermarkText and HideIfFocused get metadata, so BrushColor starts as the default
        /// Color with every channel 0 (fully transparent) and WatermarkTextAlignment as Left.
        /// </summary>
        static WatermarkBehaviour()
        {
            WatermarkTextProperty = DependencyProperty.Register(
                "WatermarkText",
                typeof (string),
                typeof (WatermarkBehaviour),
                new UIPropertyMetadata("Enter some text here"));
            BrushColorProperty = DependencyProperty.Register(
                "BrushColor",
                typeof (Color),
                typeof (WatermarkBehaviour));
            WatermarkTextAlignmentProperty = DependencyProperty.Register(
                "WatermarkTextAlignment",
                typeof(TextAlignment),
                typeof(WatermarkBehaviour));
            HideIfFocusedProperty = DependencyProperty.Register(
                "HideIfFocused",
                typeof (bool),
                typeof (WatermarkBehaviour),
                new PropertyMetadata(false));
        }

        public Color BrushColor
        {
            get { return (Color) GetValue(BrushColorProperty); }
            set { SetValue(BrushColorProperty, value); }
        }

        public TextAlignment WatermarkTextAlignment
        {
            get { return (TextAlignment)GetValue(WatermarkTextAlignmentProperty); }
            set { SetValue(WatermarkTextAlignmentProperty, value); }
        }

        // Using a DependencyProperty as the backing store for WatermarkText.  This enables animation, styling, binding, etc...
        public string WatermarkText
        {
            get { return (string) GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HideIfFocused.  This enables animation, styling, binding, etc...
        public bool HideIfFocused
        {
            get { return (bool) GetValue(HideIfFocusedProperty); }
            set { SetValue(HideIfFocusedProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Only Loaded creates the adorner; the other handlers merely refresh it.
            AssociatedObject.Loaded += AssociatedObjectLoaded;
            AssociatedObject.Unloaded += AssociatedObjectUnloaded;
            AssociatedObject.GotFocus += AssociatedObjectGotFocus;
            AssociatedObject.LostFocus += AssociatedObjectLostFocus;
            AssociatedObject.IsEnabledChanged += AssociatedObjectIsEnabledChanged;
            AssociatedObject.IsVisibleChanged += AssociatedObjectIsVisibleChanged;
            AssociatedObject.TextChanged += AssociatedObjectTextChanged;
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // With empty watermark text at load time no adorner is made and no font-size
            // subscription is taken for that load, even if the text is set later.
            if (string.IsNullOrEmpty(WatermarkText))
            {
                return;
            }
            // FontSize has no CLR change event, so the change is observed through its property
            // descriptor; Unloaded removes it again.
            DependencyPropertyDescriptor.FromProperty(Control.FontSizeProperty, typeof(TextBox))
                .AddValueChanged(AssociatedObject, FontSizeChanged);
            // Cached so CheckAdorner and Unloaded work on the same layer.
            _al = AdornerLayer.GetAdornerLayer(AssociatedObject);
            // Alignment and HideIfFocused are copied only here, since CheckAdorner does not copy
            // them; later changes to them reach the adorner only on the next load. Focusable false
            // keeps the adorner out of keyboard focus.
            var ad = new WatermarkAdorner(AssociatedObject)
            {
                WatermarkText = WatermarkText,
                WatermarkTextAlignment = WatermarkTextAlignment,
                HideIfFocused = HideIfFocused,
                FontSize = AssociatedObject.FontSize,
                FontFamily = AssociatedObject.FontFamily.ToString(),
                Focusable = false,
                BrushColor = BrushColor,
            };
            // The adorner sits over the box, so a click on the watermark is passed on as focus to
            // the TextBox.
            ad.MouseDown += AdornerMouseDown;
            _al.Add(ad);
            // Gives the new adorner the current settings and a first render.
            CheckAdorner();
        }
        /// <summary>
        /// The font-size subscription and the adorner are undone here, as both are set up again on
        /// load; the other handlers stay attached until detaching.
        /// </summary>
        private void AssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor.FromProperty(Control.FontSizeProperty, typeof(TextBox))
                .RemoveValueChanged(AssociatedObject, FontSizeChanged);
            if (_al != null)
            {
                Adorner[] ads = _al.GetAdorners(AssociatedObject);
                if (ads != null)
                {
                    foreach (Adorner a in ads)
                    {
                        if (a is WatermarkAdorner)
                        {
                            a.MouseDown -= AdornerMouseDown;
                            _al.Remove(a);
                        }
                    }
                }
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObjectLoaded;
            AssociatedObject.GotFocus -= AssociatedObjectGotFocus;
            AssociatedObject.LostFocus -= AssociatedObjectLostFocus;
            AssociatedObject.IsEnabledChanged -= AssociatedObjectIsEnabledChanged;
            AssociatedObject.IsVisibleChanged -= AssociatedObjectIsVisibleChanged;
            AssociatedObject.TextChanged -= AssociatedObjectTextChanged;
            // Clearing _al turns any later CheckAdorner call into a no-op.
            _al = null;
        }

        void AdornerMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AssociatedObject.Focus();
        }

        void AssociatedObjectLostFocus(object sender, RoutedEventArgs e)
        {
            CheckAdorner();
        }

        void AssociatedObjectGotFocus(object sender, RoutedEventArgs e)
        {
            CheckAdorner();
        }

        void AssociatedObjectIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CheckAdorner();
        }
        void AssociatedObjectIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CheckAdorner();
        }

        void AssociatedObjectTextChanged(object sender, TextChangedEventArgs e)
        {
            CheckAdorner();
        }

        // possible that our host TextBox is changing its FontSize
        void FontSizeChanged(object sender, System.EventArgs eventArgs)
        {
            CheckAdorner();
        }

        /// <summary>
        /// Returns early when no layer is cached or the box has no adorners; otherwise the
        /// adorner's own OnRender decides whether to draw.
        /// </summary>
        private void CheckAdorner()
        {
            if (_al == null)
            {
                return;
            }

            Adorner[] ads = _al.GetAdorners(AssociatedObject);
            if (ads == null || ads.Length <= 0)
            {
                return;
            }

            // only ever added 1 instance of the WatermarkAdorner
            WatermarkAdorner ad = (WatermarkAdorner)ads[0];
            ad.WatermarkText = WatermarkText;
            ad.FontSize = AssociatedObject.FontSize;
            ad.FontFamily = AssociatedObject.FontFamily.ToString();
            ad.BrushColor = BrushColor;
            // Needed because the adorner's properties do not trigger a redraw by themselves.
            ad.InvalidateVisual();
        }
    }
}
