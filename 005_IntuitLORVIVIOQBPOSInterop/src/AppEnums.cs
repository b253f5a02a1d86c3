using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public interface IREPLState
    {
        string REPLState { get; }
    }
    /// <summary>
    /// Enables command availability
    /// </summary>
    [Flags]
    public enum ApplicationActions : uint
    {
        None                    = 0,
        MarkedForShutdown       = 0x0001,
        UpdateApplication       = 0x0002,
        UpdateDatabase          = 0x0004,
        LoginRequired           = 0x0008,
        UnsettledBatch          = 0x0010,
        BackupRequired          = 0x0020,
        SetupRequired           = 0x0040,
        LicenseCheckIsNeeded    = 0x0080,
        VoiceAuth               = 0x0100,
    }

    /// <summary>
    /// Defines the application state
    /// </summary>
    public enum ApplicationStateType
    {
        Disconnected,
        Connected,
        Verified,
        Ready,
        Locked,
        SyncServicesInProgress
    }

    internal enum ConnectionState
    {
        Disconnected,
        LoggedOut,
        LogedIn
    }

    /// <summary>
    /// A LORVIVIO POS service may already be running on a machine before the LORVIVIO POS instance is started.
    /// To avoid competition on who will use the single POS service first, the application has to take two steps to connect and execute commands:
    /// 1) connect to the service. This can be done only after LORVIVIO POS gets a license number. The licesn number defines which database to use.
    ///    a) If the service is running on the machine it is immediatly connected
    ///    b) If the service is not running on this machine LORVIVIO POS will interrogate POS operational service to detect the existence of the POS operational service on the computers the network
    /// 2) login to the service. This stage requires a valid LORVIVIO POS password
    /// 3) Executing POS command. This stage requires the operator to be authorized
    /// </summary>
    public enum ConnectionStateChange
    {
        Connect,
        Disconnect,
        Login,
        Logout,
        Connected = Connect
    }

    public enum ConnectionWizardType
    {
        RegularStartup,
        StartNewCompany,
        BackupCompany,
        AutomaticBackup,
        ReplaceStore,

        // The names the main menu's connection wizard command uses (company creation, backup).
        CompanyCreation = StartNewCompany,
        IwtBackup = BackupCompany
    }

    /// <summary>
    /// Defines statuses that POS Service returns as the execution result
    /// </summary>
    public enum CommandStatus
    {
        New,
        Success,
        Fail,
        Progress,

        // The name the shell's header uses for the failure reported when the engine can't be called.
        CommandResponseCallbackError = Fail
    }

    /// <summary>
    /// Values start at 1, so the default value 0 matches no card type.
    /// </summary>
    public enum CreditCardTypeEnum
    {
        Visa = 1,
        Master = 2,
        Discover = 3,
        AmEx = 4,
        Dinners = 5,
        JSB = 6,
        // The tender bar's spellings.
        Amex = AmEx, Diners = Dinners, JCB = JSB
    }

    public enum EntityPartMode
    {
        /// <summary>
        /// Data manipulation is permitted only within the main entity view. 
        /// Each data change submits it back to POS.
        /// </summary>
        Direct,

        /// <summary>
        /// Data manipulation is permited only within the child entity view.
        /// On an attempt to add the item to a list the child view is presented as modal window.
        /// Each child view's data change submits it back to POS.
        /// </summary>
        Dialog,

        /// <summary>
        /// Data manipulation is permitted within both main and child entity windows. The main entity save is required to update data in POS.
        /// </summary>
        DirectWithSave,

        // The sale's spellings: a part made in its own dialog (Create) or changing the document at once (Modify).
        Create = Dialog,
        Modify = Direct
    }

    /// <summary>
    /// Member order differs from FieldType, so numeric values do not line up between the two enums;
    /// convert by name, never by cast.
    /// </summary>
    public enum FieldExtType
    {
        String,
        Int32,
        Int64,
        Boolean,
        Double,
        Quantity,
        Currency,
        DateTime,
        Date,
        Time,
        Enum,
        Memo,
        Picture,
        Formula
    }

    /// <summary>
    /// Flags enum; NoList is the only option the schema parser sets.
    /// </summary>
    [Flags]
    public enum FieldOptions
    {
        None = 0,
        NoList = 1
    }

    /// <summary>
    /// Each member maps to a CLR type in ServiceField.PropertyType; any other value falls back to
    /// string there.
    /// </summary>
    public enum FieldType
    {
        Int32,
        Int64,
        Boolean,
        Double,
        Date,
        String,

        // The names the shell's report table uses.
        DateTime = Date,
        Decimal = Double,
        // Other versions' names.
        Number = Double, FixedPoint = Double,
        Bool = Boolean, Float = Double
    }

    public enum FldSetSetProgress
    {
        Started,
        Finished,
        Failure
    }

    public enum Defaultness
    {
        None,
        Default,
        Intrusive,
        // Other versions' names for Default: a button shown unless the layout hides it.
        PrimaryAction = Default, Primary = Default, Secondary = Default, Positive = Default, Normal = Default, One = Default, Enforced = Default
    }

}
