/*
 * Records a purchase of match points for the current session. Execute starts Coexecute, which
 * posts purchase-mp with the amount and p, waits for the reply, and reports whether it succeeded.
 * Success means only that the reply had no error key value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class PurchaseMatchPoints : MonoBehaviour
    {
        public void Execute(int amount, string p, System.Action<bool, string> onComplete)
        {
            StartCoroutine(Coexecute(amount, p, onComplete));
        }

        IEnumerator Coexecute(int amount, string p, System.Action<bool, string> onComplete)
        {
            bool success = false;
            string error = string.Empty;

            string data =
                "fginit2=purchase-mp" +
                "&GameID=" + Game.GameID +
                "&sid=" + SDK_Manager.Instance.sessionID +
                "&amount=" + amount +
                "&p=" + p +
                "";

            SDK_Manager.Debug("purchase-mp: " + data);

            WWW req = Game.Post(data);
            yield return req;

            SDK_Manager.Debug("purchase-mp result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // No success key is read. For example, a reply of {} gives success true and an
                // empty error.
                if (string.IsNullOrEmpty(error)) 
                {
                    success = true;
                }
            }
            
            if (onComplete != null)
            {
                onComplete(success, error);
            }
        }
    }
}
