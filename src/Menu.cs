/*
 * A base screen that, when enabled, makes the shared music source play its clip container's clip
 * and turns the source's low-pass filter on or off to match lowPassFilter.
 */
using UnityEngine;

namespace SolneVo
{
	public class Menu : MonoBehaviour
	{		
		public MenuManager  menuManager;
		public AudioSource  music;
		public AudioClipContainer clip;
		public bool lowPassFilter;
		protected AudioLowPassFilter lowPass;
		
	    protected virtual void OnEnable()
		{
			if(music != null)
			{
				if(clip != null)
				{
					if(music.clip != clip.clip)
					{
						music.clip = clip.clip;
						music.Play();
						// The time is set after Play so a resumed clip starts where the container
						// last saved it.
						music.time = clip.time;
					}
				}
				
				if(lowPass == null)
				{
					lowPass = music.gameObject.GetComponent<AudioLowPassFilter>();
				}
				
				if(lowPass != null)
				{
					lowPass.enabled = lowPassFilter;
				}
			}
		}
		
		public virtual void OnReturn(Menu menu)
		{	
			if(clip != null)
			{
				clip.time = music.time;
			}
			gameObject.SetActive( true );
		}
		
		public virtual void OnBackButtonPressed(bool paused)
		{
		}
		
		public void SwitchTo(Menu menu) 
		{
			if(menuManager != null) 
			{
				if(clip != null)
				{
					// Saves the playback position before leaving, so a menu using the same
					// container resumes from there.
					clip.time = music.time;
				}
				menuManager.SwitchTo(menu);
			}
		}
	}
}
