// Starts the game on this machine and reads the player's commands, one a line, from standard input.
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        int at = Array.IndexOf(args, "--data");
        string data = at >= 0 && at + 1 < args.Length ? args[at + 1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "sweeper-save");
        var host = GameHost.Start(Path.GetFullPath(data));
        Console.Write(ScreenPrinter.Print());
        string line;
        while ((line = Console.ReadLine()) != null && host.Command(line, Console.Out))
        {
        }
    }
}
