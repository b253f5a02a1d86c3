using System.ComponentModel;

namespace Intuit.LORVIVIO.Common
{
    public enum WizardPageType
    {
        /// <summary>The user fills the page in and goes on with Next.</summary>
        Normal,
        /// <summary>The user picks among things the wizard looked up.</summary>
        LookupPage,
        /// <summary>The wizard works on the page as soon as it shows (progress pages); it is never returned to with Back.</summary>
        ActionPage,
        Finish,
        Results,
        Error,
    }

    /// <summary>
    /// One page of a wizard, identified by its PageId.
    /// </summary>
    public class WizardPage
    {
        public WizardPage(int pageId, WizardPageType pageType)
        {
            PageId = pageId;
            PageType = pageType;
        }

        public int PageId { get; private set; }
        public WizardPageType PageType { get; private set; }
        public string PageDescription { get; set; }

        /// <summary>
        /// Whether the page shows the link to the product update.
        /// </summary>
        public bool showUpgradeLink;

        public virtual bool CanGoNext()
        {
            return true;
        }

        public virtual bool CanGoBack()
        {
            return true;
        }
    }

    /// <summary>
    /// A wizard page whose fields are bound in the view.
    /// </summary>
    public class ChangeNotifyWizardPage : WizardPage, INotifyPropertyChanged
    {
        public ChangeNotifyWizardPage(int pageId, WizardPageType pageType)
            : base(pageId, pageType)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
    }
}
