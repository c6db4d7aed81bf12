/*
 * Exercises the notifications menu against an in-memory server state. The static helpers write
 * finished games, waiting smart matches, challenge requests and friend requests straight into
 * ServerState. Each test seeds its records, then calls Open, which logs in and waits until the
 * rows it names are filled, before comparing the menu's texts and buttons and the server records.
 * Seeding therefore has to happen before Open, and a record changed afterwards (as with the
 * opponent added in the cancel test) is seen only by the next server call. Ages are stored
 * relative to s.Now, so the secondsAgo arguments decide how old each item is shown to be.
 */
using System.Linq;
using SolneVo;
using SolneVoServer;
using UnityEngine;
using Xunit;

namespace SolneVo.Tests
{
    public class NotificationsTests
    {
        /// <summary>
        /// Reads NotificationsMenu_CD.Instance on every access instead of holding one reference, so
        /// each test sees the menu instance its own Harness created.
        /// </summary>
        static NotificationsMenu_CD Notes
        {
            get { return NotificationsMenu_CD.Instance; }
        }

        // Server records as finished games, smart matches and requests leave them
        static void Played(ServerState s, int mid, int competitor, bool won, int prize, long secondsAgo)
        {
            // Completed is s.Now minus secondsAgo, so Played(s, 1, 5, false, 0, 60) records a loss
            // finished 60 seconds earlier, which the first test expects to read "1 minute ago".
            s.History.Add(new HistoryEntry { Id = s.NewId(), Mid = mid, CompetitorMid = competitor, Won = won, Prize = prize, Completed = s.Now - secondsAgo });
        }

        /// <summary>
        /// Seeds a smart tournament created by member 1 with that member as its only player, fee
        /// paid and holding the given score. Created is back-dated by secondsAgo: the tests expect
        /// the cancel button disabled at one hour and enabled at two and three days.
        /// </summary>
        static Tournament Waiting(ServerState s, int score, long secondsAgo)
        {
            Tournament t = new Tournament { Id = s.NewId(), Prize = 1, Smart = true, CreatorMid = 1, Created = s.Now - secondsAgo };
            t.Players.Add(new SolneVoServer.Player { Mid = 1, FeePaid = true, Score = score });
            s.Tournaments.Add(t);
            return t;
        }

        /// <summary>
        /// Adds a request at Status 1 with the sender's fee already paid; the tests later expect
        /// Status 3 once a request is refused, cancelled or rejected.
        /// </summary>
        static ChallengeRequestRecord Challenge(ServerState s, int from, int to, int prize)
        {
            ChallengeRequestRecord r = new ChallengeRequestRecord { Id = s.NewId(), Prize = prize, SenderMid = from, CompetitorMid = to, Status = 1, SenderFeePaid = true, Created = s.Now };
            s.ChallengeRequests.Add(r);
            return r;
        }

        static void FriendRequest(ServerState s, int from, int to)
        {
            s.FriendRequests.Add(new FriendRequestRecord { Id = s.NewId(), From = from, To = to, Created = s.Now });
        }

        /// <summary>
        /// Logs in, switches the main menu to notifications, and waits on the caller's condition
        /// before returning, so later asserts do not read rows that are still empty.
        /// </summary>
        static void Open(Harness h, string username, string password, System.Func<bool> loaded)
        {
            h.LogIn(username, password);
            h.Do("press main SwitchTo notifications");
            h.Expect(loaded);
        }

