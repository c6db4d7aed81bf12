/*
 * Shows one friend-request row. Init fills in the avatar and name from a FriendRequest, and the
 * two-argument form also shows either the incoming or the outgoing controls. Accept, Decline and
 * Cancel each remove the row from NotificationsMenu_CD and hide it before calling the server, then
 * report the outcome in an alert.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo
{
    public class FriendRequestButton : MonoBehaviour
    {
        public FriendRequest request;

        public Image avatar;
        public Text playerName;

        public GameObject[] incoming;
        public GameObject[] outgoing;

        public void Init(FriendRequest req)
        {
            gameObject.SetActive(true);
            request = req;
            SDK_Manager.Instance.GetPic(req.avatar_image, delegate (Sprite sprite)
            {
                avatar.sprite = sprite;
                // Runs after each avatar load to release assets that nothing references any more.
                Resources.UnloadUnusedAssets();
            });
            playerName.text = req.name;
        }

        public void Init(FriendRequest req, bool incoming) 
        {
            gameObject.SetActive(true);
            request = req;
            SDK_Manager.Instance.GetPic(req.avatar_image, delegate(Sprite sprite)
            {
                avatar.sprite = sprite;
                Resources.UnloadUnusedAssets();
            });
            playerName.text = req.name;

            // this.incoming is the object array, and the bare incoming is the bool parameter that
            // shadows it.
            foreach (var inc in this.incoming)
            {
                inc.SetActive(incoming);
            }
            foreach (var outg in outgoing)
            {
                outg.SetActive(!incoming);
            }
        }

        public void Accept()
        {
            // The row is removed before the server answers, so if the call fails the row is still
            // gone and only an alert reports the error.
            NotificationsMenu_CD.Instance.RemoveFriendRequest(this);
            gameObject.SetActive(false);
            SDK_Manager.Instance.GetComponent<AcceptFriendRequest>().Execute(request.member_id, delegate (bool success, string error)
            {
                // Any error text skips the success alert; the success flag itself is never
                // checked.
                if (!string.IsNullOrEmpty(error))
                {
                    Alerts.GenericMessage(error);
                    return;
                }

                var buddyName = request.name;
                // Names longer than 30 characters are cut to their first 20. A 35-character name
                // shows 20 characters, while a 30-character name shows in full.
                if (buddyName.Length > 30)
                    buddyName = buddyName.Substring(0, 20);
                Alerts.GenericMessage(buddyName + " is now your friend");
            });
        }

        public void Decline()
        {
            NotificationsMenu_CD.Instance.RemoveFriendRequest(this);
            gameObject.SetActive(false);
            SDK_Manager.Instance.GetComponent<DeclineFriendRequest>().Execute(request.member_id, delegate (bool success, string error)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    Alerts.GenericMessage(error);
                    return;
                }
                var buddyName = request.name;
                if (buddyName.Length > 30)
                    buddyName = buddyName.Substring(0, 20);
                Alerts.GenericMessage(buddyName + " Friend Request declined");
            });
        }

        public void Cancel()
        {
            NotificationsMenu_CD.Instance.RemoveFriendRequest(this);
            gameObject.SetActive(false);
            SDK_Manager.Instance.GetComponent<DeleteSentFriendRequest>().Execute(request.member_id, delegate (bool success, string error)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    Alerts.GenericMessage(error);
                    return;
                }
                var requestName = request.name;
                if (requestName.Length > 30)
                    requestName = requestName.Substring(0, 20);
                Alerts.GenericMessage(requestName + " Friend Request Canceled");
            });
        }
    }
}
