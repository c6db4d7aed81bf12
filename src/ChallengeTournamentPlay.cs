/*
 * Submits the player's score for a challenge tournament, with a prize value, reward points and a
 * challenge request ID, and passes success and an error text to a callback. Execute starts a
 * coroutine that posts the form string through Game.Post. Success is read from the JSON reply only
 * when the reply carries no error.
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
     *      fginit2=challenge-tournament-play
     *      &GameID=1000
     *      &sid=session-id
     *      &score=120
     *      &prizeValue=0
     *      &rewardPoints=1
     *      &requestID=1
     *      
     *      
     * Response example:
     *      {"success":true}
     *                
     *      
     *------------------------------------------------------------*/

    public class ChallengeTournamentPlay : MonoBehaviour {

        public void Execute(int score, int prizeValue, int rewardPoints, string challengeRequestID, System.Action<bool, string> onComplete) {
            StartCoroutine(Coexecute(score, prizeValue, rewardPoints, challengeRequestID, onComplete));
        }

        IEnumerator Coexecute(int score, int prizeValue, int rewardPoints, string challengeRequestID, System.Action<bool, string> onComplete) {
            bool success = false;
            string error = string.Empty;

            // The challengeRequestID argument is sent as given, under the requestID key.
            string data = "fginit2=challenge-tournament-play&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&score=" + score + "&prizeValue=" + prizeValue + "&rewardPoints=" + rewardPoints + "&requestID=" + challengeRequestID;
            SDK_Manager.Debug("challenge-tournament-play: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-play result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
                // A connection failure also hands the exact form string to MissedApiCall; a server
                // error does not.
                SDK_Manager.MissedApiCall(data);
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    success = Game.GetValue(jData, "success", false);
                }
            }
            if (onComplete != null) {
                onComplete(success, error);
            }
        }
    }
}
