// The host's part: a console program that runs the game's scene in real time, feeds the typed
// keys to the engine stand-in and prints what the screen shows whenever it changes.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Options: --seed N (random seed), --web URL (runs as a web player whose Application.dataPath
    /// is URL, loading profiles and mods over HTTP).
    /// </summary>
    public static int Main(string[] args)
    {
        int seed = Environment.TickCount;
        string webDataPath = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
            else if (args[i] == "--web") webDataPath = args[i + 1];
            else { Console.Error.WriteLine("usage: [--seed N] [--web URL]"); return 2; }
        }

        string runFolder = GameScene.PrepareRunFolder();
        Directory.SetCurrentDirectory(runFolder);
        Console.WriteLine($"Seed {seed}; data copied to {runFolder}");
        if (webDataPath != null)
        {
            Application.platform = RuntimePlatform.WebGLPlayer;
            Application.dataPath = webDataPath;
        }
        UnityEngine.Random.InitState(seed);
        var scene = new GameScene();

        var keys = new BlockingCollection<char>();
        var reader = new Thread(() => ReadKeys(keys)) { IsBackground = true };
        reader.Start();

        string menuInput = "";
        string shown = "";
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!keys.IsCompleted)
        {
            if (keys.TryTake(out char key))
            {
                menuInput = Feed(scene, key, menuInput);
            }
            double now = clock.Elapsed.TotalSeconds;
            HostLoop.RunFrame((float)(now - last));
            last = now;

            string screen = scene.Show();
            if (screen != shown)
            {
                shown = screen;
                Console.WriteLine($"--- screen at {Time.time:0.0}s ---\n{screen}");
            }
            Thread.Sleep(16);
        }
        return 0;
    }

    /// <summary>
    /// A character reaches OnGUI; Escape, Tab, Enter and Backspace are key presses. While a menu
    /// is shown, a button's label followed by Enter clicks it.
    /// </summary>
    static string Feed(GameScene scene, char key, string menuInput)
    {
        switch (key)
        {
            case '\n':
                HostLoop.PressKey(KeyCode.Return);
                scene.Click(menuInput.Trim());
                return "";
            case '\t':
                HostLoop.PressKey(KeyCode.Tab);
                return menuInput;
            case '\u001b':
                HostLoop.PressKey(KeyCode.Escape);
                return "";
            case '\b':
            case '\u007f':
                HostLoop.PressKey(KeyCode.Backspace);
                return menuInput.Length > 0 ? menuInput.Substring(0, menuInput.Length - 1) : "";
            case '\r':
                return menuInput;
            default:
                HostLoop.TypeCharacter(key);
                return scene.IsMenuShown ? menuInput + key : "";
        }
    }

    static void ReadKeys(BlockingCollection<char> keys)
    {
        if (Console.IsInputRedirected)
        {
            int c;
            while ((c = Console.In.Read()) >= 0)
            {
                keys.Add((char)c);
            }
        }
        else
        {
            while (true)
            {
                ConsoleKeyInfo info = Console.ReadKey(true);
                if (info.Key == ConsoleKey.D && info.Modifiers == ConsoleModifiers.Control) break;
                keys.Add(info.Key == ConsoleKey.Enter ? '\n' : info.KeyChar);
            }
        }
        keys.CompleteAdding();
    }
}
