using System;
using System.Collections.Generic;
using System.Linq;
using SolneVo;
using SolneVo.Example;
using SolneVoServer;
using UnityEngine;
using Xunit;

namespace SolneVo.Tests
{
    public class RealTimeTests
    {
        /// <summary>
        /// The game menu is always a DemoGame in these tests.
        /// </summary>
        internal static DemoGame Game
        {
            get { return (DemoGame)MenuManager.Instance.game; }
        }

        /// <summary>
        /// Player One plays in this harness and the other player runs apart. The password follows
        /// from the name, e.g. "player3" gives "pass3".
        /// </summary>
        internal static SecondPlayer LogInBoth(Harness h, string other)
        {
            h.LogIn("player1", "pass1");
            return h.LogInOther(other, other.Replace("player", "pass"));
        }

        /// <summary>
        /// The target must be listed in the lobby before the challenge is pressed. The name is
        /// quoted because it holds a space.
        /// </summary>
        internal static void Challenge(Harness h, string mid, string name, int prize)
        {
            h.Expect(() => Harness.InLobby(mid));
            h.Do("press lobby ChallengeFriend " + mid + " \"" + name + "\" false");
            h.Do("press Alerts SelectOnlinePrize " + prize);
        }

        /// <summary>
        /// Always a practice challenge to Player Two. The match counts as started once both sides
        /// show "Time" on the clock.
        /// </summary>
        internal static void StartMatch(Harness h, SecondPlayer other)
        {
            Challenge(h, "2", "Player Two", 0);
            h.Expect(() => other.Screen().Contains("requestReceivedMsgPopup"));
            other.Do("press Alerts AcceptOnlineChallenge");
            h.Expect(() => Game.timeLeft.text.StartsWith("Time") && other.Screen().Contains("game/timeLeft: Time"));
        }

        [Fact]
        public void ChallengedOnlineFriendAcceptsAndTheHigherScoreWins()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                SecondPlayer other = h.LogInOther("player2", "pass2");
                h.Do("press main SwitchTo lobby");
                other.Do("press main SwitchTo lobby");
                // The challenge needs Player Two listed among the lobby friends, so wait for that
                // first.
                Assert.True(h.Until(() => MultiplayerManager.Instance.lobbyFields.friends.Any(f => f.member_id == "2")));

                h.Do("press lobby ChallengeFriend 2 \"Player Two\" false");
                h.Do("press Alerts SelectOnlinePrize 0");
                Assert.True(h.Until(() => other.Screen().Contains("You received Practice Challenge Request by Player One")), other.Screen());
                other.Do("press Alerts AcceptOnlineChallenge");
                Assert.True(h.Until(() => Game.timeLeft.text.StartsWith("Time") && other.Screen().Contains("game/timeLeft: Time")), h.Player.Screen() + "\n" + other.Screen());

