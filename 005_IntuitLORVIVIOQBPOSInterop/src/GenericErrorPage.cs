/*
 * Wizard page that carries an ErrorMessage. The parameterless constructor fixes the page id at
 * 9998 and the page type at Error.
 */
using Autofac;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class GenericErrorPage : ChangeNotifyWizardPage
    {
        public GenericErrorPage(int pageId, WizardPageType pageType)
            : base(pageId, pageType)
        {

        }
        public GenericErrorPage()
            : this(9998, WizardPageType.Error)
        {

        }
        public string ErrorMessage { get; set; }
    }
}
