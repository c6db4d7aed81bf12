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
    }
}
