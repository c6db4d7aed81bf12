/*
 * Asks the server whether a given AI player is currently occupied. Execute starts Coexecute, which
 * sends the player's member_id with the session ID and reports both the server's success flag and
 * the occupied flag through onComplete. The same Friend object that was passed in is handed back
 * to the callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class IsAiPlayerOccupied : MonoBehaviour
    {
        public void Execute(Friend aiplayer, System.Action<bool, bool, Friend, string> onComplete)
        {
            StartCoroutine(Coexecute(aiplayer, onComplete));
        }

        IEnumerator Coexecute(Friend aiplayer, System.Action<bool, bool, Friend, string> onComplete)
        {
            bool success = false;
            bool occupied = false;
            string error = string.Empty;

            string data =
                "fginit2=is-ai-player-occupied" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "&aiplayer=" + aiplayer.member_id +
                "";

            SDK_Manager.Debug("is-ai-player-occupied: " + data);

            WWW req = Game.Post(data);
            yield return req;

            SDK_Manager.Debug("is-ai-player-occupied result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // Both flags default to false. Because of that, "not occupied" cannot be told
                // apart from a failed call without also checking success and error.
                if (string.IsNullOrEmpty(error)) 
                {
                    success = Game.GetValue(jData, "success", false);
                    occupied = Game.GetValue(jData, "occupied", false);
                }
            }
            
            if (onComplete != null)
            {
                // Returning aiplayer lets a caller tell which player a reply belongs to when
                // several checks are in flight at once.
                onComplete(success, occupied, aiplayer, error);
            }
        }
    }
}
