using System;
using System.IO;
using CyriBex.Example;
using Xunit;

namespace CyriBex.Tests
{
    /// <summary>The example host, started once for the whole test run; each line runs as it does from standard input.</summary>
    public static class Host
    {
        private static bool _started;

        /// <summary>Runs the lines one frame each and returns what they printed.</summary>
        public static string Run(params string[] lines)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                if (!_started) { _started = true; Program.Start(); }
                foreach (string line in lines) Program.Run(line);
            }
            finally { Console.SetOut(console); }
            return output.ToString();
        }
    }
}
