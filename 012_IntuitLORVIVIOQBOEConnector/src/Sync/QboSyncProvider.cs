/*
 * Wraps the REST client as the remote side of the sync for any remote entity type, keyed by Id and
 * versioned by SyncToken.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Intuit.LORVIVIO.QBOEConnector.Model;
using QboSharp;
using QboSharp.Model;
using SyncSharp;

namespace Intuit.LORVIVIO.QBOEConnector.Sync
{
    public class QboSyncProvider<T> : ISynchronizable<T, uint, uint, DateTime> where T : QboEntity, new()
    {
        private readonly RestSharpOE _rest;

        public QboSyncProvider(RestSharpOE rest)
        {
            _rest = rest;
        }

        /// <summary>
        /// Queries remote entities changed since the marker and labels each one Updated if it was
        /// created before the marker, otherwise Created.
        /// </summary>
        public IObservable<SyncChange<T>> GetChanges(DateTime marker)
        {
            return _rest.QueryAsync<T>(marker).Select(x => new SyncChange<T>
            {
                Data = x,
                Change = (x.CreateTime < marker) ? ChangeType.Updated : ChangeType.Created
            });
        }

        public IObservable<T> Create(T data)
        {
            return _rest.PostAsync(data);
        }

        /// <summary>
        /// Stamps the known id and sync token onto the entity before posting, so the same post call
        /// serves as an update. The passed entity is changed in place.
        /// </summary>
        public IObservable<T> Update(uint key, uint version, T data)
        {
            data.Id = key;
            data.SyncToken = version;
            return _rest.PostAsync(data);
        }

        public uint GetKey(T data)
        {
            return data.Id;
        }

        public DateTime GetMarker(T data)
        {
            return data.LastUpdatedTime;
        }

        public uint GetVersion(T data)
        {
            return data.SyncToken;
        }
    }
}
