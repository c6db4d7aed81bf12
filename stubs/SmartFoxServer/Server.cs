// A plain stand-in for a SmartFoxServer 2X server (a game's server, not rebuilt): one zone, rooms and users in memory, one JSON object per line over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace SmartFoxServer
{
    public sealed class Server : IDisposable
    {
        private const string Lobby = "The Lobby";
        private readonly object gate = new object();
        private readonly TcpListener listener;
        private readonly List<Session> sessions = new List<Session>();
        private readonly List<Room> rooms = new List<Room>();
        private int nextUserId = 1;
        private int nextRoomId = 1;

        public Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            rooms.Add(new Room(nextRoomId++, Lobby, 0, new JsonObject()));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (gate)
            {
                foreach (Session s in sessions)
                {
                    s.Client.Close();
                }
            }
        }

        public void Dispose() => Stop();

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Session s = new Session(listener.AcceptTcpClient());
                    lock (gate)
                    {
                        sessions.Add(s);
                    }
                    new Thread(() => Serve(s)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private void Serve(Session s)
        {
            try
            {
                StreamReader reader = new StreamReader(s.Client.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonObject msg = JsonNode.Parse(line).AsObject();
                    lock (gate)
                    {
                        Handle(s, msg);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                {
                    Console.Error.WriteLine("SmartFoxServer: dropping a client: " + e);
                }
            }
            lock (gate)
            {
                // A closed socket is the user leaving.
                bool loggedIn = s.Name != null;
                s.Name = null;
                if (loggedIn)
                {
                    LeaveAll(s, false);
                }
                sessions.Remove(s);
            }
            s.Client.Close();
        }

        private void Handle(Session s, JsonObject m)
        {
            string command = (string)m["c"];
            if (command == "ping")
            {
                s.Send(new JsonObject { ["e"] = "pong" });
            }
            else if (command == "login")
            {
                Login(s, (string)m["user"], (string)m["zone"]);
            }
            else if (s.Name == null)
            {
                return;
            }
            else if (command == "logout")
            {
                LeaveAll(s, true);
                s.Name = null;
                s.Send(new JsonObject { ["e"] = "logout" });
            }
            else if (command == "join")
            {
                Join(s, (string)m["room"], (int?)m["leave"]);
            }
            else if (command == "leave")
            {
                Room room = FindRoom((int?)m["room"]);
                if (room != null && room.Users.Contains(s))
                {
                    Leave(s, room, true);
                }
            }
            else if (command == "create")
            {
                Create(s, m);
            }
            else if (command == "setVars")
            {
                SetVariables(s, m["vars"].AsObject());
            }
            else if (command == "pm")
            {
                PrivateMessage(s, m);
            }
        }

        private void Login(Session s, string name, string zone)
        {
            // SmartFoxServer 2X gives an empty name a server-generated guest name when the zone
            // allows guests, but this stub always refuses an empty name with a login error.
            string error = s.Name != null ? "Already logged in"
                : string.IsNullOrEmpty(name) ? "The user name is empty"
                : sessions.Any(o => o.Name == name) ? "The user name " + name + " is already logged in"
                : null;
            if (error != null)
            {
                s.Send(new JsonObject { ["e"] = "loginError", ["errorMessage"] = error });
                return;
            }
            s.Id = nextUserId++;
            s.Name = name;
            s.Vars = new JsonObject();
            JsonArray list = new JsonArray();
            foreach (Room room in rooms)
            {
                list.Add(RoomInfo(room, false));
            }
            // The zone name is only echoed back. SmartFoxServer 2X refuses a login to a zone that
            // does not exist, while this stub has a single zone and accepts any zone name,
            // including null.
            s.Send(new JsonObject { ["e"] = "login", ["user"] = s.Info(s.Vars), ["zone"] = zone, ["rooms"] = list });
        }

        private void Join(Session s, string name, int? leaveId)
        {
            Room room = rooms.Find(r => r.Name == name);
            string error = room == null ? "The room " + name + " does not exist"
                : room.Users.Contains(s) ? "Already in the room " + name
                : room.MaxUsers > 0 && room.Users.Count >= room.MaxUsers ? "The room " + name + " is full"
                : null;
            if (error != null)
            {
                s.Send(new JsonObject { ["e"] = "roomJoinError", ["errorMessage"] = error });
                return;
            }
            LeaveById(s, leaveId);
            Enter(s, room);
        }

        private void Create(Session s, JsonObject m)
        {
            string name = (string)m["name"];
            if (string.IsNullOrEmpty(name) || rooms.Any(r => r.Name == name))
            {
                s.Send(new JsonObject { ["e"] = "roomCreationError", ["errorMessage"] = "The room name " + name + " is empty or already in use" });
                return;
            }
            Room room = new Room(nextRoomId++, name, (int?)m["max"] ?? 0, m["vars"]?.DeepClone().AsObject() ?? new JsonObject());
            rooms.Add(room);
            foreach (Session o in sessions.Where(o => o.Name != null))
            {
                o.Send(new JsonObject { ["e"] = "roomAdd", ["room"] = RoomInfo(room, false) });
            }
            if ((bool?)m["autoJoin"] == true)
            {
                LeaveById(s, (int?)m["leave"]);
                Enter(s, room);
            }
        }

        private void SetVariables(Session s, JsonObject vars)
        {
            foreach (KeyValuePair<string, JsonNode> kv in vars)
            {
                // In SmartFoxServer 2X a user variable set to null is deleted. This stub keeps the
                // key with a null value, so later Info calls still send it to every client.
                s.Vars[kv.Key] = kv.Value?.DeepClone();
            }
            JsonObject msg = new JsonObject { ["e"] = "userVariablesUpdate", ["user"] = s.Info(vars) };
            foreach (Session o in rooms.Where(r => r.Users.Contains(s)).SelectMany(r => r.Users).Append(s).Distinct())
            {
                o.Send(msg);
            }
        }

        private void PrivateMessage(Session s, JsonObject m)
        {
            int? to = (int?)m["to"];
            Session target = sessions.Find(o => o.Name != null && o.Id == to);
            if (target == null)
            {
                return;
            }
            JsonObject msg = new JsonObject
            {
                ["e"] = "privateMessage",
                ["sender"] = s.Info(s.Vars),
                ["message"] = (string)m["msg"],
                ["data"] = m["data"]?.DeepClone() ?? new JsonObject()
            };
            target.Send(msg);
            if (target != s)
            {
                s.Send(msg);
            }
        }

        private void Enter(Session s, Room room)
        {
            JsonObject msg = new JsonObject { ["e"] = "userEnterRoom", ["room"] = room.Id, ["user"] = s.Info(s.Vars) };
            foreach (Session o in room.Users)
            {
                o.Send(msg);
            }
            room.Users.Add(s);
            s.Send(new JsonObject { ["e"] = "roomJoin", ["room"] = RoomInfo(room, true) });
        }

        private void LeaveById(Session s, int? roomId)
        {
            Room room = FindRoom(roomId);
            if (room != null && room.Users.Contains(s))
            {
                Leave(s, room, true);
            }
        }

        private void LeaveAll(Session s, bool tellSelf)
        {
            foreach (Room room in rooms.Where(r => r.Users.Contains(s)).ToList())
            {
                Leave(s, room, tellSelf);
            }
        }

        // The leaver is told too (when still connected), so its client can update its state; it raises no event there.
        private void Leave(Session s, Room room, bool tellSelf)
        {
            room.Users.Remove(s);
            JsonObject msg = new JsonObject { ["e"] = "userExitRoom", ["room"] = room.Id, ["user"] = s.Id };
            foreach (Session o in room.Users)
            {
                o.Send(msg);
            }
            if (tellSelf)
            {
                s.Send(msg);
            }
            if (room.Users.Count == 0 && room.Name != Lobby)
            {
                rooms.Remove(room);
                JsonObject removed = new JsonObject { ["e"] = "roomRemove", ["room"] = room.Id };
                foreach (Session o in sessions.Where(o => o.Name != null))
                {
                    o.Send(removed);
                }
            }
        }

        private Room FindRoom(int? id) => rooms.Find(r => r.Id == id);

        private JsonObject RoomInfo(Room room, bool withUsers)
        {
            JsonObject info = new JsonObject { ["id"] = room.Id, ["name"] = room.Name, ["max"] = room.MaxUsers, ["vars"] = room.Vars.DeepClone() };
            if (withUsers)
            {
                info["users"] = new JsonArray(room.Users.Select(u => (JsonNode)u.Info(u.Vars)).ToArray());
            }
            return info;
        }

        private sealed class Room
        {
            public readonly int Id;
            public readonly string Name;
            public readonly int MaxUsers;
            public readonly JsonObject Vars;
            public readonly List<Session> Users = new List<Session>();

            public Room(int id, string name, int maxUsers, JsonObject vars)
            {
                Id = id;
                Name = name;
                MaxUsers = maxUsers;
                Vars = vars;
            }
        }

        private sealed class Session
        {
            public readonly TcpClient Client;
            public int Id;
            public string Name;
            public JsonObject Vars = new JsonObject();
            private readonly StreamWriter writer;

            public Session(TcpClient client)
            {
                Client = client;
                client.NoDelay = true;
                client.SendTimeout = 5000;
                writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            }

            public JsonObject Info(JsonObject vars) => new JsonObject { ["id"] = Id, ["name"] = Name, ["vars"] = vars.DeepClone() };

            public void Send(JsonObject msg)
            {
                try
                {
                    writer.WriteLine(msg.ToJsonString());
                }
                catch (Exception)
                {
                    Client.Close();
                }
            }
        }
    }
}
