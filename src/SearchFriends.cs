/*
 * Searches members by keyword and returns one page of matches. Execute starts GetFriendsRoutine,
 * which posts search-friends with the keyword, a By field selector, the paging values and an
 * IsFriend filter, and then passes the parsed Friend array and next_friends to onComplete. The two
 * nested enums are sent by their member names.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class SearchFriends : MonoBehaviour
    {
        /// <summary>
        /// Which member field the keyword is matched against. It is sent as the member name, for
        /// example By.username becomes "username".
        /// </summary>
        public enum By
        {
            email,
            all,
            username,
            name
        }

        /// <summary>
        /// The friendship filter sent as isfriend. y, n and all go into the request as those exact
        /// letters or words.
        /// </summary>
        public enum IsFriend
        {
            y,
            n,
            all
        }

        public void Execute(string kwd, By by, int limit, int page, IsFriend isfriend, System.Action<bool, string, Friend[], int> onComplete)
        {
            StartCoroutine(GetFriendsRoutine(kwd, by, limit, page, isfriend, onComplete));
        }

        IEnumerator GetFriendsRoutine(string kwd, By by, int limit, int page, IsFriend isfriend, System.Action<bool, string, Friend[], int> onComplete)
        {
            bool result = false;
            string error = string.Empty;
            Friend[] friends = null;
            int next_friends = 0;

            string data =
                "fginit2=search-friends" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "&kwd=" + WWW.EscapeURL(kwd) +
                "&by=" + by +
                "&limit=" + limit +
                "&page=" + page +
                "&isfriend=" + isfriend +
                "";

            SDK_Manager.Debug("search-friends: " + data);

            WWW req = Game.Post(data);
            yield return req;

            SDK_Manager.Debug("search-friends result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // result is true whenever there is no error. On failure, friends stays null and
                // next_friends stays 0.
                if (string.IsNullOrEmpty(error)) 
                {
                    result = true;
                    next_friends = Game.GetValue(jData, "next_friends", 0);
                    friends = JsonMapper.ToObject<Friend[]>(jData["friends"].ToJson());
                }
            }
            
            if (onComplete != null)
            {
                // Unlike GetFriends, the second argument here is the error text.
                onComplete(result, error, friends, next_friends);
            }
        }
    }
}
