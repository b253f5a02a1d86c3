/*
 * Serves the caller's POS records and stored key mappings to the sync orchestrator, acting as both
 * the local data source and the metadata store. The records and mappings are the parsed input
 * lists, which it keeps by reference and adds to. Afterwards the synchronizer reads SyncResults,
 * UpdatedMeta and both markers back to build its reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Intuit.LORVIVIO.QBOEConnector.Model;
using SyncSharp;

namespace Intuit.LORVIVIO.QBOEConnector.Sync
{
    /// <summary>
    /// Implements the SyncOrchestrator local sync provided for any POSEntity type.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class LocalSyncProvider<T> : ISynchronizable<T, long, DateTime, DateTime>, ISyncMetadata<long, uint, DateTime, uint, DateTime, DateTime> where T : POSEntity, new()
    {
        private readonly List<T> _posInput;
        private readonly List<SyncRecord> _posMeta;
        public DateTime Marker1 { get; set; }
        public DateTime Marker2 { get; set; }

        public IEnumerable<T> SyncResults { get { return _syncResults; } }
        /// <summary>
        /// Only dirty records are returned; AddMap sets the flag, while records loaded from input
        /// keep IsDirty false.
        /// </summary>
        public IEnumerable<SyncRecord> UpdatedMeta { get { return _posMeta.Where(x => x.IsDirty); } }

        public LocalSyncProvider(List<T> posInput, List<SyncRecord> posMeta, DateTime marker1, DateTime marker2)
        {
            _posInput = posInput;
            _posMeta = posMeta;
            Marker1 = marker1;
            Marker2 = marker2;
        }

        /// <summary>
        /// Every input record is reported as a change. A record created before the marker counts as
        /// Updated, otherwise Created. With the marker at noon, a record created at nine is Updated
        /// and one created at one is Created.
        /// </summary>
        public IObservable<SyncChange<T>> GetChanges(DateTime marker)
        {
            return _posInput.Select(x => new SyncChange<T> { 
                Data = x, 
                Change = (x.CreateTime < marker) ? ChangeType.Updated : ChangeType.Created })
                .ToObservable();
        }

        public long GetKey(T data)
        {
            return data.SID;
        }

        public DateTime GetMarker(T data)
        {
            return data.LastUpdatedTime;
        }

        /// <summary>
        /// The local version is the last-update time, the same value GetMarker returns.
        /// </summary>
        public DateTime GetVersion(T data)
        {
            return data.LastUpdatedTime;
        }

        public void AddMap(long key1, DateTime version1, uint key2, uint version2)
        {
            _posMeta.Add(new SyncRecord
            {
                PosKey = key1,
                PosVersion = version1,
                QboKey = key2,
                QboVersion = version2,
                IsDirty = true,
            });
        }

        /// <summary>
        /// Returns the local version of the first mapping with this SID, or null when the record
        /// has no mapping yet.
        /// </summary>
        public DateTime? GetVersion1(long key1)
        {
            var meta = _posMeta.Find(x => x.PosKey == key1);
            return meta == null 
                ? (DateTime?)null 
                : meta.PosVersion;
        }

        /// <summary>
        /// Same lookup on the remote side: first mapping with this remote id, or null.
        /// </summary>
        public uint? GetVersion2(uint key2)
        {
            var meta = _posMeta.Find(x => x.QboKey == key2);
            return meta == null
                ? (uint?)null
                : meta.QboVersion;
        }

    }
}
