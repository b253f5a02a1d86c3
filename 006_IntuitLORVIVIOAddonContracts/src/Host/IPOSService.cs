namespace Intuit.LORVIVIO.AddonContracts.Host
{
    using System;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// These are the host services exposed to addons. WhenDocumentSelected yields read-only
    /// IPOSEntityReader values, while WhenDocumentChanged yields writable IPOSEntity values, so
    /// edits should start from change notifications. Picture calls address an image by item listID
    /// plus pictureNumber. HasRight takes a ushort, so right ids are limited to 0 to 65535.
    /// ProcessQBPOSXMLRequest exchanges whole XML request and response strings.
    /// </summary>
    public interface IPOSService
    {
        #region AddonRuntime

        /// <summary>
        /// Main API for added. Xml request and response.
        /// </summary>
        string ProcessQBPOSXMLRequest(string request);

        /// <summary>
        /// Loads the picture from QBPOS Image file.
        /// </summary>
        BitmapSource GetInventoryPicture(long listID,
            int pictureNumber);
        
        /// <summary>
        /// Saves the picture into QBPOS Image file
        /// </summary>
        void SetInventoryPicture(BitmapSource picture, 
            long listID, int pictureNumber);

        /// <summary>
        /// Observable document. On user select.
        /// </summary>
        IObservable<IPOSEntityReader> WhenDocumentSelected { get; }
        
        /// <summary>
        /// Observable document. On user modify.
        /// </summary>
        IObservable<IPOSEntity> WhenDocumentChanged { get; }

        /// <summary>
        /// QBPOS xml schema for the case
        /// </summary>
        string Schema(POSSchemaType schemaType);

        #endregion

        #region Runtime

        /// <summary>
        /// MessageBox extension. Invokes QBPOS version of messages.
        /// </summary>
        void ShowMessage(string message);

        /// <summary>
        /// Logger for addon runtime
        /// </summary>
        IPOSLogger GetLogger(Type ownerType);

        /// <summary>
        /// Security schema of current user.
        /// </summary>
        string SecuritySchema { get; }

        /// <summary>
        /// Security API. Determine if the security rule "ENABLED" for the current user.
        /// </summary>
        bool HasRight(ushort rightId);
        #endregion
    }
}
