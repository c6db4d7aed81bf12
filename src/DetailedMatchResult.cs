/*
 * Shows one played match in a panel: the names, a win or loss, a prize label, the time since
 * completion and the competitor's avatar. Initialize stores the component in the static Instance.
 * Show fills the fields and activates the panel, and Close hides it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo
{
    public class DetailedMatchResult : MonoBehaviour
    {
        public static DetailedMatchResult Instance;

        public Image avatar;
        public Text playerName;
        public Text competitorName;
        public Text result;
        public Text prize;
        public Text timeSpan;

        public void Initialize()
        {
            Instance = this;
        }

        public void Show(History history)
        {
            playerName.text = SDK_Manager.Instance.memberName;
            competitorName.text = history.competitor.name;
            result.text = (history.won > 0) ? "You Won" : "You Lost";
            // A prize of "0" reads as a practice match, and a prize of "5" becomes "$5 Match".
            prize.text = (history.prize == "0") ? "Practice Match" : "$" + history.prize + " Match";
            timeSpan.text = SDK_Manager.TimeSpanFromUnixTimeStamp(history.completeDate);
            SDK_Manager.Instance.GetPic(history.competitor.avatar_image, delegate (Sprite sprite)
            {
                avatar.sprite = sprite;
                Resources.UnloadUnusedAssets();
            });
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
