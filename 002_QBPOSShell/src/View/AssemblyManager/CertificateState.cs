namespace QBPOSShell.View.AssemblyManager
{
    /// <summary>
    /// NoCert is accepted while InvalidCert is rejected, so a certificate that cannot be checked
    /// ends up in one of two opposite outcomes.
    /// </summary>
    public enum CertificateState
    {
        /// <summary>
        /// No certificates are found
        /// </summary>
        /// <remarks>Assume that certificates that are not checkable will be accepted</remarks>
        CsNoCert,
        
        /// <summary>
        /// The certificate is Valid
        /// </summary>
        CsGoodCert,
        
        /// <summary>
        /// The certificate is not valid - could not be verified correctly
        /// </summary>
        /// <remarks>Reject certificates that are not checkable</remarks>
        CsInvalidCert,

        /// <summary>
        /// The certificate is expired
        /// </summary>
        CsExpiredCert
    }
}
