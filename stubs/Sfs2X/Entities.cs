// Stands in for the SmartFoxServer 2X client API: users, rooms and their managers (Sfs2X.Entities).
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public interface User
    {
        int Id { get; }
        string Name { get; }
        UserVariable GetVariable(string name);
        bool ContainsVariable(string name);
    }

    public class SFSUser : User
    {
        internal readonly Dictionary<string, UserVariable> vars = new Dictionary<string, UserVariable>();

        internal SFSUser(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
        public UserVariable GetVariable(string name) => vars.TryGetValue(name, out UserVariable v) ? v : null;
        public bool ContainsVariable(string name) => vars.ContainsKey(name);
    }

    public class Room
    {
        internal readonly List<User> users = new List<User>();
        internal readonly Dictionary<string, RoomVariable> vars = new Dictionary<string, RoomVariable>();

        internal Room(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
        public int UserCount => users.Count;
        public List<User> UserList => new List<User>(users);
        public RoomVariable GetVariable(string name) => vars.TryGetValue(name, out RoomVariable v) ? v : null;
        public bool ContainsVariable(string name) => vars.ContainsKey(name);
    }
}

namespace Sfs2X.Entities.Managers
{
    public class SFSRoomManager
    {
        private readonly SmartFox sfs;

        internal SFSRoomManager(SmartFox sfs)
        {
            this.sfs = sfs;
        }

        public Room GetRoomByName(string name) => sfs.GetRoomByName(name);
        public bool ContainsRoom(string name) => sfs.GetRoomByName(name) != null;
    }

    public class SFSUserManager
    {
        private readonly SmartFox sfs;

        internal SFSUserManager(SmartFox sfs)
        {
            this.sfs = sfs;
        }

        // Rooms the client is not in keep no user list, so this covers exactly the users of joined rooms.
        public User GetUserByName(string name)
        {
            if (sfs.MySelf != null && sfs.MySelf.Name == name)
            {
                return sfs.MySelf;
            }
            foreach (Room room in sfs.rooms)
            {
                User user = room.users.Find(u => u.Name == name);
                if (user != null)
                {
                    return user;
                }
            }
            return null;
        }

        public bool ContainsUserName(string name) => GetUserByName(name) != null;
    }
}
