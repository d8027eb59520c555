using System;
using TorvoTor.Logging;
using TorvoTor.PerfectIt.Core;
using TorvoTor.PerfectIt.Styles;

namespace StylesExample
{
    /// <summary>
    /// Makes sure "My Style" exists, adds a spelling rule to it, reads the rule back and exports
    /// the sheet to an XML file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: StylesExample <search> <replace> <export.xml> [database file]");
                return 1;
            }

            var definitions = new Definitions(new ConsoleLogger())
            {
                serverLocation = args.Length > 3 ? args[3] : null,
                CheckDatabases = true,
                CurrentStyle = "My Style"
            };

            definitions.MakeSureMyStyleExists();
            definitions.AddItem((int)Configuration.TestTypes.Spelling, "My Style", args[0], args[1]);

            definitions.BespokeExists((int)Configuration.TestTypes.Spelling);
            if (definitions.HitError)
            {
                Console.WriteLine("The database could not be read.");
                return 1;
            }

            for (var row = 0; row <= definitions.arrFindReplace.GetUpperBound(0); row++)
            {
                Console.WriteLine($"Spelling rule: {definitions.arrFindReplace[row, 0]} -> {definitions.arrFindReplace[row, 1]}");
            }

            definitions.Export("My Style", args[2]);
            Console.WriteLine($"Exported to {args[2]}");

            return definitions.HitError ? 1 : 0;
        }

        private sealed class ConsoleLogger : ILoggerService
        {
            public void LogDebug(Exception exception) => Console.Error.WriteLine(exception.Message);
            public void LogDebug(string message) { }
            public void LogInfo(string message) { }
            public void LogWarning(Exception exception) => Console.Error.WriteLine(exception.Message);
            public void LogError(Exception exception) => Console.Error.WriteLine(exception.Message);
            public void LogCritical(Exception exception) => Console.Error.WriteLine(exception.Message);
        }
    }
}
