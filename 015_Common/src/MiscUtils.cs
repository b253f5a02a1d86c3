using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;
using ZenvoVel.Logging;

namespace Intuit.LORVIVIO.Common
{
    public static class MiscUtils
    {
        private static readonly Logger _logger = new Logger(typeof(MiscUtils));

        /// <summary>
        /// Reads a public property by name. A null object or a missing property gives default(T),
        /// so views can ask any data context.
        /// </summary>
        public static T GetProperty<T>(this object o, string name)
        {
            var property = o == null ? null : o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanRead)
                return default(T);
            return (T)property.GetValue(o, null);
        }

        /// <summary>
        /// Writes a public property by name; a null object or a missing or read-only property is
        /// left alone.
        /// </summary>
        public static void SetProperty(object o, string name, object value)
        {
            var property = o == null ? null : o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                return;
            property.SetValue(o, value, null);
        }

        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Clicks the button as a user would: Click is raised and its Command runs.
        /// </summary>
        public static void ButtonClick(Button button)
        {
            var invoke = new ButtonAutomationPeer(button).GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            if (invoke != null)
                invoke.Invoke();
        }

        /// <summary>
        /// Decodes a base64 picture. Empty or undecodable text gives null.
        /// </summary>
        public static BitmapSource MimeToBitmap(string mime)
        {
            if (string.IsNullOrEmpty(mime))
                return null;
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(Convert.FromBase64String(mime.Trim()));
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception e)
            {
                _logger.Warn("Picture could not be decoded: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The picture file as base64. A file that is not a picture gives null.
        /// </summary>
        public static string BitmapToMime(string fileName)
        {
            try
            {
                var bytes = File.ReadAllBytes(fileName);
                BitmapDecoder.Create(new MemoryStream(bytes), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                return Convert.ToBase64String(bytes);
            }
            catch (Exception e)
            {
                _logger.Warn("Picture could not be read: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The picture as base64 of a JPEG.
        /// </summary>
        public static string BitmapToMime(BitmapSource picture)
        {
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(picture));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// The folder that holds the PDF copies of documents waiting for upload; it is created
        /// when missing.
        /// </summary>
        public static string GetCPFolderPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intuit", "CP");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A sort key for two strings: the first is padded so that it sorts before the second
        /// is looked at ("Van", "Zed" comes before "Van Dyke", "Ann").
        /// </summary>
        public static string StringsToKey(string first, string second)
        {
            return (first ?? string.Empty).PadRight(KeyWidth) + (second ?? string.Empty);
        }

        private const int KeyWidth = 64;

        /// <summary>
        /// The pair in ascending order.
        /// </summary>
        public static Tuple<ushort, ushort> Normalize(ushort a, ushort b)
        {
            return a <= b ? Tuple.Create(a, b) : Tuple.Create(b, a);
        }

        /// <summary>
        /// True when the value lies in the range, both ends included.
        /// </summary>
        public static bool Between(ushort value, Tuple<ushort, ushort> range)
        {
            return value >= range.Item1 && value <= range.Item2;
        }

        /// <summary>
        /// Working set, in bytes, of the point-of-sale engine processes beside the shell.
        /// </summary>
        public static long GetMemoryUsedbyPos()
        {
            var current = Process.GetCurrentProcess().Id;
            return Process.GetProcesses()
                .Where(p => p.Id != current && p.ProcessName.StartsWith("QBPOS", StringComparison.OrdinalIgnoreCase))
                .Sum(p => p.WorkingSet64);
        }

        /// <summary>
        /// Checks a receipt design before it is used. False means the design could not be read;
        /// true with xmlChanges left empty means the design needs no change.
        /// </summary>
        public static bool ApplyCompliance(string imageName, string designText, ref string xmlChanges)
        {
            try
            {
                XDocument.Parse(designText ?? string.Empty);
                return true;
            }
            catch (XmlException e)
            {
                _logger.Warn("Design " + imageName + " could not be read: " + e.Message);
                return false;
            }
        }
    }
}
