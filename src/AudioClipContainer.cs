/*
 * Component that pairs an AudioClip with a float time value.
 */
using UnityEngine;

namespace SolneVo{
	public class AudioClipContainer : MonoBehaviour {

		public AudioClip clip;
		public float time;
	}
}
