/*
 * Fills one match-history row from a History record and handles that row's buttons. Init must run
 * first, because it stores the record in history, which SendFriendRequest, Rematch and MoreDetails
 * all read. Init picks the won or lost artwork from the sprite sets on NotificationsMenu_CD and
 * shows the friend-request controls. It also turns the prize code into a sprite and a reward text.
 * The avatar arrives later, through a callback from SDK_Manager.GetPic.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo
{
	public class MatchResult : MonoBehaviour
	{
        public History       history;
        public Image         avatar;
        public Image         youWon;
        public Text          playerName;
        public Text          timeSpan;
        public Image         prize;
        public Text          rewardPoints;
        public GameObject    friendRequest;
        public GameObject    friendRequestSent;
        public GameObject    rematchButton;
    
        public void Init(History _history)
        {
            gameObject.SetActive(true);
            history = _history;

            // The picture loads asynchronously; once it is assigned, unused assets are unloaded so
            // the sprite it replaces can be released.
            SDK_Manager.Instance.GetPic(history.competitor.avatar_image, delegate(Sprite sprite) 
            {
                avatar.sprite = sprite;
                Resources.UnloadUnusedAssets();
            });
			
			youWon.sprite      = (history.won > 0) ? NotificationsMenu_CD.Instance.youWon        : NotificationsMenu_CD.Instance.youLost;
			playerName.text    = history.competitor.name;
			timeSpan.text      = SDK_Manager.TimeSpanFromUnixTimeStamp(history.completeDate);
			// Rematch is offered only when won is exactly 0, and any positive value counts as a
			// win.
			rematchButton.SetActive(history.won == 0);
			
			// isFriend is parsed from a numeric string. For a non-friend, friendRequestSent 0
			// shows the send button and 1 shows the sent marker, while any other value shows
			// neither.
			friendRequest.SetActive    (int.Parse(history.competitor.isFriend) == 0 && history.competitor.friendRequestSent == 0);
			friendRequestSent.SetActive(int.Parse(history.competitor.isFriend) == 0 && history.competitor.friendRequestSent == 1);
			
			rewardPoints.gameObject.SetActive(false);
			// Codes "1", "5", "10" and "20" give 50 reward points per unit, so "5" with won 1
			// gives won5 and "250 RP Won". Any other code, including null, falls to the practice
			// artwork and "1 RP Won".
			switch(history.prize)
			{
				case "1":
					prize.sprite = (history.won > 0) ? NotificationsMenu_CD.Instance.won1        : NotificationsMenu_CD.Instance.prize1;
					rewardPoints.text = "50 RP Won";
				break;
				case "5":
					prize.sprite = (history.won > 0) ? NotificationsMenu_CD.Instance.won5        : NotificationsMenu_CD.Instance.prize5;
					rewardPoints.text = "250 RP Won";
				break;
				case "10":
					prize.sprite = (history.won > 0) ? NotificationsMenu_CD.Instance.won10       : NotificationsMenu_CD.Instance.prize10;
					rewardPoints.text = "500 RP Won";
				break;
				case "20":
					prize.sprite = (history.won > 0) ? NotificationsMenu_CD.Instance.won20       : NotificationsMenu_CD.Instance.prize20;
					rewardPoints.text = "1000 RP Won";
				break;
				default:
					prize.sprite = (history.won > 0) ? NotificationsMenu_CD.Instance.wonPractice : NotificationsMenu_CD.Instance.prizePractice;
					rewardPoints.text = "1 RP Won";
				break;
			}
		}
		
		public void SendFriendRequest()
		{
			SDK_Manager.Instance.GetComponent<SendFriendRequest>().Execute(history.competitor.mid, delegate(bool success, string error) 
			{
				if(!string.IsNullOrEmpty(error))
				{
					Alerts.GenericMessage(error);
				}
				else
				{	
					string submessage = history.competitor.name;
					// Names over 30 characters are cut to their first 20, so a 35-character name
					// shows only 20 characters in the alert.
					if(submessage.Length > 30)
					{
						submessage = submessage.Substring(0, 20);
					}
					
					if(success) 
					{
						Alerts.GenericMessage("Friend Request sent to " + submessage);
						friendRequest.SetActive    (false);
						friendRequestSent.SetActive(true);
					}
					else
					{
						Alerts.GenericMessage("Friend Request was NOT sent to " + submessage);
					}
				}
			});
			
		}
		
		public void Rematch()
		{
			if(SDK_Manager.Instance.settings.featureBlocking.blockOfflineChallenge)
			{
				Alerts.GenericMessage("This game doesn't support Offline Challenges");
			}
			else
			{
				FriendsMenu.Instance.ChallengeOfflineFriend(history.competitor.mid, history.competitor.name);
			}
		}
	
		public void MoreDetails()
		{	
			DetailedMatchResult.Instance.Show(history);
		}
	}
}
