using System;
using System.IO;
using UnityEngine;
using Xunit;

[CollectionDefinition("Game", DisableParallelization = true)]
public class GameCollection { }

/// <summary>
/// Init keeps the game in static fields: each test starts a new game as the host does, after the
/// scene and those fields are set back to what a new process has.
/// </summary>
static class Game
{
    public static string Folder;

    public static void Start(byte[] store = null)
    {
        GameObject.live.Clear();
        // The static initializers run again, as in a new process (reflection's Invoke would skip them).
        foreach (Type type in new[] { typeof(Init), typeof(SceneBuilder), typeof(Maze1), typeof(Maze2), typeof(Maze3) })
            unsafe { ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())(); }
        AudioSource.played.Clear();
        Application.openedURLs.Clear();
        Application.quitRequested = false;
        Folder = Path.Combine(Path.GetTempPath(), "maze-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        if (store != null) File.WriteAllBytes(StorePath, store);
        Host.Lay(Folder);
        Host.Frame();
    }

    /// <summary>Where Init.InitRCC keeps res.rcc.</summary>
    public static string StorePath { get { return Folder + @"\" + "res.rcc"; } }

    public static string ErrorText { get { return GameObject.Find("textError").GetComponent<TextMesh>().text; } }

    /// <summary>The repository's res/ folder, with the plain sources of the resources.</summary>
    public static string Res
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "res", "Maze1.txt"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "res");
        }
    }
}
