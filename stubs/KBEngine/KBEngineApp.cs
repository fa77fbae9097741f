// Stand-in for the KBEngine client plugin's app: one TCP connection to the game server stand-in
// (stubs/Server), the client's entities, and the per-frame work on what the network thread queued.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace KBEngine
{
    /// <summary>
    /// Messages from the server ("create", "destroy", "set", "call", "createAccountResult",
    /// "loginResult") are queued by a reader thread and handled in process(). The results reach
    /// the game as out events: onConnectionState(bool), onCreateAccountResult(ushort code: 0 ok,
    /// 1 the name is taken, 2 not a right name), onLoginSuccessfully, onLoginFailed(ushort code),
    /// onDisconnected.
    /// </summary>
    public class KBEngineApp
    {
        public static KBEngineApp app;

        public string ip = "127.0.0.1";
        public int port;
        public Dictionary<int, Entity> entities = new Dictionary<int, Entity>();
        public int entity_id;

        TcpClient _tcp;
        ConcurrentQueue<object[]> _inbox = new ConcurrentQueue<object[]>();
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public KBEngineApp()
        {
            app = this;
        }

        public Entity player()
        {
            Entity e;
            entities.TryGetValue(entity_id, out e);
            return e;
        }

        public void createAccount(string account, string password, string datas)
        {
            send("createAccount", account, password, datas);
        }

        /// <summary>
        /// A login after an earlier one starts afresh: the entities go and the connection is made
        /// again.
        /// </summary>
        public void login(string account, string password, string datas)
        {
            if (player() != null)
            {
                reset();
            }
            send("login", account, password, datas);
        }

        /// <summary>
        /// Closes the connection and destroys every entity.
        /// </summary>
        public void reset()
        {
            close();
            foreach (Entity e in new List<Entity>(entities.Values))
            {
                e.onDestroy();
            }
            entities.Clear();
            entity_id = 0;
        }

        internal void send(params object[] message)
        {
            if (_tcp == null && !connect())
            {
                return;
            }
            try
            {
                Wire.Send(_tcp.GetStream(), message);
            }
            catch (Exception e) when (e is System.IO.IOException || e is InvalidOperationException)
            {
                // Lost; the reader thread reports it.
            }
        }

        bool connect()
        {
            var tcp = new TcpClient();
            try
            {
                if (!tcp.ConnectAsync(ip, port).Wait(3000))
                {
                    throw new TimeoutException();
                }
            }
            catch (Exception)
            {
                tcp.Dispose();
                Event.fireOut("onConnectionState", false);
                return false;
            }
            tcp.NoDelay = true;
            _tcp = tcp;
            var inbox = _inbox = new ConcurrentQueue<object[]>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        inbox.Enqueue(Wire.Receive(tcp.GetStream()));
                    }
                }
                catch (Exception)
                {
                    inbox.Enqueue(new object[] { "disconnected" });
                }
            }) { IsBackground = true }.Start();
            Event.fireOut("onConnectionState", true);
            return true;
        }

        void close()
        {
            if (_tcp != null)
            {
                _tcp.Close();
            }
            _tcp = null;
            // Whatever the old connection still queues goes to a queue nobody reads.
            _inbox = new ConcurrentQueue<object[]>();
        }

        /// <summary>
        /// Handles what the server sent since the last call; run once a frame.
        /// </summary>
        public void process()
        {
            object[] m;
            while (_inbox.TryDequeue(out m))
            {
                Entity e = null;
                if (m.Length > 1 && m[1] is int)
                {
                    entities.TryGetValue((int)m[1], out e);
                }
                switch ((string)m[0])
                {
                    case "disconnected":
                        close();
                        Event.fireOut("onDisconnected");
                        break;
                    case "createAccountResult":
                        Event.fireOut("onCreateAccountResult", m[1]);
                        break;
                    case "loginResult":
                        if ((ushort)m[1] == 0)
                        {
                            Event.fireOut("onLoginSuccessfully");
                        }
                        else
                        {
                            Event.fireOut("onLoginFailed", m[1]);
                        }
                        break;
                    case "create":
                        create((int)m[1], (string)m[2], (bool)m[3], (Dictionary<string, object>)m[4]);
                        break;
                    case "destroy":
                        if (e != null)
                        {
                            entities.Remove(e.id);
                            e.onDestroy();
                        }
                        break;
                    case "set":
                        if (e != null)
                        {
                            string name = (string)m[2];
                            object old = e.getDefinedProperty(name);
                            e.setDefinedProperty(name, m[3]);
                            Wire.Invoke(e, "set_" + name, new object[] { old });
                        }
                        break;
                    case "call":
                        if (e != null && !Wire.Invoke(e, (string)m[2], ((List<object>)m[3]).ToArray()))
                        {
                            Debug.LogWarning("KBEngine: " + e.className + " has no " + m[2]);
                        }
                        break;
                }
            }
        }

        void create(int id, string className, bool isPlayer, Dictionary<string, object> properties)
        {
            Entity e = (Entity)Activator.CreateInstance(findType(className));
            e.id = id;
            e.className = className;
            foreach (KeyValuePair<string, object> p in properties)
            {
                e.setDefinedProperty(p.Key, p.Value);
            }
            entities[id] = e;
            if (isPlayer)
            {
                entity_id = id;
            }
            e.__init__();
        }

        // The game's entity classes are global types deriving from Entity, in whatever assembly.
        static Type findType(string className)
        {
            Type type;
            if (!_types.TryGetValue(className, out type))
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = assembly.GetType(className);
                    if (t != null && typeof(Entity).IsAssignableFrom(t))
                    {
                        type = t;
                        break;
                    }
                }
                _types[className] = type ?? throw new TypeLoadException("no entity class " + className);
            }
            return type;
        }
    }
}
