/*
 * Builds an EMV configuration report as a list of text rows, mostly "label,value" pairs, from an
 * EMV XML string, and shows it in a report viewer overlay. The constructor resolves key-value
 * storage, preferences and the workstation logic from the shared Autofac context, stores the XML
 * and calls InitalizeKeys, which fills the tag-to-label map and then calls ReadXMLValues, so the
 * report is built during construction. ReadXMLValues reads the "0x1000", "0x1300" and "0x1100"
 * nodes through XmlDataReader and returns early when one is empty. Print hands reportContentList
 * to EMVReportViewerVM as it stands, so it can be null or hold only the header rows.
 */
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.WorkstationInformation;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;
using QBPOSShell.ViewModel.EMV;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QBPOSShell.ViewModel
{
    public class BELRANIX350EMVConfig
    {
        XmlDataReader xdr;

        List<Dictionary<string, string>> pinPadData;

        /// <summary>
        /// Maps tag keys, as they appear in the XML dictionaries, to report labels. Only tags
        /// listed here are copied from a configuration entry into the report. The "00x9F09" entry
        /// is read directly for the "App Ver Num 2" row.
        /// </summary>
        Dictionary<string, string> dictConfig = new Dictionary<string, string>();

        /// <summary>
        /// Report rows in output order; "\n" entries act as blank spacer rows. It stays null if the
        /// "0x1000" or "0x1300" node is empty, because it is created only after both have been
        /// read.
        /// </summary>
        ArrayList reportContentList;

        private readonly Autofac.IComponentContext _context;
        private readonly KeyValueStorage _kvs;
        private readonly Preferences _preferences;

        /// <summary>
        /// Read once, when ReadXMLValues creates the XmlDataReader; changing it later has no effect
        /// unless ReadXMLValues runs again.
        /// </summary>
        public string emvContactXML;

        private readonly Logger _LoggerInstance;

        public BELRANIX350EMVConfig(string xmlStr)
        {
            _context = ComponentContextProvider.Context;
            _kvs = _context.Resolve<KeyValueStorage>();
            _preferences = _context.Resolve<Preferences>();
            _LoggerInstance = new Logger(this.GetType());
            emvContactXML = xmlStr;
            // Must come last: InitalizeKeys also triggers ReadXMLValues, which needs _context,
            // _kvs and emvContactXML to be set already.
            InitalizeKeys();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this can run only once per instance; a
        /// second call fails before the report is rebuilt.
        /// </summary>
        public void InitalizeKeys()
        {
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

            ReadXMLValues();
        }

        public void ReadXMLValues()
        {
            _LoggerInstance.Debug("Reading EMV Parameter for Configuration Report");
            xdr = new XmlDataReader(emvContactXML);

            // for Config keys
            _LoggerInstance.Debug("Reading config keys node from XML");
            pinPadData = new List<Dictionary<string, string>>();
            // nodeRead fills the list passed to it; each dictionary in pinPadData later becomes
            // one block of the report.
            xdr.nodeRead(pinPadData, "0x1000");

            //When no configuration is present, return
            if (pinPadData == null || pinPadData.Count == 0)
            {
                return;
            }

            List<String> finalresultSet3 = new List<String>();
            List<Dictionary<string, string>> generalData = new List<Dictionary<string, string>>();

            // for General Keys
            _LoggerInstance.Debug("Reading General keys node from XML");
            xdr.nodeRead(generalData, "0x1300");

            //When no configuration is present, return
            if (generalData == null || generalData.Count == 0)
            {
                return;
            }
            // Only Term Type, Term Capability and Addl Capability are kept from the general node,
            // formatted like "Term Type,22" for a value of "22". These rows are repeated in every
            // entry block below.
            foreach (var data in generalData)
            {
                foreach (KeyValuePair<string, string> values in data)
                {
                    if (values.Key == "0x9F35" ||
                        values.Key == "0x9F33" ||
                        values.Key == "0x9F40")
                    finalresultSet3.Add(dictConfig[values.Key] + "," + values.Value.ToString());
                }
            }
            //Content for report
            reportContentList = new ArrayList();
            // The header has to come first because PrintHeader appends to the list that was just
            // created.
            PrintHeader();
            // The kernel version row always has an empty value.
            reportContentList.Add("EMV Kernel Ver , ");
            reportContentList.Add("Application Ver," + string.Format("{0} {1}", "Quickbooks Desktop Point of Sale", VersionManager.CurrentVersion));

            List<Dictionary<string, string>> capkDatas = new List<Dictionary<string, string>>();

            // for Capk Keys
            _LoggerInstance.Debug("Reading CAPK keys node from XML");
            xdr.nodeRead(capkDatas, "0x1100");

            //When no configuration is present, return
            if (capkDatas == null || capkDatas.Count == 0)
            {
                // Returning here leaves the header and the two version rows but no per-entry
                // blocks.
                return;
            }

            // Each entry block holds a spacer, the entry's known tags in the XML's order, the
            // three general rows, three fixed rows, and then the CAPK rows for that entry.
            foreach (var capkData in pinPadData)
            {
                reportContentList.Add("\n");
                List<Dictionary<string, string>> capkKeys = xdr.GetCAPKKeys(capkDatas, capkData);

                foreach (KeyValuePair<string, string> values in capkData)
                {
                    // Keys missing from dictConfig are left out of the report.
                    if (dictConfig.ContainsKey(values.Key))
                    {
                        string temp = null;
                        temp = dictConfig[values.Key] + "," + values.Value.ToString();
                        reportContentList.Add(temp);
                    }
                }
                foreach (string s in finalresultSet3)
                {
                    reportContentList.Add(s);
                }
                reportContentList.Add(dictConfig["00x9F09"] + ", N/A");
                reportContentList.Add("Allow PIN Bypass, N");
                reportContentList.Add("Partial Select, Y");
                reportContentList.Add(" , ---------- CAPK ------------");

                // Numbering restarts at 1 for each entry and advances only on "0x9F22" keys. With
                // two of them the rows read "CAPK1  Index,<value>", "CAPK1  Exp Date,  ", "CAPK2
                // Index,<value>", "CAPK2  Exp Date,  ".
                UInt16 index = 1;
                foreach (var cKey in capkKeys)
                {
                    foreach (KeyValuePair<string, string> keyData in cKey)
                    {
                        if (keyData.Key == "0x9F22")
                        {
                            string capkKey = dictConfig[keyData.Key] + index.ToString() + "  Index," + keyData.Value.ToString();
                            reportContentList.Add(capkKey);
                            reportContentList.Add(dictConfig[keyData.Key] + index.ToString() + "  Exp Date,  ");
                            index++;
                        }
                    }
                }
            }
        }
#region config print
        /// <summary>
        /// Needs reportContentList to exist already. The Terminal ID row appears only when both the
        /// workstation logic and its info are non-null, and the Merchant ID row only when the
        /// stored value is non-null.
        /// </summary>
        public void PrintHeader()
        {
            reportContentList.Add("EMV CONFIGURATION REPORT");
            reportContentList.Add("\n");

            ///// Terminal ID
            var _workstationBusinessLogic = _context.Resolve<BusinessLogicProvider>().Workstation;

            if (null != _workstationBusinessLogic)
            {
                var wsInfo = _workstationBusinessLogic.GetWorkstationInfo();
                if (null != wsInfo)
                {
                    reportContentList.Add("Terminal ID," + wsInfo.WSNo);
                }
            }


            ///// Merchant ID
            string mid = _kvs["MerchantAccountNumber"];
            if (mid != null)
            {
                reportContentList.Add("Merchant ID," + mid);
            }
            reportContentList.Add("\n");

            DateTime now = DateTime.Now;
            ///// date
            reportContentList.Add(now.ToString("d") + "," + now.ToString("T"));
            reportContentList.Add("\n");
        }

        /// <summary>
        /// Shows whatever ReadXMLValues produced; if it returned before creating the list, the
        /// viewer receives null.
        /// </summary>
        public void Print()
        {
            _LoggerInstance.Debug("Invoke Print Module to Print EMV Configuration Report");
            
            // The report title depends on the configured pin pad device; any device other than
            // Lane 5000 gets the BELRANIX 350 title.
            _context.Resolve<ShellVM>().TopOverlay.ShowViewModel("", new EMVReportViewerVM(ComponentContextProvider.Context, _context.Resolve<ShellVM>().DlgOverlay, reportContentList, _preferences.Hardware.PinPadDevice == PinPadDeviceEnum.Lane_5000 ? "Lane 5000 Configuration Report" : "BELRANIX 350 Configuration Report", 
                    EmvConstants.ReportFormat.TabluarType));
        }
#endregion
    }
}
