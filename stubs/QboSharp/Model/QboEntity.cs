// Replacement for the QboSharp client library (not available): the base of the online records.
using System;

namespace QboSharp.Model
{
    public class QboEntity
    {
        /// <summary>
        /// 0 until the service creates the record.
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// The record's version; the service raises it on every update and refuses an update
        /// that carries an older one.
        /// </summary>
        public uint SyncToken { get; set; }

        public DateTime CreateTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }

        internal QboEntity Copy()
        {
            return (QboEntity)MemberwiseClone();
        }
    }
}
