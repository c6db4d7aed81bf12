/*
 * Queries esp-allowed for the current username and returns true only when the raw reply text is
 * exactly true. Execute starts Coexecute, which posts the request, waits for it and compares the
 * body.
 */
using UnityEngine;
using System.Collections;
using LitJson;
namespace SolneVo
{
    /*********************************************************
     * Request: http://www.solnevo.com
     * 
     * Request example:
     *      fginit2=esp-allowed
     *      &GameID=23
     *      &Username=player1
     *      
     *      
     * Response example: 
     *      true
     *           
     *      
     * 
     * ------------------------------------------------------*/
  
    public class EspAllowed : MonoBehaviour {

        public void Execute(System.Action<bool, string> onComplete) {
            StartCoroutine(Coexecute(onComplete));
        }

        IEnumerator Coexecute(System.Action<bool, string> onComplete) {
            string error = string.Empty;
            bool result = false;
            // This request sends the username instead of a session ID.
            string data = "fginit2=esp-allowed&GameID=" + Game.GameID + "&Username=" + SDK_Manager.Instance.userName;
            SDK_Manager.Debug("esp-allowed: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("esp-allowed result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                // The reply is plain text, not JSON. The comparison is exact and case-sensitive,
                // so "True" or "true " with a trailing space gives false.
                if (string.IsNullOrEmpty(error) && req.text.Equals("true")) {
                    result = true;
                }
            }
            if (onComplete != null) {
                onComplete(result, error);
            }
        }
    }
}