        [Fact]
        public void NotificationsListCompletedMatchesMatchesInProgressAndRequests()
        {
            using (Harness h = new Harness())
            {
                ServerState s = h.Web.State;
                // The win against member 3 is two hours old and the loss against member 5 one
                // minute old, so the row order checked below also shows the sort order.
                Played(s, 1, 3, true, 1, 2 * 3600);
                Played(s, 1, 5, false, 0, 60);
                Waiting(s, 42, 3600);
                Challenge(s, 3, 1, 1);
                Challenge(s, 1, 5, 0);
                FriendRequest(s, 4, 1);
                Open(h, "player1", "pass1", () => Notes.notificationsCount.text == "3" && Notes.mainMatchResults[1].isActiveAndEnabled
                    && Notes.mainPendingSmartMatches[0].isActiveAndEnabled);

                // Row 0 holds the one-minute-old loss and row 1 the two-hour-old win, so completed
                // matches are listed newest first.
                MatchResult lost = Notes.mainMatchResults[0], won = Notes.mainMatchResults[1];
                Assert.Equal("Player Five 1 minute ago / Player Three 2 hours ago", lost.playerName.text + " " + lost.timeSpan.text + " / " + won.playerName.text + " " + won.timeSpan.text);
                // Only the lost match offers a rematch button.
                Assert.True(lost.rematchButton.activeSelf && !won.rematchButton.activeSelf);
                ChallengeRequestButton incoming = Notes.mainChallengeRequests[0], outgoing = Notes.mainChallengeRequests[1];
                // The incoming request carries prize 1 and the test expects "Fee: 60" for it,
                // while the outgoing request at prize 0 below is expected to show "Fee: 1".
                Assert.Equal("Match Request from player3 Fee: 60", incoming.challengeFrom.text + " " + incoming.playerName.text + " " + incoming.fee.text);
                // An incoming request offers accept and refuse but not cancel, and the outgoing
                // one on the next rows offers only cancel.
                Assert.True(incoming.acceptBtn.activeSelf && incoming.refuseBtn.activeSelf && !incoming.cancelBtn.activeSelf);
                Assert.Equal("Match Request to player5 Fee: 1", outgoing.challengeFrom.text + " " + outgoing.playerName.text + " " + outgoing.fee.text);
                Assert.True(outgoing.cancelBtn.activeSelf && !outgoing.acceptBtn.activeSelf);
                Assert.Equal("Player Four", Notes.mainFriendRequests[0].playerName.text);
                Assert.Equal("42", Notes.mainPendingSmartMatches[0].score.text);
                Assert.False(Notes.mainPendingSmartMatches[0].cancelBtn.interactable); // not a day old yet
            }
        }

        [Fact]
        public void MatchInProgressCanBeCancelledAfterADayForItsFee()
        {
            using (Harness h = new Harness())
            {
                ServerState s = h.Web.State;
                // Both matches are more than a day old, so both cancel buttons should be
                // interactable. Row 0 is the two-day-old open match, so newer waiting matches come
                // first.
                Tournament taken = Waiting(s, 30, 3 * 86400), open = Waiting(s, 42, 2 * 86400);
                int points = s.FindMember(1).MatchPoints;
                Open(h, "player1", "pass1", () => Notes.mainPendingSmartMatches[1].isActiveAndEnabled);
                Assert.True(Notes.mainPendingSmartMatches[0].cancelBtn.interactable);

                // Cancelling row 0 marks its tournament Refunded and credits member 1 with 60
                // match points, the amount checked two lines below.
                h.Do("press mainPendingSmartMatches0 Cancel");
                h.Expect(() => !Notes.mainPendingSmartMatches[0].gameObject.activeSelf);
                Assert.Equal(TournamentStatus.Refunded, open.Status);
                Assert.Equal(points + 60, s.FindMember(1).MatchPoints);

                // An opponent turned up meanwhile: the server refuses, the player is told and may try again
                taken.Players.Add(new SolneVoServer.Player { Mid = 3, FeePaid = true });
                // The three-day-old match stays at row 1 after row 0 is hidden, so the same index
                // is pressed. Its server record now has a second player.
                h.Do("press mainPendingSmartMatches1 Cancel");
                h.Expect(() => Harness.Message == "This match already has an opponent");
                Assert.True(Notes.mainPendingSmartMatches[1].isActiveAndEnabled && Notes.mainPendingSmartMatches[1].cancelBtn.interactable);
            }
        }

