/*
 * Data holder for an EMV parameter record tied to a device's serial number and name.
 */
namespace Intuit.LORVIVIO.BusinessLogic.Model
{
   public class EMVParameter
    {
       public int ID { get; set; }
       public string DeviceSerialNumber { get; set; }
       public string Content { get; set; }
       public string Timestamp { get; set; }
       public byte IsContactLess { get; set; }
       public string DeviceName { get; set; }
    }
}
