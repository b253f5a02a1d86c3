namespace QBPOSShell.CloudSync
{
    using System.Collections.Generic;

    /// <summary>
    /// How card data was captured; FALLBACK_SWIPE is kept apart from SWIPE.
    /// </summary>
    public enum EFTMode
    {
        MANUAL,
        EMV,
        FALLBACK_SWIPE,
        SWIPE,
        CONTACTLESS_EMV
    };

    public enum ReplicaType
    {
        Local,
        Remote
    }

    /// <summary>
    /// Log entry kinds; ShellOnly marks entries that stay in the shell.
    /// </summary>
    public enum WebSyncLogType 
    {
        ShellOnly,
        Start,
        Stop,
        Error,
        Info       
    }

    public enum SyncProcess
    { 
        AddedToWeb,
        UpdatedOnWeb,
        AddedToPOS,
        UpdatedInPOS
    }

    public enum SyncEntity
    {
           Items,
           Images,
           Receipts,
           Settings,
           Departments 
    }

    /// <summary>
    /// One online-store subscription record; every field is a string, including dates and Verified.
    /// </summary>
    public struct ECommerceDataCollection
    {
        public string CreatedBy;
        public string UpdatedBy;
        public string DbId;
        public string PlanName;       
        public string ActivatedOn;
        public string SubscriberId;
        public string Verified;       
    }

    /// <summary>
    /// A table name, its rows and the attributes to return in a reply.
    /// </summary>
    public struct ECommerceTable
    {
        public string table;        
        public List<ECommerceDataCollection> data;
        public List<string> attributesToReturn;     
     }
    
    ///This is the enum name who returns as Gift Card Account Activation's status code 
    ///In each and every Gift Card In Progress screen this status code will be look in to identify how many Gift Card Accounts are available for Credentials and activated.
   public enum GiftCardActivationStatusCode:int
    {
        /// <summary>
        /// None is the default value, so a fresh variable reads as no status yet.
        /// </summary>
        None,
        SubscribedGiftCardAccountFound,
        NoGiftCardAccounts,
        AllGiftCardAccountsCancelled
    }

   // GoPayment
   public enum GoPayOperation:int
   {
       Departments,
       Inventory,
       Images,
       Receipts
   }

   public enum GoPayOperationType:int
   {
       Put,
       Get
   }
}
