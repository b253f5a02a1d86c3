/*
 * Holds the shell's shared string constants: key names, service parameter and header names,
 * relative service paths, state and counter labels, button captions and user-facing messages. The
 * class has no methods or state, so callers only read these values to look up entries, build
 * requests or show text. Every value in the class is distinct, so no two keys can match the same
 * entry. Two of the messages carry an {{AccountName}} token that callers must replace before use.
 */
using System.Linq;

namespace QBPOSShell
{
    /// <summary>
    /// All members are const, so C# copies each value into every assembly that uses it at compile
    /// time; changing a value means rebuilding those assemblies, or they keep the old string.
    /// </summary>
    public static class Constants
    {
        #region Premrketing Opt-in

        /// <summary>
        /// Counter names, plus a separate value meaning no counter; C# string equality is
        /// case-sensitive by default, so comparisons must use the exact spelling.
        /// </summary>
        public const string PREMFA_COMPANY_OPEN_COUNTER = "companyFileOpen";
        public const string PREMFA_END_OF_DAY_COUNTER = "eodProcessing";
        public const string PREMFA_COUNTER_NONE = "None";
        public const string PREMFA_CID = "qbpospremfa-payment-01";
        /// <summary>
        /// This path and the others here that start with a slash carry no scheme or host, so they
        /// must be joined to a base address before a request is made.
        /// </summary>
        public const string PREMFA_TARGET_URI = "/app/qbdtroa/index.html";
        public const string PREMFA_HYDRATION_URI = "/v1/hydration/current/hydrationurl";
        /// <summary>
        /// Parameter names, kept apart from the values sent under them; they mix a short code,
        /// lower case, camel case and underscores, so each must be copied as written rather than
        /// derived from a pattern.
        /// </summary>
        public const string PREMFA_SERVICE_PARAM_LICENSE_KEY = "LK";
        public const string PREMFA_SERVICE_PARAM_USER_EMAIL = "username";
        public const string PREMFA_SERVICE_PARAM_CID = "cid";
        public const string PREMFA_SERVICE_PARAM_OFFERING_ID = "offeringId";
        public const string PREMFA_SERVICE_PARAM_ECR_EMAIL_ID = "email_id";
        public const string PREMFA_ECR_STATUS_API_URI = "/en_US/request_email_update/qbdt/status";
        /// <summary>
        /// Name of an error counter, not a path or a state, although it sits between them.
        /// </summary>
        public const string PREMFA_ECR_STATUS_API_ERROR_COUNT = "ecrApiErrorCount";
        /// <summary>
        /// Six state labels; a state held as text matches only if it equals one of them exactly.
        /// PREMFA_STATE_ECR_SUCCESSFUL holds ECRComplete, so search by value as well as by name
        /// when tracing it.
        /// </summary>
        public const string PREMFA_STATE_TRIGGERED = "Triggered";
        public const string PREMFA_STATE_RETAIN_EMAIL = "RetainEmail";
        public const string PREMFA_STATE_CHANGE_EMAIL = "ChangeEmail";
        public const string PREMFA_STATE_NO_ACCESS = "NoAccess";
        public const string PREMFA_STATE_ECR_SUCCESSFUL = "ECRComplete";
        public const string PREMFA_STATE_FORCED_KILL = "ForcedKill";
        /// <summary>
        /// Application context label for this flow, distinct from the state and counter strings
        /// above.
        /// </summary>
        public const string PREMFA_SPLUNK_APP_CONTEXT = "PreMFA";

        #endregion

        // GoPayment
        public const string QBPOS_OFFERING_ID = "Intuit.smallbusiness.quickbookspointofsale.qbpos";
        /// <summary>
        /// Key names; syncedrealm is lower case while its neighbours use Pascal case, so lookups
        /// must copy each value exactly.
        /// </summary>
        public const string QBPOS_KEY_REALM = "Realm";
        public const string QBPOS_KEY_REALM_ROLE_ID = "RealmRoleId";
        public const string QBPOS_KEY_WEB_LOGIN = "WebLogin";
        public const string QBPOS_KEY_SYNCED_REALM = "syncedrealm";
        public const string QBPOS_KEY_CLOUD_COMPANY_NAME = "CloudCompanyName";
        public const string QBPOS_KEY_MERCHANT_ACNT_NUMBER = "MerchantAccountNumber";
        public const string QBPOS_KEY_SESSION_TICKET = "SessionTicket";
        public const string QBPOS_KEY_ACCESS_TOKEN = "AccessToken";
        public const string QBPOS_KEY_CONSUMER_TOKEN = "ConsumerKeySecret";
        public const string QBPOS_SYSADMIN_USER = "Sysadmin";
        /// <summary>
        /// Button caption strings, one per standard choice; QBPOS_BOTTON_NONE keeps its spelling as
        /// declared, so references must use that name.
        /// </summary>
        public const string QBPOS_BUTTON_OK = "OK";
        public const string QBPOS_BUTTON_CANCEL = "Cancel";
        public const string QBPOS_BUTTON_CLOSE = "Close";
        public const string QBPOS_BUTTON_YES = "Yes";
        public const string QBPOS_BUTTON_NO = "No";
        public const string QBPOS_BOTTON_NONE = "";

