namespace QBPOSShell.Utils
{
    // Environment used for Sangria services: QA, Dev, PreProd or Prod
    public enum SangriaEnvironment
    {
        /// <summary>
        /// Values chosen by tests to pick the service environment.
        /// </summary>
        QA,
        DEV,
        PREPROD,
        PROD
    }

    public enum FeatureName
    { 
        /// <summary>
        /// Explicit zero, so this is also the default value.
        /// </summary>
        CustomerManagement = 0
    }
}
