/*
 * Progress page described as connecting, with a settable ServerInfo value.
 */
using Autofac;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ConnectToServerStartupPage : GenericProgressPage
    {
        public ConnectToServerStartupPage(int pageId)
            : base(pageId)
        {
            PageDescription = "Connecting...";
        }
        public ServerInfo ServerInfo { get; set; }
    }
}