        [Fact]
        public void AnsweringRequestsRemovesTheirRowsAndTellsTheServer()
        {
            using (Harness h = new Harness())
            {
                ServerState s = h.Web.State;
                ChallengeRequestRecord incoming = Challenge(s, 3, 1, 1), outgoing = Challenge(s, 1, 5, 0);
                FriendRequest(s, 4, 1);
                Open(h, "player1", "pass1", () => Notes.notificationsCount.text == "3" && Notes.mainChallengeRequests[1].isActiveAndEnabled);

                // Three answers are pressed without waiting in between; the single Expect below
                // waits until the server shows both challenge records at Status 3 and the
                // friendship message has appeared.
                h.Do("press mainChallengeRequests0 RefuseChallenge");
                h.Do("press mainChallengeRequests1 CancelChallenge");
                h.Do("press mainFriendRequests0 Accept");
                h.Expect(() => Harness.Message == "Player Four is now your friend" && incoming.Status == 3 && outgoing.Status == 3);
                Assert.Equal(600 + 60, s.FindMember(3).MatchPoints); // the senders' fees given back
                // Cancelling the outgoing prize 0 request gives member 1 one free play point back,
                // the "Fee: 1" shown for such a request.
                Assert.Equal(10 + 1, s.FindMember(1).FreePlayPoints);
                Assert.True(s.AreFriends(1, 4));
                Assert.False(Notes.mainChallengeRequests[0].gameObject.activeSelf || Notes.mainChallengeRequests[1].gameObject.activeSelf || Notes.mainFriendRequests[0].gameObject.activeSelf);
                // Once every request is answered, the parent of the count text is hidden rather
                // than showing zero.
                Assert.False(Notes.notificationsCount.transform.parent.gameObject.activeSelf);
            }
        }

        [Fact]
        public void ARequestCancelledByItsSenderLeavesTheCompetitorsOpenNotifications()
        {
            using (Harness h = new Harness())
            {
                // The request goes from member 1 to member 2, and both members are logged in on
                // separate clients so the competitor's screen can be watched while the sender
                // cancels.
                ChallengeRequestRecord request = Challenge(h.Web.State, 1, 2, 0);
                h.LogIn("player1", "pass1");
                SecondPlayer other = h.LogInOther("player2", "pass2");
                other.Do("press main SwitchTo notifications");
                h.Do("press main SwitchTo notifications");
                // The wait also requires member 2 to show as online, so the cancel is sent while
                // the competitor's client is connected. The second argument of Assert.True prints
                // the other screen if the wait times out.
                Assert.True(h.Until(() => Notes.mainChallengeRequests[0].isActiveAndEnabled && MultiplayerManager.Instance.IsOnline("2")
                    && other.Screen().Contains("mainChallengeRequests0/playerName: player1")), other.Screen());

                h.Do("press mainChallengeRequests0 CancelChallenge");
                // The competitor's row must vanish from their open menu without them reopening it.
                Assert.True(h.Until(() => !other.Screen().Contains("mainChallengeRequests0")), other.Screen());
                Assert.Equal(3, request.Status);
            }
        }

        [Fact]
        public void InRegion1IncomingMoneyChallengesAreRejectedForTheSender()
        {
            using (Harness h = new Harness())
            {
                // Member 2 is a region 1 member (see StartTests). The money request from member 3
                // at prize 1 is rejected when the list loads, while the practice request from
                // member 1 at prize 0 stays at Status 1 as the only row.
                ChallengeRequestRecord money = Challenge(h.Web.State, 3, 2, 1), practice = Challenge(h.Web.State, 1, 2, 0);
                Open(h, "player2", "pass2", () => Notes.mainChallengeRequests[0].isActiveAndEnabled && money.Status == 3);
                Assert.Equal("player1", Notes.mainChallengeRequests[0].playerName.text);
                Assert.False(Notes.mainChallengeRequests[1].gameObject.activeSelf);
                Assert.Equal("1", Notes.notificationsCount.text);
                Assert.Equal(1, practice.Status);
                Assert.Equal(600 + 60, h.Web.State.FindMember(3).MatchPoints); // the fee given back
            }
        }

