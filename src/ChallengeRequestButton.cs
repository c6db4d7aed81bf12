/*
 * Fills one row of the challenge list from a ChallengeRequest and handles its buttons. Set picks
 * prize art and fee text from the prize tier, works out from member IDs whether the local player
 * received or sent the request, and shows only the buttons fitting that side and status. Each
 * handler passes the request on, then has NotificationsMenu_CD remove the row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo{
	public class ChallengeRequestButton : MonoBehaviour {
		public ChallengeRequest challengeRequest;
		public Image avatar;
		public Text challengeFrom;
		public Text playerName;
		public Text fee;
		public Text rewardPoints;
		public Image prize;
		public Image feeImage;
		public GameObject acceptBtn, refuseBtn, cancelBtn, playBtn, challengeRejected;

        public void Set(ChallengeRequest req)
        {
            challengeRequest = req;
            this.gameObject.SetActive(true);
            // Status 3 is the rejected state; every action button is hidden for it further down.
            challengeRejected.SetActive(req.status == 3);
            // E.g. "5" shows the prize5 sprite, Fee: 300 and RP: 250; any unlisted value, null
            // included, falls to the practice tier.
            switch (req.prize)
            {
                case "1":
                    prize.sprite = NotificationsMenu_CD.Instance.prize1;
                    feeImage.sprite = NotificationsMenu_CD.Instance.token;
                    fee.text = "Fee: 60";
                    rewardPoints.text = "RP: 50";
                    break;
                case "5":
                    prize.sprite = NotificationsMenu_CD.Instance.prize5;
                    feeImage.sprite = NotificationsMenu_CD.Instance.token;
                    fee.text = "Fee: 300";
                    rewardPoints.text = "RP: 250";
                    break;
                case "10":
                    prize.sprite = NotificationsMenu_CD.Instance.prize10;
                    feeImage.sprite = NotificationsMenu_CD.Instance.token;
                    fee.text = "Fee: 600";
                    rewardPoints.text = "RP: 500";
                    break;
                case "20":
                    prize.sprite = NotificationsMenu_CD.Instance.prize20;
                    feeImage.sprite = NotificationsMenu_CD.Instance.token;
                    fee.text = "Fee: 1200";
                    rewardPoints.text = "RP: 1000";
                    break;
                default:
                    prize.sprite = NotificationsMenu_CD.Instance.prizePractice;
                    feeImage.sprite = NotificationsMenu_CD.Instance.energyPoint;
                    fee.text = "Fee: 1";
                    rewardPoints.text = "RP: 1";
                    break;
            }
		
			// A match means the local player was challenged, so the challenger's name and avatar
			// show; otherwise the local player sent it and the competitor shows.
			if (req.competitorMid.Equals (SDK_Manager.Instance.memberID.ToString ())) {
					string username = req.username;
					// Names over 30 characters keep only their first 30.
					if (username.Length > 30) {
						username = username.Substring (0, 30);
					}
					playerName.text = username;
				// The sprite is set in GetPic's callback, then unused assets are unloaded.
				SDK_Manager.Instance.GetPic(challengeRequest.avatarImage, (Sprite sprite)=>{
					avatar.sprite = sprite;
					Resources.UnloadUnusedAssets();
				});
				challengeFrom.text = "Match Request from";
				// Status 2 shows play until a winner is recorded; a status other than 1, 2 or 3
				// leaves the buttons as they were.
				switch (req.status) {
				case 1:
					acceptBtn.SetActive (true);
					refuseBtn.SetActive (true);
					cancelBtn.SetActive (false);
					playBtn.SetActive (false);
					break;
				case 2:
					acceptBtn.SetActive (false);
					refuseBtn.SetActive (false);
					cancelBtn.SetActive (false);
					playBtn.SetActive (true);
					if (!string.IsNullOrEmpty (req.winnerUsername))
						playBtn.SetActive (false);
					break;
				case 3:
					acceptBtn.SetActive (false);
					refuseBtn.SetActive (false);
					cancelBtn.SetActive (false);
					playBtn.SetActive (false);
					break;
				}
			} else {
					string username = req.competitorUsername;
					if (username.Length > 30) {
						username = username.Substring (0, 30);
					}
					playerName.text = username;
				SDK_Manager.Instance.GetPic(challengeRequest.competitorAvatarImage, (Sprite sprite)=>{
					avatar.sprite = sprite;
					Resources.UnloadUnusedAssets();
				});
				challengeFrom.text = "Match Request to";
				switch (req.status) {
				// The sender of a pending request may only cancel it.
				case 1:
					acceptBtn.SetActive (false);
					refuseBtn.SetActive (false);
					cancelBtn.SetActive (true);
					playBtn.SetActive (false);
					break;
				case 2:
					acceptBtn.SetActive (false);
					refuseBtn.SetActive (false);
					cancelBtn.SetActive (false);
					playBtn.SetActive (true);
					if (!string.IsNullOrEmpty (req.winnerUsername))
						playBtn.SetActive (false);
					break;
				case 3:
					acceptBtn.SetActive (false);
					refuseBtn.SetActive (false);
					cancelBtn.SetActive (false);
					playBtn.SetActive (false);
					break;
				}
			}
		}
		/// <summary>
		/// Accept and play differ only in the flag passed to PlayOfflineChallenge.
		/// </summary>
		public void AcceptChallenge(){
			MultiplayerManager.Instance.PlayOfflineChallenge(challengeRequest, true);
			NotificationsMenu_CD.Instance.RemoveChallengeRequest (this);
		}
		public void PlayChallenge(){
			MultiplayerManager.Instance.PlayOfflineChallenge(challengeRequest, false);
			NotificationsMenu_CD.Instance.RemoveChallengeRequest (this);
		}
		/// <summary>
		/// The reject result is ignored; the player with the request's mid is told to reload.
		/// </summary>
		public void RefuseChallenge(){
			SDK_Manager.Instance.GetComponent<ChallengeTournamentReject> ().Execute(challengeRequest.id.ToString(), (string a, bool b)=>{});
			MultiplayerManager.Instance.TellPlayerToLoadOfflineRequests(challengeRequest.mid.ToString());
			NotificationsMenu_CD.Instance.RemoveChallengeRequest (this);
		}
		/// <summary>
		/// Cached points show at once, and a fresh fetch follows when the reject call answers.
		/// </summary>
		public void CancelChallenge(){
			SDK_Manager.Instance.GetComponent<ChallengeTournamentReject> ().Execute(challengeRequest.id.ToString(), (string a, bool b)=>{ BottomBarScript.Instance.ResetPointsFromAPI (); });
			BottomBarScript.Instance.ResetPoints ();
			MultiplayerManager.Instance.TellPlayerToLoadOfflineRequests (challengeRequest.competitorMid.ToString());
			NotificationsMenu_CD.Instance.RemoveChallengeRequest (this);
		}
	}
}
