// Stand-in for the game server: a plain in-memory server for every client of the game, talking the
// KBEngine stand-in's wire (../KBEngine/Wire.cs). One lock, Sync, is held around all handling.
// This file holds the connections, the entities and the helpers; the handlers of each area are in
// their own partial file (ServerAccount.cs, ServerMain.cs, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using KBEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The server's copy of an entity. Owner is the client whose Account or Player it is (it is that
/// client's player there); Clients are the clients that have it.
/// </summary>
public class ServerEntity
{
    public int Id;
    public string ClassName;
    public Dictionary<string, object> Props;
    public GameServer.Client Owner;
    public readonly HashSet<GameServer.Client> Clients = new HashSet<GameServer.Client>();
}

/// <summary>
/// The settings file (settings.json beside the program).
/// </summary>
public class Settings
{
    public int Version, RoleVer, TeamWinScore, MatchSeconds, StartCoins, DailyCoins, ShareCoins;
    public string NewVerAddr, AdImg, AdUrl, Notice;
    public TaskReward Task;
    public GameConfig Game;
    public List<ProductInfo> Products;

    public static Settings Load(string path)
    {
        return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path));
    }
}

/// <summary>
/// A client's "base"/"cell" call on an entity runs the GameServer method of the same name that
/// takes (Client caller, ServerEntity target, the call's arguments...). Methods named
/// OnPlayerLogin*(Client) run once a client has its Player, OnPlayerLogout*(Client) when that
/// client loses it (gone, or the account logged in elsewhere), before its entities are destroyed.
/// </summary>
public partial class GameServer
{
    public class Client
    {
        public int Id;
        public TcpClient Tcp;
        public AccountRecord Account;
        public ServerEntity AccountEntity, Player;
        public int Version;

        /// <summary>
        /// False once the account has logged in on another client: this one gets no answers.
        /// </summary>
        public bool Holds
        {
            get { return Account != null && Account.Client == this; }
        }
    }

    public readonly object Sync = new object();
    public readonly Settings Settings;
    public int Port { get; private set; }

    TcpListener _listener;
    readonly List<Client> _clients = new List<Client>();
    readonly Dictionary<int, ServerEntity> _entities = new Dictionary<int, ServerEntity>();
    int _lastEntityId, _lastClientId;

    public GameServer(Settings settings)
    {
        Settings = settings;
    }

