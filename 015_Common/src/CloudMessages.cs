namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Sent when the payments connection changes, so the payments widget reads it again.
    /// </summary>
    public class PaymentsMessage
    {
    }

    /// <summary>
    /// Sent when the cloud realm the shell is attached to changes (sign-in, sign-out, upgrade); the
    /// second flag, the gift account's upgrade, is read by no receiver.
    /// </summary>
    public class CloudRealmInvalidatedMessage
    {
        public CloudRealmInvalidatedMessage(bool isUpgraded, bool isGiftUpgraded)
        {
            IsUpgraded = isUpgraded;
        }

        public bool IsUpgraded { get; private set; }
    }

    /// <summary>
    /// Sent when the gift card account was found and activated.
    /// </summary>
    public class GiftCardStatusInvalidatedMessage
    {
    }
}
