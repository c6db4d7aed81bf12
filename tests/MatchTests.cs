/*
 * Plays whole matches through the example player, and through a second player in its own load
 * context, then reads the web server's state to check fees, refunds, seeds, winners, history and
 * push notices. The server handles requests on other threads, so its state is read only through
 * Web, under that state's lock. Points and History turn the state into short strings for
 * comparison. Every test but the last builds and disposes its own Harness, which restarts both
 * servers and resets the engine, so no match or balance carries over between tests.
 */
using System;
using System.Linq;
using SolneVo;
using SolneVo.Example;
using SolneVoServer;
using UnityEngine;
using Xunit;

namespace SolneVo.Tests
{
    public class MatchTests
    {
        /// <summary>
        /// The cast means reading Game throws when the scene's game component is some other type.
        /// </summary>
        static DemoGame Game => (DemoGame)MenuManager.Instance.game;

        // The web server's state, read under its lock (its requests run on other threads)
        static T Web<T>(Harness h, Func<ServerState, T> read)
        {
            lock (h.Web.State)
            {
                // The lambda runs inside the lock, so it must materialize what it returns (Single,
                // ToList, ToArray, a string). A lazy query would be enumerated after the lock is
                // released.
                return read(h.Web.State);
            }
        }

        /// <summary>
        /// For example, "1200 MP, 10 FP" for member 1 right after login, which the single-player
        /// test relies on.
        /// </summary>
        static string Points(Harness h, int mid) => Web(h, s => s.FindMember(mid).MatchPoints + " MP, " + s.FindMember(mid).FreePlayPoints + " FP");

        /// <summary>
        /// Each entry gives one line such as "1 won against 3". Sorting removes any dependence on
        /// the order the server stored them in.
        /// </summary>
        static string[] History(Harness h) => Web(h, s => s.History.Select(e => e.Mid + (e.Won ? " won against " : " lost against ") + e.CompetitorMid).OrderBy(x => x).ToArray());

        /// <summary>
        /// The game component being active is not enough. The timer label must also read "Time:"
        /// before taps count as play.
        /// </summary>
        static bool Playing() => Game.isActiveAndEnabled && Game.timeLeft.text.StartsWith("Time:");


        /// <summary>
        /// A single-player match charges nothing and opens no tournament. Blocking single player in
        /// the live settings then stops the same button from starting a game.
        /// </summary>
        [Fact]
        public void SinglePlayerMatchPlaysToItsEndMenuWithoutAFee()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                h.Do("press SolneVo StartSinglePlayerMatch");
                h.Expect(Playing);
                h.Do("press game Tap");
                h.Expect(() => Harness.Menu("singlePlayerEnd").isActiveAndEnabled);
                // The final score on the end menu must equal the second space-separated word of
                // the in-game score label.
                Assert.Contains("singlePlayerEnd/finalScore: Final score: " + Game.score.text.Split(' ')[1], h.Player.Screen());
                Assert.Equal("1200 MP, 10 FP", Points(h, 1));
                Assert.Empty(Web(h, s => s.Tournaments.ToList()));

