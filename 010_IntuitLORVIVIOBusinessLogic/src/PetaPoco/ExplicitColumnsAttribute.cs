using System;

namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// Specifies that the auto mapper should not automatically create mappings
    /// and that all mappings be configured manually.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExplicitColumnsAttribute : Attribute
    {
    }
}
