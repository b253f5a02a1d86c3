using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Intuit.LORVIVIO.QBOEConnector.Model;

namespace Intuit.LORVIVIO.QBOEConnector.Sync
{
    public partial class LocalSyncProvider<T>
    {
        private readonly List<T> _syncResults = new List<T>();

        /// <summary>
        /// The POS writes the entries of SyncResults after the run. A created entry has SID 0
        /// until the POS adds it.
        /// </summary>
        public IObservable<T> Create(T data)
        {
            _syncResults.Add(data);
            return Observable.Return(data);
        }

        public IObservable<T> Update(long key, DateTime version, T data)
        {
            data.SID = key;
            data.LastUpdatedTime = version;
            _syncResults.Add(data);
            return Observable.Return(data);
        }

        public uint GetKey2(long key1)
        {
            return _posMeta.Find(x => x.PosKey == key1).QboKey;
        }

        public long GetKey1(uint key2)
        {
            return _posMeta.Find(x => x.QboKey == key2).PosKey;
        }
    }
}
