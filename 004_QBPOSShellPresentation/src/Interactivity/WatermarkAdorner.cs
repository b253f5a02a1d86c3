/*
 * Draws an italic watermark string over a TextBox, using the text, font, size, color and alignment
 * its creator assigns. On each render it first walks from the box up the visual tree and draws
 * nothing if any element is not Visible. It then skips drawing for a box that is disabled, holds
 * text, or is focused with HideIfFocused set. The properties are plain ones, so a new value shows
 * only after InvalidateVisual.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace QBPOSShell.Presentation.Interactivity
{
    public class WatermarkAdorner : Adorner
    {
        public Color BrushColor { get; set; }
        public string WatermarkText { get; set; }
        public TextAlignment WatermarkTextAlignment { get; set; }
        public string FontFamily { get; set; }
        public double FontSize { get; set; }
        public bool HideIfFocused { get; set; }

        public WatermarkAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var tb = (TextBox)AdornedElement;

            // Check the TextBox itself and its visual parents.
            // If anyone has their visibility set to a value other than Visible,
            // don't render the adorner.
            UIElement el = tb;
            while (el != null)
            {
                if (((UIElement)el).Visibility != Visibility.Visible)
                {
                    return;
                }
                var parent = System.Windows.Media.VisualTreeHelper.GetParent(el) as UIElement;
                el = parent;
            }
            // C# groups this as (focused and HideIfFocused) or disabled or has text, so with
            // HideIfFocused false an empty box keeps its watermark while focused.
            if ((tb.IsFocused && HideIfFocused || (!tb.IsEnabled || !tb.Text.Equals(string.Empty))))
            {
                return;
            }
            var sz = new Size(AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height);
            var ft = new FormattedText(WatermarkText,
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                new Typeface(FontFamily),
                FontSize,
                new SolidColorBrush(BrushColor));
            ft.SetFontStyle(FontStyles.Italic);
            ft.TextAlignment = WatermarkTextAlignment;

            // For a box 30 high with FontSize 12, Y = (30 - 12 - 4) / 2 = 7.
            var loc = new Point { Y = (sz.Height - FontSize - 4) / 2 }; // vertical center
            // X is the anchor for the FormattedText alignment: Right text ends 8 units from the
            // right edge, Center text is centred on the midpoint, and any other alignment starts 8
            // units in.
            switch (WatermarkTextAlignment)
            {
                case TextAlignment.Right:
                    loc.X = sz.Width - 8;
                    break;
                case TextAlignment.Center:
                    loc.X = sz.Width / 2;
                    break;
                default:
                    loc.X = 8; // indent just a little
                    break;
            }
            drawingContext.DrawText(ft, loc);
        }
    }
}
