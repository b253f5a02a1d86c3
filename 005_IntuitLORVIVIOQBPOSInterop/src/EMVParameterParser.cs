using System;
using System.Collections.Generic;
using ZenvoVel.Logging;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Turns the EMV parameter download into the PIN pad's parameter file. The layout of the
    /// download and of the pad file is device data that the tree does not show, so Generate makes
    /// no file and reports false; the wizard then keeps the pad's current parameters.
    /// </summary>
    public class EMVParameterParser
    {
        private readonly Logger _logger = new Logger(typeof(EMVParameterParser));

        public EMVParameterParser()
        {
            RIDFallBackIndicatorCollection = new Dictionary<string, string>();
        }

        public string DeviceName { get; set; }

        public DateTime? FileCreationDate { get; private set; }

        public IDictionary<string, string> RIDFallBackIndicatorCollection { get; private set; }

        public bool Generate(string srcJsonFile, string outXmlFile, bool contactless)
        {
            _logger.Warn(string.Format("No PIN pad parameter file is generated from {0} for {1}: the file layout is not known", srcJsonFile, DeviceName));
            return false;
        }
    }
}
