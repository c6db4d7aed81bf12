/*
 * Fetches the player's incoming friend requests with get-friend-requests and returns a flag, the
 * request list and an error text. Execute starts GetFriendsRoutine, which waits on the POST,
 * checks the reply for an error key and maps the requests array to FriendRequest objects.
 */
using UnityEngine;
using System.Collections;
using LitJson;
 

namespace SolneVo
{
    /**************************************************
     * 
     * Request example:
     * 
     *      http://www.solnevo.com
     *      fginit2=get-friend-requests
     *      &GameID=1000
     *      &sid=session-id
     * 
     * Response example:
     *      {"requests":[{"request_id":"15","member_id":"11","username":"player1"}]}
     *                 
     *                 
     ************************************************/
    public class GetFriendRequests : MonoBehaviour {

        public void Execute(System.Action<bool, FriendRequest[], string> onComplete) {
            StartCoroutine(GetFriendsRoutine(onComplete));
        }

        IEnumerator GetFriendsRoutine(System.Action<bool, FriendRequest[], string> onComplete) {
            bool result = false;
            string error = string.Empty;
            // requests stays null when the call fails, so callers must check the flag or the error
            // before using it.
            FriendRequest[] requests = null;

            string data = "fginit2=get-friend-requests&GameID=" + Game.GameID + "&sid=" +  SDK_Manager.Instance.sessionID;
            SDK_Manager.Debug("get-friend-requests: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("get-friend-requests result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // The flag is set before the list is mapped and depends only on the reply
                    // having no error.
                    result = true;
                    // The list is re-serialized with ToJson and mapped by LitJson; {"requests":[]}
                    // gives an empty array with the flag set to true.
                    requests = JsonMapper.ToObject<FriendRequest[]>(jData["requests"].ToJson());
                }
            }
            if (onComplete != null) {
                onComplete(result, requests, error);
            }
        }
    }
}
