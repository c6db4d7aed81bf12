/*
 * Posts a challenge-tournament-refund command for one tournament ID to the game server and reports
 * back through a callback. Execute starts the coroutine on this component. The coroutine builds
 * the form string, waits for the WWW request, then reduces the reply to a success flag and an
 * error text.
 */
using UnityEngine;
using LitJson;
using System.Collections;

namespace SolneVo
{
    /*************************************************************
     * Refund www: ChallengeTournamentRefund
     * 
     * Request example:
     *      
     *      fginit2=challenge-tournament-refund
     *      GameID=1000
     *      &sid=session-id
     *      &tournamentID=48
     *      
     *      
     * Response example:
     *      {"success":true}
     *                
     *      
     *------------------------------------------------------------*/
  
    public class ChallengeTournamentRefund : MonoBehaviour {

        public void Execute(string tournamentID, System.Action<bool, string> onComplete) {
            // The coroutine runs on this MonoBehaviour, so deactivating or destroying its
            // GameObject stops it before the callback fires.
            StartCoroutine(Coexecute(tournamentID, onComplete));
        }

        IEnumerator Coexecute(string tournamentID, System.Action<bool, string> onComplete) {
            bool success = false;
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-refund&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&tournamentID=" + tournamentID;
            SDK_Manager.Debug("challenge-tournament-refund: " +data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-refund result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
                // On a transport failure the unsent form string is handed to
                // SDK_Manager.MissedApiCall, in addition to being reported as "Connection error".
                SDK_Manager.MissedApiCall(data);
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // success is read only when the reply has no non-empty error; a missing or
                    // non-boolean success value leaves it false.
                    success = Game.GetValue(jData, "success", false);
                }
            }
            if (onComplete != null) {
                onComplete(success, error);
            }
        }
    }

}
