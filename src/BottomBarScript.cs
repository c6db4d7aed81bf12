/*
 * Keeps the bottom bar's labels in step with player figures cached on SDK_Manager.Instance and
 * shows or hides the two not-enough-points panels. The static Instance stays unset until
 * Initialize runs. ResetPoints copies the cached values into the labels and runs each time the bar
 * is enabled. ResetPointsFromAPI and the GetPoints coroutine only ask SDK_Manager to fetch fresh
 * data and change no label themselves.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

namespace SolneVo{

	public class BottomBarScript : MonoBehaviour {
		public static BottomBarScript Instance;
		public Text matchPoints;
		public Text freePoints;
		public Text rewardPoints;
		public Text cash;
		public Text memberName;
		public Image playerPic;
		public Image playerFlag;
		[SerializeField]
		private Text needMoreMatchPoints;
		[SerializeField]
		private Text needMoreFreePoints;
		public void Initialize(){
			Instance = this;
		}
		void OnEnable(){
			ResetPoints();
		}
		/// <summary>
		/// Loops without end, asking for fresh player information once a second until the coroutine
		/// is stopped.
		/// </summary>
		IEnumerator GetPoints(){
			while (true) {
				yield return new WaitForSeconds (1f);
				SDK_Manager.Instance.GetPlayerInformation (true);
			}
		}
		/// <summary>
		/// Match points and cash are written only for the US region; elsewhere those two labels
		/// keep whatever text they had.
		/// </summary>
		public void ResetPoints(){
			freePoints.text = SDK_Manager.Instance.freePoints.ToString();
			rewardPoints.text = SDK_Manager.Instance.rewardPoints.ToString();
			memberName.text = SDK_Manager.Instance.memberName.ToString();
			if (SDK_Manager.Instance.region == NetworkRegion.US) {
				matchPoints.text = SDK_Manager.Instance.matchPoints.ToString();
				cash.text = "$" + SDK_Manager.Instance.cash;
			}
		}
		public void ResetPointsFromAPI(){
			SDK_Manager.Instance.GetPlayerInformation (true);
		}
		/// <summary>
		/// The loading overlay is hidden first, then the text's parent panel is shown; e.g.
		/// amountNeeded 40 reads "You need more 40 Match Points".
		/// </summary>
		public void NotEnoughMatchPoints(int amountNeeded){
			SDK_Manager.Instance.loading.SetActive (false);
			needMoreMatchPoints.transform.parent.gameObject.SetActive (true);
			needMoreMatchPoints.text = "You need more " + amountNeeded + " Match Points";
		}
		public void CloseNeeMoreMatchPoints(){
			needMoreMatchPoints.transform.parent.gameObject.SetActive (false);
		}
		public void NotEnoughFreePoints(){
			SDK_Manager.Instance.loading.SetActive (false);
			needMoreFreePoints.transform.parent.gameObject.SetActive (true);
			needMoreFreePoints.text = "You're out Free Points";
		}
		public void CloseNeeMoreFreePoints(){
			needMoreFreePoints.transform.parent.gameObject.SetActive (false);
		}
	}
}
