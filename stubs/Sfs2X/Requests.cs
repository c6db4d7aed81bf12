// Stands in for the SmartFoxServer 2X client API: requests (Sfs2X.Requests), each one protocol command.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    public abstract class BaseRequest : IRequest
    {
        private readonly JsonObject message;

        internal BaseRequest(JsonObject message)
        {
            this.message = message;
        }

        internal virtual JsonObject ToJson(SmartFox sfs) => message;
    }

    public class LoginRequest : BaseRequest
    {
        /// <summary>
        /// The password is dropped and never sent in this stub, while SFS2X's LoginRequest passes
        /// it on to the server.
        /// </summary>
        public LoginRequest(string userName, string password, string zoneName)
            : base(new JsonObject { ["c"] = "login", ["user"] = userName, ["zone"] = zoneName })
        {
        }
    }

    public class LogoutRequest : BaseRequest
    {
        public LogoutRequest() : base(new JsonObject { ["c"] = "logout" })
        {
        }
    }

    public class JoinRoomRequest : BaseRequest
    {
        private readonly string name;
        private readonly int? roomIdToLeave;

        public JoinRoomRequest(string name) : this(name, null, null)
        {
        }

        /// <summary>
        /// The password is ignored here, while SFS2X sends it so that password-protected rooms can
        /// be joined.
        /// </summary>
        public JoinRoomRequest(string name, string password, int? roomIdToLeave) : base(null)
        {
            this.name = name;
            this.roomIdToLeave = roomIdToLeave;
        }

        // As in SFS2X: a null roomIdToLeave leaves the last joined room, a negative one none.
        internal override JsonObject ToJson(SmartFox sfs)
        {
            int? leave = roomIdToLeave ?? sfs.LastJoinedRoom?.Id;
            return new JsonObject { ["c"] = "join", ["room"] = name, ["leave"] = leave >= 0 ? leave : null };
        }
    }

    public class LeaveRoomRequest : BaseRequest
    {
        public LeaveRoomRequest(Room room) : base(new JsonObject { ["c"] = "leave", ["room"] = room.Id })
        {
        }
    }

    public class RoomSettings
    {
        public RoomSettings(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public int MaxUsers { get; set; } = 10;
        public List<RoomVariable> Variables { get; set; } = new List<RoomVariable>();
    }

    public class CreateRoomRequest : BaseRequest
    {
        public CreateRoomRequest(RoomSettings settings, bool autoJoin, Room roomToLeave) : base(new JsonObject
        {
            ["c"] = "create",
            ["name"] = settings.Name,
            ["max"] = settings.MaxUsers,
            ["vars"] = Wire.EncodeVariables(settings.Variables),
            ["autoJoin"] = autoJoin,
            ["leave"] = roomToLeave?.Id
        })
        {
        }
    }

    public class SetUserVariablesRequest : BaseRequest
    {
        public SetUserVariablesRequest(List<UserVariable> userVariables)
            : base(new JsonObject { ["c"] = "setVars", ["vars"] = Wire.EncodeVariables(userVariables) })
        {
        }
    }

    public class PrivateMessageRequest : BaseRequest
    {
        public PrivateMessageRequest(string message, int recipientId) : this(message, recipientId, null)
        {
        }

        public PrivateMessageRequest(string message, int recipientId, ISFSObject parameters)
            : base(new JsonObject { ["c"] = "pm", ["to"] = recipientId, ["msg"] = message, ["data"] = Wire.EncodeObject(parameters) })
        {
        }
    }
}
