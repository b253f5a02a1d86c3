using System;

namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// Informs the auto mapper that the property is mapped to a database table by the name of the 
    /// property itself and that this table should be automatically appended to the FROM clause of
    /// the query. This attribute is normally used in combination with DbContext.Query.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoJoinAttribute : Attribute
    {
    }
}
