using System;

namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// Specifies the name of the table a Poco object maps to when using the auto mapper
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        /// <summary>
        /// The name is taken as given; a null or empty value is not rejected here.
        /// </summary>
        public TableNameAttribute(string tableName)
        {
            Value = tableName;
        }

        public string Value
        {
            get;
            // Private setter fixes the table name once the attribute is built.
            private set;
        }
    }
}
