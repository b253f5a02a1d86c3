using System;
using System.Collections.Generic;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// A message of the REPL (QBMessage, WelcomeForm) with its answer choices; the chosen result is
    /// sent back under the request's key, e.g. "Answer(Yes,No)".
    /// </summary>
    public class REPLMessageVM : InputVM
    {
        public string Message
        {
            get { return string.IsNullOrEmpty(Args.Message) ? Args.DefaultValue : Args.Message; }
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            yield return Tuple.Create(Args.InputRequest.Split('&')[0], Result);
        }
    }
}
