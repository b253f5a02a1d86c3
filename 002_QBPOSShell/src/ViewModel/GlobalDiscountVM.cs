/*
 * Gives a dialog a one-step discount: QuickDiscount stores its parameter in the DiscPrc field,
 * then runs the parent dialog's OK command.
 */
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel
{
    public class GlobalDiscountVM : EntityPartVM
    {
        public GlobalDiscountVM(ServiceData data) : base(data)
        {
            QuickDiscount = new DelegatingCommand {ExecuteRequested = DoQuickDiscount};
        }

        /// <summary>
        /// The parameter's text must parse as a double before OK runs, and Parent must be a
        /// ViewModelDlgBase.
        /// </summary>
        private void DoQuickDiscount(object obj)
        {
            ((ServiceDataScope)Data).SetFieldValue("DiscPrc", double.Parse(obj.ToString()));
            ((ViewModelDlgBase)Parent).OK.Execute(null);
        }

        public DelegatingCommand QuickDiscount { get; set; }
    }
}
