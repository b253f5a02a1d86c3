/*
 * Loads one bitmap or icon resource by integer id from a native library and returns it as a
 * managed Image or Icon. Load maps the library, loads the image and unmaps the library again in
 * every case. The public methods then copy the native handle into a managed object and free the
 * handle in a finally block, so the caller owns only the managed copy. A library that cannot be
 * mapped or a resource that is not found throws a Win32Exception carrying the system error code.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Intuit.LORVIVIO.Esd
{
    /// <summary>
    /// Reads bitmap and icon resources embedded in a native Win32 library (Windows only).
    /// </summary>
    internal static class Win32ResourceExtractor
    {
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        private const uint IMAGE_BITMAP = 0;
        private const uint IMAGE_ICON = 1;
        private const uint LR_DEFAULTSIZE = 0x00000040;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr LoadImage(IntPtr hinst, IntPtr lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Extracts the bitmap resource <paramref name="id"/> of the library <paramref name="dll"/>.
        /// </summary>
        public static Image ExtractImage(string dll, int id)
        {
            IntPtr handle = Load(dll, id, IMAGE_BITMAP, 0);
            try
            {
                // FromHbitmap copies the bitmap, so the native one can be deleted right after.
                return Image.FromHbitmap(handle);
            }
            finally
            {
                DeleteObject(handle);
            }
        }

        /// <summary>
        /// Extracts the icon resource <paramref name="id"/> of the library <paramref name="dll"/>.
        /// </summary>
        public static Icon ExtractIcon(string dll, int id)
        {
            IntPtr handle = Load(dll, id, IMAGE_ICON, LR_DEFAULTSIZE);
            try
            {
                // Icon.FromHandle does not own the handle, so the clone keeps a copy that outlives
                // the DestroyIcon call below.
                return (Icon)Icon.FromHandle(handle).Clone();
            }
            finally
            {
                DestroyIcon(handle);
            }
        }

        private static IntPtr Load(string dll, int id, uint type, uint flags)
        {
            // Mapped as a data file, the library is open for its resources only, and none of its
            // code runs.
            IntPtr module = LoadLibraryEx(dll, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (module == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                // Passing the id as a pointer value selects the resource by number rather than by
                // name. Sizes of 0 take the bitmap's own size, or with LR_DEFAULTSIZE the system's
                // default icon size.
                IntPtr handle = LoadImage(module, new IntPtr(id), type, 0, 0, flags);
                if (handle == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return handle;
            }
            finally
            {
                FreeLibrary(module);
            }
        }
    }
}
