/*
 * Sends a challenge-tournament-request that invites a friend, carrying a prize value, a random
 * seed and a free-play flag, and reports success through a callback. Execute starts Coexecute,
 * which builds the form fields, waits on the POST and parses the JSON reply into a success flag
 * and an error text.
 */
using UnityEngine;
using System.Collections;
using LitJson;
 

namespace SolneVo
{
    /*************************************************************
      * Request: http://www.solnevo.com
      * 
      * 
      * 
      * Request example:
      * 
      * fginit2=challenge-tournament-request  
      *      &GameID=1000
      *      &seed=not-null-random-number
      *      &prizeValue=0
      *      &friendMid=9
      *      &sid=session-id
      *      
      *      
      * Response example:
      * 
      *      
      *          {"success":true}
      *           
      *          
      *            
      *             
      *       --------------------------------------------------------------*/

    
    public class ChallengeTournamentRequest : MonoBehaviour {

        public void Execute(int prizeValue, string friendMid, System.Action<bool, string> onComplete) {
            StartCoroutine(Coexecute(prizeValue, friendMid, onComplete));
        }

        IEnumerator Coexecute(int prizeValue, string friendMid, System.Action<bool, string> onComplete) {
            bool success = false;
            string error = string.Empty;

            // The seed is the current value of UnityEngine.Random.seed at call time, sent
            // alongside the prize value and the friend ID.
            string data = "fginit2=challenge-tournament-request&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&prizeValue=" + prizeValue + "&friendMid=" + friendMid + "&seed=" + UnityEngine.Random.seed;
            // freePlay follows prizeValue: 0 sends freePlay=1, and any other value, including a
            // negative one, sends freePlay=0. For example, prizeValue 500 gives
            // "&prizeValue=500...&freePlay=0".
            if (prizeValue == 0) data += "&freePlay=1";
            else data += "&freePlay=0";
            SDK_Manager.Debug("challenge-tournament-request: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-request result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                // On a transport error the reply is not parsed and the callback gets false with
                // "Connection error".
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // A missing or non-boolean success key leaves success false even when the
                    // reply has no error.
                    success = Game.GetValue(jData, "success", false);
                }
            }
            if (onComplete != null) {
                onComplete(success, error);
            }
        }
    }


}
