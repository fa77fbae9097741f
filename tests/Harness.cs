// The tests' host, as the example is the program's: one server stand-in for the whole run, a
// fresh scene per game (a "Stage Camera" with an AudioSource and FlashLogo, a "Camera"), frames of
// 1/60 s paced a little so that the network keeps up, and a bot: a second player that talks the
// wire directly.
extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using FairyGUI;
using KBEngine;
using UnityEngine;
using Xunit;

public sealed class Game
{
    public static readonly server::GameServer Server = StartServer();

    static Game()
    {
    }

    static server::GameServer StartServer()
    {
        server::GameServer server = new server::GameServer(server::Settings.Load(Path.Combine(AppContext.BaseDirectory, "settings.json")));
        server.Start(0);
        // The game's setting points at this machine: the test build's copy of the config gets the
        // port that the server took, so that test runs side by side don't meet.
        string config = Path.Combine(AppContext.BaseDirectory, "Resources", "config.json");
        File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config), "\"Port\": *[0-9]+", "\"Port\": " + server.Port));
        return server;
    }

    public readonly string DataPath;

    /// <summary>
    /// A game started as a user starts it, with its own data folder (a new one unless given).
    /// </summary>
    public Game(string dataPath = null)
    {
        Reset();
        DataPath = dataPath ?? NewDataPath();
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        GameObject stage = new GameObject("Stage Camera");
        stage.AddComponent<AudioSource>();
        stage.AddComponent<FlashLogo>();
        new GameObject("Camera").AddComponent<Camera>();
    }

    static readonly List<string> _dataPaths = new List<string>();

    /// <summary>
    /// A new data folder, removed when the test run ends.
    /// </summary>
    static string NewDataPath()
    {
        if (_dataPaths.Count == 0)
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => _dataPaths.ForEach(path => Directory.Delete(path, true));
        }
        _dataPaths.Add(Directory.CreateTempSubdirectory("game").FullName);
        return _dataPaths[_dataPaths.Count - 1];
    }

    /// <summary>
    /// Ends the running game: its scene, its connection and the statics it kept.
    /// </summary>
    static void Reset()
    {
        if (FriendEventHelper.Instance != null)
        {
            FriendEventHelper.Instance.RemoveEvents();
        }
        if (KBEngineApp.app != null)
        {
            KBEngineApp.app.reset();
            KBEngineApp.app = null;
        }
        if (GRoot.inst.numChildren > 0)
        {
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
        }
        UIPackage.RemoveAllPackages();
        Engine.Reset();
        Cache.Instance = null;
        Player.Mine = null;
        Player.Players.Clear();
        MainUIController.Instance = null;
    }

    public void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 60)
        {
            Step();
        }
    }

    static void Step()
    {
        Engine.Step(1f / 60);
        Thread.Sleep(1);
    }

    /// <summary>
    /// Runs frames until the condition holds, failing after maxSeconds of game time.
    /// </summary>
    public void RunUntil(Func<bool> condition, float maxSeconds = 10, string what = "")
    {
        for (float t = 0; !condition(); t += 1f / 60)
        {
            Assert.True(t < maxSeconds, "timed out waiting for " + what + "\n" + Commands.Dump());
            Step();
        }
    }

    public void RunUntilShown(string path, float maxSeconds = 10)
    {
        RunUntil(() => Commands.Find(path) != null, maxSeconds, path);
    }

    public void Click(string path)
    {
        RunUntilShown(path);
        Assert.Null(Commands.Click(path));
        Run(0.1f);
    }

    public void Type(string path, string text)
    {
        RunUntilShown(path);
        Assert.Null(Commands.Type(path, text));
    }

    public string Text(string path)
    {
        RunUntilShown(path);
        return Commands.Find(path).text;
    }

    /// <summary>
    /// What the action prints on the console (the stand-ins' lines such as [OpenURL]).
    /// </summary>
    public static string Output(Action action)
    {
        TextWriter old = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(old);
        }
        return output.ToString();
    }

    public string Screen
    {
        get { return Commands.Dump(); }
    }

    /// <summary>
    /// A first start up to the main screen: Skip makes a guest account.
    /// </summary>
    public static Game Guest()
    {
        Game game = new Game();
        game.Click("btnSkip");
        game.RunUntilMain();
        return game;
    }

    /// <summary>
    /// A first start up to the main screen, with the windows that a first start opens closed.
    /// </summary>
    public static Game Home()
    {
        Game game = Guest();
        game.CloseStartWindows();
        return game;
    }

    public void RunUntilMain()
    {
        RunUntil(() => MainUIController.Instance != null && MainUIController.Instance.UI.parent != null, 15, "the main screen");
        Run(0.5f);
    }

    /// <summary>
    /// Closes the windows that a first start opens over the main screen.
    /// </summary>
    public void CloseStartWindows()
    {
        foreach (string path in new[] { "help/n30", "window_task/btnclose", "送豆子窗口/btnGet" })
        {
            if (Commands.Find(path) != null)
            {
                Click(path);
            }
        }
    }
}

