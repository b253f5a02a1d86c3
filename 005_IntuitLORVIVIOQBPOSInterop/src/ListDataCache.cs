/*
 * Keeps one shared ServiceDataCache per entity type and keeps those caches current from a stream
 * of change events. The change subscription is made lazily on the first lookup, and each event
 * then invalidates, removes or purges entries in the matching cache.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public static class ListDataCache
    {
        private static IDisposable _changes;
        private static readonly Dictionary<SchemaType, ServiceDataCache> Caches = new Dictionary<SchemaType, ServiceDataCache>();

        public static ServiceDataCache GetEntityCache(POSService posService, SchemaType entityType)
        {
            if (entityType == SchemaType.Unknown)
                return null;

            // Only the first call subscribes, using that call's service; later calls reuse the
            // same subscription, whatever service they pass.
            if (_changes == null)
                _changes = posService.ChangeSub.Subscribe(LoadChange);

            ServiceDataCache sdata;

            lock (Caches)
            {
                if (!Caches.TryGetValue(entityType, out sdata))
                {
                    sdata = new ServiceDataCache(posService, entityType);
                    Caches.Add(entityType, sdata);
                }
            }

            return sdata;
        }

        public static void Reset()
        {
            foreach (var cache in Caches)
                cache.Value.PurgeCache();
        }

        private static void LoadChange(POSLogChange ch)
        {
            ServiceDataCache sdata;

            // Updates only mark the entry unread so it is fetched again, deletes drop it, and
            // resets empty the whole cache for that type.
            if (ch.ChangeType == LogChangeType.Update)
            {
                if (Caches.TryGetValue(ch.EntityType, out sdata))
                    sdata.InvalidateSid(ch.SID);
            }
            else if (ch.ChangeType == LogChangeType.Delete)
            {
                if (Caches.TryGetValue(ch.EntityType, out sdata))
                    sdata.DeleteSid(ch.SID);
            }
            else if (ch.ChangeType == LogChangeType.Reset)
            {
                if (Caches.TryGetValue(ch.EntityType, out sdata))
                    sdata.PurgeCache();
            }
        }
    }
}
