/*
 * Tests what happens at start and around the account: saved sessions, version checks, resending a
 * failed score post, referral registration by email, Facebook and Twitter, sessions handed in by a
 * host app, the region-dependent bars, and logout. Several tests call h.Start() again on the same
 * Harness to act as the next launch; ObscuredPrefs and the server state carry over between the two
 * starts. StartReferred makes an HTTP visit to the referral path before starting, so the start
 * opens the register menu for that referrer. DeadServer yields a local URL on a port no longer
 * being listened on.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using CodeStage.AntiCheat.ObscuredTypes;
using SolneVo;
using SolneVoServer;
using Xunit;

namespace SolneVo.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The exact message that both the email and the Facebook registrations are expected to
        /// show.
        /// </summary>
        const string Thanks = "Thank you for registering\nNow you can play any of SolneVo games as a member!";

        /// <summary>
        /// Checks only the menu object's own activeSelf, not whether its parents are active.
        /// </summary>
        static bool On(string menu)
        {
            return Harness.Menu(menu).gameObject.activeSelf;
        }

        // A visit of member mid's referral link from this machine, then the start
        static void StartReferred(Harness h, int mid)
        {
            using (HttpClient client = new HttpClient())
            {
                // Blocks on the request, and EnsureSuccessStatusCode throws on a non-success
                // status, failing the test before the app starts.
                client.GetAsync(h.Web.Url + "ref/" + mid).Result.EnsureSuccessStatusCode();
            }
            h.Start();
            h.Expect(() => On("register"));
        }

        static string DeadServer()
        {
            // Port 0 has the OS choose a free port. After Stop nothing listens there, so requests
            // to the returned URL are expected to fail to connect.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port;
        }

        [Fact]
        public void SavedSessionLogsInAtTheNextStartWithoutTheLoginMenu()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // The session id is kept so the restart can be shown to reuse it.
                string sid = SDK_Manager.Instance.sessionID;

                h.Start();
                h.Expect(() => SDK_Manager.Instance.isLoggedIn && On("main"));
                Assert.Equal(sid, SDK_Manager.Instance.sessionID);
                Assert.Equal("Player One", BottomBarScript.Instance.memberName.text);
                // Exactly one "Login: " log line across both starts shows the second start
                // restored the saved session without logging in again.
                Assert.Single(h.Logs, line => line.StartsWith("Login: "));
            }
        }

        [Fact]
        public void VersionCheckAnnouncesANewVersionAndSendsAnUnsupportedOneToTheStore()
        {
            using (Harness h = new Harness())
            {
                // A newer version only announces itself: the login menu still opens and no store
                // URL is opened.
                h.Web.State.MostRecentVersion = "1.1";
                h.Start();
                h.Expect(() => Harness.Message == "A new version of SolneVo is available" && On("login"));
                h.Do("press Alerts CloseGenericMessage");
                Assert.DoesNotContain(h.Logs, line => line.StartsWith("Application.OpenURL"));

                // Raising the minimum to 1.0.1 is enough to reject the running version, and
                // closing the message opens the store URL.
                h.Web.State.EarliestAllowedVersion = "1.0.1";
                h.Start();
                h.Expect(() => Harness.Message == "This version of SolneVo is no longer supported, please update the game");
                h.Do("press Alerts CloseGenericMessage");
                Assert.Contains("Application.OpenURL: market://details?id=com.solnevo.game", h.Logs);
            }
        }

        [Fact]
        public void ScorePostThatFailedToConnectIsSentAgainAtTheNextStart()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                Member player = h.Web.State.FindMember(1);
                string server = SDK_Manager.Instance.settings.serverName;
                // The post of 7 game points goes to the dead server, and its callback flags the
                // "Connection error". The real server name is restored afterwards so the next
                // start can reach it, and the member's 500 points are unchanged.
                SDK_Manager.Instance.settings.serverName = DeadServer();
                bool failed = false;
                SDK_Manager.Instance.GetComponent<SaveGamePoints>().Execute(post => failed = post.error == "Connection error", GamePointType.GamePoints, 7);
                Assert.True(h.Until(() => failed));
                SDK_Manager.Instance.settings.serverName = server;
                Assert.Equal(500, player.GamePoints);

                // At the next start the missed call is sent again (500 + 7 = 507) and the
                // MissedApiCalls key is removed.
                h.Start();
                h.Expect(() => player.GamePoints == 507 && SDK_Manager.Instance.isLoggedIn);
                Assert.False(ObscuredPrefs.HasKey("MissedApiCalls"));
            }
        }

        [Fact]
        public void ReferralOpensTheRegisterMenuAndRegisteringByEmailBefriendsTheReferrerAndLogsIn()
        {
            using (Harness h = new Harness())
            {
                StartReferred(h, 1);
                Assert.Equal("Player One", RegisterMenu.Instance.referrerNameText.text);
                Assert.StartsWith("Join Player One,", RegisterMenu.Instance.referrerText.text);
                h.Do("press register OnNext");
                h.Do("press register OnEmailSignup");
                h.Do("type firstNameInput New");
                h.Do("type lastNameInput Player");
                h.Do("type emailInput new@example.com");
                h.Do("type passwordInput secret");
                h.Do("press register OnRegister");
                h.Expect(() => Harness.Message == Thanks);

                // Single also asserts exactly one member now has that email.
                Member member = h.Web.State.Members.Single(m => m.Email == "new@example.com");
                Assert.Equal("New Player", member.Name);
                Assert.True(h.Web.State.AreFriends(1, member.Mid));
                h.Do("press Alerts CloseGenericMessage");
                h.Expect(() => SDK_Manager.Instance.isLoggedIn && On("main"));
                Assert.Equal(member.Mid, SDK_Manager.Instance.memberID);
                // The session id saved in ObscuredPrefs must match the server's only session for
                // the new member.
                Assert.Equal(h.Web.State.Sessions.Single(s => s.Mid == member.Mid).Sid, ObscuredPrefs.GetString("SessionID"));
            }
        }

        [Fact]
        public void RegisterRefusesMissingFieldsSpacesAndATakenEmail()
        {
            using (Harness h = new Harness())
            {
                StartReferred(h, 1);
                int members = h.Web.State.Members.Count;
                h.Do("type firstNameInput New");
                h.Do("type lastNameInput Player");
                h.Do("type passwordInput secret");
                h.Do("press register OnRegister");
                Assert.Equal("Please fill in all the fields", Harness.Message);

                string spaces = "Please enter valid input, email and password should not contain spaces";
                // The quotes let the typed value keep its inner space, which must be refused for
                // the email and, next, for the password.
                h.Do("type emailInput \"new @example.com\"");
                h.Do("press register OnRegister");
                Assert.Equal(spaces, Harness.Message);
                h.Do("type emailInput new@example.com");
                h.Do("type passwordInput \"sec ret\"");
                h.Do("press register OnRegister");
                Assert.Equal(spaces, Harness.Message);

                // This email belongs to an existing member, so registration is refused and the
                // member count stays the same.
                h.Do("type emailInput player2@example.com");
                h.Do("type passwordInput secret");
                h.Do("press register OnRegister");
                h.Expect(() => Harness.Message == "This email is already registered");
                Assert.Equal(members, h.Web.State.Members.Count);
                Assert.True(On("register") && !SDK_Manager.Instance.isLoggedIn);
            }
        }

        [Fact]
        public void RegisterByFacebookBefriendsTheReferrerAndLogsInAndTwitterGetsARequestToken()
        {
            using (Harness h = new Harness())
            {
                StartReferred(h, 1);
                h.Do("press register OnTwitterRegister");
                // Twitter is only checked up to receiving its request token.
                Assert.True(h.Until(() => h.Logs.Contains("Twitter request token received")));

                h.Do("press register OnFacebookRegister");
                h.Expect(() => Harness.Message == Thanks);
                Member member = h.Web.State.Members.Single(m => m.FacebookUser != null);
                Assert.True(h.Web.State.AreFriends(1, member.Mid));
                h.Do("press Alerts CloseGenericMessage");
                h.Expect(() => SDK_Manager.Instance.isLoggedIn && On("main"));
                Assert.Equal(member.Mid, SDK_Manager.Instance.memberID);

                // after a logout, each new Facebook sign-in on this device (FB may be signed in from another test's) signs up one member
                int[] signedUp = new int[2];
                for (int i = 0; i < 2; i++)
                {
                    h.Do("press extendedMenu Logout");
                    // Signs in to Facebook again after the logout so the register press below has
                    // a Facebook user.
                    Facebook.Unity.FB.LogInWithReadPermissions(null, null);
                    h.Do("press login SwitchTo register");
                    h.Do("press register OnFacebookRegister");
                    h.Expect(() => Harness.Message == Thanks);
                    h.Do("press Alerts CloseGenericMessage");
                    h.Expect(() => SDK_Manager.Instance.isLoggedIn && On("main"));
                    signedUp[i] = SDK_Manager.Instance.memberID;
                }
                // Both passes must end logged in as the same member id.
                Assert.Equal(signedUp[0], signedUp[1]);
            }
        }

        [Fact]
        public void SessionHandedInByTheHostAppLogsInAndAnInvalidOneShowsTheError()
        {
            using (Harness h = new Harness())
            {
                h.Start();
                h.Expect(() => On("login"));
                // An invalid id shows the error, keeps the login menu, and stores no SessionID.
                h.Do("press SolneVo ReceiveSid invalid");
                h.Expect(() => Harness.Message == "Invalid session");
                Assert.True(On("login"));
                Assert.False(ObscuredPrefs.HasKey("SessionID"));
                h.Do("press Alerts CloseGenericMessage");

                // StartSession creates a valid session for member 3 on the server side, and its id
                // is handed in as the host app would.
                string sid = h.Web.State.StartSession(h.Web.State.FindMember(3)).Sid;
                h.Do("press SolneVo ReceiveSid " + sid);
                h.Expect(() => SDK_Manager.Instance.isLoggedIn && On("main"));
                Assert.Equal(3, SDK_Manager.Instance.memberID);
                Assert.Equal(sid, ObscuredPrefs.GetString("SessionID"));

                // handed in while logged in: the new member is shown and is the one in the lobby
                h.Expect(() => Harness.InLobby("3"));
                // A second handoff while logged in must move the lobby presence from member 3 to
                // member 4 and keep the main menu and both bars showing.
                h.Do("press SolneVo ReceiveSid " + h.Web.State.StartSession(h.Web.State.FindMember(4)).Sid);
                h.Expect(() => Harness.InLobby("4") && !MultiplayerManager.Instance.IsOnline("3"));
                Assert.True(On("main") && TopBarScript.Instance.gameObject.activeSelf && BottomBarScript.Instance.gameObject.activeSelf);
                Assert.Equal(4, SDK_Manager.Instance.memberID);
            }
        }

        [Fact]
        public void RegionTwoShowsMatchPointsAndCashOnTheBarsOfTheMainMenu()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // Member 1 is a region 2 member, so match points and cash appear on the bottom
                // bar.
                Assert.Equal(2, SDK_Manager.Instance.region);
                Assert.True(BottomBarScript.Instance.gameObject.activeInHierarchy && TopBarScript.Instance.gameObject.activeInHierarchy);
                Assert.Contains("bottomBar/matchPoints: 1200", h.Player.Screen());
                Assert.Contains("bottomBar/cash: $25", h.Player.Screen());
                Assert.All(Alerts.Instance.region2Objects, go => Assert.True(go.activeSelf));
            }
        }

        [Fact]
        public void RegionOneShowsNoMatchPointsOrCashNotEvenThePreviousPlayersAndTheOverrideWins()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // Member 1 logs in first so the test can check that member 2's region 1 bars keep
                // none of member 1's values.
                h.Do("press extendedMenu Logout");
                h.LogIn("player2", "pass2");
                Assert.Equal(1, SDK_Manager.Instance.region);
                Assert.Contains("bottomBar/memberName: Player Two", h.Player.Screen());
                Assert.DoesNotContain("bottomBar/matchPoints", h.Player.Screen());
                Assert.DoesNotContain("bottomBar/cash", h.Player.Screen());
                Assert.All(Alerts.Instance.region2Objects, go => Assert.False(go.activeSelf));

                h.Do("press extendedMenu Logout");
                // The region override puts member 2 in region 2, where their 600 match points
                // appear.
                SDK_Manager.Instance.settings.regionOverride = SolneVoSettings.Region.Region2;
                h.LogIn("player2", "pass2");
                Assert.Equal(2, SDK_Manager.Instance.region);
                Assert.Contains("bottomBar/matchPoints: 600", h.Player.Screen());
            }
        }

        [Fact]
        public void LogoutEndsTheSessionClosesSmartFoxUnsetsThePushDeviceAndShowsTheLoginMenu()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                h.Expect(() => MultiplayerManager.Instance.IsConnected && h.Web.State.Devices.Any(d => d.Mid == 1 && d.Active));

                h.Do("press extendedMenu Logout");
                // Logout removes every server session and deactivates every push device, not just
                // the ones belonging to member 1.
                h.Expect(() => !h.Web.State.Sessions.Any() && !h.Web.State.Devices.Any(d => d.Active));
                Assert.True(On("login") && !SDK_Manager.Instance.isLoggedIn);
                Assert.False(MultiplayerManager.Instance.IsConnected);
                Assert.False(BottomBarScript.Instance.gameObject.activeInHierarchy || TopBarScript.Instance.gameObject.activeInHierarchy);
                Assert.False(ObscuredPrefs.HasKey("SessionID"));
            }
        }
    }
}
