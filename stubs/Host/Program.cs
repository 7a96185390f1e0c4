// The start program: `dotnet run --project stubs/Host [-- --mod GUID ...]` starts the game with the current
// folder as the game's folder, then reads one command a line from standard input.
using System;
using System.IO;
using System.Linq;

var mods = args.Where((_, i) => i > 0 && args[i - 1] == "--mod").ToArray();
var session = new Session(Directory.GetCurrentDirectory(), Console.Out, mods);
Console.WriteLine($"Commands: {Session.Commands}");
string line;
while ((line = Console.ReadLine()) != null && session.Run(line))
{
}
// The input ended without quit: the game closes all the same.
if (line == null) session.Run("quit");
