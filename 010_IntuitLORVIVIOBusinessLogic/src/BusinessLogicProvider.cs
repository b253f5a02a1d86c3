/*
 * Holds one instance of each data-access service used by the business layer and gives every one of
 * them the shared database connection. The parameterless constructor leaves all twelve service
 * properties null until Init runs. Init reads the connection from the DbConnectionManager
 * singleton. On the first call it creates each service; on later calls it keeps the service and
 * rebinds it through SetDBConnection. DbConnectionManager.Instance.Init must therefore have
 * succeeded before Init is called. The second constructor builds eight services from a given
 * manager and leaves the other four unset.
 */
using Intuit.LORVIVIO.BusinessLogic.Invntory;
using Intuit.LORVIVIO.BusinessLogic.Navigation;
using ZenvoVel.Logging;
using Intuit.LORVIVIO.BusinessLogic.MobileSync;
using Intuit.LORVIVIO.BusinessLogic.Customers;
using Intuit.LORVIVIO.BusinessLogic.Receipt;
using Intuit.LORVIVIO.BusinessLogic.EMVParameters;
using Intuit.LORVIVIO.BusinessLogic.WorkstationInformation;
using Intuit.LORVIVIO.BusinessLogic.Employees;
using Intuit.LORVIVIO.BusinessLogic.PaymentsAuthInfo;
using Intuit.LORVIVIO.BusinessLogic.Layout;
using Intuit.LORVIVIO.BusinessLogic.DocumentDesign;
using Intuit.LORVIVIO.BusinessLogic.MTLProcessor;

namespace Intuit.LORVIVIO.BusinessLogic
{
    public class BusinessLogicProvider
    {
        #region private var
        private readonly Logger _logger;
        #endregion private var

        #region props
        /// <summary>
        /// Setters are private, so only this class assigns these properties. Once a service exists,
        /// later Init calls keep the same object and only swap its connection, so references that
        /// callers took earlier stay in use.
        /// </summary>
        public IInventoryBusinessLogic InventoryLogic { get; private set; }
        public ILayoutData LayoutData { get; private set; }
        public IMobileSyncBusinessLogic MobileSyncLogic { get; private set; }
        public ICustomerBusinessLogic CustomerLogic { get; private set; }
        public INavigationTraceBusinessLogic NavigationBusinessLogic { get; private set; }
        public IReceiptBusinessLogic Receipt { get; private set; }
        public IEMVParameterBusinessLogic EMVParameter { get; private set; }
        public IWorkstationInfoBusinessLogic Workstation { get; private set; }
        public IEmployeeBusinessLogic Employee { get; private set; }
        public IPaymentsAuthInfoBusinessLogic PaymentsAuthInfo { get; private set; }
        public IDocumentDesignLogic DocumentDesignLogic { get; private set; }
        public IMTLProcessorLogic MTLProcessorLogic { get; private set; }
        #endregion props

        #region methods
        /// <summary>
        /// Creates only the logger; every service property stays null until Init is called.
        /// </summary>
        public BusinessLogicProvider()
        {
            _logger = new Logger(GetType());
        }

        /// <summary>
        /// Must run after DbConnectionManager.Instance.Init has opened a connection, and again
        /// after every reconnect, because DbConnectionManager.Init builds a new Database object
        /// each time and services keep the old one until they are rebound here. If the manager is
        /// closed or never connected, DbConnection is null and each service is given null.
        /// </summary>
        public void Init()
        {
            _logger.Debug("****Start BusinessLogicProvider.Init()***");
            // The same pattern repeats for all twelve services. A null property means the service
            // was never built, so it is constructed with the current connection. Otherwise the
            // existing object keeps its state and SetDBConnection only replaces its Database
            // reference.
            if (InventoryLogic == null)
                InventoryLogic = new InventoryBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                InventoryLogic.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if(MobileSyncLogic == null)
                MobileSyncLogic = new MobileSyncBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                MobileSyncLogic.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (CustomerLogic == null)
                CustomerLogic = new CustomerBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                CustomerLogic.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (NavigationBusinessLogic == null)
                NavigationBusinessLogic = new NavigationTraceBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                NavigationBusinessLogic.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (Receipt == null)
                Receipt = new ReceiptBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                Receipt.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (EMVParameter == null)
                EMVParameter = new EMVParameterBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                EMVParameter.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (Workstation == null)
                Workstation = new WorkstationInfoBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                Workstation.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (Employee == null)
                Employee = new EmployeeBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                Employee.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (PaymentsAuthInfo == null)
                PaymentsAuthInfo = new PaymentsAuthInfoBusinessLogic(DbConnectionManager.Instance.DbConnection);
            else
                PaymentsAuthInfo.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (LayoutData == null)
                LayoutData = new LayoutData(DbConnectionManager.Instance.DbConnection);
            else
                LayoutData.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (DocumentDesignLogic == null)
                DocumentDesignLogic = new DocumentDesignLogic(DbConnectionManager.Instance.DbConnection);
            else
                DocumentDesignLogic.SetDBConnection(DbConnectionManager.Instance.DbConnection);
            if (MTLProcessorLogic == null)
                MTLProcessorLogic = new MTLProcessorLogic(DbConnectionManager.Instance.DbConnection);
            else
                MTLProcessorLogic.SetDBConnection(DbConnectionManager.Instance.DbConnection);

            _logger.Debug("****End BusinessLogicProvider.Init()***");
        }

        /// <summary>
        /// Builds the Inventory, MobileSync, Customer, NavigationTrace, Receipt, PaymentsAuthInfo,
        /// Employee and LayoutData services from the given manager's connection. EMVParameter,
        /// Workstation, DocumentDesignLogic and MTLProcessorLogic stay null until Init runs, and a
        /// later Init rebinds the eight to DbConnectionManager.Instance's connection, not to the
        /// manager passed here.
        /// </summary>
        public BusinessLogicProvider(DbConnectionManager connectionManager)
        {
            _logger = new Logger(GetType());
            InventoryLogic = new InventoryBusinessLogic(connectionManager.DbConnection);
            MobileSyncLogic = new MobileSyncBusinessLogic(connectionManager.DbConnection);
            CustomerLogic = new CustomerBusinessLogic(connectionManager.DbConnection);
            NavigationBusinessLogic = new NavigationTraceBusinessLogic(connectionManager.DbConnection);
            Receipt = new ReceiptBusinessLogic(connectionManager.DbConnection);
            PaymentsAuthInfo = new PaymentsAuthInfoBusinessLogic(connectionManager.DbConnection);
            Employee = new EmployeeBusinessLogic(connectionManager.DbConnection);
            LayoutData = new LayoutData(connectionManager.DbConnection);
        }
        #endregion methods
    }
}
