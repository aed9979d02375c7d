// The start: plays BepInEx's loader and the game for the plug-in. It builds the world, loads the
// plug-in, then runs one typed command a line from standard input, each followed by a frame.
using System;
using ForgeOracle.Example;

var host = Host.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    int comment = line.IndexOf('#');
    line = (comment >= 0 ? line.Substring(0, comment) : line).Trim();
    if (line.Length == 0) continue;
    Console.WriteLine("> " + line);
    host.Run(line);
}

host.Quit();
