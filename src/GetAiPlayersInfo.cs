/*
 * Fetches a list of AI player profiles and returns them as GameInformationResult objects. Execute
 * starts Coexecute, which posts get-ai-players-info and checks the reply for an error. It then
 * walks the top-level array and reads each element with the same GetValue defaults used for the
 * signed-in player, plus Occupied.
 */
using UnityEngine;
using System.Collections;
using LitJson;
namespace SolneVo
{
    /****************************************************
     * Request: http://www.solnevo.com
     * 
     * 
     * Request example:
     *      fginit2=get-ai-players-info
     *      &GameID=1000
     *      &sid=session-id
     *      
     * Response example:
     *      [
     *          {"Username":"player1", "Name":"Player One", "GamePoints":"500",
     *              "ChallengeTournamentsWinnings":"0", "Avatar":"uploads/avatars/18_165.jpg",
     *              "AvatarMini":"uploads/avatars/18_165_mini.jpg","Country":"UNITED STATES","CountryCode":"US",
     *              "CountryFlag":"http://203.0.113.10/remote/img/flags-by-code/us.png"},
     *          {"Username":"player2","Name":"Player Two","GamePoints":"10","ChallengeTournamentsWinnings":"0","Avatar":"uploads/avatars/9_164.jpg",
     *              "AvatarMini":"uploads/avatars/9_164_mini.jpg","Country":"RUSSIAN Federation","CountryCode":"RU",
     *              "CountryFlag":"http://203.0.113.10/remote/img/flags-by-code/ru.png"}
     *      ]
     *      
     * --------------------------------------------*/

    public class GetAiPlayersInfo : MonoBehaviour {

        public void Execute(System.Action<GameInformationResult[], string> onComplete) {
            StartCoroutine(Coexecute(onComplete));
        }

        IEnumerator Coexecute(System.Action<GameInformationResult[], string> onComplete) {
            // The array starts empty, so a failed call gives the callback a zero-length array.
            GameInformationResult[] aiPlayersInfo = new GameInformationResult[0];
            string error = string.Empty;
            // This request writes nothing to SDK_Manager.Debug, neither the request string nor the
            // reply.
            string data = "fginit2=get-ai-players-info&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID;
            WWW req = Game.Post(data);
            yield return req;
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                // A top-level array has no keys, so error stays empty and the loop runs. An object
                // with an error key skips the loop.
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // jData.Count is the number of array elements; the two-player sample reply
                    // gives a two-element array with indices 0 and 1.
                    aiPlayersInfo = new GameInformationResult[jData.Count];
                    for (int i = 0; i < jData.Count; i++) {
                        aiPlayersInfo[i] = new GameInformationResult();
                        // Each element is read by key with the same defaults as GameInformation,
                        // so a missing Country gives "UNITED STATES" and missing points give "0".
                        aiPlayersInfo[i].Username = Game.GetValue(jData[i], "Username", string.Empty);
                        aiPlayersInfo[i].Name = Game.GetValue(jData[i], "Name", string.Empty);
                        aiPlayersInfo[i].Email = Game.GetValue(jData[i], "Email", string.Empty);
                        aiPlayersInfo[i].GamePoints = Game.GetValue(jData[i], "GamePoints", "0");
                        aiPlayersInfo[i].MatchPoints = Game.GetValue(jData[i], "MatchPoints", "0");
                        aiPlayersInfo[i].FreePlayPoints = Game.GetValue(jData[i], "FreePlayPoints", "0");
                        aiPlayersInfo[i].RewardPoints = Game.GetValue(jData[i], "RewardPoints", "0");
                        aiPlayersInfo[i].ChallengeTournamentsWinnings = Game.GetValue(jData[i], "ChallengeTournamentsWinnings", "0");
                        // ServerTime is absent from the sample entries, so it stays 0.
                        aiPlayersInfo[i].ServerTime = Game.GetValue(jData[i], "ServerTime", 0);
                        aiPlayersInfo[i].Country = Game.GetValue(jData[i], "Country", "UNITED STATES");
                        aiPlayersInfo[i].CountryCode = Game.GetValue(jData[i], "CountryCode", "US");
                        aiPlayersInfo[i].CountryFlag = Game.GetValue(jData[i], "CountryFlag", "http://203.0.113.10/remote/img/flags-by-code/us.png");
                        aiPlayersInfo[i].Avatar = Game.GetValue(jData[i], "Avatar", string.Empty);
                        aiPlayersInfo[i].AvatarMini = Game.GetValue(jData[i], "AvatarMini", string.Empty);
                        aiPlayersInfo[i].MemberID = Game.GetValue(jData[i], "MemberID", "0");
                        // Occupied is set only if it is a JSON boolean; an absent key or any other
                        // type gives false.
                        aiPlayersInfo[i].Occupied = Game.GetValue(jData[i], "Occupied", false);
                    }
                }
            }
            if (onComplete != null) {
                // The callback argument order is the profiles array first, then the error text.
                onComplete(aiPlayersInfo, error);
            }
        }
    }

}
