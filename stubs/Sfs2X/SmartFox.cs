// Stands in for the SmartFoxServer 2X client API: the SmartFox client (Sfs2X), talking JSON lines over TCP to stubs/SmartFoxServer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Managers;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;

namespace Sfs2X
{
    public class SmartFox
    {
        internal readonly List<Room> rooms = new List<Room>();
        private readonly bool debug;
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly List<KeyValuePair<LogLevel, EventListenerDelegate>> logListeners = new List<KeyValuePair<LogLevel, EventListenerDelegate>>();
        private readonly Dictionary<int, SFSUser> users = new Dictionary<int, SFSUser>();
        private readonly object sendLock = new object();
        private readonly Queue<int> lags = new Queue<int>();
        private TcpClient socket;
        private StreamWriter writer;
        private volatile bool connected;
        private Timer lagTimer;
        private int lagQueueSize;
        private long pingTime;

        public SmartFox(bool debug)
        {
            this.debug = debug;
            RoomManager = new SFSRoomManager(this);
            UserManager = new SFSUserManager(this);
        }

        public bool IsConnected => connected;
        public User MySelf { get; private set; }
        public Room LastJoinedRoom { get; private set; }
        public List<Room> RoomList => new List<Room>(rooms);
        public SFSRoomManager RoomManager { get; }
        public SFSUserManager UserManager { get; }

        public Room GetRoomByName(string name) => rooms.Find(r => r.Name == name);

        public void AddEventListener(string type, EventListenerDelegate listener)
        {
            if (!listeners.TryGetValue(type, out List<EventListenerDelegate> list))
            {
                listeners[type] = list = new List<EventListenerDelegate>();
            }
            list.Add(listener);
        }

        public void RemoveAllEventListeners() => listeners.Clear();

        // A listener gets the messages of its level and above; DEBUG ones are made only in debug mode.
        public void AddLogListener(LogLevel level, EventListenerDelegate listener) => logListeners.Add(new KeyValuePair<LogLevel, EventListenerDelegate>(level, listener));

        public void Connect(string host, int port)
        {
            if (socket != null)
            {
                return;
            }
            TcpClient client = socket = new TcpClient();
            new Thread(() => Run(client, host, port)) { IsBackground = true }.Start();
        }

        public void Disconnect() => Lost(socket, "manual");

        // Runs the queued events, in order, on the caller's thread; each applies its state change just before its listeners run.
        public void ProcessEvents()
        {
            while (queue.TryDequeue(out Action action))
            {
                action();
            }
        }

        public void Send(IRequest request)
        {
            JsonObject msg = ((BaseRequest)request).ToJson(this);
            if (debug)
            {
                Log(LogLevel.DEBUG, "Out: " + msg.ToJsonString());
            }
            Write(msg);
        }

        public void EnableLagMonitor(bool enabled) => EnableLagMonitor(enabled, 4, 10);

        public void EnableLagMonitor(bool enabled, int interval, int queueSize)
        {
            lock (lags)
            {
                lagTimer?.Dispose();
                lagTimer = null;
                lags.Clear();
                lagQueueSize = queueSize;
                if (enabled)
                {
                    lagTimer = new Timer(_ => Ping(), null, 0, interval * 1000);
                }
            }
        }

        private void Ping()
        {
            Interlocked.Exchange(ref pingTime, Stopwatch.GetTimestamp());
            Write(new JsonObject { ["c"] = "ping" });
        }

        // Called on the reader thread, so the round trip does not include the wait for ProcessEvents.
        private void Pong()
        {
            int lag = (int)(Stopwatch.GetElapsedTime(Interlocked.Read(ref pingTime)).TotalMilliseconds / 2);
            int average;
            lock (lags)
            {
                if (lagTimer == null)
                {
                    return;
                }
                lags.Enqueue(lag);
                while (lags.Count > lagQueueSize)
                {
                    lags.Dequeue();
                }
                average = (int)Math.Round(lags.Average());
            }
            queue.Enqueue(() => Dispatch(SFSEvent.PING_PONG, "lagValue", average));
        }

        private void Write(JsonObject msg)
        {
            lock (sendLock)
            {
                try
                {
                    writer?.WriteLine(msg.ToJsonString());
                }
                catch (Exception)
                {
                    // The reader thread reports the lost connection.
                }
            }
        }

