using System.Collections.Generic;

namespace QBPOSShell.Presentation.PivotTable
{
    /// <summary>
    /// Pool of cells taken out of the panel, so that a redraw reuses them instead of creating new
    /// ones.
    /// </summary>
    public class ContentRecycler<T> where T : new()
    {
        private readonly Stack<T> _pool = new Stack<T>();

        public T Get()
        {
            return _pool.Count > 0 ? _pool.Pop() : new T();
        }

        public void Recycle(T item)
        {
            _pool.Push(item);
        }
    }
}
