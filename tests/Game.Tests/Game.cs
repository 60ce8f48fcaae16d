using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game's tests run frames in real time: nothing else runs beside them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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

    /// <summary>A tap, then frames past the click's 300 ms highlight.</summary>
    public static void Tap(string name)
    {
        Host.Hold(name, 0);
        Host.Wait(0.35);
    }

    /// <summary>
    /// Start on the title puts Nis in Maze1. With fly the camera flies there in real time; without
    /// it the flight is cut short where the camera is, as a short cut for the tests that need no view.
    /// </summary>
    public static void EnterMaze1(bool fly)
    {
        Tap(GameObject.Find("imageTitleStart") != null ? "imageTitleStart" : "imageTitleContinue");
        if (!fly) Init.GoToState.Link = Init.cameraGO.transform.position;
        for (int i = 0; i < 400 && Init.GoToState.text != null; i++) Host.Frame();
        AudioSource.played.Clear();
    }

    /// <summary>Puts a fragment on the cell at (x, y) of its maze, with no step queued.</summary>
    public static void PlaceFragment(TORRORIO.TreeNode fragment, float x, float y)
    {
        GameObject go = (GameObject)fragment.Link;
        go.transform.position = new Vector3(x, y, go.transform.position.z);
        fragment.LstL.Clear();
        fragment.Label2 = Init.ToYX(x, y);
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
