/*
 * Shows one entry in a friend list or search result. Init binds a Friend, shows its name, avatar
 * and online marker, and chooses which action buttons appear from the is_friend string and the
 * searchResult and lobby flags. The challenge actions check feature blocks and then hand off to
 * LobbyMenu or FriendsMenu. SendFriendRequest and RemoveFriend call the server and report through
 * Alerts. OnDisable clears friend, so the entry holds a friend only while it is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo
{
    public class FriendScript : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private GameObject onlineStatus;
        [SerializeField]
        private GameObject removeFriendButton;

        public GameObject sendFriendRequestBtn;

        public GameObject challengeButton;

        public Friend friend;
        public bool aiPlayer = false;

        void OnDisable()
        {
            friend = null;
        }

        public void Init(Friend friend, bool searchResult, bool lobby, bool aiPlayer)
        {
            this.friend = friend;
            gameObject.SetActive(true);
            nameText.text = friend.name;
            // onlineStatus is optional. AI players always show as online; everyone else is looked
            // up in MultiplayerManager.
            if (onlineStatus)
            {
                if (aiPlayer)
                    onlineStatus.SetActive(true);
                else
                    onlineStatus.SetActive(MultiplayerManager.Instance.IsOnline(friend.member_id));
            }
            SDK_Manager.Instance.GetPic(friend.avatar_image, delegate (Sprite sprite)
            {
                image.sprite = sprite;
                Resources.UnloadUnusedAssets();
            });

            this.aiPlayer = aiPlayer;

            // Outside the lobby, the remove button shows only for is_friend "1". The plain list
            // always shows challenge and hides add, while search results show challenge for "1"
            // and add for "0". In the lobby only the add button is set, and the other two keep
            // their earlier state.
            if (!lobby)
            {
                removeFriendButton.SetActive(friend.is_friend == "1");

                if (!searchResult)
                {
                    challengeButton.SetActive(true);
                    sendFriendRequestBtn.SetActive(false);
                }
                else
                {
                    challengeButton.SetActive(friend.is_friend == "1");
                    sendFriendRequestBtn.SetActive(friend.is_friend == "0");
                }
            }
            else
            {
                sendFriendRequestBtn.SetActive(friend.is_friend == "0");
            }
        }

        public void Challenge()
        {
            if (SDK_Manager.Instance.settings.featureBlocking.blockOnlineChallenge)
            {
                Alerts.GenericMessage("This game doesn't support Real Time Challenge");
                return;
            }
            // nameText.text holds the same name that Init copied from friend.name.
            LobbyMenu.Instance.ChallengeFriend(friend.member_id, nameText.text, aiPlayer);
        }

        public void OfflineChallenge()
        {
            if (SDK_Manager.Instance.settings.featureBlocking.blockOfflineChallenge)
            {
                Alerts.GenericMessage("This game doesn't support Offline Challenges");
                return;
            }
            FriendsMenu.Instance.ChallengeOfflineFriend(friend.member_id, nameText.text);
        }

        public void SendFriendRequest()
        {
            Friend friend = this.friend; // OnDisable clears the field before the answer may come
            SDK_Manager.Instance.GetComponent<SendFriendRequest>().Execute(friend.member_id, delegate (bool success, string error)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    Alerts.GenericMessage(error);
                }
                else
                {
                    // Names longer than 30 characters are shortened to their first 20 before they
                    // appear in the alert.
                    var buddyName = friend.name;
                    if (buddyName.Length > 30)
                        buddyName = buddyName.Substring(0, 20);
                    // An empty error with success false falls through to the "NOT sent" alert.
                    if (success)
                    {
                        Alerts.GenericMessage("Friend Request sent to " + buddyName);
                        sendFriendRequestBtn.SetActive(false);
                        // After a successful request, a push goes to the recipient's active
                        // devices. A lookup error only reaches the debug log, and an empty active
                        // list sends nothing.
                        if (SDK_Manager.Instance.settings.pushNotificationsEnabled)
                        {
                            SDK_Manager.Instance.GetComponent<GetPushwooshHwids>().Execute(friend.member_id, delegate (string error2, bool success2, HWID_Object[] active, HWID_Object[] inactive)
                            {
                                if (!string.IsNullOrEmpty(error2))
                                {
                                    SDK_Manager.Debug(error2);
                                    return;
                                }
                                if (active.Length > 0)
                                    PushNotificationManager.Instance.SendPush(SDK_Manager.Instance.memberName + " sent you a friend request", active);
                            });
                        }
                    }
                    else
                    {
                        Alerts.GenericMessage("Friend Request was NOT sent to " + buddyName);
                    }
                }
            });
        }

        public void RemoveFriend()
        {
            var buddyName = friend.name;
            if (buddyName.Length > 30)
                buddyName = buddyName.Substring(0, 20);
            // The server call runs only from the Yes callback, so declining the prompt leaves the
            // friendship untouched.
            Alerts.Yes_No("Are you sure you want to remove " + buddyName + " from your friends list?", false, delegate ()
            {
                SDK_Manager.Instance.GetComponent<UnassignFriends>().Execute(friend.member_id, delegate (bool success, string error)
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Alerts.GenericMessage(error);
                    }
                    else if (success)
                    {
                        Alerts.GenericMessage(buddyName + " was removed from your friend list.");
                        // Only a confirmed removal hides the entry, and hiding it triggers
                        // OnDisable, which clears friend.
                        gameObject.SetActive(false);
                    }
                    else
                    {
                        Alerts.GenericMessage(buddyName + " was NOT removed from your friend list.\nPlease try again later.");
                    }
                });
            }, null);
        }
    }
}
