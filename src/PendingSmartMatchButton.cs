/*
 * Shows one unmatched smart challenge as a row. Init stores the challenge, shows its score, and
 * maps its prize string to a sprite and a reward-point label; Cancel asks the SDK for a refund.
 * After a successful refund the row reports itself to NotificationsMenu_CD.Instance, which drops
 * it from the cached list and hides or destroys it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo
{
    public class PendingSmartMatchButton : MonoBehaviour
    {
        public PendingSmartChallenge smartChallenge;
        public Text score;
        public Image prize;
        public Text rewardPoints;
        public Button cancelBtn;

        public void Init(PendingSmartChallenge smartMatch)
        {
            gameObject.SetActive(true);

            smartChallenge = smartMatch;
            score.text = smartMatch.score;
            // Prize "10" shows prize10 and "500 RP Won". Any value other than the four listed,
            // including null, falls to the practice sprite and "1 RP Won".
            switch (smartMatch.prize)
            {
                case "1":
                    prize.sprite = NotificationsMenu_CD.Instance.prize1;
                    rewardPoints.text = "50 RP Won";
                    break;
                case "5":
                    prize.sprite = NotificationsMenu_CD.Instance.prize5;
                    rewardPoints.text = "250 RP Won";
                    break;
                case "10":
                    prize.sprite = NotificationsMenu_CD.Instance.prize10;
                    rewardPoints.text = "500 RP Won";
                    break;
                case "20":
                    prize.sprite = NotificationsMenu_CD.Instance.prize20;
                    rewardPoints.text = "1000 RP Won";
                    break;
                default:
                    prize.sprite = NotificationsMenu_CD.Instance.prizePractice;
                    rewardPoints.text = "1 RP Won";
                    break;
            }
            // Cancel stays disabled until SDK_Manager reports that a day has passed since the
            // challenge's timestamp.
            cancelBtn.interactable = SDK_Manager.DidOneDayPassedFromUnixTimeStamp(smartMatch.date);
        }

        public void Cancel()
        {
            // Disabled up front to block repeat refund calls. It is re-enabled only on error, and
            // if the call returns neither an error nor success it stays disabled.
            cancelBtn.interactable = false;
            SDK_Manager.Instance.GetComponent<ChallengeTournamentRefund>().Execute(smartChallenge.id, (success, error) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    cancelBtn.interactable = true;
                    Alerts.GenericMessage(error);
                }
                else if (success)
                {
                    NotificationsMenu_CD.Instance.RemovePendingSmartMatch(this);
                }
            });
        }
    }
}
