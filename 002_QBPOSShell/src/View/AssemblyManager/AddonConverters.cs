using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QBPOSShell.View.AssemblyManager
{
    /// <summary>
    /// An enum value's picture as a brush: the shell's Resources/&lt;value&gt;.png.
    /// </summary>
    public class EnumToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/" + value + ".png")));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The picture at the path the values make joined (folder, file); none when there is no such file.
    /// </summary>
    public class PathsToContentConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var path = Path.Combine(values.OfType<string>().ToArray());
            return File.Exists(path) ? new BitmapImage(new Uri(Path.GetFullPath(path))) : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
