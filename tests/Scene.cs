using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's own scene, on a fresh data folder with the script and dialogs a test needs.</summary>
public sealed class Scene : IDisposable
{
    public readonly string root = Directory.CreateTempSubdirectory().FullName;
    public Program host;

    public Scene(string script, bool debug = false, string guide = "Hello\n\tYes\n\t\tGood\n\tNo\nAgain\nBye now", string winner = "Well done")
    {
        Directory.CreateDirectory(Computers);
        Directory.CreateDirectory(Data);
        File.WriteAllText(Path.Combine(Data, "guide.txt"), guide);
        File.WriteAllText(Path.Combine(Data, "winner.txt"), winner);
        Script = script;
        Start(debug);
    }

    public string Data => Path.Combine(root, "data");
    public string Computers => Path.Combine(root, "computers");
    public string Script { set => File.WriteAllText(Path.Combine(Computers, "mycomputer.lua"), value); }
    public string Output => host.gameOutput.text;

    /// <summary>Unloads the scene and loads it again, as a restart of the game does.</summary>
    public void Start(bool debug = false)
    {
        PlayerLoop.Unload();
        host = new Program(Data, debug);
    }

    public void Do(params string[] commands)
    {
        foreach (var c in commands) host.Do(c);
    }

    /// <summary>Clicks START (or STOP) and waits for the animation and the camera.</summary>
    public void StartStop() => Do("look start", "click", "wait 60");

    public void Compile(string code)
    {
        host.codeWindow.text = code;
        Do("button compile");
    }

    /// <summary>The raxel object at Lua's 1-based (x, y, z).</summary>
    public GameObject Raxel(int x, int y, int z) => host.computer.transform.GetChild(0).GetChild(x - 1 + (y - 1) * 16 + (z - 1) * 256).gameObject;

    public void Dispose()
    {
        PlayerLoop.Unload();
        Directory.Delete(root, true);
    }
}
