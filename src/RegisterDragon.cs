/*
 * Registers a new account in one of two ways: with email, password and names, or with a Facebook
 * token. Both entry points start a coroutine that posts register-dragon with RefID. On an
 * error-free reply, each stores the returned session ID and member ID in the SDK_Manager
 * singleton, so later calls run under the new account. The email variant reads mid as a number,
 * while the Facebook variant reads MemberID as text and parses it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace SolneVo
{
    public class RegisterDragon : MonoBehaviour
    {
        public void Execute(string RefID, string Email, string Password, string Firstname, string Lastname, System.Action<bool, string> onComplete)
        {
            StartCoroutine(Coexecute(RefID, Email, Password, Firstname, Lastname, onComplete));
        }

        IEnumerator Coexecute(string RefID, string Email, string Password, string Firstname, string Lastname, System.Action<bool, string> onComplete)
        {
            bool success = false;
            string error = string.Empty;
            
            string data =
                "fginit2=register-dragon" +
                "&GameID=" + Game.GameID +
                "&RefID=" + RefID +
                "&Email=" + WWW.EscapeURL(Email) +
                "&Password=" + WWW.EscapeURL(Password) +
                "&Firstname=" + WWW.EscapeURL(Firstname) +
                "&Lastname=" + WWW.EscapeURL(Lastname) +
                "";

            // Only the email is logged, not the full body that holds the password.
            SDK_Manager.Debug("register-dragon: " + Email);

            WWW req = Game.Post(data);
            yield return req;

            SDK_Manager.Debug("register-dragon result: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                // The session values are written whenever the reply has no error, even if its
                // success key is false. A missing sid or mid writes an empty string or 0.
                if (string.IsNullOrEmpty(error)) 
                {
                    success = Game.GetValue(jData, "success", false);
                    SDK_Manager.Instance.sessionID = Game.GetValue(jData, "sid", string.Empty);
                    SDK_Manager.Instance.memberID = Game.GetValue(jData, "mid", 0);
                }
            }
            
            if (onComplete != null)
            {
                onComplete(success, error);
            }
        }

        public void ExecuteFacebook(string RefID, string FacebookToken, System.Action<bool, bool, string> onComplete)
        {
            StartCoroutine(CoexecuteFacebook(RefID, FacebookToken, onComplete));
        }

        IEnumerator CoexecuteFacebook(string RefID, string FacebookToken, System.Action<bool, bool, string> onComplete)
        {
            bool success = false;
            string error = string.Empty;
            bool registeredBefore = false;

            // This variant uses the same register-dragon action but sends FacebookToken in place
            // of email and password, and the token is not escaped.
            string data =
                "fginit2=register-dragon" +
                "&GameID=" + Game.GameID +
                "&RefID=" + RefID +
                "&FacebookToken=" + FacebookToken +
                "";

            SDK_Manager.Debug("register-dragon Facebook: RefID=" + RefID);

            WWW req = Game.Post(data);
            yield return req;

            Debug.Log("register-dragon result Facebook: " + req.text);

            if (!string.IsNullOrEmpty(req.error))
            {
                error = "Connection error";
            }
            else
            {
                JsonData jData = JsonMapper.ToObject(req.text);
                error = Game.GetValue(jData, "error", string.Empty);
                if (string.IsNullOrEmpty(error)) 
                {
                    success = Game.GetValue(jData, "success", false);
                    SDK_Manager.Instance.sessionID = Game.GetValue(jData, "sid", string.Empty);
                    // MemberID arrives as text and is parsed, for example "42" becomes 42. The "0"
                    // default gives 0 when the key is absent.
                    SDK_Manager.Instance.memberID = int.Parse(Game.GetValue(jData, "MemberID", "0"));
                    // registeredBefore stays false unless the server explicitly returns true, and
                    // it is passed to the callback as the second argument.
                    registeredBefore = Game.GetValue(jData, "registeredBefore", false);
                }
            }
            
            if (onComplete != null)
            {
                onComplete(success, registeredBefore, error);
            }
        }
    }
}
