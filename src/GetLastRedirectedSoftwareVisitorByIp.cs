/*
 * Asks a separate server, settings.espServer, for the last redirected software visitor matching
 * this device's IP, and passes the result flag and an ESP_Info record to a callback. Unlike the
 * other calls it sends no GameID or session ID, so it can run before any login. ESP_Info is the
 * plain record that LitJson fills from the reply's info object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class GetLastRedirectedSoftwareVisitorByIp : MonoBehaviour
    {
        public void Execute(System.Action<bool, ESP_Info , string> onComplete)
        {
            StartCoroutine(Coexecute(onComplete));
        }

        IEnumerator Coexecute(System.Action<bool, ESP_Info, string> onComplete)
        {
            bool result = false;
            string error = string.Empty;
            ESP_Info info = null;

            SDK_Manager.Debug("Checking get-last-redirected-software-visitor-by-ip");

            // This overload takes the target server explicitly, and the body holds only the act
            // parameter.
            WWW req = Game.Post(SDK_Manager.Instance.settings.espServer, "act=get-last-redirected-software-visitor-by-ip");
            yield return req;

            SDK_Manager.Debug("get-last-redirected-software-visitor-by-ip result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // On the success path, result and info come from the reply. On any error, result
                // stays false and info stays null, so callers should check error before reading
                // info.
                if (string.IsNullOrEmpty(error)) 
                {
                    result = Game.GetValue(jData, "result", false);
                    info = JsonMapper.ToObject<ESP_Info>(jData["info"].ToJson());
                }
            }
            
            if (onComplete != null)
            {
                onComplete(result, info, error);
            }
        }
    }

    /// <summary>
    /// LitJson fills each public field by matching its name exactly to a key in the info object.
    /// Keys with no matching field are not copied.
    /// </summary>
    public class ESP_Info
    {
        public string ReferrerID;
        public string ReferrerUsername;
        public string ReferrerName;
        public string ReferrerAvatar;
        public string UserAgent;
        public string Device;
        public string OS;
        public string Software;
        public string Date;
        public string Country;
        public string CountryCode;
        public string InputIP;
        public string FoundIP;
    }
}
