/*
 * Fetches the player's pending challenge invitations and returns them as two arrays, incoming and
 * outgoing. ChallengeRequest is the record that LitJson fills from each list element. Execute
 * starts Coexecute, which posts the command, checks the reply for an error and then maps each list
 * separately.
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
     *        fginit2=challenge-tournament-requests
     *      &GameID=1000
     *      &sid=session-id
     * 
     * 
     * Response example: 
     * 
     *      {"incoming":[{"id":"1","prize":"50000","freePlay":"0","mid":"1","username":"player1","competitorMid":"10","competitorUsername":"player2","winnerID":"0","winnerUsername":null,"timestamp":"1372881610","seed":"113",avatarImage:"image.png",avatarImage338:"image-338.png",competitorAvatarImage:"image2.png",competitorAvatarImage338:"image2-338.png"}],"outgoing":[]}
                
     *                  
     *--------------------------------------*/

     [System.Serializable]
    public class ChallengeRequest {
        /// <summary>
        /// LitJson maps reply keys onto these fields by name. The sample reply sends numbers as
        /// quoted strings, which is why most fields are strings. Keys missing from a reply leave a
        /// field at its default, null or 0.
        /// </summary>
        public string id;
        public string prize;
        public string freePlay;
        public string mid;
        public string username;
        public string competitorMid;
        public string competitorUsername;
        /// <summary>
        /// status and statusString do not appear in the sample reply, so after mapping they stay 0
        /// and null unless the server sends those keys.
        /// </summary>
        public int status;
        public string statusString;
        public string winnerID;
        public string winnerUsername;
        public string timestamp;
        public string seed;
        public string avatarImage;
        public string avatarImage338;
        public string competitorAvatarImage;
        public string competitorAvatarImage338;
    }
  
    public class ChallengeTournamentRequests : MonoBehaviour {

        public void Execute( System.Action<string, ChallengeRequest[], ChallengeRequest[]> onComplete) {
            StartCoroutine(Coexecute(onComplete));
        }

        IEnumerator Coexecute( System.Action<string, ChallengeRequest[], ChallengeRequest[]> onComplete) {
            // Both arrays start empty, so after a connection or server error the callback receives
            // zero-length arrays rather than null.
            ChallengeRequest[] incoming = new ChallengeRequest[0];
            ChallengeRequest[] outgoing = new ChallengeRequest[0];
            string error = string.Empty;

            string data = "fginit2=challenge-tournament-requests&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID;
            SDK_Manager.Debug("challenge-tournament-requests: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("challenge-tournament-requests result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // Each list is re-serialized with ToJson and mapped on its own. The sample
                    // reply's "outgoing":[] maps to an empty array.
                    incoming = JsonMapper.ToObject<ChallengeRequest[]>(jData["incoming"].ToJson());
                    outgoing = JsonMapper.ToObject<ChallengeRequest[]>(jData["outgoing"].ToJson());
                }
            }
            if (onComplete != null) {
                // The callback argument order is error, incoming, outgoing.
                onComplete(error, incoming, outgoing);
            }
        }
    }

}
