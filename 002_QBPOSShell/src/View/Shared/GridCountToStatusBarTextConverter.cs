/*
 * Turns three bound values (shown row count, requested row count and an all-records flag) into
 * status bar text. Values that are not IConvertible fall back to 0, 0 and true, and any other
 * array length gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QBPOSShell.View.Shared
{
	public class GridCountToStatusBarTextConverter : IMultiValueConverter
	{
		public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value != null && value.Length == 3)
			{
				int count = (value[0] as IConvertible) != null ? (value[0] as IConvertible).ToInt32(culture) : 0;
				int requestCount = (value[1] as IConvertible) != null ? (value[1] as IConvertible).ToInt32(culture) : 0;
				bool allRecords = (value[2] as IConvertible) != null ? (value[2] as IConvertible).ToBoolean(culture) : true;
				// For example, count 50, request 50 and allRecords false gives "More than 50
				// records in results", while count 49 gives the plain count.
				if (!allRecords && count == requestCount && requestCount > 1)
				{
					return string.Format("More than {0} records in results", count);
				}
				else
				{
					return string.Format("{0} record(s) in results", count);
				}
			}
			return null;
		}

		public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
