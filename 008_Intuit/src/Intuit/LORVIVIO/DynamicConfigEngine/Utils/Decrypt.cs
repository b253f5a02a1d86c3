using System;
using System.Security.Cryptography;

namespace Intuit.LORVIVIO.DynamicConfigEngine.Utils
{   
    /// <summary>
    /// Decrypts base64 RSA ciphertext with the embedded key blob.
    /// </summary>
    class Decrypt
    {
        /// <summary>
        /// Must hold a base64 CSP key blob that includes the private key. ImportCspBlob accepts no
        /// other format.
        /// </summary>
        private const string DecryptionKey = "<RSA_KEY_BLOB_BASE64>";
        
        /// <summary>
        /// Returns an empty string on any failure, such as bad base64, a wrong key or a padding
        /// mismatch. A failure therefore looks the same as empty plaintext.
        /// </summary>
        public static string DecryptString(string data)
        {
            string result = string.Empty;
            try
            {
                //Create a new instance of CspParameters.  Pass
                //13 to specify a DSA container or 1 to specify
                //an RSA container.  The default is 1.
                System.Security.Cryptography.CspParameters cspParams = new System.Security.Cryptography.CspParameters();
                cspParams.ProviderType = 1;
                //Create a new instance of RSACryptoServiceProvider.
                //Pass the CspParameters class to use the 
                //key from the key container.
                System.Security.Cryptography.RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);
                // Decrypt with false uses PKCS#1 v1.5 padding, not OAEP, so the data must have
                // been encrypted with the same padding.
                try
                {
                    // Import the key blob and decrypt the data.
                    rsaKey.ImportCspBlob(Convert.FromBase64String(DecryptionKey));
                    //We need to convert the encrypted base64 string to bytes
                    byte[] encryptedData = Convert.FromBase64String(data);

                    //Call the decrypt method passing the encrypted bytes and padding length
                    byte[] plainText = rsaKey.Decrypt(encryptedData, false);

                    //Convert the array of bytes to string
                    result = System.Text.Encoding.UTF8.GetString(plainText, 0, plainText.Length);
                }
                finally
                {
                    if(rsaKey != null)
                        rsaKey.Dispose();
                }
            }
            catch (Exception)
            {
                // We can log this exception but as of now it is not implemented.
            }
            return result;
        }
    }
}