/// <summary>
/// A second player: an account logged in over the wire, without a game of its own. It records
/// every call the server makes on its entities.
/// </summary>
public sealed class Bot : IDisposable
{
    static int _count;
    readonly TcpClient _tcp = new TcpClient();
    readonly List<object[]> _calls = new List<object[]>();
    public readonly int PlayerId;
    public readonly ulong No;
    public readonly string Name;

    public Bot()
    {
        Name = "bot" + Environment.ProcessId + "x" + Interlocked.Increment(ref _count);
        _tcp.Connect("127.0.0.1", Game.Server.Port);
        new Thread(Read) { IsBackground = true }.Start();
        Wire.Send(_tcp.GetStream(), "createAccount", Name, "pw", "needcheck");
        WaitMessage(m => (string)m[0] == "createAccountResult");
        Wire.Send(_tcp.GetStream(), "login", Name, "pw", "needcheck");
        object[] account = WaitMessage(m => (string)m[0] == "create" && (string)m[2] == "Account");
        Wire.Send(_tcp.GetStream(), "base", (int)account[1], "LogDeviceInfoToServer", new List<object> { 1 });
        object[] player = WaitMessage(m => (string)m[0] == "create" && (string)m[2] == "Player" && (bool)m[3]);
        PlayerId = (int)player[1];
        No = (ulong)((Dictionary<string, object>)player[4])["no"];
    }

    void Read()
    {
        try
        {
            while (true)
            {
                object[] m = Wire.Receive(_tcp.GetStream());
                lock (_calls)
                {
                    _calls.Add(m);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    object[] WaitMessage(Func<object[], bool> match, int timeoutMs = 5000)
    {
        for (int waited = 0; waited < timeoutMs; waited += 5)
        {
            lock (_calls)
            {
                int i = _calls.FindIndex(m => match(m));
                if (i >= 0)
                {
                    object[] m = _calls[i];
                    _calls.RemoveRange(0, i + 1);
                    return m;
                }
            }
            Thread.Sleep(5);
        }
        throw new TimeoutException("the bot got no such message");
    }

    /// <summary>
    /// Waits for a call of that method on the bot's entities, and returns its arguments.
    /// </summary>
    public List<object> WaitCall(string method, Func<List<object>, bool> match = null)
    {
        object[] m = WaitMessage(c => (string)c[0] == "call" && (string)c[2] == method && (match == null || match((List<object>)c[3])));
        return (List<object>)m[3];
    }

    /// <summary>
    /// A base call on the bot's player, as the game's Req* methods make.
    /// </summary>
    public void Call(string method, params object[] args)
    {
        Wire.Send(_tcp.GetStream(), "base", PlayerId, method, args.ToList());
    }

    public void Dispose()
    {
        _tcp.Close();
    }
}