        public const string QBPOS_KEY_PAYMENTS_USERNAME = "PaymentsUserName";
        /// <summary>
        /// Pin-pad allowance keys whose values follow no single pattern, for example Allow1.3PINPad
        /// beside Allow15.X_PINPAD, so each must be matched exactly as written.
        /// </summary>
        public const string QBPOS_KEY_ALLOW_OLDER13_PINPAD = "Allow1.3PINPad";
        public const string QBPOS_KEY_ALLOW_OLDER15_PINPAD = "Allow15.X_PINPAD";
        public const string QBPOS_KEY_ALLOW_OLDER23_PINPAD = "Allow23.X_PINPAD";
        public const string QBPOS_KEY_ALLOW_EMV_DEBIT_SWIPE_1514 = "EMVDebitSwipeAllow15.1.4PINPad";
        public const string QBPOS_KEY_ALLOW_EMVPARAMETER = "PinPadSerialNosToBeUpdateEMVParameter";

        // Ecommerce specific settings
        public const string QBPOS_KEY_ECOMMERCE_ACESSTOKEN = "Ecommerce_AccessToken";
        /// <summary>
        /// The keys from QBPOS_KEY_ECOMMERCE_ACESSTOKEN through QBPOS_KEY_ECOMMERCE_ACTIVATIONDATE
        /// all share the Ecommerce_ prefix, and no other value in the class starts with it, so
        /// filtering by that prefix finds exactly this group.
        /// </summary>
        public const string QBPOS_KEY_ECOMMERCE_REFRESHTOKEN = "Ecommerce_RefreshToken";
        public const string QBPOS_KEY_ECOMMERCE_RTEXPIRESDATETIME = "Ecommerce_RTExpiresOn";
        public const string QBPOS_KEY_ECOMMERCE_SUBSCRIBERID = "Ecommerce_SubScriberId";
        public const string QBPOS_KEY_ECOMMERCE_ISENABLED = "Ecommerce_IsEnabled";
        public const string QBPOS_KEY_ECOMMERCE_CANSHOWSUBSCRIPTIONINFO = "Ecommerce_CanShowSubScriptionInfo";
        public const string QBPOS_KEY_ECOMMERCE_STATUSAPILASTUPDATEDDATETIME = "Ecommerce_LastUpdatedDateTime";
        public const string QBPOS_KEY_ECOMMERCE_SUBSCRIBERSETTINGS = "Ecommerce_SubScriberSettings";
        public const string QBPOS_KEY_ECOMMERCE_TOKENTYPE = "Ecommerce_TokenType";
        public const string QBPOS_KEY_ECOMMERCE_CUSTOMERTYPE = "Ecommerce_CustomerType";
        public const string QBPOS_KEY_ECOMMERCE_SUBSCRIPTIONSTATUS = "Ecommerce_SubScriptionStatus";
        public const string QBPOS_KEY_ECOMMERCE_PLANNAME = "Ecommerce_PlanName";
        public const string QBPOS_KEY_ECOMMERCE_BILLINGTYPE = "Ecommerce_BillingType";
        public const string QBPOS_KEY_ECOMMERCE_NEXTBILLINGDATE = "Ecommerce_NextBillingDate";
        public const string QBPOS_KEY_ECOMMERCE_ACCESSTOKENVALIDDATETIME = "Ecommerce_AccessTokenValidDateTime";
        public const string QBPOS_KEY_ECOMMERCE_CURRENTPLANACTIVESTATUS = "Ecommerce_CurrentPlanActiveStatus";
        public const string QBPOS_KEY_ECOMMERCE_ACTIVATIONDATE = "Ecommerce_ActivationDate";
        /// <summary>
        /// These two keys sit in the group but lack the Ecommerce_ prefix.
        /// </summary>
        public const string QBPOS_KEY_GP_SERVICE_AWS = "MobileSyncAWSEnabled";
        public const string QBPOS_KEY_EMVREVERSE_TOKEN = "EmvReverseToken";