        [Fact]
        public void SeeMoreListsEveryItemAndBackReturnsToTheMainPanel()
        {
            using (Harness h = new Harness())
            {
                // Four losses against members 2 to 5, finished 120, 180, 240 and 300 seconds ago,
                // so Player Two is the newest and Player Five the oldest.
                for (int mid = 2; mid <= 5; mid++)
                {
                    Played(h.Web.State, 1, mid, false, 0, 60 * mid);
                }
                FriendRequest(h.Web.State, 4, 1);
                Open(h, "player1", "pass1", () => Notes.mainMatchResults[2].isActiveAndEnabled && Notes.mainFriendRequests[0].isActiveAndEnabled);

                // SeeMore hides the main panel and fills the expanded one. The expected order Two,
                // Three, Four, Five matches the newest-first order seen on the main panel.
                h.Do("press notifications SeeMore CompletedMatches");
                Assert.True(Notes.expanded.activeInHierarchy && !Notes.main.activeSelf);
                Assert.Equal(new[] { "Player Two", "Player Three", "Player Four", "Player Five" }, Expanded<MatchResult>().Select(m => m.playerName.text));
                // A second SeeMore replaces the expanded list with the friend requests; the list
                // is read after a short wait.
                h.Do("press notifications SeeMore FriendRequests");
                h.Wait(0.1f);
                Assert.Equal(new[] { "Player Four" }, Expanded<FriendRequestButton>().Select(f => f.playerName.text));

                // Going back must show the main panel's rows again, as they were before.
                h.Do("press notifications BackToMain");
                Assert.True(Notes.main.activeSelf && !Notes.expanded.activeInHierarchy);
                Assert.True(Notes.mainMatchResults[2].isActiveAndEnabled && Notes.mainFriendRequests[0].isActiveAndEnabled);
            }
        }

        /// <summary>
        /// Collects components of type T from the direct children of the expanded panel, in child
        /// order, skipping children that have no such component.
        /// </summary>
        static T[] Expanded<T>() where T : Component
        {
            Transform list = Notes.expanded.transform;
            return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<T>()).Where(c => c != null).ToArray();
        }

        [Fact]
        public void MoreDetailsShowsTheMatchAndRematchChallengesTheCompetitor()
        {
            using (Harness h = new Harness())
            {
                // A practice win (prize 0) against member 5 one minute ago and a $1 loss against
                // member 3 three hours ago, so row 0 is the win and row 1 the loss.
                Played(h.Web.State, 1, 5, true, 0, 60);
                Played(h.Web.State, 1, 3, false, 1, 3 * 3600);
                Open(h, "player1", "pass1", () => Notes.mainMatchResults[1].isActiveAndEnabled);

                DetailedMatchResult details = DetailedMatchResult.Instance;
                h.Do("press mainMatchResults0 MoreDetails");
                Assert.True(details.isActiveAndEnabled);
                Assert.Equal("Player One Player Five You Won Practice Match 1 minute ago", string.Join(" ", details.playerName.text,
                    details.competitorName.text, details.result.text, details.prize.text, details.timeSpan.text));
                h.Do("press mainMatchResults1 MoreDetails");
                // Prize 1 is shown as "$1 Match" where prize 0 was shown as "Practice Match".
                Assert.Equal("Player Three You Lost $1 Match 3 hours ago", string.Join(" ", details.competitorName.text, details.result.text, details.prize.text, details.timeSpan.text));
                h.Do("press detailedMatchResult Close");

                // Rematch opens the same offline prize picker used from the rankings. Picking 1
                // creates a request from member 1 to member 3 at prize 1, and it appears at once
                // as an outgoing row.
                h.Do("press mainMatchResults1 Rematch");
                Assert.True(Alerts.Instance.selectPrizeOffline.activeSelf);
                h.Do("press Alerts SelectOfflinePrize 1");
                h.Expect(() => Alerts.Instance.offlinerequestSent.IsActive() && Notes.mainChallengeRequests[0].isActiveAndEnabled);
                Assert.StartsWith("Challenge Request sent to Player Three", Alerts.Instance.offlinerequestSent.text);
                ChallengeRequestRecord sent = h.Web.State.ChallengeRequests.Single();
                Assert.Equal(new[] { 1, 3, 1 }, new[] { sent.SenderMid, sent.CompetitorMid, sent.Prize });
                Assert.Equal("Match Request to player3", Notes.mainChallengeRequests[0].challengeFrom.text + " " + Notes.mainChallengeRequests[0].playerName.text);
            }
        }
    }
}
