/*
 * Retrieves the friend requests that the current session has sent. Execute starts the routine,
 * which posts get-sent-friend-requests with only GameID and sid, waits for the reply, and
 * deserializes the requests array into FriendRequest records for onComplete. A session must
 * already exist, because the body carries SDK_Manager.Instance.sessionID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class GetSentFriendRequests : MonoBehaviour
    {
        public void Execute(System.Action<bool, FriendRequest[], string> onComplete)
        {
            StartCoroutine(GetFriendsRoutine(onComplete));
        }

        IEnumerator GetFriendsRoutine(System.Action<bool, FriendRequest[], string> onComplete)
        {
            bool result = false;
            string error = string.Empty;
            FriendRequest[] requests = null;

            string data =
                "fginit2=get-sent-friend-requests" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "";

            SDK_Manager.Debug("get-sent-friend-requests: " + data);

            WWW req = Game.Post(data);
            // The coroutine resumes here only after the response has fully arrived.
            yield return req;

            SDK_Manager.Debug("get-sent-friend-requests result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // Success is declared purely by the absence of an error. There is no success key,
                // so any error-free reply sets result true.
                if (string.IsNullOrEmpty(error)) 
                {
                    result = true;
                    requests = JsonMapper.ToObject<FriendRequest[]>(jData["requests"].ToJson());
                }
            }
            
            // On failure requests stays null, so callers should test result before using the
            // array.
            if (onComplete != null)
            {
                onComplete(result, requests, error);
            }
        }
    }
}