        // For Discovery telemetry
        public const string QBPOS_KEY_ECOMMERCE_DISCOVERYBUTTON_CLICKCOUNT = "EcommerceDiscoveryButtonClickCount";
        /// <summary>
        /// Click-count keys start with Ecommerce but have no underscore after it, so they fall
        /// outside the Ecommerce_ prefix group.
        /// </summary>
        public const string QBPOS_KEY_ECOMMERCE_FILEMENU_CLICKCOUNT = "EcommerceDiscoveryFileMenuClickCount";
        public const string QBPOS_KEY_ECOMMERCE_POSMENU_CLICKCOUNT = "EcommerceDiscoveryPOSMenuClickCount";
        public const string QBPOS_KEY_ECOMMERCE_LEARNMORE_CLICKCOUNT = "EcommerceDiscoveryRadioButtonLearnMoreClickCount";
        public const string QBPOS_KEY_ECOMMERCE_SETUPWIZARD_CLICKCOUNT = "EcommerceDiscoveryHardwareSetupWizardClickCount";

        // For Reports telemetry
        public const string QBPOS_KEY_ECOMMERCE_SALESDETAILSREPORT_CLICKCOUNT = "EcommerceSalesDetailsReportClickCount";
        /// <summary>
        /// Same naming scheme as the click counts above, each ending in ClickCount.
        /// </summary>
        public const string QBPOS_KEY_ECOMMERCE_ZOUTSTORECLOSEREPORT_CLICKCOUNT = "EcommerceZOutStoreReportClickCount";
        public const string QBPOS_KEY_ECOMMERCE_SOLDBYCHANNELREPORT_CLICKCOUNT = "EcommerceSoldByChannelReportClickCount";

        public const string QBPOS_KEY_APPID = "QBPOSappId";
        public const string QBPOS_KEY_APPVERSION = "QBPOSappVersion";


        /// <summary>
        /// Display title text, unlike the key names around it.
        /// </summary>
        public const string QBPOS_HELP_DIALOG = "QuickBooks Desktop Point of Sale Help";
        public const string QBPOS_HELP_INDEX = "helpIndex";
        public const string QBPOS_DATABASEINSTANCEID = "DataBaseInstanceId";

        //For starting setup wizard
        public const string QBPOS_HARDWARE_SETUP_WIZARD = "hwSetupWizard";
        public const string QBPOS_HARDWARE_PREFS = "wsprefs";
        /// <summary>
        /// These three values repeat their own constant names, unlike most keys in the class.
        /// </summary>
        public const string QBPOS_KEY_USEQBFORHARDWARE = "QBPOS_KEY_USEQBFORHARDWARE";
        public const string QBPOS_KEY_USEQBFORECOMMERCE = "QBPOS_KEY_USEQBFORECOMMERCE";
        public const string QBPOS_KEY_USEQBFORSTOREEXCHANGE = "QBPOS_KEY_USEQBFORSTOREEXCHANGE";

        public const string QBPOS_KEY_IsWriteToDataExchangerONLY = "IsWriteToDataExchangerONLY";
        public const string QBPOS_KEY_QBCONVERTEDLNs = "QBConvertedLNs";  // the below two keys are added to take care of account export data 
        public const string QBPOS_KEY_QBUnCONVERTEDLNs = "QBUnConvertedLNs";
        public const string QBPOS_KEY_SkipDataExtProcessing = "SkipDataExtProcessing";
        public const string QBPOS_KEY_IntegratedApplicationIds = "IntegratedApplicationIds";

        // AWS Properties
        public const string QBPOS_KEY_AWS_LASTUPDATED_DATE = "QBPOS_KEY_AWS_LASTUPDATED_DATE";
        /// <summary>
        /// As with the date key above, this value repeats the constant's own name.
        /// </summary>
        public const string QBPOS_KEY_AWS_LASTUPDATED_VERSION = "QBPOS_KEY_AWS_LASTUPDATED_VERSION";

        //AWS AVS feature keys
        public const string QBPOS_KEY_AWS_AVSVALIDATION_ENABLED = "QBPOS_KEY_AWS_AVSVALIDATION_ENABLED";
        /// <summary>
        /// This value also repeats the constant's name, as its paired enabled key does.
        /// </summary>
        public const string QBPOS_KEY_AWS_AVSVALIDATION_CARDTYPES = "QBPOS_KEY_AWS_AVSVALIDATION_CARDTYPES";

