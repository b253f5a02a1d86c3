/*
 * Shows the stored e-commerce subscription details. The constructor copies the plan, customer
 * type, subscriber id, status and billing values out of KeyValueStorage into properties, and
 * CloseCommand removes the dialog from whichever overlay holds it.
 */
namespace QBPOSShell.ViewModel.Ecommerce
{
    using Autofac;
    using Intuit.LORVIVIO.Common;
    using Intuit.LORVIVIO.QBPOSInterop;
    using System;
    using System.ComponentModel;

    public class EcommerceDiscoveryFlowVM : ViewModelDlgBase, INotifyPropertyChanged
    {
        private IComponentContext _context;
        private readonly KeyValueStorage _kvs;

        public DelegatingCommand CloseCommand { get; private set; }

        private String _planName;
        /// <summary>
        /// These plain properties raise no change notification, so they show only the values set in
        /// the constructor; SubscriberId is the only one that notifies.
        /// </summary>
        public String PlanName
        {
            get { return _planName; }
            set { _planName = value; }
        }

        private String _planType;
        public String PlanType
        {
            get { return _planType; }
            set { _planType = value; }
        }

        private String _planStatus;
        public String PlanStatus
        {
            get { return _planStatus; }
            set { _planStatus = value; }
        }

        private String _billingType;
        public String BillingType
        {
            get { return _billingType; }
            set { _billingType = value; }
        }

        private String _nextBillingDate;
        public String NextBillingDate
        {
            get { return _nextBillingDate; }
            set { _nextBillingDate = value; }
        }

        private String _subscriberId;
        public String SubscriberId
        {
            get
            {
                return _subscriberId;
            }

            set
            {
                _subscriberId = value;
                this.RaisePropertyChanged("SubscriberId");
            }
        }

        public EcommerceDiscoveryFlowVM(IComponentContext context)
        {
            _context = context;
            _kvs = _context.Resolve<KeyValueStorage>();
            PlanName = _kvs["Ecommerce_PlanName"];
            PlanType = _kvs["Ecommerce_CustomerType"];
            SubscriberId = _kvs["Ecommerce_SubScriberId"];
            PlanStatus = _kvs["Ecommerce_SubScriptionStatus"];
            BillingType = _kvs["Ecommerce_BillingType"];
            // An empty or whitespace value leaves NextBillingDate null. A value that
            // DateTime.Parse cannot read under the current culture throws from the constructor. A
            // parsed value is shown as abbreviated month, two-digit day and four-digit year.
            if (!String.IsNullOrWhiteSpace(_kvs["Ecommerce_NextBillingDate"]))
            {
                DateTime NBD = DateTime.Parse(_kvs["Ecommerce_NextBillingDate"]);
                NextBillingDate = NBD.ToString("MMM dd yyyy");
            }

            CloseCommand = new DelegatingCommand
            {
                ExecuteRequested = CloseExecuted
            };
        }

        /// <summary>
        /// Clears the dialog overlay when the shell's overlay has a dialog with a view model;
        /// otherwise it clears the main overlay, so each call clears one layer.
        /// </summary>
        private void CloseExecuted(Object sender)
        {
            ShellVM shell = _context.Resolve<ShellVM>();

            if (shell.Overlay.DlgOverlay != null && shell.Overlay.DlgOverlay.ViewModel != null)
                shell.DlgOverlay.ClearViewModel();
            else
                shell.Overlay.ClearViewModel();
        }
    }
}
