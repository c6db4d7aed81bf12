/*
 * Shows the result screen after a match and settles that match with the server. When enabled,
 * PlacedMenu copies the current match state from MultiplayerManager and SDK_Manager and works out
 * the reward points. It then sends control to one outcome path: real-time or AI match, offline
 * challenge, or matched later. Each path sets the place sprites and texts, adds reward points or
 * cash to SDK_Manager, and calls one ChallengeTournament component, mostly with
 * TournamentWinnerResult as the callback that reports errors, sends pushes and refreshes points.
 * PlayerRankPrefab fills a single leaderboard row and turns a rank number into an ordinal label.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using System;


namespace SolneVo
{
	/// <summary>
	/// Result screen shown when a match ends; its outcome handlers are chosen in OnEnable, and
	/// RealTimeMatchResponse can also be called from outside.
	/// </summary>
	public class PlacedMenu : Menu 
	{
		/// <summary>
		/// Set only by Initialize, so Initialize must run before other code reads this.
		/// </summary>
		public static PlacedMenu Instance;

		/// <summary>
		/// Each of these images takes firstPlaceSprite or secondPlaceSprite depending on who won,
		/// and is hidden on errors, ties and forfeits.
		/// </summary>
		public Image place, playerPlace, competitorPlace;
		public Text cash, rewardPoints, playerName, competitorName, playerScore, competitorScore;
		public Image playerPic, competitorPic, playerFlag, competitorFlag;
		/// <summary>
		/// OnEnable turns all of these on; the offline challenge and matched-later paths turn them
		/// off again.
		/// </summary>
		public GameObject[] smartMatchDisabled;
		public Sprite firstPlaceSprite, secondPlaceSprite;
		public GameObject playAgainButton, adButton;

		/// <summary>
		/// prizeValue is read once per enable; rewardPts is prizeValue times 50 for paid matches
		/// and 1 for practice.
		/// </summary>
		private int prizeValue, rewardPts;
		/// <summary>
		/// Kept in fields so OnPlayAgain challenges the opponent read when this screen opened.
		/// </summary>
		private string compIDPlayAgain, compNamePlayAgain;
		private bool aiPlayer;
		/// <summary>
		/// Push recipients; a push is sent to them only when the array is non-empty.
		/// </summary>
		private HWID_Object[] matchedMemberActiveHWIDs;
		/// <summary>
		/// offlineChallenge is reset on every enable and set only on the offline challenge path;
		/// TournamentWinnerResult reads it to choose the push text.
		/// </summary>
		private bool playerSentOfflineChallenge, offlineChallenge;

		/// <summary>
		/// Sets the singleton and hides both score labels for games that have no score.
		/// </summary>
		public void Initialize()
		{
			Instance = this;
			playerScore.gameObject.SetActive (!SDK_Manager.Instance.settings.nonScoreGame);
			competitorScore.gameObject.SetActive (!SDK_Manager.Instance.settings.nonScoreGame);
		}

		/// <summary>
		/// Copies match state, sets up the ad button and reward points, then picks the outcome path
		/// in the order AI, offline challenge, matched later, and then real-time or lobby.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();

			RecordingManager.Instance.SaveGifFile ();

			for (int i = 0; i < smartMatchDisabled.Length; i++)
				smartMatchDisabled [i].SetActive (true);

			// WaitForSeconds in ResetPoints uses scaled time, so a timeScale of 0 left over from
			// the match would keep that coroutine from finishing.
			Time.timeScale = 1f; 

			compIDPlayAgain = MultiplayerManager.CompetitorMemberID.ToString ();
			compNamePlayAgain = MultiplayerManager.CompetitorName;
			aiPlayer = MultiplayerManager.AiPlayer;
			matchedMemberActiveHWIDs = MultiplayerManager.MatchedMemberActiveHWIDs;
			playerSentOfflineChallenge = MultiplayerManager.PlayerSentOfflineChallenge;
			offlineChallenge = false;
			
			// For example, a prize of 3 gives 150 reward points and hides the ad button; a prize
			// of 0 prepares an ad and gives 1 point.
			prizeValue = SDK_Manager.Instance.currentPrizeValue;
			if (prizeValue > 0) 
			{
				adButton.SetActive (false);
				rewardPts = SDK_Manager.Instance.currentPrizeValue * 50;
			}
			else
			{
				SDK_Manager.Instance.PrepareAd (adButton);
				rewardPts = 1;
			}

			// Championship matches never offer the ad, even when prepareAd showed it.
			if (SDK_Manager.Instance.championshipMode)
				adButton.SetActive (false);
			
			cash.gameObject.SetActive (false);

			MultiplayerManager.Instance.gameStarted = false;
			Alerts.Instance.modifyingOnlineChallenge = false;

			// Only the first matching branch runs; the real-time check below is separate and runs
			// after it.
			if (MultiplayerManager.AiPlayer) // Play against AI
				RealTimeMatch ();
			else if (!string.IsNullOrEmpty (MultiplayerManager.ChallengeRequestID)) // Play against offline challenge
			{
				offlineChallenge = true;
				OfflineChallengeRequestPlay ();
			}
			else if (MultiplayerManager.GetMatchedLater) // Got matched later
			{
				// A matched-later result with a score of 0 is not posted; it goes to MatchError,
				// which shows the refund text and asks for a refund.
				if (MultiplayerManager.PlayerScore == 0)
				{
					for (int i = 0; i < smartMatchDisabled.Length; i++)
						smartMatchDisabled [i].SetActive (false);
					
					MatchError ();
				}
				else
					GetMatchedLater ();
			}

			// Either settles a real-time match here or schedules a lobby rejoin; the real-time
			// paths rejoin the lobby themselves in RealTimeMatchResponse and NonScoreGame.
			if (MultiplayerManager.RealTimeMatch) // Real time match
				RealTimeMatch ();
			else if (!aiPlayer || MultiplayerManager.AiPlayer) // unless an AI match's result joined the lobby already
				MultiplayerManager.Instance.JoinLobbyDelayed ();
		}

		/// <summary>
		/// Escape first tries to close an open alert and leaves for the main menu only if none was
		/// closed.
		/// </summary>
		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (!Alerts.CloseActiveRequest())
					OnNext ();
			}
		}

		/// <summary>
		/// Posts the player's score against a pending offline challenge and tells the opponent to
		/// reload their requests.
		/// </summary>
		void OfflineChallengeRequestPlay ()
		{
			for (int i = 0; i < smartMatchDisabled.Length; i++)
				smartMatchDisabled [i].SetActive (false);
			
			playerName.text = SDK_Manager.Instance.memberName;
			playerScore.text = MultiplayerManager.PlayerScore.ToString ();
			competitorName.text = MultiplayerManager.CompetitorName;
			cash.gameObject.SetActive (true);
			
			// Names longer than 30 characters are cut to their first 30 for the status line, so a
			// 40-character name shows as its first 30 characters.
			string compNameTemp = MultiplayerManager.CompetitorName.Length > 30 ? MultiplayerManager.CompetitorName.Substring (0, 30) : MultiplayerManager.CompetitorName;
			rewardPoints.text = "Reward Points: " + rewardPts;
			// Points are added locally before the server call returns; TournamentWinnerResult
			// later refreshes them from the API.
			SDK_Manager.Instance.rewardPoints += rewardPts;
			
			// When a speed hack is flagged, a score of 1 is posted in place of the real one.
			if (MultiplayerManager.PlayerCheat)
			{
				SDK_Manager.Instance.GetComponent<ChallengeTournamentPlay>().Execute(1, SDK_Manager.Instance.currentPrizeValue, rewardPts, MultiplayerManager.ChallengeRequestID, TournamentWinnerResult);
				cash.text = "Speed Hack detected, lowest score possible posted, Challenging " + compNameTemp;
			}
			else
			{
				SDK_Manager.Instance.GetComponent<ChallengeTournamentPlay>().Execute(MultiplayerManager.PlayerScore, SDK_Manager.Instance.currentPrizeValue, rewardPts, MultiplayerManager.ChallengeRequestID, TournamentWinnerResult);
				cash.text = "Score posted, Challenging " + compNameTemp;
			}
			
			MultiplayerManager.Instance.TellPlayerToLoadOfflineRequests (MultiplayerManager.CompetitorMemberID.ToString ());
		}

		/// <summary>
		/// Posts the score for a smart match that will be paired later; the loading overlay stays
		/// up until the callback hides it.
		/// </summary>
		void GetMatchedLater()
		{
			SDK_Manager.Instance.loading.SetActive (true);
			
			for (int i = 0; i < smartMatchDisabled.Length; i++)
				smartMatchDisabled [i].SetActive (false);
			
			playerName.text = SDK_Manager.Instance.memberName;
			playerScore.text = MultiplayerManager.PlayerScore.ToString ();
			cash.gameObject.SetActive (true);
			rewardPoints.text = "Reward Points: " + rewardPts;
			
			SDK_Manager.Instance.rewardPoints += rewardPts;

			if (MultiplayerManager.PlayerCheat)
			{
				cash.text = "Speed Hack detected, lowest score possible posted, you\nwill get matched later";
				// Same call as the branch below but with score 1; on success it only refreshes
				// points and sends no push.
				SDK_Manager.Instance.GetComponent<ChallengeTournamentFinalizeSmartMatch>().Execute(1, rewardPts, MultiplayerManager.TournamentID, delegate(bool success, int winner, string error)
				{
					SDK_Manager.Instance.loading.SetActive (false);
					
					// An empty or null error means success; "Connection error" gets a longer
					// message that asks the player to restart.
					if (!string.IsNullOrEmpty(error))
					{
						if (error.Equals ("Connection error"))
							Alerts.GenericMessage (error + ":\nPlease shut down the game and check your connection then restart the game, the game then will attempt to resend your score");
						else
							Alerts.GenericMessage(error);
					}
					else
						BottomBarScript.Instance.ResetPointsFromAPI ();
				});
			}
			else
			{
				cash.text = "Score posted, you\nwill get matched later";
				SDK_Manager.Instance.GetComponent<ChallengeTournamentFinalizeSmartMatch>().Execute(MultiplayerManager.PlayerScore, rewardPts, MultiplayerManager.TournamentID, delegate(bool success, int winner, string error)
				{
					SDK_Manager.Instance.loading.SetActive (false);
					
					if (!string.IsNullOrEmpty(error))
					{
						if (error.Equals ("Connection error"))
							Alerts.GenericMessage (error + ":\nPlease shut down the game and check your connection then restart the game, the game then will attempt to resend your score");
						else
							Alerts.GenericMessage(error);
					}
					else
					{
						BottomBarScript.Instance.ResetPointsFromAPI ();
						BottomBarScript.Instance.ResetPointsFromAPI ();
						
						// Pushes are sent only when they are enabled in settings and at least one
						// device id was matched; the title shows the prize when there is one.
						if (SDK_Manager.Instance.settings.pushNotificationsEnabled && matchedMemberActiveHWIDs.Length > 0)
						{
							string titleInvite;
							if (SDK_Manager.Instance.currentPrizeValue > 0)
								titleInvite = "$" + SDK_Manager.Instance.currentPrizeValue + " Smart Match got matched";
							else
								titleInvite = "Practice Smart Match got matched";
							PushNotificationManager.Instance.SendPush (titleInvite, matchedMemberActiveHWIDs);
						}
					}
				});
			}
		}

		/// <summary>
		/// Checks run in priority order: player cheat, competitor cheat, no-score game, AI, and
		/// otherwise waiting for the opponent's score.
		/// </summary>
		private void RealTimeMatch ()
		{
			if (MultiplayerManager.PlayerCheat) // Player used speed hack
				PlayerSpeedHackRealTime ();
			else if (MultiplayerManager.CompetitorCheat) // Competitor used speed hack
				CompetitorSpeedHackRealTime ();
			else if (SDK_Manager.Instance.settings.nonScoreGame) // Non score game ai or pvp
				NonScoreGame ();
			else if (aiPlayer) // Player played against AI
				RealTimeMatchResponse(); // this function is called also from multiMan when during pvp, the MyFinalScore and OppFinalScore are ready
			else // Player either played against a friend in a live online match OR he just finished the match and waiting for competitor score
			{
				// The loading overlay is hidden later by ResetPoints once RealTimeMatchResponse
				// runs.
				SDK_Manager.Instance.loading.SetActive (true);
				MultiplayerManager.Instance.SendMyFinalScore (); // first we send our final score, then wait for competitor score to finish the match
			}
		}

		/// <summary>
		/// A cheating player loses; no server call is made and no points or cash are added here.
		/// </summary>
		private void PlayerSpeedHackRealTime ()
		{
			place.gameObject.SetActive (false);
			playerPlace.gameObject.SetActive (false);
			competitorPlace.gameObject.SetActive (false);
			rewardPoints.gameObject.SetActive (false);
			cash.gameObject.SetActive (true);
			cash.text = "Speed Hack detected! You lost!";
		}

		/// <summary>
		/// The player wins by default; cash and points are added locally and then finalized.
		/// </summary>
		private void CompetitorSpeedHackRealTime ()
		{
			rewardPoints.gameObject.SetActive (true);
			place.gameObject.SetActive (true);
			playerPlace.gameObject.SetActive (true);
			competitorPlace.gameObject.SetActive (true);

			place.sprite = firstPlaceSprite;
			playerPlace.sprite = firstPlaceSprite;
			competitorPlace.sprite = secondPlaceSprite;
			
			cash.gameObject.SetActive (true);
			cash.text = "Competitor used Speed Hack so you win!";
			rewardPoints.text = "Reward Points: " + rewardPts;
			
			SDK_Manager.Instance.rewardPoints += rewardPts;
			
			if (SDK_Manager.Instance.currentPrizeValue > 0)
			{
				cash.text += "\nCash Won: $" + SDK_Manager.Instance.currentPrizeValue + ".00";
				SDK_Manager.Instance.cash += SDK_Manager.Instance.currentPrizeValue;
			}
			
			// The three arrays run in parallel by index: competitor member ids, their scores (here
			// 1) and their reward points.
			SDK_Manager.Instance.GetComponent<ChallengeTournamentWinnerFinalize>().
				Execute(MultiplayerManager.PlayerScore, rewardPts, new int[] { MultiplayerManager.CompetitorMemberID }, 
			        new int[] { 1 }, new int[] { rewardPts }, MultiplayerManager.TournamentID, TournamentWinnerResult);
		}

		/// <summary>
		/// Settles a match that has no score, using the result status instead of comparing scores;
		/// an Error or Idle status, or the MatchError flag, counts as an error.
		/// </summary>
		private void NonScoreGame ()
		{
			if (MultiplayerManager.CurrentMatchResultStatus == MatchResultStatus.Error || MultiplayerManager.MatchError || MultiplayerManager.CurrentMatchResultStatus == MatchResultStatus.Idle)
				MatchError ();
			else if (MultiplayerManager.PlayerSurrendered)
				PlayerSurenderred ();
			else if (MultiplayerManager.CompetitorSurrendered)
				CompetitorSurrenderedNonScore ();
			else if (MultiplayerManager.CurrentMatchResultStatus == MatchResultStatus.Draw)
			{
				place.gameObject.SetActive (false);
				playerPlace.gameObject.SetActive (false);
				competitorPlace.gameObject.SetActive (false);
				rewardPoints.gameObject.SetActive (false);
				cash.gameObject.SetActive (true);
				// Refund text example: a prize of 2 with a balance of 500 shows a current balance
				// of 620, which is the balance plus prizeValue times 60.
				if (prizeValue > 0)
					cash.text = "Draw! Fee Refunded.\nPrevious balance: " + MultiplayerManager.BalanceBeforeMatch + ", current balance: " + (MultiplayerManager.BalanceBeforeMatch + (prizeValue * 60));
				else
					cash.text = "Error happened!\nFee Refunded";

				SDK_Manager.Instance.GetComponent<ChallengeTournamentRefund> ().Execute (MultiplayerManager.TournamentID, TournamentWinnerResult);
			}
			else
			{
				rewardPoints.gameObject.SetActive (true);
				place.gameObject.SetActive (true);
				playerPlace.gameObject.SetActive (true);
				competitorPlace.gameObject.SetActive (true);
				if (MultiplayerManager.CurrentMatchResultStatus == MatchResultStatus.PlayerWon)
				{
					place.sprite = firstPlaceSprite;
					playerPlace.sprite = firstPlaceSprite;
					competitorPlace.sprite = secondPlaceSprite;
					rewardPoints.text = "Reward Points: " + rewardPts;
					SDK_Manager.Instance.rewardPoints += rewardPts;
					cash.gameObject.SetActive (true);
					if (SDK_Manager.Instance.currentPrizeValue > 0)
						cash.text = "Cash Won: $" + SDK_Manager.Instance.currentPrizeValue + ".00";
					else if (SDK_Manager.Instance.championshipMode)
						cash.text = "Tournament Won!";
					else
						cash.text = "Practice Won!";

					// With no real scores, fixed values are posted: 10 for the player and 0 for
					// the competitor.
					SDK_Manager.Instance.GetComponent<ChallengeTournamentWinnerFinalize>().Execute(10, rewardPts, 
					                                    new int[] { MultiplayerManager.CompetitorMemberID }, new int[] { 0 }, 
					                                    new int[] { rewardPts }, MultiplayerManager.TournamentID, TournamentWinnerResult);
				}
				else if (MultiplayerManager.CurrentMatchResultStatus == MatchResultStatus.CompetitorWon)
				{
					// A loss adds no reward points on this path, unlike the scored path in
					// RealTimeMatchResponse.
					cash.gameObject.SetActive (false);
					place.sprite = secondPlaceSprite;
					playerPlace.sprite = secondPlaceSprite;
					competitorPlace.sprite = firstPlaceSprite;
				}
			}
			
			playerName.text = SDK_Manager.Instance.memberName;
			competitorName.text = MultiplayerManager.CompetitorName;
			MultiplayerManager.Instance.JoinLobbyDelayed ();
			
			// Refreshes points and hides the loading overlay after a short delay.
			StartCoroutine (ResetPoints ());
		}

		/// <summary>
		/// Same result as CompetitorSurrendered, but it posts a fixed score of 10 because the game
		/// has no score.
		/// </summary>
		private void CompetitorSurrenderedNonScore ()
		{
			rewardPoints.gameObject.SetActive (true);
			place.gameObject.SetActive (true);
			playerPlace.gameObject.SetActive (true);
			competitorPlace.gameObject.SetActive (true);
			
			place.sprite = firstPlaceSprite;
			playerPlace.sprite = firstPlaceSprite;
			competitorPlace.sprite = secondPlaceSprite;
			
			cash.gameObject.SetActive (true);
			cash.text = "Congratulations! The other player forfeit the game so you win!";
			rewardPoints.text = "Reward Points: " + rewardPts;
			
			SDK_Manager.Instance.rewardPoints += rewardPts;
			
			if (SDK_Manager.Instance.currentPrizeValue > 0)
			{
				cash.text += "\nCash Won: $" + SDK_Manager.Instance.currentPrizeValue + ".00";
				SDK_Manager.Instance.cash += SDK_Manager.Instance.currentPrizeValue;
			}
			
			SDK_Manager.Instance.GetComponent<ChallengeTournamentWinnerFinalize>().Execute(10, rewardPts, 
			                                    new int[] { MultiplayerManager.CompetitorMemberID }, new int[] { 1 }, 
			                                    new int[] { rewardPts }, MultiplayerManager.TournamentID, TournamentWinnerResult);
		}

		/// <summary>
		/// Rejects the result and refunds when either score is 0 or a timed match ended early. For
		/// example, with matchSeconds 60 a MatchTime of 54 is below 55 and counts as an error,
		/// while 55 passes.
		/// </summary>
		public void RealTimeMatchResponse ()
		{
			if (MultiplayerManager.MatchError || MultiplayerManager.PlayerScore == 0 || MultiplayerManager.CompetitorScore == 0)
				MatchError ();
			else if (MultiplayerManager.PlayerSurrendered)
				PlayerSurenderred ();
			else if (MultiplayerManager.CompetitorSurrendered)
				CompetitorSurrendered ();
			else if (!SDK_Manager.Instance.settings.untimedGame && MultiplayerManager.MatchTime < SDK_Manager.Instance.settings.matchSeconds - 5)
				MatchError ();
			else
			{
				rewardPoints.gameObject.SetActive (true);
				// Equal scores lead to a tie refund; the reward points label is shown, but Tie
				// neither sets its text nor adds points.
				if (MultiplayerManager.PlayerScore == MultiplayerManager.CompetitorScore)
					Tie ();
				else
				{
					place.gameObject.SetActive (true);
					playerPlace.gameObject.SetActive (true);
					competitorPlace.gameObject.SetActive (true);
					
					if (MultiplayerManager.PlayerScore > MultiplayerManager.CompetitorScore)
						PlayerWon ();
					else if (MultiplayerManager.PlayerScore < MultiplayerManager.CompetitorScore)
					{
						// The loser also gets points, by the same formula as rewardPts, for
						// example 150 for a prize of 3.
						CompetitorWon ();
						
						// the winner's reward points are added in PlayerWon
						if (SDK_Manager.Instance.currentPrizeValue > 0)
						{
							rewardPoints.text = "Reward Points: " + SDK_Manager.Instance.currentPrizeValue * 50;
							SDK_Manager.Instance.rewardPoints += SDK_Manager.Instance.currentPrizeValue * 50;
						}
						else
						{
							rewardPoints.text = "Reward Points: 1";
							SDK_Manager.Instance.rewardPoints++;
						}
					}
				}
			}
			
			// Names and scores are filled in on every path, including errors and forfeits.
			playerName.text = SDK_Manager.Instance.memberName;
			competitorName.text = MultiplayerManager.CompetitorName;
			playerScore.text = MultiplayerManager.PlayerScore.ToString ();
			competitorScore.text = MultiplayerManager.CompetitorScore.ToString ();
			MultiplayerManager.Instance.JoinLobbyDelayed ();
			
			StartCoroutine (ResetPoints ());
		}

		/// <summary>
		/// Waits 1.5 seconds of scaled time, then reloads points from the API and hides the loading
		/// overlay.
		/// </summary>
		IEnumerator ResetPoints()
		{
			yield return new WaitForSeconds (1.5f);
			BottomBarScript.Instance.ResetPointsFromAPI ();
			SDK_Manager.Instance.loading.SetActive (false);
		}

		/// <summary>
		/// Hides the placings and shows refund text, then asks the server to refund the tournament
		/// entry.
		/// </summary>
		void MatchError ()
		{
			place.gameObject.SetActive (false);
			playerPlace.gameObject.SetActive (false);
			competitorPlace.gameObject.SetActive (false);
			rewardPoints.gameObject.SetActive (false);
			cash.gameObject.SetActive (true);

			if (prizeValue > 0)
				cash.text = "Error happened! Fee Refunded.\nPrevious balance: " + MultiplayerManager.BalanceBeforeMatch + ", current balance: " + (MultiplayerManager.BalanceBeforeMatch + (prizeValue * 60));
			else
				cash.text = "Error happened!\nFee Refunded";

			SDK_Manager.Instance.GetComponent<ChallengeTournamentRefund> ().Execute (MultiplayerManager.TournamentID, TournamentWinnerResult);
		}

		/// <summary>
		/// The player who forfeits gets no placing, points or server call here.
		/// </summary>
		void PlayerSurenderred ()
		{
			place.gameObject.SetActive (false);
			playerPlace.gameObject.SetActive (false);
			competitorPlace.gameObject.SetActive (false);
			rewardPoints.gameObject.SetActive (false);
			cash.gameObject.SetActive (true);
			cash.text = "Forfeit!";
		}

		/// <summary>
		/// A win by forfeit in a scored match; it posts the player's own score with 1 as the
		/// competitor's score.
		/// </summary>
		void CompetitorSurrendered ()
		{
			rewardPoints.gameObject.SetActive (true);
			place.gameObject.SetActive (true);
			playerPlace.gameObject.SetActive (true);
			competitorPlace.gameObject.SetActive (true);
			
			place.sprite = firstPlaceSprite;
			playerPlace.sprite = firstPlaceSprite;
			competitorPlace.sprite = secondPlaceSprite;
			
			cash.gameObject.SetActive (true);
			cash.text = "Congratulations! The other player forfeit the game so you win!";
			rewardPoints.text = "Reward Points: " + rewardPts;

			SDK_Manager.Instance.rewardPoints += rewardPts;

			if (SDK_Manager.Instance.currentPrizeValue > 0)
			{
				cash.text += "\nCash Won: $" + SDK_Manager.Instance.currentPrizeValue + ".00";
				SDK_Manager.Instance.cash += SDK_Manager.Instance.currentPrizeValue;
			}
			
			SDK_Manager.Instance.GetComponent<ChallengeTournamentWinnerFinalize>().Execute (MultiplayerManager.PlayerScore, rewardPts, 
						new int[] { MultiplayerManager.CompetitorMemberID }, new int[] { 1 }, 
						new int[] { rewardPts }, MultiplayerManager.TournamentID, TournamentWinnerResult);
		}

		/// <summary>
		/// Shows the balance after the refund when there was a fee, using the same times-60 formula
		/// as MatchError.
		/// </summary>
		void Tie()
		{
			place.gameObject.SetActive (false);
			playerPlace.gameObject.SetActive (false);
			competitorPlace.gameObject.SetActive (false);
			cash.gameObject.SetActive (true);
			if (prizeValue > 0)
				cash.text = "Tie! Fee Refunded.\nPrevious balance: " + MultiplayerManager.BalanceBeforeMatch + ", current balance: " + (MultiplayerManager.BalanceBeforeMatch + (prizeValue * 60));
			else
				cash.text = "Tie!\nFee Refunded";

			SDK_Manager.Instance.GetComponent<ChallengeTournamentRefund> ().Execute (MultiplayerManager.TournamentID, TournamentWinnerResult);
		}

		/// <summary>
		/// Posts both real scores; the competitor's score goes into the per-competitor score array.
		/// </summary>
		void PlayerWon ()
		{
			place.sprite = firstPlaceSprite;
			playerPlace.sprite = firstPlaceSprite;
			competitorPlace.sprite = secondPlaceSprite;
			rewardPoints.text = "Reward Points: " + rewardPts;

			SDK_Manager.Instance.rewardPoints += rewardPts;

			cash.gameObject.SetActive (true);
			if (SDK_Manager.Instance.currentPrizeValue > 0)
				cash.text = "Cash Won: $" + SDK_Manager.Instance.currentPrizeValue + ".00";
			else if (SDK_Manager.Instance.championshipMode)
				cash.text = "Tournament Won!";
			else
				cash.text = "Practice Won!";

			SDK_Manager.Instance.GetComponent<ChallengeTournamentWinnerFinalize>().Execute (MultiplayerManager.PlayerScore, rewardPts, 
                                            new int[] { MultiplayerManager.CompetitorMemberID }, new int[] { MultiplayerManager.CompetitorScore }, 
			                                new int[] { rewardPts }, MultiplayerManager.TournamentID, TournamentWinnerResult);
		}

		/// <summary>
		/// Only swaps the sprites and hides the cash text; the loser's points are handled by the
		/// caller.
		/// </summary>
		void CompetitorWon ()
		{
			cash.gameObject.SetActive (false);
			place.sprite = secondPlaceSprite;
			playerPlace.sprite = secondPlaceSprite;
			competitorPlace.sprite = firstPlaceSprite;
		}

		/// <summary>
		/// Shared callback for the finalize and refund calls. On success it may send a push and
		/// always reloads points from the API.
		/// </summary>
		public void TournamentWinnerResult(bool success, string error)
		{
			if (!string.IsNullOrEmpty(error))
			{
				if (error.Equals ("Connection error"))
					Alerts.GenericMessage (error + ":\nPlease shut down the game and check your connection then restart the game, the game then will attempt to resend your score");
				else
					Alerts.GenericMessage(error);
			}
			else
			{
				// A push is sent only after an offline challenge, and only when pushes are enabled
				// and device ids exist.
				if (offlineChallenge && SDK_Manager.Instance.settings.pushNotificationsEnabled && matchedMemberActiveHWIDs.Length > 0)
				{
					string titleInvite = SDK_Manager.Instance.memberName + " ";
					// For example, a sender of a $5 challenge produces "<name> finished the $5
					// match", and an acceptor of a practice challenge produces "<name> accepted
					// your Practice match".
					titleInvite += playerSentOfflineChallenge ? "finished the " : "accepted your ";
					if (SDK_Manager.Instance.currentPrizeValue > 0)
						titleInvite += "$" + SDK_Manager.Instance.currentPrizeValue + " match";
					else
						titleInvite += "Practice match";
					PushNotificationManager.Instance.SendPush (titleInvite, matchedMemberActiveHWIDs);
				}

				BottomBarScript.Instance.ResetPointsFromAPI ();
			}
		}

		// Play Again with the same opponant
		public void OnPlayAgain()
		{
			// Does nothing except close the alert when one is open.
			if (!Alerts.CloseActiveRequest())
				LobbyMenu.Instance.ChallengeFriend (compIDPlayAgain, compNamePlayAgain, aiPlayer);
		}
		
		// Back to main menu
		public void OnNext()
		{
			MenuManager.Instance.SwitchTo(MenuManager.Instance.main);
		}
		
		/// <summary>
		/// Hides the button right after showing the ad so it cannot be pressed again on this
		/// screen.
		/// </summary>
		public void ShowAd()
		{
			SDK_Manager.Instance.ShowAd ();
			adButton.SetActive (false);
		}
	}

	/// <summary>
	/// One leaderboard row, bound to a PlayerRank by Init or set up for the local player by
	/// PlayerNotRanked.
	/// </summary>
	public class PlayerRankPrefab : MonoBehaviour 
	{
		public PlayerRank playerRank;
		public Image avatar;
		public Text nameText, winnings, rankText;
		public GameObject you;
		public Image rankImage;
		public GameObject onlineStatus, challengeButton;

		/// <summary>
		/// Fills the row from the rank entry; maxPrefabs decides when the local player's rank is
		/// shown as ordinal text.
		/// </summary>
		public void Init(PlayerRank rank, int maxPrefabs, Sprite[] ranksSprite)
		{
			playerRank = rank;
			gameObject.SetActive (true);
			// The avatar loads asynchronously; unused assets are unloaded after each sprite is
			// assigned.
			SDK_Manager.Instance.GetPic (playerRank.avatar_image, delegate(Sprite sprite) {
				avatar.sprite = sprite;
				Resources.UnloadUnusedAssets ();
			});
			nameText.text = playerRank.name;
			// Winnings are shown only in the US region and are blank elsewhere.
			if (SDK_Manager.Instance.region == NetworkRegion.US)
				winnings.text = "$" + playerRank.winnings;
			else
				winnings.text = string.Empty;
			// The "you" marker and the hidden challenge button both depend on playerRank.me being
			// non-zero.
			you.SetActive (playerRank.me > 0);
			// Ranks from 1 up to the sprite count pick the sprite at rank minus 1; with 3 sprites,
			// rank 2 uses index 1.
			if (playerRank.rank <= ranksSprite.Length) // trophies 1, 2, 3
				rankImage.sprite = ranksSprite[playerRank.rank - 1];

			// challenge button if this play is not you
			if (challengeButton)
				challengeButton.SetActive (playerRank.me == 0);

			if (rankText) // if rank text is supported, rank images are not
			{
				// Text is used only for the local player ranked past maxPrefabs; for example, with
				// maxPrefabs 10, the player at rank 23 shows "23rd".
				if (playerRank.rank > maxPrefabs && playerRank.me > 0) // number bigger than prefabs and is player
				{
					rankImage.gameObject.SetActive (false);
					rankText.gameObject.SetActive (true);
					rankText.text = AddOrdinal (playerRank.rank);
				}
				else
				{
					rankImage.gameObject.SetActive (true); // 1, 2, 3 trophies
					rankText.gameObject.SetActive (false);
				}
			}
				
			// The online dot depends on MultiplayerManager knowing the member id as online.
			onlineStatus.SetActive (MultiplayerManager.Instance.IsOnline(playerRank.mid));
		}

		/// <summary>
		/// Shows the local player's own row, without a rank, when they have no leaderboard entry.
		/// </summary>
		public void PlayerNotRanked()
		{
			gameObject.SetActive (true);
			SDK_Manager.Instance.GetPic (SDK_Manager.Instance.avatarUrl, delegate(Sprite sprite) {
				avatar.sprite = sprite;
				Resources.UnloadUnusedAssets ();
			});
			nameText.text = SDK_Manager.Instance.memberName;
			you.SetActive (true);
			rankText.gameObject.SetActive (false);
			rankImage.gameObject.SetActive (false);
			winnings.text = "Not Ranked Yet";
		}

		/// <summary>
		/// Returns "100+" above 100; otherwise the number with an English suffix. For example, 1
		/// gives 1st, 12 gives 12th, 22 gives 22nd, 100 gives 100th and 101 gives 100+.
		/// </summary>
		string AddOrdinal (int num) {
			string placing = string.Empty;
			if (num > 100)
					placing = "100+";
			else
			{
				// 11, 12 and 13 (and 111 to 113, if they were reached) take "th" before the
				// last-digit rule is checked.
				switch(num % 100)
				{
				case 11:
				case 12:
				case 13:
					placing = placing + num + "th";
					break;
				}
				
				// An empty string means the teens case did not match, so the suffix comes from the
				// last digit.
				if (placing.Equals(string.Empty))
				{
					switch(num % 10)
					{
					case 1:
						placing = placing + num + "st";
						break;
					case 2:
						placing = placing + num + "nd";
						break;
					case 3:
						placing = placing + num + "rd";
						break;
					default:
						placing = placing + num + "th";
						break;
					}
				}
			}

			return placing;
		}

		/// <summary>
		/// Challenges the member in this row unless offline challenges are blocked in the feature
		/// settings; the name is taken from the displayed text.
		/// </summary>
		public void OfflineChallenge()
		{
			if (SDK_Manager.Instance.settings.featureBlocking.blockOfflineChallenge)
				Alerts.GenericMessage ("This game doesn't support Offline Challenges");
			else
				FriendsMenu.Instance.ChallengeOfflineFriend (playerRank.mid, nameText.text);
		}
	}
}
