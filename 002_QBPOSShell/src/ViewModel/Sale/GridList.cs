/*
 * Presents a wrapped list as a read-only grid source whose Count is padded with empty slots, so a
 * Rows-by-Columns grid ends on a full row once both are set. SetList swaps in the data and works
 * out the item property descriptors used for binding, while the indexer returns null for any
 * padded slot. Reads pass through to the wrapped list and every edit method throws. Nothing here
 * raises CollectionChanged by itself, so the owner calls RaiseCollectionChanged after changing the
 * list. A second class converts between an int and a bool by comparing it with a converter
 * parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.ViewModel.Sale
{
    public class GridList : IList, ITypedList, INotifyCollectionChanged, IRaiseCollectionChanged
    {
        IList _list;
        PropertyDescriptorCollection _properties;

        public GridList()
        {
        }

        public GridList(IList list)
            : this()
        {
            SetList(list);
        }

        /// <summary>
        /// The list must not be null, since GetType is called on it. Descriptors come from the list
        /// itself if it is an ITypedList, else from its first generic type argument (for
        /// List&lt;T&gt;, the properties of T); otherwise they stay null.
        /// </summary>
        public void SetList(IList list)
        {
            _list = list;
            _properties = null;

            var listType = list.GetType();
            if (typeof(ITypedList).IsAssignableFrom(listType))
            {
                _properties = ((ITypedList)list).GetItemProperties(null);
            }
            else if (listType.IsGenericType)
            {
                var genArgs = listType.GetGenericArguments();
                _properties = TypeDescriptor.GetProperties(genArgs[0]);
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Enumerates only the wrapped items, not the padding slots that Count and the indexer add.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            if (_list != null)
                return _list.GetEnumerator();
            return null;
        }

        #endregion

        #region ICollection Members

        public int Count
        {
            get
            {
                // With Rows 2 and Columns 3 (grid size 6): 4 items give 6, 6 items give 6, and 7
                // items give 7 + 3 - 1 = 9, a full third row. The modulo by _columns cannot divide
                // by zero, because a non-zero grid size needs non-zero columns.
                var count = _list == null ? 0 : _list.Count;
                if (_gridSize == 0)
                {
                    return count;
                }
                else if (count < _gridSize)
                {
                    return _gridSize;
                }
                var mod = count % _columns;
                if (mod == 0)
                {
                    return count;
                }
                return count + _columns - mod;
            }
        }

        public object SyncRoot
        {
            get
            {
                if (_list != null)
                    return _list.SyncRoot;
                return null;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                if (_list != null)
                    return _list.IsSynchronized;
                return false;
            }
        }

        public bool Contains(object value)
        {
            if (_list != null)
                return _list.Contains(value);
            return false;
        }

        public int IndexOf(object value)
        {
            if (_list != null)
                return _list.IndexOf(value);
            return -1;
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IList Members

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public object this[int index]
        {
            get
            {
                if (_list == null)
                    throw new IndexOutOfRangeException();
                // Indexes from the wrapped list's end up to the padded Count are empty grid cells
                // and read as null; at or beyond Count the index is out of range.
                if (index >= _list.Count)
                {
                    if (index < Count)
                    {
                        return null;
                    }
                    else
                    {
                        throw new IndexOutOfRangeException();
                    }
                }
                return _list[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsFixedSize
        {
            get
            {
                if (_list != null)
                    return _list.IsFixedSize;
                return true;
            }
        }

        #endregion

        #region ITypedList Members

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        /// <summary>
        /// Returns what SetList computed, which may be null.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return _properties;
        }

        #endregion

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region IRaiseCollectionChanged Members

        public void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if (handler != null)
                handler(this, e);
        }

        public bool SuppressCollectionChanged { get; set; }

        #endregion

        /// <summary>
        /// Product of Rows and Columns, recomputed by both setters so they can be set in either
        /// order; zero turns padding off.
        /// </summary>
        int _gridSize;
        int _rows;
        int _columns;

        public int Rows
        {
            get
            {
                return _rows;
            }
            set {
                _rows = value;
                _gridSize = _rows * _columns;
            }
        }

        public int Columns
        {
            get
            {
                return _columns;
            }
            set {
                _columns = value;
                _gridSize = _rows * _columns;
            }
        }
    }

    public class MyIntToBooleanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            // The parameter is parsed from its text on each call, so a XAML string such as "2"
            // works; value 2 with parameter "2" gives true.
            return (int)value ==
                   (int.Parse(parameter.ToString()));
        }

        public object ConvertBack(object value, System.Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            // Only a true value maps back to the parameter's number; false gives null.
            if ((bool)value)
            {
                return int.Parse(parameter.ToString());
            }

            return null;
        }
    }
}
