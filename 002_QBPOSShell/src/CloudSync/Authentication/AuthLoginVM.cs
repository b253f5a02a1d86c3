namespace QBPOSShell.CloudSync.Authentication
{
    /// <summary>
    /// The user-name sign-in content of the payments dialog; the gift card page marks a sign-in
    /// made for the gift service.
    /// </summary>
    public class AuthLoginVM
    {
        public bool IsGiftService { get; set; }
    }
}
