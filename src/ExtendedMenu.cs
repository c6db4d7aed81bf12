/*
 * Runs a settings-style menu with three panels (main, themes, share) and a saved background theme.
 * It also handles logout, invite sharing by e-mail, SMS, Facebook or tweet, and a championship
 * toggle. Initialize must run first: it sets the static Instance and applies the stored theme to
 * both the background and loading images. Open and Close switch panels, and every enable resets to
 * the main panel. Each share action asks SDK_Manager for an invite URL and builds its message
 * inside that callback, so nothing opens until the URL arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;

namespace SolneVo
{
    public class ExtendedMenu : Menu
    {
        /// <summary>
        /// Static handle assigned in Initialize; it is null until Initialize has run.
        /// </summary>
        public static ExtendedMenu Instance;

        public GameObject main;
        public GameObject themes;
        public GameObject shareTheLove;

        public Image background;
        public Image loading;

        /// <summary>
        /// Indexed by theme number, so the saved "Theme" value and any ChooseTheme argument must be
        /// valid indices into this array.
        /// </summary>
        public Sprite[] backgrounds;

        public GameObject logoutButton;

        /// <summary>
        /// Shown only when the EspAllowed check in CheckShareTheLove reports true; Initialize hides
        /// them first.
        /// </summary>
        public GameObject[] shareLeadersOnly;
        public GameObject[] shareMobileOnly;

        public void Initialize ()
        {
            Instance = this;
            // The theme index is kept in ObscuredPrefs under "Theme", and 0 is used when nothing
            // was saved, so a fresh install shows backgrounds[0].
            background.sprite = backgrounds[ObscuredPrefs.GetInt("Theme", 0)];
            // The loading image always takes the same sprite as the background, so both screens
            // follow the theme.
            loading.sprite = background.sprite;
            logoutButton.SetActive(SDK_Manager.Instance.showLogin);
            // Hidden by default; only a true result from CheckShareTheLove turns them back on.
            foreach (var shLead in shareLeadersOnly)
                shLead.SetActive(false);
		}

        public void CheckShareTheLove ()
        {
            // With allowESP off, no request is made and the leader-only objects keep their current
            // state.
            if (SDK_Manager.Instance.settings.allowESP)
            {
                SDK_Manager.Instance.GetComponent<EspAllowed>().Execute(delegate (bool result, string error)
                {
                    // The error argument is ignored; the objects simply follow the result flag, so
                    // false hides them again.
                    foreach (var shLead in shareLeadersOnly)
                        shLead.SetActive(result);
                });
            }
        }

        protected override void OnEnable ()
		{
			base.OnEnable ();
			// Each time the menu becomes active it falls back to the main panel instead of the
			// panel left open last time.
			Close ();
		}

		public void Open (GameObject objectToOpen)
		{
			themes.SetActive (false);
			main.SetActive (false);
            shareTheLove.SetActive (false);
			// Hiding all three panels first and showing the target last means objectToOpen ends up
			// visible even when it is one of those three.
			objectToOpen.SetActive (true);
		}

		public void Close ()
		{
			themes.SetActive (false);
            shareTheLove.SetActive (false);
			main.SetActive (true);
		}

		public void ChooseTheme (int themeIndex)
		{
			// The change applies at once and is saved, so Initialize restores the same theme on
			// the next run.
			background.sprite = backgrounds [themeIndex];
			loading.sprite = background.sprite;
			ObscuredPrefs.SetInt("Theme", themeIndex);
		}

        public void Logout ()
        {
            // The session ID is captured now so that endSession acts only if the same session is
            // still current when it finally runs. For example, if a new login has replaced the ID
            // in the meantime, the server logout is skipped.
            string sid = SDK_Manager.Instance.sessionID;
            System.Action endSession = delegate
            {
                if (SDK_Manager.Instance.sessionID == sid)
                {
                    SDK_Manager.Instance.GetComponent<Logout>().Execute(null);
                    // Clearing the ID marks this session as ended, so a later endSession with the
                    // same sid finds no match and does nothing.
                    SDK_Manager.Instance.sessionID = string.Empty;
                }
            };
            if (SDK_Manager.Instance.settings.pushNotificationsEnabled)
            {
                // the device is unset while the session still holds; the session ends after that
                SDK_Manager.Instance.GetComponent<UnsetPushwooshHwid>().Execute(delegate { endSession(); });
            }
            else
            {
                // Without push notifications, the session ends right away.
                endSession();
            }

            // Local cleanup runs at once and does not wait for the server calls above to answer.
            ObscuredPrefs.DeleteKey("SessionID");
            ObscuredPrefs.DeleteKey("referrer");

            SDK_Manager.Instance.isLoggedIn = false;

            MultiplayerManager.Instance.DisconnectSmartFox(false);
            TopBarScript.Instance.gameObject.SetActive(false);
            BottomBarScript.Instance.gameObject.SetActive(false);

            SDK_Manager.Instance.BranchLogout();

            // Switching to the login menu happens last, after the bars are hidden and the
            // multiplayer connection is dropped.
            MenuManager.Instance.SwitchTo(MenuManager.Instance.login);
        }

        public void Email()
        {
            SDK_Manager.Instance.BranchGenerateUrl(delegate (string url)
            {
                // The body is percent-encoded with EscapeDataString, so the URL's own ? and &
                // characters cannot break the mailto query.
                Application.OpenURL("mailto:?subject=Invitation to Play " + Application.productName + "&body=" + System.Uri.EscapeDataString(SDK_Manager.Instance.memberName + " is inviting you to play " + Application.productName + ". Download it now via this link " + url));
            });
        }

        public void SMS()
        {
            SDK_Manager.Instance.BranchGenerateUrl(delegate (string url)
            {
                Application.OpenURL("sms:?body=" + System.Uri.EscapeDataString(SDK_Manager.Instance.memberName + " is inviting you to play " + Application.productName + ". Download it now via this link " + url));
            });
        }

        public void Facebook()
        {
            SDK_Manager.Instance.BranchGenerateUrl(delegate (string url)
            {
                // There are three paths: initialized and logged in shares at once; initialized but
                // logged out logs in first; not initialized runs FB.Init and then takes one of the
                // same two paths.
                if (FB.IsInitialized)
                {
                    if (FB.IsLoggedIn)
                    {
                        FacebookFeed(url);
                    }
                    else
                    {
                        LoginFacebook(url);
                    }
                }
                else
                {
                    FB.Init(delegate ()
                    {
                        if (!FB.IsLoggedIn)
                            LoginFacebook(url);
                        else
                            FacebookFeed(url);
                    });
                }
            });
        }

        void LoginFacebook(string url)
        {
            List<string> perms = new List<string>() { "public_profile", "email", "user_friends", "user_birthday" };
            FB.LogInWithReadPermissions(perms, (ILoginResult result) =>
            {
                string errorMessage = string.Empty;
                // The checks run in order: error text, then cancellation, then a non-empty raw
                // result, which counts as success and shares. Anything else becomes an error
                // message.
                if (result != null)
                {
                    if (!string.IsNullOrEmpty(result.Error))
                    {
                        errorMessage = result.Error;
                    }
                    else if (result.Cancelled)
                    {
                        errorMessage = "Connection to Facbook cancelled";
                    }
                    else if (!string.IsNullOrEmpty(result.RawResult))
                    {
                        FacebookFeed(url);
                    }
                    else
                    {
                        errorMessage = "Response from Facebook is empty";
                    }
                }
                else
                {
                    errorMessage = "Failed to connect to Facebook";
                }

                // Only failure branches set errorMessage, so a successful login shows no alert.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    Alerts.GenericMessage(errorMessage);
                }
            });
        }

        void FacebookFeed(string url)
        {
            // The share callback is empty, so the outcome of the share is not reported anywhere.
            FB.ShareLink(new System.Uri(url), "Become a SolneVo member", "Try this cool game " + Application.productName + " where you can compete against your friends", callback: delegate (IShareResult res)
            {
            });
        }

        public void Twitter()
        {
            SDK_Manager.Instance.BranchGenerateUrl(delegate (string url)
            {
                var tweet_link = "http://twitter.com/intent/tweet";
                var lang = "en";
                // The tweet text and URL are percent-encoded together, and the language parameter
                // is fixed to English.
                Application.OpenURL(tweet_link + "?text=" + System.Uri.EscapeDataString("Try this cool game " + Application.productName + " " + url) + "&lang=" + WWW.EscapeURL(lang));
            });
        }

        public void ToggleChampionship()
        {
            var sdk = SDK_Manager.Instance;
            // The flag is flipped first and the region then follows it: on pins regionOverride to
            // Region1, and off removes the override.
            sdk.championshipMode = !sdk.championshipMode;
            if (sdk.championshipMode)
            {
                sdk.settings.regionOverride = SolneVoSettings.Region.Region1;
            }
            else
            {
                sdk.settings.regionOverride = SolneVoSettings.Region.DontOverride;
            }
            // These run after the settings change, so both see the new championship flag and
            // override.
            MultiplayerManager.Instance.ToggleChampionship();
            SDK_Manager.Instance.CheckRegion();
        }
    }
}