        //EOL AppSettings prefix for fetching QBPOS_EOLAppSettings.txt and apply the flags from file if its found.
        public const string QBPOS_EOL_APPSETTINGS = "QBPOS_EOLAppSettings";

        //BrowserControlOption prefix for fetching QBPOSBrowserControlOption.txt and apply the browser control options if its found.
        public const string QBPOS_BrowserControlOption = "QBPOS_BrowserControlOption";

        //MTL Compliance item key prefix for Liability disclosure content.
        public const string QBPOS_MTL_COMPLIANCEDISCLOSURE = "QBPOS_ComplianceDisclosure";

        /// <summary>
        /// Header names, kept separate from the parameter names in the region above.
        /// </summary>
        public const string SERVICE_HEADER_TID = "intuit_tid";
        public const string SERVICE_HEADER_OFFERING_ID = "intuit_offeringId";

        //EOL releated constants
        public const string EOL_FLAG_MOBILE_SYNC = "MobileSync";
        /// <summary>
        /// Together with EOL_FLAG_MOBILE_SYNC above, the first three flags pair by name with the
        /// three messages below, while EOL_FLAG_Ecommerce pairs with EOL_ECOMMERCE_MESSAGE at the
        /// end of the class.
        /// </summary>
        public const string EOL_FLAG_SANGRIA = "Sangria";
        public const string EOL_FLAG_PAYMENTS = "Payments";
        public const string EOL_FLAG_Ecommerce = "Ecommerce";
        public const string EOL_FLAG_EcommerceKnownAppStatus = "EcommerceEOLKnownAppStatus";
        /// <summary>
        /// Complete user-facing sentences with no placeholders, so they can be used as they are,
        /// unlike the two account messages further down.
        /// </summary>
        public const string EOL_MESSAGE_SANGRIA = "The version of QuickBooks Desktop Point of Sale you are using does not support Sangria (Vendor) search anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version.";
        public const string EOL_MESSAGE_MOBILE_SYNC = "The version of QuickBooks Desktop Point of Sale you are using does not support Mobile Sync anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version.";
        public const string EOL_MESSAGE_PAYMENTS = "The version of QuickBooks Desktop Point of Sale you are using does not support Credit/Debit card transaction anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version";

        public const string QBPOS_KEY_GO_PAYMENT_ENABLED = "GoPaymentEnabled";
        /// <summary>
        /// Joined into one string at compile time. The &lt;LineBreak/&gt; tags mark breaks for
        /// whatever renders the text, and {{AccountName}} appears three times, so every occurrence
        /// must be replaced, as string Replace does, not just the first.
        /// </summary>
        public const string GOPAYMENT_ENABLED_MSGBOX = "The selected “{{AccountName}}” account do not have permission to access GO Payment App.<LineBreak/><LineBreak/>"
                                                       + "To enable Mobile Sync for this account follow below steps <LineBreak/><LineBreak/>"
                                                       + "•  Please use “{{AccountName}}” account to login in to GO Payment app<LineBreak/><LineBreak/>"
                                                       + "•  Logout and Login into QBPOS using “{{AccountName}}” account. <LineBreak/><LineBreak/>"
                                                       + "Do you want to continue anyway?";
        /// <summary>
        /// Plain one-paragraph form of the message above, with no &lt;LineBreak/&gt; tags; it also
        /// carries {{AccountName}} three times.
        /// </summary>
        public const string GOPAYMENT_ENABLED_ERROR = "The selected “{{AccountName}}” account do not have permission to access GO Payment App. "
                                                       + "Please use “{{AccountName}}” account to login in to GO Payment app, logout and Login into QBPOS using “{{AccountName}}” account.";


        /// <summary>
        /// Key names for the known and unknown app lists; their values carry the QBPOS_ prefix, not
        /// Ecommerce_.
        /// </summary>
        public const string QBPOS_Ecommerce_Known_APPS = "QBPOS_Ecommerce_Known_Apps"; 
        public const string QBPOS_Ecommerce_UnKnown_EOL_APPS = "QBPOS_Ecommerce_UnKnown_EOL_Apps";
        public const string EOL_ECOMMERCE_MESSAGE = "The version of QuickBooks Desktop Point of Sale you are using does not support Ecommerce integration via Intuit Service anymore. Please consider upgrading your QuickBooks Desktop Point of Sale to latest version.";

    }
}
