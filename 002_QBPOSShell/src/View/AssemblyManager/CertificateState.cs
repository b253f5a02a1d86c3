using System;
using System.Runtime.InteropServices;

namespace QBPOSShell.View.AssemblyManager
{
    /// <summary>
    /// NoCert is accepted while InvalidCert is rejected, so a certificate that cannot be checked
    /// ends up in one of two opposite outcomes.
    /// </summary>
    public enum CertificateState
    {
        /// <summary>
        /// No certificates are found
        /// </summary>
        /// <remarks>Assume that certificates that are not checkable will be accepted</remarks>
        CsNoCert,
        
        /// <summary>
        /// The certificate is Valid
        /// </summary>
        CsGoodCert,
        
        /// <summary>
        /// The certificate is not valid - could not be verified correctly
        /// </summary>
        /// <remarks>Reject certificates that are not checkable</remarks>
        CsInvalidCert,

        /// <summary>
        /// The certificate is expired
        /// </summary>
        CsExpiredCert
    }

    /// <summary>
    /// The file's Authenticode signature, read without a window so the add-on list can use it too.
    /// </summary>
    internal static class CertificateFile
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WinTrustData pWVTData);

        // Checks the file's Authenticode signature over its contents, not only the signer chain.
        internal static bool IsFileSignatureValid(string fileName)
        {
            var fileInfo = new WinTrustFileInfo
            {
                cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo)),
                pcwszFilePath = fileName
            };
            IntPtr pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                var data = new WinTrustData
                {
                    cbStruct = Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = 2,    // WTD_UI_NONE
                    dwUnionChoice = 1, // WTD_CHOICE_FILE
                    pFile = pFile
                };
                var action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
