/*
 * Reports the end of a challenge-tournament game to the server: the player's prize value, reward
 * points and score, plus either a match seed or each competitor's id, score and reward points. The
 * outcome is kept on the component in result and error, and the callback receives the component
 * itself, so callers read those fields from it.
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
     *        fginit2=challenge-tournament-winner  
     *      &GameID=1000
     *      &sid=session-id
     *      &prizeValue=0
     *      &rewardPoints=0
     *      &score=0
     *      &competitors[0][id]=12
     *      &competitors[0][score]=50
     *      &competitors[0][rewardPoints]=50
     *      
     *      
     * Response example:
      *      

      *        {"success":true}
      *        
      *        /-----------------------------------------------------------*/

    public class ChallengeTournamentWinnerResult {
        /// <summary>
        /// error is filled only when the reply has an error key, and success only when it does not.
        /// </summary>
        public string error;
        public bool success;
    }

    public class ChallengeTournamentWinner : MonoBehaviour {

        public delegate void OnComplete(ChallengeTournamentWinner obj);

        /// <summary>
        /// Each call overwrites result and error; error is reset before the request is sent.
        /// </summary>
        public ChallengeTournamentWinnerResult result;
        public string error;

        /// <summary>
        /// competitorScores and competitorRewardPoints are indexed in step with competitorIDs, so
        /// each must be at least as long as competitorIDs. The arrays are read only when
        /// MultiplayerManager.GetMatchedLater is false.
        /// </summary>
        public void Execute(int prizeValue, int rewardPoints, int score, int[] competitorIDs, int[] competitorScores, int[] competitorRewardPoints, OnComplete callback) {
            StartCoroutine(CoExecute(prizeValue, rewardPoints, score, competitorIDs, competitorScores, competitorRewardPoints, callback));
        }

        IEnumerator CoExecute(int prizeValue, int rewardPoints, int score, int[] competitorIDs, int[] competitorScores, int[] competitorRewardPoints, OnComplete callback) {
            error = string.Empty;

            string data = "fginit2=challenge-tournament-winner&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&prizeValue=" + prizeValue + "&rewardPoints=" + rewardPoints + "&score=" + score;
            // When GetMatchedLater is true, only MultiplayerManager.Seed is sent and all
            // competitor arrays are ignored.
            if (MultiplayerManager.GetMatchedLater) {
                data += "&seed=" + MultiplayerManager.Seed;
            } else {
                for (int i = 0; i < competitorIDs.Length; i++) {
                    // Example: IDs {12}, scores {50} and points {50} append
                    // "&competitors[0][id]=12&competitors[0][score]=50&competitors[0][rewardPoints]=50".
                    // Game.Post splits this into three fields with bracketed names such as
                    // competitors[0][id].
                    data += "&competitors[" + i + "][id]=" + competitorIDs[i] + "&competitors[" + i + "][score]=" + competitorScores[i] + "&competitors[" + i + "][rewardPoints]=" + competitorRewardPoints[i];
                }
            }
            SDK_Manager.Debug("ChallengeTournamentWinner: " + data);
            WWW req = Game.Post(data);
            yield return req;
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
                // On a transport failure result is not replaced, so it keeps what the previous
                // call left, or null on the first call. Check error before reading result.
                SDK_Manager.MissedApiCall(data);
            }
            else
            {
                string res = req.text;
                SDK_Manager.Debug("ChallengeTournamentWinner result: " + res);
                JsonData jData = JsonMapper.ToObject(res);
                if (Game.JsonDataContainsKey(jData, "error"))
                {
                    result = new ChallengeTournamentWinnerResult();
                    // The explicit cast requires error to be a JSON string; LitJson throws
                    // InvalidCastException for any other type.
                    result.error = (string)jData["error"];
                    error = result.error;
                }
                else
                {
                    result = new ChallengeTournamentWinnerResult();
                    // A missing or non-boolean success key gives false.
                    result.success = Game.GetValue(jData, "success", false);
                }
            }
            if (callback != null) {
                callback(this);
            }
        }
    }
}
