/*
 * Sends a smart-match tournament's final score and reward points to the server, and hands success,
 * the winner's member ID and an error text to a callback. Execute starts a coroutine on this
 * component, which builds the form string from Game.GameID, the SDK_Manager session ID and the
 * arguments. The coroutine then waits on the WWW from Game.Post and reads the JSON reply with
 * Game.GetValue. If a callback is given, it is called once at the end, with false and 0 when the
 * connection or the server reports an error.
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
     *      fginit2=challenge-tournament-finalize-smart-match
     *      &GameID=1000
     *      &sid=session-id
     *      &score=120
     *      &rewardPoints=1
     *      &tournamentID=18
     *      
     *      
     * Response example:
     *      {"success":true,"winner":0}
     *      
     *      winner: the winner's member ID once both scores are in,
     *      0 while waiting for the other player or for a tie
     *                
     *      
     *------------------------------------------------------------*/

    public class ChallengeTournamentFinalizeSmartMatch : MonoBehaviour {

        public void Execute(int score, int rewardPoints, string tournamentID, System.Action<bool, int, string> onComplete) {
            StartCoroutine(Coexecute(score, rewardPoints, tournamentID, onComplete));
        }

        IEnumerator Coexecute(int score, int rewardPoints, string tournamentID, System.Action<bool, int, string> onComplete) {
            bool success = false;
            int winner = 0;
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-finalize-smart-match&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&score=" + score + "&rewardPoints=" + rewardPoints + "&tournamentID=" + tournamentID;
            SDK_Manager.Debug("challenge-tournament-finalize-smart-match: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-finalize-smart-match result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
                // Only connection failures are handed to MissedApiCall, with the exact form
                // string; a server-side error is not.
                SDK_Manager.MissedApiCall(data);
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // Success and winner are read only when the reply's error value is empty.
                if (string.IsNullOrEmpty(error)) {
                    success = Game.GetValue(jData, "success", false);
                    winner = Game.GetValue(jData, "winner", 0);
                }
            }
            if (onComplete != null) {
                onComplete(success, winner, error);
            }
        }
    }
}
