/*
 * Drives the login menu with typed commands and then checks the SDK, the bottom bar and the
 * loopback web server. The first test is a good login. The second tries a blank username and then
 * a wrong password, and shows that neither one leaves the login menu or stores a session.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using SolneVo;
using Xunit;

namespace SolneVo.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginButtonLogsInAndOpensTheMainMenuWithThePlayersPoints()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                Assert.Equal(1, SDK_Manager.Instance.memberID);
                Assert.Equal("Player One", BottomBarScript.Instance.memberName.text);
                Assert.Equal("1200", BottomBarScript.Instance.matchPoints.text);
            }
        }

        [Fact]
        public void EmptyFieldsOrAWrongPasswordShowTheMessageAndStayOnTheLoginMenu()
        {
            using (Harness h = new Harness())
            {
                h.Start();
                h.Expect(() => Harness.Menu("login").gameObject.activeSelf);

                // The quoted spaces stay one argument and count as an empty username. No frames
                // run between the press and the check, so the message is set at once.
                h.Do("type username \"   \"");
                h.Do("type password pass1");
                h.Do("press login OnLogin");
                Assert.Equal("Please enter your username and password", Harness.Message);
                // Closing the alert clears Message, so the next check can only match the new text.
                h.Do("press Alerts CloseGenericMessage");

                h.Do("type username player1");
                h.Do("type password wrong");
                h.Do("press login OnLogin");
                h.Expect(() => Harness.Message == "Wrong username or password");
                // One more second of frames would show a late switch to the main menu. After it,
                // neither the server's sessions nor the saved prefs hold a session.
                h.Wait(1);
                Assert.True(Harness.Menu("login").gameObject.activeSelf, h.Player.Screen());
                Assert.False(SDK_Manager.Instance.isLoggedIn);
                Assert.Empty(h.Web.State.Sessions);
                Assert.False(ObscuredPrefs.HasKey("SessionID"));
            }
        }
    }
}
