/*
 * Adds an attachable Text property that stores a string on any dependency object, typically used
 * as the watermark text of an autocomplete box. GetText and SetText read and write that value.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.Interactivity
{
	// Needs to be placed in the XAML file to turn on the behavior 
	//  xmlns:behaviors="clr-namespace:QBPOSShell.Presentation.Interactivity"
	//  behaviors:AutoCompleteWatermark.Text="Watermark Text"
	public static class AutoCompleteWatermark
	{
		/// <summary>
		/// Attached property with an empty-string default, so GetText returns "" rather than null
		/// when nothing was set.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
			"Text", typeof(string), typeof(AutoCompleteWatermark),
			new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None));
		public static System.Windows.DependencyProperty WatermarkTextProperty =
			DependencyProperty.Register("WatermarkText", typeof(string),
			typeof(AutoCompleteBox));

		public static string GetText(DependencyObject d)
		{
			return (string)d.GetValue(TextProperty);
		}

		public static void SetText(DependencyObject d, string value)
		{
			d.SetValue(TextProperty, value);
		}
	}
}
