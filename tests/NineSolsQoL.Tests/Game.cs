using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NineSolsQoL.Tests;

// The game started as the start program starts it, in a folder of its own, with the given lines in the
// plug-in's .cfg and the given other mods installed.
internal sealed class Game : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("qol").FullName;
    private readonly StringWriter output = new();
    private bool closed;

    public Game(string[] config = null, params string[] mods)
    {
        if (config != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            File.WriteAllLines(ConfigPath, config);
        }
        Session = new Session(folder, output, mods);
    }

    public Session Session { get; }
    public GameCore Core => Session.Core;
    public Player Yi => Core.player;
    public string ConfigPath => Path.Combine(folder, "BepInEx", "config", "zenrator.NineSolsQoL.cfg");
    public string Log => output.ToString();

    // Runs the commands and returns what they printed.
    public string Run(params string[] commands)
    {
        var start = output.GetStringBuilder().Length;
        foreach (var command in commands) closed |= !Session.Run(command);
        return output.ToString()[start..];
    }

    public void Dispose()
    {
        if (!closed) Run("quit");
        Directory.Delete(folder, true);
    }
}
