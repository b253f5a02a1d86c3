/*
 * Links one local record's SID and version to a remote id and sync token, with a dirty flag.
 */
using System;

namespace Intuit.LORVIVIO.QBOEConnector.Sync
{
    public class SyncRecord
    {
        public long PosKey { get; set; }
        public DateTime PosVersion { get; set; }
        public uint QboKey { get; set; }
        public uint QboVersion { get; set; }
        public bool IsDirty { get; set; }

    }
}
