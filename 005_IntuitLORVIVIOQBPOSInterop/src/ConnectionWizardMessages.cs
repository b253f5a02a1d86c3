namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Messenger message: enables or disables the connection wizard's Exit button.
    /// </summary>
    public class EnableExitInConnectionWizard
    {
        public bool IsEnable { get; set; }
    }

    /// <summary>
    /// Messenger message: disables (IsEnable false) or enables the wizard's Previous and Next buttons.
    /// </summary>
    public class DisablePrevNextInConnectionWizard
    {
        public bool IsEnable { get; set; }
    }

    /// <summary>
    /// Messenger message: a ShowModal dialog of the legacy program has closed.
    /// </summary>
    public class ShowModalState
    {
        public bool isCompleted { get; set; }
    }
}
