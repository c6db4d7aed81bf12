/*
 * Fetches the game's version requirements from the server. Execute starts Coexecute, which posts
 * getversioninfo with only GameID, so no session is needed and it can run before login. It then
 * passes the error, the earliest allowed version, the most recent version and a download URL to
 * onComplete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class VersionChecker : MonoBehaviour
    {
        public void Execute(System.Action<string, string, string, string> onComplete)
        {
            StartCoroutine(Coexecute(onComplete));
        }

        IEnumerator Coexecute(System.Action<string, string, string, string> onComplete)
        {
            string earliestAllowedVersion = "1.0";
            // Both versions start at "1.0", so a failed call reports "1.0" and "1.0" with an empty
            // URL. Callers must check error first so that they do not mistake this for real
            // version data.
            string mostRecentVersion = "1.0";
            string url = string.Empty;
            string error = string.Empty;

            string data =
                "fginit2=getversioninfo" +
                "&GameID=" + Game.GameID +
                "";

            SDK_Manager.Debug("getversioninfo: " + data);

            WWW req = Game.Post(data);
            yield return req;

            SDK_Manager.Debug("getversioninfo result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // Each field keeps its default when the reply omits it. Only the androidURL key is
                // read for the URL.
                if (string.IsNullOrEmpty(error)) 
                {
                    earliestAllowedVersion = Game.GetValue(jData, "earliestAllowedVersion", "1.0");
                    mostRecentVersion = Game.GetValue(jData, "mostRecentVersion", "1.0");
                    url = Game.GetValue(jData, "androidURL", string.Empty);
                }
            }
            
            if (onComplete != null)
            {
                // The error comes first in the callback, followed by the two version strings and
                // the URL.
                onComplete(error, earliestAllowedVersion, mostRecentVersion, url);
            }
        }
    }
}
