/*
 * Shows a leaderboard of friends' or global rankings. Enabling the menu, or switching its toggle,
 * hides every row and requests as many entries as there are row prefabs from a component on
 * SDK_Manager. GotRankings then fills the rows and the player's own row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo {
	public class RankingsMenu : Menu {

		private enum RankingsSubMenu {
			Friends,
			Global
		}

		public PlayerRankPrefab[] prefabs;
		public PlayerRankPrefab player;
		public Sprite[] sprites;
		public PlayerRank[] ranks;

		RankingsSubMenu subMenu;

		protected override void OnEnable() {
			base.OnEnable();

			subMenu = RankingsSubMenu.Friends;
			for (int i = 0; i < prefabs.Length; i++) { prefabs[i].gameObject.SetActive(false); }
			// The request size equals the number of rows, so the server is never asked for more
			// entries than can be shown.
			SDK_Manager.Instance.GetComponent<ChallengeTournamentTopWinnerFriends>().Execute(prefabs.Length, GotRankings);
		}

		void GotRankings(PlayerRank[] _ranks, string error) {
			// On error the message is logged and the rows stay hidden from before the request.
			if (!string.IsNullOrEmpty(error)) { SDK_Manager.Debug(error); return; }
			else {
				ranks = _ranks;

				bool foundSelf = false;

				// Both lengths bound the loop. For example, 3 ranks and 10 prefabs fill rows 0 to
				// 2, and rows 3 to 9 keep the hidden state set before the request.
				for (int i = 0; i < ranks.Length && i < prefabs.Length; i++) {
					prefabs[i].Init(ranks[i], prefabs.Length, sprites);
				}

				// Every returned rank is scanned, not just the shown ones. If several entries have
				// me above zero, the last one found fills the player row.
				foreach (PlayerRank r in ranks) {
					if (r.me > 0) { player.Init(r, prefabs.Length, sprites); foundSelf = true; }	
				}

				if (!foundSelf) { player.PlayerNotRanked(); }
			}
		}

		public void OpenSubMenu(GameObject subMenuToOpen) {
			// Toggles also report being switched off, so only the toggle turned on reloads. Names
			// other than the two cases do nothing.
			if (subMenuToOpen.GetComponent<Toggle>().isOn) {
				switch (subMenuToOpen.name) {
					case "Friends":
						subMenu = RankingsSubMenu.Friends;
						for (int i = 0; i < prefabs.Length; i++) { prefabs[i].gameObject.SetActive(false); }
						SDK_Manager.Instance.GetComponent<ChallengeTournamentTopWinnerFriends>().Execute(prefabs.Length, GotRankings);
						break;
					case "Global":
						subMenu = RankingsSubMenu.Global;
						for (int i = 0; i < prefabs.Length; i++) { prefabs[i].gameObject.SetActive(false); }
						SDK_Manager.Instance.GetComponent<ChallengeTournamentTopWinners>().Execute(prefabs.Length, GotRankings);
						break;
				}
			}
		}
	}
}
