/*
 * Carries a gift store id, its activation status code, and an HTTP status code and message in
 * public mutable fields.
 */
using System.Net;

namespace QBPOSShell.CloudSync
{
    public class GiftCardActivationStatus
    {
        public string giftStoreId;

        public GiftCardActivationStatusCode giftCardActivationStatusCode;

        public HttpStatusCode httpStatusCode;

        public string httpMessage;
    }
}
