/*
 * Computes a seven-digit checksum of config JSON and compares it with a value stored, encrypted,
 * under the file's checksum key. GenerateChecksumFromJsonContent strips whitespace, braces, quotes
 * and the checksum entry itself from the text, then hashes the rest with GetChecksum. It reports a
 * match only when the result equals the value returned by Decrypt.DecryptString. Bad JSON or a bad
 * checksum field comes back as a result carrying a marker string, not as an exception.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Intuit.LORVIVIO.DynamicConfigEngine.Utils
{
    /// <summary>
    /// Checksum holds either the computed value or a marker such as BAD_JSON_DATA. The parser reads
    /// only IsChecksumOk.
    /// </summary>
    class ChecksumInfoForJson
    {
        public String Checksum { get; set; }
        public bool IsChecksumOk { get; set; }
    }
    class Checksum
    {

        /// <summary>
        /// Null and empty input each get a fixed seven-character result. Any other input has a
        /// fixed suffix appended before hashing.
        /// </summary>
        public static string GetChecksum(string word)
        {
            if (word == null)
            {
                return "0000000";
            }

            var wordLength = word.Length;
            if (wordLength == 0)
            {
                return "9999999";
            }

            word = word + "25041978";
            wordLength = word.Length;

            // Starts from the length and walks each character code. Codes divisible by 5 are
            // added, and all others multiply. In an unchecked context a product can wrap negative,
            // and then 9999999 is added back.
            long sum = wordLength;
            long divid = 9999999;
            int i;
            int charact;

            for (i = 0; i < wordLength; i++)
            {
                charact = word[i];
                if (charact % 5 == 0)
                {
                    sum = sum + charact;
                }
                else
                {
                    sum = sum * charact;
                }
                if (sum < 0)
                {
                    sum = sum + divid;
                }
            }

            if (sum < 0)
            {
                sum = sum + divid;
            }

            if (sum < 0)
            {
                // A sum that is still negative after the additions is flipped to positive, so the
                // digit string has no minus sign.
                sum = -1 * sum;
            }

            int chksumLength = 7;
            // Keeps exactly seven digits. Example: 12345 is padded to 9912345, and 123456789 keeps
            // its last seven digits, 3456789.
            var chksum = sum.ToString().PadLeft(chksumLength, '9');
            wordLength = chksum.Length;
            chksum = chksum.Substring(wordLength - chksumLength, chksumLength);

            return chksum;
        }

        public static ChecksumInfoForJson GenerateChecksumFromJsonContent(string json)
        {
            Dictionary<string, Object> jsonObj = null;
            try
            {
                jsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Object>>(json);
            }
            catch (Exception)
            {
                return new ChecksumInfoForJson { Checksum = "BAD_JSON_DATA", IsChecksumOk = false };
            }
            string checkSumValue = string.Empty;
            string actualChecksum = string.Empty;
            try
            {
                // Takes the value of the first property inside the checksum object, whatever its
                // name. The later removal of checksum:value: expects that property to be named
                // value.
                var checkSumObj = (Newtonsoft.Json.Linq.JContainer)jsonObj["checksum"];
                checkSumValue = checkSumObj.First.First.ToString();

                if (string.IsNullOrEmpty(checkSumValue))
                {
                    return new ChecksumInfoForJson { Checksum = "NO_CHECKSUM_FIELD", IsChecksumOk = false };
                }
                actualChecksum = Decrypt.DecryptString(checkSumValue);
                if (string.IsNullOrEmpty(actualChecksum))
                {
                    return new ChecksumInfoForJson { Checksum = "NO_CHECKSUM_FIELD", IsChecksumOk = false };
                }
            }
            catch (Exception)
            {
                return new ChecksumInfoForJson { Checksum = "NO_CHECKSUM_FIELD", IsChecksumOk = false };
            }

            // Normalisation makes the hash ignore formatting and quote style. After stripping, the
            // stored entry reads checksum:value:<stored>, and it is removed so the stored value is
            // not part of its own input.
            json = json.Replace("\n", "");
            json = json.Replace("\r", "");
            json = json.Replace("\t", "").Replace(" ", "");
            json = json.Replace("{", "").Replace("}", "");
            json = json.Replace("'", "").Replace("\"", "");

            var serverChecksumString = "checksum:value:" + checkSumValue;
            json = json.Replace(serverChecksumString, "");


            var clientChecksum = Checksum.GetChecksum(json);

            // Exact ordinal comparison against the decrypted stored value.
            return new ChecksumInfoForJson { Checksum = clientChecksum, IsChecksumOk = string.Equals(clientChecksum, actualChecksum, StringComparison.Ordinal) };
        }

        public static string GetChecksum(String[] words)
        {
            // Joins with # before hashing, so the words a and b hash the same as the single string
            // a#b.
            string sentence = string.Join("#", words);
            return Checksum.GetChecksum(sentence);
        }

        public static string GetChecksumOfPair(String word1, String word2)
        {
            return Checksum.GetChecksum(word1 + "#" + word2);
        }
    }
}
