using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Intuit.LORVIVIO.Logging;
using Intuit.LORVIVIO.QBOEConnector.Model;
using Intuit.LORVIVIO.QBOEConnector.Sync;
using Microsoft.Win32;
using QboSharp;
using QboSharp.Model;
using QUri = System.Uri;
using System;
using System.Xml.Linq;
namespace Intuit.LORVIVIO.QBOEConnector
{
    /// IQBOEConnector.Synchronize function takes this enum to select the entity area.
    [ComVisible(true)]
    public enum SyncArea
    {
        /// POSCustomer synchronize: Customers
        Customers,
        /// POSVendor synchronize: Vendors
        Vendors,
        /// POSReceipt synchronize: Receipts
        Receipts,
        /// POSVoucher synchronize: Vouchers
        Vouchers
    }

    /// <summary>
    /// ActiveX logic
    /// </summary>
    [Guid("E2A53737-A2CA-4ecb-8C37-6650315D4D68")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQBOESyncCallback
    {
        /// <summary>
        /// Get POS Entry by SID.
        /// PlugIn use this function to check if the entry is existed in POS DB already.
        /// For POSCustomer, it will calls POSPlugIn.GetCustomer().
        /// POSPlugIn must implement the function and return an entry(if found) in XML format. 
        /// The returned XML format should match the input of IQBOEConnector.Synchronize.
        /// All child element should be wrapped in &lt;!CDATA[]&gt;
        /// 
        /// NOTE: Exceptions in COM Callback will fail the Synchronize call silently. 
        /// </summary>
        /// <param name="sid">POS Key</param>
        /// <returns></returns>
        string GetSingleEntryBySid(long sid);

        /// <summary>
        /// Get POS Entry by QBO ID.
        /// PlugIn use this function to check if the QBO entry is synchronized in POS DB already.
        /// POSPlugIn must implement the function and return an entry in XML format (if found). 
        /// The returned XML format should match the input of IQBOEConnector.Synchronize.
        /// All child element should be wrapped in &lt;!CDATA[]&gt;
        /// 
        /// <param name="qboId">QBO ID</param>
        /// <returns></returns>
        string GetSingleEntryByQboId(uint qboId);

        /// <summary>
        /// Report Sync status (progress).
        /// </summary>
        /// <param name="stage">Purpose of the callback</param>
        /// <param name="value">depending on the purpose</param>
        void ReportProgress(string stage, int value);
    }

    /// <summary>
    /// ActiveX interface
    /// </summary>
    [Guid("07832371-702A-4301-A2DD-5A7153F35D9C")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQBOEConnector
    {
        bool IsReal { get; set; }
        bool IsAuthenticated { get; }
        string Activate();
        void SetActivation(string activationInfo);
        string GetAccessToken(string userName, string password);
        void SetAccessToken(string authenticationInfo);
        string LastError { get; }
        string AvailableCompanies();
        void SetCompany(string baseUri, string companyId);

        /// <summary>
        /// Synchronize data with QBO via QBOEConnector.
        /// </summary>
        /// <param name="syncArea">POS entity type to be synchronized</param>
        /// <param name="input">list of entries from POS, in XML format</param>
        /// <param name="callback">your implementation of IQBOESyncCallback interface to enhance the sync process</param>
        /// <returns>Error message</returns>
        string Synchronize(SyncArea syncArea, string input, IQBOESyncCallback callback);
    }

    /// <summary>
    /// COM-creatable class exposing only IQBOEConnector (ClassInterfaceType.None). Activate and
    /// GetAccessToken report failure by returning null and setting LastError instead of throwing.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("78D7FC5A-3B36-4e1f-A117-E11BDF38346D")]
    public class QBOEConnector : IQBOEConnector
    {
        string _lastError;
        private readonly Container _container;
        /// <summary>
        /// The container below is built from this same instance. Company, activation and token
        /// settings made through this class apply to the client it receives.
        /// </summary>
        private readonly RestSharpOE _rest = new RestSharpOE("YOUR_APP_KEY", "YOUR_APP_SECRET");

        /// <summary>
        /// LastError is only ever set, never cleared, so it is meaningful only right after a null
        /// return.
        /// </summary>
        public string LastError
        {
            get { return _lastError; }
            private set { _lastError = value; }
        }
        public RestSharpOE Rest
        {
            get { return _rest; }
        }

        /// <summary>
        /// Forwards straight to the REST client; this class keeps no copy.
        /// </summary>
        public bool IsReal
        {
            get { return _rest.IsReal; }
            set { _rest.IsReal = value; }
        }

        public bool IsAuthenticated
        {
            get { return _rest.IsAuthenticated; }
        }

        public QBOEConnector()
        {
            // Field initializers run before the constructor body, so _rest already exists when the
            // container is built.
            _container = new Container(_rest);

            // Replaces the process-wide log factory each time a connector is constructed, so all
            // LogManager loggers go to debug output.
            LogManager.GetLog = type => new DebugLog(type);
        }

        public void SetCompany(string baseUri, string companyId)
        {
            // Later REST calls use this company. The values are not checked here.
            _rest.SelectedCompany = new UserCompanyMap { BaseURI = baseUri, CompanyId = companyId };
        }

        public string Synchronize(SyncArea syncArea, string input, IQBOESyncCallback callback)
        {
            // COM callers can pass any integer as the enum. The default case throws for values
            // outside the four areas.
            switch (syncArea)
            {
                case SyncArea.Customers: return Synchronize<POSCustomer>(input, callback);
                case SyncArea.Vendors: return null;
                case SyncArea.Receipts: return null;
                case SyncArea.Vouchers: return null;
                default: throw new ArgumentOutOfRangeException("syncArea");
            }
        }

        string Synchronize<TPOS>(string input, IQBOESyncCallback callback) where TPOS : POSEntity
        {
            // A synchronizer is resolved from the container on every call, not cached.
            var datum = _container.Resolve<ISynchronizer<TPOS>>();

            return datum.Synchronize(input, callback);
        }

        public string AvailableCompanies()
        {
            // Only the first emission of GetCompanies is used. First throws on an empty sequence,
            // and unlike Activate this method lets the exception reach the COM caller.
            var companies = _rest.GetCompanies().First();
            // Output shape is Companies/Company/(Id, Name, BaseUri).
            var xmlCompanies = new XElement("Companies",
                                            from c in companies
                                            select
                                                new XElement("Company",
                                                             new XElement("Id", c.CompanyId),
                                                             new XElement("Name", c.CompanyName),
                                                             new XElement("BaseUri", c.BaseURI)));
            return xmlCompanies.ToString();
        }

        public string Activate()
        {
            try
            {
                // Returns the first activation result as text, or null with the message stored in
                // LastError on any failure.
                return _rest.Activate().First().ToString();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return null;
            }
        }

        public void SetActivation(string activationInfo)
        {
            // The string is handed to KeyAndSecret as is. Any exception it raises goes to the COM
            // caller, not LastError.
            _rest.SetActivation(new KeyAndSecret(activationInfo));
        }

        public string GetAccessToken(string userName, string password)
        {
            try
            {
                // Same failure rule as Activate: null return plus LastError.
                return _rest.GetAccessToken(userName, password).First().ToString();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return null;
            }
        }

        public void SetAccessToken(string authenticationInfo)
        {
            // As with SetActivation, errors from KeyAndSecret propagate to the caller.
            _rest.SetAccessToken(new KeyAndSecret(authenticationInfo));
        }
    }

    /// <summary>
    /// DLL interface (for use from unmanaged code)
    /// This is a test to see if we can use the ActiveX interface to indirectly call the managed code.
    /// </summary>
    static class UnmanagedExports
    {
        /// <summary>
        /// The out value is marshalled as a COM interface pointer, so unmanaged callers receive an
        /// IQBOEConnector reference.
        /// </summary>
        static void CreateQboeInstance([MarshalAs(UnmanagedType.Interface)]out IQBOEConnector instance)
        {
            instance = new QBOEConnector();
        }
    }
}
