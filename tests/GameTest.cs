// Each test starts on an empty engine stand-in with its own data folder, as a fresh start of the player.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected static readonly string Root = FindRoot();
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
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++) { Debug.unityLogger.logEnabled = true; Host.RunFrame(); }
    }

    static string FindRoot()
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (Directory.Exists(Path.Combine(dir.FullName, "src/Assets"))) return dir.FullName;
        throw new DirectoryNotFoundException("src/Assets");
    }
}
