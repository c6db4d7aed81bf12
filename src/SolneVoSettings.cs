/*
 * Inspector-set configuration for the SDK: server addresses, game identity, match length, mode and
 * recording switches, cameras and feature locks. Its two methods forward a session id to
 * SDK_Manager and toggle all sound.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

namespace SolneVo{
	public class SolneVoSettings : MonoBehaviour {
		public string zone;
		public string serverName = "http://www.solnevo.com";
		public string espServer = "http://remote.example/remote-endpoint.php";
		public string pushServer = "https://cp.pushwoosh.com/json/1.3/createMessage";
		public string gameID;
		public int matchSeconds = 60;
		float soundVolume = 1f;

		public bool debugMode;
		public bool gameHandlesPauseMessages;
		public Region regionOverride;
		public bool allowESP;
		public string espLink;
		public bool untimedGame;
		public bool nonScoreGame;
		public bool matchEndWhenFirstPlayerFinish;
		[System.Serializable]
		public class RecordingMethods {
			public bool gif;
			public bool everyPlay;
		}
		public RecordingMethods recordMatches;
		public Camera[] gameCameras;
		public bool adsEnabled, aiEnabled, pushNotificationsEnabled;
		public ObscuredString pushwooshApp;
		public ObscuredString pushwooshAuth;
		public FeatureLocking featureBlocking;
		public bool landscape;

		public enum Region{
			DontOverride = 0,
			Region1 = 1,
			Region2 = 2
		}

		public void ReceiveSid(string Sid){
			SDK_Manager.Instance.ReceiveSid (Sid);
		}
		/// <summary>
		/// Flips the stored volume between 1 and 0 and applies it to AudioListener.volume, muting
		/// or restoring all audio; the stored field, not the listener, decides the next state.
		/// </summary>
		public void ToggleAllSound(){
			soundVolume = soundVolume == 0 ? 1 : 0;
			AudioListener.volume = soundVolume;
		}
	}
}
