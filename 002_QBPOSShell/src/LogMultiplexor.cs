/*
 * Passes each log line to every registered log, in registration order. Null logs and logs already
 * registered are ignored, so none is written twice.
 */
using System.Collections.Generic;
using ZenvoVel.Logging;

namespace QBPOSShell
{
   internal class LogMultiplexor : Log
   {
      private readonly List<Log> _list = new List<Log>();

      public void RegisterLog(Log log)
      {
         if (log == null)
            return;

         if (_list.IndexOf(log) >= 0)
            return;

         _list.Add(log);
      }

      public override void WriteLine(string message, LogLevel level)
      {
         foreach (Log log in _list)
         {
            log.WriteLine(message, level);
         }
      }
   }
}
