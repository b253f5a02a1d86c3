namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// Table a POCO maps to, as an IMapper describes it
    /// </summary>
    public class TableInfo
    {
    }
}
