/*
 * Posts a decline-friend-request command for one friend ID and reports whether the server returned
 * no error. Execute starts Coexecute, which waits on the POST and checks the JSON reply for an
 * error key.
 */
using UnityEngine;
using System.Collections;
using LitJson;
 
/***************************************
 * Friend Request
 * 
 * Request example:
 * 
 * http://www.solnevo.com
 * 
 *      fginit2=decline-friend-request
 *      &GameID=1000
 *      &sid=session-id
 *      &friendID=18
 * 
 * Response example:
 * 
 *
 *           {"success":true}
 *                
 *                
 ***********************************************/


namespace SolneVo
{
    public class DeclineFriendRequest : MonoBehaviour {

        public void Execute(string friendID, System.Action<bool, string> onComplete) {
            StartCoroutine(Coexecute(friendID, onComplete));
        }

        IEnumerator Coexecute(string friendID, System.Action<bool, string> onComplete) {
            // result stays false after a connection error or a server error.
            bool result = false;
            string error = string.Empty;

            string data = "fginit2=decline-friend-request&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&friendID=" + friendID;
            SDK_Manager.Debug("decline-friend-request: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("decline-friend-request result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // Success means only that the reply has no non-empty error. The success field
                    // is not read, so {"success":false} still gives true.
                    result = true;
                }
            }
            if (onComplete != null) {
                // The callback argument order is result first, then the error text, which is empty
                // on success.
                onComplete(result, error);
            }
        }
    }
}
