/*
 * Dialog with no service that shows IPD content through an IPDMessageVM and filters the base
 * buttons down to OK alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class IPDMessageBoxDlgVM : CombinedDlgVM
    {
        public IPDMessageBoxDlgVM(string ipdContent) : base(null, new IPDMessageVM(ipdContent)) { }
        protected override IEnumerable<CommandElement> GetCommandElements()
        {
            return base.GetCommandElements().Where(ce => (ce.Command ==  OK));
        }
    }
}
