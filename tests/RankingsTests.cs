/*
 * Checks the rankings menu: friends first, then the Global submenu, plus the separate row for the
 * logged-in player. Rows reads only the active prefab rows as "name winnings", and Own reads the
 * player row. Each test seeds winnings in ServerState before logging in and compares both against
 * them.
 */
using System.Linq;
using SolneVo;
using SolneVoServer;
using Xunit;

namespace SolneVo.Tests
{
    public class RankingsTests
    {
        static RankingsMenu Rankings
        {
            get { return (RankingsMenu)MenuManager.Instance.rankings; }
        }

        static string[] Rows()
        {
            // Inactive prefab rows are skipped, so the array length equals the number of entries
            // shown and can be used as the load condition.
            return Rankings.prefabs.Where(p => p.isActiveAndEnabled).Select(p => p.nameText.text + " " + p.winnings.text).ToArray();
        }

        static string Own()
        {
            return Rankings.player.nameText.text + " " + Rankings.player.winnings.text;
        }

        [Fact]
        public void RankingsShowFriendsFirstThenEveryoneWithTheirWinnings()
        {
            using (Harness h = new Harness())
            {
                // Raises member 2 to $30 so they rank above member 1's $25.
                h.Web.State.FindMember(2).Winnings = 30;
                h.LogIn("player1", "pass1");
                h.Do("press main SwitchTo rankings");
                h.Expect(() => Rows().Length == 2);
                Assert.Equal(new[] { "Player Two $30", "Player One $25" }, Rows());
                // The other player's row has a challenge button, while the player's own row has
                // none and shows the "you" marker instead.
                Assert.True(Rankings.prefabs[0].challengeButton.activeSelf && !Rankings.prefabs[1].challengeButton.activeSelf && Rankings.prefabs[1].you.activeSelf);
                Assert.Equal("Player One $25", Own());

                h.Do("press rankings OpenSubMenu Global");
                h.Expect(() => Rows().Length == 3);
                Assert.Equal(new[] { "Player Two $30", "Player One $25", "Player Three $10" }, Rows());
            }
        }

        [Fact]
        public void OwnRowBelowTheTopShowsItsRankAndARowChallengesItsPlayer()
        {
            using (Harness h = new Harness())
            {
                // Member 4 at $8 becomes third among the three global rows, leaving member 5 at $5
                // below the list. Their own row therefore shows the rank "4th".
                h.Web.State.FindMember(4).Winnings = 8;
                h.LogIn("player5", "pass5");
                h.Do("press main SwitchTo rankings");
                h.Expect(() => Rows().Length == 1);
                h.Do("press rankings OpenSubMenu Global");
                h.Expect(() => Rows().Length == 3);
                Assert.Equal(new[] { "Player One $25", "Player Three $10", "Player Four $8" }, Rows());
                Assert.Equal("Player Five $5", Own());
                Assert.True(Rankings.player.rankText.IsActive());
                Assert.Equal("4th", Rankings.player.rankText.text);

                // Row 1 is Player Three. Choosing prize 0 sends a request from member 5 to member
                // 3 at prize 0.
                h.Do("press prefabs1 OfflineChallenge");
                Assert.True(Alerts.Instance.selectPrizeOffline.activeSelf);
                h.Do("press Alerts SelectOfflinePrize 0");
                h.Expect(() => Alerts.Instance.offlinerequestSent.IsActive());
                Assert.StartsWith("Challenge Request sent to Player Three", Alerts.Instance.offlinerequestSent.text);
                ChallengeRequestRecord sent = h.Web.State.ChallengeRequests.Single();
                Assert.Equal(new[] { 5, 3, 0 }, new[] { sent.SenderMid, sent.CompetitorMid, sent.Prize });
            }
        }

        [Fact]
        public void InRegion1NoWinningsAreShownAndAPlayerWithoutAnyIsNotRanked()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player2", "pass2");
                h.Do("press main SwitchTo rankings");
                h.Expect(() => Rankings.player.isActiveAndEnabled && Rows().Length == 1);
                // In region 1 the winnings text is empty, so the row ends with a trailing space.
                // Member 2 has no winnings and gets "Not Ranked Yet" instead of a rank.
                Assert.Equal(new[] { "Player One " }, Rows());
                Assert.Equal("Player Two Not Ranked Yet", Own());
            }
        }
    }
}
