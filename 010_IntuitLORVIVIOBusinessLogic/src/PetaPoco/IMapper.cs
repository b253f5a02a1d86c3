using System;
using System.Reflection;

namespace Intuit.LORVIVIO.BusinessLogic.PetaPoco
{
    /// <summary>
    /// Maps types and properties to database tables and columns
    /// </summary>
    public interface IMapper
    {
        /// <summary>
        /// GetTableInfo
        /// </summary>
        /// <param name="t"></param>
        /// <param name="ti"></param>
        void GetTableInfo(Type t, TableInfo ti);

        /// <summary>
        /// MapPropertyToColumn
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="columnName"></param>
        /// <param name="resultColumn"></param>
        /// <returns></returns>
        bool MapPropertyToColumn(PropertyInfo pi, ref string columnName, ref bool resultColumn);

        /// <summary>
        /// GetFromDbConverter
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="SourceType"></param>
        /// <returns></returns>
        Func<object, object> GetFromDbConverter(PropertyInfo pi, Type SourceType);

        /// <summary>
        /// GetToDbConverter
        /// </summary>
        /// <param name="SourceType"></param>
        /// <returns></returns>
        Func<object, object> GetToDbConverter(Type SourceType);
    }

    /// <summary>
    /// Mapper that can also convert database values by destination type
    /// </summary>
    public interface IMapper2 : IMapper
    {
        /// <summary>
        /// GetFromDbConverter
        /// </summary>
        /// <param name="DestType"></param>
        /// <param name="SourceType"></param>
        /// <returns></returns>
        Func<object, object> GetFromDbConverter(Type DestType, Type SourceType);
    }
}
