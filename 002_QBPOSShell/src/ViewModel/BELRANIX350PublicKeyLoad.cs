/*
 * Builds the lines of an EMV public key load report from an XML string and hands them to a report
 * viewer. The constructor stores the XML and calls InitalizeKeys, which fills the tag-to-label map
 * and then runs ReadXMLValues. The whole report is therefore built during construction, and Print
 * only displays it. ReadXMLValues uses XmlDataReader to pull the config entries (tag 0x1000) and
 * CAPK entries (tag 0x1100). It writes the header, then for each config entry appends the CAPK
 * entries whose RID matches. All methods append to the shared reportContentList, which is never
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.WorkstationInformation;
using System.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using WorkstationInfo = Intuit.LORVIVIO.BusinessLogic.Model.WorkstationInfo;
using QBPOSShell.ViewModel.EMV;
using ZenvoVel.Logging;

namespace QBPOSShell.ViewModel
{
    public class BELRANIX350PublicKeyLoad
    {
        /// <summary>
        /// Maps CAPK tag codes to their printed labels; InitalizeKeys fills it before ReadXMLValues
        /// looks anything up.
        /// </summary>
        Dictionary<string, string> dictionaryData;
        XmlDataReader xdr;
        /// <summary>
        /// Report lines in output order, each a string, where a "\n" entry is a blank separator
        /// line; Print passes it unchanged to the viewer.
        /// </summary>
        ArrayList reportContentList;
        List<Dictionary<string, string>> PinPadData;
        Preferences _preferences;
        private Logger _LoggerInstance;
        public string emvContactXML; //To hold the Public Key values from POSV , in XML String format
        
        #region Constructor
        /// <summary>
        /// initalize the public key data, logger, preferences etc
        /// </summary>
        /// <param name="xmlStr"></param>
        public BELRANIX350PublicKeyLoad(string xmlStr)
        {
            reportContentList = new ArrayList();
            _LoggerInstance = new Logger(GetType());
            dictionaryData = new Dictionary<string, string>();
            _preferences = ComponentContextProvider.Context.Resolve<Preferences>();

            // Must be set before InitalizeKeys, because the XML is read inside that call.
            emvContactXML = xmlStr;
            InitalizeKeys();//Read keys from the input XML string and Intialize the List with that values.

        }

        #endregion

        /// <summary>
        /// Retrieve the input XML and Intialize the public key values 
        /// for holding the xml values
        /// </summary>
        public void ReadXMLValues()
        {
            _LoggerInstance.Debug("Reading EMV Parameter for Public Key Load Report");
            //Read input xml as a string and load it with the XML reader
            xdr = new XmlDataReader(emvContactXML);
            //Reading the File 'CONFIG KEYS' node
            _LoggerInstance.Debug("Reading config keys node from XML");
            PinPadData = new List<Dictionary<string, string>>();
            // Adds one tag-to-text dictionary per child of the 0x1000 node; if nothing matches or
            // parsing fails, the list stays empty and no report lines, not even the header, are
            // added.
            xdr.nodeRead(PinPadData, "0x1000");
            if(PinPadData!=null && PinPadData.Count>0)
            {
                PrintHeader();
                List<Dictionary<string, string>> selectedCAPKKeys;
                //Reading the File 'CAPK KEYS' node
                List<Dictionary<string, string>> C_TAG_CAKEYS = new List<Dictionary<string, string>>();
                _LoggerInstance.Debug("Reading CAPK keys node from XML");
                xdr.nodeRead(C_TAG_CAKEYS, "0x1100");
                if (C_TAG_CAKEYS != null && C_TAG_CAKEYS.Count > 0)
                {
                    // GetCAPKKeys cuts each config entry's 0x9F06 value to characters 3 through
                    // 17, trims it and compares it with trimmed CAPK RIDs, so two config entries
                    // with the same RID list the same keys twice.
                    foreach (Dictionary<string, string> capdata in PinPadData)
                    {
                        //Retrieve the Selected CAK Keys
                        selectedCAPKKeys = xdr.GetCAPKKeys(C_TAG_CAKEYS, capdata);

                        foreach (Dictionary<string, string> pinpad in selectedCAPKKeys)
                        {
                            foreach (KeyValuePair<string, string> kvp in pinpad)
                            {

                                // 0x9F8121 values are left out of the report; every other tag must
                                // be one of the four mapped in InitalizeKeys, or the lookup below
                                // throws KeyNotFoundException.
                                if (kvp.Key != "0x9F8121")
                                {
                                    string headerValue = dictionaryData[kvp.Key];
                                    reportContentList.Add(headerValue);
                                    if (kvp.Key == "0x9F8123")
                                    {
                                        // CRLF is not special in a regex, so this is a literal
                                        // split that gives one report line per piece: "AB\r\nCD"
                                        // adds "AB" and "CD", and a value without CRLF adds one
                                        // line.
                                        string[] result = System.Text.RegularExpressions.Regex.Split(kvp.Value.ToString(), "\r\n");
                                        foreach (string val in result)
                                        {
                                            reportContentList.Add(val);
                                        }
                                    }
                                    else
                                    {
                                        string dbValue = kvp.Value.ToString();
                                        reportContentList.Add(dbValue);
                                    }
                                }
                            }
                            // Separates one key's block from the next.
                            reportContentList.Add("\n");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A second call throws ArgumentException on the duplicate Add.
        /// </summary>
        public void InitalizeKeys()
        {
            dictionaryData.Add("0x9F06", "RID");
            dictionaryData.Add("0x9F22", "KEY INDEX");
            dictionaryData.Add("0x9F8123", "KEY MODULES");
            dictionaryData.Add("0x9F8122", "KEY EXPONENT");

            // Must come after the map setup, since ReadXMLValues looks up labels in
            // dictionaryData.
            ReadXMLValues();
        }

        /// <summary>
        /// Invoke the Print Viewer Method to Print the Public Key Load Report
        /// </summary>
        public void Print()
        {
            // Any device other than Lane5000 gets the BELRANIX 350 title.
            _LoggerInstance.Debug("Invoke Print Module to Print Public Key Load Reportt");

            //Display the Print Viewer for 5000/350 Reports
            ComponentContextProvider.Context.Resolve<ShellVM>().TopOverlay
                            .ShowViewModel("", new EMVReportViewerVM(ComponentContextProvider.Context, ComponentContextProvider.Context.Resolve<ShellVM>().DlgOverlay, reportContentList, _preferences.Hardware.PinPadDevice == PinPadDeviceEnum.Lane5000 ? "Lane 5000 Public Key Load Report" : "BELRANIX 350 Public Key Load Report", EmvConstants.ReportFormat.DocumentType));
        }
        /// <summary>
        /// Runs only after config entries were found, so these lines come before any key lines.
        /// </summary>
        public void PrintHeader()
        {
            string merchantInfo = null;
            reportContentList.Add("            EMV PUBLIC KEY LOAD REPORT          ");
            reportContentList.Add("\n");

            IWorkstationInfoBusinessLogic workStationInfo = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().Workstation;
            // The terminal line is skipped when either the workstation logic or its info is null.
            if (workStationInfo != null)
            {
                WorkstationInfo wsInfo = workStationInfo.GetWorkstationInfo();
                if (wsInfo != null)
                {
                    reportContentList.Add("Terminal ID      " + wsInfo.WSNo);
                }
            }
            IComponentContext context = ComponentContextProvider.Context;
            KeyValueStorage preferences = context.Resolve<KeyValueStorage>();
            // A null value from storage leaves out the Merchant ID line.
            merchantInfo = preferences["MerchantAccountNumber"];
            if (merchantInfo != null)
            {
                reportContentList.Add("Merchant ID      " + merchantInfo);
            }
            reportContentList.Add("\n");
            DateTime dtInfo = System.DateTime.Now;
            // "d" gives the short date and "T" the long time, both in the current culture.
            reportContentList.Add(dtInfo.ToString("d") + "             " + dtInfo.ToString("T"));
            reportContentList.Add("\n");
            return;
        }
    }
}
