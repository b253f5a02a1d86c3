/*
 * Keeps one process-wide list of navigation traces, reached through Instance; saving, clearing and
 * deleting all lock on that instance. At most one trace per Area is saved, compared without regard
 * to case, and later saves for the same area are ignored.
 */
using System.Collections.Generic;
using Intuit.LORVIVIO.Common;
using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class NavigationTraceInMemoryStorage
    {
        private readonly List<NavTrace> _inMemoryList = new List<NavTrace>();

        public IEnumerable<NavTrace> NavigationTraceList
        {
            get
            {
                return _inMemoryList;
            }
        }

        private static readonly NavigationTraceInMemoryStorage _instance = new NavigationTraceInMemoryStorage();
        public static NavigationTraceInMemoryStorage Instance
        {
            get
            {
                return _instance;
            }
        }

        public void SaveTrace(NavTrace trace)
        {
            lock (this)
            {
                // If a trace for the area already exists, such as "Sales" when saving "sales", the
                // list stays unchanged and the passed trace gets no ID.
                if (!_inMemoryList.Exists(tr => String.Equals(tr.Area, trace.Area, StringComparison.CurrentCultureIgnoreCase)))
                {
                    // The ID is the current local time in 100-nanosecond ticks, and it is set only
                    // on traces that are actually added.
                    trace.ID = DateTime.Now.Ticks;
                    _inMemoryList.Add(trace);
                }
            }
        }

        public void Clear()
        {
            lock (this)
            {
                _inMemoryList.Clear();
            }
        }

        public bool DeleteTrace(string area)
        {
            lock (this)
            {
                bool fRet = false;

                // Scans from the end and removes only the first match it finds, comparing Area
                // with ordinal, case-sensitive equality; returns true if a trace was removed.
                for (int i = _inMemoryList.Count - 1; i >= 0; i--)
                {
                    if (_inMemoryList[i].Area.Equals(area))
                    {
                        _inMemoryList.RemoveAt(i);
                        fRet = true;
                        break;
                    }
                }

                return fRet;
            }
        }

        public bool DeleteTrace(long traceId)
        {
            lock (this)
            {
                bool fRet = false;

                for (int i = _inMemoryList.Count - 1; i >= 0; i--)
                {
                    // Removes at most one trace whose ID equals traceId and reports whether one
                    // was found.
                    if (_inMemoryList[i].ID == traceId)
                    {
                        _inMemoryList.RemoveAt(i);
                        fRet = true;
                        break;
                    }
                }

                return fRet;
            }
        }
    }
}
