/*
 * Keeps an ordered list of numeric ids and presents it as a list of ServiceData by fetching each
 * entry from a ServiceDataCache when it is read. Members that take objects reduce them to an id
 * with GetSidFromObject, which uses 0 for no id, so values it does not recognize are silently
 * ignored. The indexer fetches through the cache's GetAsync, while enumeration uses GetSync. Item
 * properties come from the cache schema's root, copied once at construction.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class SidBasedList : IList, ITypedList
    {
        private readonly List<long> _list;
        private readonly ServiceDataCache _cache;
        /// <summary>
        /// Filled once in the constructor from the root properties of the cache's schema.
        /// </summary>
        private readonly PropertyDescriptorCollection _properties;

        public SidBasedList(ServiceDataCache cache)
        {
            _list = new List<long>();
            _cache = cache;
            _properties = new PropertyDescriptorCollection(new PropertyDescriptor[0], false);
            foreach (PropertyDescriptor descriptor in _cache.Schema.Root.Properties)
            {
                _properties.Add(descriptor);
            }
        }

        /// <summary>
        /// Out-of-range indexes, including -1, return null instead of throwing; ListEnumerator
        /// relies on this for Current before the first MoveNext and after the last.
        /// </summary>
        public ServiceData GetSyncAt(int index)
        {
            if (index >= 0 && index < _list.Count)
                return _cache.GetSync(_list[index]);

            return null;
        }

        private ServiceData GetAsyncAt(int index)
        {
            if (index >= 0 && index < _list.Count)
                return _cache.GetAsync(_list[index]);

            return null;
        }

        /// <summary>
        /// Accepts a ServiceData with an Id or a boxed long; anything else, including null or a
        /// ServiceData whose Id is null, yields 0.
        /// </summary>
        private static long GetSidFromObject(object value)
        {
            if (value is ServiceData sd)
            {
                if (sd.Id != null)
                    return (sd.Id.Value);
            }
            else if (value is long lvalue)
            {
                return lvalue;
            }

            return 0;
        }

        /// <summary>
        /// Only the cache is told; the id stays in this list.
        /// </summary>
        public void InvalidateSid(long sid)
        {
            _cache.InvalidateSid(sid);
        }

        /// <summary>
        /// Unlike Insert(object), AppendSid and InsertSid take raw ids and do not reject 0.
        /// </summary>
        public void AppendSid(long sid)
        {
            _list.Add(sid);
        }

        public void InsertSid(int index, long sid)
        {
            _list.Insert(index, sid);
        }

        public IEnumerator GetEnumerator()
        {
            return new ListEnumerator(this);
        }

        public void CopyTo(System.Array array, int index)
        {
        }

        public int Count => _list.Count;

        public object SyncRoot => _list;

        public bool IsSynchronized => true;

        public int Add(object value)
        {
            throw new System.NotSupportedException();
        }

        public int IndexOfSid(long sid)
        {
            return _list.IndexOf(sid);
        }

        public bool Contains(object value)
        {
            long sid = GetSidFromObject(value);
            // 0 is never reported as contained, even if it was added with AppendSid.
            return sid != 0 && _list.Contains(sid);
        }

        public void Clear()
        {
            _list.Clear();
        }

        public int IndexOf(object value)
        {
            long sid = GetSidFromObject(value);
            if (sid != 0)
                return _list.IndexOf(sid);
            return -1;
        }

        public void Insert(int index, object value)
        {
            long sid = GetSidFromObject(value);
            // For example, Insert(2, "x") finds no id and leaves the list unchanged.
            if (sid != 0)
                _list.Insert(index, sid);
        }

        public void Remove(object value)
        {
            long sid = GetSidFromObject(value);
            if (sid != 0)
                _list.Remove(sid);
        }

        public void RemoveAt(int index)
        {
            // Works on the id list only; the cache is not touched.
            _list.RemoveAt(index);
        }

        public object this[int index]
        {
            // Reads go through GetAsyncAt, so an out-of-range index returns null rather than
            // throwing.
            get { return GetAsyncAt(index); }
            set
            {
                // A value with no id is ignored; an out-of-range index with a valid id throws from
                // the inner list.
                long sid = GetSidFromObject(value);
                if (sid != 0)
                    _list[index] = sid;
            }
        }

        public bool IsReadOnly => false;

        public bool IsFixedSize => false;

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return _properties;
        }

        /// <summary>
        /// Walks the live list by index rather than a snapshot, so it sees ids added or removed
        /// during enumeration.
        /// </summary>
        private class ListEnumerator : IEnumerator
        {
            private readonly SidBasedList _list;
            private int _position;

            public ListEnumerator(SidBasedList list)
            {
                _list = list;
                _position = -1;
            }

            /// <summary>
            /// The position stops at Count. With two ids, calls move it -1 to 0 (true), 0 to 1
            /// (true), then 1 to 2 (false), and further calls stay at 2 and keep returning false.
            /// </summary>
            public bool MoveNext()
            {
                if (_position < _list.Count)
                    _position++;

                return _position < _list.Count;
            }

            public void Reset()
            {
                _position = -1;
            }

            public object Current => _list.GetSyncAt(_position);
        }
    }
}
