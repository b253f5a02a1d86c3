/*
 * Holds a string attached property named Text, default empty and not inherited, read and written
 * through GetText and SetText.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.Interactivity
{
    public static class ComboBoxWatermark
    {
        public static string GetText(DependencyObject d)
        {
            return (string)d.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject d, string value)
        {
            d.SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached(
                "Text",
                typeof(string),
                typeof(ComboBoxWatermark),
                new FrameworkPropertyMetadata
                {
                    DefaultValue = string.Empty,
                    Inherits = false,
                });
        /// <summary>
        /// A plain dependency property named WatermarkText registered with ComboBox as owner, so it
        /// belongs to ComboBox rather than this class and is separate from Text.
        /// </summary>
        public static DependencyProperty WatermarkTextProperty =
           DependencyProperty.Register("WatermarkText", typeof(string)
               , typeof(ComboBox));
    }
}
