/*
 * Adds a message, an integer error code and a cause to the POSEntity fields.
 */
namespace Intuit.LORVIVIO.WebStorage.Model
{
    public class CdmObject : POSEntity
    {
        public string Message { get; set; }
        public int ErrorCode { get; set; }
        public string Cause { get; set; }
    }
}
