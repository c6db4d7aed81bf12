/*
 * Holds the top bar's toggles and play button; Initialize publishes this component through the
 * static Instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo
{
    public class TopBarScript : MonoBehaviour
    {
        public static TopBarScript Instance;

        public Toggle notifications;
        public Toggle friends;
        public Toggle shop;
        public Toggle rankings;
        public Toggle extended;
        public Button play;

        public void Initialize()
        {
            Instance = this;
        }
    }
}
