/*
 * Signs in with a username and password and stores the returned session. Execute starts CoExecute,
 * which posts the escaped credentials, clears pass, waits for the reply, and then writes sid and
 * mid into the SDK_Manager singleton. The other calls read that sessionID, so they need this login
 * to finish first. The callback receives this Login component, and callers read its error field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace SolneVo
{
    /// <summary>
    /// Mirrors the login reply keys error, sid and mid.
    /// </summary>
    public class LoginResult
    {
        public string error;
        public string sid;
        public int mid;
    }
    
    public class Login : MonoBehaviour
    {
        /// <summary>
        /// An anti-cheat obscured string that holds the password until the request body has been
        /// built.
        /// </summary>
        internal CodeStage.AntiCheat.ObscuredTypes.ObscuredString pass;
        public string error;
        public delegate void OnLogin(Login obj);

        public void Execute(OnLogin callback)
        {
            StartCoroutine(CoExecute(callback));
        }
        IEnumerator CoExecute(OnLogin callback)
        {
            error = string.Empty;
           
            SDK_Manager gctrl = SDK_Manager.Instance;

            string data =
                "fginit2=login" +
                "&GameID=" + Game.GameID +
                "&Username=" + WWW.EscapeURL(gctrl.userName) +
                "&Password=" + WWW.EscapeURL(pass);

            SDK_Manager.Debug("Login: " + gctrl.userName);

            WWW req = Game.Post(data);
            // data already holds the escaped password text, so clearing pass here does not affect
            // the request in flight.
            pass = string.Empty;

            yield return req;

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                string result = req.text;
                SDK_Manager.Debug("Login result: " + result);

                JsonData jData = JsonMapper.ToObject(result);

                // The error key is checked for presence rather than emptiness, so any reply that
                // contains an error key, even an empty one, skips storing the session.
                if (Game.JsonDataContainsKey(jData, "error"))
                {
                    error = (string)jData["error"];
                }
                else
                {
                    gctrl.sessionID = (string)jData["sid"];
                    gctrl.memberID = (int)jData["mid"];
                }
            }

            if (callback != null)
            {
                callback(this);
            }
        }
    }
}
