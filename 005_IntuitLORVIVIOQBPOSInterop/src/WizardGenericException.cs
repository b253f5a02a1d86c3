using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Error page for an exception that ended a wizard command; shows the exception's message.
    /// </summary>
    public class WizardGenericException : GenericErrorPage
    {
        public WizardGenericException(Exception exception)
        {
            PageDescription = "Error";
            ErrorMessage = exception.Message;
        }
    }
}
