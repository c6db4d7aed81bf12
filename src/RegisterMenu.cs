/*
 * Registration screen for a referred player. OnEnable fills the referrer texts and picture and
 * opens the congratulations box. OnNext then shows the welcome box, and OnEmailSignup shows the
 * email form. OnRegister validates the form and calls RegisterDragon.Execute. The Facebook path
 * first initializes the SDK and logs in if needed, then calls ExecuteFacebook. Both paths clear
 * sessionID and memberID before the request. On success, once the alert's callback runs, they
 * delete the stored referrer key, save the session ID, then call BranchSetIdenity and CheckRegion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using CodeStage.AntiCheat.ObscuredTypes;

namespace SolneVo {
	public class RegisterMenu : Menu {

		public static RegisterMenu Instance;

		public InputField firstNameInput;
        public InputField lastNameInput;
        public InputField emailInput;
        public InputField passwordInput;

        public Text referrerText;
        public GameObject registerBox;
		public GameObject congratulationsBox;
		public GameObject welcomeBox;

		public Text referrerNameText;
		public Image referrerImage;

		public Text welcomeText;

		/// <summary>
		/// These must be set before the menu is enabled. OnEnable reads referrerPublicName.Length,
		/// and both register calls pass referrer.
		/// </summary>
		internal string referrer;
		internal string referrerPublicName, referrerPic;
		internal bool playerRegisterd = false;

		[SerializeField] private Transform topBox;
		/// <summary>
		/// Set in Start to y = 300; Update uses it to lift topBox while the on-screen keyboard is
		/// shown.
		/// </summary>
		private Vector3 topPos = Vector3.zero;

		internal void Initialize() {
			Instance = this;
		}

		void Start() {
			topPos.y = 300;
		}

		protected override void OnEnable() {
			base.OnEnable();
			// Long names are cut to 30 characters; a 40-character name shows its first 30.
			if (referrerPublicName.Length > 30) { referrerPublicName = referrerPublicName.Substring(0, 30); }
			referrerText.text = "Join " + referrerPublicName + ", Challenge Friends, Make New Friends, and Earn Rewards and Prizes when you sign up today!";
			welcomeText.text = "Welcome! You are one step away from awesome Real-Time game play with " + referrerPublicName + "!";
			registerBox.SetActive(false);
			congratulationsBox.SetActive(true);
			welcomeBox.SetActive(false);
			referrerNameText.text = referrerPublicName;
			// The picture loads asynchronously and is assigned only when the callback runs.
			SDK_Manager.Instance.GetPic(referrerPic, (sprite) => {
				referrerImage.sprite = sprite;
				Resources.UnloadUnusedAssets();
			});
		}

		void Update() {
			// Polled every frame, so topBox follows the keyboard as it appears and hides.
			if (TouchScreenKeyboard.visible) {
				topBox.localPosition = topPos;
			} else {
				topBox.localPosition = Vector3.zero;
			}
		}

		public void OnRegister() {
			SDK_Manager gctrl = SDK_Manager.Instance;

			if (!string.IsNullOrEmpty(emailInput.text) && !string.IsNullOrEmpty(passwordInput.text) && !string.IsNullOrEmpty(firstNameInput.text) && !string.IsNullOrEmpty(lastNameInput.text)) {
				emailInput.text = emailInput.text.Trim();
				passwordInput.text = passwordInput.text.Trim();
				firstNameInput.text = firstNameInput.text.Trim();
				lastNameInput.text = lastNameInput.text.Trim();

				// Spaces inside the email or password are rejected after trimming; spaces inside
				// names are allowed.
				if (emailInput.text.Contains(" ") || passwordInput.text.Contains(" ")) {
					Alerts.GenericMessage("Please enter valid input, email and password should not contain spaces");
					return;
				}

				// Clears the old session first. The value saved on success is whatever sessionID
				// holds once the request completes.
				gctrl.sessionID = string.Empty;
				gctrl.memberID = 0;
				gctrl.loading.SetActive(true);

				SDK_Manager.Instance.GetComponent<RegisterDragon>().Execute(referrer, emailInput.text, passwordInput.text, firstNameInput.text, lastNameInput.text, (success, error) => {

					// Hidden before branching, so both success and error remove the overlay.
					gctrl.loading.SetActive(false);

					if (!string.IsNullOrEmpty(error)) {
						Alerts.GenericMessage(error);
						return;
					} else {
						registerBox.SetActive(false);
						playerRegisterd = true;
						// The follow-up steps run only in the alert's callback.
						Alerts.GenericMessage("Thank you for registering\nNow you can play any of SolneVo games as a member!",()=> {

							if (ObscuredPrefs.HasKey("referrer")) {
								ObscuredPrefs.DeleteKey("referrer");
							}

							ObscuredPrefs.SetString("SessionID",SDK_Manager.Instance.sessionID);
							SDK_Manager.Instance.BranchSetIdenity();
							SDK_Manager.Instance.CheckRegion();
						});
					}
				});
			} else { Alerts.GenericMessage("Please fill in all the fields"); return; }
		}

		public void OnFacebookRegister() {
			// Routes: already logged in registers at once; initialized but logged out logs in
			// first; otherwise init runs first, then the same choice.
			if (Facebook.Unity.FB.IsInitialized) {
				if (Facebook.Unity.FB.IsLoggedIn) {
					RegisterToSolneVoFB(AccessToken.CurrentAccessToken);
				} else {
					LoginFacebook();
				}
			} else {
				FB.Init(()=> {
					if (!Facebook.Unity.FB.IsLoggedIn) {
						LoginFacebook();
					} else {
						RegisterToSolneVoFB(AccessToken.CurrentAccessToken);
					}
				});
			}
		}

		void LoginFacebook() {
			List<string> permissions = new List<string>();
			permissions.Add("public_profile");
			permissions.Add("email");
			permissions.Add("user_friends");
			permissions.Add("user_birthday");

			// Checked in order: error, cancel, non-empty raw result (which registers), then empty
			// response. Only failures set an error to show.
			Facebook.Unity.FB.LogInWithReadPermissions(permissions, (result) => {
				string error = string.Empty;

				if (result != null) {

					if (!string.IsNullOrEmpty(result.Error)) {
						error = result.Error;
					} else if (result.Cancelled) {
						error = "Connection to Facbook cancelled";
					} else if (!string.IsNullOrEmpty(result.RawResult)) {
						RegisterToSolneVoFB(result.AccessToken);
					} else {
						error = "Response from Facebook is empty";
					}
				} else {
					error = "Failed to connect to Facebook";
				}

				if (!string.IsNullOrEmpty(error)) {
					Alerts.GenericMessage(error);
				}
			});
		}

		private void RegisterToSolneVoFB(AccessToken token) {

			SDK_Manager.Instance.sessionID = string.Empty;
			SDK_Manager.Instance.memberID = 0;
			SDK_Manager.Instance.loading.SetActive(true);
			// Only the error string decides the outcome; success and registeredBefore are not
			// read.
			SDK_Manager.Instance.GetComponent<RegisterDragon>().ExecuteFacebook(referrer, token.TokenString, (success, registeredBefore, error) => {
				SDK_Manager.Instance.loading.SetActive(false);
				if (!string.IsNullOrEmpty(error)) {
					Alerts.GenericMessage(error);
					return;
				} else {
					registerBox.SetActive(false);
					playerRegisterd = true;
					Alerts.GenericMessage("Thank you for registering\nNow you can play any of SolneVo games as a member!",()=>
					{
						if (ObscuredPrefs.HasKey("referrer")) {
							ObscuredPrefs.DeleteKey("referrer");
						}

						ObscuredPrefs.SetString("SessionID",SDK_Manager.Instance.sessionID);
						SDK_Manager.Instance.BranchSetIdenity();
						SDK_Manager.Instance.CheckRegion();
					});
				}
			});
		}

		void OnDisable() {
			if (gameObject.activeSelf) { StopCoroutine("CheckKeyboard"); }
		}

		public void OnBack() {
			// Returns to the main menu through the shared menu manager.
			menuManager.SwitchTo(menuManager.main);
		}

		public void OnBackToWelcome() {
			registerBox.SetActive(false);
			welcomeBox.SetActive(true);
		}

		public void OnTwitterRegister() {
			StartCoroutine(GetTwitterAccessToken());
		}

		IEnumerator GetTwitterAccessToken() {
			WWW req = Twitter.API.WWWRequestToken("YOUR_TWITTER_CONSUMER_KEY");
			yield return req;
			Debug.Log(string.IsNullOrEmpty(req.error) ? "Twitter request token received" : req.error);
		}

		public void OnNext() {
			// Moves from the congratulations box to the welcome box.
			welcomeBox.SetActive(true);
			congratulationsBox.SetActive(false);
		}

		public void OnEmailSignup() {
			registerBox.SetActive(true); 
			welcomeBox.SetActive(false);
		}

		public void OnLogin() {
			menuManager.SwitchTo(menuManager.login);
		}
	}
}
