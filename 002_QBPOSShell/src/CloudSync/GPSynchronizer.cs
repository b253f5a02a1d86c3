/*
 * Keeps point-of-sale records and a web store in step. It reaches the POS through
 * POSService.RESTQuery with XML and the web side through POSRest. Start checks that syncing is
 * enabled, then for every realm flow value runs SyncAWS, which chains departments, inventory,
 * images and receipts in that order. Each of the first three repeats a query from a stored time
 * marker, saves web changes into the POS, and uploads pending local records in chunks once a round
 * comes back empty; receipts are only downloaded. Markers live in fields and in KeyValueStorage,
 * and the static POSService.IsSyncEnabledforDownLoadandSave flag, when true, makes the phases stop
 * and store where they got to.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Xml.Linq;
using Autofac;
using Intuit.LORVIVIO.BusinessLogic;
using Intuit.LORVIVIO.BusinessLogic.Model;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.Common.AnalyticsLogging;
using Intuit.LORVIVIO.QBPOSInterop.ACL;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.WebStorage;
using Intuit.LORVIVIO.WebStorage.Model;
using ZenvoVel.Logging;
using QBPOSShell.Properties;
using Department = Intuit.LORVIVIO.WebStorage.Model.Department;
using KeyValueStorage = Intuit.LORVIVIO.QBPOSInterop.KeyValueStorage;

namespace QBPOSShell.CloudSync
{
    public class GPSynchronizer
    {
        /// <summary>
        /// Templates for the ShellOnly trace lines: ShellRcvdLog takes the web record count, the
        /// pluralised noun and the marker used for the query, and ShellReadLog takes the local
        /// count and noun. Log sends ShellOnly messages only to the debug logger.
        /// </summary>
        private const string ShellRcvdLog = "{0} {1} received from Mobile Sync (marker {2})";
        private const string ShellReadLog = "{0} {1} read from POS";

        private readonly Logger _logger;
        private readonly POSService _service;
        private readonly KeyValueStorage _kvs;
        private readonly POSRest _webStorage;
        /// <summary>
        /// High-water marks of ServerLastUpdatedTime for each record kind. Start loads the
        /// department, item, image and receipt marks from KeyValueStorage, the Save methods raise
        /// them as records land in the POS, and each phase queries from its mark plus one second.
        /// They are written back in round-trip ("o") format so that GetMarker's RoundtripKind parse
        /// restores the same DateTimeKind.
        /// </summary>
        private DateTime _departmentsMarker;
        private DateTime _itemsMarker;
        private DateTime _imagesMarker;
        private DateTime _receiptsMarker;
        private DateTime _settingsMarker;
        private readonly RealmFlow _realmFlow;
        /// <summary>
        /// Upload chunk sizes, read from the application settings and lowered to the maxima below
        /// in the constructor. Rx Buffer needs a count above zero, so a configured size of zero or
        /// less makes the matching upload fail.
        /// </summary>
        private int item_bulk_upload_size;
        private int image_bulk_upload_size;
        private int department_bulk_upload_size;
        /// <summary>
        /// Result of parsing the enabled value from KeyValueStorage in Start; when it is false,
        /// Start logs an error and returns a single false without syncing.
        /// </summary>
        private bool IsGoPaymentRoleAvailable = false;
        /// <summary>
        /// Per-phase completion flags. Each is set false when its phase is built, then set from the
        /// size of every fetched round, and read by that phase's TakeWhileInclusive condition to
        /// end its Repeat loop.
        /// </summary>
        private bool _completereceiptsSync;
        private bool _completeDepartmentsSync;
        private bool _completeInventorySync;
        private bool _completeImagesSync;

        protected IComponentContext Container;
        /// <summary>
        /// Role permission table, filled on first use by HasGoPaymentAccess or Start and kept for
        /// the life of this instance.
        /// </summary>
        private List<RolePermission> RolePermissions = null;
        /// <summary>
        /// Local records waiting for upload. Each phase's setup refills its list from the POS. The
        /// reconcile steps remove entries for which ResolveConflict returns Local and patch Id and
        /// SyncToken on matched ones. The list is posted on the round where the web query returns
        /// nothing.
        /// </summary>
        private List<Item> posItems;
        private List<Department> posDepartments;
        private List<ItemImage> posImages;

        private IAnalyticsLogger analyticsLogger { get; set; }

        /// <summary>
        /// Stores the collaborators and clamps the three chunk sizes. The Max_* fields are declared
        /// further down, but their initializers run before this body, so the clamps see 5, 4 and
        /// 10.
        /// </summary>
        public GPSynchronizer(POSService service, KeyValueStorage kvs, POSRest webStorage, RealmFlow realmFlow)
        {
            _logger = new Logger(GetType());
            
                _service = service;
                _kvs = kvs;
                _webStorage = webStorage;
                _realmFlow = realmFlow;
            // A configured item size of 50 becomes 5, and a size of 3 stays 3; no lower bound is
            // applied.
            item_bulk_upload_size= QBPOSShell.Properties.Settings.Default.Item_Bulk_Upload_Size;
            if (item_bulk_upload_size> Max_Item_Upload)
            {
                item_bulk_upload_size = Max_Item_Upload;
            }

            image_bulk_upload_size = QBPOSShell.Properties.Settings.Default.Image_Bulk_Upload_Size;
            if(image_bulk_upload_size > MAX_Image_Upload)
            {
                image_bulk_upload_size= MAX_Image_Upload;
            }

                department_bulk_upload_size = QBPOSShell.Properties.Settings.Default.Department_bulk_upload_size;
                if (department_bulk_upload_size > MAX_Department_Upload)
                {
                    department_bulk_upload_size = MAX_Department_Upload;
                }
        }

        /// <summary>
        /// Counters for the current run, reset by Start. Rows are 0 items, 1 images, 2 receipts, 3
        /// settings and 4 departments. Columns are 0 added on the web side, 1 updated on the web
        /// side, 2 created in the POS and 3 updated in the POS. Columns 2 and 3 also decide whether
        /// ProcessChanges is called.
        /// </summary>
        public int[,] Stats { get; private set; }

        /// <summary>
        /// Counts failures in the run, such as unreadable local records, failed posts, web error
        /// codes and failed POS replies; Start resets it to zero.
        /// </summary>
        public int NumberOfErrors { get; set; }

        /// <summary>
        /// Upper limits for the chunk sizes, read only by the constructor clamps.
        /// </summary>
        private int Max_Item_Upload=5;
        private int MAX_Image_Upload = 4;
        private int MAX_Department_Upload = 10;

        /// <summary>
        /// Builds the permission list from the role permissions app setting, or from a built-in
        /// table when nothing could be read. Because the fallback sits in finally, it applies to a
        /// missing setting, a blank one, and one whose first entry fails to parse, so the returned
        /// list is never empty.
        /// </summary>
        private List<RolePermission> LoadRolePermissions()
        {
            List<RolePermission> list = new List<RolePermission>();
            try
            {
                string goPaymentRolePermssions = ConfigurationManager.AppSettings.Get("GoPaymentRolePermissions");

                if (!String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings.Get("GoPaymentRolePermissions")))
                {
                    // Entries are separated by '|', and each holds a role id, an operation name
                    // and an operation type name separated by commas. For example,
                    // "roleA,Inventory,Put|roleB,Receipts,Get" gives two permissions. Enum.Parse
                    // matches names case-sensitively here, and an entry with fewer than three
                    // parts or an unknown name throws.
                    foreach (string role in goPaymentRolePermssions.Split('|'))
                    {
                        list.Add(new RolePermission() { RoleId = role.Split(',')[0].ToString(), Operation = (GoPayOperation)Enum.Parse(typeof(GoPayOperation), role.Split(',')[1]), OperationType = (GoPayOperationType)Enum.Parse(typeof(GoPayOperationType), role.Split(',')[2]) });
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // A bad entry stops parsing. Permissions parsed before it are kept, and only a
                // completely empty list brings in the defaults below.
                _logger.Error($"GPSynchronizer: LoadRolePermissions - Error Loading Role Permissions: " +ex.Message.ToString());
            }
            finally
            {

                // In the fallback table, the admin and manager roles may Put departments,
                // inventory and images. All four listed roles may Get departments, inventory,
                // images and receipts. Receipts have no Put entry, and the table holds 22
                // permissions in all.
                if(list.Count == 0)
                {
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.admin", Operation = GoPayOperation.Departments, OperationType = GoPayOperationType.Put });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.admin", Operation = GoPayOperation.Inventory, OperationType = GoPayOperationType.Put });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.admin", Operation = GoPayOperation.Images, OperationType = GoPayOperationType.Put });

                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.manager", Operation = GoPayOperation.Departments, OperationType = GoPayOperationType.Put });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.manager", Operation = GoPayOperation.Inventory, OperationType = GoPayOperationType.Put });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.manager", Operation = GoPayOperation.Images, OperationType = GoPayOperationType.Put });

                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.admin", Operation = GoPayOperation.Departments, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.admin", Operation = GoPayOperation.Inventory, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.admin", Operation = GoPayOperation.Images, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.admin", Operation = GoPayOperation.Receipts, OperationType = GoPayOperationType.Get });

                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.manager", Operation = GoPayOperation.Departments, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.manager", Operation = GoPayOperation.Inventory, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.manager", Operation = GoPayOperation.Images, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.manager", Operation = GoPayOperation.Receipts, OperationType = GoPayOperationType.Get });

                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.assistmanager", Operation = GoPayOperation.Departments, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.assistmanager", Operation = GoPayOperation.Inventory, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.assistmanager", Operation = GoPayOperation.Images, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.assistmanager", Operation = GoPayOperation.Receipts, OperationType = GoPayOperationType.Get });

                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.associate", Operation = GoPayOperation.Departments, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.associate", Operation = GoPayOperation.Inventory, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.associate", Operation = GoPayOperation.Images, OperationType = GoPayOperationType.Get });
                    list.Add(new RolePermission() { RoleId = "Intuit.ims.gopayment.GoPayment_Core.associate", Operation = GoPayOperation.Receipts, OperationType = GoPayOperationType.Get });
                }
            }
            return list;
        }

        /// <summary>
        /// Answers whether a role may perform an operation type, loading the table on first use.
        /// Role ids match ignoring case because both sides are upper-cased, while operation and
        /// type must match exactly. A null or empty roleId returns true, but the Post methods test
        /// for an empty RealmRoleId first and skip the upload in that case.
        /// </summary>
        public bool HasGoPaymentAccess(string roleId, GoPayOperation operation, GoPayOperationType operationType)
        {
            if (RolePermissions == null)
                RolePermissions = LoadRolePermissions();
            if (string.IsNullOrEmpty(roleId))
                return true;
            else
                return RolePermissions.Exists(rolePermission => (rolePermission.RoleId.ToUpper().Equals(roleId.ToUpper()) && rolePermission.Operation.Equals(operation) && rolePermission.OperationType.Equals(operationType)));           
        }
        /// <summary>
        /// Writes every message to the debug logger. For Start, Stop, Error and Info it also sends
        /// the message to the POS as a "post log/websync &lt;type&gt;/" query. Other types, such as
        /// ShellOnly, end at the debug logger.
        /// </summary>
        private void Log(WebSyncLogType logType, string message)
        {
            _logger.Debug(message);
            switch (logType)
            {
                case WebSyncLogType.Start:
                    _service.RESTQuery("post log/websync start/" + message);
                    break;
                case WebSyncLogType.Stop:
                    _service.RESTQuery("post log/websync stop/" + message);
                    break;
                case WebSyncLogType.Error:
                    _service.RESTQuery("post log/websync error/" + message);
                    break;
                case WebSyncLogType.Info:
                    _service.RESTQuery("post log/websync info/" + message);
                    break;
            }
        }

        /// <summary>
        /// Reads one marker from KeyValueStorage. A missing or unparsable value gives
        /// DateTime.MinValue, so the first run queries from MinValue plus one second.
        /// </summary>
        private DateTime GetMarker(string markername)
        {
            DateTime res;
            return DateTime.TryParse(_kvs[markername], null, DateTimeStyles.RoundtripKind, out res) ? res : DateTime.MinValue;
        }

        /// <summary>
        /// Runs one sync session. The returned observable yields true for each SyncAWS pass that
        /// completes, and a single false when syncing is disabled or an error reaches the pipeline,
        /// so subscribers never see the error itself. Do callbacks record the synced realm, send
        /// the analytics summary, and log Stop on completion or error.
        /// </summary>
        public IObservable<bool> Start()
        {
            // Fresh counters and error count for the session. The Save and Post methods index into
            // Stats, so it must exist before the flow is subscribed.
            Stats = new int[5,4];
            NumberOfErrors = 0;
            Log(WebSyncLogType.Start, "Mobile Sync");
            _departmentsMarker = GetMarker("websyncdepartmentsmarker");
            _itemsMarker = GetMarker("websyncitemsmarker");
            _imagesMarker = GetMarker("websyncimagesmarker");
            _receiptsMarker = GetMarker("websyncreceiptsmarker");
            // An empty value counts as enabled. Boolean.TryParse accepts only true or false in any
            // letter case, so other text such as "yes" leaves the flag false and ends the session
            // here.
            string allowSync = _kvs["GoPaymentEnabled"].Trim();
            Boolean.TryParse(allowSync == "" ? "TRUE" : allowSync, out IsGoPaymentRoleAvailable);                        
            if (!IsGoPaymentRoleAvailable)
            {
                Log(WebSyncLogType.Error, "The selected “{{AccountName}}” account do not have permission to access GO Payment App. Please use “{{AccountName}}” account to login in to GO Payment app, logout and Login into QBPOS using “{{AccountName}}” account.".Replace("{{AccountName}}", _kvs["CloudCompanyName"]));
                Log(WebSyncLogType.Stop, "Mobile Sync");
                return Observable.Return(false);
            }

            if (RolePermissions == null)
                RolePermissions = LoadRolePermissions();

            // A full SyncAWS pass runs for every value of the realm flow, and the result selector
            // maps each value the pass emits to Unit. Because SyncAWS is called inside the
            // selector, its eager setup work happens once per realm value. Any exception it throws
            // becomes an error of this sequence.
            var flow = _realmFlow.Flow.SelectMany(a =>
            {
                return SyncAWS();
                
            }, (a, b) => { 
                return Unit.Default;
            });

            // Starts the role lookup when no role id is stored. GetRealmsForPersona is async void,
            // so Start carries on without waiting for the role id to be written.
            if (string.IsNullOrEmpty(_kvs["RealmRoleId"]))
            {
                GetRealmsForPersona();
            }
             
            // Error handler for the flow. For a POSRestException it logs the account, realm, role,
            // error and all four markers, and sends the same fields as analytics when a logger is
            // present; a failure while sending is only logged. Every exception is then rethrown
            // unchanged, so the Do error callback and the final Catch still see it.
            Func<Exception, IObservable<Unit>> throwError = e =>
            {
                var exc = e as POSRestException;
                if (exc != null)
                {
                    _logger.Debug("MerchantAccountNumber: " + _kvs["MerchantAccountNumber"] + " realmid: " + _kvs["Realm"]+ "RoleId :"+ _kvs["RealmRoleId"] + " ErrorDescription: " + exc.Description+ " ErrorCode: "+ exc.ErrorCode.ToString()+ "DepartmentMarker:" + _departmentsMarker+ " ItemMarker: "+ _itemsMarker+ " ImagesMarker: "+ _imagesMarker+ " RreceiptsMarker: "+ _receiptsMarker);
                    try
                    {                      
                        if (_service.analyticsLogger != null)
                        {
                            List<NameValuePair> param = new List<NameValuePair>();
                            param.Add(NameValuePair.NewPair("appcontext", "MobileSync"));
                            param.Add(NameValuePair.NewPair("MerchantAccountNumber", _kvs["MerchantAccountNumber"]));
                            param.Add(NameValuePair.NewPair("realmid", _kvs["Realm"]));
                            param.Add(NameValuePair.NewPair("RoleId", _kvs["RealmRoleId"]));
                            param.Add(NameValuePair.NewPair("ErrorDescription", exc.Description.ToString()));
                            param.Add(NameValuePair.NewPair("ErrorCode", exc.ErrorCode.ToString()));
                            param.Add(NameValuePair.NewPair("DepartmentMarker", _departmentsMarker.ToString()));
                            param.Add(NameValuePair.NewPair("ItemMarker", _itemsMarker.ToString()));
                            param.Add(NameValuePair.NewPair("ImagesMarker", _imagesMarker.ToString()));
                            param.Add(NameValuePair.NewPair("RreceiptsMarker", _receiptsMarker.ToString()));
                            _service.analyticsLogger.LogInfoAsync((args1, result) => { _logger.Debug(string.Format("Sent:{0}", result)); }, param.ToArray());                                                                                          
                        }
                    }
                    catch (Exception)
                    {
                        _logger.Debug("Failed to write Splunk for Mobile Sync: " + e.Message);
                    }
                }
                return Observable.Throw<Unit>(e);
            };

            return flow.Catch(throwError).Do(_ =>
            {                
                // The first pass that completes records the web realm id under syncedrealm; later
                // passes keep an existing value.
                if (string.IsNullOrEmpty(_kvs["syncedrealm"]))
                {
                    _kvs["syncedrealm"] = _webStorage.RealmId;
                }                
                if (NumberOfErrors != 0)
                {
                    SplunkWriting();
                }
                else if(NumberOfErrors == 0)
                {
                    SplunkWriting();
                }
            }, e => {
                // onCompleted is not called after an error, so Stop is also logged here.
                Log(WebSyncLogType.Error, string.Format("Mobile Sync finished with error: {0}", e.Message));
                Log(WebSyncLogType.Stop, "Mobile Sync");
            }, () => {
                Log(WebSyncLogType.Stop, "Mobile Sync");              
            }).Select(_ => true).Catch(Observable.Return(false));            
        }

        /// <summary>
        /// Looks up the role id for the stored realm. After GetOIIUserId completes, it collects all
        /// Realms values into one list. For each realm whose Id text equals the stored Realm value,
        /// it stores the SetRoleId result as RealmRoleId. The try/catch covers the awaited call and
        /// the subscription setup, and failures are logged as Info without stopping the sync.
        /// </summary>
        public async void GetRealmsForPersona()
        {
            try
            {
                //Added try-catch block to throw nothing but catch the exception when rest hit from shell fail. Since this doesnt require to block the MobileSync shell.
                await _webStorage.GetOIIUserId();
                IObservable<IList<Realms>> observableRealmList = _webStorage.GetRealms().ToList();
                observableRealmList.Subscribe(realmList =>
                {
                    foreach (Realms realms in realmList)
                    {

                        foreach (Realm realm in realms.RealmList)
                        {
                            // Realm ids are compared as strings, so the stored value must equal
                            // Id.ToString() exactly, letter case included.
                            if (realm.Id.ToString() == _kvs["Realm"])
                            {
                                _kvs["RealmRoleId"] = SetRoleId(realm);
                            }

                        }

                    }
                });
            }
            catch (Exception ex)
            {
                Log(WebSyncLogType.Info, string.Format("GetRealmsForPersona() : Fail to get Relam:" + ex.Message, ""));                
            }
        }

        /// <summary>
        /// Picks the highest-priority role held by any persona in the realm. Priority comes from
        /// the RolePriority app setting, a comma-separated list with the first entry highest, or
        /// from the built-in order admin, manager, assistmanager, associate. It returns the
        /// matching priority entry, or an empty string when nothing matches or reading the realm
        /// data throws.
        /// </summary>
        public string SetRoleId(Realm realm)
        {
            string[] priorityRole;

            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings.Get("RolePriority")))
            {
                // Only the whole setting is trimmed, so a space after a comma stays part of the
                // next entry and keeps it from matching.
                priorityRole = ConfigurationManager.AppSettings.Get("RolePriority").Trim().Split(',');
            }
            else
            {
                string rolePriority =
                        "Intuit.ims.gopayment.GoPayment_Core.admin,Intuit.ims.gopayment.GoPayment_Core.manager,Intuit.ims.gopayment.GoPayment_Core.assistmanager,Intuit.ims.gopayment.GoPayment_Core.associate";
                priorityRole = rolePriority.Split(',');
            }

            // Holds the lowest priority index found so far; null means no role has matched yet.
            int? position = null;

            try
            {
                foreach (Persona persona in realm.Persona)
                {
                    for (int index = 0; index < persona.Role.Count; index++)
                    {
                        if (persona.Role[index].RoleId != null)
                        {
                            for (int rolesIndex = 0; rolesIndex < priorityRole.Length; rolesIndex++)
                            {
                                if (persona.Role[index].RoleId.ToUpper().Equals(priorityRole[rolesIndex].ToUpper()))
                                {
                                    // Keeps the smaller index. With the default order, a persona
                                    // holding manager (index 1) and associate (index 3) gives 1.
                                    // Another persona holding admin (index 0) then lowers it to 0,
                                    // so admin is returned.
                                    position = position.HasValue ? (rolesIndex < position.GetValueOrDefault()? rolesIndex:position): rolesIndex;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log(WebSyncLogType.Info, string.Format("SetRoleId : Failed to set RoleId:" + ex.Message, ""));
                return string.Empty;
            }
            // The returned text is the priority-list entry in that list's letter case, not the
            // persona's own role id.
            if (position.HasValue)
                return priorityRole[position.Value].ToString();
            else
                return string.Empty;
        }

        /// <summary>
        /// Writes the account, realm, role and four markers to the debug log. When
        /// _service.analyticsLogger is set, it also sends the same fields as analytics. The send is
        /// asynchronous and its result is only logged. Start calls this once per completed pass.
        /// </summary>
        private void SplunkWriting()
        {         
            _logger.Debug("MerchantAccountNumber: " + _kvs["MerchantAccountNumber"] + " realmid: " + _kvs["Realm"]+ "RoleId" + _kvs["RealmRoleId"]);
            _logger.Debug("DepartmentMarker:" + _departmentsMarker + " ItemMarker: " + _itemsMarker+ " ImagesMarker: " + _imagesMarker+ " RreceiptsMarker: " + _receiptsMarker);                        
            
            List<NameValuePair> param = new List<NameValuePair>();
            if (_service.analyticsLogger != null)
            {
              
                param.Add(NameValuePair.NewPair("appcontext", "MobileSync"));
                param.Add(NameValuePair.NewPair("MerchantAccountNumber", _kvs["MerchantAccountNumber"]));
                param.Add(NameValuePair.NewPair("realmid", _kvs["Realm"]));
                param.Add(NameValuePair.NewPair("RoleId", _kvs["RealmRoleId"]));                
                param.Add(NameValuePair.NewPair("DepartmentMarker", _departmentsMarker.ToString()));
                param.Add(NameValuePair.NewPair("ItemMarker", _itemsMarker.ToString()));
                param.Add(NameValuePair.NewPair("ImagesMarker", _imagesMarker.ToString()));
                param.Add(NameValuePair.NewPair("RreceiptsMarker", _receiptsMarker.ToString()));
                _service.analyticsLogger.LogInfoAsync((args1, result) => { _logger.Debug(string.Format("Sent:{0}", result)); }, param.ToArray());
            }                                 
        }

        /// <summary>
        /// Throws when the EOLcl entry checked here is true. Otherwise it chains settings then
        /// receipts and shares one subscription through PublishLast, so a subscriber receives only
        /// the final Unit.
        /// </summary>
        private IObservable<Unit> Sync()
        {
            if (ComponentContextProvider.Context.Resolve<AccessControlList>().EOLcl["MobileSync"])
            {
                throw new Exception("The version of QuickBooks Desktop Point of Sale you are using does not support Mobile Sync anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version.");
            }

            return SyncSettings()
                .Concat(SyncReceipts())
                .PublishLast(x => x);
        }

        /// <summary>
        /// Builds one full pass. The static stop flag is cleared first, so a stop requested during
        /// an earlier pass does not block this one. The four phase methods are called right here,
        /// so their setup (flag checks, POS reads, XML parsing) runs before any web query.
        /// PublishLast passes on only the pass's last Unit, or nothing if every phase was empty.
        /// </summary>
        private IObservable<Unit> SyncAWS()
        {
            POSService.IsSyncEnabledforDownLoadandSave = false;
            // An exception thrown here escapes from the SelectMany selector in Start, so it
            // arrives as a flow error: it is logged, Stop is written, and the session ends with
            // false.
            if (ComponentContextProvider.Context.Resolve<AccessControlList>().EOLcl["MobileSync"])
            {
                throw new Exception("The version of QuickBooks Desktop Point of Sale you are using does not support Mobile Sync anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version.");
            }

            // Concat subscribes each phase only after the previous one completes. Departments,
            // inventory, images and receipts therefore run in this order, and an error in one ends
            // the rest.
            return SyncDepartmentsAWS()
                .Concat(SyncInventoryAWS())
                .Concat(SyncImagesAWS())
                .Concat(SyncReceiptsAWS())
                .PublishLast(x => x);

        }
        /// <summary>
        /// Department phase. Setup reads the local departments into posDepartments. The deferred
        /// part then loops: it queries web departments changed after the marker, reconciles them
        /// and saves them into the POS, and posts local departments once a round finds none.
        /// </summary>
        private IObservable<Unit> SyncDepartmentsAWS()
        {
            // If a stop was already requested, the phase is skipped: Empty completes at once and
            // Concat moves to the next phase, which makes the same check.
            if (POSService.IsSyncEnabledforDownLoadandSave)
            {
                Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
                return Observable.Empty<Unit>();
            }

            _logger.Debug("........Categories_Dept_sync_start_time: " + DateTime.Now.ToString("HH:mm:ss tt") + "........");
            _completeDepartmentsSync = false;
            _logger.Debug("SyncDepartmentsAWS():_completeDepartmentsSync: Set to false to start Categories_Dept_sync");
            // Resolved from ComponentContextProvider.Context; its department list is converted
            // into web Department objects held in posDepartments for the rest of the phase.
            var mobileSyncLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().MobileSyncLogic;

            var mobileSyncDepartments = mobileSyncLogic.GetDepartmentsForMobileSync();
            posDepartments = new List<Department>();
            DepartmentConvertor.convertToDepartment(posDepartments, mobileSyncDepartments);

            // Defer rebuilds the query on every Repeat, so each round reads the current
            // _departmentsMarker and continues where the previous saves left off. Each round emits
            // one Unit because PostDepartments emits one, and that Unit is what the
            // TakeWhileInclusive condition tests. The loop continues while neither the completion
            // flag nor the stop flag is set.
            return Observable.Defer(() => _webStorage.QueryAsyncWithJson<Department>(_departmentsMarker.AddSeconds(1))
                .ToList().SelectMany(departments =>
                    PostDepartments(ProcessDepartments(departments)), (departments, u) => u)
                .Repeat()
                .TakeWhileInclusive(x => !_completeDepartmentsSync && !POSService.IsSyncEnabledforDownLoadandSave).Select(_ => Unit.Default));
        }

        /// <summary>
        /// Receipt phase, download only. Each round queries receipts changed after the marker,
        /// fills each one with its full detail, and then saves them through ProcessReceipts. Repeat
        /// continues while no stop was requested and the completion flag is clear.
        /// </summary>
        private IObservable<Unit> SyncReceiptsAWS()
        {
            if (POSService.IsSyncEnabledforDownLoadandSave)
            {
                Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
                return Observable.Empty<Unit>();
            }
            _logger.Debug("........Recepts_sync_start_time: " + DateTime.Now.ToString("HH:mm:ss tt") + "........");
            _completereceiptsSync = false;
            _logger.Debug("SyncReceiptsAWS():_completereceiptsSync: Set to false to start_receipts__sync");
            // Both Do steps work on the same list in place. UpdateReceiptWithDetail must run
            // before ProcessReceipts for the saved receipts to carry their lines and header.
            return Observable.Defer(() => _webStorage.QueryAsyncWithJson<SalesReceipt>(_receiptsMarker.AddSeconds(1)).ToList()
                .Do(UpdateReceiptWithDetail)
                .Do(ProcessReceipts)
                .Repeat().TakeWhileInclusive(x => x != null && !_completereceiptsSync && !POSService.IsSyncEnabledforDownLoadandSave)
                .Select(_ => Unit.Default));
        }

        /// <summary>
        /// Fills each receipt in the page from its full record. Type, MetaData, Lines,
        /// SalesReceiptHeader and SyncToken are copied from the first result, and an empty result
        /// leaves the receipt as it was. A failed fetch is logged as an error without changing
        /// NumberOfErrors, and the receipt goes on to ProcessReceipts unchanged.
        /// </summary>
        private void UpdateReceiptWithDetail(IList<SalesReceipt> salesList)
        {
            salesList.ForEach(x =>
            {
                // return only leaves this ForEach callback. Once the stop flag is set, every
                // remaining receipt rewrites the marker, and the value left is the last receipt's
                // time minus one second.
                if (POSService.IsSyncEnabledforDownLoadandSave)
                {
                    Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                    _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
                    //Note:  Since exit loop no point of updating marker processchanges updates marker
                    _receiptsMarker = x.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                    _kvs["websyncreceiptsmarker"] = _receiptsMarker.ToString("o");                    
                    return;
                }
                else if (salesList.Count == 0)
                {
                    _completereceiptsSync = true;
                }
                else
                {
                    _completereceiptsSync = false;
                }
                List<SalesReceipt> list;

                string logMessage;
                try
                {
                    // The full record is requested by the receipt Id as text, and only its first
                    // result is used.
                    list = _webStorage.QueryAsyncForReceiptWithJson<SalesReceipt>(Convert.ToString(x.Id)).ToList();
                    if (list.Count > 0)
                    {
                        x.Type = list[0].Type;
                        x.MetaData = list[0].MetaData;
                        x.Lines = list[0].Lines;
                        x.SalesReceiptHeader = list[0].SalesReceiptHeader;
                        x.SyncToken = list[0].SyncToken;
                    }
                }
                catch (Exception e)
                {
                    logMessage = string.Format("An Error occured while syncing Receipt, Receipt id # {0}", Convert.ToString(x.Id));
                    _logger.Debug(string.Format("An Error occured while syncing Receipt, Receipt id # {0} with error {1}", Convert.ToString(x.Id), e.Message));
                    Log(WebSyncLogType.Error, logMessage);
                }
                
            });
        }

        /// <summary>
        /// Inventory phase, built like the department phase. Setup reads local items into posItems.
        /// The deferred loop queries web items after _itemsMarker, reconciles and saves them, and
        /// posts posItems on the round that returns nothing.
        /// </summary>
        private IObservable<Unit> SyncInventoryAWS()
        {
            if (POSService.IsSyncEnabledforDownLoadandSave)
            {
                _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is set to true, due to initiate a transaction or change of account. It will resume automatically with the auto sync.");
                Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                return Observable.Empty<Unit>();
            }
            _logger.Debug("........department_sync_end_time: " + DateTime.Now.ToString("HH:mm:ss tt"));
            _completeInventorySync = false;
            _logger.Debug("........inventory_sync_start_time: " + DateTime.Now.ToString("HH:mm:ss tt"));
            var mobileSyncLogic = ComponentContextProvider.Context.Resolve<BusinessLogicProvider>().MobileSyncLogic;
            // Local items are read and converted into posItems while SyncAWS builds the pass,
            // before any web query of that pass has run.
            var mobileSyncItems = mobileSyncLogic.GetInventoryForMobileSync();
            posItems = new List<Item>();
            ItemConvertor.convertToInventory(posItems, mobileSyncItems);    
             

            // Same Defer/Repeat pattern as the departments. Each round queries from the current
            // _itemsMarker and emits one Unit from PostItems, and the loop continues while
            // _completeInventorySync and the stop flag are both false.
            return Observable.Defer(() => _webStorage.QueryAsyncWithJson<Item>(_itemsMarker.AddSeconds(1)).ToList().SelectMany(items =>
                    PostItems(ProcessInventory(items)), (items, u) => u)
                .Repeat()
                .TakeWhileInclusive(x => !_completeInventorySync && !POSService.IsSyncEnabledforDownLoadandSave).Select(_ => Unit.Default));
        }

        /// <summary>
        /// Image phase. Setup asks the POS for its pictures as XML and converts each Picture
        /// element; one that fails to convert is counted, logged with its ItemSID, and left out. A
        /// reply that is not valid XML makes XElement.Parse throw while SyncAWS builds the pass,
        /// which ends the session with false.
        /// </summary>
        private IObservable<Unit> SyncImagesAWS()
        {
            if (POSService.IsSyncEnabledforDownLoadandSave)
            {
                Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
                return Observable.Empty<Unit>();
            }
            _logger.Debug("........inventory_sync_end_time: " + DateTime.Now.ToString("HH:mm:ss tt"));
            _completeImagesSync = false;
            _logger.Debug("........image_sync_start_time: " + DateTime.Now.ToString("HH:mm:ss tt"));
            var imagesXml = XElement.Parse(_service.RESTQuery("websync/images"));
            posImages = new List<ItemImage>();
            imagesXml.Elements("Picture").ForEach(x =>
            {
                try
                {
                    var posImage = ImageConvertor.ToItemImage(x);
                    posImages.Add(posImage);
                }
                catch (Exception e)
                {
                    NumberOfErrors++;
                    Log(WebSyncLogType.Error, string.Format("Error reading image to sync: Item ListID:{0}, {1}", x.ElementLong("ItemSID"), e.Message));
                }
            });
            // The web query is limited with hasProduct=True. Otherwise the loop mirrors the other
            // phases, keyed on _imagesMarker and _completeImagesSync.
            return Observable.Defer(() => _webStorage.QueryAsyncWithJson<ItemImage>(_imagesMarker.AddSeconds(1), new Dictionary<string, string> { { "hasProduct", "True" } }).
                ToList().SelectMany(images =>
                    PostImages(ProcessImages(images)), (images, u) => u)
                .Repeat()
                .TakeWhileInclusive(x => !_completeImagesSync && !POSService.IsSyncEnabledforDownLoadandSave).Select(_ => Unit.Default));
        }

        /// <summary>
        /// Runs a single receipt query with no Repeat, filtered to regular or voided receipts, and
        /// saves the result through ProcessReceipts.
        /// </summary>
        private IObservable<Unit> SyncReceipts()
        {
            return Observable.Defer(() =>
            {  
                return _webStorage
                    .QueryAsync<SalesReceipt>(_receiptsMarker.AddSeconds(1), new Dictionary<string, string> { { "ReceiptStatus", "RegularOrVoided" } }).ToList()
                .Do(ProcessReceipts)
                .Select(_ => Unit.Default);
            });
        }

        /// <summary>
        /// Reads the local settings XML when subscribed, not when called. It then queries web
        /// settings after _settingsMarker, reconciles and saves them in ProcessSettings, and posts
        /// the local list, ending with one Unit.
        /// </summary>
        private IObservable<Unit> SyncSettings()
        {
            return Observable.Defer(() =>
            {
                var xml = XElement.Parse(_service.RESTQuery("websync/settings"));

                return _webStorage.QueryAsync<Setting>(_settingsMarker.AddSeconds(1)).ToList().SelectMany(settings =>
                    PostSettings(ProcessSettings(xml, settings)), (settings, u) => u);
            });
        }

        /// <summary>
        /// Merges a round of web departments with the pending local ones. Local records that have
        /// an Id are matched by Id, and those without one by ExternalKey; ResolveConflict decides
        /// each pair. The web departments that remain are saved into the POS, then the marker is
        /// stored and the web list is emptied.
        /// </summary>
        private void ReconcileDepartments(List<Department> posDepartments, ICollection<Department> webDepartments)
        {
            // Only local ids above zero are matched by Id. A local record with an Id of zero or
            // below is in neither join, and one with no Id is matched by ExternalKey.
            var idepartments = posDepartments.Where(pi => pi.Id > 0).Join(webDepartments, pi => pi.Id, wi => wi.Id, (pi, wi) => new { pi, wi }).ToList();
            var ndepartments = posDepartments.Where(pi => !pi.Id.HasValue).Join(webDepartments, pi => pi.ExternalKey, wi => wi.ExternalKey, (pi, wi) => new { pi, wi }).ToList();

            Log(WebSyncLogType.ShellOnly, string.Format(ShellRcvdLog, webDepartments.Count, "department".Pluralize(webDepartments.Count), _departmentsMarker));
            Log(WebSyncLogType.ShellOnly, string.Format(ShellReadLog, posDepartments.Count, "department".Pluralize(posDepartments.Count)));

            if (idepartments.Count > 0)
                Log(WebSyncLogType.ShellOnly, string.Format("{0} department conflicts found", idepartments.Count));

            // When ResolveConflict returns Remote, the web copy is dropped from this round's saves
            // and the local copy stays queued for upload with the web SyncToken. When it returns
            // Local, the local copy leaves the upload queue and the web copy is saved into the
            // POS.
            idepartments.ForEach(x =>
            {
                if (ResolveConflict(x.pi, x.wi, x.pi.DataState == "Deleted") == ReplicaType.Remote)
                {
                    // Local item not locked or be beaten
                    webDepartments.Remove(x.wi);
                    x.pi.SyncToken = x.wi.SyncToken;
                }
                else
                {
                    // Local item locked and we win
                    posDepartments.Remove(x.pi);
                }
            });


            // Same outcome for local records without an Id, with two additions. On Remote, the
            // local copy also takes the web Id, so ProcessDeptPostResponce later counts its upload
            // as an update. On Local, the web copy gets a SID parsed from its ExternalKey.
            ndepartments.ForEach(x =>
            {
                if (ResolveConflict(x.pi, x.wi, x.pi.DataState == "Deleted") == ReplicaType.Remote)
                {
                    // Local item not locked or be beaten
                    webDepartments.Remove(x.wi);
                    x.pi.Id = x.wi.Id;
                    x.pi.SyncToken = x.wi.SyncToken;
                }
                else
                {
                    // Local item locked and we win
                    posDepartments.Remove(x.pi);
                    // Drops the first four characters of the key and parses the rest, so a key
                    // "ABCD1234" gives SID 1234. A key shorter than four characters, or one with a
                    // non-numeric rest, throws.
                    x.wi.SID = long.Parse(x.wi.ExternalKey.Substring(4, x.wi.ExternalKey.Length - 4));
                }
            });

            // Recomputed after conflicts are removed, so a round whose departments were all
            // dropped also ends the Repeat loop.
            if (webDepartments.Count == 0)
            {
                _completeDepartmentsSync = true;
            }
            else
            {
                _completeDepartmentsSync = false;
            }

            // Saves the remaining web departments one by one; SaveDepartment raises
            // _departmentsMarker after each save that does not throw.
            foreach (var department in webDepartments)
            {
                // On a mid-loop stop request, the marker becomes this department's time minus one
                // second and is stored. For example, a department at 10:00:05 gives a marker of
                // 10:00:04, and the marker plus one second is 10:00:05 again.
                if(POSService.IsSyncEnabledforDownLoadandSave)
                {
                    //Note:  Since exit loop no point of updating marker processchanges updates marker
                    _departmentsMarker = department.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                    _kvs["websyncdepartmentsmarker"] = _departmentsMarker.ToString("o");
                    Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                    _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
                    break;
                }
                SaveDepartment(department);
            }
            {
                try
                {
                    // Stores the marker as raised by the saves; the check below may replace it
                    // with a later time.
                    _kvs["websyncdepartmentsmarker"] = _departmentsMarker.ToString("o");
                    // Stats[4,2] and Stats[4,3] hold the session's POS creations and updates of
                    // departments. They are reset only in Start, so once either is nonzero, every
                    // later round in the session calls ProcessChanges.
                    if (Stats[4, 2] > 0 || Stats[4, 3] > 0)
                        _service.ProcessChanges();                    
                    /*Getting latest marker For resuming the sync*/
                    var webDepMarker = webDepartments.Max(x => x.MetaData != null ? x.MetaData.ServerLastUpdatedTime : _departmentsMarker);
                    //Check and start from last max marker
                    if (webDepMarker != null && webDepMarker.Value > _departmentsMarker)
                    {                        
                        // When the latest ServerLastUpdatedTime in the remaining list is later
                        // than the in-memory marker, that time is stored instead; departments
                        // without MetaData count as the marker itself. An empty list makes Max
                        // return null and is skipped. Only the stored key changes here, not
                        // _departmentsMarker.
                        _kvs["websyncdepartmentsmarker"] = webDepMarker.Value.ToString("o");                        
                    }
                    _logger.Debug("MaxDate saved for the itaration department :{0}" + _departmentsMarker.ToString());
                }
                catch (Exception ex)
                {
                    _logger.Debug("ReconcileDepartments: Failed to save MaxDate for the iteration " + ex.Message);
                }
                finally
                {
                    // Empties the round's list even when storing the marker failed.
                    webDepartments.Clear();                   
                }
            }
        }

        /// <summary>
        /// Decides what to upload in one round. The completion flag follows whether the round was
        /// empty, the round is reconciled, and the pending local departments are returned only for
        /// an empty round. For example, 30 web departments in round one are saved and nothing is
        /// posted; round two finds none and posts what remains of posDepartments.
        /// </summary>
        private IEnumerable<Department> ProcessDepartments(ICollection<Department> webDepartments)
        {
            bool bCheckEmpty = false;
            

            if (webDepartments.Count == 0)
            {
                _completeDepartmentsSync = true;
                bCheckEmpty = true;
            }
            else
            {
                _completeDepartmentsSync = false;
            }

            ReconcileDepartments(posDepartments, webDepartments);
            if (bCheckEmpty)
            {
                return posDepartments;
             }
            else { return Enumerable.Empty<Department>(); }
        }

        /// <summary>
        /// Variant that builds the local list from a departments XML document, counting and logging
        /// entries that fail to convert. It then reconciles and returns that whole list for upload.
        /// </summary>
        private IEnumerable<Department> ProcessDepartments(XContainer departmentsXml, ICollection<Department> webDepartments)
        {
            List<Department> posDepartments = new List<Department>();
            departmentsXml.Elements("Department").ForEach(x =>
            {
                try
                {
                    Department posDepartment = DepartmentConvertor.ToDepartment(x);                    
                    posDepartments.Add(posDepartment);
                }
                catch (Exception e)
                {
                    NumberOfErrors++;
                    Log(WebSyncLogType.Error, string.Format("Error reading department to sync: ListID:{0}, {1}", x.ElementLong("DeptSID"), e.Message));
                }
            });            
            ReconcileDepartments(posDepartments, webDepartments);
            return posDepartments;
        }

        /// <summary>
        /// Item counterpart of ReconcileDepartments. Here the completion flag is set from the
        /// round's size before conflicts are removed and is not recomputed afterwards.
        /// </summary>
        private void ReconcileInventory(ICollection<Item> webItems, List<Item> posItems)
        {
            if (webItems.Count == 0)
            {
                _completeInventorySync = true;
            }
            else
            {
                _completeInventorySync = false;
            }


            // Same joins as for departments: positive ids are matched by Id, and missing ids by
            // ExternalKey.
            var iitems = posItems.Where(pi => pi.Id > 0).Join(webItems, pi => pi.Id, wi => wi.Id, (pi, wi) => new { pi, wi }).ToList();
            var nitems = posItems.Where(pi => !pi.Id.HasValue).Join(webItems, pi => pi.ExternalKey, wi => wi.ExternalKey, (pi, wi) => new { pi, wi }).ToList();

            Log(WebSyncLogType.ShellOnly, string.Format(ShellRcvdLog, webItems.Count, "item".Pluralize(webItems.Count), _itemsMarker));
            Log(WebSyncLogType.ShellOnly, string.Format(ShellReadLog, posItems.Count, "item".Pluralize(posItems.Count)));

            if (iitems.Count > 0)
                Log(WebSyncLogType.ShellOnly, string.Format("{0} item conflicts found", iitems.Count));

            // Remote keeps the local item queued with the web SyncToken and skips saving the web
            // copy; Local removes the local item from the queue and saves the web copy.
            iitems.ForEach(x =>
            {
                if (ResolveConflict(x.pi, x.wi, x.pi.DataState == "Deleted") == ReplicaType.Remote)
                {
                    // Local item not locked or be beaten
                    webItems.Remove(x.wi);
                    x.pi.SyncToken = x.wi.SyncToken;
                }
                else
                {
                    // Local item locked and we win
                    posItems.Remove(x.pi);
                }
            });


            // As above, with two additions. On Remote the local item also takes the web Id. On
            // Local the web item's SID is parsed from its ExternalKey after the first four
            // characters.
            nitems.ForEach(x =>
            {
                if (ResolveConflict(x.pi, x.wi, x.pi.DataState == "Deleted") == ReplicaType.Remote)
                {
                    // Local item not locked or be beaten
                    webItems.Remove(x.wi);
                    x.pi.Id = x.wi.Id;
                    x.pi.SyncToken = x.wi.SyncToken;
                }
                else
                {
                    // Local item locked and we win
                    posItems.Remove(x.pi);
                    x.wi.SID = long.Parse(x.wi.ExternalKey.Substring(4, x.wi.ExternalKey.Length - 4));
                }
            });

            foreach (var item in webItems)
            {
                // A stop request stores this item's time minus one second under the marker key and
                // ends the loop; _itemsMarker itself is not changed.
                if (POSService.IsSyncEnabledforDownLoadandSave)
                {
                    _kvs["websyncitemsmarker"] = item.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1).ToString("o");
                    Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                    _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
                    break;
                }
                SaveItem(item);
            }
            {
                try
                {
                    // Stores _itemsMarker as raised by SaveItem. ProcessChanges then runs when any
                    // item was created or updated in the POS during the session.
                    _kvs["websyncitemsmarker"] = _itemsMarker.ToString("o");
                    if (Stats[0, 2] > 0 || Stats[0, 3] > 0)                        
                        _service.ProcessChanges();
                    /*Getting latest marker For resuming the sync*/
                    var webItmMarker = webItems.Max(x => x.MetaData != null ? x.MetaData.ServerLastUpdatedTime : _itemsMarker);
                    //Check and start from last metadata of current page to Modified time frame.
                    if (webItmMarker != null && webItmMarker.Value > _itemsMarker)
                    {                        
                        // A later ServerLastUpdatedTime in the remaining list replaces the stored
                        // value, while an empty list yields null from Max and is skipped.
                        _kvs["websyncitemsmarker"] = webItmMarker.Value.ToString("o");                        
                    }
                    _logger.Debug("MaxDate saved for the itaration inventory :{0}" + _itemsMarker.ToString());
                }
                catch (Exception ex)
                {
                    _logger.Debug("ReconcileInventory: Failed to save MaxDate for the iteration"+ex.Message);
                }
                finally
                {
                    webItems.Clear();                   
                }
            }
        }
    
      

        /// <summary>
        /// Returns posItems for upload only on a round with no web items, after that round is
        /// reconciled. Other rounds return nothing, so PostItems emits its single Unit without
        /// posting.
        /// </summary>
        private IEnumerable<Item> ProcessInventory(ICollection<Item> webItems)
        {
            bool bCheckEmpty = false;

            if (webItems.Count == 0)
            {
                _completeInventorySync = true;
                bCheckEmpty = true;
            }
            else {
                _completeInventorySync = false;
            }

            ReconcileInventory(webItems, posItems);
            if (bCheckEmpty)
            {
                return posItems;
            }
            else { return Enumerable.Empty<Item>(); }
        }

        /// <summary>
        /// Variant that reads local items from an XML document, counting and logging Item elements
        /// that fail to convert. It reconciles them against the web items and returns the whole
        /// local list.
        /// </summary>
        private IEnumerable<Item> ProcessInventory(XContainer itemsXml, ICollection<Item> webItems)
        {
            List<Item> posItems = new List<Item>();

            itemsXml.Elements("Item").ForEach(x =>
            {
                try
                {
                    Item posItem = ItemConvertor.ToItem(x);
                    posItems.Add(posItem);
                }
                catch (Exception e)
                {
                    NumberOfErrors++;
                    Log(WebSyncLogType.Error, string.Format("Error reading item to sync: ListID:{0}, {1}", x.ElementLong("ItemSID"), e.Message));
                }
            });
            ReconcileInventory(webItems, posItems);
            return posItems;
        }

        /// <summary>
        /// Chooses the side for a matched pair. A deleted local record gives Local; otherwise the
        /// local copy wins only when its LastUpdatedTime is strictly later. For example, local
        /// 10:00:05 against web 10:00:05 gives Remote, while local 10:00:06 gives Local.
        /// </summary>
        private static ReplicaType ResolveConflict(POSEntity pi, POSEntity wi, bool isLocalDeleted)
        {
            if (isLocalDeleted) return ReplicaType.Local;

            return pi.MetaData.LastUpdatedTime > wi.MetaData.LastUpdatedTime
                ? ReplicaType.Local
                : ReplicaType.Remote;
        }

        /// <summary>
        /// Image counterpart of the department and item steps, done in one method. It sets the
        /// completion flag from the round's size, matches and resolves pairs, saves the remaining
        /// web images, and stores the marker. It returns posImages only when the round was empty.
        /// No ProcessChanges call follows these saves.
        /// </summary>
        private IEnumerable<ItemImage> ProcessImages(ICollection<ItemImage> webImages)
        {
            bool bCheckEmpty = false;
            if (webImages.Count == 0)
            {
                _completeImagesSync = true;
                bCheckEmpty = true;
            }
            else
            {
                _completeImagesSync = false;
            }

            // Same joins as the other kinds, over the posImages list built during setup and pruned
            // across rounds.
            var iimages = posImages.Where(pi => pi.Id > 0).Join(webImages, pi => pi.Id, wi => wi.Id, (pi, wi) => new { pi, wi }).ToList();
            var nimages = posImages.Where(pi => !pi.Id.HasValue).Join(webImages, pi => pi.ExternalKey, wi => wi.ExternalKey, (pi, wi) => new { pi, wi }).ToList();

            Log(WebSyncLogType.ShellOnly, string.Format(ShellRcvdLog, webImages.Count, "picture".Pluralize(webImages.Count), _imagesMarker));
            Log(WebSyncLogType.ShellOnly, string.Format(ShellReadLog, posImages.Count, "picture".Pluralize(posImages.Count)));

            if (iimages.Count > 0)
                Log(WebSyncLogType.ShellOnly, string.Format("{0} images conflicts found", iimages.Count));

            iimages.ForEach(x =>
            {
                if (ResolveConflict(x.pi, x.wi, x.pi.DataState == "Deleted") == ReplicaType.Remote)
                {
                    // Local item not locked or be beaten
                    webImages.Remove(x.wi);
                    x.pi.SyncToken = x.wi.SyncToken;
                }
                else
                {
                    // Local item locked and we win
                    posImages.Remove(x.pi);
                }
            });


            // On Remote, a local image without an Id takes the web Id and SyncToken. On Local, it
            // leaves the upload list, and the web image's SID and Type come from its ExternalKey.
            nimages.ForEach(x =>
            {
                if (ResolveConflict(x.pi, x.wi, x.pi.DataState == "Deleted") == ReplicaType.Remote)
                {
                    // Local item not locked or be beaten
                    webImages.Remove(x.wi);
                    x.pi.Id = x.wi.Id;
                    x.pi.SyncToken = x.wi.SyncToken;
                }
                else
                {
                    // Local item locked and we win
                    posImages.Remove(x.pi);
                    // The ExternalKey is split on ':', with the second part becoming the SID and
                    // the third the picture Type. A key such as "P:1234:2" gives SID 1234 and Type
                    // "2", and fewer than three parts throw.
                    var tokens = x.wi.ExternalKey.Split(':');
                    x.wi.SID = long.Parse(tokens[1]);
                    x.wi.Type = tokens[2];
                }
            });

            foreach (var image in webImages)
            {
                // A stop request stores this image's time minus one second under the marker key
                // and ends the loop.
                if (POSService.IsSyncEnabledforDownLoadandSave)
                {
                    _kvs["websyncimagesmarker"] = image.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1).ToString("o");
                    Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                    _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
                    break;
                }
                SaveImage(image);
            }
            {
                try
                {
                    // Stores _imagesMarker, or a later ServerLastUpdatedTime from the remaining
                    // list if there is one. The list is cleared inside the try, so a failure
                    // before Clear leaves it filled.
                    _kvs["websyncimagesmarker"] = _imagesMarker.ToString("o");
                    var wMarker = webImages.Max(x => x.MetaData != null ? x.MetaData.ServerLastUpdatedTime : _imagesMarker);
                    if (wMarker != null && wMarker.Value > _imagesMarker)
                    {
                        _kvs["websyncimagesmarker"] = wMarker.Value.ToString("o");
                    }
                    _logger.Debug("MaxDate saved for the itaration image :{0}" + _imagesMarker.ToString());
                    webImages.Clear();                  
                    
                }
                catch (Exception ex) {

                    _logger.Debug("ProcessImages: Failed to save MaxDate for the iteration" +ex.Message);
                }

                // The empty-round test was taken before reconciling, so local images are posted
                // only after a round that found no web images.
                if (bCheckEmpty)
                {
                    return posImages;
                }
                else { return Enumerable.Empty<ItemImage>(); }
            }
        }

        /// <summary>
        /// Saves a round of web receipts into the POS and advances the stored receipt marker. The
        /// completion flag follows whether the round was empty. Receipts are saved in list order,
        /// and SaveReceipt raises _receiptsMarker as it goes.
        /// </summary>
        private void ProcessReceipts(ICollection<SalesReceipt> webReceipts)
        {
            if (webReceipts.Count == 0)
            {
                _completereceiptsSync = true;

            }
            else
            {
                _completereceiptsSync = false;
            }

            Log(WebSyncLogType.ShellOnly, string.Format(ShellRcvdLog, webReceipts.Count, "receipt".Pluralize(webReceipts.Count), _receiptsMarker));
            foreach (var receipt in webReceipts)
            {
                // On a stop request, the marker becomes this receipt's time minus one second and
                // is stored before the loop ends.
                if (POSService.IsSyncEnabledforDownLoadandSave)
                {
                    //Note:  Since exit loop no point of updating marker processchanges updates marker
                    _receiptsMarker = receipt.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                    _kvs["websyncreceiptsmarker"] = _receiptsMarker.ToString("o");
                    Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                    _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
                    break;
                }
                SaveReceipt(receipt);
            }
            {
                // For a non-empty round, the stored marker is the later of the newest receipt time
                // and _receiptsMarker; receipts without MetaData count as _receiptsMarker. For
                // example, a newest receipt at 10:07 with a marker of 10:05 stores 10:07, and a
                // newest receipt at 10:03 stores 10:05. An empty round leaves the stored key as it
                // was.
                var webReceiptMarker = webReceipts.Max(x => x.MetaData != null ? x.MetaData.ServerLastUpdatedTime : _receiptsMarker);
                //Start from last Incremental marker
                /**Getting latest marker For resuming the sync*/
                if (webReceipts.Count!=0)
                {
                    if (webReceiptMarker.HasValue)
                    {
                        if (webReceiptMarker.Value < _receiptsMarker)
                        {
                            webReceiptMarker = _receiptsMarker;
                        }
                    }
                    else
                    {
                        webReceiptMarker = _receiptsMarker;
                    }

                    _kvs["websyncreceiptsmarker"] = webReceiptMarker.Value.ToString("o");
                    _logger.Debug("MaxDate saved for the itaration receipts :{0}" + _receiptsMarker.ToString());

                }                
                // ProcessChanges runs when any receipt was created or updated in the POS during
                // the session; the Stats[2,*] cells are session totals.
                if (Stats[2, 2] > 0 || Stats[2, 3] > 0)
                    _service.ProcessChanges();
                
                webReceipts.Clear();
                }
        }

        /// <summary>
        /// Reads local settings from XML, counting and logging those that fail to convert. It pairs
        /// them with web settings, saves the unmatched web settings into the POS, and advances
        /// _settingsMarker.
        /// </summary>
        private IEnumerable<Setting> ProcessSettings(XContainer settingsXml, ICollection<Setting> webSettings)
        {

            List<Setting> posSettings = new List<Setting>();
            settingsXml.Elements("Setting").ForEach(x =>
            {
                try
                {
                    Setting posSetting = SettingConvertor.ToSetting(x);
                    posSettings.Add(posSetting);
                }
                catch (Exception e)
                {
                    NumberOfErrors++;
                    Log(WebSyncLogType.Error, string.Format("Error reading setting to sync: Key:{0}, {1}", x.ElementString("Key"), e.Message));
                }
            });

            // Settings are matched only by Key and only for local settings without an Id, and no
            // time-based conflict resolution takes place.
            var iimages = posSettings.Where(pi => !pi.Id.HasValue).Join(webSettings, pi => pi.Key, wi => wi.Key, (pi, wi) => new { pi, wi }).ToList();


            Log(WebSyncLogType.ShellOnly, string.Format(ShellRcvdLog, webSettings.Count, "setting".Pluralize(webSettings.Count), _settingsMarker));
            Log(WebSyncLogType.ShellOnly, string.Format(ShellReadLog, posSettings.Count, "setting".Pluralize(posSettings.Count)));

            if (iimages.Count > 0)
                Log(WebSyncLogType.ShellOnly, string.Format("{0} settings conflicts found", iimages.Count));

            // A matched web setting is removed from the save list, and its Id and SyncToken are
            // copied to the local setting, so MarkSettingAsSent later counts that upload as an
            // update.
            iimages.ForEach(x =>
            {
                webSettings.Remove(x.wi);
                x.pi.Id = x.wi.Id;
                x.pi.SyncToken = x.wi.SyncToken;
            });

            // Every web setting left after matching is saved into the POS, in list order.
            webSettings.ForEach(SaveSetting);
            {
                // Max over an empty list returns null, which leaves _settingsMarker unchanged.
                var v = webSettings.Max(x => x.MetaData.ServerLastUpdatedTime);
                if (v.HasValue) _settingsMarker = v.Value;
            }

            // All readable local settings are returned for upload, matched or not.
            return posSettings;
        }


        /// <summary>
        /// Uploads local departments in chunks and emits one Unit when done, which the department
        /// loop treats as one round. Nothing is posted when the list is empty, or when the stored
        /// RealmRoleId is empty or lacks Put permission for departments. The permission case logs
        /// the reason, and both cases still emit one Unit.
        /// </summary>
        private IObservable<Unit> PostDepartments(IEnumerable<Department> departments)
        {
            var posCollections = departments as Department[] ?? departments.ToArray();
            // An empty list still emits one Unit, so the Repeat loop in SyncDepartmentsAWS gets a
            // value to test its stop condition on.
            if (posCollections.Count() == 0)
                return Observable.Create<Unit>(x =>
                {
                    x.OnNext(Unit.Default);
                    x.OnCompleted();
                    return () => { };
                });

            // An empty RealmRoleId skips the upload even though HasGoPaymentAccess would allow it;
            // GetRealmsForPersona is what fills the role id.
            if (string.IsNullOrEmpty(_kvs["RealmRoleId"]) || !HasGoPaymentAccess(_kvs["RealmRoleId"], GoPayOperation.Departments, GoPayOperationType.Put))
            {
                _logger.Debug("PostDepartments: User does not have permission for upload department with Role : " + _kvs["RealmRoleId"]);
                Log(WebSyncLogType.Info, string.Format("User does not have permission for upload department with Role:{0}", _kvs["RealmRoleId"]));
                return Observable.Create<Unit>(x =>
                {
                    x.OnNext(Unit.Default);
                    x.OnCompleted();
                    return () => { };
                });
            }

            // Chunks hold department_bulk_upload_size departments each, so 23 departments with a
            // size of 10 become chunks of 10, 10 and 3.
            var bulks = Observable.ToObservable<Department>(posCollections).Buffer(department_bulk_upload_size);

            // Each chunk goes through PostDepartmentsChunk via SelectSoMany, and ToList waits for
            // every chunk to finish before the single Unit is emitted.
            return Observable.ToList(bulks.SelectSoMany(x => PostDepartmentsChunk(new Departments(x)), 10))
                .Select(_ => Unit.Default);
        }
        /// <summary>
        /// Posts one chunk and handles each response. A failed post counts one error, logs it, and
        /// yields no responses, so the other chunks carry on. Responses are paired with the sent
        /// departments by ExternalKey, and each pair goes to ProcessDeptPostResponce.
        /// </summary>
        private IObservable<Unit> PostDepartmentsChunk(POSCollections<Department> departments)
        {
            return Observable.SelectMany(_webStorage.PostAsyncWithJson(departments).Do(x =>
            {
            }).Catch<POSCollections<CdmObject>, Exception>(e =>
            {
                NumberOfErrors++;
                Log(WebSyncLogType.Error, string.Format("Error syncing departments to Mobile Sync: Error:{0}", e.Message));
                return Observable.Empty<POSCollections<CdmObject>>();
            }), x => ReconcileChunk(departments, x)).Do(x =>
            {
                ProcessDeptPostResponce(x.Item1, x.Item2);
            }).Select(_ => Unit.Default);
        }
        /// <summary>
        /// Item counterpart of PostDepartments. It makes the same empty and permission checks
        /// (Inventory, Put), chunks by item_bulk_upload_size, and emits one Unit when all chunks
        /// are done.
        /// </summary>
        private IObservable<Unit> PostItems(IEnumerable<Item> items)
        {
            var posCollections = items as Item[] ?? items.ToArray();
            if (posCollections.Count() == 0)
                return Observable.Create<Unit>(x =>
                {
                    x.OnNext(Unit.Default);
                    x.OnCompleted();
                    return () => { };
                });

            if (string.IsNullOrEmpty(_kvs["RealmRoleId"]) || !HasGoPaymentAccess(_kvs["RealmRoleId"], GoPayOperation.Inventory, GoPayOperationType.Put))
            {
                _logger.Debug("PostItems: User does not have permission for upload item with Role : " + _kvs["RealmRoleId"]);
                Log(WebSyncLogType.Info, string.Format("User does not have permission for upload item with Role:{0}", _kvs["RealmRoleId"]));
                return Observable.Create<Unit>(x =>
                {
                    x.OnNext(Unit.Default);
                    x.OnCompleted();
                    return () => { };
                });
            }

            // With the maximum size of 5, 12 items are sent as chunks of 5, 5 and 2.
            var bulks = posCollections.ToObservable().Buffer(item_bulk_upload_size);

            return Observable.ToList(bulks.SelectSoMany(x => PostItemsChunk(new Items(x)), 10))
                .Select(_ => Unit.Default);
        }

        /// <summary>
        /// Posts one item chunk. A failed post counts and logs one error and yields nothing, and
        /// each response matched by ExternalKey is handled by ProcessItemPostResponce.
        /// </summary>
        private IObservable<Unit> PostItemsChunk(POSCollections<Item> items)
        {
            return Observable.SelectMany(_webStorage.PostAsyncWithJson(items).Do(x =>
            {
            }).Catch<POSCollections<CdmObject>, Exception>(e =>
            {
                NumberOfErrors++;
                Log(WebSyncLogType.Error, string.Format("Error syncing items to Mobile Sync: Error:{0}", e.Message));
                return Observable.Empty<POSCollections<CdmObject>>();
            }), x => ReconcileChunk(items, x)).Do(x =>
            {
                ProcessItemPostResponce(x.Item1, x.Item2);
            }).Select(_ => Unit.Default);
        }

        /// <summary>
        /// Inner join on ExternalKey. A sent record with no matching response is left out without
        /// any log, and a key found twice on either side yields one tuple per combination.
        /// </summary>
        private static IEnumerable<Tuple<T, CdmObject>> ReconcileChunk<T>(IEnumerable<T> items, IEnumerable<CdmObject> posCollections) where T : POSEntity
        {
            return items.Join(posCollections, item => item.ExternalKey, resp => resp.ExternalKey,
                Tuple.Create);
        }

        /// <summary>
        /// Image counterpart of PostDepartments. It checks Images/Put permission and chunks by
        /// image_bulk_upload_size, which is at most 4.
        /// </summary>
        private IObservable<Unit> PostImages(IEnumerable<ItemImage> images)
        {
            var posCollections = images as ItemImage[] ?? images.ToArray();
            if (posCollections.Count() == 0)
                return Observable.Create<Unit>(x =>
                {
                    x.OnNext(Unit.Default);
                    x.OnCompleted();
                    return () => { };
                });


            if (string.IsNullOrEmpty(_kvs["RealmRoleId"]) || !HasGoPaymentAccess(_kvs["RealmRoleId"], GoPayOperation.Images, GoPayOperationType.Put))
            {
                _logger.Debug("PostImages: User does not have permission for upload image with Role : " + _kvs["RealmRoleId"]);
                Log(WebSyncLogType.Info, string.Format("User does not have permission for upload image with Role:{0}", _kvs["RealmRoleId"]));
                return Observable.Create<Unit>(x =>
                {
                    x.OnNext(Unit.Default);
                    x.OnCompleted();
                    return () => { };
                });
            }

            var bulks = posCollections.ToObservable().Buffer(image_bulk_upload_size);

            return Observable.ToList(bulks.SelectSoMany(x => PostImagesChunk(new Images(x)), 10))
                .Select(_ => Unit.Default);
        }

        /// <summary>
        /// Posts settings one at a time through PostSetting and emits one Unit after all have
        /// finished. An empty list still emits one Unit because ToList produces an empty list.
        /// </summary>
        private IObservable<Unit> PostSettings(IEnumerable<Setting> settings)
        {
            return Observable.Select(
                Observable.ToObservable(settings).SelectMany(PostSetting).ToList(),
                _ => Unit.Default);
        }

        /// <summary>
        /// Posts one image chunk. A failed post counts and logs one error and yields nothing, and
        /// matched responses go to ProcessImagePostResponce.
        /// </summary>
        private IObservable<Unit> PostImagesChunk(POSCollections<ItemImage> images) {
            return Observable.SelectMany(_webStorage.PostAsyncWithJson(images).Do(x =>
            {

            }).Catch<POSCollections<CdmObject>, Exception>(e =>
            {
                NumberOfErrors++;
                Log(WebSyncLogType.Error, string.Format("Error syncing images to Mobile Sync: Error:{0}", e.Message));
                return Observable.Empty<POSCollections<CdmObject>>();
            }), x => ReconcileChunk(images, x)).Do(x =>
            {
                ProcessImagePostResponce(x.Item1, x.Item2);
            }).Select(_ => Unit.Default);      
        }
        /// <summary>
        /// Turns a web error into the text logged for an image: code 20007 gets a fixed message
        /// about image size, and every other code uses the server's Message.
        /// </summary>
        private static string TranslateMessage(CdmObject err)
        {
            switch (err.ErrorCode) {
                case 20007:
                    return "The image is too large to be synchronized.";
                default:
                    return err.Message;
            }
        }
        /// <summary>
        /// Posts one setting. On success MarkSettingAsSent records it; on failure one error is
        /// counted and logged with the key and id, and the setting yields no Unit.
        /// </summary>
        private IObservable<Unit> PostSetting(Setting setting)
        {
            return Observable.Select(_webStorage.PostAsync(setting).Do(x =>
            {
                MarkSettingAsSent(setting, x);
            }).Catch<Setting, Exception>(e =>
            {
                NumberOfErrors++;
                Log(WebSyncLogType.Error, string.Format("Error syncing setting to Mobile Sync: Key: {0}, ID:{1}, Error:{2}", setting.Key, setting.Id, e.Message));
                return Observable.Empty<Setting>();
            }), _ => Unit.Default);
        }
        /// <summary>
        /// Handles one department's post result. A nonzero ErrorCode counts and logs an error and
        /// stops there. Otherwise the upload is logged and counted as added when the sent
        /// department had no Id, or as updated when it had one. The web Id and token are then
        /// written back to the POS department identified by its SID.
        /// </summary>
        private void ProcessDeptPostResponce(Department requestDepartment, CdmObject responceDepartment)
        {
            if (responceDepartment.ErrorCode != 0)
            {
                NumberOfErrors++;
                Log(WebSyncLogType.Error, string.Format("Error syncing department to Mobile Sync: Name: {0}, ID:{1}, Error:{2}", requestDepartment.Name, requestDepartment.Id, responceDepartment.Message));
                return;
            }
            {
                var action = (requestDepartment.Id == null) ? "Added department to the Mobile Sync" : "Department updated on the Mobile Sync";
                Log(WebSyncLogType.Info, string.Format("{0}: Name:{1}, ID:{2}", action, requestDepartment.Name, responceDepartment.Id));
            }
            if(requestDepartment.Id == null)
            {
                Stats[4, 0]++;
            }
            else
            {
                Stats[4, 1]++;
            }          
            {
                // The token written back is the response SyncToken plus one, so a response token
                // of 3 stores 4. The XML reaches the POS through a "put websync/" query.
                var xml = new XElement("Department",
                    new XElement("MobileId", responceDepartment.Id),
                    new XElement("DeptSID", requestDepartment.SID),
                    new XElement("MobileSyncToken", responceDepartment.SyncToken + 1));
                var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
                // Any reply other than "Marked" is logged as an error but not counted in
                // NumberOfErrors.
                if (resp != "Marked")
                    Log(WebSyncLogType.Error, string.Format("An error happened when marking department as sent: Name:{0}, ID:{1}, {2}", requestDepartment.Name, responceDepartment.Id, resp));
            }
        }


        //Post Responses
        private void ProcessItemPostResponce(Item requestItem, CdmObject responceItem)
        {
            // Same steps as for departments. A web error ends handling here after it is counted;
            // otherwise Stats row 0 is updated, and MobileId, ItemSID and the response SyncToken
            // plus one are written back to the POS item.
            if (responceItem.ErrorCode != 0)
            {
                NumberOfErrors++;
                Log(WebSyncLogType.Error, string.Format("Error syncing item to Mobile Sync: Name: {0}, ID:{1}, Error:{2}", requestItem.Name, requestItem.Id, responceItem.Message));
                return;
            }
            {
                var action = (requestItem.Id == null) ? "Added item to the Mobile Sync" : "Item updated on the Mobile Sync";
                Log(WebSyncLogType.Info, string.Format("{0}: Name:{1}, ID:{2}", action, requestItem.Name, responceItem.Id));
            }
            if (requestItem.Id == null)
            {
                Stats[0, 0]++;
            }
            else
            {
                Stats[0, 1]++;
            }
            {
                var xml = new XElement("Item",
                    new XElement("MobileId", responceItem.Id),
                    new XElement("ItemSID", requestItem.SID),
                    new XElement("MobileSyncToken", responceItem.SyncToken + 1));
                var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
                if (resp != "Marked")
                    Log(WebSyncLogType.Error, string.Format("An error happened when marking item as sent: Name:{0}, ID:{1}, {2}", requestItem.Name, responceItem.Id, resp));
            }
        }

        /// <summary>
        /// Handles one image result like the department and item versions. The logged error text
        /// goes through TranslateMessage, and the write-back also carries the picture Type next to
        /// the ItemSID.
        /// </summary>
        private void ProcessImagePostResponce(ItemImage requestImage, CdmObject responceImage)
        {
            if (responceImage.ErrorCode != 0)
            {
                NumberOfErrors++;
                Log(WebSyncLogType.Error, string.Format("Error syncing image to web: Name:{0}, ID:{1}, ItemRef:{2}, PicNo:{3}, Error:{4}", requestImage.ItemName, requestImage.Id, requestImage.ItemRef, requestImage.Type, TranslateMessage(responceImage)));
                return;
            }
            {
                var action = (requestImage.Id == null) ? "Picture added to the Mobile Sync" : "Picture updated on the Mobile Sync";
                Log(WebSyncLogType.Info, string.Format("{0}: Name:{1}, ID:{2}, ItemRef:{3}, PicNo:{4}", action, requestImage.ItemName, responceImage.Id, requestImage.ItemRef, requestImage.Type));
            }
            if (requestImage.Id == null)
            {
                Stats[1, 0]++;
            }
            else
            {
                Stats[1, 1]++;
            }
            {
                var xml = new XElement("ItemImage",
                    new XElement("MobileId", responceImage.Id),
                    new XElement("ItemSID", requestImage.SID),
                    new XElement("Type", requestImage.Type),
                    new XElement("MobileSyncToken", responceImage.SyncToken + 1));
                var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
                if (resp != "Marked")
                    Log(WebSyncLogType.Error, string.Format("An error happened when marking picture as sent: Name:{0}, ID:{1}, ItemRef:{2}, PicNo:{3}, {4}", requestImage.ItemName, responceImage.Id, requestImage.ItemRef, requestImage.Type, resp));
            }
        }

        /// <summary>
        /// Records a posted setting: it logs it and counts it as added or updated in Stats row 3,
        /// depending on whether the sent setting had an Id. It then writes MobileId, the key and
        /// the response token plus one back to the POS. This method makes no ErrorCode check.
        /// </summary>
        private void MarkSettingAsSent(Setting requestSetting, POSEntity responceSetting)
        {
            {
                var action = (requestSetting.Id == null) ? "Setting added to the Mobile Sync" : "Setting updated on the Mobile Sync";
                Log(WebSyncLogType.Info, string.Format("{0}: Key:{1}, ID:{2}", action, requestSetting.Key, responceSetting.Id));
            }
            if (requestSetting.Id == null)
            {
                Stats[3, 0]++;
            }
            else
            {
                Stats[3, 1]++;
            }
            {
                // The key is written back with a "web_" prefix, so key "TaxRate" is stored as
                // "web_TaxRate".
                var xml = new XElement("Setting",
                    new XElement("MobileId", responceSetting.Id),
                    new XElement("Key", "web_" + requestSetting.Key),
                    new XElement("MobileSyncToken", responceSetting.SyncToken + 1));
                var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
                if (resp != "Marked")
                    Log(WebSyncLogType.Error, string.Format("An error happened when marking setting as sent: Key:{0}, ID:{1}, {2}", requestSetting.Key, responceSetting.Id, resp));
            }
        }

        
        /// <summary>
        /// Writes one web department into the POS. With the stop flag clear, a department carrying
        /// an Error is counted and logged without being sent. Otherwise its XML goes through a "put
        /// websync/" query, and the reply decides which counter rises. With the stop flag set, the
        /// marker moves to this department's time minus one second and is stored.
        /// </summary>
        private void SaveDepartment(Department department)
        {
            if (!POSService.IsSyncEnabledforDownLoadandSave)               
            {
                if (!string.IsNullOrEmpty(department.Error))
                {
                    NumberOfErrors++;
                    Log(WebSyncLogType.Error, string.Format("SaveDepartment(Department department): An error happened when syncing department to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", department.Name, department.Id));
                }
                else
                {
                    try
                    {
                        var xml = DepartmentConvertor.ToPOSXml(department);
                        var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
                        // "Skipped" changes no counter, "Created" counts in Stats[4,2], "Updated"
                        // and "Marked" both count as updates in Stats[4,3], and any other reply
                        // counts as an error.
                        switch (resp)
                        {
                            case "Skipped":
                                break;
                            case "Created":
                                Stats[4, 2]++;
                                Log(WebSyncLogType.Info, string.Format("Department added to the QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", department.Name, department.Id));
                                break;
                            case "Updated":
                            case "Marked":
                                Stats[4, 3]++;
                                Log(WebSyncLogType.Info, string.Format("Department updated in the QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", department.Name, department.Id));
                                break;
                            default:
                                NumberOfErrors++;
                                Log(WebSyncLogType.Error, string.Format("An error happened when syncing department to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}, {2}", department.Name, department.Id, resp));
                                break;
                        }
                        // The marker rises to this department's ServerLastUpdatedTime after any
                        // reply that did not throw, error replies included.
                        if (_departmentsMarker < department.MetaData.ServerLastUpdatedTime.Value)
                        {
                            _departmentsMarker = department.MetaData.ServerLastUpdatedTime.Value;
                        }
                    }
                    catch (Exception) {
                        // On an exception, the marker is set to this department's time minus one
                        // second and stored at once.
                        _departmentsMarker = department.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                        _kvs["websyncdepartmentsmarker"] = _departmentsMarker.ToString("o");                        
                        NumberOfErrors++;
                        Log(WebSyncLogType.Error, string.Format("SaveDepartment():An error happened when syncing department to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", department.Name, department.Id));
                    }
                }                
            }
            else
            {
                // For example, a department updated at 10:00:05 leaves a marker of 10:00:04, and
                // that marker plus one second is 10:00:05 again.
                _departmentsMarker = department.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                _kvs["websyncdepartmentsmarker"] = _departmentsMarker.ToString("o");
                Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
            }
        }

        /// <summary>
        /// Writes one web item into the POS with the same rules as SaveDepartment, using Stats row
        /// 0 and the items marker.
        /// </summary>
        private void SaveItem(Item item)
        {
            if (!POSService.IsSyncEnabledforDownLoadandSave)
            {
                if (!string.IsNullOrEmpty(item.Error))
                {
                    NumberOfErrors++;
                    Log(WebSyncLogType.Error, string.Format("An error happened when syncing item to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", item.Name, item.Id));
                }
                else
                {
                    try
                    {
                        // DataState is set to "Normal" before conversion, so the XML sent to the
                        // POS carries that state whatever the web copy had.
                        item.DataState = "Normal";
                        var xml = ItemConvertor.ToPOSXml(item);
                        var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
                        switch (resp)
                        {
                            case "Skipped":
                                break;
                            case "Created":
                                Stats[0, 2]++;
                                Log(WebSyncLogType.Info, string.Format("Item added to the QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", item.Name, item.Id));
                                break;
                            case "Updated":
                            case "Marked":
                                Stats[0, 3]++;
                                Log(WebSyncLogType.Info, string.Format("Item updated in the QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", item.Name, item.Id));
                                break;
                            default:
                                NumberOfErrors++;
                                Log(WebSyncLogType.Error, string.Format("An error happened when syncing item to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}, {2}", item.Name, item.Id, resp));
                                break;
                        }
                        // Raised after any reply that did not throw, error replies included.
                        if (_itemsMarker < item.MetaData.ServerLastUpdatedTime.Value)
                        {
                            _itemsMarker = item.MetaData.ServerLastUpdatedTime.Value;
                        }
                    }
                    catch (Exception)
                    {
                        // On an exception, the marker is set to this item's time minus one second
                        // and stored.
                        _itemsMarker = item.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                        _kvs["websyncitemsmarker"] = _itemsMarker.ToString("o");
                        NumberOfErrors++;
                        Log(WebSyncLogType.Error, string.Format("An error happened when syncing item to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", item.Name, item.Id));
                    }
                }
            }
            else
            {
                // With the stop flag set, the item is not sent; the marker goes to its time minus
                // one second and is stored.
                _itemsMarker = item.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                _kvs["websyncitemsmarker"] = _itemsMarker.ToString("o");
                Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
            }
        }

        /// <summary>
        /// Writes one web image into the POS with the same rules as SaveDepartment, using Stats row
        /// 1 and the images marker; its log lines name the ItemRef.
        /// </summary>
        private void SaveImage(ItemImage itemImage)
        {
            if (!POSService.IsSyncEnabledforDownLoadandSave)
            {
                if (!string.IsNullOrEmpty(itemImage.Error))
                {
                    NumberOfErrors++;
                    Log(WebSyncLogType.Error, string.Format("An error happened when syncing image to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", itemImage.ItemRef, itemImage.Id));
                }
                else
                {
                    try
                    {
                       
                        var xml = ImageConvertor.ToPOSXml(itemImage);
                        var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
                        switch (resp)
                        {
                            case "Skipped":
                                break;
                            case "Created":
                                Stats[1, 2]++;
                                Log(WebSyncLogType.Info, string.Format("Image added to the QuickBooks Desktop Point of Sale: ItemID:{0}, ID:{1}", itemImage.ItemRef, itemImage.Id));
                                break;
                            case "Updated":
                            case "Marked":
                                Stats[1, 3]++;
                                Log(WebSyncLogType.Info, string.Format("Image updated in the QuickBooks Desktop Point of Sale: ItemID:{0}, ID:{1}", itemImage.ItemRef, itemImage.Id));
                                break;
                            default:
                                NumberOfErrors++;
                                Log(WebSyncLogType.Error, string.Format("An error happened when syncing image to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}, {2}", itemImage.ItemRef, itemImage.Id, resp));
                                break;
                        }
                        // Raised after any reply that did not throw.
                        if (_imagesMarker < itemImage.MetaData.ServerLastUpdatedTime.Value)
                        {
                            _imagesMarker = itemImage.MetaData.ServerLastUpdatedTime.Value;
                        }
                    }
                    catch (Exception)
                    {
                        // Both the exception path and the stop path set the marker to this image's
                        // time minus one second and store it.
                        _imagesMarker = itemImage.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                        _kvs["websyncimagesmarker"] = _imagesMarker.ToString("o");
                        NumberOfErrors++;
                        Log(WebSyncLogType.Error, string.Format("An error happened when syncing image t QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", itemImage.ItemRef, itemImage.Id));
                    }
                }
            }
            else
            {
                _imagesMarker = itemImage.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                _kvs["websyncimagesmarker"] = _imagesMarker.ToString("o");
                Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
            }
        }


        /// <summary>
        /// Writes one web receipt into the POS. Receipts without a SalesReceiptHeader are passed
        /// over with no log and no marker change. An exception here does not raise NumberOfErrors,
        /// and both the exception and stop paths only move the marker forward.
        /// </summary>
        private void SaveReceipt(SalesReceipt receipt)
        {
            if (!POSService.IsSyncEnabledforDownLoadandSave)                
            {
                if (receipt.SalesReceiptHeader != null)
                {
                    try
                    {

                        var xml = SalesReceiptConvertor.ToPOSXml(receipt);
                        var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
                        // This switch has no "Marked" case, so that reply counts as an error for
                        // receipts.
                        switch (resp)
                        {
                            case "Skipped":
                                break;
                            case "Created":
                                Stats[2, 2]++;
                                Log(WebSyncLogType.Info, string.Format("Receipt added to the QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", receipt.SalesReceiptHeader.DocNumber, receipt.Id));
                                break;
                            case "Updated":
                                Stats[2, 3]++;
                                Log(WebSyncLogType.Info, string.Format("Receipt updated in the QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}", receipt.SalesReceiptHeader.DocNumber, receipt.Id));
                                break;
                            default:
                                NumberOfErrors++;
                                Log(WebSyncLogType.Error, string.Format("An error happened when syncing receipt to QuickBooks Desktop Point of Sale: Name:{0}, ID:{1}, {2}", receipt.SalesReceiptHeader.DocNumber, receipt.Id, resp));
                                break;
                        }
                        // Raised only when the receipt is later than the current marker.
                        if (_receiptsMarker < receipt.MetaData.ServerLastUpdatedTime.Value)
                        {
                            _receiptsMarker = receipt.MetaData.ServerLastUpdatedTime.Value;
                        }
                    }
                    catch (Exception)
                    {
                        // The marker becomes this receipt's time minus one second only if that is
                        // later than its current value, and it is then stored. For example, a
                        // marker of 10:05:00 and a failing receipt at 10:03:00 keep 10:05:00.
                        if (_receiptsMarker < receipt.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1))
                        {
                            _receiptsMarker = receipt.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                        }
                        _kvs["websyncreceiptsmarker"] = _receiptsMarker.ToString("o");
                        Log(WebSyncLogType.Error, string.Format("An error happened when syncing receipt to QuickBooks Desktop Point of Sale: ID:{0}", receipt.Id));
                    }
                }              
            }
            else
            {
                // A stop request applies the same forward-only rule before storing the marker.
                if (_receiptsMarker < receipt.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1))
                {
                    _receiptsMarker = receipt.MetaData.ServerLastUpdatedTime.Value.AddSeconds(-1);
                }
                _kvs["websyncreceiptsmarker"] = _receiptsMarker.ToString("o");
                Log(WebSyncLogType.Info, string.Format("Mobile Sync stopped due to initiate a transaction or change of account. It will resume automatically with the auto sync.", ""));
                _logger.Debug("Sync stopped as POSService.IsSyncEnabledforDownLoadandSave is to set true, due to initiate a transaction or change of account. It will resume automatically with the auto sync");
            }
        }                  
              

        /// <summary>
        /// Writes one web setting into the POS and counts the reply in Stats row 3. It touches no
        /// marker and has no try block, so exceptions from the conversion or the query reach the
        /// caller.
        /// </summary>
        private void SaveSetting(Setting setting)
        {
            var xml = SettingConvertor.ToPOSXml(setting);
            var resp = _service.RESTQuery(string.Format("put websync/ {0}", xml));
            switch (resp)
            {
                case "Skipped":
                    break;
                case "Created":
                    Stats[3, 2]++;
                    Log(WebSyncLogType.Info, string.Format("Setting added to the QuickBooks Desktop Point of Sale: Name:{0}", setting.Key));
                    break;
                case "Updated":
                    Stats[3, 3]++;
                    Log(WebSyncLogType.Info, string.Format("Setting updated in the QuickBooks Desktop Point of Sale: Name:{0}", setting.Key));
                    break;
                default:
                    NumberOfErrors++;
                    Log(WebSyncLogType.Error, string.Format("An error happened when syncing setting to QuickBooks Desktop Point of Sale: Name:{0}, {1}", setting.Key, resp));
                    break;
            }
        }
    }
}
