/*
 * Drives the notifications screen. On enable it hides every preview slot and section, then fires
 * four SDK requests: played-match history, unmatched smart challenges, challenge requests and
 * friend requests. Each callback stores its results in a cached field and fills a fixed number of
 * preview slots. The cached lists back the expanded view built by SeeMore and the preview rebuild
 * in BackToMain, and the removal methods edit them in place when an item button reports back. The
 * static Instance lets item buttons reach shared sprites and call into the menu. Initialize must
 * run before the menu is first enabled, because the callbacks and OnDisable use the lists it
 * creates.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace SolneVo
{
    public class NotificationsMenu_CD : Menu
    {
        /// <summary>
        /// Set in Initialize; item buttons read sprites from it and report removals through it.
        /// </summary>
        public static NotificationsMenu_CD Instance;

        [Header("Main Panel UI")]
        public Text notificationsCount;

        /// <summary>
        /// Header sprites that SeeMore swaps into expandedTitle, one per section key.
        /// </summary>
        public Sprite titleCompletedMatches;
        public Sprite titleChallengeRequests;
        public Sprite titleMatchesInProgess;
        public Sprite titleFriendRequests;

        public Sprite youWon;
        public Sprite youLost;

        public Sprite won1, won5, won10, won20, wonPractice;
        /// <summary>
        /// PendingSmartMatchButton.Init reads these prize sprites through Instance.
        /// </summary>
        public Sprite prize1, prize5, prize10, prize20, prizePractice;
        public Sprite token;
        public Sprite rewardPoint;
        public Sprite energyPoint;

        public DetailedMatchResult detailedMatchResult;

        public GameObject parentCompletedMatches;
        public GameObject parentChallengeRequests;
        public GameObject parentFriendRequests;
        public GameObject parentPendingSmartMatches;

        public MatchResult matchPrefab;
        public ChallengeRequestButton challengeRequestPrefab;
        public FriendRequestButton friendRequestPrefab;
        public PendingSmartMatchButton pendingSmartMatchPrefab;

        /// <summary>
        /// Fixed preview slots in the main panel. Each callback fills at most this many entries,
        /// and the removal methods treat a button found here as reusable rather than destroyable.
        /// </summary>
        public MatchResult[] mainMatchResults;
        public ChallengeRequestButton[] mainChallengeRequests;
        public FriendRequestButton[] mainFriendRequests;
        public PendingSmartMatchButton[] mainPendingSmartMatches;

        [Header("Expanded Panel UI")]
        public GameObject main;
        public GameObject expanded;

        public Image expandedTitle;

        /// <summary>
        /// Cached results of the last fetch, which SeeMore and BackToMain reuse without contacting
        /// the SDK again.
        /// </summary>
        internal History[] historyArray;
        internal List<ChallengeRequest> challengeRequests;
        internal List<FriendRequest> friendRequests;
        internal List<PendingSmartChallenge> pendingSmartMatches;
        /// <summary>
        /// Incoming challenge requests queued for rejection when the SDK region is 1; emptied after
        /// each rejection pass.
        /// </summary>
        List<ChallengeRequest> region1Rejects;

        /// <summary>
        /// Must be called before the first OnEnable. The lists are created only here; elsewhere
        /// they are cleared or edited, never recreated.
        /// </summary>
        public void Initialize()
        {
            Instance = this;
            challengeRequests = new List<ChallengeRequest>();
            friendRequests = new List<FriendRequest>();
            region1Rejects = new List<ChallengeRequest>();
            pendingSmartMatches = new List<PendingSmartChallenge>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Starts from a blank panel so entries from a previous visit do not linger until the
            // new responses arrive; each callback re-enables only the sections it has data for.
            for (int i = 0; i < mainMatchResults.Length; i++)
                mainMatchResults[i].gameObject.SetActive(false);
            for (int i = 0; i < mainChallengeRequests.Length; i++)
                mainChallengeRequests[i].gameObject.SetActive(false);
            for (int i = 0; i < mainFriendRequests.Length; i++)
                mainFriendRequests[i].gameObject.SetActive(false);
            for (int i = 0; i < mainPendingSmartMatches.Length; i++)
                mainPendingSmartMatches[i].gameObject.SetActive(false);

            parentCompletedMatches.SetActive(false);
            parentChallengeRequests.SetActive(false);
            parentFriendRequests.SetActive(false);
            parentPendingSmartMatches.SetActive(false);

            // Always asks for the first page of completed matches.
            GetNotifications(1);
        }

        /// <summary>
        /// Resets to the main view so the next opening does not start inside the expanded panel.
        /// Challenge and friend lists are cleared, but history and pending smart matches stay
        /// cached.
        /// </summary>
        void OnDisable()
        {
            main.SetActive(true);
            expanded.transform.parent.parent.gameObject.SetActive(false);
            challengeRequests.Clear();
            friendRequests.Clear();
        }

        public void UpdateNotificationsCount()
        {
            // The badge counts only challenge and friend requests, so history and pending smart
            // matches never add to it. Example: 2 challenge requests and 1 friend request show
            // "3".
            notificationsCount.text = "" + (challengeRequests.Count + friendRequests.Count);
            // The badge's parent object is hidden whenever the count is zero.
            notificationsCount.transform.parent.gameObject.SetActive(!notificationsCount.text.Equals("0"));
        }

        /// <summary>
        /// The four requests run independently and their callbacks may arrive in any order. Each
        /// callback updates only its own section and then refreshes the badge.
        /// </summary>
        public void GetNotifications(int completedMatchesPage)
        {
            SDK_Manager.Instance.GetComponent<ChallengeTournamentHistoryOfPlayed>().Execute(completedMatchesPage, GotHistory);
            // Pending smart matches are always fetched from page 1, whatever history page was
            // asked for.
            SDK_Manager.Instance.GetComponent<ChallengeTournamentHistoryOfUnmatched>().Execute(1, GotPendingSmartMatches);
            LoadRequests();
            LoadFriendRequests();
        }

        public void LoadRequests()
        {
            SDK_Manager.Instance.GetComponent<ChallengeTournamentRequests>().Execute(CheckingIncomingChallengeRequestsDone);
        }

        public void LoadFriendRequests()
        {
            SDK_Manager.Instance.GetComponent<GetFriendRequests>().Execute(GotFriendRequests);
        }

        void GotHistory(History[] _historyArray, bool next, string error)
        {
            // On error the existing historyArray and slots are left as they were, and the error is
            // shown to the player.
            if (!string.IsNullOrEmpty(error))
            {
                SDK_Manager.Debug(error);
                Alerts.GenericMessage(error);
                return;
            }

            historyArray = _historyArray;

            if (historyArray.Length > 0)
            {
                parentCompletedMatches.SetActive(true);
                // Fills slots in order up to whichever count is smaller. With 3 slots and 10
                // history entries, slots 0–2 show entries 0–2, and the rest appear only in
                // SeeMore.
                for (int i = 0; i < mainMatchResults.Length && i < historyArray.Length; i++)
                    mainMatchResults[i].Init(historyArray[i]);
            }

            UpdateNotificationsCount();
        }

        void CheckingIncomingChallengeRequestsDone(string error, ChallengeRequest[] incoming, ChallengeRequest[] outgoing)
        {
            if (!string.IsNullOrEmpty(error))
            {
                SDK_Manager.Debug(error);
                Alerts.GenericMessage(error);
                return;
            }

            // In region 1, incoming requests whose freePlay is not "1" are collected and rejected
            // on the server before the displayed list is rebuilt.
            if (SDK_Manager.Instance.region == 1)
            {
                region1Rejects.AddRange(incoming);
                region1Rejects.RemoveAll(a => a.freePlay.Equals("1"));

                RemoveMatchPointMatchesRequests();
            }

            // MAIN PANEL
            challengeRequests.RemoveAll(a => a.status != 3);
            // The list is not cleared first. Entries already held with status 3 survive from
            // earlier loads, every other entry is dropped, and then the fresh incoming and
            // outgoing requests are appended.
            foreach (ChallengeRequest request in incoming)
            {
                // Only requests without a winner are kept. Outside the US region an incoming
                // request is shown only if freePlay is "1", while outgoing requests are kept in
                // every region.
                if (string.IsNullOrEmpty(request.winnerUsername))
                {
                    if (SDK_Manager.Instance.region == NetworkRegion.US)
                        challengeRequests.Add(request);
                    else
                    {
                        if (request.freePlay.Equals("1"))
                            challengeRequests.Add(request);
                    }
                }
            }
            foreach (ChallengeRequest request in outgoing)
            {
                if (string.IsNullOrEmpty(request.winnerUsername))
                {
                    challengeRequests.Add(request);
                }
            }



            parentChallengeRequests.SetActive(challengeRequests.Count > 0);
            // Slots past the end of the list are hidden here, so a list shorter than last time
            // leaves no stale buttons.
            for (int i = 0; i < mainChallengeRequests.Length; i++)
            {
                if (i < challengeRequests.Count)
                    mainChallengeRequests[i].Set(challengeRequests[i]);
                else
                    mainChallengeRequests[i].gameObject.SetActive(false);
            }

            UpdateNotificationsCount();
        }

        void GotFriendRequests(bool success, FriendRequest[] requests, string error)
        {
            if (!string.IsNullOrEmpty(error))
            {
                SDK_Manager.Debug(error);
                Alerts.GenericMessage(error);
                return;
            }

            // Replaced wholesale on each successful response, unlike challengeRequests.
            friendRequests.Clear();
            friendRequests.AddRange(requests);

            // MAIN PANEL
            if (friendRequests.Count > 0)
            {
                parentFriendRequests.SetActive(true);
                for (int i = 0; i < mainFriendRequests.Length && i < friendRequests.Count; i++)
                    mainFriendRequests[i].Init(friendRequests[i]);
            }

            UpdateNotificationsCount();
        }

        public void GotPendingSmartMatches(PendingSmartChallenge[] matches, bool next, string error)
        {
            if (!string.IsNullOrEmpty(error))
            {
                SDK_Manager.Debug(error);
                Alerts.GenericMessage(error);
                return;
            }

            // Replaced wholesale on each successful response. The slot loop below is bounded by
            // matches.Length, which equals the list count after the copy.
            pendingSmartMatches.Clear();
            pendingSmartMatches.AddRange(matches);

            if (pendingSmartMatches.Count > 0)
            {
                parentPendingSmartMatches.SetActive(true);
                for (int i = 0; i < mainPendingSmartMatches.Length && i < matches.Length; i++)
                    mainPendingSmartMatches[i].Init(matches[i]);
            }

            UpdateNotificationsCount();
        }

        /// <summary>
        /// Sends one reject per queued request with a null callback and no waiting, then clears the
        /// queue so the next load does not reject the same ids again.
        /// </summary>
        void RemoveMatchPointMatchesRequests()
        {
            foreach (ChallengeRequest request in region1Rejects)
                SDK_Manager.Instance.GetComponent<ChallengeTournamentReject>().Execute(request.id, null);

            region1Rejects.Clear();
            UpdateNotificationsCount();
        }

        /// <summary>
        /// Drops the request from the cached list, then decides what happens to the button. A
        /// preview slot from mainChallengeRequests is only hidden so it can be reused; any other
        /// button was instantiated by SeeMore and is destroyed.
        /// </summary>
        public void RemoveChallengeRequest(ChallengeRequestButton btn)
        {
            challengeRequests.Remove(btn.challengeRequest);

            // Treated as an expanded-view button until it is found among the preview slots.
            bool isExpandedButton = true;
            for (int i = 0; i < mainChallengeRequests.Length; i++)
            {
                if (mainChallengeRequests[i] == btn)
                    isExpandedButton = false;
            }

            if (isExpandedButton)
                Destroy(btn.gameObject);
            else
                btn.gameObject.SetActive(false);

            UpdateNotificationsCount();
        }

        public void RemoveFriendRequest(FriendRequestButton btn)
        {
            // Does nothing unless the notifications menu is the active one, so a friend request
            // handled from another menu leaves these lists and buttons untouched.
            if (menuManager.activeMenu == menuManager.notifications)
            {
                friendRequests.Remove(btn.request);

                bool isExpandedButton = true;
                for (int i = 0; i < mainFriendRequests.Length; i++)
                {
                    if (mainFriendRequests[i] == btn)
                        isExpandedButton = false;
                }

                if (isExpandedButton)
                    Destroy(btn.gameObject);
                else
                    btn.gameObject.SetActive(false);

                UpdateNotificationsCount();
            }
        }

        /// <summary>
        /// PendingSmartMatchButton calls this after a successful refund. It handles preview and
        /// expanded buttons the same way as the other removal methods and is guarded by the same
        /// active-menu check.
        /// </summary>
        public void RemovePendingSmartMatch(PendingSmartMatchButton btn)
        {
            if (menuManager.activeMenu == menuManager.notifications)
            {
                pendingSmartMatches.Remove(btn.smartChallenge);

                bool isExpandedButton = true;
                for (int i = 0; i < mainPendingSmartMatches.Length; i++)
                {
                    if (mainPendingSmartMatches[i] == btn)
                        isExpandedButton = false;
                }

                if (isExpandedButton)
                    Destroy(btn.gameObject);
                else
                    btn.gameObject.SetActive(false);

                UpdateNotificationsCount();
            }
        }

        /// <summary>
        /// Hides the main panel, shows the expanded container and rebuilds it from the cached list
        /// for the section named by objectToSee. Every list entry gets a row, with no slot limit.
        /// </summary>
        public void SeeMore(string objectToSee)
        {
            main.SetActive(false);
            expanded.transform.parent.parent.gameObject.SetActive(true);
            // Children are copied out first and then destroyed, which clears the rows left by any
            // earlier SeeMore call.
            Transform[] children = new Transform[expanded.transform.childCount];
            for (int i = 0; i < expanded.transform.childCount; i++)
                children[i] = expanded.transform.GetChild(i);
            for (int i = 0; i < children.Length; i++)
                Destroy(children[i].gameObject);

            // The key must match one of the four case labels exactly; any other string leaves the
            // panel empty and keeps the previous title sprite.
            switch (objectToSee)
            {
                case "CompletedMatches":
                    {
                        // historyArray stays null until GotHistory succeeds, so this case needs a
                        // successful history response first.
                        for (int i = 0; i < historyArray.Length; i++)
                        {
                            MatchResult a = Instantiate(matchPrefab);
                            a.transform.SetParent(expanded.transform);
                            a.Init(historyArray[i]);
                        }
                        expandedTitle.sprite = titleCompletedMatches;
                    }
                    break;
                case "ChallengeRequests":
                    {
                        for (int i = 0; i < challengeRequests.Count; i++)
                        {
                            ChallengeRequestButton a = Instantiate(challengeRequestPrefab);
                            a.transform.SetParent(expanded.transform);
                            a.Set(challengeRequests[i]);
                        }
                        expandedTitle.sprite = titleChallengeRequests;
                    }
                    break;
                case "MatchesInProgress":
                    {
                        for (int i = 0; i < pendingSmartMatches.Count; i++)
                        {
                            PendingSmartMatchButton a = Instantiate(pendingSmartMatchPrefab);
                            a.transform.SetParent(expanded.transform);
                            a.Init(pendingSmartMatches[i]);
                        }
                        expandedTitle.sprite = titleMatchesInProgess;
                    }
                    break;
                case "FriendRequests":
                    {
                        for (int i = 0; i < friendRequests.Count; i++)
                        {
                            FriendRequestButton a = Instantiate(friendRequestPrefab);
                            a.transform.SetParent(expanded.transform);
                            a.Init(friendRequests[i]);
                        }
                        expandedTitle.sprite = titleFriendRequests;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns from the expanded view and redraws the preview from cached data only, with no
        /// new SDK requests, so removals made in the expanded view show up here.
        /// </summary>
        public void BackToMain()
        {
            main.SetActive(true);
            expanded.transform.parent.parent.gameObject.SetActive(false);
            for (int i = 0; i < mainMatchResults.Length; i++)
                mainMatchResults[i].gameObject.SetActive(false);
            for (int i = 0; i < mainChallengeRequests.Length; i++)
                mainChallengeRequests[i].gameObject.SetActive(false);
            for (int i = 0; i < mainFriendRequests.Length; i++)
                mainFriendRequests[i].gameObject.SetActive(false);
            for (int i = 0; i < mainPendingSmartMatches.Length; i++)
                mainPendingSmartMatches[i].gameObject.SetActive(false);

            // Checked for null because historyArray is assigned only after a successful history
            // response, while the other lists exist from Initialize.
            if (historyArray != null && historyArray.Length > 0)
            {
                parentCompletedMatches.SetActive(true);
                for (int i = 0; i < mainMatchResults.Length && i < historyArray.Length; i++)
                    mainMatchResults[i].Init(historyArray[i]);
            }
            else
                parentCompletedMatches.SetActive(false);

            if (challengeRequests.Count > 0)
            {
                parentChallengeRequests.SetActive(true);
                for (int i = 0; i < mainChallengeRequests.Length && i < challengeRequests.Count; i++)
                    mainChallengeRequests[i].Set(challengeRequests[i]);
            }
            else
                parentChallengeRequests.SetActive(false);

            if (friendRequests.Count > 0)
            {
                parentFriendRequests.SetActive(true);
                for (int i = 0; i < mainFriendRequests.Length && i < friendRequests.Count; i++)
                    mainFriendRequests[i].Init(friendRequests[i]);
            }
            else
                parentFriendRequests.SetActive(false);

            if (pendingSmartMatches.Count > 0)
            {
                parentPendingSmartMatches.SetActive(true);
                for (int i = 0; i < mainPendingSmartMatches.Length && i < pendingSmartMatches.Count; i++)
                    mainPendingSmartMatches[i].Init(pendingSmartMatches[i]);
            }
            else
                parentPendingSmartMatches.SetActive(false);
        }
    }
}
