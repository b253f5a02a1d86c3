/*
 * Holds one REST statement. By default it uses the service's maximum REST timeout and logs errors.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class RESTQuery
    {
        public string Statement { get; private set; }

        public int Timeout { get; set; }

        public RestErrorAction ErrorAction { get; set; }

        public RESTQuery(string statement)
        {
            this.Statement = statement;
            this.Timeout = POSService.MaxRestTimeout;
            this.ErrorAction = RestErrorAction.Log;
        }
    }
}
