// Replacement for the SyncSharp library (not available): the contracts between the orchestrator,
// the two sides, the metadata map and the converter, written from 012's providers.
using System;

namespace SyncSharp
{
    public enum ChangeType
    {
        Created,
        Updated
    }

    public class SyncChange<T>
    {
        public T Data { get; set; }
        public ChangeType Change { get; set; }
    }

    /// <summary>
    /// One side of a sync: its changes since a marker, and the writes the other side's changes need.
    /// </summary>
    public interface ISynchronizable<TData, TKey, TVersion, TMarker>
    {
        IObservable<SyncChange<TData>> GetChanges(TMarker marker);
        TKey GetKey(TData data);
        TMarker GetMarker(TData data);
        TVersion GetVersion(TData data);
        IObservable<TData> Create(TData data);

        /// <summary>
        /// Writes data over the record with this key, which the side holds at this version.
        /// </summary>
        IObservable<TData> Update(TKey key, TVersion version, TData data);
    }

    /// <summary>
    /// Which record of side 1 is which of side 2, the versions last synced, and each side's marker.
    /// </summary>
    public interface ISyncMetadata<TKey1, TKey2, TVersion1, TVersion2, TMarker1, TMarker2>
        where TVersion1 : struct
        where TVersion2 : struct
    {
        void AddMap(TKey1 key1, TVersion1 version1, TKey2 key2, TVersion2 version2);

        /// <summary>
        /// Null when key1 has no map.
        /// </summary>
        TVersion1? GetVersion1(TKey1 key1);

        /// <summary>
        /// Null when key2 has no map.
        /// </summary>
        TVersion2? GetVersion2(TKey2 key2);

        /// <summary>
        /// Only asked for a mapped key1.
        /// </summary>
        TKey2 GetKey2(TKey1 key1);

        /// <summary>
        /// Only asked for a mapped key2.
        /// </summary>
        TKey1 GetKey1(TKey2 key2);

        TMarker1 Marker1 { get; set; }
        TMarker2 Marker2 { get; set; }
    }

    public interface ISyncConvertor<TData1, TData2>
    {
        TData2 Convert(TData1 data1);
        TData1 ConvertBack(TData2 data2);

        /// <summary>
        /// A record changed on both sides: what each side is to hold.
        /// </summary>
        Tuple<TData1, TData2> Merge(TData1 data1, TData2 data2);
    }
}
