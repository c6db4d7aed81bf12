/*
 * Removes this device's push-notification hardware ID from the current session, mirroring
 * SetPushwooshHwid with the unset-pushwoosh-hwid action. Execute starts Coexecute, which reads
 * Pushwoosh.Instance.HWID, posts it with the session ID, and passes the error and the server's
 * success flag to onComplete, with the error first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class UnsetPushwooshHwid : MonoBehaviour
    {
        public void Execute(System.Action<string, bool> onComplete)
        {
            StartCoroutine(Coexecute(onComplete));
        }

        IEnumerator Coexecute(System.Action<string, bool> onComplete)
        {
            bool success = false;
            string error = string.Empty;

            string data =
                "fginit2=unset-pushwoosh-hwid" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "&hwid=" + Pushwoosh.Instance.HWID +
                "";

            SDK_Manager.Debug("unset-pushwoosh-hwid: " + data);

            WWW req = Game.Post(data);
            yield return req;

            SDK_Manager.Debug("unset-pushwoosh-hwid result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // success is taken from the reply only when no error came back.
                if (string.IsNullOrEmpty(error)) 
                {
                    success = Game.GetValue(jData, "success", false);
                }
            }
            
            if (onComplete != null)
            {
                onComplete(error, success);
            }
        }
    }
}
