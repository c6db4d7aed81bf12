/*
 * Runs online play for a Unity game over a SmartFox connection. It logs in, keeps the player in a
 * lobby whose users are sorted into friend, global and champion lists, and trades realtime
 * challenges as private messages. It starts realtime, "matched later", AI and single-player
 * matches. Match state sits in static fields behind read-only properties and is cleared by
 * ResetFlags. Update pumps SmartFox events each frame, sends a periodic ping and runs the ready
 * and finish timers. Players report progress through user variables keyed by "type" and through
 * message strings, and matches end through EndSolneVoGame.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;

namespace SolneVo
{
	public partial class MultiplayerManager : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake; static members such as MatchTime and CompetitorScorePlacedMenu
		/// dereference it, so they need Awake to have run first.
		/// </summary>
		public static MultiplayerManager Instance;

		/// <summary>
		/// The Room ID.
		/// </summary>
		static string _RoomID;
		/// <summary>
		/// True once LoadGameSceneNotSmartFox starts a match that has no live opponent; cleared by
		/// ResetFlags.
		/// </summary>
		public static bool GetMatchedLater { get { return _GetMatchedLater; } }
		static bool _GetMatchedLater;
		/// <summary>
		/// Set only by the "switchToGame" private message. It selects the realtime branches in
		/// Update, GameUpdate, Surrender and ForceError.
		/// </summary>
		public static bool RealTimeMatch { get { return _RealTimeMatch; } }
		static bool _RealTimeMatch;
		/// <summary>
		/// Returns RoomID
		/// </summary>
		public static string RoomID { get { return _RoomID; } }
		/// <summary>
		/// The competitor's username.
		/// </summary>
		public static string CompetitorName { get { return _CompetitorName; } }
		static string _CompetitorName;
		/// <summary>
		/// The competitor's memberID.
		/// </summary>
		public static int CompetitorMemberID { get { return _CompetitorMemberID; } }
		/// <summary>
		/// Zero means no competitor; the speed hack callback in Awake checks this before trying to
		/// message anyone.
		/// </summary>
		static int _CompetitorMemberID;
		/// <summary>
		/// The competitor's Avatar url.
		/// </summary>
		public static string CompetitorAvatar { get { return _CompetitorAvatar; } }
		static string _CompetitorAvatar;
		/// <summary>
		/// The competitor's country Flag url.
		/// </summary>
		public static string CompetitorFlag { get { return _CompetitorFlag; } }
		static string _CompetitorFlag;
		/// <summary>
		/// Boolean that represents if the player surrendered.
		/// </summary>
		public static bool PlayerSurrendered { get { return _PlayerSurrendered; } }
		/// <summary>
		/// Set by Surrender and by the echoed "surrender" message; Update ends a realtime match
		/// once either side has surrendered.
		/// </summary>
		static bool _PlayerSurrendered;
		/// <summary>
		/// The player score.
		/// </summary>
		public static int PlayerScore { get { return _PlayerScore; } }
		/// <summary>
		/// In non-realtime matches GameUpdate writes this directly. In realtime matches it comes
		/// from this client's own "update" variable echo or its "final score" message.
		/// </summary>
		static int _PlayerScore;
		/// <summary>
		/// Boolean that represents if the competitor surrendered.
		/// </summary>
		public static bool CompetitorSurrendered { get { return _CompetitorSurrendered; } }
		static bool _CompetitorSurrendered;
		/// <summary>
		/// The competitor score.
		/// </summary>
		public static int CompetitorScore { get { return _CompetitorScore; } }
		/// <summary>
		/// Filled from the competitor's "update" variable, from their "final score" message, or by
		/// AiUpdate during AI matches.
		/// </summary>
		static int _CompetitorScore;
		/// <summary>
		/// The random seed.
		/// </summary>
		public static int Seed { get { return _Seed; } }
		/// <summary>
		/// Copied into UnityEngine.Random.seed and CD_Manager.Random.seed so both sides of a match
		/// draw the same random sequence; ResetFlags sets it to 0.
		/// </summary>
		static int _Seed;
		/// <summary>
		/// The offline Challenge request ID.
		/// </summary>
		public static string ChallengeRequestID { get { return _ChallengeRequestID; } }
		/// <summary>
		/// A non-empty value makes OnGetMatchedLater skip the smart-match server call, because the
		/// offline challenge already supplied the seed.
		/// </summary>
		static string _ChallengeRequestID;
		public static bool MatchError { get { return _MatchError; } }
		/// <summary>
		/// Set when the ready wait times out, tournament setup fails, a "match error" message
		/// arrives, a non-score game reports Error, or ForceError runs.
		/// </summary>
		static bool _MatchError;
		public static bool PlayerCheat { get { return _PlayerCheat; } }
		static bool _PlayerCheat;
		public static bool CompetitorCheat { get { return _CompetitorCheat; } }
		static bool _CompetitorCheat;

		/// <summary>
		/// The tournament ID.
		/// </summary>
		public static string TournamentID { get { return _TournamentID; } }
		/// <summary>
		/// The tournament ID.
		/// </summary>
		static string _TournamentID;
		/// <summary>
		/// Match points balance before match.
		/// </summary>
		public static int BalanceBeforeMatch { get { return _BalanceBeforeMatch; } }
		/// <summary>
		/// Snapshot of SDK_Manager.matchPoints taken when a match is set up, before any fee changes
		/// the balance.
		/// </summary>
		static int _BalanceBeforeMatch;
		/// <summary>
		/// The current match result status (Only for non score based games).
		/// </summary>
		public static MatchResultStatus CurrentMatchResultStatus { get { return _CurrentMatchResultStatus; } }
		/// <summary>
		/// Holds this player's own outcome. When the competitor reports a status, their PlayerWon
		/// is stored here as CompetitorWon and their CompetitorWon as PlayerWon.
		/// </summary>
		static MatchResultStatus _CurrentMatchResultStatus;
		/// <summary>
		/// Returns true if the player was the one who created the match (Only for non score based games).
		/// </summary>
		public static bool PlayerIsCreator { get { return _PlayerIsCreator; } }
		/// <summary>
		/// True when the room's "owner" variable equals this member's ID, and always for AI
		/// matches; only the creator sets up the tournament.
		/// </summary>
		static bool _PlayerIsCreator;
		public static bool AiPlayer { get { return _AiPlayer; } }
		/// <summary>
		/// Marks an AI match. Scores then come from AiUpdate rather than from server variables.
		/// </summary>
		static bool _AiPlayer;
		public static bool DontShowAd { get { return _DontShowAd; } }
		static bool _DontShowAd;
		public static HWID_Object[] MatchedMemberActiveHWIDs { get { return _MatchedMemberActiveHWIDs; } }
		/// <summary>
		/// Active device IDs of the matched member, filled from the smart-match response or the
		/// offline challenge HWID lookup; null after ResetFlags.
		/// </summary>
		static HWID_Object[] _MatchedMemberActiveHWIDs;
		

		///<summary>
		/// The maximum lag allowed to receive realtime matches. Any public realtime match with lag higher than this will not be displayed
		/// and direct realtime matches will not be possible.
		/// </summary>
		public int maxAllowedLag;
		/// <summary>
		/// Mirror of Lag kept only so the value shows in the Inspector.
		/// </summary>
		[SerializeField] private int lag;
		/// <summary>
		/// Absolute lag from the PING_PONG event, reset to 0 on login. Realtime challenges ask for
		/// confirmation when it exceeds maxAllowedLag.
		/// </summary>
		public static int Lag { get; private set; }

		/// <summary>
		/// Host and port used by ConnectSmartFox.
		/// </summary>
		public string serverName = "203.0.113.1";
		public int serverPort = 9933;
		public LogLevel logLevel = LogLevel.DEBUG;
		public ISolneVoGame solneVoGame;
		//Network vars
		private SmartFox smartFox;
		private string loginErrorMessage = string.Empty;
		private string serverConnectionStatusMessage = string.Empty;
		/// <summary>
		/// While true, incoming invitations are declined and OnGetMatchedLater and LoadGameScene do
		/// nothing. LeaveRoom, DisconnectSmartFox and ResetFlags clear it.
		/// </summary>
		internal bool gameStarted;
		private string initialLoadingMessage;
		public RoomType roomType;
		/// <summary>
		/// Seconds between sends of the ping user-variable request in Update.
		/// </summary>
		public float pingTime;
		public Text pingText;
		/// <summary>
		/// Sender of the invitation currently shown to this player; always assigned together with
		/// receivedInvitation.
		/// </summary>
		internal User inviter;
		/// <summary>
		/// Target of the invitation this player sent; looked up by member ID, which is the SmartFox
		/// user name.
		/// </summary>
		internal User invitee;
		/// <summary>
		/// Set when the "start" echo finds the match room does not hold exactly two users.
		/// </summary>
		internal bool dontPayFee;
		internal ISFSObject receivedInvitation;
		internal ISFSObject sentInvitation;
		private float pingTimer;
		/// <summary>
		/// While false, an incoming "invite" is answered with "Can't receive Challenge". It is
		/// cleared while balance checks or matches are in progress.
		/// </summary>
		private bool canAcceptChallenge;
		private bool playerFinishedGame;
		private bool competitorFinishedGame;
		private bool playerReady;
		private bool competitorReady;
		private bool allPlayersReady;
		private bool allPlayersFinished;
		/// <summary>
		/// Opponent chosen in LoadGameScene. In-match private messages such as final score, custom
		/// updates, surrender and match error are addressed to its Id.
		/// </summary>
		private User currentCompetitor;
		private bool playerFinalScoreReceived;
		private bool competitorFinalScoreReceived;
		private ISFSObject competitorData;
		private MatchResultStatus competitorStaus;
		/// <summary>
		/// Name of the room the player is treated as being in. It is compared with "The Lobby" in
		/// OnUserVariableUpdate and cleared when leaving or disconnecting.
		/// </summary>
		[SerializeField] private string currentRoom;
		[SerializeField] private string leftRoom;
		public bool IsConnected { get { return smartFox != null && smartFox.IsConnected; } }
		/// <summary>
		/// Built once in Awake and re-sent every pingTime seconds from Update.
		/// </summary>
		private SetUserVariablesRequest ping;
		/// <summary>
		/// Scratch reference reused by Update's loops over room users.
		/// </summary>
		private UserVariable temp;
		/// <summary>
		/// Counts down the finish wait, set to 8 seconds by StartCheckingAllPlayersFinished; zero
		/// or less means no wait is running.
		/// </summary>
		private float checkingAllPlayersFinishedTimer;
		/// <summary>
		/// Counts down to the next once-per-second resend of this player's state during the finish
		/// wait.
		/// </summary>
		private float sendFinishedTimer;
		/// <summary>
		/// Counts down the ready wait, set to 10 seconds by "switchToGame"; the match errors out if
		/// it reaches zero first.
		/// </summary>
		private float checkingAllPlayersReadyTimer;
		/// <summary>
		/// Set just before the logout in JoinLobbyLaterCoroutine, so that OnLOGOUT logs straight
		/// back in.
		/// </summary>
		private bool delayedJoinLobby;
		/// <summary>
		/// Once this reaches 3, JoinLobbyLaterCoroutine logs out and back in instead of only
		/// rejoining the lobby, then resets it to 0.
		/// </summary>
		private int createdRooms;
		/// <summary>
		/// Stored by DisconnectSmartFox; when true, OnConnectionLost reconnects at once.
		/// </summary>
		private bool lobbyLogout;
		private DateTime matchStartTime;
		/// <summary>
		/// Seconds since matchStartTime, which Update stamps when both players are ready.
		/// </summary>
		public static double MatchTime { get { return (DateTime.Now - Instance.matchStartTime).TotalSeconds; } }
		/// <summary>
		/// Read from SDK settings in Start; when true, Escape does not open the pause alert.
		/// </summary>
		private bool gameHandlesPauseMessages;
        [System.Serializable]
		public class LobbyMultiplayerManagerFields
		{
			/// <summary>
			/// Seconds between the lobby refreshes that Update triggers through GetUsersInLobby.
			/// </summary>
			public float refreshRate;
			/// <summary>
			/// Scratch holder for List.Find results, shared by the list-merging helpers and nulled
			/// after each pass.
			/// </summary>
			internal Friend temp;
			/// <summary>
			/// Collects entries to delete after a foreach, since a list cannot be changed while it
			/// is being enumerated.
			/// </summary>
			internal List<Friend> toRemove;
			public List<Friend> friends;
			public List<Friend> globalPlayers;
			/// <summary>
			/// Every non-champion lobby user seen so far; the friends and globalPlayers lists are
			/// pruned against it.
			/// </summary>
			public List<Friend> allNonChampions;
			public List<Friend> champions;
			/// <summary>
			/// Copy of the friend IDs returned by FilterFriendsIds, used to flag lobby entries as
			/// friends.
			/// </summary>
			internal List<Friend> tempArray;
			public List<SmartFoxAiPlayer> aiPlayers;
			internal float timer;
			/// <summary>
			/// Guards against overlapping refreshes, including while the asynchronous friend filter
			/// call is pending.
			/// </summary>
			internal bool refreshing;
			/// <summary>
			/// Suppresses the "came online" sounds on the first population of the lists.
			/// </summary>
			internal bool firstTimeLoading;
			/// <summary>
			/// Server time this client last published when claiming an AI player; compared with
			/// other clients' claims.
			/// </summary>
			internal int myServerTimeForHandlingAiRequest;
		}
		public LobbyMultiplayerManagerFields lobbyFields;
		[System.Serializable]
		public class SmartFoxAiPlayer
		{
			public string mid;
			public int occupiedSince;
		}
		/// <summary>
		/// Values equal the entry amount in dollars, so a cast to int gives the prize value
		/// directly.
		/// </summary>
		public enum RoomType
		{
			FreePlay = 0,
			OneDollar = 1,
			FiveDollar = 5,
			TenDollar = 10,
			TwentyDollar = 20
		}
		/// <summary>
		/// The competitor score placed menu.
		/// </summary>
		public static int CompetitorScorePlacedMenu { get { return Instance.currentCompetitor.GetVariable("score").GetIntValue(); } }
		/// <summary>
		/// Returns true if player sent an offline challenge.
		/// </summary>
		/// <value><c>true</c> if player sent an offline challenge; otherwise, <c>false</c>.</value>
		public static bool PlayerSentOfflineChallenge {get; private set;}

        /// <summary>
        /// Allocation order matters: the lobby lists must exist before Update starts calling
        /// GetUsersInLobby.
        /// </summary>
        void Awake()
		{
			Instance = this;
			canAcceptChallenge = true;
            solneVoGame = MenuManager.Instance.game as ISolneVoGame;

			// Create ping user variable request
			List<UserVariable> userVars = new List<UserVariable>();
			// The value sent never changes; sending it keeps user-variable traffic flowing, while
			// the lag itself comes from the lag monitor.
			userVars.Add(new SFSUserVariable("ping", 0));
			ping = new SetUserVariablesRequest(userVars);
			SpeedHackDetector.StartDetection(() => 
			{ 
				_PlayerCheat = true;
				if (!CompetitorMemberID.Equals(0))
				{
					// Users are looked up by member ID because the login request uses the member
					// ID as the user name.
					User competitor = IsConnected ? smartFox.UserManager.GetUserByName(CompetitorMemberID.ToString()) : null;
					if(competitor != null)
					{
						smartFox.Send(new PrivateMessageRequest("I cheat", competitor.Id));
					}
				}
				Alerts.GenericMessage("Speed Hack detected!"); 
			}, 1f, 5, 30);

			// Fresh lists on every Awake, so lobby state never carries over from an earlier
			// instance.
			lobbyFields.friends = new List<Friend>();
			lobbyFields.globalPlayers = new List<Friend>();
			lobbyFields.champions = new List<Friend>();
			lobbyFields.toRemove = new List<Friend>();
			lobbyFields.allNonChampions = new List<Friend>();
			lobbyFields.tempArray = new List<Friend>();
			lobbyFields.aiPlayers = new List<SmartFoxAiPlayer>();
			lobbyFields.refreshing = false;
			lobbyFields.firstTimeLoading = true;

		}

		void Start()
		{
			// Read in Start rather than Awake, so SDK_Manager.Instance.settings has been set up by
			// then.
			gameHandlesPauseMessages = SDK_Manager.Instance.settings.gameHandlesPauseMessages;
		}

		public void ToggleChampionship()
		{
			List<UserVariable> userVars = new List<UserVariable>();
			// The "type" of "other" matches no case in OnUserVariableUpdate, so the change only
			// publishes the champion flag to other clients.
			userVars.Add(new SFSUserVariable("type", "other"));
			userVars.Add(new SFSUserVariable("champion", SDK_Manager.Instance.championshipMode));
			smartFox.Send(new SetUserVariablesRequest(userVars));
		}

		void Update()
		{
			// As Unity is not thread safe, we process the queued up callbacks on every frame
			if (smartFox != null)
			{
				// SmartFox queues its callbacks, and this call runs them on Unity's main thread,
				// so every event handler here runs inside Update.
				smartFox.ProcessEvents();

				if(smartFox.IsConnected)
				{
					// For example, with pingTime 5 the ping request goes out about every five
					// seconds while connected.
					pingTimer += Time.deltaTime;
					if(pingTimer > pingTime)
					{
						pingTimer = 0;
						smartFox.Send(ping);
					}

					if(RealTimeMatch)
					{
						// Ready wait: while the game menu shows, each client polls both users'
						// "ready" variables until both are true or the 10-second timer from
						// "switchToGame" runs out.
						if(gameStarted && !allPlayersReady)
						{
							if(MenuManager.Instance.activeMenu == MenuManager.Instance.game)
							{						
								if(checkingAllPlayersReadyTimer > 0)
								{
									// Polling starts only once the competitor is in the room; a
									// room with one user just lets the timer run down.
									if (smartFox.RoomManager.GetRoomByName(currentRoom).UserCount > 1)
									{
										foreach (User usr in smartFox.LastJoinedRoom.UserList)
										{
											temp = usr.GetVariable("ready");
											if (temp != null)
											{
												if (!usr.Equals(smartFox.MySelf))
												{
													competitorReady = temp.GetBoolValue();
												}
												else
												{
													playerReady = temp.GetBoolValue();
												}
											}
										}
										// Both ready: timestamp the start for MatchTime, begin
										// recording, and let the game begin; allPlayersReady stops
										// this block running again.
										if (competitorReady && playerReady)
										{
											allPlayersReady = true;
											matchStartTime = DateTime.Now;
											RecordingManager.Instance.Record();
											solneVoGame.AllPlayersReady();
										}
									}
									checkingAllPlayersReadyTimer -= Time.deltaTime;
								}
								else
								{
									// Ready timer ran out before both players were ready: mark the
									// error, end locally and tell the competitor so they end too.
									_MatchError = true;
									EndSolneVoGame();
									if(currentCompetitor != null)
									{
										smartFox.Send(new PrivateMessageRequest("match error", currentCompetitor.Id));
									}
								}
							}
						}
						
						// Finish wait: runs after StartCheckingAllPlayersFinished has armed the
						// 8-second timer and until both players have finished.
						if (checkingAllPlayersFinishedTimer > 0 && !allPlayersFinished) 
						{
							if (SDK_Manager.Instance.settings.nonScoreGame)
							{
								if (smartFox.LastJoinedRoom.UserCount < 2)
								{
									EndSolneVoGame();
								}
								else
								{
									checkingAllPlayersFinishedTimer -= Time.deltaTime;
									if (checkingAllPlayersFinishedTimer <= 0 && !allPlayersFinished)
									{
										EndSolneVoGame();
									}
								}
							}
							else
							{
								if (smartFox.LastJoinedRoom.UserCount < 2)
								{
									EndSolneVoGame();
								}
								else
								{
									// Only the competitor's flag is read here; playerFinishedGame
									// is set locally by GameUpdate and by this client's own
									// "update" echo.
									foreach (User usr in smartFox.LastJoinedRoom.UserList)
									{
										temp = usr.GetVariable("finished");
										if (temp != null)
										{
											if (!usr.Equals(smartFox.MySelf))
											{
												competitorFinishedGame = temp.GetBoolValue();
											}
										}
									}
									// Both finished, or either side surrendered: disarm the timer,
									// mark finished so later calls end at once, and close the
									// match.
									if ((playerFinishedGame && competitorFinishedGame) || _CompetitorSurrendered || _PlayerSurrendered)
									{
										StopCheckingAllPlayersFinished();
										allPlayersFinished = true;
										EndSolneVoGame();
									}
									else
									{
										// GameUpdate publishes only while playerFinishedGame is
										// false. This once-a-second resend therefore republishes
										// the current score when the wait was started by the
										// competitor finishing first.
										if (sendFinishedTimer < 0)
										{
											sendFinishedTimer = 1.0f;
											GameUpdate(_PlayerScore, playerFinishedGame);
										}
									}
									checkingAllPlayersFinishedTimer -= Time.deltaTime;
									sendFinishedTimer -= Time.deltaTime;
									// After 8 seconds without both finish flags the match ends
									// anyway, with whatever scores were last received.
									if (checkingAllPlayersFinishedTimer <= 0 && !allPlayersFinished)
									{
										EndSolneVoGame();
									}
								}
							}
						}
					}
				}
				// GetUsersInLobby sets the timer back to refreshRate, so this fires about once per
				// refreshRate seconds while the client exists.
				lobbyFields.timer -= Time.deltaTime;
				if(lobbyFields.timer <= 0)
				{
					GetUsersInLobby();
				}
			}

			// Escape opens the pause alert only in the game menu, and only when the game does not
			// handle pausing itself.
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				if(!gameHandlesPauseMessages)
				{
					if(MenuManager.Instance.activeMenu == MenuManager.Instance.game)
					{
						Alerts.PauseMessage();
					}
				}
			}
		}

		/// <summary>
		/// Common exit for every match type: stop the recording, then hand control back to the
		/// game, which reads the static result properties.
		/// </summary>
		private void EndSolneVoGame()
		{
			RecordingManager.Instance.StopRecording();
			solneVoGame.MultiplayerEnded();
		}

		/// <summary>
		/// If everyone has already finished the match ends at once. Otherwise the timers are armed
		/// only when idle, so a second call does not extend a wait already running: calling at 8 s
		/// left and again at 5 s leaves 5 s.
		/// </summary>
		private void StartCheckingAllPlayersFinished()
		{
			if(allPlayersFinished)
			{
				EndSolneVoGame();
			}
			else
			{
				if(checkingAllPlayersFinishedTimer <= 0)
				{
					checkingAllPlayersFinishedTimer = 8.0f;
					sendFinishedTimer = 1.0f;
				}
			}
		}

		/// <summary>
		/// Disarms the finish wait and resets the resend timer to its one-second starting value.
		/// </summary>
		private void StopCheckingAllPlayersFinished()
		{
			checkingAllPlayersFinishedTimer = 0;
			sendFinishedTimer = 1.0f;
		}

		/// <summary>
		/// Sends my final score to my competitor, to be compared with the score they received from me.
		/// Gives better certainty that both my competitor and I received the correct score.
		/// </summary>
		public void SendMyFinalScore()
		{
			// OnPrivateMessage handles "final score" in both branches. A copy from this client
			// sets playerFinalScoreReceived, and one from the competitor sets CompetitorScore and
			// competitorFinalScoreReceived.
			ISFSObject data = new SFSObject();
			data.PutInt("score", _PlayerScore);
			smartFox.Send(new PrivateMessageRequest("final score", currentCompetitor.Id, data));
			StartCoroutine("CheckingFinalScore");
		}

		/// <summary>
		/// Waits up to 8 seconds, checked once per frame, for both final-score flags, then lets
		/// PlacedMenu show the realtime result with whatever scores arrived.
		/// </summary>
		private IEnumerator CheckingFinalScore()
		{
			float timer = 8.0f;
            while (timer > 0)
            {
                yield return new WaitForEndOfFrame();
				timer -= Time.deltaTime;
				if(playerFinalScoreReceived && competitorFinalScoreReceived)
				{
					timer = 0;
				}
			}
			PlacedMenu.Instance.RealTimeMatchResponse();
		}

		/// <summary>
		/// Match making to play online with someone random. Just set the amount of points you'd like to play against.
		/// Should be accessed trough Direct link to play button.
		/// </summary>
		/// <param name="prizeValue">The prize value. 0 for No Pay mode, 1 for new challengers only.</param> 
		public void OnSmartChallenge(int prizeValue)
		{
			if (SDK_Manager.Instance.settings.featureBlocking.blockSmartMatch)
			{
				Alerts.GenericMessage("This game doesn't support Smart Matches");
				return;
			}
			if (SDK_Manager.Instance.isLoggedIn)
			{
				SDK_Manager.Instance.currentPrizeValue = prizeValue;
				// Challenges are blocked while the balance check runs; the first delegate sets
				// this back to true, and the second receives the balances.
				canAcceptChallenge = false;
				SDK_Manager.Instance.CheckPlayerGamePoints(() =>
				{
					canAcceptChallenge = true;
				}
				, delegate (int mp, int ep, int rp, int money)
				{
					SDK_Manager.Instance.loading.SetActive(true);
					if (prizeValue == 0)
					{
						if (ep > 0)
						{
							OnGetMatchedLater();
						}
						else
						{
							BottomBarScript.Instance.NotEnoughFreePoints();
						}
					}
					else
					{
						if ((prizeValue * 60) <= mp)
						{
							OnGetMatchedLater();
						}
						else
						{
							BottomBarScript.Instance.NotEnoughMatchPoints((SDK_Manager.Instance.currentPrizeValue * 60) - mp);
						}
					}
				});
			}
		}
		/// <summary>
		/// Play a challenge that came through Offline process using PlayOffline() method. Retrieve the challenge object from SDK_Manager.offlineRequests list.
		/// </summary>
		/// <param name="challengeRequest">Challenge request.</param>
		/// <param name="iAmReceiver">If set to <c>true</c>, will charge player to play and start match. If set to <c>false</c>, will just start match without charging the player, as the player already paid to play when they sent the request.</param>
		public void PlayOfflineChallenge(ChallengeRequest challengeRequest, bool iAmReceiver)
		{
			// A throwaway seed; both branches below replace it with the challenge's own seed so
			// sender and receiver play the same sequence.
			UnityEngine.Random.seed = UnityEngine.Random.Range(1, 10000);
			SDK_Manager.Instance.currentPrizeValue = int.Parse(challengeRequest.prize);
			if(SDK_Manager.Instance.settings.pushNotificationsEnabled)
			{
				// The receiver looks up the device IDs of the challenge's sender (mid), and the
				// sender looks up the competitor (competitorMid).
				SDK_Manager.Instance.GetComponent<GetPushwooshHwids>().Execute(iAmReceiver ? challengeRequest.mid : challengeRequest.competitorMid, (error, success, active, inactive) =>
				{
					if (!String.IsNullOrEmpty(error))
					{
						SDK_Manager.Debug(error);
						return;
					}
					else
					{
						_MatchedMemberActiveHWIDs = active;
					}
				});
			}
			
			// The receiver pays here. The sender's fee was taken when the challenge was sent, so
			// that path starts without a balance check.
			if (iAmReceiver)
			{
				canAcceptChallenge = false;
				PlayerSentOfflineChallenge = false;
				SDK_Manager.Instance.CheckPlayerGamePoints(() =>
				{
					canAcceptChallenge = true;
				}
				, delegate (int mp, int ep, int rp, int money)
				{
					SDK_Manager.Instance.loading.SetActive(true);
					// The seed is applied only after the balance check succeeds, inside the
					// callback.
					UnityEngine.Random.seed = int.Parse(challengeRequest.seed);
					_Seed = UnityEngine.Random.seed;
					CD_Manager.Random.seed = _Seed;
					if (SDK_Manager.Instance.currentPrizeValue == 0)
					{
						if (ep > 0)
						{
							// The local balance is lowered by the cost just checked: one free
							// point, or prize × 60 match points (60 for prize 1).
							SDK_Manager.Instance.freePoints--;
							_ChallengeRequestID = challengeRequest.id.ToString();
							_CompetitorName = challengeRequest.username;
							_CompetitorMemberID = int.Parse(challengeRequest.mid);
							// Setting ChallengeRequestID first makes OnGetMatchedLater skip the
							// smart-match request and load the game with this seed.
							OnGetMatchedLater();
						}
						else
						{
							BottomBarScript.Instance.NotEnoughFreePoints();
						}
					}
					else
					{
						if ((SDK_Manager.Instance.currentPrizeValue * 60) <= mp)
						{
							SDK_Manager.Instance.matchPoints -= SDK_Manager.Instance.currentPrizeValue * 60;
							_ChallengeRequestID = challengeRequest.id.ToString();
							_CompetitorName = challengeRequest.username;
							_CompetitorMemberID = int.Parse(challengeRequest.mid);
							OnGetMatchedLater();
						}
						else
						{
							BottomBarScript.Instance.NotEnoughMatchPoints((SDK_Manager.Instance.currentPrizeValue * 60) - mp);
						}
					}
				});
			}
			else
			{              
				// Sender path: the competitor fields come from the competitor side of the request,
				// and PlayerSentOfflineChallenge records that no fee is due.
				UnityEngine.Random.seed = int.Parse(challengeRequest.seed);
				_Seed = UnityEngine.Random.seed;
				PlayerSentOfflineChallenge = true;
				CD_Manager.Random.seed = _Seed;
				_ChallengeRequestID = challengeRequest.id.ToString();
				_CompetitorName = challengeRequest.competitorUsername;
				_CompetitorMemberID = int.Parse(challengeRequest.competitorMid);
				OnGetMatchedLater();
			}
		}

		/// <summary>
		/// Sets the accept requests.
		/// </summary>
		/// <param name="set">If set to <c>true</c> set.</param>
		public void SetAcceptRequests(bool set)
		{
			// Lets other components open or close this client to incoming realtime invitations.
			canAcceptChallenge = set;
		}

		/// <summary>
		/// Challenge a member from my Friends List to play in realtime.
		/// </summary>
		/// <param name="mid">The Member ID of the Friend you want to challenge.</param>
		public void ChallengeOnlineFriend(string mid)
		{
			if (SDK_Manager.Instance.settings.featureBlocking.blockOnlineChallenge)
			{
				Alerts.GenericMessage("This game doesn't support Real Time Challenges");
				return;
			}
			// When lag is above the limit, the player must confirm; declining clears all match and
			// invitation state through ResetFlags.
			if (Lag > maxAllowedLag)
			{
				Alerts.Instance.requestSentMsg.transform.parent.gameObject.SetActive(false);
				Alerts.Yes_No("Your current internet connection has a high lag value.\nIt's not recommended to play a Real Time match. You can still challenge Friends under the Friends Tab or play Smart Match instead. If you lose connection you lose the match! Do you wish to play anyway?", false, delegate
				{ 
					SendOnlineChallengeToFriend(mid);
				}, delegate
				{
					ResetFlags();
				});
			}
			else
			{
				SendOnlineChallengeToFriend(mid);
			}
		}

		private void SendOnlineChallengeToFriend(string mid)
		{
			// Challenges are blocked from now on, so an invitation arriving meanwhile is answered
			// with "Can't receive Challenge".
			canAcceptChallenge = false;
			//Build a new object to notify the recipient of the challenge
			invitee = smartFox.UserManager.GetUserByName(mid);
			// The friend is no longer logged in to SmartFox, so the state is reset and the "no
			// longer available" popup is shown.
			if (invitee == null)
			{
				ResetFlags();
				Alerts.Instance.CloseAnyPopup();
				Alerts.Instance.competitorNoLongerAvailable.SetActive(true);
				return;
			}
			// The recipient's "invite" handler reads prize, name and (with game selection) game
			// from this object; inviter and invitee carry member IDs.
			sentInvitation = new SFSObject();
			sentInvitation.PutInt("prize", SDK_Manager.Instance.currentPrizeValue);
			sentInvitation.PutUtfString("inviter", SDK_Manager.Instance.memberID.ToString());
			sentInvitation.PutUtfString("invitee", mid);
			sentInvitation.PutUtfString("name", SDK_Manager.Instance.memberName);
			if(MenuManager.Instance.gameSelection)
			{
				sentInvitation.PutUtfString("game", SDK_Manager.SelectedGame);
			}
			// sentInvitation must be set before this send, because the echoed "invite" in
			// OnPrivateMessage resets everything when it is null.
			smartFox.Send(new PrivateMessageRequest("invite", invitee.Id, sentInvitation));
		}

		/// <summary>
		/// Accepts a challenge received from a member from my Friends List to play in realtime.
		/// Use "OnlineChallengereceived" delegate from Alerts class to check parameters available to be used before calling this method.
		/// </summary>
		public void AcceptChallenge()
		{
			// Same lag gate as for sending. Declining also sends "highLag" so the inviter sees why
			// the match did not start.
			if (Lag > maxAllowedLag)
			{
				Alerts.Instance.CloseAnyPopup();
				Alerts.Yes_No("Your current internet connection has a high lag value.\nIt's not recommended to play a Real Time match. You can still challenge Friends under the Friends Tab or play Smart Match instead. If you lose connection you lose the match! Do you wish to play anyway?", false, delegate
				{
					AcceptOnlineChallenge();
				}, delegate
				{
					if (inviter != null)
					{
						smartFox.Send(new PrivateMessageRequest("highLag", inviter.Id));
					}
					ResetFlags();
				});
			}
			else
			{
				AcceptOnlineChallenge();
			}
		}

		private void AcceptOnlineChallenge()
		{
			// receivedInvitation is set by the "invite" or "modify" handler; without it there is
			// nothing to accept, and the inviter is sent "error".
			if (receivedInvitation != null)
			{
				canAcceptChallenge = false;
				SDK_Manager.Instance.CheckPlayerGamePoints(() =>
				{
					ResetFlags();
				}
				, delegate (int mp, int ep, int rp, int money)
				{
					SDK_Manager.Instance.loading.SetActive(true);
					// Cost uses the prize taken from the invitation into currentPrizeValue: one
					// free point, or prize × 60 match points.
					if (SDK_Manager.Instance.currentPrizeValue == 0)
					{
						if (ep > 0)
						{
							canAcceptChallenge = false;
							if (inviter != null)
							{
								// The inviter's "accept" handler creates the two-user room, and
								// the join and "switchToGame" steps follow from there.
								smartFox.Send(new PrivateMessageRequest("accept", inviter.Id));
							}
						}
						else
						{
							SDK_Manager.Instance.loading.SetActive(false);
							BottomBarScript.Instance.NotEnoughFreePoints();
							if (inviter != null)
							{
								// Tells the inviter the match cannot start, then clears this
								// side's invitation state.
								smartFox.Send(new PrivateMessageRequest("not enough points", inviter.Id));
							}
							ResetFlags();
						}
					}
					else
					{
						if ((SDK_Manager.Instance.currentPrizeValue * 60) <= mp)
						{
							canAcceptChallenge = false;
							if (inviter != null)
							{
								smartFox.Send(new PrivateMessageRequest("accept", inviter.Id));
							}
						}
						else
						{
							BottomBarScript.Instance.NotEnoughMatchPoints((SDK_Manager.Instance.currentPrizeValue * 60) - mp);
							if (inviter != null)
							{
								smartFox.Send(new PrivateMessageRequest("not enough points", inviter.Id));
							}
							ResetFlags();
						}
					}
				});
			}
			else
			{
				ResetFlags();
				Alerts.GenericMessage("Something went wrong, please try again");
				if(inviter != null)
				{
					smartFox.Send(new PrivateMessageRequest("error", inviter.Id));
				}
				Alerts.Error("receivedInvitation is null!");
			}
		}

		/// <summary>
		/// Refuses the challenge received from a member from my Friends List to play in realtime.
		/// Use "OnlineChallengereceived" delegate from Alerts class to check parameters available to be used before calling this method.
		/// </summary>
		public void RefuseChallenge()
		{
			if (receivedInvitation != null)
			{
				// The invite and modify handlers set receivedInvitation and inviter together, so
				// inviter is used here without a null check.
				smartFox.Send(new PrivateMessageRequest("refuse", inviter.Id));
				receivedInvitation = null;
				inviter = null;
			}
			else
			{
				Alerts.GenericMessage("Something went wrong, please try again");
				Alerts.Error("receivedInvitation is null!");
				if(inviter != null)
				{
					smartFox.Send(new PrivateMessageRequest("error", inviter.Id));
				}
			}
			ResetFlags();
		}

		public void CancelChallengeRequest()
		{
			// The target comes from the friend selected in Alerts. The recipient clears its
			// pending invitation only if this sender is its inviter, and otherwise replies
			// "error".
			if (!String.IsNullOrEmpty(Alerts.Instance.selectedOnlineFriendMid))
			{
				User friend = smartFox.UserManager.GetUserByName(Alerts.Instance.selectedOnlineFriendMid);
				if (friend != null)
				{
					smartFox.Send(new PrivateMessageRequest("Cancel Challenge", friend.Id));
				}
			}
			else
			{
				Alerts.GenericMessage("Something went wrong, please try again");
				Alerts.Error("selectedOnlineFriendMid is null!");
				if(invitee != null)
				{
					smartFox.Send(new PrivateMessageRequest("error", invitee.Id));
				}
			}
			ResetFlags();
		}

		public void ModifyChallengeRequest(string mid)
		{
			// Same lag gate. When declined, the friend named by mid is sent "highLag" if any
			// invitation state exists.
			if (Lag > maxAllowedLag)
			{
				Alerts.Instance.CloseAnyPopup();
				Alerts.Instance.requestReceivedMsg.transform.parent.gameObject.SetActive(false);
				Alerts.Yes_No("Your current internet connection has a high lag value.\nIt's not recommended to play a Real Time match. You can still challenge Friends under the Friends Tab or play Smart Match instead. If you lose connection you lose the match! Do you wish to play anyway?", false, delegate
				{
					ModifyOnlineChallengeRequest(mid);
				}, delegate
				{
					if (inviter != null || receivedInvitation != null)
					{
						smartFox.Send(new PrivateMessageRequest("highLag", (smartFox.UserManager.GetUserByName(mid)).Id));
					}
					ResetFlags();
				});
			}
			else
			{
				ModifyOnlineChallengeRequest(mid);
			}
		}

		private void ModifyOnlineChallengeRequest(string mid)
		{
			// ResetFlags clears the earlier invitation first; currentPrizeValue lives on
			// SDK_Manager and so survives to build the new one.
			ResetFlags();
			canAcceptChallenge = false;

			//Build a new object to notify the recipient of the challenge
			invitee = smartFox.UserManager.GetUserByName(mid);
			sentInvitation = new SFSObject();
			sentInvitation.PutInt("prize", SDK_Manager.Instance.currentPrizeValue);
			sentInvitation.PutUtfString("inviter", SDK_Manager.Instance.memberID.ToString());
			sentInvitation.PutUtfString("invitee", mid);
			sentInvitation.PutUtfString("name", SDK_Manager.Instance.memberName);
			if (MenuManager.Instance.gameSelection)
			{
				sentInvitation.PutUtfString("game", SDK_Manager.SelectedGame);
			}
			// Sent as "modify", whose handler resets the receiver and shows the new offer even
			// while an earlier invitation is still pending.
			smartFox.Send(new PrivateMessageRequest("modify", invitee.Id, sentInvitation));
		}

		/// <summary>
		/// Play single player match.
		/// Should be accessed trough Direct link to play button.
		/// </summary>
		public void StartSinglePlayerMatch()
		{
			if(SDK_Manager.Instance.settings.featureBlocking.blockSinglePlayer)
			{
				Alerts.GenericMessage("This game doesn't support Single Player mode");
				return;
			}
			// Order: block challenges, leave any room, pick a seed from 0–9999 (Range excludes
			// 10000), copy it to both generators, then open the game menu.
			canAcceptChallenge = false;
			gameStarted = true;
			LeaveRoom();
            UnityEngine.Random.seed = UnityEngine.Random.Range(0, 10000);
			_Seed = UnityEngine.Random.seed;
			CD_Manager.Random.seed = _Seed;
			MenuManager.Instance.SwitchTo(MenuManager.Instance.game);
		}

		public void StartAiMatch(Friend selectedAiPlayer)
		{
			// The occupancy check comes first; if the AI player is already taken, pending AI
			// requests are cancelled and the "no longer available" popup is shown.
			SDK_Manager.Instance.GetComponent<IsAiPlayerOccupied>().Execute(selectedAiPlayer, delegate(bool requestSuccess, bool occupied, Friend aiplayer, string requestError)
			{
				if (!occupied)
				{
					_AiPlayer = true;
					_PlayerScore = 0;
					gameStarted = true;
					canAcceptChallenge = false;
					receivedInvitation = null;
					sentInvitation = null;
					Alerts.Instance.CloseAnyPopup();
					LeaveRoom();
					// The seed is drawn here but copied into _Seed and CD_Manager only after the
					// tournament request succeeds.
					UnityEngine.Random.seed = UnityEngine.Random.Range(0, 10000);
					_CompetitorMemberID = int.Parse(selectedAiPlayer.member_id);
					_CompetitorName = selectedAiPlayer.name;
					_CompetitorAvatar = selectedAiPlayer.avatar_image;
					// The AI competitor is shown with this player's own flag URL.
					_CompetitorFlag = SDK_Manager.Instance.flagUrl;
					SDK_Manager.Instance.GetPic(_CompetitorAvatar, delegate (Sprite sprite)
					{
						PlacedMenu.Instance.competitorPic.sprite = sprite;
						Resources.UnloadUnusedAssets();
					});
					SDK_Manager.Instance.GetPic(_CompetitorFlag, delegate (Sprite sprite)
					{
						PlacedMenu.Instance.competitorFlag.sprite = sprite;
						Resources.UnloadUnusedAssets();
					});
					SDK_Manager.Instance.loading.SetActive(true);
					_PlayerIsCreator = true;
					// This player always creates AI matches. A tournament error shows a message
					// and goes back to the lobby through JoinLobbyDelayed.
					SDK_Manager.Instance.GetComponent<ChallengeTournamentInitializeCompetitors>().Execute(SDK_Manager.Instance.currentPrizeValue, new int[] { _CompetitorMemberID }, delegate (bool success, string tournamentID, string error) 
					{
						SDK_Manager.Instance.loading.SetActive(false);
						if (!String.IsNullOrEmpty(error))
						{
							Alerts.GenericMessage(error);
							JoinLobbyDelayed();
							return;
						}
						_TournamentID = tournamentID;
						_Seed = UnityEngine.Random.seed;
						CD_Manager.Random.seed = _Seed;
						MenuManager.Instance.SwitchTo(MenuManager.Instance.game);
					});
				}
				else
				{
					Alerts.Instance.CloseAnyPopup();
					Alerts.Instance.CancelAiRequests(false);
					Alerts.Instance.competitorNoLongerAvailable.SetActive(true);
				}
			});
		}

		public void OnGetMatchedLater()
		{
			// Does nothing while a match is running, so repeated calls cannot start a second one.
			if (!gameStarted)
			{
				_BalanceBeforeMatch = SDK_Manager.Instance.matchPoints;
				
				canAcceptChallenge = false;
				SDK_Manager.Instance.loading.SetActive(true);
				// With no offline challenge ID, the server sets up a smart-match tournament and
				// returns its ID, seed and the matched member's device IDs.
				if (String.IsNullOrEmpty(ChallengeRequestID))
				{
					SDK_Manager.Instance.GetComponent<ChallengeTournamentInitializeSmartMatch>().Execute(SDK_Manager.Instance.currentPrizeValue, delegate (string error, string tournamentID, string seed, HWID_Object[] matchedMemberActiveHWIDs)
					{
						SDK_Manager.Instance.loading.SetActive(false);
						if (!String.IsNullOrEmpty(error))
						{
							// On error, challenges are allowed again and nothing else changes, so
							// the player stays where they were.
							canAcceptChallenge = true;
							Alerts.GenericMessage(error);
							return;
						}
						_TournamentID = tournamentID;
						// The seed arrives as a string and is parsed; a non-numeric value would
						// throw here.
						_Seed = int.Parse(seed);
						CD_Manager.Random.seed = _Seed;
						_MatchedMemberActiveHWIDs = matchedMemberActiveHWIDs;
						LoadGameSceneNotSmartFox();
					});
				}
				else
				{
					LoadGameSceneNotSmartFox();
				}

			}
		}

		/// <summary>
		/// Shared start for smart matches and offline challenges: leave any room, seed Random from
		/// Seed, clear per-match score and invitation state, flag GetMatchedLater, then switch
		/// menus.
		/// </summary>
		private void LoadGameSceneNotSmartFox()
		{
			SDK_Manager.Instance.loading.SetActive(false);
			LeaveRoom();
			SDK_Manager.Debug("Loading Game Scene, get matched later mode");
			SDK_Manager.Instance.loading.SetActive(false);
			UnityEngine.Random.seed = Seed;
			_BalanceBeforeMatch = SDK_Manager.Instance.matchPoints;
			_PlayerScore = 0;
			gameStarted = true;
			canAcceptChallenge = false;
			receivedInvitation = null;
			sentInvitation = null;
			Alerts.Instance.CloseAnyPopup();
			_GetMatchedLater = true;
			MenuManager.Instance.SwitchTo(MenuManager.Instance.game);
		}

		/// <summary>
		/// Loads the game scene. (Normal sync realtime match)
		/// </summary>
		/// <param name="room">Room.</param>
		private void LoadGameScene(Room room)
		{
			// Runs for the joined two-player room. Each side takes the seed from the room's "seed"
			// variable, which the creator wrote in the "accept" handler.
			SDK_Manager.Debug("Loading Game Scene, room name = " + room.Name);
			_BalanceBeforeMatch = SDK_Manager.Instance.matchPoints;
			UnityEngine.Random.seed = room.GetVariable("seed").GetIntValue();
			_Seed = UnityEngine.Random.seed;
			CD_Manager.Random.seed = _Seed;
			if (!gameStarted)
			{
				if (room.UserCount > 1)
				{
					SDK_Manager.Instance.loading.SetActive(true);
					Alerts.Instance.CloseAnyPopup();
					// The competitor is the room user that is not MySelf; its name is parsed as a
					// member ID because users log in under their member IDs.
					foreach (User usr in room.UserList)
					{
						if (!usr.Equals(smartFox.MySelf))
						{
							currentCompetitor = usr;
							_CompetitorMemberID = int.Parse(usr.Name);
							_CompetitorName = usr.GetVariable("name").GetStringValue();
							_CompetitorAvatar = usr.GetVariable("avatar").GetStringValue();
							_CompetitorFlag = usr.GetVariable("flag").GetStringValue();
							SDK_Manager.Instance.GetPic(_CompetitorAvatar, delegate (Sprite sprite)
							{
								PlacedMenu.Instance.competitorPic.sprite = sprite;
								Resources.UnloadUnusedAssets();
							});
							SDK_Manager.Instance.GetPic(_CompetitorFlag, delegate (Sprite sprite)
							{
								PlacedMenu.Instance.competitorFlag.sprite = sprite;
								Resources.UnloadUnusedAssets();
							});
						}
					}
					// Only the owner sets up the tournament, and then sends "switchToGame" with
					// its ID; the other side just waits for that message.
					if (room.GetVariable("owner").GetIntValue().Equals(SDK_Manager.Instance.memberID))
					{
						_PlayerIsCreator = true;
						SDK_Manager.Instance.GetComponent<ChallengeTournamentInitializeCompetitors>().Execute(SDK_Manager.Instance.currentPrizeValue, new int[] { _CompetitorMemberID }, delegate (bool success, string tournamentID, string error) {
							// On failure the match is flagged as an error and the competitor is
							// told, so neither side waits out the ready timer for nothing.
							if (!String.IsNullOrEmpty(error))
							{
								SDK_Manager.Instance.loading.SetActive(false);
								Alerts.GenericMessage(error);
								_MatchError = true;
								if(currentCompetitor != null)
								{
									smartFox.Send(new PrivateMessageRequest("match error", currentCompetitor.Id));
								}
								return;
							}
							_TournamentID = tournamentID;
							ISFSObject data = new SFSObject();
							data.PutUtfString("tournamentID", tournamentID);
							// OnPrivateMessage handles "switchToGame" the same way whichever user
							// sent it, starting the 10-second ready wait on each side.
							smartFox.Send(new PrivateMessageRequest("switchToGame", currentCompetitor.Id, data));
						});
					}
					else
					{
						_PlayerIsCreator = false;
					}
				}
			}
		}

		public void GetUsersInLobby()
		{
			// The timer is reset even when a refresh is skipped, so Update will not call this
			// again every frame.
			lobbyFields.timer = lobbyFields.refreshRate;
			if(!lobbyFields.refreshing)
			{
				lobbyFields.refreshing = true;
				//Make sure is connected
				if (smartFox == null)
				{
					// When there is no client yet, a connection is started; IsConnected stays
					// false until it completes, so this pass ends in the not-connected branch.
					lobbyFields.refreshing = false;
					ConnectSmartFox();
				}
				if(IsConnected)
				{
					Room lobby = smartFox.GetRoomByName("The Lobby");
					LobbyMenu.Instance.GetAiPlayers();
					if (lobby != null)
					{
						if (lobby.UserList != null && lobby.UserList.Count > 0)
						{
							List<User> lobbyUsers = lobby.UserList;
							// This player's own user is dropped so they never appear in their own
							// lobby lists.
							if (lobbyUsers.Contains(smartFox.MySelf))
							{
								lobbyUsers.Remove(smartFox.MySelf);
							}
							List<Friend> nonChampionsInLobby = new List<Friend>();
							List<Friend> championsInLobby = new List<Friend>();
							foreach (User usr in lobbyUsers)
							{
								Friend temp = new Friend();
								temp.member_id = usr.Name;
								temp.name = usr.GetVariable("name").GetStringValue();
								temp.avatar_image = usr.GetVariable("avatar").GetStringValue();
								// A user without a "champion" variable counts as a non-champion.
								if (usr.ContainsVariable("champion"))
								{
									if (usr.GetVariable("champion").GetBoolValue())
									{
										championsInLobby.Add(temp);
									}
									else
									{
										nonChampionsInLobby.Add(temp);
									}
								}
								else
								{
									nonChampionsInLobby.Add(temp);
								}
							}
							if (SDK_Manager.Instance.championshipMode)
							{
								// Championship mode syncs only the champions list; no friend
								// lookup is needed.
								AddPlayersToList(lobbyFields.champions, championsInLobby);
								lobbyFields.refreshing = false;
								LobbyMenu.Instance.RefreshFromMultiplayerManager();
							}
							else
							{
								// AddPlayersToList also removes already-known players from
								// nonChampionsInLobby, so only newcomers remain for the friend
								// lookup below.
								AddPlayersToList(lobbyFields.allNonChampions, nonChampionsInLobby);
								if (nonChampionsInLobby.Count > 0)
								{
									List<string> ids = new List<string>();
									for (int a = 0; a < nonChampionsInLobby.Count; a++)
									{
										ids.Add(nonChampionsInLobby[a].member_id);
									}
									// The server call is asynchronous, and refreshing stays true
									// until the callback ends, so no second refresh can overlap
									// it.
									GetComponent<FilterFriendsIds>().Execute(ids.ToArray(), delegate (FilterFriendsIds req)
									{
										if (!String.IsNullOrEmpty(req.error))
										{
											SDK_Manager.Debug(req.error);
										}
										else
										{
											if (!String.IsNullOrEmpty(req.result.error))
											{
												SDK_Manager.Debug(req.result.error);
											}
											else
											{
												// Marks each newcomer the server returned as a
												// friend by setting is_friend to "1".
												lobbyFields.tempArray.Clear();
												lobbyFields.tempArray.AddRange(req.result.friends);
												Friend item;
												foreach (Friend e in lobbyFields.tempArray)
												{
													item = e;
													lobbyFields.temp = nonChampionsInLobby.Find(delegate (Friend a)
													{
														return a.member_id.Equals(item.member_id);
													});
													if (lobbyFields.temp != null)
													{
														lobbyFields.temp.is_friend = "1";
													}
												}
												bool friendCameOnline = false;
												bool nonFriendCameOnline = false;
												// Newcomers are added to friends or globalPlayers
												// unless already listed, and any such addition
												// raises that list's "came online" flag.
												foreach (Friend e in nonChampionsInLobby)
												{
													item = e;
													if (item.is_friend == "1")
													{
														lobbyFields.temp = lobbyFields.friends.Find(delegate (Friend a)
														{
															return a.member_id.Equals(item.member_id);
														});
														if (lobbyFields.temp == null)
														{
															lobbyFields.friends.Add(item);
															friendCameOnline = true;
														}
													}
													else
													{
														item.is_friend = "0";
														lobbyFields.temp = lobbyFields.globalPlayers.Find(delegate (Friend a)
														{
															return a.member_id.Equals(item.member_id);
														});
														if (lobbyFields.temp == null)
														{
															lobbyFields.globalPlayers.Add(item);
															nonFriendCameOnline = true;
														}
													}
												}
												// Copies each newcomer's friend flag onto its
												// allNonChampions entry, so the pruning below sees
												// current flags.
												foreach (Friend e in lobbyFields.allNonChampions)
												{
													item = e;
													lobbyFields.temp = nonChampionsInLobby.Find(delegate (Friend a)
													{
														return a.member_id.Equals(item.member_id);
													});
													if (lobbyFields.temp != null)
													{
														item.is_friend = lobbyFields.temp.is_friend;
													}
												}
												// Drops from each list any player who left the
												// lobby, or whose friend flag no longer matches that
												// list.
												RemoveNonExistingPlayersFromList(lobbyFields.friends, lobbyFields.allNonChampions, "1");
												RemoveNonExistingPlayersFromList(lobbyFields.globalPlayers, lobbyFields.allNonChampions, "0");
												// The arrival sounds play only after the first load,
												// so the first population of the lists is silent.
												if (!lobbyFields.firstTimeLoading)
												{
													if (friendCameOnline)
													{
														//friend came online
														SDK_Manager.PlayClip(SDK_Manager.Instance.sounds.friendCameOnline);
													}
													if (nonFriendCameOnline)
													{
														//non friend came online
														SDK_Manager.PlayClip(SDK_Manager.Instance.sounds.nonFriendCameOnline);
													}
												}
												if (lobbyFields.firstTimeLoading)
												{
													lobbyFields.firstTimeLoading = false;
												}
												LobbyMenu.Instance.RefreshFromMultiplayerManager();
											}
										}
										lobbyFields.refreshing = false;
									});
								}
								else
								{
									// No newcomers: only departures can have changed, so pruning
									// is enough before refreshing the menu.
									RemoveNonExistingPlayersFromList(lobbyFields.friends, lobbyFields.allNonChampions, "1");
									RemoveNonExistingPlayersFromList(lobbyFields.globalPlayers, lobbyFields.allNonChampions, "0");
									lobbyFields.refreshing = false;
									LobbyMenu.Instance.RefreshFromMultiplayerManager();
								}
							}
						}
						else
						{
							lobbyFields.refreshing = false;
						}
					}
					else
					{
						lobbyFields.refreshing = false;
					}
				}
				else
				{
					lobbyFields.refreshing = false;
				}
			}
		}

		/// <summary>
		/// Merges in place by member_id: old players now missing are removed, matching players keep
		/// their existing object, and the rest are appended. Example: old [A,B], new [B,C] gives
		/// old [B,C] and leaves newList as [C].
		/// </summary>
		private void AddPlayersToList(List<Friend> oldList, List<Friend> newList)
		{
			lobbyFields.temp = null;
			lobbyFields.toRemove.Clear();
			Friend item;
			foreach (Friend f in oldList)
			{
				item = f;
				lobbyFields.temp = newList.Find(delegate (Friend a)
				{
					return a.member_id.Equals(item.member_id);
				});
				if (lobbyFields.temp == null)
				{
					lobbyFields.toRemove.Add(item);
				}
				else
				{
					newList.Remove(lobbyFields.temp);
				}
			}
			foreach (Friend f in lobbyFields.toRemove)
			{
				oldList.Remove(f);
			}
			oldList.AddRange(newList);
			lobbyFields.temp = null;
			lobbyFields.toRemove.Clear();
		}

		/// <summary>
		/// Keeps only oldList entries whose member_id appears in newList with the given is_friend
		/// value. For example, a friend whose allNonChampions entry now has "0" is removed from
		/// friends.
		/// </summary>
		private void RemoveNonExistingPlayersFromList(List<Friend> oldList, List<Friend> newList, string is_friend)
		{
			lobbyFields.temp = null;
			lobbyFields.toRemove.Clear();
			Friend item;
			foreach (Friend f in oldList)
			{
				item = f;
				lobbyFields.temp = newList.Find(delegate (Friend a)
				{
					return a.member_id.Equals(item.member_id) && a.is_friend.Equals(is_friend);
				});
				if (lobbyFields.temp == null)
				{
					lobbyFields.toRemove.Add(item);
				}
			}
			foreach (Friend f in lobbyFields.toRemove)
			{
				oldList.Remove(f);
			}
			lobbyFields.temp = null;
			lobbyFields.toRemove.Clear();
		}

		public void AiPlayerIsHandelingRequestsNow(string mid)
		{				
			// The claim is stamped with the current server time, so clients handling the same AI
			// player can compare claims in OnUserVariableUpdate.
			lobbyFields.myServerTimeForHandlingAiRequest = (int)SDK_Manager.Instance.serverTime;
			ISFSObject data = new SFSObject();
			data.PutUtfString("mid", mid);
			data.PutInt("time", lobbyFields.myServerTimeForHandlingAiRequest);

			List<UserVariable> userVars = new List<UserVariable>();
			userVars.Add(new SFSUserVariable("type", "aiPlayer"));
			userVars.Add(new SFSUserVariable("aiPlayer", data));
			smartFox.Send(new SetUserVariablesRequest(userVars));
		}

		public void ConnectSmartFox()
		{
			// A new client is made only when not connected. Every handler is registered before
			// Connect, so no event is missed.
			if (!IsConnected)
			{
				smartFox = new SmartFox(true);
				//Register callback delegates
				smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
				smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
				smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
				smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
				smartFox.AddEventListener(SFSEvent.ROOM_ADD, OnRoomCreated);
				smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
				smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
				smartFox.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, OnRoomCreateError);
				smartFox.AddEventListener(SFSEvent.LOGOUT, OnLogout);
				smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariableUpdate);
				smartFox.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnUserEnterRoom);
				smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserExitRoom);
				smartFox.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
				// LOGOUT has two listeners; OnLogout only logs, while OnLOGOUT carries out the
				// delayed re-login.
				smartFox.AddEventListener(SFSEvent.LOGOUT, OnLOGOUT);
				smartFox.AddEventListener(SFSEvent.PING_PONG, OnPING_PONG);
				smartFox.AddLogListener(logLevel, OnDebugMessage);
				
				// Connect to SFS2X
				smartFox.Connect(serverName, serverPort);
			}
		}

        // Disconnection
        public void DisconnectSmartFox(bool lobbyRefresh)
		{
			SDK_Manager.Debug("Disconnecting from SmartFox");
			// With lobbyRefresh true, the resulting connection-lost event reconnects at once.
			lobbyLogout = lobbyRefresh;
			if (smartFox != null)
			{
				if(smartFox.IsConnected)
				{
                    smartFox.Disconnect();
				}
				gameStarted = false;
			}
			currentRoom = string.Empty;
			createdRooms = 0;
		}

		public void LeaveRoom()
		{
            // The room name is cleared even when offline; gameStarted is cleared only if a room is
            // actually being left.
            currentRoom = string.Empty;
			if (IsConnected && smartFox.LastJoinedRoom != null)
			{
				gameStarted = false;

                // Send leave request
                smartFox.Send(new LeaveRoomRequest(smartFox.LastJoinedRoom));
			}
		}

		public void JoinLobbyDelayed()
		{
			ResetFlags();
			// Play Again is disabled while the lobby rejoin is in progress.
			PlacedMenu.Instance.playAgainButton.GetComponent<Button>().interactable = false;
			StartCoroutine(JoinLobbyLaterCoroutine());
		}

		private IEnumerator JoinLobbyLaterCoroutine()
		{
			// After a short pause, either rejoin the lobby directly or log out and back in. In the
			// second case OnLOGOUT logs in again, and OnLogin re-enables the lag monitor and calls
			// JoinLobby.
			yield return new WaitForSeconds(0.2f);
			if(createdRooms >= 3)
			{
				createdRooms = 0;
				delayedJoinLobby = true;
				smartFox.EnableLagMonitor(false);
				smartFox.Send(new LogoutRequest());
                currentRoom = string.Empty;
            }
			else
			{
				JoinLobby();
			}
		}


		private void ResetFlags()
		{
			// Returns every per-match and invitation value to its idle state and allows challenges
			// again. The ready timer, lobby lists, connection and currentPrizeValue are left as
			// they are.
			_GetMatchedLater = false;
			_RealTimeMatch = false;
			_CompetitorAvatar = string.Empty;
			_CompetitorFlag = string.Empty;
			_CompetitorMemberID = 0;
			_CompetitorName = string.Empty;
			_CompetitorSurrendered = false;
			_PlayerSurrendered = false;
			_RoomID = string.Empty;
			_PlayerScore = 0;
			_CompetitorScore = 0;
			_ChallengeRequestID = string.Empty;
			_Seed = 0;
			_MatchError = false;
			_PlayerCheat = false;
			_CompetitorCheat = false;
			_TournamentID = string.Empty;
			_BalanceBeforeMatch = 0;
			_CurrentMatchResultStatus = MatchResultStatus.StillPlaying;
			_PlayerIsCreator = false;
			_AiPlayer = false;
			_DontShowAd = false;
			_MatchedMemberActiveHWIDs = null;
			dontPayFee = false;
			canAcceptChallenge = true;
			gameStarted = false;
			playerFinishedGame = false;
			competitorFinishedGame = false;
			allPlayersFinished = false;
			playerReady = false;
			competitorReady = false;
			allPlayersReady = false;
			receivedInvitation = null;
			inviter = null;
			sentInvitation = null;
			invitee = null;
			currentCompetitor = null;
			playerFinalScoreReceived = false;
			competitorFinalScoreReceived = false;
			SDK_Manager.Instance.loading.SetActive(false);
		}

		public void JoinLobby()
		{
			SDK_Manager.Debug("JoinLobby()");
			// Challenges stay blocked until this client's own "reset" variable echo arrives, which
			// re-enables them and joins "The Lobby" if needed.
			ResetFlags();
			canAcceptChallenge = false;
			StopCheckingAllPlayersFinished();
			if (IsConnected)
			{
				List<UserVariable> userVars = new List<UserVariable>();
				userVars.Add(new SFSUserVariable("type", "reset"));
				userVars.Add(new SFSUserVariable("score", 0));
				userVars.Add(new SFSUserVariable("ready", false));
				userVars.Add(new SFSUserVariable("finished", false));
				userVars.Add(new SFSUserVariable("champion", SDK_Manager.Instance.championshipMode));
				smartFox.Send(new SetUserVariablesRequest(userVars));
			}
		}

		public void JoinRoom(string roomName)
		{
			// Not allowed from the game menu. When already in a room, the join also leaves it by
			// Id, and joining the room already held does nothing.
			if(IsConnected && MenuManager.Instance.activeMenu != MenuManager.Instance.game)
			{
				if(smartFox.LastJoinedRoom != null)
				{
					SDK_Manager.Debug("Trying to join " + roomName + " and currentRoom = " + smartFox.LastJoinedRoom.Name);
					if (!smartFox.LastJoinedRoom.Name.Equals(roomName))
					{
						smartFox.Send(new JoinRoomRequest(roomName, null, smartFox.LastJoinedRoom.Id));
					}
				}
				else
				{
					smartFox.Send(new JoinRoomRequest(roomName));
				}
			}
		}

		public bool IsOnline(string mid)
		{
			if(IsConnected)
			{
				// SmartFox user names are member IDs, so this asks whether that member is logged
				// in.
				return smartFox.UserManager.ContainsUserName(mid);
			}
			return false;
		}

		public string GetPlayerAvatar(string mid)
		{
			if(IsConnected)
			{
				// Only checks the connection; the member must also be online, or the user lookup
				// yields null.
				return smartFox.UserManager.GetUserByName(mid).GetVariable("avatar").GetStringValue();
			}
			return string.Empty;
		}

		public void TellPlayerToLoadOfflineRequests(string mid)
		{
			if(IsOnline(mid))
			{
				smartFox.Send(new PrivateMessageRequest("loadOfflineRequest", (smartFox.UserManager.GetUserByName(mid)).Id));
			}
		}

		public void AiUpdate(int score)
		{
			_CompetitorScore = score;
		}

		/// <summary>
		/// Ignored once this player has finished. In realtime matches the score is published as
		/// variables and _PlayerScore is set by the echo. Otherwise it is stored directly and a
		/// finish ends the match.
		/// </summary>
		public void GameUpdate(int score, bool finished)
		{
			if (!playerFinishedGame)
			{
				playerFinishedGame = finished;
				if (RealTimeMatch)
				{
					List<UserVariable> userVars = new List<UserVariable>();
					userVars.Add(new SFSUserVariable("type", "update"));
					userVars.Add(new SFSUserVariable("score", score));
					userVars.Add(new SFSUserVariable("finished", finished));
					smartFox.Send(new SetUserVariablesRequest(userVars));
					if (playerFinishedGame)
					{
						// Finishing arms the 8-second wait for the competitor's finish flag.
						StartCheckingAllPlayersFinished();
					}
				}
				else
				{
					_PlayerScore = score;
					if (playerFinishedGame)
					{
						EndSolneVoGame();
					}
				}
			}
		}

		/// <summary>
		/// Sends arbitrary game data as JSON under "c_u"; the competitor's handler passes it to
		/// GetCustomUpdate while in the game menu.
		/// </summary>
		public void CustomUpdate(Dictionary<string, object> updates)
		{
			if (!playerFinishedGame)
			{
				ISFSObject data = new SFSObject();
				data.PutUtfString("data", Json.Serialize(updates));
				smartFox.Send(new PrivateMessageRequest("c_u", currentCompetitor.Id, data));
			}
		}

		public void CustomUpdateNonScoreGame(Dictionary<string, object> updates, MatchResultStatus matchStatus)
		{
			if (!playerFinishedGame)
			{
				ISFSObject data = new SFSObject();
				if(updates != null)
				{
					data.PutUtfString("updates", Json.Serialize(updates));
				}
				_CurrentMatchResultStatus = matchStatus;
				// Only StillPlaying (or an unknown value) keeps the player in the match. Every
				// final status marks this player finished and blocks further updates, and Error
				// also flags the match.
				switch (matchStatus)
				{
					case MatchResultStatus.StillPlaying:
						playerFinishedGame = false;
						break;
					case MatchResultStatus.PlayerWon:
						playerFinishedGame = true;
						break;
					case MatchResultStatus.CompetitorWon:
						playerFinishedGame = true;
						break;
					case MatchResultStatus.Draw:
						playerFinishedGame = true;
						break;
					case MatchResultStatus.Error:
						playerFinishedGame = true;
						_MatchError = true;
						break;
					default:
						playerFinishedGame = false;
						break;
				}
				data.PutUtfString("matchStatus", matchStatus.ToString());
				// The competitor receives this status from this player's side and stores the
				// opposite outcome.
				smartFox.Send(new PrivateMessageRequest("c_u_nonScore", currentCompetitor.Id, data));
			}
		}

		/// <summary>
		/// The "start" echo in OnUserVariableUpdate calls this again while competitorReady is
		/// false, so the ready variables keep being republished until the competitor's "start" is
		/// seen.
		/// </summary>
		public void ReadyToPlay()
		{
			List<UserVariable> userVars = new List<UserVariable>();
			userVars.Add(new SFSUserVariable("type", "start"));
			userVars.Add(new SFSUserVariable("score", 0));
			userVars.Add(new SFSUserVariable("finished", false));
			userVars.Add(new SFSUserVariable("ready", true));
			smartFox.Send(new SetUserVariablesRequest(userVars));
		}

		public void Surrender()
		{
			if (RealTimeMatch)
			{
				//New Surrender mehtod.
				//Check if you surrendered after both finished the game, if so no prob
				if (playerFinishedGame)
				{
					// Surrendering after finishing just ends the match, since the score is already
					// final.
					EndSolneVoGame();
				}
				else
				{
					//If scores are 0. Surrender only if a game is just showing up.
					//Unity Recover is trying to replay a Scene from a suspension
					//but is failing since app was closed by player. leave in order
					//to avoid showing Surrender Alert
					if (_PlayerScore == 0 || _CompetitorScore == 0)
					{
						smartFox.Send(new PrivateMessageRequest("match error", currentCompetitor.Id));
						_MatchError = true;
						EndSolneVoGame();
						return;
					}
					else
					{
						//Original Surrender, just set _PlayerSurrendered to true
						_PlayerSurrendered = true;
						// Both clients handle "surrender" by arming the finish wait, and Update
						// then ends the match because a surrender flag is set.
						smartFox.Send(new PrivateMessageRequest("surrender", currentCompetitor.Id));
					}
				}
			}
			else
			{
				_PlayerSurrendered = true;
			}
		}

		public void SetDontShowAd()
		{
			_DontShowAd = true;
		}

		public void ForceError()
		{
			// Flags the error, tells a realtime competitor, and ends locally in one step.
			_MatchError = true;
			if(RealTimeMatch)
			{
				smartFox.Send(new PrivateMessageRequest("match error", currentCompetitor.Id));
			}
			EndSolneVoGame();
		}

		// Respond to connection result
		public void OnConnection( BaseEvent evt )
		{
			bool success = (bool)evt.Params["success"];
			string error = (string)evt.Params["errorMessage"];
			SDK_Manager.Debug("On Connection callback got: " + success + " (error : <" + error + ">)");

			if (success)
			{
				serverConnectionStatusMessage = "Connection succesful!";
				// Logs in under the member ID with an empty password in the configured zone;
				// OnLogin continues the setup.
				smartFox.Send(new LoginRequest(SDK_Manager.Instance.memberID.ToString(), string.Empty, SDK_Manager.Instance.settings.zone));
			}
			else
			{
				serverConnectionStatusMessage = "Can't connect to server!";
				Alerts.GenericMessage("Can't connect to server!", delegate 
				{ 
					if(MenuManager.Instance.activeMenu == MenuManager.Instance.game)
					{
						EndSolneVoGame();
					}
				});
			}
		}

        // Respond to lost connection
        public void OnConnectionLost(BaseEvent evt)
		{
			SDK_Manager.Debug("Connection was lost, Reason: " + (string) evt.Params["reason"]);
			// The lost client's listeners are removed; ConnectSmartFox then builds a new client
			// with fresh listeners.
			smartFox.RemoveAllEventListeners();
			if(lobbyLogout)
			{
				ConnectSmartFox();
			}
			serverConnectionStatusMessage = "Connection was lost, Reason: " + (string) evt.Params["reason"];
            // In the game menu, the player gets an alert, and confirming it ends the match if that
            // menu is still showing.
            if(MenuManager.Instance.activeMenu == MenuManager.Instance.game)
			{
				Alerts.GenericMessage("Can't connect to server!", delegate 
				{ 
					if(MenuManager.Instance.activeMenu == MenuManager.Instance.game)
					{
						EndSolneVoGame();
					}
				});
			}
		}


        // Handle login on successfull log in
        public void OnLogin(BaseEvent evt)
		{
			SDK_Manager.Debug("Logged in successfully");

			// Publishes the profile variables other clients read for lobby entries, competitor
			// details and alert texts, then starts lag monitoring and joins the lobby.
			List<UserVariable> userVars = new List<UserVariable>();
			userVars.Add(new SFSUserVariable("type", "init"));
			userVars.Add(new SFSUserVariable("name", SDK_Manager.Instance.memberName));
			userVars.Add(new SFSUserVariable("avatar", SDK_Manager.Instance.avatarUrl));
			userVars.Add(new SFSUserVariable("ready", false));
			userVars.Add(new SFSUserVariable("flag", SDK_Manager.Instance.flagUrl));
			smartFox.Send(new SetUserVariablesRequest(userVars));
			Lag = 0;
			smartFox.EnableLagMonitor(true, 4, 30);
			JoinLobby();
		}

		public void OnLOGOUT(BaseEvent evt)
		{
			// Logs straight back in only after JoinLobbyLaterCoroutine's deliberate logout, then
			// clears the flag.
			if (delayedJoinLobby)
			{
				smartFox.Send(new LoginRequest(SDK_Manager.Instance.memberID.ToString(), string.Empty, SDK_Manager.Instance.settings.zone));
			}
			delayedJoinLobby = false;
		}

		public void OnPING_PONG(BaseEvent evt)
		{
			// Uses the absolute lag. The label turns red at maxAllowedLag or above, but challenges
			// need confirmation only above it; with a limit of 300, a lag of 300 is red yet
			// allowed.
			Lag = Mathf.Abs((int)evt.Params["lagValue"]);
			lag = Lag;
			pingText.text = "Ping: " + Lag;
			if (Lag >= maxAllowedLag)
			{
				pingText.color = Color.red;
			}
			else
			{
				pingText.color = Color.white;
			}
		}

		// Handle login error
		public void OnLoginError( BaseEvent evt )
		{
			// Display error message
			SDK_Manager.Debug("Login error: " + (string) evt.Params["errorMessage"]);
			Alerts.Instance.cantLogin.SetActive(true);
			// A failed SmartFox login shows the cannot-login popup and logs the player out of the
			// wider session too.
			ExtendedMenu.Instance.Logout();
		}

		public void OnRoomJoinError(BaseEvent evt)
		{
			SDK_Manager.Debug("ROOM_JOIN_ERROR: " + (string) evt.Params["errorMessage"]);
			Alerts.Instance.CloseAnyPopup();
			Alerts.GenericMessage("Something went wrong, please try again");
		}

		public void OnRoomCreateError(BaseEvent evt)
		{
			SDK_Manager.Debug("ROOM_CREATION_ERROR: " + (string)evt.Params["errorMessage"]);
			Alerts.Instance.CloseAnyPopup();
			Alerts.GenericMessage("Something went wrong, please try again");
		}

		// Handle logged out event
		private void OnLogout( BaseEvent evt )
		{
			SDK_Manager.Debug("OnLogout");
        }

		// Handle debug messages
		public void OnDebugMessage( BaseEvent evt )
		{
			string message = (string) evt.Params["message"];
			SDK_Manager.Debug("[SFS DEBUG] " + message);
		}

		private void OnUserVariableUpdate( BaseEvent evt )
		{
			SFSUser usr = (SFSUser)evt.Params["user"];
			// Only updates that include "type" are handled, so the periodic ping updates are
			// skipped here.
			if (!((List<string>)evt.Params["changedVars"]).Contains("type"))
			{
				return;
			}

			//update score
			if(usr == smartFox.MySelf)
			{
				switch (usr.GetVariable("type").GetStringValue())
				{
					case "start":                        
						// Ignored in the lobby or an unknown room. A match room that does not hold
						// exactly two users ends the match with dontPayFee set.
						if (currentRoom.Equals("The Lobby") || !smartFox.RoomManager.ContainsRoom(currentRoom)) { return; }
						playerReady = true;
						playerFinishedGame = false;
						if (smartFox.RoomManager.GetRoomByName(currentRoom).UserCount != 2)
						{
							SDK_Manager.Debug("Quit Game and don't pay fee");
							dontPayFee = true;
							EndSolneVoGame();
							return;
						}
						if (!competitorReady)
						{
							ReadyToPlay();
						}
						break;
					case "update":
						// This client's own published score and finish flag come back here and
						// become the local values.
						_PlayerScore = usr.GetVariable("score").GetIntValue();
						playerFinishedGame = usr.GetVariable("finished").GetBoolValue();
						if(playerFinishedGame)
						{
							StartCheckingAllPlayersFinished();
						}
						break;
					case "reset":
						// The echo of JoinLobby's reset: challenges are allowed again and the
						// client moves to "The Lobby" if it is not there already.
						canAcceptChallenge = true;
						if(!currentRoom.Equals("The Lobby"))
						{
							JoinRoom("The Lobby");
						}
						break;
					case "init":
						SDK_Manager.Debug("Initializing variables");
						break;
				}
			}

			if (usr != smartFox.MySelf)
			{
				switch (usr.GetVariable("type").GetStringValue())
				{
					case "start":
						if (currentRoom.Equals("The Lobby") || !smartFox.RoomManager.ContainsRoom(currentRoom)) { return; }
						// The competitor's "start" marks them ready, which stops this client's
						// ReadyToPlay republishing.
						if (!competitorReady) 
						{   
							competitorReady = true;
						}
						competitorFinishedGame = false;
						break;
					case "update":
						_CompetitorScore = usr.GetVariable("score").GetIntValue();
						competitorFinishedGame = usr.GetVariable("finished").GetBoolValue();
						// The competitor's live score goes to the game for display, and their
						// finish arms the finish wait.
						solneVoGame.GetRealTimeUpdate(_CompetitorScore);
						if(competitorFinishedGame)
						{
							StartCheckingAllPlayersFinished();
						}
						break;
					case "init":
						break;
					case "reset":
						break;
					case "aiPlayer":
						// Another client has claimed an AI player. For any AI not selected here,
						// their time is recorded. For the selected AI, it is recorded only when
						// this client's own claim is not earlier: mine 100 and theirs 95 is
						// recorded, but theirs 105 is ignored.
						ISFSObject aiPlayerData = usr.GetVariable("aiPlayer").GetSFSObjectValue();
						Friend aiPlayer = LobbyMenu.Instance.aiPlayers.Find(delegate (Friend a)
						{
							return a.member_id.Equals(aiPlayerData.GetUtfString("mid"));
						});
						int aiPlayerServerTime = aiPlayerData.GetInt("time");
						if(aiPlayer != null)
						{
							if(aiPlayer != Alerts.Instance.selectedAiPlayer)
							{
								aiPlayer.lastHandlingRequestsTime = aiPlayerServerTime;
							}
							else
							{
								if(lobbyFields.myServerTimeForHandlingAiRequest >= aiPlayerServerTime)
								{
									aiPlayer.lastHandlingRequestsTime = aiPlayerServerTime;
								}
							}
						}
						break;
				}
			}
		}

		private void OnPrivateMessage(BaseEvent evt)
		{
			User sender = (User)evt.Params ["sender"];
			string message = (string)evt.Params ["message"];
			SDK_Manager.Debug("User " + sender.GetVariable("name").GetStringValue() + " sent me this PM:" + message);
			// This branch handles copies of messages that this client sent itself.
			if(sender == smartFox.MySelf)
			{
				switch (message)
				{
					case "switchToGame":
						gameStarted = true;
						canAcceptChallenge = true;
						receivedInvitation = null;
						sentInvitation = null;
						_PlayerScore = 0;
						checkingAllPlayersReadyTimer = 10.0f;
						SDK_Manager.Instance.loading.SetActive(false);
						_RealTimeMatch = true;
						_TournamentID = ((ISFSObject)evt.Params["data"]).GetUtfString("tournamentID");
						UnityEngine.Random.seed = Seed;
						MenuManager.Instance.SwitchTo(MenuManager.Instance.game);
						break;
					case "I cheat":
						_PlayerCheat = true;
						if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
						{
							EndSolneVoGame();
						}
						break;
					// This client's own "join" while it has no sent invitation means the flow went
					// wrong, so it returns to the lobby.
					case "join":
						if(sentInvitation == null)
						{
							Alerts.Instance.CloseAnyPopup();
							Alerts.GenericMessage("Something went wrong, please try again");
							JoinLobby();
						}
						break;
					case "invite":
						if(sentInvitation == null)
						{
							ResetFlags();
						}
						break;
					// The receiver's own "accept": if the invitation was cleared meanwhile,
					// loading is stopped and the state reset.
					case "accept":
						if (receivedInvitation == null)
						{
							SDK_Manager.Instance.loading.SetActive(false);
							Alerts.Instance.CloseAnyPopup();
							Alerts.GenericMessage("Something went wrong, match won't start");
							ResetFlags();
						}
						break;
					case "refuse":
						break;
					case "loadOfflineRequest":
						NotificationsMenu_CD.Instance.LoadRequests();
						break;
					case "surrender":
						SDK_Manager.Debug("I Surrnedered");
						_PlayerSurrendered = true;
						StartCheckingAllPlayersFinished();
						break;
					case "match error":
						_MatchError = true;
						EndSolneVoGame();
						break;
					case "final score":
						_PlayerScore = ((ISFSObject)evt.Params["data"]).GetInt("score");
						playerFinalScoreReceived = true;
						break;
					// Own non-score status seen after finishing. CompetitorWon confirms the loss
					// to the opponent and starts the finish wait, while Draw and Error end the
					// match now.
					case "c_u_nonScore":
						if (playerFinishedGame && MenuManager.Instance.activeMenu == MenuManager.Instance.game)
						{
							switch(_CurrentMatchResultStatus)
							{
								case MatchResultStatus.StillPlaying:
									break;
								case MatchResultStatus.PlayerWon:
									break;
								case MatchResultStatus.CompetitorWon:
									smartFox.Send(new PrivateMessageRequest("I confirm loss", currentCompetitor.Id));
									StartCheckingAllPlayersFinished();
									break;
								case MatchResultStatus.Draw:
									EndSolneVoGame();
									break;
								case MatchResultStatus.Error:
									EndSolneVoGame();
									break;
							}
						}
						break;
					case "I confirm loss":
						if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
						{
							StopCheckingAllPlayersFinished();
							_CurrentMatchResultStatus = MatchResultStatus.CompetitorWon;
							EndSolneVoGame();
						}
						break;
				}
			}
			if(sender != smartFox.MySelf)
			{
				// This branch handles messages from other users.
				switch (message)
				{
					case "switchToGame":
						gameStarted = true;
						canAcceptChallenge = true;
						receivedInvitation = null;
						sentInvitation = null;
						_PlayerScore = 0;
						checkingAllPlayersReadyTimer = 10.0f;
						SDK_Manager.Instance.loading.SetActive(false);
						_RealTimeMatch = true;
						_TournamentID = ((ISFSObject)evt.Params["data"]).GetUtfString("tournamentID");
						UnityEngine.Random.seed = Seed;
						MenuManager.Instance.SwitchTo(MenuManager.Instance.game);
						break;
					case "I cheat":
						_CompetitorCheat = true;
						if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
						{
							EndSolneVoGame();
						}
						break;
					case "not enough points":
						Alerts.Instance.CloseAnyPopup();
						Alerts.GenericMessage(sender.GetVariable("name").GetStringValue() + " doesn't have enough points to play this match");
						break;
					case "highLag":
						Alerts.Instance.CloseAnyPopup();
						Alerts.GenericMessage(sender.GetVariable("name").GetStringValue() + " has a high lag value.\nIt's not recommended to challenge " + sender.GetVariable("name").GetStringValue() + " to a Real Time match now.");
						ResetFlags();
						break;
					case "error":
						JoinLobby();
						Alerts.Instance.CloseAnyPopup();
						Alerts.GenericMessage("Something went wrong, please try your request again");
						break;
					case "join":
						// The room name in the data comes from the inviter side; joining it only
						// makes sense while an invitation from them is still pending.
						if (receivedInvitation != null)
						{
							JoinRoom(((ISFSObject)evt.Params["data"]).GetUtfString("roomName"));
							SDK_Manager.Instance.loading.SetActive(true);
						}
						else
						{
							Alerts.Instance.CloseAnyPopup();
							Alerts.GenericMessage("Something went wrong, please try again");
							ResetFlags();
							smartFox.Send(new PrivateMessageRequest("error", sender.Id));
						}
						break;
					case "Cancel Challenge":
						// Only the current inviter's cancel closes the invitation popup; any other
						// cancel resets the state and is answered with "error".
						if (receivedInvitation != null && inviter != null && inviter.Id.Equals(sender.Id))
						{
							Alerts.Instance.requestReceivedMsg.transform.parent.gameObject.SetActive(false);
							ResetFlags();
						}
						else
						{
							ResetFlags();
							smartFox.Send(new PrivateMessageRequest("error", sender.Id));
						}
						break;
					case "Can't receive Challenge":
						ResetFlags();
						Alerts.Instance.MyFriendCantReceiveOnlineChallenge();
						break;
					case "modify":
						ResetFlags();
						ISFSObject data = (ISFSObject)evt.Params["data"];
						// Region 1 accepts free-play invitations only and answers paid ones with
						// "region1"; region 2 accepts both, and other region values just stay
						// reset.
						switch (SDK_Manager.Instance.region)
						{
							case 1:
								if (data.GetInt("prize") > 0)
								{
									smartFox.Send(new PrivateMessageRequest("region1", sender.Id));
								}
								else
								{
									canAcceptChallenge = false;
									receivedInvitation = data;
									inviter = sender;
									SDK_Manager.Instance.currentPrizeValue = receivedInvitation.GetInt("prize");
									if (MenuManager.Instance.gameSelection)
									{
										SDK_Manager.SelectedGame = receivedInvitation.GetUtfString("game");
									}
									Alerts.Instance.OnlineChallengereceived(SDK_Manager.Instance.currentPrizeValue, receivedInvitation.GetUtfString("name"), sender.GetVariable("avatar").GetStringValue(), false);
								}
								break;
							case 2:
								canAcceptChallenge = false;
								receivedInvitation = data;
								inviter = sender;
								SDK_Manager.Instance.currentPrizeValue = receivedInvitation.GetInt("prize");
								if (MenuManager.Instance.gameSelection)
								{
									SDK_Manager.SelectedGame = receivedInvitation.GetUtfString("game");
								}
								Alerts.Instance.OnlineChallengereceived(SDK_Manager.Instance.currentPrizeValue, receivedInvitation.GetUtfString("name"), sender.GetVariable("avatar").GetStringValue(), false);
								break;
						}
						break;
					case "invite":
						// Busy players reply "Can't receive Challenge", which makes the inviter
						// reset and show that popup.
						if (!canAcceptChallenge || gameStarted)
						{
							smartFox.Send(new PrivateMessageRequest("Can't receive Challenge", sender.Id));
						}
						else
						{
							ISFSObject invitation = (ISFSObject)evt.Params["data"];
							switch (SDK_Manager.Instance.region)
							{
								case 1:
									if (invitation.GetInt("prize") > 0)
									{
										smartFox.Send(new PrivateMessageRequest("region1", sender.Id));
									}
									else
									{
										canAcceptChallenge = false;
										receivedInvitation = invitation;
										inviter = sender;
										SDK_Manager.Instance.currentPrizeValue = receivedInvitation.GetInt("prize");
										if (MenuManager.Instance.gameSelection)
										{
											SDK_Manager.SelectedGame = receivedInvitation.GetUtfString("game");
										}
										Alerts.Instance.OnlineChallengereceived(SDK_Manager.Instance.currentPrizeValue, receivedInvitation.GetUtfString("name"), sender.GetVariable("avatar").GetStringValue(), false);
									}
									break;
								case 2:
									canAcceptChallenge = false;
									receivedInvitation = invitation;
									inviter = sender;
									SDK_Manager.Instance.currentPrizeValue = receivedInvitation.GetInt("prize");
									if (MenuManager.Instance.gameSelection)
									{
										SDK_Manager.SelectedGame = receivedInvitation.GetUtfString("game");
									}
									Alerts.Instance.OnlineChallengereceived(SDK_Manager.Instance.currentPrizeValue, receivedInvitation.GetUtfString("name"), sender.GetVariable("avatar").GetStringValue(), false);
									break;
							}
						}
						break;
					case "accept":
						if (sentInvitation != null)
						{
							SDK_Manager.Instance.loading.SetActive(true);
							// Room names start as "C" plus the member ID and get a suffix until
							// unique. If C42 and C42_1 exist, the scan settles on C42_2,
							// restarting after each clash.
							string tempRoomName = "C" + SDK_Manager.Instance.memberID;
							string newTempRoomName = tempRoomName;
							int i = 1;
							bool done = false;
							while (!done)
							{
								done = true;
								for (int a = 0; a < smartFox.RoomList.Count; a++)
								{
									if (smartFox.RoomList[a].Name.Equals(newTempRoomName))
									{
										done = false;
										newTempRoomName = tempRoomName + "_" + i;
										i++;
									}
								}
							}
							tempRoomName = newTempRoomName;
							SDK_Manager.Debug("Creating room " + tempRoomName);
							// The room's seed is 1–9999; MaxUsers 2 keeps the room to the two
							// challengers, and "owner" tells LoadGameScene who sets up the
							// tournament.
							UnityEngine.Random.seed = UnityEngine.Random.Range(1, 10000);
							// Create a temporary User room
							RoomSettings settings = new RoomSettings(tempRoomName);
							settings.MaxUsers = 2;
							settings.Variables.Add(new SFSRoomVariable("seed", UnityEngine.Random.seed));
							settings.Variables.Add(new SFSRoomVariable("owner", SDK_Manager.Instance.memberID));
							// The room is joined as soon as it is made, and the joining client
							// leaves the room it was in before.
							smartFox.Send(new CreateRoomRequest(settings, true, smartFox.LastJoinedRoom));
						}
						else
						{
							ResetFlags();
							Alerts.Instance.CloseAnyPopup();
							Alerts.GenericMessage("Something went wrong, please try your request again");
							smartFox.Send(new PrivateMessageRequest("error", sender.Id));
						}
						break;
					case "refuse":
						ResetFlags();
						Alerts.Instance.MyOnlineRequestWasDeclined();
						break;
					case "loadOfflineRequest":
						NotificationsMenu_CD.Instance.LoadRequests();
						break;
					case "surrender":
						// The competitor gave up; the finish wait runs and Update ends the match
						// because _CompetitorSurrendered is set.
						_CompetitorSurrendered = true;
						StartCheckingAllPlayersFinished();
						break;
					case "match error":
						_MatchError = true;
						EndSolneVoGame();
						break;
					case "final score":
						// The competitor's own final score, which CheckingFinalScore waits for
						// before showing the result.
						_CompetitorScore = ((ISFSObject)evt.Params["data"]).GetInt("score");
						competitorFinalScoreReceived = true;
						break;
					case "c_u":
						if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
						{
							solneVoGame.GetCustomUpdate((Dictionary<string, object>)Json.Deserialize(((ISFSObject)evt.Params["data"]).GetUtfString("data")));
						}
						break;
					case "c_u_nonScore":
						if(!competitorFinishedGame)
						{
							if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
							{
								competitorData = ((ISFSObject)evt.Params["data"]);
								if (competitorData.ContainsKey("updates"))
								{
									solneVoGame.GetCustomUpdate((Dictionary<string, object>)Json.Deserialize(competitorData.GetUtfString("updates")));
								}
								competitorStaus = (MatchResultStatus)Enum.Parse(typeof(MatchResultStatus), competitorData.GetUtfString("matchStatus"));
								switch (competitorStaus)
								{
									case MatchResultStatus.StillPlaying:
										break;
									case MatchResultStatus.PlayerWon:
										competitorFinishedGame = true;
										smartFox.Send(new PrivateMessageRequest("I confirm loss", currentCompetitor.Id));
										_CurrentMatchResultStatus = MatchResultStatus.CompetitorWon;
										StartCheckingAllPlayersFinished();
										break;
									case MatchResultStatus.CompetitorWon:
										competitorFinishedGame = true;
										_CurrentMatchResultStatus = MatchResultStatus.PlayerWon;
										break;
									case MatchResultStatus.Draw:
										competitorFinishedGame = true;
										_CurrentMatchResultStatus = competitorStaus;
										EndSolneVoGame();
										break;
									case MatchResultStatus.Error:
										competitorFinishedGame = true;
										_CurrentMatchResultStatus = competitorStaus;
										EndSolneVoGame();
										break;
								}
							}
						}
						break;
					case "I confirm loss":
						// The competitor confirms they lost, so this player wins and the match
						// ends without waiting out the timer.
						if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
						{
							StopCheckingAllPlayersFinished();
							competitorFinishedGame = true;
							_CurrentMatchResultStatus = MatchResultStatus.PlayerWon;
							EndSolneVoGame();
						}
						break;
					case "region1":
						// The invitee's region does not allow paid matches. Their name is shown
						// when known, and the invitation state is cleared.
						Alerts.Instance.CloseAnyPopup();
						if (invitee != null)
						{
							Alerts.GenericMessage(invitee.GetVariable("name").GetStringValue() + " does not currently have enough Match Points.");
						}
						else
						{
							Alerts.GenericMessage("This person does not currently have enough Match Points.");
						}
						ResetFlags();
						break;
				}
			}
		}
	}
}
