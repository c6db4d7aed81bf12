using System.Linq;
using SolneVo;
using SolneVo.Example;
using UnityEngine;
using Xunit;

namespace SolneVo.Tests
{
    public class RealTimeTests
    {
        static DemoGame Game
        {
            get { return (DemoGame)MenuManager.Instance.game; }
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
                Assert.True(h.Until(() => MultiplayerManager.Instance.lobbyFields.friends.Any(f => f.member_id == "2")));

                h.Do("press lobby ChallengeFriend 2 \"Player Two\" false");
                h.Do("press Alerts SelectOnlinePrize 0");
                Assert.True(h.Until(() => other.Screen().Contains("You received Practice Challenge Request by Player One")), other.Screen());
                other.Do("press Alerts AcceptOnlineChallenge");
                Assert.True(h.Until(() => Game.timeLeft.text.StartsWith("Time") && other.Screen().Contains("game/timeLeft: Time")), h.Player.Screen() + "\n" + other.Screen());

                h.Do("press game Tap");
                h.Do("press game Tap");
                other.Do("press game Tap");
                Assert.True(h.Until(() => PlacedMenu.Instance.isActiveAndEnabled && PlacedMenu.Instance.cash.text == "Practice Won!"), h.Player.Screen());
                Assert.True(h.Until(() => other.Screen().Contains("placed")), other.Screen());
            }
        }
    }
}
