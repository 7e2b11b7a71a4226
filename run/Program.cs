// The start: does the engine's part and no more. It builds the world, loads the Lobby, then reads
// standard input a line at a time (see Host) and runs the frame loop; it ends at the end of input.
using System;

public static class Program
{
    public static void Main()
    {
        World.Boot();
        var host = new Host(Console.WriteLine);
        Host.Wait(0.1f);
        Console.WriteLine("Lobby loaded. Type console commands (try: help), or host lines: " + Host.Usage);
        string line;
        while ((line = Console.ReadLine()) != null) host.Line(line);
    }
}
