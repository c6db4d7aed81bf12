/*
 * Gives game code one static entry point into the SDK: read-only properties mirror match state
 * held by MultiplayerManager and SDK_Manager, and static methods pass game events on to those
 * managers. Most of those calls are dropped unless MenuManager's active menu is the game menu, so
 * updates sent after leaving play go nowhere. A match calls ReadyToPlay, sends updates while
 * playing, then SolneVoGameEnded, which picks the end screen by mode. The nested Random class
 * gives seed-driven values.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace SolneVo{
	public class CD_Manager : MonoBehaviour {
		/// <summary>
		/// Each property down to SelectedGame re-reads its manager on every access.
		/// </summary>
		public static bool GetMatchedLater{
			get { return MultiplayerManager.GetMatchedLater; }
		}
		public static bool RealTimeMatch{
			get { return MultiplayerManager.RealTimeMatch; }
		}
		/// <summary>
		/// True only when RealTimeMatch, GetMatchedLater and AiPlayer are all false.
		/// </summary>
		public static bool SinglePlayer{
			get { return !(RealTimeMatch || GetMatchedLater || AiPlayer); }
		}
		public static string RoomID{
			get { return MultiplayerManager.RoomID; }
		}
		public static string CompetitorName{
			get { return MultiplayerManager.CompetitorName; }
		}
		public static int CompetitorMemberID{
			get { return MultiplayerManager.CompetitorMemberID; }
		}
		public static string CompetitorAvatar{
			get { return MultiplayerManager.CompetitorAvatar; }
		}
		public static string CompetitorFlag{
			get { return MultiplayerManager.CompetitorFlag; }
		}
		public static bool PlayerSurrendered{
			get { return MultiplayerManager.PlayerSurrendered; }
		}
		public static int PlayerScore{
			get { return MultiplayerManager.PlayerScore; }
		}
		public static bool CompetitorSurrendered{
			get { return MultiplayerManager.CompetitorSurrendered; }
		}
		public static int CompetitorScore{
			get { return MultiplayerManager.CompetitorScore; }
		}
		public static bool PlayerIsCreator{
			get { return MultiplayerManager.PlayerIsCreator; }
		}
		public static bool AiPlayer{
			get { return MultiplayerManager.AiPlayer; }
		}
		public static string SelectedGame{
			get { return SDK_Manager.SelectedGame; }
		}

		public static void GameUpdate(int score, bool finished){
			if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
				MultiplayerManager.Instance.GameUpdate (score, finished);
		}
		/// <summary>
		/// Only real-time matches send custom updates; in other modes they are ignored.
		/// </summary>
		public static void CustomUpdate(Dictionary<string, object> updates){
			if(RealTimeMatch && MenuManager.Instance.activeMenu == MenuManager.Instance.game)
				MultiplayerManager.Instance.CustomUpdate(updates);
		}
		public static void CustomUpdateNonScoreGame(Dictionary<string, object> updates, MatchResultStatus matchStatus){
			if(RealTimeMatch && MenuManager.Instance.activeMenu == MenuManager.Instance.game)
				MultiplayerManager.Instance.CustomUpdateNonScoreGame(updates, matchStatus);
		}
		public static void AiUpdate(int score){
			if (MenuManager.Instance.activeMenu == MenuManager.Instance.game)
				MultiplayerManager.Instance.AiUpdate (score);
		}
		/// <summary>
		/// Outside real-time matches there is nobody to wait for, so the game is told at once that
		/// all players are ready, with recording started first except in single player.
		/// </summary>
		public static void ReadyToPlay(){
			if (RealTimeMatch)
				MultiplayerManager.Instance.ReadyToPlay ();
			else {
				if (!SinglePlayer)
					RecordingManager.Instance.Record ();
				MultiplayerManager.Instance.solneVoGame.AllPlayersReady ();
			}
		}
		public static void OnBack(Action onContinuePlay){
			Alerts.PauseMessage (onContinuePlay);
		}
		public static void Surrender(){
			if(MenuManager.Instance.activeMenu == MenuManager.Instance.game){
				MultiplayerManager.Instance.SetDontShowAd ();
				MultiplayerManager.Instance.Surrender ();
			}
		}
		/// <summary>
		/// The message is shown before MultiplayerManager handles the error.
		/// </summary>
		public static void ForceError(string errorMessage){
			Alerts.GenericMessage (errorMessage);
			MultiplayerManager.Instance.ForceError ();
		}
		/// <summary>
		/// When dontPayFee is set the fee is refunded, the main menu opens and the lobby is
		/// rejoined; this branch does not return, so the mode check still runs. Multiplayer modes
		/// go to the placed screen and single player to its end screen, and Time.timeScale is
		/// always reset to 1.
		/// </summary>
		public static void SolneVoGameEnded(){
			if (MultiplayerManager.Instance.dontPayFee) {
				SDK_Manager.Instance.GetComponent<ChallengeTournamentRefund>().Execute(MultiplayerManager.TournamentID, PlacedMenu.Instance.TournamentWinnerResult);
				MenuManager.Instance.SwitchTo(MenuManager.Instance.main);
				Alerts.GenericMessage(CompetitorName + " canceled the match, fee refunded");
				MultiplayerManager.Instance.JoinLobbyDelayed();
			}
			if (RealTimeMatch || GetMatchedLater || AiPlayer) {
				if(MenuManager.Instance.activeMenu == MenuManager.Instance.game)
					MenuManager.Instance.SwitchTo (MenuManager.Instance.placed);
			} else {
				if(MenuManager.Instance.activeMenu == MenuManager.Instance.game)
					MenuManager.Instance.SwitchTo (MenuManager.Instance.singlePlayerEnd);
				MultiplayerManager.Instance.JoinLobbyDelayed ();
			}
			Time.timeScale = 1;
		}
		public static void PlayClip(SolneVoClip clip){
			SDK_Manager.PlayGameFxClip (clip);
		}
		public static void CloseTutorial(){
			MenuManager.Instance.SwitchTo (MenuManager.Instance.extendedMenu);
		}
		/// <summary>
		/// SelectedGame is stored before the event fires, so listeners reading it see the new name.
		/// </summary>
		public static void SelectGame(string gameName){
			SDK_Manager.SelectedGame = gameName;
			SDK_Manager.OnGameSelected.Invoke (gameName);
		}

		/// <summary>
		/// Each draw saves UnityEngine.Random's state, seeds it with _seed, advances _seed by one,
		/// takes one value and restores the state. With seed 5 the first draw uses 5 and the next
		/// 6, so clients that set the same seed and make the same calls in the same order get the
		/// same values.
		/// </summary>
		public static class Random {
			private static int _seed;
			/// <summary>
			/// Setting the same seed again replays the same sequence.
			/// </summary>
			public static int seed{
				get{
					return _seed;
				}
				set{
					_seed = value;
				}
			}
			static UnityEngine.Random.State originalState;
			static int randomInt;
			static float randomFloat;
			static Vector2 randomVector2;
			static Vector3 randomVector3;
			static Quaternion randomRotation;
			/// <summary>
			/// Max is exclusive here: Range(0, 3) returns 0, 1 or 2.
			/// </summary>
			public static int Range(int min, int max){
				originalState = UnityEngine.Random.state;
				UnityEngine.Random.seed = _seed;
				_seed++;
				randomInt = UnityEngine.Random.Range (min, max);
				// Restoring the state leaves other users of UnityEngine.Random where they were.
				UnityEngine.Random.state = originalState;
				return randomInt;
			}
			public static float Range(float min, float max){
				originalState = UnityEngine.Random.state;
				UnityEngine.Random.seed = _seed;
				_seed++;
				randomFloat = UnityEngine.Random.Range (min, max);
				UnityEngine.Random.state = originalState;
				return randomFloat;
			}
			public static float value{
				get{
					originalState = UnityEngine.Random.state;
					UnityEngine.Random.seed = _seed;
					_seed++;
					randomFloat = UnityEngine.Random.value;
					UnityEngine.Random.state = originalState;
					return randomFloat;
				}
			}
			public static Vector2 insideUnitCircle{
				get{
					originalState = UnityEngine.Random.state;
					UnityEngine.Random.seed = _seed;
					_seed++;
					randomVector2 = UnityEngine.Random.insideUnitCircle;
					UnityEngine.Random.state = originalState;
					return randomVector2;
				}
			}
			public static Vector3 insideUnitSphere{
				get{
					originalState = UnityEngine.Random.state;
					UnityEngine.Random.seed = _seed;
					_seed++;
					randomVector3 = UnityEngine.Random.insideUnitSphere;
					UnityEngine.Random.state = originalState;
					return randomVector3;
				}
			}
			public static Vector3 onUnitSphere{
				get{
					originalState = UnityEngine.Random.state;
					UnityEngine.Random.seed = _seed;
					_seed++;
					randomVector3 = UnityEngine.Random.onUnitSphere;
					UnityEngine.Random.state = originalState;
					return randomVector3;
				}
			}
			public static Quaternion rotation{
				get{
					originalState = UnityEngine.Random.state;
					UnityEngine.Random.seed = _seed;
					_seed++;
					randomRotation = UnityEngine.Random.rotation;
					UnityEngine.Random.state = originalState;
					return randomRotation;
				}
			}
			public static Quaternion rotationUniform{
				get{
					originalState = UnityEngine.Random.state;
					UnityEngine.Random.seed = _seed;
					_seed++;
					randomRotation = UnityEngine.Random.rotationUniform;
					UnityEngine.Random.state = originalState;
					return randomRotation;
				}
			}
		}
	}
}
