/*
 * These tests drive the SolneVo client through a Harness to check the extended menu's themes and
 * sharing, ad rewards, device registration and pushes, match GIFs, sound, menu navigation, the
 * back key and the loading spinner. Each test makes its own Harness in a using block, logs in one
 * or more players, then presses buttons or keys by name with Do. Results are checked in three
 * places: the visible UI, the harness logs, and the in-memory server state in h.Web.State.
 * Conditions that depend on a web answer or a frame update are waited for with Expect or Until
 * rather than asserted at once.
 */
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using SolneVo;
using SolneVo.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SolneVo.Tests
{
    public class ExtrasTests
    {
        static ExtendedMenu Extended
        {
            // The menu is looked up again on every read rather than cached, so after the second
            // h.Start in the theme test this reads the newly started scene's menu.
            get { return (ExtendedMenu)Harness.Menu("extendedMenu"); }
        }

        static string Gif
        {
            // The GIF test checks for this file and deletes it between its two matches.
            get { return Application.persistentDataPath + "/SolneVo.gif"; }
        }

        // The scene's four theme backgrounds, told apart
        static void Themes(SolneVoSettings settings)
        {
            // The settings argument is ignored. Each sprite gets its own 1x1 texture, so
            // Assert.Same can tell the four apart by reference alone.
            Extended.backgrounds = Enumerable.Range(0, 4).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        }

        // A practice smart match from the main menu; the game ends it after its time, or at once on a quit
        static void PlaySmartMatch(Harness h, bool quit = false)
        {
            h.Do("press SolneVo OnSmartChallenge 0");
            // The game's timer label reading "Time: ..." is taken as the sign that the match is
            // running.
            h.Expect(() => ((DemoGame)MenuManager.Instance.game).timeLeft.text.StartsWith("Time: "));
            h.Do("press game Tap");
            if (quit)
            {
                // Escape opens the pause message, and QuitMatch ends the match early. The
                // ad-button test relies on this to check that a quit gives no ad reward.
                h.Do("key Escape");
                h.Expect(() => Alerts.Instance.pauseMessage.IsActive());
                h.Do("press Alerts QuitMatch");
            }
            // Both paths, timed out or quit, are expected to end on the placed (result) menu.
            h.Expect(() => PlacedMenu.Instance.isActiveAndEnabled);
            h.Wait(0.3f);
        }

        [Fact]
        public void ChosenThemeShowsOnBackgroundAndLoadingAndIsKeptForTheNextStart()
        {
            using (Harness h = new Harness())
            {
                // Themes runs before the scene starts, so the extended menu already has the four
                // sprites when the player picks one.
                h.Start(Themes);
                h.LogIn("player1", "pass1");
                h.Do("press main SwitchTo extendedMenu");
                Assert.StartsWith("menus: extendedMenu |", h.Player.Screen());
                h.Do("press extendedMenu Open themes");
                // Opening themes swaps the panels: themes is shown and main is hidden, and Close
                // at the end swaps them back.
                Assert.True(Extended.themes.activeSelf && !Extended.main.activeSelf);
                h.Do("press extendedMenu ChooseTheme 2");
                Assert.Same(Extended.backgrounds[2], Extended.background.sprite);
                Assert.Same(Extended.backgrounds[2], Extended.loading.sprite);
                // The choice is stored in ObscuredPrefs under "Theme" with a default of 0. Reading
                // 2 back proves the pick was saved and is not just the default.
                Assert.Equal(2, ObscuredPrefs.GetInt("Theme", 0));
                h.Do("press extendedMenu Close");
                Assert.True(Extended.main.activeSelf && !Extended.themes.activeSelf);

                // This is a restart within the same harness, so the stored pref survives. No LogIn
                // follows, and the test waits for the restored session to log in before it checks
                // that sprite 2 is applied on both background and loading.
                h.Start(Themes);
                h.Expect(() => SDK_Manager.Instance.isLoggedIn);
                Assert.Same(Extended.backgrounds[2], Extended.background.sprite);
                Assert.Same(Extended.backgrounds[2], Extended.loading.sprite);
            }
        }

        [Fact]
        public void SharingByEmailSmsTwitterAndFacebookCarriesThePlayersInviteLink()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                h.Do("press main SwitchTo extendedMenu");
                h.Do("press extendedMenu Email");
                h.Do("press extendedMenu SMS");
                h.Do("press extendedMenu Twitter");
                h.Do("press extendedMenu Facebook");
                // This is player1's invite link. The "/" inside the path is already escaped as
                // %2F.
                string link = "https://solnevo.app.link/invite%2F1?feature=invite&channel=share&referrer=1";
                string invite = "Player One is inviting you to play SolneVo. Download it now via this link " + link;
                // The whole invite text is escaped again, so the link's %2F turns into %252F in
                // the mailto body. For example, Uri.EscapeDataString("invite%2F1") gives
                // "invite%252F1".
                Assert.Contains(h.Logs, l => l == "Application.OpenURL: mailto:?subject=Invitation to Play SolneVo&body=" + Uri.EscapeDataString(invite));
                Assert.Contains(h.Logs, l => l == "Application.OpenURL: sms:?body=" + Uri.EscapeDataString(invite));
                // Twitter gets its own shorter text. The "&lang=en" parameter sits outside the
                // escaped text.
                Assert.Contains(h.Logs, l => l == "Application.OpenURL: http://twitter.com/intent/tweet?text=" + Uri.EscapeDataString("Try this cool game SolneVo " + link) + "&lang=en");
                // Facebook sharing leaves no OpenURL log, so it is checked through the SDK state
                // instead.
                Assert.True(FB.IsInitialized && FB.IsLoggedIn);
                // None of the four shares should raise a generic message popup.
                Assert.Null(Harness.Message);
            }
        }

        [Fact]
        public void ShareTheLoveIsShownToEspLeadersOnly()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // Player1 sees every share-the-love object. After logging out and back in as
                // player3, the test waits for all of them to be hidden.
                h.Expect(() => Extended.shareLeadersOnly.All(go => go.activeSelf));

                h.Do("press main SwitchTo extendedMenu");
                h.Do("press extendedMenu Logout");
                h.LogIn("player3", "pass3");
                h.Expect(() => Extended.shareLeadersOnly.All(go => !go.activeSelf));
            }
        }

        [Fact]
        public void WatchingAnAdWhenOutOfFreePointsGivesAFreePoint()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player4", "pass4");
                h.Do("press SolneVo OnSmartChallenge 0");
                // Player4 has no free points, so starting a smart match shows the out-of-points
                // message instead of a game.
                h.Expect(() => h.Player.Screen().Contains("You're out Free Points"));

                h.Do("press Alerts ShowAd");
                // The reward popup and the bottom bar's count of 1 both come only after the ad's
                // server answer, hence Expect rather than Assert.
                h.Expect(() => Alerts.Instance.adReward.activeSelf && BottomBarScript.Instance.freePoints.text == "1");
                Assert.DoesNotContain("You're out Free Points", h.Player.Screen());
                // The server record for member 4 must agree with the UI.
                Assert.Equal(1, h.Web.State.FindMember(4).FreePlayPoints);
            }
        }

        [Fact]
        public void AdButtonAfterAPracticeMatchGivesAFreePointButNotAfterAQuitOrWithAdsOff()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                PlaySmartMatch(h);
                // The screen dump is the failure message, so a missing button shows what was on
                // screen instead.
                Assert.True(PlacedMenu.Instance.adButton.activeSelf, h.Player.Screen());
                h.Do("press placed ShowAd");
                // The button hides at once on press, so a second ad cannot be claimed for the same
                // match.
                Assert.False(PlacedMenu.Instance.adButton.activeSelf);
                h.Expect(() => Alerts.Instance.adReward.activeSelf);
                // The sum spells out the expected count: 10 points at start, minus 1 for the
                // match, plus 1 from the ad, which gives 10.
                Assert.Equal(10 - 1 + 1, h.Web.State.FindMember(1).FreePlayPoints);

                h.Do("press placed OnNext");
                // A quit match, even with ads on, must not offer the ad button.
                PlaySmartMatch(h, quit: true);
                Assert.False(PlacedMenu.Instance.adButton.activeSelf);

                // Ads are switched off directly on the live settings object, so only the next
                // match sees the change.
                SDK_Manager.Instance.settings.adsEnabled = false;
                h.Do("press placed OnNext");
                PlaySmartMatch(h);
                Assert.False(PlacedMenu.Instance.adButton.activeSelf);
            }
        }

        [Fact]
        public void DeviceIsActiveWhileLoggedInAndInactiveAfterLogout()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // Logging in registers player1's device as active on the server.
                h.Expect(() => h.Web.State.Devices.Any(d => d.Mid == 1 && d.Active));

                h.Do("press main SwitchTo extendedMenu");
                h.Do("press extendedMenu Logout");
                // Single expects exactly one device record for member 1, so logout must flip that
                // record to inactive rather than add a new one. On failure, the joined logs are
                // shown.
                Assert.True(h.Until(() => !h.Web.State.Devices.Single(d => d.Mid == 1).Active), string.Join("\n", h.Logs));
            }
        }

        [Fact]
        public void OfflineChallengeRequestIsPushedToAnActiveDeviceOnly()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // A second player is logged in so that player2 has an active device to receive a
                // push.
                h.LogInOther("player2", "pass2");
                Assert.True(h.Until(() => h.Web.State.Devices.Any(d => d.Mid == 2 && d.Active)));
                h.Do("press main SwitchTo friends");

                // player3 has never logged in on a device
                h.Do("press friends ChallengeOfflineFriend 3 \"Player Three\"");
                h.Do("press Alerts SelectOfflinePrize 0");
                // The lookup of player3's devices must finish before the test can claim that no
                // push was sent.
                h.Expect(() => h.Logs.Any(l => l.StartsWith("get-pushwoosh-hwids result")));
                // With no device for player3, no "push: " log line may appear.
                Assert.DoesNotContain(h.Logs, l => l.StartsWith("push: "));

                h.Do("press friends ChallengeOfflineFriend 2 \"Player Two\"");
                h.Do("press Alerts SelectOfflinePrize 0");
                // This time the push is stored on the server, with player2's one device as its
                // only target.
                h.Expect(() => h.Web.State.Pushes.Any());
                Assert.Equal("Player One sent you a challenge request", h.Web.State.Pushes.Single().Content);
                Assert.Equal(new[] { h.Web.State.Devices.Single(d => d.Mid == 2).Hwid }, h.Web.State.Pushes.Single().Devices);
            }
        }

        [Fact]
        public void MatchIsSavedAsAGifAfterANoticeButNotAfterASurrender()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                PlaySmartMatch(h);
                Text notice = PushNotificationManager.Instance.notification;
                // The notice is shown as soon as the match ends, before the file exists.
                Assert.True(notice.IsActive() && notice.text == "Please wait while the game saves your match video recording");
                h.Expect(() => File.Exists(Gif));
                // Any GIF file begins with the six ASCII bytes "GIF89a" (or "GIF87a"). Reading
                // them confirms a real GIF was written, not just some file.
                Assert.Equal("GIF89a", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Gif), 0, 6));
                // The notice hides again once saving is done.
                Assert.True(h.Until(() => !notice.IsActive()));

                // The file from the first match is removed so the surrender half can show that no
                // new file appears.
                File.Delete(Gif);
                h.Do("press placed OnNext");
                h.Do("press SolneVo OnSmartChallenge 0");
                h.Expect(() => MenuManager.Instance.game.isActiveAndEnabled);
                // Surrender is called directly on CD_Manager instead of through a button.
                CD_Manager.Surrender();
                h.Expect(() => PlacedMenu.Instance.isActiveAndEnabled);
                // A one-second wait gives a GIF the time it would need to appear, so its absence
                // is meaningful.
                h.Wait(1);
                Assert.False(File.Exists(Gif) || notice.IsActive());
            }
        }

        [Fact]
        public void SoundToggleAndTheMenusMusic()
        {
            using (Harness h = new Harness())
            {
                h.Start(settings =>
                {
                    // The login menu's music object gets a low-pass filter, and only the friends
                    // menu asks for it to be on.
                    Harness.Menu("login").music.gameObject.AddComponent<AudioLowPassFilter>();
                    Harness.Menu("friends").lowPassFilter = true;
                });
                h.LogIn("player1", "pass1");
                h.Do("press SolneVo ToggleAllSound");
                // ToggleAllSound flips AudioListener.volume between 0 and 1.
                Assert.Equal(0f, AudioListener.volume);
                h.Do("press SolneVo ToggleAllSound");
                Assert.Equal(1f, AudioListener.volume);

                // All menus share this one music source from the login menu. Switching menus
                // changes its clip and filter rather than starting another source.
                AudioSource music = LoginMenu.Instance.music;
                h.Do("press main SwitchTo friends");
                // Friends sets its own clip and turns the filter on. Going back to main turns the
                // filter off again.
                Assert.True(music.clip == Harness.Menu("friends").clip.clip && music.isPlaying && music.GetComponent<AudioLowPassFilter>().enabled);
                h.Do("press friends SwitchTo main");
                Assert.True(music.clip == Harness.Menu("main").clip.clip && !music.GetComponent<AudioLowPassFilter>().enabled);

                h.Do("press SolneVo StartSinglePlayerMatch");
                h.Expect(() => MenuManager.Instance.game.isActiveAndEnabled);
                // The music object is switched off while the single-player game runs, and back on
                // when the end menu shows.
                Assert.False(music.gameObject.activeSelf);
                h.Expect(() => Harness.Menu("singlePlayerEnd").isActiveAndEnabled);
                Assert.True(music.gameObject.activeSelf);
            }
        }

        [Fact]
        public void MenusSwitchOpenAndCloseWithTheTopBarAndBarsOnlyWhenLoggedInOutsideTheGame()
        {
            using (Harness h = new Harness())
            {
                h.Start();
                MenuManager menus = MenuManager.Instance;
                Assert.True(h.Until(() => Harness.Menu("login").isActiveAndEnabled));
                // Before login, neither bar is shown.
                Assert.False(menus.topBar.activeSelf || menus.bottomBar.activeSelf);
                h.LogIn("player1", "pass1");
                Assert.True(menus.topBar.activeSelf && menus.bottomBar.activeSelf);

                h.Do("press main SwitchTo friends");
                Assert.True(TopBarScript.Instance.friends.isOn);
                Assert.StartsWith("menus: friends |", h.Player.Screen());
                // CloseMenu returns to the menu that was open before. From friends it goes back to
                // main, and after OpenMenu rankings from friends it returns to friends. The top
                // bar's toggles follow the current menu.
                h.Do("press MenuManager CloseMenu");
                Assert.StartsWith("menus: main |", h.Player.Screen());
                h.Do("press main SwitchTo friends");
                h.Do("press MenuManager OpenMenu rankings");
                Assert.True(TopBarScript.Instance.rankings.isOn);
                Assert.StartsWith("menus: rankings |", h.Player.Screen());
                h.Do("press MenuManager CloseMenu");
                Assert.StartsWith("menus: friends |", h.Player.Screen());

                h.Do("press SolneVo StartSinglePlayerMatch");
                h.Expect(() => menus.game.isActiveAndEnabled);
                // Starting a game hides both bars again.
                Assert.False(menus.topBar.activeSelf || menus.bottomBar.activeSelf);
            }
        }

        [Fact]
        public void BackKeyOnThePlacedMenuClosesAPopupFirstThenGoesToMain()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                PlaySmartMatch(h);
                // A generic message is put over the result screen directly, without a button
                // press.
                Alerts.GenericMessage("A message over the result");
                h.Do("key Escape");
                // The first Escape only closes the popup, and the placed menu stays.
                h.Expect(() => Harness.Message == null);
                Assert.True(PlacedMenu.Instance.isActiveAndEnabled);

                h.Do("key Escape");
                // With no popup left, Escape leaves the placed menu for main.
                h.Expect(() => Harness.Menu("main").isActiveAndEnabled && !PlacedMenu.Instance.isActiveAndEnabled);
            }
        }

        [Fact]
        public void LoadingSpinnerRotatesAndPulsesItsColourWhileShownAndStartsOverWhenShownAgain()
        {
            using (Harness h = new Harness())
            {
                AnimatedSprite spinner = null;
                // The spinner is set up in the Start callback so the colour pulse is on before it
                // is ever shown.
                h.Start(settings =>
                {
                    spinner = SDK_Manager.Instance.loading.GetComponent<AnimatedSprite>();
                    spinner.animateColor = true;
                    spinner.colorAnimateTo = Color.red;
                    spinner.colorAnimationDuration = 1;
                });
                Assert.True(h.Until(() => Harness.Menu("login").isActiveAndEnabled));
                spinner.gameObject.SetActive(true);
                // The rotation at the moment of showing is the reference that the reset at the end
                // is compared against.
                Quaternion shown = spinner.transform.localRotation;
                h.Wait(0.2f);
                Assert.NotEqual(shown, spinner.transform.localRotation);
                // The colour goes from white to red within 2 s, back to white within 2 s, then
                // leaves white again within 1 s. This shows that the pulse keeps looping rather
                // than stopping after one cycle.
                Assert.True(h.Until(() => spinner.image.color == Color.red, 2));
                Assert.True(h.Until(() => spinner.image.color == Color.white, 2));
                Assert.True(h.Until(() => spinner.image.color != Color.white, 1));

                spinner.gameObject.SetActive(false);
                // Hiding and showing again must restart both animations: the rotation returns to
                // the first shown value and the colour to white.
                spinner.gameObject.SetActive(true);
                Assert.Equal(shown, spinner.transform.localRotation);
                Assert.Equal(Color.white, spinner.image.color);
            }
        }
    }
}
