/*
 * Sends a list of IDs to the server and gets back the matching Friend records. Execute joins the
 * IDs into one comma-separated string before starting CoExecute. The coroutine posts that string,
 * fills a fresh FilterFriendsIdsResult, and hands the component itself to the callback, so callers
 * read result and error from it.
 */
using UnityEngine;
using System.Collections;
using LitJson;
 
namespace SolneVo
{
    /**
     * Request example:
     *      fginit2=filter-friends-ids
     *      &GameID=1000
     *      &sid=session-id
     *      &ids=id-1,id-2
     *      
     *      
     * Response example: 
     * 
     *      
     *          {"friends":[{"member_id":"5","username":"player1","name":"Player One","profile_name":null,"stars":"25","avatar_image":"","avatar_image_338":"","group_id":"60","is_friend":1},.....]
     
     *          }
        
     *                
     ************************/
    [System.Serializable]
    public class Friend  {
       /// <summary>
       /// LitJson fills these fields by key name from each friend entry. Occupied and
       /// lastHandlingRequestsTime are absent from the sample reply and stay false and 0 after
       /// mapping.
       /// </summary>
       public string member_id;
		public string username;
		public string email;
		public string name;
		public string profile_name;
		public string stars;
		public string avatar_image;
		public string avatar_image_338;
		public string group_id;
		public string is_friend;
        public bool Occupied;
        public int lastHandlingRequestsTime;
    }
    /// <summary>
    /// After a parsed reply, error is filled on a server error and friends on success. After a
    /// connection error, neither is filled.
    /// </summary>
    public class FilterFriendsIdsResult  {
		public string error;
		public Friend[] friends;
	
       
    }
    public class FilterFriendsIds : MonoBehaviour {
        public FilterFriendsIdsResult result;
        public string error;
        public delegate void OnComplete(FilterFriendsIds obj);
        /// <summary>
        /// Joining example: {"7","9","12"} gives "7,9,12". An empty array gives an empty string,
        /// which is still sent as an ids field with no value.
        /// </summary>
        public void Execute(string[] idsArray, OnComplete callback)    {
            string ids = string.Empty;
            for (int i = 0; i < idsArray.Length; i++)
            {
                ids += idsArray[i];
                if (i < idsArray.Length - 1) ids += ",";
            }
            StartCoroutine(CoExecute(callback, ids));
        }

        IEnumerator CoExecute(OnComplete callback, string ids) {
            error = string.Empty;

            string data = "fginit2=filter-friends-ids&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID + "&ids=" + ids;
            SDK_Manager.Debug("filter-friends-ids: " + data);
            WWW req = Game.Post(data);
            yield return req;
            // result is replaced before the outcome is checked. After a connection error it is a
            // new, empty object rather than the previous call's data.
            result = new FilterFriendsIdsResult();
            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                string res = req.text;
                SDK_Manager.Debug("filter-friends-ids: " + res);
                JsonData jData = JsonMapper.ToObject(res);
                if (Game.JsonDataContainsKey(jData, "error"))
                {
                    // The cast requires error to be a JSON string; any other type makes LitJson
                    // throw.
                    result.error = (string)jData["error"];
                    error = result.error;
                }
                else
                {
                    // The friends list is re-serialized with ToJson and mapped by LitJson into
                    // Friend records.
                    result.friends = JsonMapper.ToObject<Friend[]>(jData["friends"].ToJson());
                }
            }
            if (callback != null)
            {
                callback(this);
            }
        }
    }
}
