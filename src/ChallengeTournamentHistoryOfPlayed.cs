/*
 * Fetches one page of the player's played challenge-tournament matches and passes them, a next
 * flag and an error text to a callback. Execute starts a coroutine that posts the page request
 * through Game.Post and maps the reply's history array onto History objects.
 */
using UnityEngine;
using System.Collections;
using LitJson;

namespace SolneVo
{
    /*************************************************************
     * Request: http://www.solnevo.com
     * 
     * Request example:
     *      
     *      fginit2=challenge-tournament-history-of-played
     *      &GameID=1000
     *      &sid=session-id
     *      &page=1
     *      
     *      
     * Response example:
     *      {"history":[{"won":1,"prize":"0","completeDate":"1372881610",
     *          "competitor":{"mid":"10","name":"Player Two","avatar_image":"uploads/avatars/10.png",
     *          "isFriend":"0","friendRequestSent":0}}],"next":false}
     *                
     *      
     *------------------------------------------------------------*/

    public class ChallengeTournamentHistoryOfPlayed : MonoBehaviour {

        public void Execute(int page, System.Action<History[], bool, string> onComplete) {
            StartCoroutine(Coexecute(page, onComplete));
        }

        IEnumerator Coexecute(int page, System.Action<History[], bool, string> onComplete) {
            // The callback receives an empty array, not null, when the connection or the server
            // fails.
            History[] history = new History[0];
            bool next = false;
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-history-of-played&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&page=" + page;
            SDK_Manager.Debug("challenge-tournament-history-of-played: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-history-of-played result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                // Unlike the finalize and play requests, a failed connection here is not passed to
                // MissedApiCall.
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // The array is turned back into JSON and mapped by LitJson, which matches
                    // History's field names to the reply's keys.
                    history = JsonMapper.ToObject<History[]>(jData["history"].ToJson());
                    next = Game.GetValue(jData, "next", false);
                }
            }
            if (onComplete != null) {
                onComplete(history, next, error);
            }
        }
    }
}
