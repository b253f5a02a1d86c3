/*
 * Event arguments that carry one ServiceData entity in a public field set at construction.
 */
using System;
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class EntityEventArgs : EventArgs
    {
        public ServiceData EntityData;
        public EntityEventArgs(ServiceData entityData)
        {
            EntityData = entityData;
        }
    }
}
