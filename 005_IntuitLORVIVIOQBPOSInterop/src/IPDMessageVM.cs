/*
 * Holds one IPD content string, set once by the constructor.
 */
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class IPDMessageVM
    {
        public string IPDContent { get; private set; }
        public IPDMessageVM(string ipdContent)
        {
            IPDContent = ipdContent;
        }
    }
}
