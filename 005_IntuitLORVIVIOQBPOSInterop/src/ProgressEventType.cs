/*
 * Two progress event kinds: Message is 0 and Progress is 1.
 */
using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public enum ProgressEventType
    {
        Message,
        Progress
    }
}
