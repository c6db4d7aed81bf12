/*
 * Creates a challenge tournament against chosen competitors at a prize value, and hands success,
 * the new tournament ID and an error text to a callback. Execute starts a coroutine that appends
 * one indexed competitors entry per ID to the form string. The coroutine then posts it through
 * Game.Post and reads the JSON reply.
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
     *      fginit2=challenge-tournament-initialize-competitors
     *      &GameID=1000
     *      &sid=session-id
     *      &prizeValue=0
     *      &competitors[0]=12
     *      
     *      
     * Response example:
     *      {"success":true,"tournamentID":"17"}
     *                
     *      
     *------------------------------------------------------------*/

    public class ChallengeTournamentInitializeCompetitors : MonoBehaviour {

        public void Execute(int prizeValue, int[] competitorIDs, System.Action<bool, string, string> onComplete) {
            StartCoroutine(Coexecute(prizeValue, competitorIDs, onComplete));
        }

        IEnumerator Coexecute(int prizeValue, int[] competitorIDs, System.Action<bool, string, string> onComplete) {
            bool success = false;
            string tournamentID = string.Empty;
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-initialize-competitors&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&prizeValue=" + prizeValue;
            // The IDs {12, 34} give &competitors[0]=12&competitors[1]=34; an empty array sends no
            // entries, and a null array throws at Length before anything is posted.
            for (int i = 0; i < competitorIDs.Length; i++) {
                data += "&competitors[" + i + "]=" + competitorIDs[i];
            }
            SDK_Manager.Debug("challenge-tournament-initialize-competitors: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-initialize-competitors result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    success = Game.GetValue(jData, "success", false);
                    // The tournament ID stays a string, and it stays empty on any failure.
                    tournamentID = Game.GetValue(jData, "tournamentID", string.Empty);
                }
            }
            if (onComplete != null) {
                onComplete(success, tournamentID, error);
            }
        }
    }
}
