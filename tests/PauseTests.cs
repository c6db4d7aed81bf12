/*
 * Covers the pause dialog in single-player and real-time matches, reusing Game, LogInBoth and
 * StartMatch from RealTimeTests through the static import. Paused requires the dialog to be
 * showing and to carry an exact text. That text depends on the situation: a plain quit question in
 * single-player, a forfeit warning once both sides have scored, and a refund notice before any
 * score. The tests then check what Continue, Quit, a forced error and a disconnect do to the
 * clock, the shown placement and the server's tournament records.
 */
using System.Linq;
using SolneVo;
using SolneVo.Example;
using SolneVoServer;
using Xunit;
using static SolneVo.Tests.RealTimeTests;

namespace SolneVo.Tests
{
    public class PauseTests
    {
        static DemoGame Game
        {
            get { return RealTimeTests.Game; }
        }

        static bool Paused(string text)
        {
            return Harness.Showing(Alerts.Instance.pauseMessage) && Alerts.Instance.pauseMessage.text == text;
        }

        [Fact]
        public void TheBackKeyPausesASinglePlayerMatchContinueResumesItAndQuitEndsIt()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                h.Do("press SolneVo StartSinglePlayerMatch");
                // Waits for the clock to read 4 so the pause lands before it ticks.
                h.Expect(() => Game.timeLeft.text == "Time: 4");
                h.Do("key Escape");
                h.Expect(() => Paused("Are you sure you want to quit?"));
                // A tap followed by a two-second wait while paused must leave both time and score
                // unchanged, showing the match is frozen.
                h.Do("press game Tap");
                h.Wait(2);
                Assert.Equal(("Time: 4", "Score: 0"), (Game.timeLeft.text, Game.score.text));

                h.Do("press Alerts ContinuePlaying");
                Assert.False(Harness.Showing(Alerts.Instance.pauseMessage));
                h.Expect(() => Game.timeLeft.text == "Time: 3");

                // the game's own back button: Continue hands control back to it
                bool continued = false;
                // OnBack with a callback opens the same quit dialog directly, and pressing
                // Continue then calls that callback instead of only closing the dialog.
                CD_Manager.OnBack(() => continued = true);
                Assert.True(Paused("Are you sure you want to quit?"));
                h.Do("press Alerts ContinuePlaying");
                Assert.True(continued);

                h.Do("key Escape");
                h.Expect(() => Harness.Showing(Alerts.Instance.pauseMessage));
                h.Do("press Alerts QuitMatch");
                h.Expect(() => Harness.Menu("singlePlayerEnd").isActiveAndEnabled);
            }
        }

        [Fact]
        public void QuittingAScoredRealTimeMatchForfeitsItToTheOtherPlayer()
        {
            using (Harness h = new Harness())
            {
                SecondPlayer other = LogInBoth(h, "player2");
                StartMatch(h, other);
                h.Do("press game Tap");
                // the one who stays has 1 point, what a forfeit posts for the quitter
                other.Do("press SolneVo GameUpdate 1 false");
                // Waiting until both scores are above zero is what selects the forfeit wording of
                // the dialog.
                h.Expect(() => MultiplayerManager.PlayerScore > 0 && MultiplayerManager.CompetitorScore > 0);
                h.Do("key Escape");
                h.Expect(() => Paused("Are you sure you want to quit? You will lose this match"));
                h.Do("press Alerts QuitMatch");
                h.Expect(() => Harness.Placed("Forfeit!"));
                h.Expect(() => other.Screen().Contains("placed/cash: Congratulations! The other player forfeit the game so you win!"));
                h.Expect(() => h.Web.State.Tournaments.Single().Status == TournamentStatus.Decided);
                // The forfeit makes member 2, the player who stayed, the winner.
                Assert.Equal(2, h.Web.State.Tournaments.Single().WinnerMid);
            }
        }

        [Fact]
        public void QuittingBeforeAnyScoreOrAForcedErrorCancelsTheMatchAndRefundsBoth()
        {
            using (Harness h = new Harness())
            {
                SecondPlayer other = LogInBoth(h, "player2");
                StartMatch(h, other);
                // With no score yet, OnBack(null) shows the refund wording, and quitting ends the
                // match as an error on both clients.
                CD_Manager.OnBack(null);
                Assert.True(Paused("If you quit now you will cancel the match and get a refund"));
                h.Do("press Alerts QuitMatch");
                h.Expect(() => Harness.Placed("Error happened!\nFee Refunded") && other.Screen().Contains("placed/cash: Error happened! Fee Refunded"));

                StartMatch(h, other);
                h.Do("press game Tap");
                other.Do("press game Tap");
                h.Expect(() => MultiplayerManager.PlayerScore > 0 && MultiplayerManager.CompetitorScore > 0);
                // ForceError, raised after both players have scored, shows its text as the message
                // and still ends the match as a refund rather than a forfeit.
                CD_Manager.ForceError("The game lost its level data");
                Assert.Equal("The game lost its level data", Harness.Message);
                h.Expect(() => Harness.Placed("Error happened!\nFee Refunded") && other.Screen().Contains("placed/cash: Error happened! Fee Refunded"));
                h.Expect(() => h.Web.State.Tournaments.Count == 2 && h.Web.State.Tournaments.All(t => t.Status == TournamentStatus.Refunded));
                // After both refunds, each player is expected to hold 10 free play points.
                Assert.Equal((10, 10), (h.Web.State.FindMember(1).FreePlayPoints, h.Web.State.FindMember(2).FreePlayPoints));
            }
        }

        [Fact]
        public void WhenTheCompetitorDisconnectsMidMatchTheMatchEndsAsAnErrorAndRefunds()
        {
            using (Harness h = new Harness())
            {
                // Both clients use a 60-second match, so the logout below comes long before the
                // time runs out.
                h.Start(settings => settings.matchSeconds = 60);
                SecondPlayer other = LogInBoth(h, "player2");
                other.Settings("matchSeconds", 60);
                StartMatch(h, other);
                h.Do("press game Tap");
                other.Do("press game Tap");
                h.Expect(() => MultiplayerManager.CompetitorScore > 0);
                other.Do("press extendedMenu Logout");
                // a timed match that ends long before its time is an error
                h.Expect(() => Harness.Placed("Error happened!\nFee Refunded"));
                h.Expect(() => h.Web.State.Tournaments.Single().Status == TournamentStatus.Refunded);
            }
        }
    }
}
