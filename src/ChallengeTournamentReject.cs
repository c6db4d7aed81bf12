/*
 * Posts a challenge-tournament-request-reject command for a request ID and reports the outcome.
 * Execute launches Coexecute, which waits for the POST built by Game.Post and then derives a
 * success flag and an error message from the JSON reply.
 */
using UnityEngine;
using System.Collections;
using LitJson;
 

namespace SolneVo
{
    /*************************************************************
     * Resuest: http://www.solnevo.com  
     * 
     * 
     * 
     * Request example:
     * 
     *        fginit2=challenge-tournament-request-reject
     *      &GameID=1000
     *      &sid=session-id
     *      &requestID=1
     * 
     * 
     * Response example:
     * 
     *      
     *            {"success":true}
     *              
     *            
     *---------------------------------------------------*/

   
    public class ChallengeTournamentReject : MonoBehaviour {

        /// <summary>
        /// The callback takes the error text first and the success flag second, which is the
        /// reverse of the refund and request calls.
        /// </summary>
        public void Execute(string requestID, System.Action<string, bool> onComplete) {
            StartCoroutine(Coexecute(requestID, onComplete));
        }

        IEnumerator Coexecute(string requestID, System.Action<string, bool> onComplete) {
            bool success = false;
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-request-reject&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&requestID=" + requestID;
            SDK_Manager.Debug("challenge-tournament-request-reject: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-request-reject result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                // A transport failure yields "Connection error" with success false, and the body
                // is not parsed.
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                // GetValue returns the empty default when error is absent or an empty string, so
                // {"success":true} gives error "" and goes on to read success.
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // Only a real JSON boolean counts; a quoted "true" leaves success false.
                    success = Game.GetValue(jData, "success", false);
                }
            }
            if (onComplete != null) {
                onComplete(error, success);
            }
        }
    }

}
