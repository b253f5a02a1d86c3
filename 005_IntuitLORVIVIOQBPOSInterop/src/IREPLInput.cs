/*
 * Describes one REPL input: its event arguments, parent object, whether it needs progress, and
 * name-value parameter pairs.
 */
using System;
using System.Collections.Generic;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public interface IREPLInput
    {
        InputEventArgs Args { get; set; }

        bool NeedsProgress { get; }

        IEnumerable<Tuple<string, string>> Parameters();

        object Parent { get; set; }
    }
}
