namespace Intuit.LORVIVIO.Esd
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Forms;

    using WpfImage = System.Windows.Media.Imaging.BitmapImage;

    /// <summary>
    /// A static class provding access to embedded resources (like images and icons) 
    /// as a unified provider regardless if the resource is a file on disk or is 
    /// embedded in external Win32 libraries.
    /// </summary>
    public static class ResourceManager
    {
        /// <summary>
        /// Processes a resource location string and fully qualifies any 
        /// embedded Windows Resource paths.
        /// </summary>
        /// <param name="location">The path to the assebly. If this is an embed ref, then the path will also be qualified</param>
        /// <returns>A qualifed resource location.</returns>
        public static string QualifyLocation(string location)
        {
            ParamValidator.CheckIsNotNullOrEmptyString(location, "location");

            string result = null;
            // Embedded references must be split apart so only the library path is qualified;
            // qualifying the whole string would treat "@" and the ",-id" suffix as part of a file
            // name.
            if (IsWin32EmbeddedResource(location))
            {
                string libraryPath;
                int resourceId;

                ParseWin32ResourceLocation(location, out libraryPath, out resourceId);
                libraryPath = GetFullPath(libraryPath);
                // Rebuilding always writes ",-" before the id, so "@icons.dll,105" comes back as
                // "@<app folder>\icons.dll,-105".
                result = ResourceManager.CreateWin32ResourceLocation(libraryPath, resourceId);
            }
            else
            {
                result = GetFullPath(location);
            }

            return result;
        }

        private static string GetFullPath(string path)
        {
            // the path is rooted, return it as it is
            if (Path.IsPathRooted(path))
            {
                // Rooted paths, including drive-relative ones such as "\apps", are returned
                // unchanged rather than normalized.
                return path;
            }

            // get an absolute path, by appending the partial path to the application's directory
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), path));
        }

        /// <summary>
        /// Retrieves an image resource from the specified location.
        /// </summary>
        /// <param name="location">
        /// The resource's location. 
        /// </param>
        /// <returns>
        /// A frozen System.Windows.Media.Imaging.BitmapImage object representing the resource. 
        /// </returns>
        /// <remarks>
        /// <para>
        /// To specify a embedded win32 resource, type @[path to DLL file],[resource Id] 
        /// example: "@C:\apps\icons.dll,-105"
        /// </para>
        /// </remarks>
        public static WpfImage GetBitImage(string location)
        {
            System.Drawing.Image image = ResourceManager.GetImage(location);
            WpfImage bmpImage = new WpfImage();
            bmpImage.BeginInit();
            // The stream stays referenced by StreamSource and is not disposed; with the default
            // cache option the decoder may read it lazily.
            MemoryStream ms = new MemoryStream();
            // Saving as PNG keeps alpha but drops animation frames from the source image.
            image.Save(ms, ImageFormat.Png);
            ms.Seek(0, SeekOrigin.Begin);
            bmpImage.StreamSource = ms;
            bmpImage.EndInit();
            // Freezing makes the bitmap read-only so it can be used from threads other than the
            // one that created it.
            bmpImage.Freeze();
            return bmpImage;
        }

        /// <summary>
        /// Retrieves an icon resource from the specified location.
        /// </summary>
        /// <param name="location">
        /// The resource's location. 
        /// </param>
        /// <returns>
        /// A frozen System.Windows.Media.Imaging.BitmapImage object representing the resource. 
        /// </returns>
        /// <remarks>
        /// <para>
        /// To specify a embedded win32 resource, type @[path to DLL file],[resource Id] 
        /// example: "@C:\apps\icons.dll,-105"
        /// </para>
        /// </remarks>
        public static WpfImage GetBitIcon(string location)
        {
            System.Drawing.Icon icon = ResourceManager.GetIcon(location);
            WpfImage bmpImage = new WpfImage();
            bmpImage.BeginInit();
            MemoryStream ms = new MemoryStream();
            // Icon.Save writes the .ico format, so the WPF decoder picks one frame of the icon.
            icon.Save(ms);
            ms.Seek(0, SeekOrigin.Begin);
            bmpImage.StreamSource = ms;
            bmpImage.EndInit();
            bmpImage.Freeze();
            return bmpImage;
        }

        /// <summary>
        /// Retrieves an image resource from the specified location.
        /// </summary>
        /// <param name="location">
        /// The resource's location. 
        /// </param>
        /// <returns>
        /// A System.Drawing.Image object representing the resource. 
        /// </returns>
        /// <remarks>
        /// <para>
        /// To specify a embedded win32 resource, type @[path to DLL file],[resource Id] 
        /// example: "@C:\apps\icons.dll,-105"
        /// </para>
        /// </remarks>
        public static System.Drawing.Image GetImage(string location)
        {
            ParamValidator.CheckIsNotNullOrEmptyString(location, "location");

            if (IsWin32EmbeddedResource(location))
            {
                string win32ResourceLibrary;
                int resourceId;

                ResourceManager.ParseWin32ResourceLocation(location, out win32ResourceLibrary, out resourceId);
                return Win32ResourceExtractor.ExtractImage(win32ResourceLibrary, resourceId);
            }
            else
            {
                // Reading into memory first leaves the file unlocked; Image.FromStream requires
                // the stream to stay open for the image's lifetime, so it is not disposed.
                byte[] buffer = File.ReadAllBytes(location);
                MemoryStream stream = new MemoryStream(buffer);
                return Image.FromStream(stream);
            }
        }

        /// <summary>
        /// Retrieves an icon resource from the specified location.
        /// </summary>
        /// <param name="location">
        /// The resource's location. 
        /// </param>
        /// <returns>
        /// A System.Drawing.Icon object representing the resource. 
        /// </returns>
        /// <remarks>
        /// <para>
        /// To specify a embedded win32 resource, type @[path to DLL file],[resource Id] 
        /// example: "@C:\apps\icons.dll,-105"
        /// </para>
        /// </remarks>
        /// <exception cref="System.ArgumentNullException">
        /// When location is null.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// When location is zero length.
        /// </exception>
        /// <exception cref="System.IO.FileNotFoundException">
        /// When the file path specified by location does not exist.
        /// </exception>
        public static System.Drawing.Icon GetIcon(string location)
        {
            ParamValidator.CheckIsNotNullOrEmptyString(location, "location");

            if (IsWin32EmbeddedResource(location))
            {
                string win32ResourceLibrary;
                int resourceId;

                ResourceManager.ParseWin32ResourceLocation(location, out win32ResourceLibrary, out resourceId);
                return Win32ResourceExtractor.ExtractIcon(win32ResourceLibrary, resourceId);
            }
            else
            {
                // A relative path here resolves against the current working directory, not the
                // application folder.
                return new Icon(location);
            }
        }

        /// <summary>
        /// Determines whether the location refers to a resource embedded in a Win32 library.
        /// </summary>
        private static bool IsWin32EmbeddedResource(string location)
        {
            // TrimStart with an empty character array trims whitespace, so leading spaces before
            // "@" are allowed.
            return location.TrimStart(new char[]{}).StartsWith("@");
        }

        /// <summary>
        /// Creates the win32 resource location.
        /// </summary>
        public static string CreateWin32ResourceLocation(string win32ResourceLibrary, int resourceId)
        {
            // The minus sign is part of the format, not the number's sign: id 105 gives
            // "@lib.dll,-105", and a negative id would produce ",--105".
            return "@" + win32ResourceLibrary + ",-" + resourceId;
        }

        /// <summary>
        /// Parses a win32 resource location.
        /// </summary>
        private static void ParseWin32ResourceLocation(string location, out string win32ResourceLibrary, out int resourceId)
        {
            // Splitting on every comma means a library path containing a comma is cut short and
            // the id read from the wrong part; a location without a comma throws
            // IndexOutOfRangeException.
            string[] parts = location.TrimStart(new[] { '@' }).Split(new[] { ',' });
            win32ResourceLibrary = parts[0];
            // Leading minus signs and spaces are stripped, so "-105" and "105" both yield 105; the
            // id is always non-negative after parsing.
            resourceId = int.Parse(parts[1].TrimStart(new[] { '-', ' ' }), System.Globalization.NumberFormatInfo.InvariantInfo);
        }
    }
}
