/*
 * Fetches the signed-in player's profile with get-player-info: name, points, country, avatar,
 * member ID and server time. The data is stored on the component. CoExecute replaces result on
 * every reply and fills it from the JSON, using a default for each missing key. It then passes the
 * component to the callback, and callers read obj.result and obj.error.
 */
using UnityEngine;
using System.Collections;
using LitJson;
 
namespace SolneVo
{
    /****************************************************
    * 
    * Request: http://www.solnevo.com
    * 
    * 
    * Request example:
    * 
    *      fginit2=get-player-info
    *      &GameID=1000
    *      &sid=session-id
    * 
    * 
    * Response example:
    *       {"Username":"player1","Name":"Player One","GamePoints":"500",
    *           "ChallengeTournamentsWinnings":"0","ServerTime":0,"FreePlayPoints":"0","Country":"UNITED STATES",
    *           "CountryCode":"US","CountryFlag":"http:\/\/203.0.113.10\/remote\/img\/flags-by-code\/us.png"}
    
    *          {"Username":"player2","Name":"Player Two","GamePoints":"10","ChallengeTournamentsWinnings":"0","ServerTime":0,
    *          "Avatar":"uploads\/avatars\/10_178.jpg",
    *          "AvatarMini":"uploads\/avatars\/10_178_mini.jpg","Country":"RUSSIAN Federation","CountryCode":"RU",
    *          "CountryFlag":"http:\/\/203.0.113.10\/remote\/img\/flags-by-code\/ru.png"}   
    * 
    * 
    *---------*/

 

    public class GameInformationResult  {
        /// <summary>
        /// Point and winnings totals are kept as the strings the server sends, and ServerTime is
        /// the only int field. In this document Occupied is filled only by GetAiPlayersInfo.
        /// </summary>
        public string error;
        public string Username;
        public string Name;
        public string Email;
        public string GamePoints;
        public string MatchPoints;
        public string FreePlayPoints;
        public string RewardPoints;
        public string ChallengeTournamentsWinnings;
        public int ServerTime;
        public string Country;
        public string CountryCode;
        public string CountryFlag;
        public string Avatar;
        public string AvatarMini;
        public string MemberID;
        public bool Occupied;
    }

    public class GameInformation : MonoBehaviour {

        public delegate void OnComplete(GameInformation obj);
        public GameInformationResult result;
        public string error;

        public void Execute(OnComplete callback) {
            StartCoroutine(CoExecute(callback));
        }

        IEnumerator CoExecute(OnComplete callback) {
            error = string.Empty;

            // Game.Post does not depend on field order; sid simply comes first here.
            string data = "sid=" + SDK_Manager.Instance.sessionID + "&fginit2=get-player-info&GameID=" + Game.GameID;
            SDK_Manager.Debug("get-player-info: " + data);
            WWW req = Game.Post(data);            
            yield return req;
            // The body is read and logged before the error check, so the log shows whatever text
            // came back, even for a failed request.
            string res = req.text;
            SDK_Manager.Debug("get-player-info result: " + res);
            if (!string.IsNullOrEmpty(req.error)) {
                // A new, empty result is set even on a connection error, so old data is not left
                // behind, but callers must check error.
                result = new GameInformationResult();
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(res);
                if (Game.JsonDataContainsKey(jData, "error"))
                {
                    result = new GameInformationResult();
                    // The cast requires error to be a JSON string; any other type makes LitJson
                    // throw.
                    result.error = (string)jData["error"];
                    error = result.error;
                }
                else
                {
                    result = new GameInformationResult();
                    result.Username = Game.GetValue(jData, "Username", string.Empty);
                    result.Name = Game.GetValue(jData, "Name", string.Empty);
                    result.Email = Game.GetValue(jData, "Email", string.Empty);
                    // The string overload turns a number into text, so "GamePoints":500 and
                    // "GamePoints":"500" both give "500". A missing key gives "0".
                    result.GamePoints = Game.GetValue(jData, "GamePoints", "0");
                    result.MatchPoints = Game.GetValue(jData, "MatchPoints", "0");
                    result.FreePlayPoints = Game.GetValue(jData, "FreePlayPoints", "0");
                    result.RewardPoints = Game.GetValue(jData, "RewardPoints", "0");
                    result.ChallengeTournamentsWinnings = Game.GetValue(jData, "ChallengeTournamentsWinnings", "0");
                    // ServerTime must be a JSON integer; a quoted value or a missing key gives 0.
                    result.ServerTime = Game.GetValue(jData, "ServerTime", 0);
                    // The country, country code and flag fall back to a US default when they are
                    // missing or empty.
                    result.Country = Game.GetValue(jData, "Country", "UNITED STATES");
                    result.CountryCode = Game.GetValue(jData, "CountryCode", "US");
                    result.CountryFlag = Game.GetValue(jData, "CountryFlag", "http://203.0.113.10/remote/img/flags-by-code/us.png");
                    result.Avatar = Game.GetValue(jData, "Avatar", string.Empty);
                    result.AvatarMini = Game.GetValue(jData, "AvatarMini", string.Empty);
                    // MemberID defaults to "0" when absent, as it is in both sample replies.
                    result.MemberID = Game.GetValue(jData, "MemberID", "0");

                }
            }
            if (callback != null) {
                callback(this);
            }
        }
    }
}