                // Two taps against one give Player One the higher score, so Player One wins.
                h.Do("press game Tap");
                h.Do("press game Tap");
                other.Do("press game Tap");
                h.Expect(() => PlacedMenu.Instance.isActiveAndEnabled && PlacedMenu.Instance.cash.text == "Practice Won!");
                Assert.True(h.Until(() => other.Screen().Contains("placed")), other.Screen());
            }
        }

        [Fact]
        public void CounteredWithMoneyTheMatchChargesBothUsPlayersPaysTheWinnerAndCanBePlayedAgain()
        {
            using (Harness h = new Harness())
            {
                SecondPlayer other = LogInBoth(h, "player3");
                MultiplayerManager.Instance.pingTime = 0.02f; // the lag ping also falls due while the match starts
                Challenge(h, "3", "Player Three", 0);
                h.Expect(() => other.Screen().Contains("You received Practice Challenge Request by Player One"));
                // Player Three counters with prize 1, which turns the practice request into a $1
                // challenge coming back from Player Three.
                other.Do("press Alerts CounterOnlineChallenge");
                other.Do("press Alerts SelectOnlinePrize 1");
                h.Expect(() => Harness.Showing(Alerts.Instance.requestReceivedMsg));
                Assert.Equal("You received $1 Challenge Request by Player Three", Alerts.Instance.requestReceivedMsg.text);
                h.Do("press Alerts AcceptOnlineChallenge");
                h.Expect(() => Game.timeLeft.text.StartsWith("Time") && other.Screen().Contains("game/timeLeft: Time"));

                // live: the tap's custom update, then the game's score update, show on the other's game
                h.Do("press game Tap");
                h.Do("press game Tap");
                h.Expect(() => other.Screen().Contains("game/competitorScore: Player One tapped: " + MultiplayerManager.PlayerScore));
                // A direct score update shows without "tapped", unlike the tap's custom update.
                CD_Manager.GameUpdate(MultiplayerManager.PlayerScore, false);
                h.Expect(() => other.Screen().Contains("game/competitorScore: Player One: " + MultiplayerManager.PlayerScore));
                other.Do("press game Tap");
                h.Expect(() => MultiplayerManager.CompetitorScore > 0 && Game.competitorScore.text == "Player Three tapped: " + MultiplayerManager.CompetitorScore);
                // The scores are captured now because each placed menu shows them the other way
                // round.
                string mine = MultiplayerManager.PlayerScore.ToString(), theirs = MultiplayerManager.CompetitorScore.ToString();

                h.Expect(() => Harness.Placed("Cash Won: $1.00") && other.Screen().Contains("placed/playerScore: " + theirs));
                Assert.Equal((mine, theirs), (PlacedMenu.Instance.playerScore.text, PlacedMenu.Instance.competitorScore.text));
                Assert.Contains("placed/competitorScore: " + mine, other.Screen());
                Tournament t = h.Web.State.Tournaments.Single();
                h.Expect(() => t.Status == TournamentStatus.Decided);
                Member one = h.Web.State.FindMember(1), three = h.Web.State.FindMember(3);
                // Player One's winnings go from 25 to 26 for the $1 prize, while Player Three's
                // stay at 10.
                Assert.Equal((1, 1, 1140, 26, 540, 10), (t.Prize, t.WinnerMid, one.MatchPoints, one.Winnings, three.MatchPoints, three.Winnings));

                h.Expect(() => Harness.InLobby("3"));
                // Play again challenges the same opponent, so that opponent has to be back in the
                // lobby first.
                h.Do("press placed OnPlayAgain");
                h.Do("press Alerts SelectOnlinePrize 1");
                h.Expect(() => other.Screen().Contains("You received $1 Challenge Request by Player One"));
            }
        }

        [Fact]
        public void ARefusedCanceledOrRegion1MoneyChallengeStartsNoMatch()
        {
            using (Harness h = new Harness())
            {
                SecondPlayer other = LogInBoth(h, "player2");
                Challenge(h, "2", "Player Two", 0);
                h.Expect(() => other.Screen().Contains("requestReceivedMsgPopup"));
                other.Do("press Alerts RefuseOnlineChallenge");
                h.Expect(() => Harness.Showing(Alerts.Instance.requestDeclinedMsg));
                Assert.Equal("Player Two declined your challenge", Alerts.Instance.requestDeclinedMsg.text);
                h.Do("press Alerts ClosePopup requestDeclinedMsgPopup");

                Challenge(h, "2", "Player Two", 0);
                h.Expect(() => other.Screen().Contains("requestReceivedMsgPopup"));
                h.Do("press Alerts CancelOnlineRequest");
                h.Expect(() => !other.Screen().Contains("requestReceivedMsgPopup"));

                // player2 is in region 1: no money matches
                Challenge(h, "2", "Player Two", 1);
                // The money challenge is turned down before it reaches Player Two, so no popup
                // shows there.
                h.Expect(() => Harness.Message == "Player Two does not currently have enough Match Points.");
                Assert.DoesNotContain("requestReceivedMsgPopup", other.Screen());
                // No tournament is recorded for the refused, canceled or region 1 attempts.
                Assert.Empty(h.Web.State.Tournaments);
            }
        }

        [Fact]
        public void InANonScoreGameTheGameNamesTheWinnerTheLoserConfirmsAndADrawRefunds()
        {
            using (Harness h = new Harness())
            {
                // Player One's settings are set before the start, and the second player gets the
                // same values separately.
                h.Start(settings => { settings.nonScoreGame = true; settings.matchSeconds = 60; });
                SecondPlayer other = LogInBoth(h, "player2");
                other.Settings("nonScoreGame", true);
                other.Settings("matchSeconds", 60);
                StartMatch(h, other);
                // In a non-score game the game itself sends the state, and "taps" reaches the
                // other side as "tapped: 7".
                CD_Manager.CustomUpdateNonScoreGame(new Dictionary<string, object> { { "taps", 7 } }, MatchResultStatus.StillPlaying);
                h.Expect(() => other.Screen().Contains("game/competitorScore: Player One tapped: 7"));
                // PlayerWon, sent from Player One's side, decides the match for mid 1. The loser's
                // placed menu shows no cash line.
                CD_Manager.CustomUpdateNonScoreGame(null, MatchResultStatus.PlayerWon);
                h.Expect(() => Harness.Placed("Practice Won!") && other.Screen().StartsWith("menus: placed"));
                Assert.DoesNotContain("placed/cash", other.Screen());
                h.Expect(() => h.Web.State.Tournaments[0].Status == TournamentStatus.Decided);
                Assert.Equal(1, h.Web.State.Tournaments[0].WinnerMid);

                StartMatch(h, other);
                // A draw ends with the fee refunded on both sides and the tournament marked
                // Refunded.
                CD_Manager.CustomUpdateNonScoreGame(null, MatchResultStatus.Draw);
                h.Expect(() => Harness.Placed("Error happened!\nFee Refunded") && other.Screen().Contains("placed/cash: Error happened! Fee Refunded"));
                h.Expect(() => h.Web.State.Tournaments[1].Status == TournamentStatus.Refunded);
                Assert.Equal((9, 9), (h.Web.State.FindMember(1).FreePlayPoints, h.Web.State.FindMember(2).FreePlayPoints));
            }
        }

        // The name on the first lobby row of a kind, null when none shows
        static string Row(FriendScript[] rows)
        {
            return rows[0].gameObject.activeSelf ? rows[0].friend.name : null;
        }

        [Fact]
        public void TheLobbyShowsOnlineFriendsApartRingsForAFriendComingOnlineAndInChampionshipOnlyChampions()
        {
            using (Harness h = new Harness())
            {
                SecondPlayer other = LogInBoth(h, "player3");
                h.Do("press main SwitchTo lobby");
                h.Expect(() => Row(LobbyMenu.Instance.globalPlayerRows) == "Player Three");
                Assert.Null(Row(LobbyMenu.Instance.friendRows));
                // No friend has come online yet, so the ring sound is not playing.
                Assert.False(SDK_Manager.Instance.fxSource.isPlaying);

                // a third player, whose frames run from the conditions (h.Until steps two)
                using (SecondPlayer friend = new SecondPlayer(h.Args("friend")))
                {
                    // Each poll of a condition also steps the third player a frame. Without this
                    // the friend would never reach the login menu.
                    Func<Func<bool>, Func<bool>> stepping = condition => () => { friend.Step(0.02f); return condition(); };
                    h.Expect(stepping(() => friend.Screen().StartsWith("menus: login")));
                    friend.Do("type username player2");
                    friend.Do("type password pass2");
                    friend.Do("press login OnLogin");
                    h.Expect(stepping(() => Row(LobbyMenu.Instance.friendRows) == "Player Two"));
                    // A friend coming online is what rings.
                    Assert.True(SDK_Manager.Instance.fxSource.isPlaying);
                    // Player Two is shown apart among the friends, while the global row still
                    // shows Player Three.
                    Assert.Equal("Player Three", Row(LobbyMenu.Instance.globalPlayerRows));
                    friend.Do("press extendedMenu Logout");
                    h.Expect(stepping(() => Row(LobbyMenu.Instance.friendRows) == null));
                }

                // Both players switch to championship, after which only champions are listed and
                // the global rows are empty.
                h.Do("press extendedMenu ToggleChampionship");
                other.Do("press extendedMenu ToggleChampionship");
                h.Expect(() => SDK_Manager.Instance.region == 1 && Row(LobbyMenu.Instance.championRows) == "Player Three");
                Assert.Null(Row(LobbyMenu.Instance.globalPlayerRows));
            }
        }
    }
}
