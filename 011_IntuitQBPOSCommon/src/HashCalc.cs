/*
 * Returns to COM callers a Base64 SHA-1 hash of the input with a shared static token appended,
 * ASCII-encoded first.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;


namespace Intuit.QBPOS.Common
{
    [Guid("3DDACB5C-410D-4C18-8C58-C5733265A3DB"), ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	/// <summary>
    /// IHashCalc interface declaration for the COM-POS
    /// </summary>
    public interface IHashCalc
    {
        string CalcHash(string source);
    }

    [Guid("0C16F8B0-59D2-4A09-A024-61278E88A349")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class HashCalc : IHashCalc
    {
        public String CalcHash(String source)
        {
            // A null source hashes just the token; non-ASCII characters become '?'.
            byte[] data = ASCIIEncoding.ASCII.GetBytes(source + ImsToken);
            SHA1 sha = new SHA1Cng();
            sha.ComputeHash(data);
            // The 20-byte digest encodes to 28 Base64 characters.
            return Convert.ToBase64String(sha.Hash);
        }

        /// <summary>
        /// Mutable, so changing it changes every later hash.
        /// </summary>
        public static String ImsToken = "YOUR_IMS_TOKEN";
    }
}
