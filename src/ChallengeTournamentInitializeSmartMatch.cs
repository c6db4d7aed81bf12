/*
 * Asks the server for a smart-match tournament at a prize value, and hands the error text, the
 * tournament ID, a seed and a list of device records to a callback. Execute starts a coroutine
 * that posts the request through Game.Post. It then reads the ID and the seed as strings and maps
 * the active array onto HWID_Object records.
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
     *      fginit2=challenge-tournament-initialize-smart-match
     *      &GameID=1000
     *      &sid=session-id
     *      &prizeValue=0
     *      
     *      
     * Response example:
     *      {"tournamentID":"18","seed":"4711","active":[{"hwid":"device-hwid","counter":"1"}]}
     *      
     *      active: the devices of the player who created the matched tournament
     *      (empty for a new tournament)
     *                
     *      
     *------------------------------------------------------------*/

    public class ChallengeTournamentInitializeSmartMatch : MonoBehaviour {

        public void Execute(int prizeValue, System.Action<string, string, string, HWID_Object[]> onComplete) {
            StartCoroutine(Coexecute(prizeValue, onComplete));
        }

        IEnumerator Coexecute(int prizeValue, System.Action<string, string, string, HWID_Object[]> onComplete) {
            string tournamentID = string.Empty;
            // The seed stays the string "0" unless a reply without an error supplies one.
            string seed = "0";
            HWID_Object[] active = new HWID_Object[0];
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-initialize-smart-match&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&prizeValue=" + prizeValue;
            SDK_Manager.Debug("challenge-tournament-initialize-smart-match: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-initialize-smart-match result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    tournamentID = Game.GetValue(jData, "tournamentID", string.Empty);
                    seed = Game.GetValue(jData, "seed", "0");
                    active = JsonMapper.ToObject<HWID_Object[]>(jData["active"].ToJson());
                }
            }
            if (onComplete != null) {
                // The error comes first here, unlike the other tournament requests, which pass it
                // last.
                onComplete(error, tournamentID, seed, active);
            }
        }
    }
}