    /// <summary>
    /// Listens at the Port of config.json beside the program.
    /// </summary>
    public void Start()
    {
        Start((int)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "config.json")))["Port"]);
    }

    /// <summary>
    /// Listens on 127.0.0.1 at port (0: any free one; Port tells which).
    /// </summary>
    public void Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        _listener.Stop();
        lock (Sync)
        {
            foreach (Client c in _clients.ToList())
            {
                c.Tcp.Close();
            }
        }
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var c = new Client { Tcp = _listener.AcceptTcpClient() };
                c.Tcp.NoDelay = true;
                lock (Sync)
                {
                    c.Id = ++_lastClientId;
                    _clients.Add(c);
                }
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }
        catch (SocketException)
        {
            // Stopped.
        }
        catch (ObjectDisposedException)
        {
        }
    }

    void Serve(Client c)
    {
        try
        {
            while (true)
            {
                object[] m = Wire.Receive(c.Tcp.GetStream());
                lock (Sync)
                {
                    try
                    {
                        Handle(c, m);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("error in " + m[0] + " " + (m.Length > 2 ? m[2] : "") + ": " + e);
                    }
                }
            }
        }
        catch (Exception)
        {
            // The connection is gone.
        }
        lock (Sync)
        {
            c.Tcp.Close();
            _clients.Remove(c);
            foreach (ServerEntity e in _entities.Values)
            {
                e.Clients.Remove(c);
            }
            Release(c);
        }
    }

    void Handle(Client c, object[] m)
    {
        switch ((string)m[0])
        {
            case "createAccount":
                CreateAccount(c, (string)m[1], (string)m[2], (string)m[3]);
                break;
            case "login":
                Login(c, (string)m[1], (string)m[2], (string)m[3]);
                break;
            case "base":
            case "cell":
                ServerEntity e = EntityById((int)m[1]);
                if (e == null || !c.Holds)
                {
                    return;
                }
                object[] args = new object[] { c, e }.Concat((List<object>)m[3]).ToArray();
                if (!Wire.Invoke(this, (string)m[2], args))
                {
                    Console.WriteLine("no handler for " + m[2]);
                }
                break;
        }
    }

    /// <summary>
    /// The client's account goes offline there: the logout hooks run, then the entities it owns
    /// are destroyed on every other client that has them (the client itself keeps its copies).
    /// </summary>
    void Release(Client c)
    {
        if (c.Holds)
        {
            if (c.Player != null)
            {
                Hooks("OnPlayerLogout", c);
            }
            c.Account.Client = null;
            Console.WriteLine("logout " + c.Account.Name + " (client " + c.Id + ")");
        }
        foreach (ServerEntity e in _entities.Values.Where(x => x.Owner == c).ToList())
        {
            e.Clients.Remove(c);
            DestroyEntity(e);
        }
        c.AccountEntity = c.Player = null;
    }

    void Hooks(string prefix, Client c)
    {
        foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (m.Name.StartsWith(prefix) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Client))
            {
                try
                {
                    m.Invoke(this, new object[] { c });
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine("error in " + m.Name + ": " + e.InnerException);
                }
            }
        }
    }

    // ---- The helpers for the handlers; call them with Sync held (handlers always have it). ----

    /// <summary>
    /// A new entity, on no client yet. An owner's client gets it as its player when shown it.
    /// </summary>
    public ServerEntity CreateEntity(string className, Dictionary<string, object> props, Client owner = null)
    {
        var e = new ServerEntity { Id = ++_lastEntityId, ClassName = className, Props = props, Owner = owner };
        _entities[e.Id] = e;
        return e;
    }

    /// <summary>
    /// Creates the entity on the client, with all its properties.
    /// </summary>
    public void Show(Client c, ServerEntity e)
    {
        if (e.Clients.Add(c))
        {
            Send(c, "create", e.Id, e.ClassName, e.Owner == c, e.Props);
        }
    }

    /// <summary>
    /// Destroys the entity on the client (leave its world first with LeaveWorld where it entered).
    /// </summary>
    public void Hide(Client c, ServerEntity e)
    {
        if (e.Clients.Remove(c))
        {
            Send(c, "destroy", e.Id);
        }
    }

    public void DestroyEntity(ServerEntity e)
    {
        foreach (Client c in e.Clients.ToList())
        {
            Hide(c, e);
        }
        _entities.Remove(e.Id);
    }

    /// <summary>
    /// Sets a property, on every client that has the entity (their set_&lt;name&gt; runs).
    /// </summary>
    public void SetProp(ServerEntity e, string name, object value)
    {
        e.Props[name] = value;
        foreach (Client c in e.Clients)
        {
            Send(c, "set", e.Id, name, value);
        }
    }

    /// <summary>
    /// Calls the method of that name on the client's copy of the entity.
    /// </summary>
    public void Call(Client c, ServerEntity e, string method, params object[] args)
    {
        Send(c, "call", e.Id, method, args);
    }

    /// <summary>
    /// Calls the method on every client that has the entity.
    /// </summary>
    public void CallAll(ServerEntity e, string method, params object[] args)
    {
        foreach (Client c in e.Clients)
        {
            Call(c, e, method, args);
        }
    }

    public void EnterWorld(Client c, ServerEntity e) { Call(c, e, "onEnterWorld"); }
    public void LeaveWorld(Client c, ServerEntity e) { Call(c, e, "onLeaveWorld"); }
    public void EnterSpace(Client c, ServerEntity e) { Call(c, e, "onEnterSpace"); }
    public void LeaveSpace(Client c, ServerEntity e) { Call(c, e, "onLeaveSpace"); }

    /// <summary>
    /// Server message flag (Player.OnMsg) to the client's player.
    /// </summary>
    public void Msg(Client c, ushort flag, string text)
    {
        Call(c, c.Player, "OnMsg", flag, text);
        Console.WriteLine("msg " + flag + " to " + c.Player.Props["no"] + ": " + (text.Length > 60 ? text.Substring(0, 60) + "..." : text));
    }

    public ServerEntity EntityById(int id)
    {
        ServerEntity e;
        _entities.TryGetValue(id, out e);
        return e;
    }

    /// <summary>
    /// The clients whose players are online.
    /// </summary>
    public IEnumerable<Client> Online
    {
        get { return _clients.Where(c => c.Holds && c.Player != null); }
    }

    public Client ClientByNo(ulong no)
    {
        return Online.FirstOrDefault(c => (ulong)c.Player.Props["no"] == no);
    }

    /// <summary>
    /// The online client whose Player is the entity of that id.
    /// </summary>
    public Client ClientByEntityId(int id)
    {
        return Online.FirstOrDefault(c => c.Player.Id == id);
    }

    void Send(Client c, params object[] message)
    {
        try
        {
            Wire.Send(c.Tcp.GetStream(), message);
        }
        catch (Exception e) when (e is IOException || e is InvalidOperationException)
        {
            // Gone; its reader thread cleans up.
        }
    }

    /// <summary>
    /// An operator line: "msg NO FLAG TEXT", NO a player's number or "all".
    /// </summary>
    public void Command(string line)
    {
        string[] w = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
        ushort flag;
        if (w.Length < 4 || w[0] != "msg" || !ushort.TryParse(w[2], out flag))
        {
            Console.WriteLine("usage: msg NO|all FLAG TEXT");
            return;
        }
        lock (Sync)
        {
            List<Client> to = Online.Where(c => w[1] == "all" || c.Player.Props["no"].ToString() == w[1]).ToList();
            if (to.Count == 0)
            {
                Console.WriteLine("no such player online: " + w[1]);
            }
            foreach (Client c in to)
            {
                Msg(c, flag, w[3]);
            }
        }
    }

    /// <summary>
    /// Arguments: --port N, --settings PATH (or the SERVER_SETTINGS variable).
    /// </summary>
    public static void Main(string[] args)
    {
        string settings = Environment.GetEnvironmentVariable("SERVER_SETTINGS") ?? Path.Combine(AppContext.BaseDirectory, "settings.json");
        int port = 0;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            if (args[i] == "--settings") settings = args[i + 1];
        }
        var server = new GameServer(Settings.Load(settings));
        if (port > 0)
        {
            server.Start(port);
        }
        else
        {
            server.Start();
        }
        Console.WriteLine("server listening on 127.0.0.1:" + server.Port);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
            {
                server.Command(line);
            }
        }
        // Without an operator the server keeps serving.
        Thread.Sleep(Timeout.Infinite);
    }
}
