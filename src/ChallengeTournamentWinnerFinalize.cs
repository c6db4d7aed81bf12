/*
 * Sends the final score, reward points and competitor results for a given tournament ID as a
 * challenge-tournament-winner-finalize command, then reports success and error through a callback.
 * Execute starts Coexecute, which builds the form, waits on the POST and parses the reply. On a
 * transport failure it also shows an alert and hands the request string to
 * SDK_Manager.MissedApiCall.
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
     *         fginit2=challenge-tournament-winner-finalize 
     *      &GameID=1000
     *      &sid=session-id
     *      &score=0
     *      &rewardPoints=0
     *      &competitors[0][id]=12
     *      &competitors[0][score]=50
     *      &competitors[0][rewardPoints]=50
     *      &tournamentID=1 
     *      
     * Response example:
             *      {"success":true}
    */


    public class ChallengeTournamentWinnerFinalize : MonoBehaviour {

        /// <summary>
        /// The three competitor arrays are read in parallel up to competitorIDs.Length, so the
        /// other two must be at least that long. An empty competitorIDs sends no competitor fields.
        /// </summary>
        public void Execute(int score, int rewardPoints, int[] competitorIDs, int[] competitorScores, int[] competitorRewardPoints, string tournamentID, System.Action<bool, string> onComplete) {
            StartCoroutine(Coexecute(score, rewardPoints, competitorIDs, competitorScores, competitorRewardPoints, tournamentID, onComplete));
        }

        IEnumerator Coexecute(int score, int rewardPoints, int[] competitorIDs, int[] competitorScores, int[] competitorRewardPoints, string tournamentID, System.Action<bool, string> onComplete) {
            bool success = false;
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-winner-finalize&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&score=" + score + "&rewardPoints=" + rewardPoints;
            // Indices follow array position: IDs {12, 15} produce competitors[0] and
            // competitors[1], for example "&competitors[1][id]=15".
            for (int i = 0; i < competitorIDs.Length; i++) {
                data += "&competitors[" + i + "][id]=" + competitorIDs[i] + "&competitors[" + i + "][score]=" + competitorScores[i] + "&competitors[" + i + "][rewardPoints]=" + competitorRewardPoints[i];
            }
            // tournamentID is appended after all competitor fields, and the form fields keep the
            // order of this string.
            data += "&tournamentID=" + tournamentID;
            SDK_Manager.Debug("challenge-tournament-winner-finalize: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-winner-finalize result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
                // The alert text starts with the transport error from req.error, followed by a
                // fixed instruction for the player.
                Alerts.GenericMessage(req.error + ":\nPlease shut down the game and check your connection then restart the game, the game then will attempt to resend your score");
                SDK_Manager.MissedApiCall(data);
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // success is read only when the reply carries no non-empty error, and only a
                    // JSON boolean sets it.
                    success = Game.GetValue(jData, "success", false);
                }
            }
            if (onComplete != null) {
                onComplete(success, error);
            }
        }
    }
}
