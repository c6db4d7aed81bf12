/*
 * Fills the lobby's player rows from the multiplayer lobby lists and from the server's AI players,
 * and starts a challenge against a chosen player. RefreshFromMultiplayerManager redraws every row
 * group through ShowRows. It runs on each enable and again whenever GetAiPlayers receives a new AI
 * list. ChallengeFriend stores the opponent in Alerts, then either waits for a game choice or goes
 * straight to prize selection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SolneVo
{
    public class LobbyMenu : Menu
    {
        /// <summary>
        /// Set only by Initialize, which SDK_Manager.Start calls, not by Awake.
        /// </summary>
        public static LobbyMenu Instance;

        public FriendScript[] friendRows;
        public FriendScript[] globalPlayerRows;
        public FriendScript[] championRows;
        public FriendScript[] aiPlayerRows;
        public Text onlineStatus;

        /// <summary>
        /// Persists across fetches so each AI player keeps the same Friend object.
        /// </summary>
        internal List<Friend> aiPlayers = new List<Friend>();
        /// <summary>
        /// Starts empty, so a refresh before the first AI fetch shows no AI rows.
        /// </summary>
        internal Friend[] activeAiplayers = new Friend[0];

        public void Initialize()
        {
            Instance = this;
        }

        /// <summary>
        /// Draws the lists already held, then asks for a fresh lobby user list.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            RefreshFromMultiplayerManager();
            MultiplayerManager.Instance.GetUsersInLobby();
        }

        public void GetAiPlayers()
        {
            // With AI turned off in settings, activeAiplayers stays as it was.
            if (!SDK_Manager.Instance.settings.aiEnabled)
            {
                return;
            }
            SDK_Manager.Instance.GetComponent<GetAiPlayersInfo>().Execute(delegate (GameInformationResult[] infos, string error)
            {
                if (!string.IsNullOrEmpty(error))
                {
                    SDK_Manager.Debug(error);
                    return;
                }
                List<Friend> active = new List<Friend>();
                foreach (GameInformationResult info in infos)
                {
                    // keep one Friend per AI player: lastHandlingRequestsTime lives on it
                    Friend aiPlayer = aiPlayers.Find(a => a.member_id.Equals(info.MemberID));
                    if (aiPlayer == null)
                    {
                        aiPlayer = new Friend();
                        aiPlayer.member_id = info.MemberID;
                        aiPlayers.Add(aiPlayer);
                    }
                    aiPlayer.username = info.Username;
                    aiPlayer.name = info.Name;
                    aiPlayer.avatar_image = info.Avatar;
                    // Occupied AI players stay in aiPlayers but are left out of the rows.
                    aiPlayer.Occupied = info.Occupied;
                    if (!aiPlayer.Occupied)
                    {
                        active.Add(aiPlayer);
                    }
                }
                activeAiplayers = active.ToArray();
                RefreshFromMultiplayerManager();
            });
        }

        public void RefreshFromMultiplayerManager()
        {
            // In championship mode the friend and global rows are emptied and only champion rows
            // show; outside it, champion rows are empty. AI rows show in both modes.
            MultiplayerManager.LobbyMultiplayerManagerFields lobby = MultiplayerManager.Instance.lobbyFields;
            bool championship = SDK_Manager.Instance.championshipMode;
            int shown = ShowRows(friendRows, championship ? null : lobby.friends, false);
            shown += ShowRows(globalPlayerRows, championship ? null : lobby.globalPlayers, false);
            shown += ShowRows(championRows, championship ? lobby.champions : null, false);
            shown += ShowRows(aiPlayerRows, new List<Friend>(activeAiplayers), true);
            // The status text appears only when not a single row in any group was filled.
            onlineStatus.gameObject.SetActive(shown == 0);
            onlineStatus.text = "No players online right now";
        }

        /// <summary>
        /// Fills the first rows and hides the rest, returning how many were filled. With 3 rows and
        /// 5 players, 3 are filled; with 2 players, rows 0 and 1 are filled and row 2 is hidden. A
        /// null list hides every row.
        /// </summary>
        int ShowRows(FriendScript[] rows, List<Friend> players, bool aiPlayer)
        {
            int count = players == null ? 0 : Mathf.Min(rows.Length, players.Count);
            for (int i = 0; i < rows.Length; i++)
            {
                if (i < count)
                {
                    rows[i].Init(players[i], false, true, aiPlayer);
                }
                else
                {
                    rows[i].gameObject.SetActive(false);
                }
            }
            return count;
        }

        public void ChallengeFriend(string mid, string name, bool aiPlayer)
        {
            Alerts.Instance.selectedOnlineFriendMid = mid;
            Alerts.Instance.selectedOnlineFriendName = name;
            Alerts.Instance.aiPlayer = aiPlayer;
            // A scene with a game selection menu asks for a game first and continues in
            // SelectedGame.
            if (MenuManager.Instance.gameSelection)
            {
                SDK_Manager.OnGameSelected = SelectedGame;
                MenuManager.Instance.SwitchTo(MenuManager.Instance.gameSelection);
            }
            else
            {
                SelectPrize();
            }
        }

        /// <summary>
        /// Clears the callback so it fires once, then returns to the lobby. A null or empty game
        /// name ends the challenge there.
        /// </summary>
        void SelectedGame(string gameName)
        {
            SDK_Manager.OnGameSelected = null;
            MenuManager.Instance.SwitchTo(this);
            if (!string.IsNullOrEmpty(gameName))
            {
                SelectPrize();
            }
        }

        void SelectPrize()
        {
            // In the US region the player picks on the selectPrize panel; elsewhere
            // SelectOnlinePrize(0) runs without any panel.
            if (SDK_Manager.Instance.region == NetworkRegion.US)
            {
                Alerts.Instance.selectPrize.SetActive(true);
            }
            else
            {
                Alerts.Instance.SelectOnlinePrize(0);
            }
        }
    }
}
