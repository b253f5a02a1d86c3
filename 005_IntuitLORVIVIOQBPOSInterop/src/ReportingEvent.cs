/*
 * Delegate with the same sender and EventArgs signature as EventHandler.
 */
using System;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public delegate void ReportingEvent(Object sender, EventArgs args);
}
