/*
 * Confirmation input that enables OK only after the user types "yes" in any letter case, then
 * answers the requested input with "Yes", however it was typed.
 */
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Shared
{
    public class TypeYesVM : InputVM
    {
        public string Message
        {
            get
            {
                return Args.Message;
            }
        }
        public string YesInput
        {
            get;
            set;
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            yield return Tuple.Create(Args.InputRequest, "Yes");
        }

        public override bool IsOKEnabled()
        {
            return "yes".Equals(YesInput, StringComparison.OrdinalIgnoreCase);
        }
    }
}
