/*
 * Owns every top-level screen and shows one at a time, together with the bars, background, GUI
 * camera and menu music around it. Awake publishes the component as Instance. RegionChecked then
 * hides the screens, builds the list of screens drawn without bars and opens main. Every change
 * goes through SwitchTo, and OpenMenu with CloseMenu give a single step of back navigation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SolneVo
{
    public class MenuManager : MonoBehaviour
    {
		private static MenuManager instance;
		
		public Menu tiers;
		public Menu lobby;
		public Menu game;
		public Menu placed;
		public Menu main;
		public Menu login;
		public Menu friends;
		public Menu store;
		public Menu rankings;
		public Menu extendedMenu;
		public Menu notifications;
		public Menu singlePlayerEnd;
		public Menu register;
		public Menu gameTutorial;
		public Menu gameSelection;
		
		public GameObject bottomBar;
		public GameObject topBar;
		public GameObject background;
		public GameObject guiCamera;
		
		internal Menu activeMenu;
		private List<Menu> menusWithoutBars;
		private Menu previousMenu;
        
        void Awake()
        {
            instance = this;
        }
		
        public static MenuManager Instance
        {
            get { return instance; }
        }
        
        public void RegionChecked()
        {
			tiers.gameObject.SetActive(false);
			game.gameObject.SetActive(false);
			placed.gameObject.SetActive(false);
			lobby.gameObject.SetActive(false);
			main.gameObject.SetActive(false);
			rankings.gameObject.SetActive(false);
			extendedMenu.gameObject.SetActive(false);
			notifications.gameObject.SetActive(false);
			store.gameObject.SetActive(false);
			singlePlayerEnd.gameObject.SetActive(false);
			login.gameObject.SetActive(false);
			register.gameObject.SetActive(false);

			if(gameTutorial)
			{
				gameTutorial.gameObject.SetActive(false);
			}
			if(gameSelection)
			{
				gameSelection.gameObject.SetActive(false);
			}

			bottomBar.SetActive(false);
			topBar.SetActive(false);
			background.SetActive(true);
			guiCamera.SetActive(true);
			
			// SwitchTo reads this list whenever the user is logged in, so RegionChecked must run
			// before the first such switch.
			menusWithoutBars = new List<Menu>();
			menusWithoutBars.Add(game);
			menusWithoutBars.Add(login);
			menusWithoutBars.Add(register);
			
			// Clearing activeMenu lets the following switch to main go through even if main was
			// already active.
			activeMenu = null;
			SwitchTo(main);
        }

        public void SwitchTo(Menu menu)
        {    
            if(menu != null && menu != activeMenu)
			{	
				// Marks the matching top-bar toggle; for main, the play entry is selected instead
				// of toggled.
				if(menu == notifications)
				{
					TopBarScript.Instance.notifications.isOn = true;
				}
				else if(menu == main)
				{
					TopBarScript.Instance.play.Select();
				}
				else if(menu == friends)
				{
					TopBarScript.Instance.friends.isOn = true;
				}
				else if(menu == store)
				{
					TopBarScript.Instance.shop.isOn = true;
				}
				else if(menu == rankings)
				{
					TopBarScript.Instance.rankings.isOn = true;
				}
				else if(menu == extendedMenu)
				{
					TopBarScript.Instance.extended.isOn = true;
				}
				// Bars appear only for a logged-in user on a screen outside menusWithoutBars. The
				// game, login and register screens always hide them.
				if(SDK_Manager.Instance.isLoggedIn)
				{
					if(menusWithoutBars.Contains(menu))
					{
						bottomBar.SetActive(false);
						topBar.SetActive(false);
					}
					else
					{
						bottomBar.SetActive(true);
						topBar.SetActive(true);
					}
				}
				else
				{
					bottomBar.SetActive(false);
					topBar.SetActive(false);
				}
			
				// The ping label is shown here and is hidden again below only for the game screen.
				if(MultiplayerManager.Instance)
				{
					MultiplayerManager.Instance.pingText.gameObject.SetActive(true);
				}
				// The game screen hides the menu backdrop, GUI camera and login music. Tutorial
				// and selection hide the backdrop and camera but keep the music playing.
				if(menu == game)
				{
					background.SetActive(false);
					guiCamera.SetActive(false);
					
					LoginMenu.Instance.music.gameObject.SetActive(false);
					
					if(MultiplayerManager.Instance)
					{
						MultiplayerManager.Instance.pingText.gameObject.SetActive(false);
					}
				}
				else if(menu == gameTutorial || menu == gameSelection)
				{
					background.SetActive(false);
					guiCamera.SetActive(false);
					
					LoginMenu.Instance.music.gameObject.SetActive(true);
				}
				else
				{
					background.SetActive(true);
					guiCamera.SetActive(true);
					LoginMenu.Instance.music.gameObject.SetActive(true);
				}
				
				if(activeMenu)
				{
					activeMenu.gameObject.SetActive(false);
				}
				
				activeMenu = menu;
				activeMenu.gameObject.SetActive(true);
            }
        }
		
		public void OpenMenu(Menu menu)
		{
			// Only one step is kept, so opening a second menu overwrites the first return target.
			previousMenu = activeMenu;
			
			SwitchTo(menu);
		}
		public void CloseMenu()
		{
			// Without a recorded menu, closing falls back to main. previousMenu is not cleared, so
			// repeated closes return to the same screen.
			if(previousMenu)
			{
				SwitchTo(previousMenu);
			}
			else
			{
				SwitchTo(main);
			}
		}
    }
}
