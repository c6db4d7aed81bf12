/*
 * Runs the friends screen: a paged friend list, a search over either current friends or other
 * members, and incoming or outgoing friend requests. Server calls go through components on
 * SDK_Manager and return to GotFriends, GotFriendSearch or GotFriendRequests. These fill the
 * pooled FriendScript and FriendRequestButton rows in order. subMenu, currentPage and nextPage are
 * shared state: NextPage and PreviousPage read subMenu to choose which request to repeat with the
 * new page. Initialize must run first to set Instance and the request list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SolneVo
{
    public class FriendsMenu : Menu
    {
        public static FriendsMenu Instance;

        /// <summary>
        /// A fixed pool of rows whose length is also the page size sent to GetFriends.
        /// </summary>
        [SerializeField]
        private FriendScript[] friends;

        [SerializeField]
        private FriendRequestButton[] requests;

        /// <summary>
        /// The next page number reported by the server; zero or below means there is no further
        /// page.
        /// </summary>
        [SerializeField]
        private int nextPage;
        [SerializeField]
        private int currentPage;

        [SerializeField]
        private Button nextButton;
        [SerializeField]
        private Button previousButton;
        [SerializeField]
        private Text totalFriends;
        [SerializeField]
        private Text dropMenu;
        [SerializeField]
        private InputField searchKey;

        public GameObject friendsListTab;
        public GameObject requeststab;

        public GameObject[] listObjects;
        public GameObject[] addObjects;

        public Text searchStatus;

        /// <summary>
        /// List pages through GetFriends, ListSearch and Add both page through SearchFriends, and
        /// Requests has no paging.
        /// </summary>
        enum FriendsSubMenu
        {
            List,
            ListSearch,
            Add,
            Requests
        }

        private FriendsSubMenu subMenu;

        SearchFriends.By searchBy;
        SearchFriends.IsFriend searchIn;

        private List<FriendRequest> friendRequests;

        private bool incomingFriendRequests;

        /// <summary>
        /// Set by ChallengeOfflineFriend so that the OnEnable caused by switching back here skips
        /// its reset and reload; OnEnable then clears it.
        /// </summary>
        private bool stopOnEnable = false;

        public void Initialize()
        {
            Instance = this;
            friendRequests = new List<FriendRequest>();
            incomingFriendRequests = true;
        }

        protected override void OnEnable()
        {
            if (!stopOnEnable)
            {
                base.OnEnable();
                CloseSubMenus();
                friendsListTab.SetActive(true);
                foreach (var add in addObjects)
                    add.SetActive(false);
                foreach (var list in listObjects)
                    list.SetActive(true);
                subMenu = FriendsSubMenu.List;
                HideAllFriends();
                currentPage = 1;
                searchStatus.gameObject.SetActive(true);
                searchStatus.text = "Getting Your friends...";
                // Requests page 1 with as many entries as the pool holds; the answer arrives in
                // GotFriends.
                SDK_Manager.Instance.GetComponent<GetFriends>().Execute(1, friends.Length, GotFriends);
            }
            stopOnEnable = false;
        }

        void GotFriends(bool success, string _totalFriends, Friend[] friendsFound, int next_friends)
        {
            // A failed call changes nothing, so the rows and buttons keep their current state.
            if (success) {
                nextPage = next_friends;
                // The paging buttons are set again from the new nextPage, after NextPage or
                // PreviousPage disabled them while the request was running.
                CheckButtonsVisibility (false);
                HideAllFriends ();
                if (friendsFound.Length == 0)
                {
                    searchStatus.gameObject.SetActive(true);
                    searchStatus.text = "You have no friends yet, add friends under the ADD tab";
                }
                else
                {
                    searchStatus.gameObject.SetActive(false);
                }
                // Rows are filled in order, and is_friend is forced to "1" so Init shows the
                // remove button for every listed friend.
                for (int i = 0; i < friendsFound.Length; i++) {
                    friendsFound [i].is_friend = "1";
                    friends [i].Init (friendsFound [i], false, false, false);
                }
                // The server's count string is shown as it is; for example, "12" becomes "12
                // Friends".
                totalFriends.text = string.Empty + _totalFriends + " Friends";
            }
        }

        void CheckButtonsVisibility(bool hideAnyWay) {
            if (hideAnyWay) {
                nextButton.interactable = false;
                previousButton.interactable = false;
            }
            else
            {
                // Previous is usable from page 2 onward, and Next whenever the server reported a
                // following page.
                if (currentPage == 1)
                {
                    previousButton.interactable = false;
                }
                else
                {
                    previousButton.interactable = true;
                }

                if (nextPage > 0)
                {
                    nextButton.interactable = true;
                }
                else
                {
                    nextButton.interactable = false;
                }
            }
        }

        void HideAllFriends()
        {
            for (int i = 0; i < friends.Length; i++)
                friends [i].gameObject.SetActive (false);
        }

        void HideAllRequests ()
        {
            for (int i = 0; i < requests.Length; i++)
                requests [i].gameObject.SetActive (false);
        }

        void GotFriendSearch(bool success, string error, Friend[] friendsFound, int next_friends)
        {
            if (success) {
                nextPage = next_friends;
                CheckButtonsVisibility (false);
                HideAllFriends ();
                if (friendsFound.Length == 0)
                {
                    searchStatus.gameObject.SetActive(true);
                    searchStatus.text = "No friends found with this keyword";
                }
                else
                {
                    searchStatus.gameObject.SetActive(false);
                }
                for (int i = 0; i < friendsFound.Length; i++) {
                    // Search results keep is_friend as the server sent it, so Init's search branch
                    // decides between the challenge and add buttons.
                    friends [i].Init (friendsFound [i], true, false, false);
                }
            }
            else
            {
                Alerts.GenericMessage(error);
            }
        }

        void GotFriendRequests (bool success, FriendRequest[] requests, string error)
        {
            if (!string.IsNullOrEmpty(error))
            {
                SDK_Manager.Debug(error);
                Alerts.GenericMessage(error);
                return;
            }
            // Fills at most requests.Length rows; any requests beyond the pool size are not shown.
            friendRequests = new List<FriendRequest>(requests);
            if (friendRequests.Count == 0)
            {
                searchStatus.gameObject.SetActive(true);
                searchStatus.text = "No Requests Found";
            }
            else
            {
                searchStatus.gameObject.SetActive(false);
            }
            if (friendRequests.Count > 0)
            {
                for (int i = 0; i < this.requests.Length && i < friendRequests.Count; i++)
                {
                    // The current incoming/outgoing flag decides which controls each row shows.
                    this.requests[i].Init(friendRequests[i], incomingFriendRequests);
                }
            }
        }

        void CloseSubMenus ()
        {
			friendsListTab.SetActive (false);
			requeststab.SetActive (false);
        }

        public void OpenSubMenu (GameObject subMenuToOpen)
		{
			// Toggle callbacks fire on both on and off, so only a toggle turning on acts. The
			// GameObject's name selects the tab.
			if (subMenuToOpen.GetComponent<Toggle>().isOn)
            {
			    CloseSubMenus ();
			    switch (subMenuToOpen.name)
			    {
                    case "List":
                        subMenu = FriendsSubMenu.List;
                        friendsListTab.SetActive (true);
                        foreach (var add in addObjects)
                            add.SetActive(false);
                        foreach (var list in listObjects)
                            list.SetActive(true);
                        HideAllFriends ();
                        searchStatus.gameObject.SetActive(true);
                        searchStatus.text = "Getting Your friends...";
                        currentPage = 1;
                        SDK_Manager.Instance.GetComponent<GetFriends>().Execute(1, friends.Length, GotFriends);
                        break;
					// Add only switches to the search controls; no request is made until Search
					// runs.
					case "Add":
                        subMenu = FriendsSubMenu.Add;
                        friendsListTab.SetActive (true);
                        foreach (var add in addObjects)
                            add.SetActive(true);
                        foreach (var list in listObjects)
                            list.SetActive(false);
                        HideAllFriends ();
                        searchStatus.gameObject.SetActive(false);
						break;
                    case "Requests":
                        subMenu = FriendsSubMenu.Requests;
                        requeststab.SetActive(true);
                        currentPage = 1;
                        HideAllRequests ();
                        searchStatus.gameObject.SetActive(true);
                        // Returning to this tab reuses the incoming or outgoing choice last made
                        // in ToggleFriendRequest.
                        if (incomingFriendRequests)
                        {
                            SDK_Manager.Instance.GetComponent<GetFriendRequests>().Execute(GotFriendRequests);
                            searchStatus.text = "Getting Incoming Friend Requests...";
                        }
                        else
                        {
                            SDK_Manager.Instance.GetComponent<GetSentFriendRequests>().Execute(GotFriendRequests);
                            searchStatus.text = "Getting Outgoing Friend Requests...";
                        }
                        break;
			        default:
				        break;
			    }
            }
		}

        public void ToggleFriendRequest(GameObject toggle)
        {
            if (toggle.GetComponent<Toggle>().isOn)
            {
                switch (toggle.name)
                {
                    case "Incoming":
                        subMenu = FriendsSubMenu.Requests;
                        currentPage = 1;
                        HideAllRequests();
                        SDK_Manager.Instance.GetComponent<GetFriendRequests>().Execute(GotFriendRequests);
                        searchStatus.gameObject.SetActive(true);
                        searchStatus.text = "Getting Incoming Friend Requests...";
                        // GotFriendRequests passes this flag to every row it fills.
                        incomingFriendRequests = true;
                        break;
					case "Outgoing":
                        subMenu = FriendsSubMenu.Requests;
                        currentPage = 1;
                        HideAllRequests();
                        SDK_Manager.Instance.GetComponent<GetSentFriendRequests>().Execute(GotFriendRequests);
                        searchStatus.gameObject.SetActive(true);
                        searchStatus.text = "Getting Outgoing Friend Requests...";
                        incomingFriendRequests = false;
						break;
					default:
						break;
                }
            }
        }

        public void NextPage() {
			if (nextPage > 0) {
				// Both buttons go inactive until a callback sets them again, which prevents a
				// second page request while one is running.
				CheckButtonsVisibility (true);
				switch (subMenu) {
				case FriendsSubMenu.List:
					// currentPage changes as the argument is evaluated; for example, page 2
					// becomes 3 and page 3 is requested.
					SDK_Manager.Instance.GetComponent<GetFriends>().Execute(currentPage += 1, friends.Length, GotFriends);
					break;
                case FriendsSubMenu.ListSearch:
                case FriendsSubMenu.Add:
                    // Search pages always request 8 results, whatever the size of the row pool.
                    SDK_Manager.Instance.GetComponent<SearchFriends>().Execute(searchKey.text, searchBy, 8, currentPage += 1, searchIn, GotFriendSearch);
					break;
				case FriendsSubMenu.Requests:
					break;
				default:
					break;
				}
			}
		}

        public void PreviousPage() {
			// Paging back stops at page 1; for example, page 3 becomes 2 and page 2 is requested.
			if (currentPage > 1) {
				CheckButtonsVisibility (true);
				switch (subMenu) {
				case FriendsSubMenu.List:
					SDK_Manager.Instance.GetComponent<GetFriends>().Execute(currentPage -= 1, friends.Length, GotFriends);
					break;
				case FriendsSubMenu.ListSearch:
				case FriendsSubMenu.Add:
                    SDK_Manager.Instance.GetComponent<SearchFriends>().Execute(searchKey.text, searchBy, 8, currentPage -= 1, searchIn, GotFriendSearch);
					break;
				case FriendsSubMenu.Requests:
					break;
				default:
					break;
				}
			}
		}

        public void ChallengeOfflineFriend(string friendMid, string friendName)
        {
            if (SDK_Manager.Instance.settings.featureBlocking.blockOfflineChallenge)
            {
                Alerts.GenericMessage("This game doesn't support Offline Challenges");
                return;
            }
            // The chosen friend is stored on Alerts for the prize step that follows.
            Alerts.Instance.selectedOfflineFriendMid = friendMid;
            Alerts.Instance.selectedOfflineFriendName = friendName;
            // With a game-selection menu, the choice comes back through SDK_Manager.OnGameSelected
            // to SelectedGame. Otherwise the prize step opens directly.
            if (MenuManager.Instance.gameSelection)
            {
                stopOnEnable = true;
                SDK_Manager.OnGameSelected = SelectedGame;
                MenuManager.Instance.SwitchTo(MenuManager.Instance.gameSelection);
            }
            else
            {
                // The US region gets a prize selection, and other regions go straight to prize 0.
                if (SDK_Manager.Instance.region == NetworkRegion.US)
                {
                    Alerts.Instance.selectPrizeOffline.SetActive(true);
                }
                else
                {
                    Alerts.Instance.SelectOfflinePrize(0);
                }
            }
        }

        void SelectedGame(string gameName)
        {
            // The handler is cleared first so it runs only once. Switching back here skips the
            // OnEnable reload because stopOnEnable was set.
            SDK_Manager.OnGameSelected = null;
            MenuManager.Instance.SwitchTo(this);
            // An empty game name means no game was chosen, so the prize step is skipped.
            if (!string.IsNullOrEmpty(gameName))
            {
                if (SDK_Manager.Instance.region == NetworkRegion.US)
                {
                    Alerts.Instance.selectPrizeOffline.SetActive(true);
                }
                else
                {
                    Alerts.Instance.SelectOfflinePrize(0);
                }
            }
        }

        public void Search() {
            // Searching from the list tabs searches within friends (y); searching from Add
            // searches other members (n).
            if (subMenu == FriendsSubMenu.List || subMenu == FriendsSubMenu.ListSearch)
            {
                searchIn = SearchFriends.IsFriend.y;
                subMenu = FriendsSubMenu.ListSearch;
            }
            else
            {
                searchIn = SearchFriends.IsFriend.n;
                subMenu = FriendsSubMenu.Add;
            }
            currentPage = 1;
            // The drop-down label picks the search field, and any other label keeps the previous
            // searchBy.
            switch (dropMenu.text) {
            case "PUBLIC DISPLAY NAME":
                searchBy = SearchFriends.By.name;
                break;
            case "USERNAME":
                searchBy = SearchFriends.By.username;
                break;
            case "EMAIL":
                searchBy = SearchFriends.By.email;
                break;
            default:
                break;
            }
            searchStatus.gameObject.SetActive(true);
            searchStatus.text = "Searching...";
            // The rows are hidden after the request starts, and GotFriendSearch fills them when
            // the results arrive.
            SDK_Manager.Instance.GetComponent<SearchFriends>().Execute(searchKey.text, searchBy, 8, currentPage, searchIn, GotFriendSearch);
            HideAllFriends ();
        }

        public void ChangeSearchKeyFriends (GameObject newKey)
        {
            // The chosen option's GameObject name becomes the label that Search matches against.
            dropMenu.text = newKey.name;
        }

	}
}
