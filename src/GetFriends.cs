/*
 * Fetches one page of the session's friends list. Execute starts GetFriendsRoutine on this
 * component, which posts a get-friends form string carrying the session ID, page and limit, waits
 * for the reply and passes the parsed friends to onComplete. The request relies on
 * SDK_Manager.Instance.sessionID already holding a session.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class GetFriends : MonoBehaviour
    {
        public void Execute(int pageIndex, int limit, System.Action<bool, string, Friend[], int> onComplete)
        {
            StartCoroutine(GetFriendsRoutine(pageIndex, limit, onComplete));
        }

        IEnumerator GetFriendsRoutine(int pageIndex, int limit, System.Action<bool, string, Friend[], int> onComplete)
        {
            bool success = false;
            string error = string.Empty;
            Friend[] friends = null;
            int next_friends = 0;
            // Kept as text, and passed in the callback's second slot where the other calls pass
            // the error, so callers receive the server's total_friends string, or "0" when the
            // call fails.
            string total_friends = "0";

            string data =
                "fginit2=get-friends" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "&page=" + pageIndex +
                "&limit=" + limit +
                "";

            SDK_Manager.Debug("get-friends: " + data);

            WWW req = Game.Post(data);
            // Unity resumes this coroutine only after the WWW request has finished, so req.text
            // and req.error are complete below.
            yield return req;

            SDK_Manager.Debug("get-friends result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // An empty error is the only success signal. After a connection error or a server
                // error, onComplete still runs, with success false, friends null and next_friends
                // 0.
                if (string.IsNullOrEmpty(error)) 
                {
                    success = true;
                    next_friends = Game.GetValue(jData, "next_friends", 0);
                    total_friends = Game.GetValue(jData, "total_friends", "0");
                    friends = JsonMapper.ToObject<Friend[]>(jData["friends"].ToJson());
                }
            }
            
            if (onComplete != null)
            {
                onComplete(success, total_friends, friends, next_friends);
            }
        }
    }
}
