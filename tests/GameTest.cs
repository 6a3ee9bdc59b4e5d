// Each test starts on an empty engine stand-in with its own data folder, as a fresh start of the player.
// The namespaces every test file uses, once for all:
global using System;
global using System.Linq;
global using UnityEngine;
global using UnityEngine.SceneManagement;
global using UnityEngine.UI;
global using Xunit;
global using static LevelScene;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected static readonly string Root = FindRoot();
    /// <summary>
    /// A new folder per test instance, so saves and files written by one test are never read by
    /// another.
    /// </summary>
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "trainsim-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Host.Reset();
        Host.Configure(DataPath, Path.Combine(Root, "src/Assets/Resources"), Path.Combine(Root, "src/Assets/StreamingAssets"));
        PlayerPrefs.DeleteAll();
    }

    public void Dispose()
    {
        Host.Reset();
        // Cleanup is best effort: an IOException, such as a file still held open, is swallowed
        // rather than failing a test that passed.
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    /// <summary>Frames; <paramref name="physicsStep"/> runs in each physics step (what the physics engine sends, see Host.RunFrame).</summary>
    protected static void Frames(int n, Action physicsStep = null)
    {
        // The game can switch the log off while it runs, so it is turned back on before every
        // frame; otherwise errors logged in that frame would not reach LevelTest.Errors.
        for (int i = 0; i < n; i++) { Debug.unityLogger.logEnabled = true; Host.RunFrame(physicsStep); }
    }

    // the folder of this file's project, as it was built
    static string FindRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), ".."));
}
