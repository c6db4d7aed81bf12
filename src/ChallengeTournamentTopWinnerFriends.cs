/*
 * Fetches a friends-only leaderboard of challenge-tournament winners, capped by limit, and returns
 * it as PlayerRank records. Execute starts Coexecute, which posts the request and maps the whole
 * reply body onto a PlayerRank array.
 */
using UnityEngine;
using System.Collections;
using LitJson;
 
namespace SolneVo
{
    // Info about a rank
    [System.Serializable]
    public class PlayerRank {
        /// <summary>
        /// LitJson fills PlayerRank by field name from each leaderboard entry. rank, me and
        /// isFriend are integers, and entries without a given key leave that field at its default.
        /// </summary>
        public int rank;
        public string mid;
        public string username;
        public string name;
        public string winnings;
        public string avatar_image;
        public string avatar_image_338;
        public string country;
        public string countryCode;
        public string countryFlag;
        public int me;
        public int isFriend;
    }

    public class ChallengeTournamentTopWinnerFriends : MonoBehaviour {

        public void Execute(int limit, System.Action<PlayerRank[], string> onComplete) {
            StartCoroutine(Coexecute(limit, onComplete));
        }

        IEnumerator Coexecute(int limit, System.Action<PlayerRank[], string> onComplete) {
            PlayerRank[] playerRanks = new PlayerRank[0];
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-top-winner-friends&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&limit=" + limit;
            SDK_Manager.Debug("challenge-tournament-top-winner-friends: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-top-winner-friends result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                // The reply is expected to be a JSON array. JsonDataContainsKey returns false for
                // anything that is not an object, so error stays empty; only an object reply with
                // an error key stops the mapping.
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    playerRanks = JsonMapper.ToObject<PlayerRank[]>(req.text);
                }
            }
            if (onComplete != null) {
                // On failure playerRanks is still the empty array it started as.
                onComplete(playerRanks, error);
            }
        }
    }
}
