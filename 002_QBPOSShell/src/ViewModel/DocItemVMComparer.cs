using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// Orders document lines by a grid column: "Data.&lt;field&gt;" is the line's field, any other name
    /// a property of the line; values compare as themselves (empty first), descending reversed.
    /// </summary>
    public class DocItemVMComparer<T> : IComparer<T> where T : DocItemVM
    {
        readonly ListSortDirection _direction;
        readonly string _columnName;

        public DocItemVMComparer(ListSortDirection direction, string columnName)
        {
            _direction = direction;
            _columnName = columnName;
        }

        public int Compare(T x, T y)
        {
            int result = Comparer.Default.Compare(Value(x), Value(y));
            return _direction == ListSortDirection.Descending ? -result : result;
        }

        object Value(T item)
        {
            if (_columnName.StartsWith("Data."))
                return item.Data.GetFieldValue(_columnName.Substring(5));
            var property = typeof(T).GetProperty(_columnName);
            return property == null ? null : property.GetValue(item, null);
        }
    }
}
