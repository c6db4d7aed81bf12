/*
 * Asks the server for the player's region code and country flag. As a side effect it stores the
 * server's showAds flag in SDK_Manager settings. Execute starts Coexecute, which posts
 * check-region, parses the reply and passes region, country name, flag and error to the callback.
 */
using UnityEngine;
using LitJson;
using System.Collections;
 

namespace SolneVo
{
    /*************************************************************
    * // Request: http://www.solnevo.com
    // Request example:
    // fginit2=check-region
    // &GameID=1000
    // &sid=session-id
    // 
    // response example
    // {"error":"The game ID is not valid."}
    // {"region":1,"ipCountryFlag":"http:\/\/203.0.113.10\/remote\/img\/flags-by-code\/us.png"}
    //                
    // ------------------------------------------------------------
    */


    public class CheckRegion : MonoBehaviour {
 
        public void Execute(System.Action<int, string, string,string> onComplete) {
            StartCoroutine(Coexecute(onComplete));
        }

        IEnumerator Coexecute(System.Action<int, string, string, string> onComplete) {
            string error = string.Empty;
            // Region defaults to 1. The callback gets this value after a connection error, a
            // server error, or a region value that is not an integer.
            int region = 1;
            string ipCountryName = string.Empty;
            string ipCountryFlag = string.Empty;

            string data = "fginit2=check-region&GameID=" + Game.GameID + "&sid=" + SDK_Manager.Instance.sessionID;
            SDK_Manager.Debug("check-region: " + data);
            WWW req = Game.Post(data);
            yield return req;
            SDK_Manager.Debug("check-region result: " + req.text);
            if (!string.IsNullOrEmpty(req.error)) {
                error = "Connection error";
            } else {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) {
                    // The int overload accepts only a JSON integer, so a quoted "region":"2" still
                    // gives 1.
                    region = Game.GetValue(jData, "region", 1);
                    ipCountryFlag = Game.GetValue(jData, "ipCountryFlag", string.Empty);
                    // adsEnabled changes only on a reply without an error. A missing or
                    // non-boolean showAds turns ads on, because the default here is true.
                    SDK_Manager.Instance.settings.adsEnabled = Game.GetValue(jData, "showAds", true);
                }
            }
            if (onComplete != null) {
                // The callback argument order is region, country name, flag URL, error.
                onComplete(region, ipCountryName, ipCountryFlag, error);
            }
        }
    }
}
