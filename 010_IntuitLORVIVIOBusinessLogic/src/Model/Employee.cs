namespace Intuit.LORVIVIO.BusinessLogic.Model
{
   /// <summary>
   /// Row shape for employee records, looked up by login name.
   /// </summary>
   public class Employee
    {
       public long SID { get; set; }
    }
}
