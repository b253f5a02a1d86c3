/*
 * Passes a server-side predicate over ServiceData to client code, returning false whenever no
 * server predicate is set.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using System;

namespace QBPOSShell.ViewModel.Inventory
{
    public static class FunctionProxy
    {
        private static Func<ServiceData, bool> _accentFuncCli;
        public static Func<ServiceData, bool> AccentFuncCli
        {
            get
            {
                // A new lambda is built on each read and looks up AccentFuncSvr only when called,
                // so later assignments to the setter still take effect.
                return x => AccentFuncSvr?.Invoke(x) == true;
            }
        }
        public static Func<ServiceData, bool> AccentFuncSvr { get; set; }
    }
}
