/*
 * Builds the lines of an EMV configuration report from a PIN pad's contact EMV parameter XML and,
 * when one is given, its contactless XML, then shows them in a report viewer. All the work runs
 * from the constructor: it resolves services from the shared component context, stores the XML
 * strings and calls InitalizeKeys. InitalizeKeys fills the tag-to-label map and then calls
 * ReadXMLValues. ReadXMLValues reads the AID, general and CAPK nodes with XmlDataReader, writes
 * the header through PrintHeader, and appends one section per AID of comma-separated label and
 * value strings to reportContentList. Print is meant to run after construction and hands that list
 * to EMVReportViewerVM.
 */
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Esd;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QBPOSShell.ViewModel
{
    public class Lane5000EMVConfig
    {
        #region Constants

        /// <summary>
        /// These AID strings are matched with Contains against AID text from the contactless XML,
        /// so they must keep the same spaced hex-byte layout as the XML values or no branch below
        /// will match.
        /// </summary>
        public const string American_Express_AID = "A0 00 00 00 25 01";

        public const string Visa_Credit_or_Debit_or_Easy = "A0 00 00 00 03 10 10";

        public const string VISA_US_COMMON_DEBIT_AID = "A0 00 00 00 98 08 40";

        public const string VISA_ELECTRON_AID = "A0 00 00 00 03 20 10";

        public const string VISA_INTERLINK_AID = "A0 00 00 00 03 30 10";

        public const string MASTERCARD_PAYPASS_AID = "A0 00 00 00 04 10 10";

        public const string MAESTRO_PAYPASS_AID = "A0 00 00 00 04 30 60";

        public const string MAESTRO_PAYPASS_FOR_DEBIT_AID = "A0 00 00 00 04 22 03";

        public const string INTERAC_AID = "A0 00 00 02 77 10 10";

        #endregion

        #region Variables

        private XmlDataReader xdr;

        /// <summary>
        /// One dictionary per AID entry read from the "0x1000" node, keyed by tag text such as
        /// "0x9F06".
        /// </summary>
        private List<Dictionary<string, string>> pinPadData;

        /// <summary>
        /// Maps XML tag keys to report labels. Only tags found here are printed from an AID entry,
        /// and the label text is what appears in the report's first column.
        /// </summary>
        private Dictionary<string, string> dictConfig = new Dictionary<string, string>();

        /// <summary>
        /// Stays null until ReadXMLValues gets past its first two node reads; after that it holds
        /// the report rows in the order they are appended.
        /// </summary>
        private ArrayList reportContentList;

        private IComponentContext _context;

        private KeyValueStorage _kvs;

        private Preferences _preferences;

        public string emvContactXML;

        private Logger _LoggerInstance;

        public string emvContactLessXML;

        public string deviceName;
        #endregion

        #region Constructor

        /// <summary>
        /// The constructor does all the parsing, so a new instance is needed for each report; a
        /// second call to InitalizeKeys would throw because Dictionary.Add rejects keys that
        /// already exist.
        /// </summary>
        public Lane5000EMVConfig(string xmlStr, string xmlStrEMVCLESS, string device)
        {
            _context = ComponentContextProvider.Context;
            _kvs = _context.Resolve<KeyValueStorage>();
            _preferences = _context.Resolve<Preferences>();
            _LoggerInstance = new Logger(this.GetType());
            emvContactXML = xmlStr;
            emvContactLessXML = xmlStrEMVCLESS;
            deviceName = device;
            InitalizeKeys();
        }
        #endregion

        #region Methods

        public void InitalizeKeys()
        {

            // "00x9F09" is not read from the XML; it only supplies the label for the fixed "App
            // Ver Num 2, N/A" row written for each AID.
            dictConfig.Add("Label", "Label");
            dictConfig.Add("0x9FFF00", "AID Label");
            dictConfig.Add("0x9F06", "AID");
            dictConfig.Add("0x9F35", "Term Type");
            dictConfig.Add("0x9F33", "Term Capability");
            dictConfig.Add("0x9F40", "Addl Capability");
            dictConfig.Add("0x9F1A", "Term Country");
            dictConfig.Add("0x5F2A", "Term Currency");
            dictConfig.Add("0x5F36", "Trans Curr Exp");
            dictConfig.Add("0x9F812B", "RandSel Thresh");
            dictConfig.Add("0x9F8124", "Default DDOL");
            dictConfig.Add("0x9F8125", "Default TDOL");
            dictConfig.Add("0x9F8126", "RandSel Max");
            dictConfig.Add("0x9F8127", "RandSel Target");
            dictConfig.Add("0x9F8128", "TAC Default");
            dictConfig.Add("0x9F8129", "TAC Denial");
            dictConfig.Add("0x9F812A", "TAC Online");
            dictConfig.Add("0x9F09", "App Ver Num 1");
            dictConfig.Add("0x9F1B", "Term Floor Lim");
            dictConfig.Add("0x9F22", "CAPK");
            dictConfig.Add("00x9F09", "App Ver Num 2");
            dictConfig.Add("0x9F92810F", "CTLS Floor Limit");
            dictConfig.Add("0x9F92810D", "CTLS Trans Limit");
            dictConfig.Add("0x9F92810E", "CTLS Req CVMLim");
            dictConfig.Add("0x9F66", "VISA TTQ");
            dictConfig.Add("0x9F6D", "MSD Version Num");
            dictConfig.Add("0x9F5D", "CTLS Recpt Req Lim");
            dictConfig.Add("0x9F58", "Merchant Type");
            dictConfig.Add("0x9F918525", "CTLS TermCapCVMR");
            dictConfig.Add("0x9F918526", "CTLS TermCapCVMN");
            // ReadXMLValues needs dictConfig filled first, because it indexes dictConfig directly
            // for the three general tags and for several contactless labels.
            ReadXMLValues();
        }

        public void ReadXMLValues()
        {
            _LoggerInstance.Debug("Reading EMV Parameter for Configuration Report");
            xdr = new XmlDataReader(emvContactXML);
            _LoggerInstance.Debug("Reading config keys node from XML");
            pinPadData = new List<Dictionary<string, string>>();        // stores list of AID
            // If there are no AID entries, the method returns before reportContentList is created,
            // and the list stays null.
            xdr.nodeRead(pinPadData, "0x1000");
            if (pinPadData == null || pinPadData.Count == 0)
                return;
            List<string> otherListItems = new List<string>();
            List<Dictionary<string, string>> keysReadData = new List<Dictionary<string, string>>();
            _LoggerInstance.Debug("Reading General keys node from XML");
            xdr.nodeRead(keysReadData, "0x1300");
            if (keysReadData == null || keysReadData.Count == 0)
                return;

            // From the general keys node, only terminal type, terminal capability and additional
            // capability are kept; they are repeated in every AID section below.
            foreach (Dictionary<string, string> dict in keysReadData)
            {
                foreach (KeyValuePair<string, string> pair in dict)
                {
                    if (pair.Key == "0x9F35" || pair.Key == "0x9F33" || pair.Key == "0x9F40")
                        otherListItems.Add(dictConfig[pair.Key] + "," + pair.Value.ToString());
                }
            }

            // The list is created only after both earlier reads succeed. If the CAPK read below
            // comes back empty, the report holds just the header and the two version rows.
            reportContentList = new ArrayList();

            PrintHeader();
            reportContentList.Add("EMV Kernel Ver , ");
            reportContentList.Add("Application Ver," + string.Format("{0} {1}", "Quickbooks Desktop Point of Sale", VersionManager.CurrentVersion));

            List<Dictionary<string, string>> keysReadData1 = new List<Dictionary<string, string>>();
            _LoggerInstance.Debug("Reading CAPK keys node from XML");
            xdr.nodeRead(keysReadData1, "0x1100");
            if (keysReadData1 == null || keysReadData1.Count == 0)
                return;
            // Each AID section follows a fixed order: a newline row, the mapped tags of the entry,
            // the three general rows, the fixed rows, an optional contactless block, and then the
            // CAPK rows.
            foreach (Dictionary<string, string> pinPadDict in pinPadData)
            {
                reportContentList.Add("\n");
                // Gets the CAPK entries that go with this AID from the CAPK node; they are printed
                // after the contactless block.
                var capkList = xdr.GetCAPKKeys(keysReadData1, pinPadDict);
                foreach (KeyValuePair<string, string> pair in pinPadDict)
                {
                    if (dictConfig.ContainsKey(pair.Key))
                    {
                        string str = null;
                        str = dictConfig[pair.Key] + "," + pair.Value.ToString();
                        reportContentList.Add(str);
                    }
                }
                foreach (var item in otherListItems)
                {
                    reportContentList.Add(item);
                }

                reportContentList.Add(dictConfig["00x9F09"] + ", N/A");

                reportContentList.Add("Allow PIN Bypass, N");

                reportContentList.Add("Partial Select, Y");

                // A non-empty contactless string is parsed again for each AID, and a new reader is
                // built on every pass of the loop.
                if (emvContactLessXML != "")
                {
                    // When contactless XML is present, every AID entry must carry "0x9F06";
                    // otherwise this indexer throws KeyNotFoundException out of the constructor.
                    string aidString = pinPadDict["0x9F06"];
                    var keysReadData2 = new List<Dictionary<string, string>>();
                    XmlDataReader xdr1 = new XmlDataReader(emvContactLessXML);
                    _LoggerInstance.Debug("Reading config keys node from contactless XML");
                    keysReadData2 = new List<Dictionary<string, string>>();
                    xdr1.nodeRead(keysReadData2, "0xBF918800");
                    if (keysReadData2 != null && keysReadData2.Count > 0)
                    {
                        reportContentList.Add(" , ---------- Contactless ------------");
                        foreach (Dictionary<string, string> contActdict in keysReadData2)
                        {
                            if (contActdict.ContainsKey("0x9F06"))
                            {
                                string str_AidCTLS = contActdict["0x9F06"];
                                // Match is by substring: the contact AID text must contain the
                                // contactless AID. Example: "A0 00 00 00 03 10 10" matches a
                                // contactless entry with the same bytes.
                                if (aidString.Contains(str_AidCTLS))
                                {
                                    // The three TAC rows come from the contact AID entry, while
                                    // the floor, transaction and CVM limits after them come from
                                    // the matching contactless entry.
                                    if (pinPadDict.ContainsKey("0x9F8128"))
                                        reportContentList.Add(dictConfig["0x9F8128"] + "," + pinPadDict["0x9F8128"]);

                                    if (pinPadDict.ContainsKey("0x9F8129"))
                                        reportContentList.Add(dictConfig["0x9F8129"] + "," + pinPadDict["0x9F8129"]);

                                    if (pinPadDict.ContainsKey("0x9F812A"))
                                        reportContentList.Add(dictConfig["0x9F812A"] + "," + pinPadDict["0x9F812A"]);

                                    if (contActdict.ContainsKey("0x9F92810F"))
                                        reportContentList.Add(dictConfig["0x9F92810F"] + "," + contActdict["0x9F92810F"]);

                                    if (contActdict.ContainsKey("0x9F92810D"))
                                        reportContentList.Add(dictConfig["0x9F92810D"] + "," + contActdict["0x9F92810D"]);

                                    if (contActdict.ContainsKey("0x9F92810E"))
                                        reportContentList.Add(dictConfig["0x9F92810E"] + "," + contActdict["0x9F92810E"]);

                                    if (str_AidCTLS.Contains(American_Express_AID))
                                    {
                                        //MSD 
                                        if (contActdict.ContainsKey("0x9F6D"))
                                        {
                                            // Rules for the 0x9F6D value: "40" enables only MSD,
                                            // "80" enables both MSD and EMV, and any other value
                                            // disables both. If the tag is missing, no row is
                                            // written and the loop ends at the final break below.
                                            if (contActdict["0x9F6D"] == "40")
                                            {
                                                reportContentList.Add("Enable ExPay MSD,Y");
                                                // Each of these breaks ends the loop over
                                                // contactless entries, not just the if block, so at
                                                // most one contactless entry is reported per AID.
                                                break;
                                            }
                                            else if (contActdict["0x9F6D"] == "80")
                                            {
                                                reportContentList.Add("Enable ExPay MSD,Y");
                                                reportContentList.Add("Enable ExPay EMV,Y");
                                                break;
                                            }
                                            else
                                            {
                                                reportContentList.Add("Enable ExPay MSD,N");
                                                reportContentList.Add("Enable ExPay EMV,N");
                                                break;
                                            }
                                        }
                                    }
                                    else if (str_AidCTLS.Contains(Visa_Credit_or_Debit_or_Easy)
                                        || str_AidCTLS.Contains(VISA_US_COMMON_DEBIT_AID)
                                        || str_AidCTLS.Contains(VISA_ELECTRON_AID)
                                        || str_AidCTLS.Contains(VISA_INTERLINK_AID))
                                    {
                                        if (contActdict.ContainsKey("0x9F66"))
                                        {
                                            reportContentList.Add(dictConfig["0x9F66"] + "," + contActdict["0x9F66"]);
                                            break;
                                        }
                                    }
                                    else if (str_AidCTLS.Contains(MASTERCARD_PAYPASS_AID)
                                             || str_AidCTLS.Contains(MAESTRO_PAYPASS_AID)
                                             || str_AidCTLS.Contains(MAESTRO_PAYPASS_FOR_DEBIT_AID))
                                    {
                                        if (contActdict.ContainsKey("0x9F6D"))
                                            reportContentList.Add(dictConfig["0x9F6D"] + "," + contActdict["0x9F6D"]);

                                        // Each CVM row joins three tag values with single spaces.
                                        // The first two are shared; the third is 0x9F918525 for
                                        // one row and 0x9F918526 for the other, and each row is
                                        // written only if all three of its tags exist.
                                        if (contActdict.ContainsKey("0x9F918523") && contActdict.ContainsKey("0x9F918524") && contActdict.ContainsKey("0x9F918525"))
                                        {
                                            string cvmString = contActdict["0x9F918523"] + " " + contActdict["0x9F918524"] + " " + contActdict["0x9F918525"];
                                            reportContentList.Add(dictConfig["0x9F918525"] + "," + cvmString);
                                        }

                                        if (contActdict.ContainsKey("0x9F918523") && contActdict.ContainsKey("0x9F918524") && contActdict.ContainsKey("0x9F918526"))
                                        {
                                            string cvmString = contActdict["0x9F918523"] + " " + contActdict["0x9F918524"] + " " + contActdict["0x9F918526"];
                                            reportContentList.Add(dictConfig["0x9F918526"] + "," + cvmString);
                                        }
                                        if (contActdict.ContainsKey("0x9F918523"))
                                        {
                                            var hex9F918523Value = contActdict["0x9F918523"].Trim();
                                            try
                                            {
                                                if (hex9F918523Value.Length > 0)
                                                {
                                                    // Only the first hex digit of the value is examined.
                                                    var hexChar = hex9F918523Value[0].ToString();
                                                    string binaryvalue = "";
                                                    // The base 2 string is padded to four digits, so
                                                    // bits are read by fixed position.
                                                    // For hex 'A' the result is "1010", where [1] is '0'
                                                    // and [2] is '1'. For hex '2' the result is "0010".
                                                    binaryvalue = Convert.ToString(Convert.ToInt32(hexChar, 16), 2).PadLeft(4, '0');
                                                    // Position 1 is the 4s bit and position 2 the 2s
                                                    // bit. Example: '6' gives "0110", so both rows are
                                                    // added; '8' gives "1000", so neither is.
                                                    if (binaryvalue[1] == '1')
                                                        reportContentList.Add("Enable MChip ,Y");
                                                    if (binaryvalue[2] == '1')
                                                        reportContentList.Add("Enable MStripe ,Y");
                                                }
                                                break;
                                            }
                                            catch { break; }
                                        }
                                    }
                                    else if (str_AidCTLS.Contains(INTERAC_AID))
                                    {
                                        if (contActdict.ContainsKey("0x9F5D"))
                                            reportContentList.Add(dictConfig["0x9F5D"] + "," + contActdict["0x9F5D"]);

                                        // Merchant Type
                                        if (contActdict.ContainsKey("0x9F58"))
                                            reportContentList.Add(dictConfig["0x9F58"] + "," + contActdict["0x9F58"]);

                                    }
                                    // Reached for matches that no earlier break ended, so the
                                    // first matching contactless entry always ends the search for
                                    // this AID.
                                    break;
                                }
                            }
                        }

                    }
                }
                _LoggerInstance.Debug("Contactless emv parameter file not available  in database");
                reportContentList.Add(" , ---------- CAPK ------------");
                // CAPK numbering restarts at 1 for each AID. Example: two "0x9F22" entries give
                // the rows "CAPK1  Index,<value>", "CAPK1  Exp Date,  ", "CAPK2  Index,<value>"
                // and "CAPK2  Exp Date,  ", with the expiry column left blank.
                int x = 1;
                foreach (Dictionary<string, string> capkdict in capkList)
                {
                    foreach (KeyValuePair<string, string> pair in capkdict)
                    {

                        if (pair.Key == "0x9F22")
                        {
                            reportContentList.Add(dictConfig[pair.Key] + x.ToString() + "  Index," + pair.Value.ToString());
                            reportContentList.Add(dictConfig[pair.Key] + x.ToString() + "  Exp Date,  ");
                            x++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Must run after reportContentList is created, since it appends to it; ReadXMLValues calls
        /// it right after creating the list.
        /// </summary>
        public void PrintHeader()
        {
            var merchantId = _kvs["MerchantAccountNumber"];
            var workstationBusinessLogicProvider = _context.Resolve<Intuit.LORVIVIO.BusinessLogic.BusinessLogicProvider>();
            var workStationInfo =
                workstationBusinessLogicProvider.Workstation;
            reportContentList.Add("EMV CONFIGURATION REPORT");
            reportContentList.Add("\n");
            // The terminal ID row is written only when both the workstation object and its info
            // are non-null; the merchant row is skipped when the stored account number is null.
            if (workStationInfo != null)
            {
                var workstationInfo = workStationInfo.GetWorkstationInfo();
                if (workstationInfo != null)
                {
                    reportContentList.Add("Terminal ID," + workstationInfo.WSNo);
                }
            }
            if (merchantId != null)
            {
                reportContentList.Add("Merchant ID," + merchantId);
            }
            reportContentList.Add("\n");
            DateTime currentDateTime = DateTime.Now;
            // Date and time go into one comma-separated row, using the current culture's short
            // date ("d") and long time ("T") formats.
            reportContentList.Add(currentDateTime.ToString("d") + "," + currentDateTime.ToString("T"));
            reportContentList.Add("\n");
        }

        /// <summary>
        /// Passes reportContentList as it is; it can be null if ReadXMLValues returned before
        /// creating it. The title says BELRANIX 350 for any device that is not Lane5000.
        /// </summary>
        public void Print()
        {
            _LoggerInstance.Debug("Invoke Print Module to Print EMV Configuration Report");
            // The viewer is shown on the shell's top overlay and is given the dialog overlay as
            // well; the report list and the chosen title are passed in, and the layout is tabular.
            _context.Resolve<ShellVM>().TopOverlay.ShowViewModel<string>("",
                                       new QBPOSShell.ViewModel.EMV.EMVReportViewerVM(ComponentContextProvider.Context,
                                           _context.Resolve<ShellVM>().DlgOverlay,
                                           reportContentList,
                                           _preferences.Hardware.PinPadDevice == Intuit.LORVIVIO.QBPOSInterop.PinPadDeviceEnum.Lane5000 ? "Lane 5000 Configuration Report" : "BELRANIX 350 Configuration Report",
                                             EmvConstants.ReportFormat.TabluarType));
        }

        #endregion
    }
}
