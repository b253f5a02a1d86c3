/*
 * Marks the first case-insensitive match of SearchText in every TextBlock of a DataGrid's rows
 * with an animated red-and-white gradient and a short scale pulse. SearchText changes are pushed
 * into an Rx subject and throttled, so the search runs only after one second without changes. They
 * are then marshalled back to the dispatcher thread before the visual tree is walked. One brush
 * and one transform are shared by every highlight, so all matches animate together.
 */
namespace QBPOSShell.Presentation.Interactivity
{
    using System;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    using Intuit.LORVIVIO.Common;

    using Brushes = System.Windows.Media.Brushes;
    using Color = System.Windows.Media.Color;
    using VisualTreeHelper = System.Windows.Media.VisualTreeHelper;
    using WpfInteractivity = System.Windows.Interactivity;

    public class HighlightBehavior : WpfInteractivity.Behavior<DataGrid>
    {
        /// <summary>
        /// Receives each SearchText value; the subscription made in the constructor consumes it.
        /// </summary>
        private readonly System.Reactive.Subjects.Subject<string> _searchText = new System.Reactive.Subjects.Subject<string>(); 

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            "SearchText",
            typeof(string),
            typeof(HighlightBehavior),
            new FrameworkPropertyMetadata(null, OnSearchTextChanged));

        /// <summary>
        /// The brush's three stops stay 0.2 apart while their offsets animate: 0.0, 0.2 and 0.4 at
        /// the start, 0.6, 0.8 and 1.0 after one second, then back again. A white band between two
        /// red stops therefore sweeps along the text forever. Offset 0 lies at the right edge
        /// because the gradient runs from (1, 0.5) to (0, 0.5).
        /// </summary>
        private readonly GradientBrush _grb;
        private readonly ScaleTransform _tr;

        public HighlightBehavior()
        {
            var duration = TimeSpan.FromSeconds(1);
            var endColor = Colors.Red;
            var startColor = Colors.White;

            var animation1 = new DoubleAnimation(0.0, 0.6, duration) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
            var animation2 = new DoubleAnimation(0.2, 0.8, duration) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
            var animation3 = new DoubleAnimation(0.4, 1.0, duration) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };

            var s1 = new GradientStop(endColor, 0.0);
            var s2 = new GradientStop(startColor, 0.1);
            var s3 = new GradientStop(endColor, 0.2);

            this._grb = new LinearGradientBrush(new GradientStopCollection { s1, s2, s3 }, new Point(1, 0.5), new Point(0, 0.5));
            s1.BeginAnimation(GradientStop.OffsetProperty, animation1);
            s2.BeginAnimation(GradientStop.OffsetProperty, animation2);
            s3.BeginAnimation(GradientStop.OffsetProperty, animation3);

            var scaleAn = new DoubleAnimation(1, 1.5, TimeSpan.FromSeconds(0.2)) { AutoReverse = true };
            this._tr = new ScaleTransform();

            // Throttle emits on a timer thread, so ObserveOnDispatcher is needed before touching
            // UI elements. The search reads the current SearchText rather than the emitted value.
            // It then pulses the shared scale from 1 to 1.5 and back over 0.4 seconds.
            this._searchText.Throttle(TimeSpan.FromSeconds(1)).ObserveOnDispatcher().Subscribe(
                text =>
                    {
                        this.DoSearch(XamlHelper.FindChild<DataGridRowsPresenter>(AssociatedObject), this.SearchText);
                        _tr.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAn);
                        _tr.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAn);
                    });
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HighlightBehavior)d).HighlightText();
        }

        private void HighlightText()
        {
            this._searchText.OnNext(this.SearchText);
        }

        private void DoSearch(DependencyObject searchIn, string text)
        {
            // Recursive walk over the visual tree. Each IContentHost is handed to the overload
            // that applies the highlight, then every child is visited, so nested hosts are
            // searched too.
            if (searchIn == null) return;

            var contentHost = searchIn as IContentHost;
            if (contentHost != null)
            {
                DoSearch(contentHost as UIElement, contentHost, text);
            }

            var childrenCount = VisualTreeHelper.GetChildrenCount(searchIn);
            for (var i = 0; i < childrenCount; i++)
            {
                DoSearch(VisualTreeHelper.GetChild(searchIn, i), text);
            }
        }

        /// <summary>
        /// Does the search.
        /// </summary>
        /// <param name="uiHost">The UI host.</param>
        /// <param name="contentHost">The content host.</param>
        /// <param name="text">The text.</param>
        private void DoSearch(UIElement uiHost, IContentHost contentHost, string text)
        {
            if (uiHost==null) return;

            // Only TextBlocks are highlighted; other content hosts are left unchanged.
            var tb = contentHost as TextBlock;
            if (tb == null)
            {
                return;
            }

            // Example: Text "apple pie" with search "PIE" gives index 6, so the effect covers
            // positions 6 to 8. A null search or no match removes any earlier highlight.
            var index = text == null ? -1 : tb.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                tb.TextEffects = null;
                return;
            }

            tb.TextEffects = new TextEffectCollection { new TextEffect { Foreground = _grb, Transform=_tr, PositionStart = index, PositionCount = text.Length } };
        }
    }
}