                // The setting is changed after the scene started, and it is read again on the next
                // start press.
                SDK_Manager.Instance.settings.featureBlocking.blockSinglePlayer = true;
                h.Do("press singlePlayerEnd SwitchTo main");
                h.Do("press SolneVo StartSinglePlayerMatch");
                // Half a second of frames gives a wrongly started game time to become active
                // before the check at the end.
                h.Wait(0.5f);
                Assert.Equal("This game doesn't support Single Player mode", Harness.Message);
                Assert.False(Game.isActiveAndEnabled);
            }
        }

        /// <summary>
        /// Prize 1 costs player 1 sixty Match Points, from 1200 to 1140. The second player then
        /// plays the same tournament, and the server decides it once both scores are in.
        /// </summary>
        [Fact]
        public void SmartMatchTakesTheFeePostsTheScoreAndTheNextPlayerOfThatPrizeIsMatchedWithIt()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                SecondPlayer other = h.LogInOther("player3", "pass3");
                h.Do("press SolneVo OnSmartChallenge 1");
                h.Expect(Playing);
                Tournament t = Web(h, s => s.Tournaments.Single());
                // The match's random generator is seeded from the server's tournament. This is
                // what makes one tap against two a fair comparison later.
                Assert.Equal(t.Seed, CD_Manager.Random.seed);
                Assert.Equal("1140 MP, 10 FP", Points(h, 1));
                h.Do("press game Tap");
                h.Do("press game Tap");
                // Both the screen and the stored score are awaited in one condition, so neither is
                // read before it is set.
                h.Expect(() => Harness.Placed("Score posted, you\nwill get matched later") && Web(h, s => t.Players[0].Score.HasValue));
                Assert.Equal(PlacedMenu.Instance.playerScore.text, Web(h, s => t.Players[0].Score.ToString()));

                // on the same seed the second player's one tap scores less than two
                other.Do("press SolneVo OnSmartChallenge 1");
                h.Expect(() => other.Screen().Contains("game/timeLeft: Time:"));
                other.Do("press game Tap");
                h.Expect(() => other.Screen().Contains("placed/cash: Score posted"));
                // The tournament is decided only after the second score arrives. Member 1, with
                // two taps, must be the winner.
                h.Expect(() => Web(h, s => t.Status == TournamentStatus.Decided));
                Assert.Equal(1, t.WinnerMid);
                Assert.Equal(26, Web(h, s => s.FindMember(1).Winnings));
                Assert.Equal("540 MP, 5 FP", Points(h, 3));
                Assert.Equal(new[] { "1 won against 3", "3 lost against 1" }, History(h));
            }
        }

        /// <summary>
        /// Player 4 has neither a Free Point for prize 0 nor 60 Match Points for prize 1. Player
        /// 1's prize 0 match, left without a tap, ends with a score of 0, which the server refunds.
        /// </summary>
        [Fact]
        public void SmartMatchNeedsPointsAndAScoreOrItIsRefunded()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                SecondPlayer poor = h.LogInOther("player4", "pass4");
                poor.Do("press SolneVo OnSmartChallenge 0");
                h.Expect(() => poor.Screen().Contains("needMoreFreePoints: You're out Free Points"));
                poor.Do("press bottomBar CloseNeeMoreFreePoints");
                poor.Do("press SolneVo OnSmartChallenge 1");
                h.Expect(() => poor.Screen().Contains("needMoreMatchPoints: You need more 60 Match Points"));

                // no tap: a score of 0 is an error, the free point comes back
                h.Do("press SolneVo OnSmartChallenge 0");
                // The Free Point is taken when the match starts (10 to 9). The harness's
                // five-second match then runs out within Expect's twenty seconds.
                h.Expect(Playing);
                Assert.Equal("1200 MP, 9 FP", Points(h, 1));
                h.Expect(() => Harness.Placed("Error happened!\nFee Refunded"));
                h.Expect(() => Web(h, s => s.Tournaments.Single().Status == TournamentStatus.Refunded));
                // After the refund the balance is back to 10 FP, and the Match Points never moved.
                Assert.Equal("1200 MP, 10 FP", Points(h, 1));
            }
        }

        /// <summary>
        /// Prize 0 takes one Free Point from the sender when the request is sent. The receiver
        /// accepts and plays first, and the sender plays on the same seed afterwards.
        /// </summary>
        [Fact]
        public void OfflineChallengeIsSentAcceptedAndPlayedByBothAndTheServerDecidesTheWinner()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                SecondPlayer other = h.LogInOther("player2", "pass2");
                h.Do("press friends ChallengeOfflineFriend 2 \"Player Two\"");
                Assert.True(Alerts.Instance.selectPrizeOffline.activeSelf);
                h.Do("press Alerts SelectOfflinePrize 0");
                h.Expect(() => Alerts.Instance.offlinerequestSent.IsActive());
                Assert.StartsWith("Challenge Request sent to Player Two", Alerts.Instance.offlinerequestSent.text);
                // r is the server's own record object, so later reads of r.Status and r.WinnerMid
                // see its current values.
                ChallengeRequestRecord r = Web(h, s => s.ChallengeRequests.Single());
                Assert.Equal("1200 MP, 9 FP", Points(h, 1));

                other.Do("press main SwitchTo notifications");
                h.Expect(() => other.Screen().Contains("mainChallengeRequests0/playerName: player1"));
                other.Do("press mainChallengeRequests0 AcceptChallenge");
                h.Expect(() => other.Screen().Contains("game/timeLeft: Time:"));
                other.Do("press game Tap");
                h.Expect(() => other.Screen().Contains("placed/cash: Score posted, Challenging player1"));
                // The request status reads 2 after the receiver's score and 4 after the sender's.
                // Waiting for 2 keeps the sender's turn from starting early.
                h.Expect(() => Web(h, s => r.Status == 2));
                Assert.Equal("600 MP, 9 FP", Points(h, 2));

                // the sender's turn, on the same seed: two taps beat one
                h.Do("press main SwitchTo notifications");
                // The sender's row must show its play button before PlayChallenge can be pressed
                // on it.
                h.Expect(() => NotificationsMenu_CD.Instance.mainChallengeRequests[0].playBtn.activeInHierarchy);
                h.Do("press mainChallengeRequests0 PlayChallenge");
                h.Expect(Playing);
                h.Do("press game Tap");
                h.Do("press game Tap");
                h.Expect(() => Harness.Placed("Score posted, Challenging player2") && Web(h, s => r.Status == 4));
                Assert.Equal(1, r.WinnerMid);
                Assert.Equal(new[] { "1 won against 2", "2 lost against 1" }, History(h));
                // each push notice names its sender and goes to the other player
                h.Expect(() => Web(h, s => s.Pushes.Count == 3));
                // Each notice is paired with the member who owns its one device. The three
                // expected lines show every notice reaching the other player, in the order sent,
                // accepted and finished.
                Assert.Equal(new[] { "Player One sent you a challenge request to 2", "Player Two accepted your Practice match to 1", "Player One finished the Practice match to 2" },
                    Web(h, s => s.Pushes.Select(p => p.Content + " to " + s.Devices.Single(d => p.Devices.Single() == d.Hwid).Mid).ToArray()));
            }
        }

        /// <summary>
        /// A prize 1 request to member 3 takes 60 MP at once, and cancelling returns it. Player 2's
        /// request to player 1 skips prize choice, takes one Free Point, and refusing returns it.
        /// </summary>
        [Fact]
        public void OfflineChallengeFromRegion1IsSentAtOnceAndRefusingOrCancellingRefundsTheSender()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                SecondPlayer other = h.LogInOther("player2", "pass2");
                h.Do("press friends ChallengeOfflineFriend 3 \"Player Three\"");
                h.Do("press Alerts SelectOfflinePrize 1");
                h.Expect(() => Alerts.Instance.offlinerequestSent.IsActive());
                Assert.Equal("1140 MP, 10 FP", Points(h, 1));
                h.Do("press main SwitchTo notifications");
                // The same row object is kept and checked again later, when it lists player 2's
                // request.
                ChallengeRequestButton row = NotificationsMenu_CD.Instance.mainChallengeRequests[0];
                h.Expect(() => row.cancelBtn.activeInHierarchy);
                h.Do("press mainChallengeRequests0 CancelChallenge");
                h.Expect(() => BottomBarScript.Instance.matchPoints.text == "1200");
                Assert.Equal("1200 MP, 10 FP", Points(h, 1));

                // region 1 plays for free only: no prize choice
                other.Do("press friends ChallengeOfflineFriend 1 \"Player One\"");
                h.Expect(() => other.Screen().Contains("offlinerequestSent: Challenge Request sent to Player One"));
                Assert.DoesNotContain("selectPrizeOffline", other.Screen());
                Assert.Equal("600 MP, 9 FP", Points(h, 2));
                // Leaving and reopening notifications shows the list again with the request that
                // arrived meanwhile.
                h.Do("press notifications SwitchTo main");
                h.Do("press main SwitchTo notifications");
                h.Expect(() => row.refuseBtn.activeInHierarchy && row.playerName.text == "player2");
                h.Do("press mainChallengeRequests0 RefuseChallenge");
                h.Expect(() => Points(h, 2) == "600 MP, 10 FP");
                // Both requests end in status 3: the one the sender cancelled and the one the
                // receiver refused.
                Assert.Equal(new[] { 3, 3 }, Web(h, s => s.ChallengeRequests.Select(x => x.Status).ToArray()));
            }
        }

        /// <summary>
        /// Anna is the first AI row, and prize 0 is chosen. The AI accepts without any press, so
        /// the helper returns once the match is playing.
        /// </summary>
        static void ChallengeAnnaFromTheLobby(Harness h)
        {
            h.LogIn("player1", "pass1");
            h.Do("press main SwitchTo lobby");
            h.Expect(() => LobbyMenu.Instance.aiPlayerRows[0].isActiveAndEnabled);
            Assert.Contains("aiPlayerRows0/nameText: Anna", h.Player.Screen());
            h.Do("press aiPlayerRows0 Challenge");
            h.Do("press Alerts SelectOnlinePrize 0");
            h.Expect(() => Alerts.Instance.requestSentMsg.text == "Practice Challenge Request sent to Anna\nAwaiting reply");
            h.Expect(Playing);
        }

        [Fact]
        public void AiMatchWonIsPostedAndTheAiIsBusyOnTheServerMeanwhile()
        {
            using (Harness h = new Harness())
            {
                ChallengeAnnaFromTheLobby(h);
                Tournament t = Web(h, s => s.Tournaments.Single());
                // Anna is member 101 on the server, and she is entered in the same tournament as
                // player 1.
                Assert.Equal(new[] { 1, 101 }, Web(h, s => t.Players.Select(p => p.Mid).ToArray()));
                Assert.Equal("1200 MP, 9 FP", Points(h, 1));
                for (int i = 0; i < 30; i++)
                {
                    h.Do("press game Tap");
                }
                // The AI's score rises while player 1 taps, yet the tournament stays Open. The
                // server decides only after the match ends.
                h.Expect(() => MultiplayerManager.CompetitorScore > 3);
                Assert.Equal(TournamentStatus.Open, Web(h, s => t.Status));

                h.Expect(() => Harness.Placed("Practice Won!") && Web(h, s => t.Status == TournamentStatus.Decided));
                Assert.Equal(1, t.WinnerMid);
                // The AI score shown on the result screen is the one the server stored for member
                // 101.
                Assert.Equal(PlacedMenu.Instance.competitorScore.text, Web(h, s => t.Find(101).Score.ToString()));
                Assert.Equal(new[] { "1 won against 101" }, History(h));
                // After the match the player is back in the lobby. One more second of frames shows
                // that no alert follows.
                h.Expect(() => Harness.InLobby("1"));
                h.Wait(1);
                Assert.Null(Harness.Message);
            }
        }

        /// <summary>
        /// With one tap player 1 loses to Anna. The Free Point stays spent, no cash line appears,
        /// and the tournament stays Open with no history. Boris and Chen then show the two ways an
        /// AI challenge can fail.
        /// </summary>
        [Fact]
        public void AiMatchLostPostsNothingABusyAiCannotBeReachedAndItsPracticeCounterNeedsAFreePoint()
        {
            using (Harness h = new Harness())
            {
                ChallengeAnnaFromTheLobby(h);
                h.Do("press game Tap");
                h.Expect(() => PlacedMenu.Instance.isActiveAndEnabled);
                h.Expect(() => BottomBarScript.Instance.freePoints.text == "9");
                Assert.False(PlacedMenu.Instance.cash.IsActive());
                Assert.True(int.Parse(PlacedMenu.Instance.competitorScore.text) > int.Parse(PlacedMenu.Instance.playerScore.text));
                Assert.Equal(TournamentStatus.Open, Web(h, s => s.Tournaments.Single().Status));
                Assert.Empty(History(h));

                // Anna is still in that match on the server; Boris gets busy in another player's match while the challenge waits
                h.Do("press placed OnNext");
                h.Do("press main SwitchTo lobby");
                h.Expect(() => h.Player.Screen().Contains("aiPlayerRows0/nameText: Boris"));
                h.Do("press aiPlayerRows0 Challenge");
                h.Do("press Alerts SelectOnlinePrize 0");
                h.Expect(() => Alerts.Instance.requestSentMsg.text.Contains("sent to Boris"));
                // The tournament is added straight to the server's state, under its lock and with
                // the server's own id and clock. This puts member 102, Boris, in a match while
                // player 1's request waits.
                lock (h.Web.State)
                {
                    h.Web.State.Tournaments.Add(new Tournament { Id = h.Web.State.NewId(), CreatorMid = 3, Created = h.Web.State.Now,
                        Players = { new SolneVoServer.Player { Mid = 3 }, new SolneVoServer.Player { Mid = 102 } } });
                }
                h.Expect(() => Alerts.Instance.cantSendRequestMsg.IsActive());
                Assert.Equal("Boris can't receive challenges now, try again later", Alerts.Instance.cantSendRequestMsg.text);
                // Two tournaments means Boris's refusal created none of its own.
                Assert.Equal(2, Web(h, s => s.Tournaments.Count));

                // an AI answers a money challenge with a practice one, which takes a Free Point
                lock (h.Web.State)
                {
                    // Only the server's balance is zeroed. The refusal at the end therefore comes
                    // from the server's check when the counter offer is accepted.
                    h.Web.State.FindMember(1).FreePlayPoints = 0;
                }
                h.Expect(() => h.Player.Screen().Contains("aiPlayerRows0/nameText: Chen"));
                h.Do("press aiPlayerRows0 Challenge");
                h.Do("press Alerts SelectOnlinePrize 1");
                h.Expect(() => Alerts.Instance.requestReceivedMsg.IsActive());
                h.Do("press Alerts AcceptOnlineChallenge");
                h.Expect(() => h.Player.Screen().Contains("needMoreFreePoints: You're out Free Points"));
                h.Wait(1);
                // After the refusal no game starts and the tournament count stays at two.
                Assert.False(Game.isActiveAndEnabled);
                Assert.Equal(2, Web(h, s => s.Tournaments.Count));
            }
        }

        /// <summary>
        /// Each SDK call is driven to its callback, and its effect on the server is then checked.
        /// Saving 50 game points gives 550, and buying 100 Match Points turns 1200 into 1300.
        /// Saving after the session ID is replaced fails and changes nothing.
        /// </summary>
        [Fact]
        public void GameCallsSavePointsReportAMatchAndBuyMatchPointsOnTheServer()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // Save and Buy run frames until the callback fires, then return its outcome as a
                // string. A success with no error text reads "True ".
                string Save()
                {
                    SaveGamePoints saved = null;
                    SDK_Manager.Instance.GetComponent<SaveGamePoints>().Execute(s => saved = s, GamePointType.GamePoints, 50);
                    h.Expect(() => saved != null);
                    return saved.result.result + " " + saved.error;
                }
                string Buy()
                {
                    string answer = null;
                    SDK_Manager.Instance.GetComponent<PurchaseMatchPoints>().Execute(100, "receipt", (ok, error) => answer = ok + " " + error);
                    h.Expect(() => answer != null);
                    return answer;
                }
                Assert.Equal("True ", Save());
                Assert.Equal(550, Web(h, s => s.FindMember(1).GamePoints));

                ChallengeTournamentWinner reported = null;
                // The report names member 1 the winner over member 2, as the history check below
                // shows.
                SDK_Manager.Instance.GetComponent<ChallengeTournamentWinner>().Execute(0, 1, 30, new[] { 2 }, new[] { 20 }, new[] { 1 }, w => reported = w);
                h.Expect(() => reported != null);
                Assert.True(reported.result.success, reported.error);
                Assert.Equal(new[] { "1 won against 2", "2 lost against 1" }, History(h));

                // The server refuses every receipt until AllowPurchases is set.
                Assert.Equal("False Payment could not be verified", Buy());
                h.Web.AllowPurchases = true;
                Assert.Equal("True ", Buy());
                Assert.Equal("1300 MP, 10 FP", Points(h, 1));

                // A session ID the server never issued is rejected, so the stored game points stay
                // at 550.
                SDK_Manager.Instance.sessionID = "expired";
                Assert.Equal("False Invalid session", Save());
                Assert.Equal(550, Web(h, s => s.FindMember(1).GamePoints));
            }
        }

        [Fact]
        public void GameCallsSelectAGameCloseTheTutorialAndPlayAClip()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                Assert.False(SDK_Manager.Instance.fxSource.isPlaying);
                CD_Manager.PlayClip(new SolneVoClip { clip = new AudioClip() });
                Assert.True(SDK_Manager.Instance.fxSource.isPlaying);

                // The new menu starts inactive and is set as the game selection. This puts a
                // selection step in front of the offline challenge.
                Menu gameSelection = new GameObject("gameSelection").AddComponent<Menu>();
                gameSelection.gameObject.SetActive(false);
                MenuManager.Instance.gameSelection = gameSelection;
                h.Do("press main SwitchTo friends");
                h.Do("press friends ChallengeOfflineFriend 2 \"Player Two\"");
                Assert.True(gameSelection.isActiveAndEnabled);
                // Selecting a game closes the selection menu and returns to friends, where the
                // prize choice is showing.
                CD_Manager.SelectGame("Chess");
                Assert.Equal("Chess", CD_Manager.SelectedGame);
                Assert.True(Harness.Menu("friends").isActiveAndEnabled && !gameSelection.isActiveAndEnabled);
                Assert.True(Alerts.Instance.selectPrizeOffline.activeSelf);

                CD_Manager.CloseTutorial();
                Assert.True(Harness.Menu("extendedMenu").isActiveAndEnabled);
            }
        }

        /// <summary>
        /// Uses no Harness, only the two random generators, to show that seeding CD_Manager.Random
        /// leaves UnityEngine.Random's sequence where it was.
        /// </summary>
        [Fact]
        public void SeededRandomRepeatsForTheSameSeedAndLeavesUnitysRandomAlone()
        {
            UnityEngine.Random.seed = 7;
            float[] unity = { UnityEngine.Random.value, UnityEngine.Random.value };
            UnityEngine.Random.seed = 7;
            Assert.Equal(unity[0], UnityEngine.Random.value);
            CD_Manager.Random.seed = 1234;
            // Five draws in the range 0 to 999 on seed 1234, kept to compare after reseeding.
            int[] first = Enumerable.Range(0, 5).Select(i => CD_Manager.Random.Range(0, 1000)).ToArray();
            // Unity's sequence goes on where it was, not from a seed made of part of its state
            Assert.Equal(unity[1], UnityEngine.Random.value);
            CD_Manager.Random.seed = 1234;
            Assert.Equal(first, Enumerable.Range(0, 5).Select(i => CD_Manager.Random.Range(0, 1000)).ToArray());
            // At least two different draws, so a generator that repeats one value cannot pass.
            Assert.True(first.Distinct().Count() > 1);
        }
    }
}
