/*
 * Shared constants for the EMV report code. It holds the two report layout values, report titles
 * for two device models, hex-style key strings named for terminal and card parameters, card scheme
 * identifiers paired with display names, and node names for XML configuration.
 */
namespace QBPOSShell.ViewModel
{
    public class EmvConstants
    {
        /// <summary>
        /// EMVReportProcessorVM casts these to int and picks the tabular layout for 1 and the plain
        /// layout for 2; any other value gets no layout.
        /// </summary>
        public enum ReportFormat
        {
            TabluarType = 1,
            DocumentType = 2
        }

        /// <summary>
        /// Report titles: one configuration report and one public key report for each of two device
        /// models.
        /// </summary>
        public const string BELRANIX350Config            = "BELRANIX 350 Configuration Report";
        public const string BELRANIX350PublicKey         = "BELRANIX 350 Public Key Load Report";
        public const string Lane5000Config          = "Lane 5000 Configuration Report";
        public const string Lane5000PublicKey       = "Lane 5000 Public Key Load Report";
        /// <summary>
        /// Keys are kept as strings in their written form, so comparisons against them are exact
        /// string matches, including case and the 0x prefix.
        /// </summary>
        public const string AIDLabel                = "0x9FFF00";
        public const string AID                     = "0x9F06";
        public const string TermType                = "0x9F35";
        public const string TermCapability          = "0x9F33";
        public const string AddlCapability          = "0x9F40";
        public const string TermCountry             = "0x9F1A";
        public const string TermCurrency            = "0x5F2A";
        public const string TransCurExp             = "0x5F36";
        public const string RandselThrash           = "0x9F812B";
        public const string DefaultDDOL             = "0x9F8124";
        public const string DefaultTDOL             = "0x9F8125";
        public const string RandSelMax              = "0x9F8126";
        public const string RandSelTarget           = "0x9F8127";
        public const string TACDefault              = "0x9F8128";
        public const string TACDenial               = "0x9F8129";
        public const string TACOnline               = "0x9F812A";
        public const string AppVerNum1              = "0x9F09";
        public const string TermFloorLimit          = "0x9F1B";
        public const string CAPK                    = "0x9F22";
        public const string AppVerNum2              = "00x9F09";
        /// <summary>
        /// Each scheme identifier below is a space-separated string, paired by name with a display
        /// string further down; a match needs the same spacing and upper-case letters.
        /// </summary>
        public const string Discover                = "07 A0 00 00 01 52 30 10";
        public const string Amex                    = "06 A0 00 00 00 25 01";
        public const string MasterCard              = "07 A0 00 00 00 04 10 10";
        public const string Visa                    = "07 A0 00 00 00 03 10 10";
        public const string JCB                     = "07 A0 00 00 00 65 10 10";
        public const string Interac                 = "07 A0 00 00 02 77 10 10";
        public const string DiscoverStr             = "Discover";
        public const string AmexStr                 = "American Express";
        public const string MasterCardStr           = "Master Card";
        public const string VisaStr                 = "Visa";
        public const string JCBStr                  = "JCB";
        public const string InteracStr              = "Interac";

        /// <summary>
        /// RID holds the same string as AID, and KeyIndex below holds the same string as CAPK, so a
        /// lookup by value cannot tell the two names in each pair apart.
        /// </summary>
        public const string RID                     = "0x9F06";
        public const string CheckSum                = "0x9F8121";
        public const string KeyModules              = "0x9F8123";
        public const string KeyExponent             = "0x9F8122";

        public const string KeyIndex                = "0x9F22";

        /// <summary>
        /// Node names for three sections of the XML configuration; the L5000-suffixed pair below
        /// names the nodes for the second device model.
        /// </summary>
        public const string XMLConfigKeysNode       = "0x1000";
        public const string XMLCapkKeysNode         = "0x1100";
        public const string XMLGeneralKeysNode      = "0x1300";

        public const string XMLGeneralKeysNodeL5000 = "0x9F918801";
        public const string XMLAID_PARAMETERSL5000  = "0xBF918800";



        // Strings to include in CLESS_DATA XML File
        public const string CLESS_TRANSACTION_LIMIT = "0x9F92810D";
        public const string CLESS_FLOOR_LIMIT = "0x9F92810F";
        public const string CLESS_CVM_REQUIRED_LIMIT = "0x9F92810E";
        /// <summary>
        /// This constant and CLESS_MASTER_MSD_VERSION_NUMBER hold the same string, so a value
        /// stored under one key is also found under the other.
        /// </summary>
        public const string CLESS_AMEX_TERMINAL_CAPABILITIES = "0x9F6D";
        public const string CLESS_VISA_TTQ = "0x9F66";
        public const string CLESS_MASTER_MSD_VERSION_NUMBER = "0x9F6D";
        public const string CLESS_INTERAC_RECEIPT_LIMIT = "0x9F5D";
        public const string CLESS_INTERAC_MERCHANT_TYPE = "0x9F58";
        public const string CLESS_CARD_DATA_INPUT_CAPABILITY = "0x9F918523";
        public const string CLESS_SECURITY_CAPABILITY = "0x9F918524";
        public const string CLESS_MCHIP_CVM_CAPABILITY_CVM_REQUIRED = "0x9F918525";
        public const string CLESS_MCHIP_CVM_CAPABILITY_CVM_NOT_REQUIRED = "0x9F918526";
    }   
}
