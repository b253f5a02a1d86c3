using System;

namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// Specifies how a property on a POCO object maps to a table column in the database/
    /// This attribute can be used to specify the name of the table column that the property
    /// maps to. It can be used in conjunction with AutoMapper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        /// <summary>
        /// Used to inform PetaPoco of the name of the column that the property maps to.
        /// </summary>
        public string Name
        {
            // Null means no name was given, so the property name is used.
            get;
            set;
        }

        /// <summary>
        /// Lets the attribute mark a property as mapped without renaming its column.
        /// </summary>
        public ColumnAttribute()
        {
        }

        /// <summary>
        /// Name must match the database column exactly, as it replaces the property name.
        /// </summary>
        public ColumnAttribute(string name)
        {
            Name = name;
        }
    }
}
