/*
 * Reads settings from the environment and then from command-line flags, so a flag overrides its
 * variable. It starts the game through Driver and feeds it one command per line. Each command is
 * echoed, followed by any reply.
 */
using System;
using System.IO;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Usage: dotnet run --project example [-- [--prefs FILE] [--language L] [--platform P] [--crosspromo DIR] [COMMAND_FILE]]
    /// Commands come one a line from COMMAND_FILE or standard input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var s = new Settings
            {
                prefsFile = Environment.GetEnvironmentVariable("PREFS_FILE"),
                language = Environment.GetEnvironmentVariable("LANGUAGE"),
                platform = Environment.GetEnvironmentVariable("PLATFORM"),
                crosspromo = Environment.GetEnvironmentVariable("CROSSPROMO_DIR"),
            };
            TextReader input = Console.In;
            // Each flag takes the next argument as its value by advancing i. Any other argument
            // names the command file; if there are several, input ends up reading the last one.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--prefs": s.prefsFile = args[++i]; break;
                    case "--language": s.language = args[++i]; break;
                    case "--platform": s.platform = args[++i]; break;
                    case "--crosspromo": s.crosspromo = args[++i]; break;
                    default: input = new StreamReader(args[i]); break;
                }
            }
            Driver d = Driver.Start(s);
            string line;
            // Reading stops in three cases: the game asks to quit, the input runs out, or a line
            // reads "quit" once surrounding spaces are trimmed.
            while (!Host.quitRequested && (line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                // Echoing the command first keeps each reply right under the line that caused it.
                Console.WriteLine("> " + line);
                string reply = d.Run(line);
                if (reply != null) { Console.WriteLine(reply); }
            }
        }
    }
}
