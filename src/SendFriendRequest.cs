/*
 * Sends a friend request from the current session to another member. Execute starts Coexecute,
 * which posts send-friend-request with friendID, waits for the reply, and reports the server's
 * result flag and any error to onComplete. A session must already exist, because sid comes from
 * SDK_Manager.Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class SendFriendRequest : MonoBehaviour
    {
        public void Execute(string friendID, System.Action<bool, string> onComplete)
        {
            StartCoroutine(Coexecute(friendID, onComplete));
        }

        IEnumerator Coexecute(string friendID, System.Action<bool, string> onComplete)
        {
            bool result = false;
            string error = string.Empty;

            string data =
                "fginit2=send-friend-request" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "&friendID=" + friendID +
                "";

            SDK_Manager.Debug("send-friend-request: " + data);

            WWW req = Game.Post(data);
            // The coroutine pauses until the response has fully arrived.
            yield return req;

            SDK_Manager.Debug("send-friend-request result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // result comes only from the reply's result key and defaults to false, so an
                // error-free reply without that key still reports false.
                if (string.IsNullOrEmpty(error)) 
                {
                    result = Game.GetValue(jData, "result", false);
                }
            }
            
            if (onComplete != null)
            {
                onComplete(result, error);
            }
        }
    }
}
