using System;

/// <summary>
/// The example host: builds the game's scenes in code and runs it from typed commands, one a line.
/// Saves go to the folder given as the first argument, else ./saves.
/// </summary>
internal static class Program
{
    static void Main(string[] args)
    {
        Host.Start(args.Length > 0 ? args[0] : null);
        string line;
        while (!Host.quitting && (line = Console.ReadLine()) != null)
        {
            if (!Host.Run(line)) break;
        }
    }
}
