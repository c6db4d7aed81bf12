/*
 * Starts the SDK and holds the player's session. Start initializes the scene's menus in a fixed
 * order, checks the app version, resends stored failed posts, then resumes a saved session or
 * opens register or login. Every session passes through CheckRegion, which asks for the region,
 * then for game information. That fills the player fields and the server-time sync, then connects
 * the lobby and menus. Static helpers for logging, sounds, relative times, pictures, ads and
 * invite links all use Instance.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;
using CodeStage.AntiCheat.ObscuredTypes;

namespace SolneVo
{
    /// <summary>
    /// The SDK's entry: lives on the SolneVo object beside SolneVoSettings, MultiplayerManager,
    /// RecordingManager, PushNotificationManager and every API component, and starts the SDK.
    /// </summary>
    public class SDK_Manager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. Debug tolerates a null Instance; the other static helpers need Awake to
        /// have run.
        /// </summary>
        public static SDK_Manager Instance;

        /// <summary>
        /// The game selected by the player (games with a game selection menu).
        /// </summary>
        public static string SelectedGame;
        /// <summary>
        /// Set by LobbyMenu.ChallengeFriend and cleared again when a game is chosen.
        /// </summary>
        public static Action<string> OnGameSelected;

        [Serializable]
        public class Sounds
        {
            public AudioClip friendCameOnline;
            public AudioClip nonFriendCameOnline;
        }

        [Header("Scene")]
        public Alerts alerts;
        public BottomBarScript bottomBar;
        public TopBarScript topBar;
        public ExtendedMenu extendedMenu;
        public FriendsMenu friendsMenu;
        public NotificationsMenu_CD notificationsMenu;
        public PlacedMenu placedMenu;
        public RegisterMenu registerMenu;
        public LoginMenu loginMenu;
        public LobbyMenu lobbyMenu;
        public DetailedMatchResult detailedMatchResult;
        public GameObject loading;
        public AudioSource fxSource;
        public Sounds sounds;
        public bool showLogin = true;

        [Header("Player")]
        public string userName;
        public string sessionID;
        public int memberID;
        public string memberName;
        public string avatarUrl;
        public string flagUrl;
        public int freePoints;
        public int matchPoints;
        public int rewardPoints;
        public int cash;
        /// <summary>
        /// Overwritten by CheckRegion with the server's region or the settings override.
        /// </summary>
        public int region = 1;
        public int currentPrizeValue;
        public bool isLoggedIn;
        public bool championshipMode;

        /// <summary>
        /// Replaced in Awake by the SolneVoSettings on the same object.
        /// </summary>
        public SolneVoSettings settings;

        /// <summary>
        /// Paired with realtimeAtSync: serverTime adds the real time elapsed since the sync. A
        /// server time of 1000000 taken at realtime 50 reads 1000120 at realtime 170.
        /// </summary>
        private double serverTimeAtSync;
        private float realtimeAtSync;

        public bool debugMode
        {
            get { return settings.debugMode; }
        }

        /// <summary>
        /// The server's unix time, counting on from the last time it was received.
        /// </summary>
        public double serverTime
        {
            get { return serverTimeAtSync + (Time.realtimeSinceStartup - realtimeAtSync); }
        }

        void Awake()
        {
            Instance = this;
            settings = GetComponent<SolneVoSettings>();
        }

        /// <summary>
        /// Each menu's Initialize runs here; LobbyMenu.Instance, for example, is set only by this
        /// call. The version check and the resend coroutine then run alongside the session start.
        /// </summary>
        void Start()
        {
            alerts.Initialize();
            bottomBar.Initialize();
            topBar.Initialize();
            extendedMenu.Initialize();
            friendsMenu.Initialize();
            notificationsMenu.Initialize();
            placedMenu.Initialize();
            GetComponent<RecordingManager>().Initialize();
            registerMenu.Initialize();
            loginMenu.Initialize();
            lobbyMenu.Initialize();
            detailedMatchResult.Initialize();

            GetComponent<VersionChecker>().Execute(VersionChecked);
            StartCoroutine(SendMissedApiCalls());

            // A saved session ID skips login and goes straight to CheckRegion.
            if (ObscuredPrefs.HasKey("SessionID"))
            {
                sessionID = ObscuredPrefs.GetString("SessionID");
                CheckRegion();
            }
            else
            {
                GetComponent<GetLastRedirectedSoftwareVisitorByIp>().Execute(delegate (bool referred, ESP_Info info, string error)
                {
                    // Only a referral with a referrer ID opens the register menu, prefilled with
                    // the referrer; otherwise login opens.
                    if (referred && info != null && !string.IsNullOrEmpty(info.ReferrerID))
                    {
                        ObscuredPrefs.SetString("referrer", info.ReferrerID);
                        registerMenu.referrer = info.ReferrerID;
                        registerMenu.referrerPublicName = info.ReferrerName;
                        registerMenu.referrerPic = info.ReferrerAvatar;
                        MenuManager.Instance.SwitchTo(MenuManager.Instance.register);
                    }
                    else
                    {
                        MenuManager.Instance.SwitchTo(MenuManager.Instance.login);
                    }
                });
            }
        }

        /// <summary>
        /// Application.version and both server versions must parse as System.Version, such as
        /// 1.2.0; a lone number makes the constructor throw. The minimum is checked first: app 1.2
        /// with minimum 1.3 gets the blocking message with the update link. App 1.4 with minimum
        /// 1.3 and newest 1.5 only hears that an update exists.
        /// </summary>
        void VersionChecked(string error, string earliestAllowedVersion, string mostRecentVersion, string url)
        {
            if (!string.IsNullOrEmpty(error))
            {
                Debug(error);
            }
            else if (new Version(Application.version) < new Version(earliestAllowedVersion))
            {
                Alerts.GenericMessage("This version of " + Application.productName + " is no longer supported, please update the game", () => Application.OpenURL(url));
            }
            else if (new Version(Application.version) < new Version(mostRecentVersion))
            {
                Alerts.GenericMessage("A new version of " + Application.productName + " is available");
            }
        }

        public static void Debug(string msg)
        {
            if (Instance != null && Instance.debugMode)
            {
                UnityEngine.Debug.Log(msg);
            }
        }

        /// <summary>
        /// Keeps a score post that could not reach the server; it is sent again on the next start.
        /// </summary>
        public static void MissedApiCall(string data)
        {
            ObscuredPrefs.SetString("MissedApiCalls", ObscuredPrefs.GetString("MissedApiCalls", string.Empty) + data + "\n");
        }

        IEnumerator SendMissedApiCalls()
        {
            // The key is deleted before resending, so the posts that fail again are appended anew
            // by MissedApiCall. Stored a and b with a failing leaves only a stored.
            string[] calls = ObscuredPrefs.GetString("MissedApiCalls", string.Empty).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            ObscuredPrefs.DeleteKey("MissedApiCalls");
            foreach (string data in calls)
            {
                WWW req = Game.Post(data);
                yield return req;
                Debug("missed api call result: " + req.text);
                if (!string.IsNullOrEmpty(req.error))
                {
                    MissedApiCall(data);
                }
            }
        }

        public static void PlayClip(AudioClip clip)
        {
            if (clip != null)
            {
                Instance.fxSource.PlayOneShot(clip);
            }
        }

        public static void PlayGameFxClip(SolneVoClip clip)
        {
            if (clip != null && clip.clip != null)
            {
                Instance.fxSource.PlayOneShot(clip.clip, clip.volume);
            }
        }

        /// <summary>
        /// Elapsed time is clamped at zero, so stamps in the future read Just now, and the largest
        /// whole unit wins. 90000 seconds gives 1 day ago, 7200 gives 2 hours ago, and 59 gives
        /// Just now.
        /// </summary>
        public static string TimeSpanFromUnixTimeStamp(string timeStamp)
        {
            TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, Instance.serverTime - double.Parse(timeStamp)));
            if (span.TotalDays >= 1)
            {
                return (int)span.TotalDays + (span.TotalDays >= 2 ? " days ago" : " day ago");
            }
            if (span.TotalHours >= 1)
            {
                return (int)span.TotalHours + (span.TotalHours >= 2 ? " hours ago" : " hour ago");
            }
            if (span.TotalMinutes >= 1)
            {
                return (int)span.TotalMinutes + (span.TotalMinutes >= 2 ? " minutes ago" : " minute ago");
            }
            return "Just now";
        }

        public static bool DidOneDayPassedFromUnixTimeStamp(string timeStamp)
        {
            return Instance.serverTime - double.Parse(timeStamp) >= 24 * 60 * 60;
        }

        /// <summary>
        /// The multiplayer connection is dropped before the new session is stored and checked.
        /// </summary>
        public void ReceiveSid(string sid)
        {
            // a player logged in before is no longer in the lobby
            MultiplayerManager.Instance.DisconnectSmartFox(false);
            sessionID = sid;
            ObscuredPrefs.SetString("SessionID", sid);
            CheckRegion();
        }

        /// <summary>
        /// Runs two requests in sequence, each failure going to SessionFailed. On success the
        /// player fields are set before isLoggedIn, then the lobby connection, menus and share
        /// check follow. Device registration for pushes runs only when push notices are enabled.
        /// </summary>
        public void CheckRegion()
        {
            loading.SetActive(true);
            GetComponent<CheckRegion>().Execute(delegate (int serverRegion, string ipCountryName, string ipCountryFlag, string error)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    SessionFailed(error);
                    return;
                }
                // DontOverride keeps the server's region; any other override is used as the region
                // number.
                region = settings.regionOverride == SolneVoSettings.Region.DontOverride ? serverRegion : (int)settings.regionOverride;
                GetComponent<GameInformation>().Execute(delegate (GameInformation info)
                {
                    if (!string.IsNullOrEmpty(info.error))
                    {
                        SessionFailed(info.error);
                        return;
                    }
                    SetPlayerInformation(info.result);
                    isLoggedIn = true;
                    loading.SetActive(false);
                    Alerts.Instance.PlayerLoggedIn();
                    MultiplayerManager.Instance.ConnectSmartFox();
                    MenuManager.Instance.RegionChecked();
                    ExtendedMenu.Instance.CheckShareTheLove();
                    if (settings.pushNotificationsEnabled)
                    {
                        GetComponent<SetPushwooshHwid>().Execute(null);
                    }
                });
            });
        }

        /// <summary>
        /// Before a first login in this run, the saved session is dropped and login opens. A
        /// "Connection error", the text request components give to transport failures, keeps the
        /// saved ID. After a login, only the message is shown.
        /// </summary>
        void SessionFailed(string error)
        {
            loading.SetActive(false);
            Alerts.GenericMessage(error);
            if (!isLoggedIn)
            {
                if (error != "Connection error")
                {
                    ObscuredPrefs.DeleteKey("SessionID");
                }
                MenuManager.Instance.SwitchTo(MenuManager.Instance.login);
            }
        }

        /// <summary>
        /// A quiet refresh: errors are only logged, and the bottom bar is reset only when asked.
        /// </summary>
        public void GetPlayerInformation(bool updateBottomBar)
        {
            GetComponent<GameInformation>().Execute(delegate (GameInformation info)
            {
                if (!string.IsNullOrEmpty(info.error))
                {
                    Debug(info.error);
                    return;
                }
                SetPlayerInformation(info.result);
                if (updateBottomBar)
                {
                    BottomBarScript.Instance.ResetPoints();
                }
            });
        }

        /// <summary>
        /// Gets the player's points from the server, then hands them on: (match points, free points, reward points, money).
        /// </summary>
        public void CheckPlayerGamePoints(Action onError, Action<int, int, int, int> onComplete)
        {
            GetComponent<GameInformation>().Execute(delegate (GameInformation info)
            {
                if (!string.IsNullOrEmpty(info.error))
                {
                    loading.SetActive(false);
                    Alerts.GenericMessage(info.error);
                    if (onError != null)
                    {
                        onError();
                    }
                    return;
                }
                SetPlayerInformation(info.result);
                onComplete(matchPoints, freePoints, rewardPoints, cash);
            });
        }

        /// <summary>
        /// The numeric fields must hold integers for int.Parse. Cash is cut toward zero, so 12.75
        /// gives 12. Pictures are fetched again only when their URL changed since the last call.
        /// </summary>
        void SetPlayerInformation(GameInformationResult result)
        {
            userName = result.Username;
            memberName = result.Name;
            memberID = int.Parse(result.MemberID);
            freePoints = int.Parse(result.FreePlayPoints);
            matchPoints = int.Parse(result.MatchPoints);
            rewardPoints = int.Parse(result.RewardPoints);
            cash = (int)double.Parse(result.ChallengeTournamentsWinnings);
            serverTimeAtSync = result.ServerTime;
            realtimeAtSync = Time.realtimeSinceStartup;
            if (avatarUrl != result.Avatar)
            {
                avatarUrl = result.Avatar;
                GetPic(avatarUrl, delegate (Sprite sprite) { BottomBarScript.Instance.playerPic.sprite = sprite; });
            }
            if (flagUrl != result.CountryFlag)
            {
                flagUrl = result.CountryFlag;
                GetPic(flagUrl, delegate (Sprite sprite) { BottomBarScript.Instance.playerFlag.sprite = sprite; });
            }
        }

        /// <summary>
        /// Downloads a picture; a path without a host is on the SolneVo server.
        /// </summary>
        public void GetPic(string url, Action<Sprite> onComplete)
        {
            // An empty URL does nothing and never calls back. Any URL starting with http is used
            // as given; other paths such as img/a.png get the server name and a slash in front.
            if (!string.IsNullOrEmpty(url))
            {
                StartCoroutine(GetPicRoutine(url.StartsWith("http") ? url : Game.ServerName + "/" + url, onComplete));
            }
        }

        /// <summary>
        /// onComplete runs only on success, and the request is disposed either way.
        /// </summary>
        IEnumerator GetPicRoutine(string url, Action<Sprite> onComplete)
        {
            WWW req = new WWW(url);
            yield return req;
            if (!string.IsNullOrEmpty(req.error))
            {
                Debug("picture " + url + ": " + req.error);
            }
            else
            {
                Texture2D texture = req.texture;
                onComplete(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
            }
            req.Dispose();
        }

        public void PrepareAd(GameObject button)
        {
            // The button shows only when ads are enabled, no match has set DontShowAd, and an ad
            // is ready.
            button.SetActive(settings.adsEnabled && !MultiplayerManager.DontShowAd && Advertisement.IsReady());
        }

        public void ShowAd()
        {
            ShowOptions options = new ShowOptions();
            // Only a watched-to-the-end ad is reported to the server. A confirmed reward opens the
            // reward panel and refreshes the points with the bottom bar reset.
            options.resultCallback = delegate (ShowResult result)
            {
                if (result != ShowResult.Finished)
                {
                    return;
                }
                GetComponent<UnityAdsClicked>().Execute(delegate (string error, bool success)
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Alerts.GenericMessage(error);
                    }
                    else if (success)
                    {
                        Alerts.Instance.adReward.SetActive(true);
                        GetPlayerInformation(true);
                    }
                });
            };
            Advertisement.Show(options);
        }

        public void BranchSetIdenity()
        {
            // Needs memberID from SetPlayerInformation; before that it sends 0.
            Branch.setIdentity(memberID.ToString());
        }

        public void BranchLogout()
        {
            Branch.logout();
        }

        /// <summary>
        /// The link points at invite/ plus the member ID. onUrl runs only on success, and an error
        /// is shown as a message instead.
        /// </summary>
        public void BranchGenerateUrl(Action<string> onUrl)
        {
            BranchUniversalObject content = new BranchUniversalObject();
            content.canonicalIdentifier = "invite/" + memberID;
            content.title = Application.productName;
            content.contentDescription = memberName + " is inviting you to play " + Application.productName;
            BranchLinkProperties link = new BranchLinkProperties();
            link.feature = "invite";
            link.channel = "share";
            Branch.getShortURL(content, link, delegate (string url, string error)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    Alerts.GenericMessage(error);
                }
                else
                {
                    onUrl(url);
                }
            });
        }
    }
}
