using System;
using Intuit.LORVIVIO.DynamicConfigEngine;

namespace DceExample
{
    /// <summary>
    /// Example host of the Dynamic Config Engine: loads the config file it is given and prints
    /// the engine's status, one value and one feature flag.
    /// Usage: DceExample.exe &lt;config file&gt; &lt;key&gt; &lt;feature&gt;
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            ConfigEngine engine = ConfigEngine.Instance;
            engine.InitConfigFile(args[0], true);
            Console.WriteLine("Status: " + engine.GetConfigEngineStatus());
            Console.WriteLine(args[1] + ": " + (engine.GetValue(args[1]) ?? "(not set)"));
            Console.WriteLine(args[2] + " enabled from 19 R1: " + engine.IsFeatureEnabled(args[2], 19, 1));
        }
    }
}
