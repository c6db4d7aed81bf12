/*
 * Records matches as GIFs. Initialize sets the singleton and, when GIF recording is enabled in
 * settings, builds the camera list. Record starts capture and StopRecording ends it, marking the
 * recording ready to save unless the player surrendered. SaveGifFile shows a notification, waits a
 * frame and encodes the file. After encoding finishes it waits half a second, unloads unused
 * assets and hides the loading overlay.
 */
using UnityEngine;

namespace SolneVo {
	public class RecordingManager : MonoBehaviour {

		public static RecordingManager Instance;
		public GifMakerParameters gifParameters;

		private MatchRecordingState recordingState;
		internal MatchRecordingState RecordingState => recordingState;

		public enum MatchRecordingState {
			Started,NotRecording,ReadyToSaveGif
		}

		[System.Serializable]
		public class GifMakerParameters {
			public Camera[] targetCameras;
			public float framesPerSecond;
			public int gifWidth;
			public int gifHeight;
			public float quality;
		}

		public void Initialize() {
			Instance = this;
			SetupRecording();
		}

		private void SetupRecording() {
			if (SDK_Manager.Instance.settings.recordMatches.gif) {
				// The GUI camera goes at index 0 and the game cameras follow. For example, two
				// game cameras give three entries: the GUI camera, then cameras 1 and 2. With GIF
				// recording off, the serialized array is left as it is.
				gifParameters.targetCameras = new Camera[1+SDK_Manager.Instance.settings.gameCameras.Length];
				gifParameters.targetCameras[0] = MenuManager.Instance.guiCamera.GetComponent<Camera>();
				for (int i = 1; i < gifParameters.targetCameras.Length; i++) {
					gifParameters.targetCameras[i] = SDK_Manager.Instance.settings.gameCameras[i-1];
				}
			}
		}

		private void OnSaveComplete() {
			StartCoroutine(UnloadUnusedAssetsCoroutines());
		}

		/// <summary>
		/// Waits 0.5 seconds before unloading and hiding the overlay.
		/// </summary>
		System.Collections.IEnumerator UnloadUnusedAssetsCoroutines() {
			yield return new WaitForSeconds(0.5f);
			Resources.UnloadUnusedAssets();
			SDK_Manager.Instance.loading.SetActive(false);
		}

		private void OnEndFrameCapture() {
		}

		private void OnStartFrameCapture() {
		}

		public void SaveGif() {
			// The output path is persistentDataPath/productName.gif, so each save replaces the
			// previous file. The frame delay is 1/framesPerSecond; at 10 fps that gives 0.1
			// seconds per frame.
			GifMaker.GifEncodeOptions encodeOptions = new GifMaker.GifEncodeOptions(Application.persistentDataPath + "/" + Application.productName + ".gif", 0, gifParameters.quality, 1f / gifParameters.framesPerSecond, OnSaveComplete);
			GifMaker.SaveGif(encodeOptions);
		}

		/// <summary>
		/// Runs from the notification callback and yields one frame before encoding.
		/// </summary>
		System.Collections.IEnumerator WaitToSaveGif() {
			yield return null;
			SaveGif();
		}

		public void Record() {
			recordingState = MatchRecordingState.Started;
			if (SDK_Manager.Instance.settings.recordMatches.everyPlay) {
			}

			if (SDK_Manager.Instance.settings.recordMatches.gif) {
				// Capture covers the full screen size reported by AspectUtility. Frames are taken
				// at the same interval used later for playback.
				GifMaker.StartRecord(new GifMaker.GifRecordOptions(gifParameters.targetCameras,1f / gifParameters.framesPerSecond/*Time*/,new Rect(0, 0, AspectUtility.screenWidth, AspectUtility.screenHeight),gifParameters.gifWidth,gifParameters.gifHeight,OnStartFrameCapture,OnEndFrameCapture));
			}
		}

		public void StopRecording() {
			// Only acts on a running recording, so repeated calls do nothing.
			if (recordingState == MatchRecordingState.Started) {
				recordingState = MatchRecordingState.NotRecording;
				if (SDK_Manager.Instance.settings.recordMatches.everyPlay) {
				}

				if (SDK_Manager.Instance.settings.recordMatches.gif) {
					GifMaker.StopRecord();
					// After a surrender the state stays NotRecording, so SaveGifFile will not
					// save.
					if (!MultiplayerManager.PlayerSurrendered)
						recordingState = MatchRecordingState.ReadyToSaveGif;
				}
			}
		}

		public void SaveGifFile() {
			// The state is not changed here, so each call while ReadyToSaveGif starts another
			// save.
			if (recordingState == MatchRecordingState.ReadyToSaveGif) {
				PushNotificationManager.Instance.InGameNotification("Please wait while the game saves your match video recording",()=> { StartCoroutine(WaitToSaveGif()); });
			}
		}
	}
}
