/*
 * Fetches the overall challenge-tournament leaderboard, up to limit entries, and hands it back as
 * PlayerRank records together with any error text. Execute starts Coexecute on this component. The
 * coroutine posts through Game.Post, waits for the reply and maps it.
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
     *      fginit2=challenge-tournament-top-winners
     *      GameID=1000
     *      &sid=session-id
     *      &limit=2
     *      
     * 
     * 
     * Response example:
     *      [
     *          {"rank":1,"mid":2,"username":"player1","name":"Player One",
     *              avatar_image:"image.png",
     *              avatar_image_338:"image-338.png",
     *              "winnings":900,"country":"UNITED States","countryCode":"US",
     *              "countryFlag":"http:\/\/203.0.113.10\/remote\/img\/flags-by-code\/us.png"
     *          },
     *          
     *          {"rank":22,"mid":5,"username":"player2","name":"Player Two","winnings":0,
     *              "country":"RUSSIAN FEDERATION","countryCode":"RU",
     *              "countryFlag":"http:\/\/203.0.113.10\/remote\/img\/flags-by-code\/ru.png",
     *              avatar_image_338:"image-338.png"
     *          }
     *       ]
     *         
     *          
     *-----------------------------------*/
    
    public class ChallengeTournamentTopWinners : MonoBehaviour {

        /// <summary>
        /// rank is copied from the reply, not derived from array position. The sample reply for
        /// limit 2 lists ranks 1 and 22.
        /// </summary>
        public void Execute(int limit, System.Action<PlayerRank[], string> onComplete) {
            StartCoroutine(Coexecute(limit, onComplete));
        }

        IEnumerator Coexecute(int limit, System.Action<PlayerRank[], string> onComplete) {
            // Starting with an empty array means a failed call passes a zero-length array to the
            // callback.
            PlayerRank[] playerRanks = new PlayerRank[0];
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-top-winners&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&limit=" + limit;
            SDK_Manager.Debug("challenge-tournament-top-winners: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-top-winners result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                // Leaderboard replies are top-level arrays, for which GetValue finds no key and
                // keeps the empty default. An object reply such as {"error":"..."} sets error and
                // skips the mapping.
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // The raw text is passed to ToObject rather than jData, so the body is parsed
                    // twice: once to look for an error and once into PlayerRank[].
                    playerRanks = JsonMapper.ToObject<PlayerRank[]>(req.text);
                }
            }
            if (onComplete != null) {
                onComplete(playerRanks, error);
            }
        }
    }


}