        private void Run(TcpClient client, string host, int port)
        {
            StreamReader reader;
            try
            {
                client.Connect(host, port);
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                reader = new StreamReader(stream, new UTF8Encoding(false));
                lock (sendLock)
                {
                    if (socket != client)
                    {
                        return;
                    }
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    connected = true;
                }
            }
            catch (Exception e)
            {
                lock (sendLock)
                {
                    if (socket != client)
                    {
                        return;
                    }
                    socket = null;
                }
                client.Dispose();
                Log(LogLevel.WARN, "Connection failed: " + e.Message);
                queue.Enqueue(() => Dispatch(SFSEvent.CONNECTION, "success", false, "errorMessage", e.Message));
                return;
            }
            Log(LogLevel.INFO, "Connected to " + host + ":" + port);
            queue.Enqueue(() => Dispatch(SFSEvent.CONNECTION, "success", true, "errorMessage", ""));
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonObject msg = JsonNode.Parse(line).AsObject();
                    if ((string)msg["e"] == "pong")
                    {
                        Pong();
                        continue;
                    }
                    if (debug)
                    {
                        Log(LogLevel.DEBUG, "In: " + line);
                    }
                    queue.Enqueue(() => Handle(msg));
                }
            }
            catch (Exception)
            {
                // Closed or broken socket.
            }
            Lost(client, "unknown");
        }

        private void Lost(TcpClient client, string reason)
        {
            lock (sendLock)
            {
                if (client == null || socket != client)
                {
                    return;
                }
                socket = null;
                writer = null;
                connected = false;
            }
            client.Dispose();
            EnableLagMonitor(false);
            Log(LogLevel.INFO, "Connection lost: " + reason);
            queue.Enqueue(() =>
            {
                Reset();
                Dispatch(SFSEvent.CONNECTION_LOST, "reason", reason);
            });
        }

        private void Reset()
        {
            rooms.Clear();
            users.Clear();
            MySelf = null;
            LastJoinedRoom = null;
        }

        private void Handle(JsonObject m)
        {
            string type = (string)m["e"];
            switch (type)
            {
                case SFSEvent.LOGIN:
                    Reset();
                    SFSUser me = GetUser(m["user"]);
                    MySelf = me;
                    foreach (JsonNode r in m["rooms"].AsArray())
                    {
                        GetRoom(r);
                    }
                    Dispatch(type, "user", me, "zone", (string)m["zone"]);
                    break;
                case SFSEvent.LOGOUT:
                    Reset();
                    Dispatch(type);
                    break;
                case SFSEvent.LOGIN_ERROR:
                case SFSEvent.ROOM_JOIN_ERROR:
                case SFSEvent.ROOM_CREATION_ERROR:
                    Dispatch(type, "errorMessage", (string)m["errorMessage"]);
                    break;
                case SFSEvent.ROOM_ADD:
                    Dispatch(type, "room", GetRoom(m["room"]));
                    break;
                // Removing a room dispatches no event in this stub, whereas SFS2X fires
                // SFSEvent.ROOM_REMOVE for it.
                case "roomRemove":
                    rooms.RemoveAll(r => r.Id == (int)m["room"]);
                    break;
                case SFSEvent.ROOM_JOIN:
                    Room joined = GetRoom(m["room"]);
                    joined.users.Clear();
                    foreach (JsonNode u in m["room"]["users"].AsArray())
                    {
                        joined.users.Add(GetUser(u));
                    }
                    LastJoinedRoom = joined;
                    Dispatch(type, "room", joined);
                    break;
                case SFSEvent.USER_ENTER_ROOM:
                    Room entered = rooms.Find(r => r.Id == (int)m["room"]);
                    SFSUser newcomer = GetUser(m["user"]);
                    if (entered != null && !entered.users.Contains(newcomer))
                    {
                        entered.users.Add(newcomer);
                        Dispatch(type, "user", newcomer, "room", entered);
                    }
                    break;
                case SFSEvent.USER_EXIT_ROOM:
                    Room left = rooms.Find(r => r.Id == (int)m["room"]);
                    if (left == null || !users.TryGetValue((int)m["user"], out SFSUser leaver))
                    {
                        break;
                    }
                    if (leaver == MySelf)
                    {
                        left.users.Clear();
                        if (LastJoinedRoom == left)
                        {
                            LastJoinedRoom = rooms.FindLast(r => r.users.Contains(leaver));
                        }
                        Dispatch(type, "user", leaver, "room", left);
                    }
                    else if (left.users.Remove(leaver))
                    {
                        Dispatch(type, "user", leaver, "room", left);
                    }
                    break;
                case SFSEvent.USER_VARIABLES_UPDATE:
                    SFSUser changed = GetUser(m["user"]);
                    Dispatch(type, "user", changed, "changedVars", m["user"]["vars"].AsObject().Select(kv => kv.Key).ToList());
                    break;
                case SFSEvent.PRIVATE_MESSAGE:
                    Dispatch(type, "sender", GetUser(m["sender"]), "message", (string)m["message"], "data", Wire.DecodeObject(m["data"]));
                    break;
            }
        }

        // One User object per user id: variables sent with a user are merged into it.
        private SFSUser GetUser(JsonNode u)
        {
            int id = (int)u["id"];
            if (!users.TryGetValue(id, out SFSUser user))
            {
                users[id] = user = new SFSUser(id, (string)u["name"]);
            }
            foreach (KeyValuePair<string, JsonNode> kv in u["vars"].AsObject())
            {
                user.vars[kv.Key] = new SFSUserVariable(kv.Key, Wire.Decode(kv.Value));
            }
            return user;
        }

        private Room GetRoom(JsonNode r)
        {
            int id = (int)r["id"];
            Room room = rooms.Find(x => x.Id == id);
            if (room == null)
            {
                rooms.Add(room = new Room(id, (string)r["name"]));
            }
            foreach (KeyValuePair<string, JsonNode> kv in r["vars"].AsObject())
            {
                room.vars[kv.Key] = new SFSRoomVariable(kv.Key, Wire.Decode(kv.Value));
            }
            return room;
        }

        private void Dispatch(string type, params object[] args)
        {
            Dictionary<string, object> p = new Dictionary<string, object>();
            for (int i = 0; i < args.Length; i += 2)
            {
                p[(string)args[i]] = args[i + 1];
            }
            if (listeners.TryGetValue(type, out List<EventListenerDelegate> list))
            {
                SFSEvent evt = new SFSEvent(type, p);
                foreach (EventListenerDelegate listener in list.ToArray())
                {
                    listener(evt);
                }
            }
        }

        private void Log(LogLevel level, string message)
        {
            queue.Enqueue(() =>
            {
                BaseEvent evt = new BaseEvent(level.ToString(), new Dictionary<string, object> { ["message"] = message });
                foreach (KeyValuePair<LogLevel, EventListenerDelegate> l in logListeners.ToArray())
                {
                    if (level >= l.Key)
                    {
                        l.Value(evt);
                    }
                }
            });
        }
    }
}
