/*
 * Signs the player in from the username and password fields, through the Login component on
 * SDK_Manager's object. On success the session ID is saved in ObscuredPrefs and the region check
 * follows. Any error is shown as a message, and the password field is kept.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

namespace SolneVo
{
    public class LoginMenu : Menu
    {
        public static LoginMenu Instance;

        public InputField username;
        public InputField password;

        public void Initialize()
        {
            Instance = this;
        }

        public void OnLogin()
        {
            // The username is trimmed, but the password is checked and sent exactly as typed.
            if (string.IsNullOrEmpty(username.text.Trim()) || string.IsNullOrEmpty(password.text))
            {
                Alerts.GenericMessage("Please enter your username and password");
                return;
            }

            SDK_Manager gctrl = SDK_Manager.Instance;
            gctrl.userName = username.text.Trim();
            gctrl.loading.SetActive(true);

            Login login = gctrl.GetComponent<Login>();
            login.pass = password.text;
            login.Execute(delegate (Login result)
            {
                gctrl.loading.SetActive(false);
                if (!string.IsNullOrEmpty(result.error))
                {
                    Alerts.GenericMessage(result.error);
                    return;
                }
                password.text = string.Empty;
                ObscuredPrefs.SetString("SessionID", gctrl.sessionID);
                gctrl.BranchSetIdenity();
                gctrl.CheckRegion();
            });
        }
    }
}
