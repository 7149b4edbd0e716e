/*
 * Tests loading of profiles and mods over HTTP when the platform is set to WebGL, using a local
 * HttpListener that serves the run folder under /builds/game/. A desktop start first writes the
 * manifests. The web tests then point Application.dataPath at the server, build a new GameScene
 * and run frames against the wall clock until a run starts or an error is logged. The other tests
 * check the URL helpers and the manifest files that the desktop load writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class WebLoadingTests : SceneTest
{
    /// <summary>
    /// Serves the run folder as a web host would lay out the build: /builds/game/StreamingAssets/...
    /// </summary>
    sealed class BuildServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public int RequestCount;

        public BuildServer(string root)
        {
            // Binding to port 0 lets the OS pick a free port, which is read and then released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // The background thread serves one request at a time until the listener is closed.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed, which ends the thread
                    // quietly.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    // Interlocked because the test thread reads the count while this thread writes
                    // it; requests that get a 404 are counted too.
                    Interlocked.Increment(ref RequestCount);
                    string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                    // Only paths under /builds/game/ map to files:
                    // /builds/game/StreamingAssets/Mods/x.json reads
                    // root/StreamingAssets/Mods/x.json, and anything else gets a 404.
                    string file = path.StartsWith("/builds/game/") ? Path.Combine(root, path.Substring("/builds/game/".Length)) : null;
                    if (file != null && File.Exists(file))
                    {
                        byte[] body = File.ReadAllBytes(file);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();
    }

    /// <summary>Requests take real time, so frames are paced by the clock here.</summary>
    void RunRealTime(Func<bool> condition, float seconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Stops when the condition holds or the time runs out; the caller asserts the outcome
        // afterwards.
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
        {
            HostLoop.RunFrame(FrameTime);
            // The short sleep gives pending HTTP responses time to arrive between frames.
            Thread.Sleep(5);
        }
    }

    [Theory]
    [InlineData("\n")]
    [InlineData("\r\n")]
    public void WebPlayerLoadsProfilesAndModsOverHttpAndStartsTheRun(string lineEnding)
    {
        // A second profile folder makes the manifest list two entries.
        Directory.CreateDirectory("StreamingAssets/Profiles/Player2");
        foreach (string file in new[] { "ProfileInfo.json", "ModDatabase.json" })
        {
            File.Copy("StreamingAssets/Profiles/Player1/" + file, "StreamingAssets/Profiles/Player2/" + file);
        }
        // The desktop load writes the manifests that the web loader reads; a Windows editor ends lines with CRLF.
        StartGame();
        string profilesManifest = "StreamingAssets/Profiles/ManifestWebGL.txt";
        // Rewriting the line endings checks that the web loader yields the same profile names for
        // LF and CRLF manifests.
        File.WriteAllText(profilesManifest, File.ReadAllText(profilesManifest).Replace("\n", lineEnding));
        Assert.True(File.Exists("StreamingAssets/Mods/ManifestWebGL.json"));
        HostLoop.Reset();

        using var server = new BuildServer(runFolder);
        Application.platform = RuntimePlatform.WebGLPlayer;
        // By the three-segment rule tested below, the base URL becomes the server root, and the
        // asserted profile paths show requests going under builds/game/StreamingAssets/.
        Application.dataPath = server.Url + "Website/Game/Data";
        scene = new GameScene();
        RunRealTime(() => Game.runDirector.IsRunActive(), 20f);
        RunUntil(() => scene.Show().Contains("["), 5f, "a typing box");

        Assert.Equal("en", Game.modsDirector.AvailableTypingLanguages.Single().id);
        var profiles = (List<ProfileDirector.ProfileInfo>)Get(Game.profileDirector, "availableProfiles");
        string profilesUrl = server.Url + "builds/game/StreamingAssets/Profiles/";
        // Sorted because the order in which profiles load is not part of the check.
        Assert.Equal(new[] { profilesUrl + "Player1", profilesUrl + "Player2" }, profiles.Select(profile => profile.path).OrderBy(path => path));
        // Profiles manifest, 2 profiles, database, mods manifest, language, 5 contexts, 5 collections.
        Assert.Equal(16, server.RequestCount);
        AssertNoException();
    }

    [Fact]
    public void WrongUrlLogsTheRequestErrorAndStartsNoRun()
    {
        // The server is disposed before the scene starts, so the first request fails at the
        // connection and the loader must log it.
        using (var server = new BuildServer(runFolder)) { Application.dataPath = server.Url + "a/b/c"; }
        Application.platform = RuntimePlatform.WebGLPlayer;
        scene = new GameScene();
        RunRealTime(() => log.ToString().Contains("[Log] Error: "), 10f);

        Assert.Contains("[Log] Error: ", log.ToString());
        Assert.False(Game.runDirector.IsRunActive());
    }

    [Fact]
    public void UrlHelpersJoinWithOneSlashAndDropTheLastThreeSegments()
    {
        // One slash is kept when both sides have one, and one is added when neither does.
        Assert.Equal("a/b", WebHelper.UrlPathCombine("a/", "/b"));
        Assert.Equal("http://h/x/y", WebHelper.UrlPathCombine("http://h/x", "y"));

        Application.dataPath = "/W/S/G/Data";
        // Drops S, G and Data, keeping the slash after W.
        Assert.Equal("/W/", WebHelper.GetBaseUrl());
        // Computed once, then reused.
        Application.dataPath = "http://other/a/b/c";
        Assert.Equal("/W/", WebHelper.GetBaseUrl());
    }

    [Fact]
    public void DesktopLoadWritesOneProfileFolderPerLineAndTheModsFilePaths()
    {
        Directory.CreateDirectory("StreamingAssets/Profiles/Player2");
        File.Copy("StreamingAssets/Profiles/Player1/ProfileInfo.json", "StreamingAssets/Profiles/Player2/ProfileInfo.json");
        StartGame();

        string profiles = File.ReadAllText("StreamingAssets/Profiles/ManifestWebGL.txt");
        Assert.Equal(new[] { "Player1", "Player2" }, profiles.Split('\n').OrderBy(name => name));
        // With no trailing newline, splitting on '\n' gives exactly the profile names and no empty
        // entry.
        Assert.False(profiles.EndsWith("\n"));

        var manifest = JsonUtility.FromJson<ModsDirector.ModsManifest>(File.ReadAllText("StreamingAssets/Mods/ManifestWebGL.json"));
        ModsDirector.ModManifest core = manifest.mods.Single();
        Assert.Equal("Core", core.directoryName);
        // Paths are relative to the run folder and use forward slashes, so they can be joined onto
        // a URL.
        Assert.Equal(new[] { "StreamingAssets/Mods/Core/TypingLanguages/English.json" }, core.languagePaths);
        Assert.Equal(5, core.typingContextPaths.Length);
        Assert.All(core.tccPaths, path => Assert.StartsWith("StreamingAssets/Mods/Core/TypingChallenges/Collections/", path));
    }
}
