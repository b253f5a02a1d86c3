using System.Collections;
using System.Collections.Generic;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Typed view over an untyped collection; items are cast to T as they are enumerated.
    /// </summary>
    class EnumerableWrapper<T> : IEnumerable<T>
    {
        readonly IEnumerable _enumerable;

        public EnumerableWrapper(IEnumerable enumerable)
        {
            _enumerable = enumerable;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new WrapperEnumerator<T>(_enumerable.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _enumerable.GetEnumerator();
        }
    }
}
