/*
 * Fetches the push-notification hardware IDs registered for a member and splits them into active
 * and inactive lists. Execute starts Coexecute, which posts get-pushwoosh-hwids with the session
 * ID and memberID, waits for the reply, and then calls onComplete with the error first.
 * HWID_Object is the per-item record that LitJson fills from each array entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class HWID_Object
    {
        public string hwid;
        /// <summary>
        /// Held as a string, exactly as deserialized from the reply.
        /// </summary>
        public string counter;
    }

    public class GetPushwooshHwids : MonoBehaviour
    {
        public void Execute(string memberID, System.Action<string, bool, HWID_Object[], HWID_Object[]> onComplete)
        {
            StartCoroutine(Coexecute(memberID, onComplete));
        }

        IEnumerator Coexecute(string memberID, System.Action<string, bool, HWID_Object[], HWID_Object[]> onComplete)
        {
            bool success = false;
            string error = string.Empty;
            HWID_Object[] active = new HWID_Object[0];
            // Both arrays start empty rather than null, so after a failure onComplete receives two
            // zero-length arrays that callers can loop over without a null check.
            HWID_Object[] inactive = new HWID_Object[0];

            string data =
                "fginit2=get-pushwoosh-hwids" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "&memberID=" + memberID +
                "";

            SDK_Manager.Debug("get-pushwoosh-hwids: " + data);

            WWW req = Game.Post(data);
            yield return req;

            SDK_Manager.Debug("get-pushwoosh-hwids result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // success comes from the server's own success key, so an error-free reply can
                // still report false.
                if (string.IsNullOrEmpty(error)) 
                {
                    success = Game.GetValue(jData, "success", false);
                    active = JsonMapper.ToObject<HWID_Object[]>(jData["active"].ToJson());
                    inactive = JsonMapper.ToObject<HWID_Object[]>(jData["inactive"].ToJson());
                }
            }
            
            if (onComplete != null)
            {
                onComplete(error, success, active, inactive);
            }
        }
    }
}
