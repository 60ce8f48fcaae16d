// The host's part, as the Unity scene and player would give it: the scene's camera and the two quads
// whose shaders Init reuses, Init added to a GameObject, and frames run in real time while commands
// come from standard input (tap NAME, hold NAME SECONDS, wait SECONDS, show).
// Usage: dotnet run --project example [FOLDER], FOLDER being Application.persistentDataPath.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Host
{
    static int soundsShown, addressesShown;

    static void Main(string[] args)
    {
        Lay(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "maze"));
        BlockingCollection<string> commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Frame();
        while (!Application.quitRequested)
        {
            string line;
            if (commands.TryTake(out line, 16)) Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
            else if (commands.IsCompleted) break;
            else Frame();
        }
    }

    /// <summary>What the scene holds, then Init added: its Awake runs here, its Start on the first frame.</summary>
    public static void Lay(string folder)
    {
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;
        Application.dataPath = folder;
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("Quad").AddComponent<MeshRenderer>().material = new Material(new Shader("Self-Illumin/Diffuse"));
        new GameObject("Quad1").AddComponent<MeshRenderer>().material = new Material(new Shader("Self-Illumin/VertexLit"));
        new GameObject("Init").AddComponent<Init>();
    }

    static void Run(string[] words)
    {
        if (words.Length == 0) return;
        if (words[0] == "tap" && words.Length == 2) Hold(words[1], 0);
        else if (words[0] == "hold" && words.Length == 3) Hold(words[1], Seconds(words[2]));
        else if (words[0] == "wait" && words.Length == 2) Wait(Seconds(words[1]));
        else if (words[0] == "show") Show();
        else Console.WriteLine("commands: tap NAME, hold NAME SECONDS, wait SECONDS, show");
    }

    static double Seconds(string text) { return double.Parse(text, CultureInfo.InvariantCulture); }

    /// <summary>A touch begins on the screen point of the live object NAME, stays for the seconds, then ends.</summary>
    public static void Hold(string name, double seconds)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) { Console.WriteLine("no object " + name); return; }
        Input.BeginTouch(Camera.main.WorldToScreenPoint(go.transform.position));
        Frame();
        Wait(seconds);
        Input.EndTouch();
        Frame();
        Frame();
    }

    public static void Wait(double seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds && !Application.quitRequested) Frame();
    }

    /// <summary>One frame, then sleep out the rest of a 60th of a second.</summary>
    public static void Frame()
    {
        Stopwatch clock = Stopwatch.StartNew();
        Frames.Step();
        int rest = 16 - (int)clock.ElapsedMilliseconds;
        if (rest > 0) Thread.Sleep(rest);
    }

    static void Show()
    {
        GameObject error = GameObject.Find("textError");
        Console.WriteLine("camera " + (Init.cameraGO == null ? "none" : Init.cameraGO.transform.position.ToString()));
        Console.WriteLine("maze " + Init.currentMaze);
        Console.WriteLine("nis " + (Init.NisGO == null ? "none" : Init.NisGO.transform.position.ToString()));
        Console.WriteLine("fragments " + Init.CLstMazeFr.LstC.Count);
        Console.WriteLine("error " + ((error == null ? null : error.GetComponent<TextMesh>().text) ?? "").Replace('\n', ' '));
        Console.WriteLine("sounds " + string.Join(" ", AudioSource.played.GetRange(soundsShown, AudioSource.played.Count - soundsShown)));
        Console.WriteLine("opened " + string.Join(" ", Application.openedURLs.GetRange(addressesShown, Application.openedURLs.Count - addressesShown)));
        Console.WriteLine("objects " + GameObject.CountLive);
        soundsShown = AudioSource.played.Count;
        addressesShown = Application.openedURLs.Count;
    }
}
