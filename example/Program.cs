// The start: builds the game scene and plays it with commands read from standard input, one a line.
// Usage: dotnet run --project example [-- --prefs <PlayerPrefs file>]
using System;
using UnityEngine;

namespace NocturneArcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--prefs");
            if (i >= 0 && i + 1 < args.Length) PlayerPrefs.FilePath = args[i + 1];
            if (Array.IndexOf(args, "--stderr") < 0) Console.SetError(System.IO.TextWriter.Null); // the stand-in's logs; errors come back as lines
            using var game = new Game { Echo = Console.WriteLine };
            game.Build();
            Console.WriteLine("commands: wait <s>, click <name>, press <name>, hold <name> <s>, move <x> <y>, release, key <KeyCode>, show, list, quit");
            for (string line; (line = Console.ReadLine()) != null;)
            {
                if (line.Trim() == "quit") break;
                if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#")) { Console.WriteLine("> " + line.Trim()); game.Run(line); }
            }
            Application.Quit(); // OnApplicationQuit, as the player sends it when the game ends
        }
    }
}
