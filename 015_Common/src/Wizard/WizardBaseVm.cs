using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Page flow of a wizard. GoNext hands the current page to ProcessCurrentPage, which returns
    /// the next page (or null when it shows one itself later). The pages left are kept in
    /// _history for GoBack; action pages are not, and they are processed as soon as they show.
    /// </summary>
    public abstract class WizardBaseVm : ViewModelBase
    {
        private readonly Dispatcher _dispatcher;
        protected Stack<WizardPage> _history = new Stack<WizardPage>();
        private WizardPage _currentPage;

        protected WizardBaseVm(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public WizardPage CurrentPage
        {
            get { return _currentPage; }
        }

        /// <summary>
        /// The page the wizard starts with.
        /// </summary>
        protected abstract WizardPage GetFirstPage(object arg);

        /// <summary>
        /// Acts on the current page and returns the page that follows, or null to stay.
        /// </summary>
        protected abstract WizardPage ProcessCurrentPage(object arg);

        /// <summary>
        /// On Back: a page to show in place of the page left before, or null to show that page.
        /// </summary>
        protected virtual WizardPage RefreshPrevPage(WizardPage prevPage)
        {
            return null;
        }

        /// <summary>
        /// Lets the wizard restyle itself for the page about to show.
        /// </summary>
        protected virtual void SetStyle(WizardPage page)
        {
        }

        /// <summary>
        /// Shows the page and remembers the one it replaces for Back. Callable from any thread:
        /// the change is made on the wizard's dispatcher.
        /// </summary>
        public void SetCurrentPage(WizardPage page)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => SetCurrentPage(page)));
                return;
            }
            if (_currentPage != null && _currentPage.PageType != WizardPageType.ActionPage)
                _history.Push(_currentPage);
            ShowPage(page);
        }

        public void ClearHistory()
        {
            _history.Clear();
        }

        /// <summary>
        /// Starts over at the first page, with no history. A first page the wizard shows itself
        /// (GetFirstPage returning null) stays.
        /// </summary>
        public void Reset(object arg)
        {
            ClearHistory();
            _currentPage = null;
            var first = GetFirstPage(arg);
            if (first != null || _currentPage == null)
                ShowPage(first);
        }

        /// <summary>
        /// Next on a Finish page ends the wizard, as Cancel does.
        /// </summary>
        public void GoNext(object arg)
        {
            if (_currentPage != null && _currentPage.PageType == WizardPageType.Finish)
            {
                CancelWizard(arg);
                return;
            }
            var next = ProcessCurrentPage(arg);
            if (next != null)
                SetCurrentPage(next);
        }

        public bool CanGoNext(object arg)
        {
            return _currentPage != null && _currentPage.CanGoNext();
        }

        public void GoBack(object arg)
        {
            if (_history.Count == 0)
                return;
            var prev = _history.Pop();
            ShowPage(RefreshPrevPage(prev) ?? prev);
        }

        public bool CanGoBack(object arg)
        {
            return _history.Count > 0 && _currentPage != null && _currentPage.CanGoBack();
        }

        /// <summary>
        /// Closing the wizard forgets the pages left behind.
        /// </summary>
        public virtual void CancelWizard(object obj)
        {
            ClearHistory();
        }

        private void ShowPage(WizardPage page)
        {
            _currentPage = page;
            if (page != null)
                SetStyle(page);
            RaisePropertyChanged("CurrentPage");
            // After the page has been drawn, the wizard works on an action page.
            if (page != null && page.PageType == WizardPageType.ActionPage)
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (_currentPage == page)
                        GoNext(null);
                }));
        }
    }
}
