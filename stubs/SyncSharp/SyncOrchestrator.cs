// Replacement for the SyncSharp library (not available): the orchestrator that 012's Synchronizer
// runs, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace SyncSharp
{
    /// <summary>
    /// Two-way sync of side 1 (local) and side 2 (remote). A change whose version is the one the
    /// map holds is left alone; a change with no map is created on the other side; a mapped change
    /// updates the other side, and a record changed on both sides is merged. Every write adds its
    /// map, and each marker moves to the latest change read on its side. For a side-2 change whose
    /// side-1 record the batch lacks, the host is asked for it: one it knows by the side-2 key is
    /// updated rather than created, and one changed since the map's version is merged.
    /// </summary>
    public class SyncOrchestrator<TData1, TData2, TKey1, TKey2, TVersion1, TVersion2, TMarker1, TMarker2>
        where TVersion1 : struct
        where TVersion2 : struct
    {
        private readonly ISynchronizable<TData1, TKey1, TVersion1, TMarker1> _side1;
        private readonly ISynchronizable<TData2, TKey2, TVersion2, TMarker2> _side2;
        private readonly ISyncMetadata<TKey1, TKey2, TVersion1, TVersion2, TMarker1, TMarker2> _meta;
        private readonly ISyncConvertor<TData1, TData2> _convertor;

        public SyncOrchestrator(ISynchronizable<TData1, TKey1, TVersion1, TMarker1> side1,
                                ISynchronizable<TData2, TKey2, TVersion2, TMarker2> side2,
                                ISyncMetadata<TKey1, TKey2, TVersion1, TVersion2, TMarker1, TMarker2> meta,
                                ISyncConvertor<TData1, TData2> convertor)
        {
            _side1 = side1;
            _side2 = side2;
            _meta = meta;
            _convertor = convertor;
        }

        /// <summary>
        /// Yields once, the number of records written, when every write is done.
        /// </summary>
        public IObservable<int> Synchronize()
        {
            return from changes1 in _side1.GetChanges(_meta.Marker1).ToList()
                   from changes2 in _side2.GetChanges(_meta.Marker2).ToList()
                   from written in Apply(changes1, changes2)
                   select written;
        }

        private IObservable<int> Apply(IList<SyncChange<TData1>> changes1, IList<SyncChange<TData2>> changes2)
        {
            var writes = new List<IObservable<Unit>>();
            var changed2 = changes2.Select(x => x.Data)
                                   .Where(x => !Equals(_meta.GetVersion2(_side2.GetKey(x)), _side2.GetVersion(x)))
                                   .ToList();

            foreach (var data1 in changes1.Select(x => x.Data))
            {
                var key1 = _side1.GetKey(data1);
                var version1 = _meta.GetVersion1(key1);
                if (Equals(version1, _side1.GetVersion(data1)))
                    continue;

                if (version1 == null)
                {
                    writes.Add(Create2(data1));
                    continue;
                }

                var key2 = _meta.GetKey2(key1);
                var data2 = changed2.Find(x => Equals(_side2.GetKey(x), key2));
                if (data2 == null)
                {
                    writes.Add(Update2(data1, key2, _meta.GetVersion2(key2).Value));
                    continue;
                }

                changed2.Remove(data2);
                writes.Add(Merge(key1, data1, key2, data2));
            }

            foreach (var data2 in changed2)
            {
                var key2 = _side2.GetKey(data2);
                if (_meta.GetVersion2(key2) == null)
                {
                    var known = Held1("GetSingleEntityByQboKey", key2);
                    writes.Add(known == null ? Create1(data2) : Update1(_side1.GetKey(known), _side1.GetVersion(known), data2));
                    continue;
                }

                var key1 = _meta.GetKey1(key2);
                var version1 = _meta.GetVersion1(key1).Value;
                var data1 = changes1.Any(x => Equals(_side1.GetKey(x.Data), key1)) ? default(TData1) : Held1("GetSingleEntityByPosKey", key1);
                writes.Add(data1 != null && !Equals(_side1.GetVersion(data1), version1) ? Merge(key1, data1, key2, data2) : Update1(key1, version1, data2));
            }

            return writes.Concat()
                         .Count()
                         .Do(_ =>
                         {
                             _meta.Marker1 = Latest(_meta.Marker1, changes1.Select(x => _side1.GetMarker(x.Data)));
                             _meta.Marker2 = Latest(_meta.Marker2, changes2.Select(x => _side2.GetMarker(x.Data)));
                         });
        }

        /// <summary>
        /// Side 1's record as the host holds it, from the metadata helper the convertor is too (012's
        /// Synchronizer); default when there is none or the host lacks the record.
        /// </summary>
        private TData1 Held1(string lookup, object key)
        {
            var method = _convertor.GetType().GetMethod(lookup);
            return method == null ? default(TData1) : (TData1)method.Invoke(_convertor, new[] { key });
        }

        private IObservable<Unit> Create2(TData1 data1)
        {
            return _side2.Create(_convertor.Convert(data1))
                         .Select(x => Map(data1, x));
        }

        private IObservable<Unit> Update2(TData1 data1, TKey2 key2, TVersion2 version2)
        {
            return _side2.Update(key2, version2, _convertor.Convert(data1))
                         .Select(x => Map(data1, x));
        }

        private IObservable<Unit> Create1(TData2 data2)
        {
            return _side1.Create(_convertor.ConvertBack(data2))
                         .Select(x => Map(x, data2));
        }

        private IObservable<Unit> Update1(TKey1 key1, TVersion1 version1, TData2 data2)
        {
            return _side1.Update(key1, version1, _convertor.ConvertBack(data2))
                         .Select(x => Map(x, data2));
        }

        /// <summary>
        /// Each side is updated at the version it was read at, with its half of the merge.
        /// </summary>
        private IObservable<Unit> Merge(TKey1 key1, TData1 data1, TKey2 key2, TData2 data2)
        {
            var merged = _convertor.Merge(data1, data2);
            return _side1.Update(key1, _side1.GetVersion(data1), merged.Item1)
                         .Zip(_side2.Update(key2, _side2.GetVersion(data2), merged.Item2), Map);
        }

        private Unit Map(TData1 data1, TData2 data2)
        {
            _meta.AddMap(_side1.GetKey(data1), _side1.GetVersion(data1), _side2.GetKey(data2), _side2.GetVersion(data2));
            return Unit.Default;
        }

        private static TMarker Latest<TMarker>(TMarker marker, IEnumerable<TMarker> markers)
        {
            return markers.Aggregate(marker, (x, y) => Comparer<TMarker>.Default.Compare(y, x) > 0 ? y : x);
        }
    }
}
