/*
 * Removes a member from the current session's friends. Execute starts Coexecute, which posts
 * unassign-friends with friendMid, waits for the reply, and reports the server's success flag and
 * any error to onComplete. The session ID comes from SDK_Manager.Instance, so a login must have
 * completed first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class UnassignFriends : MonoBehaviour
    {
        public void Execute(string friendMid, System.Action<bool, string> onComplete)
        {
            StartCoroutine(Coexecute(friendMid, onComplete));
        }

        IEnumerator Coexecute(string friendMid, System.Action<bool, string> onComplete)
        {
            bool success = false;
            string error = string.Empty;

            string data =
                "fginit2=unassign-friends" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "&friendMid=" + friendMid +
                "";

            SDK_Manager.Debug("unassign-friends: " + data);

            WWW req = Game.Post(data);
            // Execution resumes only after the WWW request has finished.
            yield return req;

            SDK_Manager.Debug("unassign-friends result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // success is read from the reply's success key only when no error came back. A
                // connection error or server error leaves it false.
                if (string.IsNullOrEmpty(error)) 
                {
                    success = Game.GetValue(jData, "success", false);
                }
            }
            
            if (onComplete != null)
            {
                onComplete(success, error);
            }
        }
    }
}
