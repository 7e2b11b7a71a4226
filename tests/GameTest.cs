using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the start does (run/'s World and Host) on fresh stand-ins, with its
/// own PlayerPrefs file, and drives it with console lines and host input.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> output = new();
    protected readonly List<string> errors = new();
    readonly string prefs = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid() + ".txt");
    protected Host host;

    protected GameTest() => Boot();

    /// <summary>Starts the game anew on the same PlayerPrefs file, as a restart would.</summary>
    protected void Boot()
    {
        Engine.Reset();
        PlayerPrefs.FilePath = prefs;
        Engine.onScriptException = e => errors.Add(e.ToString());
        World.Boot();
        host = new Host(output.Add);
        Wait(0.1f);
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(prefs);
    }

    protected void Line(params string[] lines) { foreach (var l in lines) host.Line(l); }
    protected static void Wait(float seconds) => Host.Wait(seconds);
    protected string Log => string.Join("\n", output);
    protected static NetworkManager Net => NetworkManager.Singleton;
    protected static GameObject Player(ulong id) => Net.ConnectedClients[id].PlayerObject.gameObject;
    protected static GameObject Local => Player(0);
    protected static PlayerNetworkStateManager State(ulong id) => Player(id).GetComponent<PlayerNetworkStateManager>();
    /// <summary>The object of that name, a visible one first.</summary>
    protected static T Find<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>(true).Where(o => o.name == name).OrderBy(o => o.gameObject.activeInHierarchy ? 0 : 1).First();

    protected void HostAs(int character)
    {
        Line("shost " + character);
        Wait(1f);
    }

    protected static ulong Join(string name, int character)
    {
        ulong id = Host.RemoteJoin(name, character);
        Wait(0.2f);
        return id;
    }

    protected void NoScriptErrors() => Assert.Empty(errors);
}
