/*
 * Static settings for the OAuth helper: production and pre-production app tokens and identity
 * names, an app offering id, and a list of consumer names.
 */
using System.Collections.Generic;

namespace Intuit.LORVIVIO.OAuthHelper
{
    class Constants
    {
        public static string OAUTH2_PROD_APPTOKEN = "YOUR_PROD_APP_TOKEN";

        public static string OAUTH2_PRE_PROD_APPTOKEN = "YOUR_PRE_PROD_APP_TOKEN";

        public static string APP_OFFERING_ID = "YOUR_APP_OFFERING_ID";

        public static string APP_PRE_PROD_IDENTITY = "POS-System-OAuth-Token-Pre-Prod";

        public static string APP_PROD_IDENTITY = "POS-System-OAuth-Token-Prod";

        /// <summary>
        /// One list instance is shared by every reader, so any Add or Remove through this field
        /// changes it for all callers.
        /// </summary>
        public static List<string> WHITELISTED_CONSUMERS = new List<string>() { "QBPOS-DELPHI-SHELL", "QBPOS-IPD-LOADER", "QBPOS-DRT-TOOL", "QBPOS-MTL-TOOL" };

    }
}
