/*
 * Maps each SchemaType to the entity name used in REST paths, loads and caches each entity's
 * schema, and keeps the field lists used for entity lists. GetEntitySchema builds a schema on its
 * first request by querying "<name>/schema", wrapping the XML in a ServiceSchema and letting
 * LookupHelper attach registered lookup functions. Later calls return that cached instance until
 * Reset clears it. List fields start from built-in defaults for each type. SetCustomListFields
 * stores each client's list along with the union of the defaults and every client's fields, and
 * GetListFields then returns that union. All of this state is static and shared by every caller.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using ZenvoVel.Logging;

    public static class SchemaHelper
    {
        /// <summary>
        /// Caches built schemas by type. GetEntitySchema fills it and only Reset empties it.
        /// </summary>
        private static readonly Dictionary<SchemaType, ServiceSchema> DetailSchemas = new Dictionary<SchemaType, ServiceSchema>();

        /// <summary>
        /// Holds every SchemaType member, read once and scanned by GetEntityType.
        /// </summary>
        private static readonly Array EntityValues = Enum.GetValues(typeof(SchemaType));

        /// <summary>
        /// Holds each client's chosen list fields, keyed by schema type and client id.
        /// </summary>
        private static readonly Dictionary<Tuple<SchemaType, string>, List<string>> CustomListFields =
            new Dictionary<Tuple<SchemaType, string>, List<string>>();

        /// <summary>
        /// Holds, for each type, the defaults merged with every client's list; once a type has an
        /// entry here, GetListFields returns it instead of the defaults.
        /// </summary>
        private static readonly Dictionary<SchemaType, List<string>> CustomListFieldsUnion =
            new Dictionary<SchemaType, List<string>>();

        /// <summary>
        /// Default list fields for each entity type; GetDefaultListFields returns them and every
        /// custom union starts from them.
        /// </summary>
        private static readonly string[] ReceiptListFields =
            {
                "DocSID",
                "DocDate",
                "InvcHdrRcptStatus",
                "InvcHdrRcptType",
                "Workstation",
                "Store",
                "IsMobile",
                "IsEcommerce",
                "TransactionStoreName",
                "InvcNum",
                "Cashier",
                "BillToFullName",
                "ItemsCount",
                "Total",
                "InvcTotalQty", 
                "Tender"
            };

        private static readonly string[] VoucherListFields =
            {
                "DocSID",
                "DocDate",
                "VouStatus",
                "VouType",
                "Workstation",
                "Store",
                "VouNumber",
                "PrchAdjClerk",
                "Vendor",
                "ItemsCount",
                "Total",
                "VouPayment", 
                "VchrTotalQty"
            };

        private static readonly string[] InventoryListFields =
            {
                "ItemSID",
                "ItemNum",
                "Desc1",
                "DCSName",
                "Desc2",
                "IsMobile",
                "IsEcommerce",
                "OnlineStoreNames",
                "Attr",
                "Size",
                "QBPrc1",
                "StrQty",
                "ALU",
                "UPC"
            };

        private static readonly string[] CustomerListFields =
            {
                "CustSID",
                "FullName",
                "LName",
                "FName",
                "Company",
                "Phone1",
                "Phone2",
                "EMail",
                "Addr1",
                "Addr2",
                "Addr3",
                "ZIP"
            };

        private static readonly string[] DepartmentListFields =
            {
                "DeptSID",
                "DCSName",
                "DCS",
                "DefMgnPrc",
                "TaxCd",
                "DefMupP"
            };

        private static readonly string[] VendorListFields =
            {
                "VndrSID",
                "VendorCode",
                "Company",
                "Notes",
                "Phone1",
                "Addr1",
                "Addr2",
                "Addr3",
                "ZIP"
            };

        private static readonly string[] NoteListFields =
            {
                "DocSID",
                "LastModified",
                "Message",
                "Priority",
                "Associate"
            };

        private static readonly Logger Logger = new Logger(typeof(SchemaHelper));

        public static int Store1ID = 85;

        /// <summary>
        /// Gives the lowercase entity name used as the REST path prefix; Item gives "item", so
        /// CreateEntitySchema requests "item/schema", and TimeCard maps to "timecards". Unknown,
        /// and any value not listed, throws ArgumentOutOfRangeException.
        /// </summary>
        public static string GetEntityName(SchemaType schemaType)
        {
            switch (schemaType)
            {
                case SchemaType.Department:
                    return "department";
                case SchemaType.Vendor:
                    return "vendor";
                case SchemaType.Customer:
                    return "customer";
                case SchemaType.Item:
                    return "item";
                case SchemaType.Receipt:
                    return "receipt";
                case SchemaType.Voucher:
                    return "voucher";
                case SchemaType.Note:
                    return "note";
                case SchemaType.Style:
                    return "style";
                case SchemaType.Report:
                    return "report";
                case SchemaType.InventoryHistory:
                    return "inventoryhistory";
                case SchemaType.NavigationTrace:
                    return "navigationtrace";
                case SchemaType.SalesOrder:
                    return "salesorder";
                case SchemaType.PurchaseOrder:
                    return "purchaseorder";
                case SchemaType.TimeCard:
                    return "timecards";
                default:
                    throw new ArgumentOutOfRangeException("schemaType");
            }
        }

        /// <summary>
        /// Reverses GetEntityName by trying each member with an ordinal, case-insensitive compare,
        /// so "VENDOR" gives Vendor. Unknown is skipped because GetEntityName throws for it; no
        /// match, including null, returns Unknown.
        /// </summary>
        public static SchemaType GetEntityType(string entityName)
        {
            foreach (SchemaType val in EntityValues)
            {
                if (val != SchemaType.Unknown && String.Compare(GetEntityName(val), entityName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return val;
                }
            }

            return SchemaType.Unknown;
        }

        public static ServiceSchema GetEntitySchema(POSService service, string entityType)
        {
            // An unrecognised name is logged and gives null rather than an exception; a recognised
            // name is resolved again and passed to the typed overload.
            if (GetEntityType(entityType) == SchemaType.Unknown)
            {
                Logger.Inform(String.Format("Unknown entity type: {0}", entityType));
                return null;
            }
            else
            {
                return GetEntitySchema(service, GetEntityType(entityType));
            }
        }

        /// <summary>
        /// Create PosAdmin schema for an entity
        /// </summary>
        /// <param name="schemaType">For details see PosAdmin </param>
        /// <returns>service schema</returns>
        public static ServiceSchema CreateEntitySchema(POSService service, SchemaType schemaType)
        {
            // Each call makes a request and parses the response without caching, and malformed XML
            // throws from XElement.Parse. GetEntitySchema is the caching path.
            var statement = service.RESTQuery(GetEntityName(schemaType) + "/schema");

            XElement xdoc = XElement.Parse(statement);
            ServiceSchema ret = new ServiceSchema(xdoc);
            // Lookups registered before this point are attached to matching fields. A later
            // RegisterLookup does not reach a schema already cached until Reset forces a rebuild.
            LookupHelper.AttachLookups(ret);
            return ret;
        }

        /// <summary>
        /// Get list or create PosAdmin schema for an entity
        /// </summary>
        /// <param name="schemaType">For details see PosAdmin </param>
        /// <returns>service schema</returns>
        public static ServiceSchema GetEntitySchema(POSService service, SchemaType schemaType)
        {
            ServiceSchema res;
            // On a miss, the schema is built and then stored. If building throws, nothing is
            // stored, so the next call tries again.
            if (!DetailSchemas.TryGetValue(schemaType, out res))
            {
                res = CreateEntitySchema(service, schemaType);
                DetailSchemas.Add(schemaType, res);
            }

            return res;
        }

        /// <summary>
        /// Create or get service schema for the Department entity 
        /// </summary>
        public static ServiceSchema GetDepartmentSchema(POSService service)
        {
            return GetEntitySchema(service, SchemaType.Department);
        }

        /// <summary>
        /// Create or get service schema for the Vendor entity 
        /// </summary>
        public static ServiceSchema GetVendorSchema(POSService service)
        {
            return GetEntitySchema(service, SchemaType.Vendor);
        }

        /// <summary>
        /// Create or get service schema for the Customer entity 
        /// </summary>
        public static ServiceSchema GetCustomerSchema(POSService service)
        {
            return GetEntitySchema(service, SchemaType.Customer);
        }

        /// <summary>
        /// Create or get service schema for the Item entity 
        /// </summary>
        public static ServiceSchema GetInventorySchema(this POSService service)
        {
            // GetInventorySchema is an extension method, so service.GetInventorySchema() also
            // works, and it maps to the Item type.
            return GetEntitySchema(service, SchemaType.Item);
        }

        /// <summary>
        /// Create or get service schema for the Transaction detail entity 
        /// </summary>
        public static ServiceSchema GetReceiptSchema(POSService service)
        {
            return GetEntitySchema(service, SchemaType.Receipt);
        }

        /// <summary>
        /// Create or get service schema for the Purchase return entity 
        /// </summary>
        public static ServiceSchema GetVoucherSchema(POSService service)
        {
            return GetEntitySchema(service, SchemaType.Voucher);
        }

        /// <summary>
        /// Create or get service schema for the Notes entity 
        /// </summary>
        public static ServiceSchema GetNotesSchema(POSService service)
        {
            return GetEntitySchema(service, SchemaType.Note);
        }

        public static ServiceSchema GetNavigationTraceSchema(POSService service)
        {
            return GetEntitySchema(service, SchemaType.NavigationTrace);
        }

        /// <summary>
        /// Clear all cached schemas
        /// </summary>
        public static void Reset()
        {
            // Only schemas are cleared; custom list fields and lookup registrations stay. The next
            // GetEntitySchema call for each type queries the service again.
            DetailSchemas.Clear();
        }

        /// <summary>
        /// Getlist fields for an entity
        /// </summary>
        public static IEnumerable<string> GetListFields(SchemaType schemaType)
        {
            // A type never given custom fields gets its defaults. A type without defaults, such as
            // Style, throws ArgumentOutOfRangeException.
            if (CustomListFieldsUnion.ContainsKey(schemaType))
            {
                return CustomListFieldsUnion[schemaType];
            }
            else
            {
                return GetDefaultListFields(schemaType);
            }
        }

        private static IEnumerable<string> GetDefaultListFields(SchemaType schemaType)
        {
            switch (schemaType)
            {
                case SchemaType.Department:
                    return DepartmentListFields;
                case SchemaType.Vendor:
                    return VendorListFields;
                case SchemaType.Customer:
                    return CustomerListFields;
                case SchemaType.Item:
                    return InventoryListFields;
                case SchemaType.Receipt:
                    return ReceiptListFields;
                case SchemaType.Voucher:
                    return VoucherListFields;
                case SchemaType.Note:
                    return NoteListFields;
                default:
                    throw new ArgumentOutOfRangeException("schemaType");
            }
        }

        /// <summary>
        /// Stores the client's fields and rebuilds the union for the type. It returns false and
        /// changes nothing when the client's stored list counts as the same.
        /// </summary>
        public static bool SetCustomListFields(SchemaType schemaType, string clientID, List<string> fields)
        {
            var key = Tuple.Create(schemaType, clientID);

            List<string> oldFields;
            // Two lists count as the same when they have equal counts and no old field is missing
            // from the new list, ignoring order. [A, B] then [B, A] is unchanged, [A, B] then [A,
            // C] is changed, and with duplicates [A, A] then [A, B] also counts as unchanged.
            if (CustomListFields.TryGetValue(key, out oldFields)
                && oldFields.Count == fields.Count
                && !oldFields.Except(fields).Any())
            {
                return false;
            }

            CustomListFields[key] = fields;
            // The union is rebuilt from the defaults each time. For a type without defaults, this
            // throws after CustomListFields has already been updated.
            var newUnion = GetDefaultListFields(schemaType);
            CustomListFields.Where(x => x.Key.Item1 == schemaType).AsEnumerable().ForEach(x =>
            {
                // Union keeps the first occurrence and drops repeats, so defaults [A, B] with
                // client lists [B, C] and [D] give [A, B, C, D]. New fields from each client are
                // appended in the order the dictionary yields the clients.
                newUnion = newUnion.Union(x.Value);
            });
            // ToList evaluates the chained Union calls once, so the stored list is a fixed
            // snapshot.
            CustomListFieldsUnion[schemaType] = newUnion.ToList();
            return true;
        }
    }
}
