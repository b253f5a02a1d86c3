/*
 * Opens a compiled help file through the itss COM storage and reads its "$FIftiMain" stream. When
 * that stream exists, it builds a FullTextSearch from it plus a TopicEntry list decoded from four
 * table streams. ChmFullText owns the storage and ReadStream owns each stream, and both release
 * their COM object in finally. Each stream is read whole into a byte array. A missing stream
 * becomes null, and the decoders turn null or out-of-range data into empty lists or empty strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// A help topic: its title and its page in the compiled help file.
    /// </summary>
    public class TopicEntry
    {
        public string Title { get; set; }
        public string Url { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>
    /// Reads the full-text index and the topic table of a compiled help file through the Windows
    /// help storage (itss.dll), so this works on Windows only.
    /// </summary>
    public class ChmFile
    {
        /// <summary>
        /// COM matches methods to slots by their order, so these must keep this order; only the
        /// leading slots are declared because only these are called.
        /// </summary>
        [ComImport, Guid("0000000b-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IStorage
        {
            void CreateStream(string name, int mode, int reserved1, int reserved2, out IStream stream);
            void OpenStream(string name, IntPtr reserved1, int mode, int reserved2, out IStream stream);
        }

        [ComImport, Guid("88CC31DE-27AB-11D0-9DF9-00A0C922E6EC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IITStorage
        {
            void StgCreateDocfile(string name, int mode, int reserved, out IStorage storage);
            void StgCreateDocfileOnILockBytes(IntPtr lockBytes, int mode, int reserved, out IStorage storage);
            [PreserveSig] int StgIsStorageFile(string name);
            [PreserveSig] int StgIsStorageILockBytes(IntPtr lockBytes);
            void StgOpenStorage(string name, IntPtr priority, int mode, IntPtr exclude, int reserved, out IStorage storage);
        }

        /// <summary>
        /// Creating this class creates the COM object with this CLSID, and the cast to IITStorage
        /// in ChmFullText queries it for that interface.
        /// </summary>
        [ComImport, Guid("5D02926A-212E-11D0-9DF9-00A0C922E6EC")]
        class ITStorage
        {
        }

        const int StgmReadShareDenyWrite = 0x20;

        public FullTextSearch ChmFullText(string chmPath)
        {
            IStorage storage;
            ((IITStorage)new ITStorage()).StgOpenStorage(chmPath, IntPtr.Zero, StgmReadShareDenyWrite, IntPtr.Zero, 0, out storage);
            try
            {
                var index = ReadStream(storage, "$FIftiMain");
                // With no "$FIftiMain" stream the topic streams are never read and the caller gets
                // null.
                return index == null ? null : new FullTextSearch(index, ReadTopics(storage));
            }
            finally
            {
                Marshal.ReleaseComObject(storage);
            }
        }

        /// <summary>
        /// #TOPICS has 16 bytes a topic: the title's offset in #STRINGS at 4 and the entry in
        /// #URLTBL at 8, whose URL offset in #URLSTR (at 8) points 8 bytes before the URL text.
        /// </summary>
        static List<TopicEntry> ReadTopics(IStorage storage)
        {
            var topics = ReadStream(storage, "#TOPICS");
            var strings = ReadStream(storage, "#STRINGS");
            var urlTable = ReadStream(storage, "#URLTBL");
            var urlStrings = ReadStream(storage, "#URLSTR");
            var result = new List<TopicEntry>();
            // A trailing part shorter than 16 bytes is ignored, so a 40-byte #TOPICS gives two
            // topics; a null #TOPICS gives an empty list.
            for (int pos = 0; topics != null && pos + 16 <= topics.Length; pos += 16)
            {
                var titleOffset = BitConverter.ToInt32(topics, pos + 4);
                // The urlEntry + 12 bound covers the four-byte read at urlEntry + 8: an entry of
                // 24 in a 36-byte #URLTBL reads bytes 32 to 35.
                var urlEntry = BitConverter.ToInt32(topics, pos + 8);
                result.Add(new TopicEntry
                {
                    Title = ReadString(strings, titleOffset),
                    Url = urlTable != null && urlEntry >= 0 && urlEntry + 12 <= urlTable.Length
                        ? ReadString(urlStrings, BitConverter.ToInt32(urlTable, urlEntry + 8) + 8) : ""
                });
            }
            return result;
        }

        static string ReadString(byte[] data, int offset)
        {
            if (data == null || offset < 0 || offset >= data.Length)
                return "";
            // A string ends at a zero byte or at the end of the data: offset 5 with the next zero
            // at 9 gives four bytes.
            var end = Array.IndexOf(data, (byte)0, offset);
            return Encoding.UTF8.GetString(data, offset, (end < 0 ? data.Length : end) - offset);
        }

        static byte[] ReadStream(IStorage storage, string name)
        {
            IStream stream;
            try
            {
                // Only opening is guarded: a missing stream gives null, while failures in Stat or
                // Read propagate.
                storage.OpenStream(name, IntPtr.Zero, StgmReadShareDenyWrite, 0, out stream);
            }
            catch (COMException)
            {
                return null;
            }
            try
            {
                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                stream.Stat(out stat, 1);
                var data = new byte[stat.cbSize];
                stream.Read(data, data.Length, IntPtr.Zero);
                return data;
            }
            finally
            {
                Marshal.ReleaseComObject(stream);
            }
        }
    }
}
