using System;
using System.Windows.Data;

namespace QBPOSShell.ViewModel
{
	#region Value Converters

	/// <summary>
	/// Maps a card brand name to a packaged image path; names must match exactly, including case.
	/// </summary>
	public class TenderNameToImageSourceConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			string[] cardKeys = { "Visa", "MasterCard", "American Express", "Discover", "Diners Club", "JCB" };
			string[] fileNames = { "visa.jpg", "mastercard.jpg", "amex.jpeg", "discover.jpg", "diners.gif", "JCB.gif" };
			// The cast throws on a non-string value; a null value falls through to the default.
			var targetKey = ( string )value;

			for( int i = 0; i < cardKeys.Length; ++i )
			{
				if( cardKeys[i].Equals( targetKey ) )
					return "/QBPOSShell.Presentation;Component/Image/" + fileNames[i];
			}

			// if no matching key is found, return default value.
			return "/QBPOSShell.Presentation;Component/Image/" + fileNames[0];
		}

		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}
		
	#endregion
}
