/*
 * Fetches one page of the player's smart-match entries that have no opponent yet and passes them,
 * a next flag and an error text to a callback. Execute starts a coroutine that posts the request
 * through Game.Post and maps the reply's matches array onto PendingSmartChallenge records.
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
     *      fginit2=challenge-tournament-history-of-unmatched
     *      &GameID=1000
     *      &sid=session-id
     *      &page=1
     *      
     *      
     * Response example:
     *      {"matches":[{"id":"5","prize":"0","score":"120","date":"1372881610"}],"next":false}
     *                
     *      
     *------------------------------------------------------------*/

    public class ChallengeTournamentHistoryOfUnmatched : MonoBehaviour {

        public void Execute(int page, System.Action<PendingSmartChallenge[], bool, string> onComplete) {
            StartCoroutine(Coexecute(page, onComplete));
        }

        IEnumerator Coexecute(int page, System.Action<PendingSmartChallenge[], bool, string> onComplete) {
            // The callback gets an empty array rather than null on any failure.
            PendingSmartChallenge[] matches = new PendingSmartChallenge[0];
            bool next = false;
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-history-of-unmatched&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&page=" + page;
            SDK_Manager.Debug("challenge-tournament-history-of-unmatched: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-history-of-unmatched result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // LitJson fills each record by field name; id, prize, score and date are all
                    // strings there, matching the quoted values in the reply.
                    matches = JsonMapper.ToObject<PendingSmartChallenge[]>(jData["matches"].ToJson());
                    next = Game.GetValue(jData, "next", false);
                }
            }
            if (onComplete != null) {
                onComplete(matches, next, error);
            }
        }
    }
}
