// Stands in for the SmartFoxServer 2X client API: events (Sfs2X.Core).
using System.Collections.Generic;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        /// <summary>
        /// The type argument is dropped, so events in this stub carry no Type property, unlike
        /// SFS2X's BaseEvent, which exposes it.
        /// </summary>
        public BaseEvent(string type, IDictionary<string, object> args)
        {
            Params = args;
        }

        public IDictionary<string, object> Params { get; }
    }

    public class SFSEvent : BaseEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string LOGOUT = "logout";
        public const string ROOM_ADD = "roomAdd";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string ROOM_CREATION_ERROR = "roomCreationError";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string PRIVATE_MESSAGE = "privateMessage";
        public const string PING_PONG = "pingPong";

        public SFSEvent(string type, IDictionary<string, object> args) : base(type, args)
        {
        }
    }
}
