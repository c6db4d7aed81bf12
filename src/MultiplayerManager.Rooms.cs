/*
 * Handles SmartFoxServer room events for MultiplayerManager: it counts the rooms this member owns,
 * records the joined room, and loads the game scene once a room other than the lobby holds more
 * than one user. An owner who is alone in its new room sends the invitee a private "join" message
 * that names the room.
 */
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace SolneVo
{
	public partial class MultiplayerManager
	{
		private bool IsMyRoom(Room room)
		{
			// A room is ours when its "owner" variable equals our member ID; a room without that
			// variable never counts.
			return room.ContainsVariable("owner") && room.GetVariable("owner").GetIntValue().Equals(SDK_Manager.Instance.memberID);
		}

		private void OnRoomCreated(BaseEvent evt)
		{
			Room room = (Room)evt.Params["room"];
			SDK_Manager.Debug("Room added: " + room.Name);
			if (IsMyRoom(room))
			{
				createdRooms++;
			}
		}

		private void OnRoomJoin(BaseEvent evt)
		{
			Room room = (Room)evt.Params["room"];
			currentRoom = room.Name;
			_RoomID = room.Id.ToString();
			SDK_Manager.Debug("Joined room " + room.Name);
			// Joining the lobby still sets currentRoom and the room ID before returning.
			if (room.Name.Equals("The Lobby"))
			{
				return;
			}
			if (room.UserCount > 1)
			{
				LoadGameScene(room);
			}
			else if (IsMyRoom(room) && invitee != null)
			{
				// Tell the invitee which room to join
				ISFSObject data = new SFSObject();
				data.PutUtfString("roomName", room.Name);
				smartFox.Send(new PrivateMessageRequest("join", invitee.Id, data));
			}
		}

		private void OnUserEnterRoom(BaseEvent evt)
		{
			Room room = (Room)evt.Params["room"];
			User user = (User)evt.Params["user"];
			SDK_Manager.Debug("User " + user.Name + " entered room " + room.Name);
			if (!room.Name.Equals("The Lobby") && room.Name.Equals(currentRoom) && room.UserCount > 1)
			{
				LoadGameScene(room);
			}
		}

		private void OnUserExitRoom(BaseEvent evt)
		{
			Room room = (Room)evt.Params["room"];
			User user = (User)evt.Params["user"];
			SDK_Manager.Debug("User " + user.Name + " left room " + room.Name);
			// Our own exit only records the room's name.
			if (user == smartFox.MySelf)
			{
				leftRoom = room.Name;
			}
			else if (user == currentCompetitor && room.Name.Equals(currentRoom) && gameStarted)
			{
				// The competitor is gone: the match ends as soon as the finish check sees one user left
				StartCheckingAllPlayersFinished();
			}
		}
	}
}
