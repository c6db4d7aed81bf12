/*
 * Drives the game's popup layer: challenge requests sent, received, declined or refused, prize
 * selection for online and offline challenges, generic messages, a yes/no dialog and the in-game
 * pause/quit dialog. The static helpers all go through Instance, which Initialize sets, so
 * Initialize must run before any of them. The online flow begins with SelectOnlinePrize, which
 * checks balances and shows the "sent" popup. It then either hands the request to
 * MultiplayerManager or, for an AI opponent, starts FakeLoadingForAiRoutine. That routine later
 * starts a match or raises the "received" popup as a counter offer. Callbacks are kept in private
 * fields, run once when their dialog closes and then cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SolneVo;
using UnityEngine.UI;
using UnityEngine;

namespace SolneVo
{
    public class Alerts : MonoBehaviour
    {
        /// <summary>
        /// Singleton reference assigned by Initialize; every static method dereferences it, so
        /// calling them before Initialize throws a null reference.
        /// </summary>
        public static Alerts Instance;

        public GameObject selectPrize;
        public Text requestSentMsg;
        public Image requestSentImage;
        public Image requestSentAvatar;
        public Text requestReceivedMsg;
        public Image requestReceivedImage;
        public Image requestReceivedAvatar;
        [SerializeField]
        private Sprite spriteEnergy, sprite1, sprite5, sprite10, sprite20;
        public Text requestDeclinedMsg;
        public Text cantSendRequestMsg;
        public Text offlinerequestSent;
        public GameObject selectPrizeOffline;
        public GameObject cantLogin;
        public GameObject competitorNoLongerAvailable;
        public Text genericMessage;
        /// <summary>
        /// Objects shown only when the SDK region is US and hidden otherwise, toggled each time
        /// PlayerLoggedIn runs.
        /// </summary>
        public GameObject[] region2Objects;

        public Text pauseMessage;

        public YesNoMessageParameters yes_no;
        public GameObject adReward;

        /// <summary>
        /// Member id of the online opponent; SelectOnlinePrize sends the challenge to it and also
        /// matches it against the active AI players' member ids.
        /// </summary>
        internal string selectedOnlineFriendMid;
        internal string selectedOnlineFriendName;
        /// <summary>
        /// True when the current opponent is an AI player; it routes cancel, refuse and accept
        /// through CancelAiRequests and the fake-loading routine instead of the server calls.
        /// </summary>
        internal bool aiPlayer;
        internal string selectedOfflineFriendMid;
        internal string selectedOfflineFriendName;
        /// <summary>
        /// Set by ModifyOnlineChallenge and CounterOnlineChallenge so the next SelectOnlinePrize
        /// calls ModifyChallengeRequest instead of ChallengeOnlineFriend; cleared after sending or
        /// by ClosePopup.
        /// </summary>
        internal bool modifyingOnlineChallenge;
        /// <summary>
        /// AI opponent found by SelectOnlinePrize; FakeLoadingForAiRoutine and the AI branches of
        /// OnlineChallengereceived and AcceptOnlineChallenge read it, and CancelAiRequests(false)
        /// clears it.
        /// </summary>
        internal Friend selectedAiPlayer;

        [SerializeField]
        private Text error;

        /// <summary>
        /// One-shot callbacks for the generic message, the pause dialog and the yes/no buttons;
        /// each is nulled after it runs or when a new dialog replaces it.
        /// </summary>
        private Action onGenericMessageClose, pauseMessageOnContinuePlaying, onYes, onNo;

        /// <summary>
        /// True while the pause dialog shows the refund text; FixedUpdate watches it so it can
        /// switch the text once scoring has started.
        /// </summary>
        private bool pauseActiveCancelMatch;

        /// <summary>
        /// Must be called before any static helper; it also shows or hides the debug error text
        /// based on the SDK's debug mode.
        /// </summary>
        public void Initialize()
        {
            Instance = this;

            if (error)
            {
                error.gameObject.SetActive(SDK_Manager.Instance.debugMode);
            }
        }

        void FixedUpdate()
        {
            // a tweak
            // since during the OnApplicationPause method in NetworkManager in certain conditions I need to stop Time.timeScale
            // and I use PauseMessage right after and if I cancel match (exit to menu) Time.timeScale will stay 0 and everything breaks
            // so this is a patch
            if (pauseActiveCancelMatch && pauseMessage.gameObject.activeInHierarchy)
            {
                // A real-time match switches to the "you will lose" text only once both scores are
                // nonzero. For example, PlayerScore 3 with CompetitorScore 0 keeps the refund
                // text. A get-matched-later game switches as soon as the player's own score is
                // nonzero. Clearing the flag makes the switch happen once.
                if (MultiplayerManager.RealTimeMatch)
                {
                    if (MultiplayerManager.PlayerScore != 0 && MultiplayerManager.CompetitorScore != 0)
                    {
                        pauseActiveCancelMatch = false;
                        pauseMessage.text = "Are you sure you want to quit? You will lose this match";
                    }
                }
                else
                {
                    if (MultiplayerManager.GetMatchedLater && MultiplayerManager.PlayerScore != 0)
                    {
                        pauseActiveCancelMatch = false;
                        pauseMessage.text = "Are you sure you want to quit? You will lose this match";
                    }
                }
            }
        }

        /// <summary>
        /// Runs after login; each region-specific object is active only for the US region.
        /// </summary>
        public void PlayerLoggedIn()
        {
            foreach (GameObject go in region2Objects)
            {
                go.SetActive(SDK_Manager.Instance.region == NetworkRegion.US);
            }
        }

        /// <summary>
        /// Closes one thing per call, in priority order: a received request is refused, a sent
        /// request is cancelled, otherwise all popups are hidden. It returns false only when none
        /// of these popups is open.
        /// </summary>
        public static bool CloseActiveRequest()
        {
            bool closedPopup = true;
            // Popups are Text components whose parent GameObject is the panel, so the panel's own
            // active flag is what is tested and toggled.
            if (Instance.requestReceivedMsg.transform.parent.gameObject.activeSelf)
            {
                Instance.RefuseOnlineChallenge();
            }
            else if (Instance.requestSentMsg.transform.parent.gameObject.activeSelf)
            {
                Instance.CancelOnlineRequest();
            }
            else if (Instance.IsAnyPopupOpened())
            {
                Instance.CloseAnyPopup();
            }
            else
            {
                closedPopup = false;
            }

            return closedPopup;
        }

        /// <summary>
        /// Hides every request, message and prize panel plus the notification match-result view;
        /// the pause, yes/no, offline prize and ad-reward panels are left as they are.
        /// </summary>
        public void CloseAnyPopup()
        {
            requestSentMsg.transform.parent.gameObject.SetActive(false);
            requestReceivedMsg.transform.parent.gameObject.SetActive(false);
            requestDeclinedMsg.transform.parent.gameObject.SetActive(false);
            cantSendRequestMsg.transform.parent.gameObject.SetActive(false);
            offlinerequestSent.transform.parent.gameObject.SetActive(false);
            selectPrize.SetActive(false);
            cantLogin.SetActive(false);
            genericMessage.transform.parent.gameObject.SetActive(false);
            competitorNoLongerAvailable.SetActive(false);
            NotificationsMenu_CD.Instance.detailedMatchResult.gameObject.SetActive(false);
        }

        /// <summary>
        /// Graphic.IsActive is true only when the Text is enabled and active in the hierarchy, so
        /// each check is true when the Text's panel is shown; cantLogin and
        /// competitorNoLongerAvailable are not among the panels checked.
        /// </summary>
        public bool IsAnyPopupOpened()
        {
            //combine all popups into 1
            return requestSentMsg.IsActive() ||
               requestReceivedMsg.IsActive() ||
               requestDeclinedMsg.IsActive() ||
               cantSendRequestMsg.IsActive() ||
               offlinerequestSent.IsActive() ||
               selectPrize.activeSelf ||
               genericMessage.IsActive();
        }

        public bool IsAnyActivePopupOpened()
        {
            return requestSentMsg.IsActive() && requestReceivedMsg.IsActive() && selectPrize.activeSelf;
        }

        /// <summary>
        /// Maps a prize value to its icon. Any other value, such as 2 or 50, hits the default case
        /// and leaves the image's current sprite unchanged.
        /// </summary>
        public void SetImage(Image image, int prize)
        {
            switch (prize)
            {
                case 0:
                    image.sprite = spriteEnergy;
                    break;
                case 1:
                    image.sprite = sprite1;
                    break;
                case 5:
                    image.sprite = sprite5;
                    break;
                case 10:
                    image.sprite = sprite10;
                    break;
                case 20:
                    image.sprite = sprite20;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Closing any popup also ends a pending modify or counter, so the next prize selection
        /// sends a fresh challenge.
        /// </summary>
        public void ClosePopup(GameObject popup)
        {
            if (modifyingOnlineChallenge)
            {
                modifyingOnlineChallenge = false;
            }

            popup.SetActive(false);
        }

        /// <summary>
        /// The panel is hidden before the callback runs, and the callback is then cleared so a
        /// later close cannot run it a second time.
        /// </summary>
        public void CloseGenericMessage()
        {
            genericMessage.transform.parent.gameObject.SetActive(false);

            if (onGenericMessageClose != null) onGenericMessageClose();
            onGenericMessageClose = null;
        }

        /// <summary>
        /// Clears any earlier callback first so closing this message cannot run a callback left by
        /// a previous message.
        /// </summary>
        public static void GenericMessage(string msg)
        {
            Instance.onGenericMessageClose = null;
            Instance.genericMessage.text = msg;
            Instance.genericMessage.transform.parent.gameObject.SetActive(true);
        }

        /// <summary>
        /// A null onOkay behaves exactly like the single-argument overload.
        /// </summary>
        public static void GenericMessage(string msg, Action onOkay)
        {
            Instance.onGenericMessageClose = null;
            Instance.genericMessage.text = msg;
            Instance.genericMessage.transform.parent.gameObject.SetActive(true);

            if (onOkay != null)
            {
                Instance.onGenericMessageClose = onOkay;
            }
        }

        /// <summary>
        /// Writes only to the debug text and does nothing if that field is unassigned.
        /// </summary>
        public static void Error(string msg)
        {
            if (Instance.error)
            {
                Instance.error.text = msg;
            }
        }

        /// <summary>
        /// Closes the bottom bar's free-points prompt before asking the SDK to show an ad.
        /// </summary>
        public void ShowAd()
        {
            BottomBarScript.Instance.CloseNeeMoreFreePoints();
            SDK_Manager.Instance.ShowAd();
        }

        /// <summary>
        /// Acts only if the pause panel is not already open, so repeated calls do not pause the
        /// game twice. It pauses through OnBackButtonPressed(true), shows the GUI camera with its
        /// audio listener turned off, and opens the panel.
        /// </summary>
        public static void PauseMessage()
        {
            if (!Instance.pauseMessage.transform.parent.gameObject.activeSelf)
            {
                MenuManager.Instance.game.OnBackButtonPressed(true);
                MenuManager.Instance.guiCamera.GetComponent<AudioListener>().enabled = false;
                MenuManager.Instance.guiCamera.SetActive(true);
                Instance.pauseMessage.transform.parent.gameObject.SetActive(true);

                // The text depends on the match state. A real-time match shows the refund text
                // while either score is 0 and the lose text otherwise. Otherwise, a non-empty
                // ChallengeRequestID means the fee is paid. A get-matched-later game gives a
                // refund only at player score 0. Any other game just asks for confirmation.
                if (MultiplayerManager.RealTimeMatch)
                {
                    if (MultiplayerManager.PlayerScore == 0 || MultiplayerManager.CompetitorScore == 0)
                    {
                        Instance.pauseActiveCancelMatch = true;
                        Instance.pauseMessage.text = "If you quit now you will cancel the match and get a refund";
                    }
                    else
                    {
                        Instance.pauseMessage.text = "Are you sure you want to quit? You will lose this match";
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(MultiplayerManager.ChallengeRequestID))
                    {
                        Instance.pauseMessage.text = "You already paid the fee, if you quit now your current score will be posted";
                    }
                    else
                    {
                        if (MultiplayerManager.GetMatchedLater)
                        {
                            if (MultiplayerManager.PlayerScore == 0)
                            {
                                Instance.pauseActiveCancelMatch = true;
                                Instance.pauseMessage.text = "If you quit now you will cancel the match and get a refund";
                            }
                            else
                            {
                                Instance.pauseMessage.text = "You already paid the fee, if you quit now your current score will be posted";
                            }
                        }
                        else
                        {
                            Instance.pauseMessage.text = "Are you sure you want to quit?";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, it opens the panel even if it is already shown and
        /// does not call OnBackButtonPressed. It stores onContinuePlay for ContinuePlaying to run,
        /// then picks the text by the same rules.
        /// </summary>
        public static void PauseMessage(Action onContinuePlay)
        {
            MenuManager.Instance.guiCamera.GetComponent<AudioListener>().enabled = false;
            MenuManager.Instance.guiCamera.SetActive(true);

            Instance.pauseMessageOnContinuePlaying = onContinuePlay;

            Instance.pauseMessage.transform.parent.gameObject.SetActive(true);

            if (MultiplayerManager.RealTimeMatch)
            {
                if (MultiplayerManager.PlayerScore == 0 || MultiplayerManager.CompetitorScore == 0)
                {
                    Instance.pauseActiveCancelMatch = true;
                    Instance.pauseMessage.text = "If you quit now you will cancel the match and get a refund";
                }
                else
                {
                    Instance.pauseMessage.text = "Are you sure you want to quit? You will lose this match";
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(MultiplayerManager.ChallengeRequestID))
                {
                    Instance.pauseMessage.text = "You already paid the fee, if you quit now your current score will be posted";
                }
                else
                {
                    if (MultiplayerManager.GetMatchedLater)
                    {
                        if (MultiplayerManager.PlayerScore == 0)
                        {
                            Instance.pauseActiveCancelMatch = true;
                            Instance.pauseMessage.text = "If you quit now you will cancel the match and get a refund";
                        }
                        else
                        {
                            Instance.pauseMessage.text = "You already paid the fee, if you quit now your current score will be posted";
                        }
                    }
                    else
                    {
                        Instance.pauseMessage.text = "Are you sure you want to quit?";
                    }
                }
            }
        }

        /// <summary>
        /// Hides the GUI camera and restores its audio listener. While the game menu is active, it
        /// runs the stored callback before resuming through OnBackButtonPressed(false). The
        /// callback is cleared either way.
        /// </summary>
        public void ContinuePlaying()
        {
            MenuManager.Instance.guiCamera.SetActive(false);
            MenuManager.Instance.guiCamera.GetComponent<AudioListener>().enabled = true;

            if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
            {
                if (pauseMessageOnContinuePlaying != null)
                {
                    pauseMessageOnContinuePlaying();
                }

                MenuManager.Instance.game.OnBackButtonPressed(false);
            }

            pauseMessageOnContinuePlaying = null;
            pauseMessage.transform.parent.gameObject.SetActive(false);
        }

        public void QuitMatch()
        {
            MenuManager.Instance.guiCamera.SetActive(false);
            MenuManager.Instance.guiCamera.GetComponent<AudioListener>().enabled = true;

            //a tweak
            //try to surrender while the game is paused
            //it is needed due to a tournament implementation and how it interacts with surrender in the real time match normally
            //so normally during the real time game you surrender when you're exiting the game inside NetworkManager.Unregister
            //so the game speed is set to normal first
            Time.timeScale = 1;


            // Pause state is reset before surrendering so FixedUpdate stops rewriting the text and
            // ContinuePlaying cannot later run a stale callback.
            Instance.pauseActiveCancelMatch = false;
            Instance.pauseMessageOnContinuePlaying = null;
            Instance.pauseMessage.transform.parent.gameObject.SetActive(false);

            // The match-ending calls run only while the game menu is the active one; from any
            // other menu, quitting just closes the dialog.
            if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
            {
                MultiplayerManager.Instance.SetDontShowAd();

                //a tweak
                //so now when you're in the real time match/android tournament match and exit from in-game pause menu, 2 ACTIONS will be excuted:
                //1)You Surrender , 2)You Exit game.
                if (MultiplayerManager.RealTimeMatch)
                {
                    MultiplayerManager.Instance.Surrender();
                }
                else
                {
                    // A non-real-time game posts the player's current score through GameUpdate,
                    // which matches the "your current score will be posted" text shown in the
                    // pause dialog.
                    MultiplayerManager.Instance.GameUpdate(MultiplayerManager.PlayerScore, true);
                }
            }
        }

        /// <summary>
        /// Opens the shared dialog and stores both callbacks, replacing any earlier pair. A quit
        /// message shows the continue and quit buttons; any other message shows yes and no.
        /// </summary>
        public static void Yes_No(string text, bool isQuitMessage, Action yes, Action no)
        {
            Instance.yes_no.yes_no_gameObject.SetActive(true);
            Instance.yes_no.isQuitMessage = isQuitMessage;
            Instance.yes_no.yes_no_text.text = text;
            Instance.onYes = yes;
            Instance.onNo = no;

            if (Instance.yes_no.isQuitMessage)
            {
                Instance.yes_no.continuePlayingButton.SetActive(true);
                Instance.yes_no.quitButton.SetActive(true);
                Instance.yes_no.yesButton.SetActive(false);
                Instance.yes_no.noButton.SetActive(false);
            }
            else
            {
                Instance.yes_no.continuePlayingButton.SetActive(false);
                Instance.yes_no.quitButton.SetActive(false);
                Instance.yes_no.yesButton.SetActive(true);
                Instance.yes_no.noButton.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the dialog and runs only onYes; both callbacks are then cleared so the unused one
        /// cannot fire on a later press.
        /// </summary>
        public void Yes()
        {
            Instance.yes_no.yes_no_gameObject.SetActive(false);

            if (onYes != null)
            {
                onYes();
            }

            onYes = null;
            onNo = null;
        }

        /// <summary>
        /// Mirror of Yes: runs only onNo, then clears both callbacks.
        /// </summary>
        public void No()
        {
            Instance.yes_no.yes_no_gameObject.SetActive(false);

            if (onNo != null)
            {
                onNo();
            }

            onYes = null;
            onNo = null;
        }

        /// <summary>
        /// For an AI opponent, this stops the fake-loading routine and forgets the AI. For a human
        /// opponent, it asks MultiplayerManager to cancel the challenge request.
        /// </summary>
        public void CancelOnlineRequest()
        {
            requestSentMsg.transform.parent.gameObject.SetActive(false);

            if (aiPlayer)
            {
                CancelAiRequests(false);
            }
            else
            {
                MultiplayerManager.Instance.CancelChallengeRequest();
            }
        }

        /// <summary>
        /// For an AI opponent only the routine is stopped; aiPlayer and selectedAiPlayer are kept
        /// so the reopened prize panel targets the same AI.
        /// </summary>
        public void ModifyOnlineChallenge()
        {
            modifyingOnlineChallenge = true;

            if (aiPlayer)
            {
                CancelAiRequests(true);
            }

            requestSentMsg.transform.parent.gameObject.SetActive(false);
            selectPrize.SetActive(true);
        }

        /// <summary>
        /// Hides all popups first so the declined notice is the only one shown.
        /// </summary>
        public void MyOnlineRequestWasDeclined()
        {
            CloseAnyPopup();

            requestDeclinedMsg.transform.parent.gameObject.SetActive(true);
            requestDeclinedMsg.text = selectedOnlineFriendName + " declined your challenge";
        }

        /// <summary>
        /// Also ends any AI request: aiPlayer is cleared here, and CancelAiRequests(false) stops
        /// the routine and drops selectedAiPlayer.
        /// </summary>
        public void MyFriendCantReceiveOnlineChallenge()
        {
            CloseAnyPopup();

            this.aiPlayer = false;
            CancelAiRequests(false);

            cantSendRequestMsg.transform.parent.gameObject.SetActive(true);
            cantSendRequestMsg.text = selectedOnlineFriendName + " can't receive challenges now, try again later";
        }



        /// <summary>
        /// Shows an incoming challenge. For an AI, the avatar comes from selectedAiPlayer and
        /// avatarUrl is ignored, so selectedAiPlayer must already be set, as
        /// FakeLoadingForAiRoutine ensures. A human invitation drops any stored AI.
        /// </summary>
        public void OnlineChallengereceived(int prize, string friendName, string avatarUrl, bool aiPlayer)
        {
            this.aiPlayer = aiPlayer;

            if (!aiPlayer)
            {
                selectedAiPlayer = null;
            }

            CloseAnyPopup();

            if (aiPlayer)
            {
                SDK_Manager.Instance.GetPic(selectedAiPlayer.avatar_image, delegate (Sprite sprite)
                {
                    // The loaded sprite replaces the avatar, and unused assets are then unloaded
                    // so the sprites it displaced can be released.
                    requestReceivedAvatar.sprite = sprite;
                    Resources.UnloadUnusedAssets();
                });
            }
            else
            {
                SDK_Manager.Instance.GetPic(avatarUrl, delegate (Sprite sprite)
                {
                    requestReceivedAvatar.sprite = sprite;
                    Resources.UnloadUnusedAssets();
                });
            }

            // Names longer than 20 characters are cut to their first 20; a 25-character name keeps
            // characters 0 to 19.
            if (friendName.Length > 20)
            {
                friendName = friendName.Substring(0, 20);
            }

            SetImage(requestReceivedImage, prize);

            if (MenuManager.Instance.gameSelection)
            {
                requestReceivedMsg.text = "You received " + SDK_Manager.SelectedGame + " ";
            }
            else
            {
                requestReceivedMsg.text = "You received ";
            }

            // The text is built by appending. With game selection off and prize 5, the result is
            // "You received $5 Challenge Request by " plus the name. Prize 0 reads as a tournament
            // challenge in championship mode and as a practice challenge otherwise.
            if (prize > 0)   //money challenge
            {
                requestReceivedMsg.text += "$" + prize + " Challenge Request by " + friendName;
            }
            else if (SDK_Manager.Instance.championshipMode)   //tournament challenge
            {
                requestReceivedMsg.text += "Tournament Challenge Request by " + friendName;
            }
            else	//practice challenge
            {
                requestReceivedMsg.text += "Practice Challenge Request by " + friendName;
            }

            requestReceivedMsg.transform.parent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Turns a received invitation into a counter offer. For a human, the inviter's id, name
        /// and game are copied from receivedInvitation so SelectOnlinePrize targets the inviter
        /// with ModifyChallengeRequest.
        /// </summary>
        public void CounterOnlineChallenge()
        {
            modifyingOnlineChallenge = true;

            if (aiPlayer)
            {

            }
            else
            {
                selectedOnlineFriendMid = MultiplayerManager.Instance.receivedInvitation.GetUtfString("inviter");
                selectedOnlineFriendName = MultiplayerManager.Instance.receivedInvitation.GetUtfString("name");

                if (MenuManager.Instance.gameSelection)
                {
                    SDK_Manager.SelectedGame = MultiplayerManager.Instance.receivedInvitation.GetUtfString("game");
                }
            }

            requestReceivedMsg.transform.parent.gameObject.SetActive(false);
            selectPrize.SetActive(true);
        }

        /// <summary>
        /// An AI challenge is always played at prize 0 and only needs free points fetched fresh
        /// from CheckPlayerGamePoints. A human invitation is checked against the locally cached
        /// balances using the invitation's prize.
        /// </summary>
        public void AcceptOnlineChallenge()
        {
            if (aiPlayer)
            {
                SDK_Manager.Instance.loading.SetActive(true);

                SDK_Manager.Instance.CheckPlayerGamePoints(
                    () =>
                    {
                        // First callback given to CheckPlayerGamePoints; it turns accepting
                        // incoming requests back on.
                        MultiplayerManager.Instance.SetAcceptRequests(true);
                    },
                    (mp, ep, rp, money) =>
                    {
                        if (ep > 0)
                        {
                            SDK_Manager.Instance.currentPrizeValue = 0;
                            requestReceivedMsg.transform.parent.gameObject.SetActive(false);
                            MultiplayerManager.Instance.StartAiMatch(selectedAiPlayer);
                        }
                        else
                        {
                            BottomBarScript.Instance.NotEnoughFreePoints();
                        }
                    });
            }
            else
            {
                bool canAfford = false;
                // A money prize costs 60 match points per unit: prize 5 needs 300, and with 250
                // match points NotEnoughMatchPoints receives the 50-point shortfall.
                int prizeValue = MultiplayerManager.Instance.receivedInvitation.GetInt("prize");
                if (prizeValue == 0)
                {
                    if (SDK_Manager.Instance.freePoints > 0)
                    {
                        canAfford = true;
                    }
                    else
                    {
                        BottomBarScript.Instance.NotEnoughFreePoints();
                    }
                }
                else if (prizeValue * 60 <= SDK_Manager.Instance.matchPoints)
                {
                    canAfford = true;
                }
                else
                {
                    BottomBarScript.Instance.NotEnoughMatchPoints((prizeValue * 60) - SDK_Manager.Instance.matchPoints);
                }

                if (canAfford)
                {
                    // Stores the invitation's prize as the current prize value before the accept
                    // is sent.
                    SDK_Manager.Instance.currentPrizeValue = MultiplayerManager.Instance.receivedInvitation.GetInt("prize");
                    requestReceivedMsg.transform.parent.gameObject.SetActive(false);
                    MultiplayerManager.Instance.AcceptChallenge();
                }
            }
        }

        /// <summary>
        /// Closes the received popup. An AI request is cancelled locally; a human one is refused
        /// through MultiplayerManager.
        /// </summary>
        public void RefuseOnlineChallenge()
        {
            requestReceivedMsg.transform.parent.gameObject.SetActive(false);
            if (aiPlayer)
            {
                CancelAiRequests(false);
            }
            else
            {
                MultiplayerManager.Instance.RefuseChallenge();
            }
        }

        /// <summary>
        /// Incoming requests are blocked while balances are fetched. The same cost rule is applied
        /// to the fresh values: free needs ep above 0, and prize 10 needs 600 match points.
        /// </summary>
        public void SelectOnlinePrize(int prize)
        {
            //check if player can afford the prize
            //any number above 0 is money prizes

            MultiplayerManager.Instance.SetAcceptRequests(false);

            SDK_Manager.Instance.CheckPlayerGamePoints(
            () =>
            {
                MultiplayerManager.Instance.SetAcceptRequests(true);
            },
            (mp, ep, rp, money) =>
            {
                bool canAfford = false;

                if (prize == 0) //free challenge
                {
                    if (ep > 0)
                    {
                        canAfford = true;
                    }
                    else
                    {
                        BottomBarScript.Instance.NotEnoughFreePoints();
                    }
                }
                else if (prize * 60 <= mp)
                {
                    canAfford = true;
                }
                else
                {
                    BottomBarScript.Instance.NotEnoughMatchPoints((prize * 60) - mp);
                }

                if (canAfford)
                {
                    // Only proceeds if the opponent is an AI or MultiplayerManager still reports
                    // the friend online; otherwise the "no longer available" panel is shown.
                    if (aiPlayer || MultiplayerManager.Instance.IsOnline(selectedOnlineFriendMid))
                    {
                        if (aiPlayer)
                        {
                            // Finds the AI whose member id equals the selected id. It stores that
                            // AI, loads its avatar and reports through MultiplayerManager that the
                            // AI is now handling requests.
                            for (int i = 0; i < LobbyMenu.Instance.activeAiplayers.Length; i++)
                            {
                                if (LobbyMenu.Instance.activeAiplayers[i].member_id.Equals(selectedOnlineFriendMid))
                                {
                                    selectedAiPlayer = LobbyMenu.Instance.activeAiplayers[i];
                                    SDK_Manager.Instance.GetPic(selectedAiPlayer.avatar_image, delegate (Sprite sprite)
                                    {
                                        requestSentAvatar.sprite = sprite;
                                        Resources.UnloadUnusedAssets();
                                    });

                                    MultiplayerManager.Instance.AiPlayerIsHandelingRequestsNow(selectedAiPlayer.member_id);
                                }
                            }
                        }
                        else
                        {
                            SDK_Manager.Instance.GetPic(MultiplayerManager.Instance.GetPlayerAvatar(selectedOnlineFriendMid), delegate (Sprite sprite)
                            {
                                requestSentAvatar.sprite = sprite;
                                Resources.UnloadUnusedAssets();
                            });
                        }

                        SDK_Manager.Instance.currentPrizeValue = prize;

                        if (selectedOnlineFriendName.Length > 20)
                        {
                            selectedOnlineFriendName = selectedOnlineFriendName.Substring(0, 20);
                        }

                        // The stored incoming invitation is cleared now that this player is
                        // sending its own request.
                        MultiplayerManager.Instance.receivedInvitation = null;

                        requestSentMsg.transform.parent.gameObject.SetActive(true);
                        SetImage(requestSentImage, prize);

                        if (MenuManager.Instance.gameSelection)
                        {
                            requestSentMsg.text = SDK_Manager.SelectedGame + " ";
                        }
                        else
                        {
                            requestSentMsg.text = string.Empty;
                        }

                        if (prize > 0) //money challange
                        {
                            requestSentMsg.text = requestSentMsg.text + "$" + prize + " Challenge Request sent to " + selectedOnlineFriendName + "\nAwaiting reply";
                        }
                        else if (SDK_Manager.Instance.championshipMode) //tournament challange
                        {
                            requestSentMsg.text = requestSentMsg.text + "Tournament Challenge Request sent to " + selectedOnlineFriendName + "\nAwaiting reply";
                        }
                        else   //practice challange
                        {
                            requestSentMsg.text = requestSentMsg.text + "Practice Challenge Request sent to " + selectedOnlineFriendName + "\nAwaiting reply";
                        }

                        if (aiPlayer)
                        {
                            // Started by name so CancelAiRequests can stop it with StopCoroutine
                            // on the same string; Unity's string overload only stops coroutines
                            // that were started by name.
                            StartCoroutine("FakeLoadingForAiRoutine");
                        }
                        else
                        {
                            if (modifyingOnlineChallenge)
                            {
                                MultiplayerManager.Instance.ModifyChallengeRequest(selectedOnlineFriendMid);
                            }
                            else
                            {
                                MultiplayerManager.Instance.ChallengeOnlineFriend(selectedOnlineFriendMid);
                            }
                        }

                        // Reset only after the request or its modification has been sent.
                        modifyingOnlineChallenge = false;
                    }
                    else
                    {
                        competitorNoLongerAvailable.SetActive(true);
                    }
                }

                // Runs inside the balance callback, so the prize panel closes after every check,
                // whether or not the prize was affordable.
                selectPrize.SetActive(false);
            });
        }

        /// <summary>
        /// Always stops the fake-loading routine. Passing true keeps the AI selection, as
        /// ModifyOnlineChallenge does; false also forgets it.
        /// </summary>
        public void CancelAiRequests(bool stopCoroutineOnly)
        {
            StopCoroutine("FakeLoadingForAiRoutine");

            if (!stopCoroutineOnly)
            {
                aiPlayer = false;
                selectedAiPlayer = null;
            }
        }

        private IEnumerator FakeLoadingForAiRoutine()
        {
            MultiplayerManager.Instance.SetAcceptRequests(false);

            // Simulates a reply delay: a random 2.5 to 5 seconds for a free challenge and 3.5 to 5
            // seconds for a money one. Incoming requests stay blocked meanwhile.
            var minTime = SDK_Manager.Instance.currentPrizeValue == 0 ? 2.5f : 3.5f;
            yield return new WaitForSeconds(UnityEngine.Random.Range(minTime, 5f));

            // Asks the server whether the AI is occupied. An error string, a failed call or an
            // occupied AI each end the request; the first two also show a message.
            SDK_Manager.Instance.GetComponent<IsAiPlayerOccupied>().Execute(selectedAiPlayer, delegate (bool success, bool occupied, Friend ignoreThisParameter, string error)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    MyFriendCantReceiveOnlineChallenge();
                    GenericMessage(error);
                }
                else if (!success)
                {
                    MyFriendCantReceiveOnlineChallenge();
                    GenericMessage("Connection Error");
                }
                else if (occupied)
                {
                    MyFriendCantReceiveOnlineChallenge();
                }
                else if (aiPlayer)
                {
                    // An AI that began handling requests fewer than 8 server-time units ago is
                    // treated as busy; for example, serverTime 1000 with last time 995 gives 5,
                    // which rejects the request.
                    if (SDK_Manager.Instance.serverTime - selectedAiPlayer.lastHandlingRequestsTime < 8)
                    {
                        MyFriendCantReceiveOnlineChallenge();
                    }
                    else if (SDK_Manager.Instance.currentPrizeValue == 0)
                    {
                        MultiplayerManager.Instance.StartAiMatch(selectedAiPlayer);
                    }
                    else
                    {
                        // A money challenge is never played against the AI directly; it comes back
                        // as a counter challenge at prize 0.
                        OnlineChallengereceived(0, selectedOnlineFriendName, string.Empty, true);
                    }
                }
            });
        }

        /// <summary>
        /// Unlike the online path, the cost is deducted locally once the check passes: a free
        /// challenge takes one free point, and prize 20 takes 1200 match points. The bar is then
        /// refreshed and the request is sent with OfflineRequestSent as its callback.
        /// </summary>
        public void SelectOfflinePrize(int prize)
        {
            //check if player can afford the prize
            //any number above 0 is money prizes

            MultiplayerManager.Instance.SetAcceptRequests(false);

            SDK_Manager.Instance.CheckPlayerGamePoints(
            () =>
            {
                MultiplayerManager.Instance.SetAcceptRequests(true);
            },
            (mp, ep, rp, money) =>
            {
                bool canAfford = false;

                if (prize == 0) //free challange
                {
                    if (ep > 0)
                    {
                        canAfford = true;
                        SDK_Manager.Instance.freePoints--;
                    }
                    else
                    {
                        BottomBarScript.Instance.NotEnoughFreePoints();
                    }
                }
                else
                {
                    if (prize * 60 <= mp)
                    {
                        canAfford = true;
                        SDK_Manager.Instance.matchPoints -= (prize * 60);
                    }
                    else
                    {
                        BottomBarScript.Instance.NotEnoughMatchPoints(prize * 60 - mp);
                    }
                }

                if (canAfford)
                {
                    BottomBarScript.Instance.ResetPoints();
                    SDK_Manager.Instance.GetComponent<ChallengeTournamentRequest>().Execute(prize, selectedOfflineFriendMid, OfflineRequestSent);
                }

            });

            // Sits outside the balance callback, so the offline prize panel is hidden right after
            // the check is issued, whatever its outcome.
            selectPrizeOffline.SetActive(false);
        }

        /// <summary>
        /// An error string shows a generic message. Otherwise the sent notice appears and
        /// notifications are refreshed. When push is enabled, the friend's registered devices are
        /// looked up.
        /// </summary>
        private void OfflineRequestSent(bool success, string error)
        {
            if (!string.IsNullOrEmpty(error))
            {
                GenericMessage(error);
            }
            else
            {
                offlinerequestSent.transform.parent.gameObject.SetActive(true);
                offlinerequestSent.text = "Challenge Request sent to " + selectedOfflineFriendName + "\nYou will be notified as soon as the player accepts!";
                NotificationsMenu_CD.Instance.GetNotifications(1);

                if (SDK_Manager.Instance.settings.pushNotificationsEnabled)
                {
                    //try to find player's device by HWID 
                    SDK_Manager.Instance.GetComponent<GetPushwooshHwids>().Execute(selectedOfflineFriendMid, delegate (string hwidError, bool hwidSuccess, HWID_Object[] active, HWID_Object[] inactive)
                    {
                        // Lookup errors are only logged. A push is sent only to the devices
                        // Pushwoosh lists as active, and only when there is at least one.
                        if (!string.IsNullOrEmpty(hwidError))
                        {
                            SDK_Manager.Debug(hwidError);
                        }
                        else if (active.Length > 0)
                        {
                            //if player has HWID registered and Pushwoosh considers it 'active' , send push notification
                            PushNotificationManager.Instance.SendPush(SDK_Manager.Instance.memberName + " sent you a challenge request", active);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Inspector-editable group of the yes/no dialog's parts; isQuitMessage is rewritten by
        /// each Yes_No call to choose which button pair appears.
        /// </summary>
        [Serializable]
        public class YesNoMessageParameters
        {
            public GameObject yes_no_gameObject;
            public Text yes_no_text;
            public GameObject yesButton;
            public GameObject noButton;
            public GameObject continuePlayingButton;
            public GameObject quitButton;
            public bool isQuitMessage;
        }
    }
}
