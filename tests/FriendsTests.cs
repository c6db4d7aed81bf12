/*
 * These tests check the friends screen: list paging, search by key in the list and add tabs,
 * sending, accepting, declining and canceling friend requests, and removing friends. Each test
 * logs in through a Harness, seeds or changes the server state in h.Web.State, presses buttons by
 * name, and then compares the visible UI with the server records. The helpers read the UI by
 * object name: Obj finds an object by its name and its parent's name, Text reads a label or gives
 * null when the label is hidden, and Rows joins the name labels of a list's visible rows. Answers
 * that come over the web are waited for with Expect or Until.
 */
using System.Linq;
using SolneVo;
using SolneVoServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SolneVo.Tests
{
    public class FriendsTests
    {
        static GameObject Obj(string parent, string name)
        {
            // Rows are told apart only by their parent's name (friends0, requests1...), so the
            // parent check is what picks the right button or label. First throws if no such object
            // exists.
            return Engine.AllObjects().First(go => go.name == name && go.transform.parent != null && go.transform.parent.name == parent);
        }

        static string Text(string parent, string name)
        {
            Text t = Obj(parent, name).GetComponent<Text>();
            // A hidden label gives null instead of its stale text, which lets tests assert that a
            // status line is not shown.
            return t.IsActive() ? t.text : null;
        }

        // The names the visible rows of a list show ("friendsListTab" rows friends0..7, "requeststab" rows requests0..2...)
        static string Rows(string list, string row, string nameText)
        {
            // The pattern is anchored at both ends, so row "friends" matches friends0 to friends7
            // but not friendsListTab. Hidden rows are left out, and no visible rows gives an empty
            // string.
            return string.Join(", ", Engine.AllObjects().Where(r => System.Text.RegularExpressions.Regex.IsMatch(r.name, "^" + row + "[0-9]+$") && r.transform.parent != null && r.transform.parent.name == list && r.activeInHierarchy)
                .Select(r => Obj(r.name, nameText).GetComponent<Text>().text));
        }

        // Members Fan 1..count (fanN@fans.example.com), friends of player1 when asked
        static void AddFans(Harness h, int count, bool friendsOfPlayer1)
        {
            for (int i = 1; i <= count; i++)
            {
                // Fans get member ids 21 upward. For example, a count of 8 gives ids 21 to 28, and
                // with 9 the last fan is 29.
                h.Web.State.Members.Add(new Member { Mid = 20 + i, Username = "fan" + i, Password = "fan", Name = "Fan " + i, Email = "fan" + i + "@fans.example.com", CountryCode = "US" });
                if (friendsOfPlayer1)
                {
                    // The friendship is made on the server only, so the client sees it just on its
                    // next fetch.
                    h.Web.State.MakeFriends(1, 20 + i);
                }
            }
        }

        static string Friends
        {
            get { return Rows("friendsListTab", "friends", "nameText"); }
        }

        static string Status
        {
            get { return Text("friends", "searchStatus"); }
        }

        static bool Interactable(string button)
        {
            return Obj("friends", button).GetComponent<Button>().interactable;
        }


        [Fact]
        public void FriendsListShowsEightFriendsAPageAndPagesThroughTheRest()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                AddFans(h, 8, true);
                h.Do("press main SwitchTo friends");
                // Player1 already has Player Two as a friend. The 8 fans make 9, so the first page
                // fills its 8 rows and the count reads "9 Friends".
                h.Expect(() => Friends.Split(", ").Length == 8);
                Assert.Equal("9 Friends", Text("friends", "totalFriends"));
                // No status text is shown while the list has friends.
                Assert.Null(Status);
                Assert.True(Interactable("nextButton"));
                Assert.False(Interactable("previousButton"));
                string firstPage = Friends;

                h.Do("press friends NextPage");
                // The second page holds the one friend left over. Next is disabled there, and
                // Previous is enabled.
                h.Expect(() => Friends.Split(", ").Length == 1);
                // This checks that the second page's name does not appear inside the first page's
                // joined names.
                Assert.DoesNotContain(Friends, firstPage);
                Assert.False(Interactable("nextButton"));
                Assert.True(Interactable("previousButton"));

                h.Do("press friends PreviousPage");
                // Going back must show exactly the same first page again.
                h.Expect(() => Friends == firstPage);
                Assert.False(Interactable("previousButton"));
            }
        }

        [Fact]
        public void WithoutFriendsTheListSaysSoAndTheListTabFetchesItAgain()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player4", "pass4");
                h.Do("press main SwitchTo friends");
                // Player4 has no friends, so the list is empty, the status points to the add tab,
                // and Next stays disabled.
                h.Expect(() => Status == "You have no friends yet, add friends under the ADD tab");
                Assert.Equal("0 Friends", Text("friends", "totalFriends"));
                Assert.Equal(string.Empty, Friends);
                Assert.False(Interactable("nextButton"));

                h.Web.State.MakeFriends(4, 5);
                // The friendship is added on the server after the list was loaded. Reopening the
                // List tab must fetch again to show Player Five.
                h.Do("press friends OpenSubMenu List");
                h.Expect(() => Friends == "Player Five");
                Assert.Equal("1 Friends", Text("friends", "totalFriends"));
                Assert.Null(Status);
            }
        }

        [Fact]
        public void SearchFindsFriendsInTheListTabAndOthersInTheAddTabByTheChosenKey()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                h.Do("press main SwitchTo friends");
                h.Do("type searchKey player");
                h.Do("press friends Search");
                // In the list tab, search looks only among the player's own friends, so player1
                // gets just Player Two.
                h.Expect(() => Friends == "Player Two");

                h.Do("press friends ChangeSearchKeyFriends USERNAME");
                h.Do("type searchKey two");
                h.Do("press friends Search");
                // Searching by username for "two" finds no friend, which shows that the chosen
                // key, not the display name, is what gets searched.
                h.Expect(() => Status == "No friends found with this keyword");
                Assert.Equal(string.Empty, Friends);

                h.Do("press friends OpenSubMenu Add");
                // The key name contains spaces, so it is quoted as one argument.
                h.Do("press friends ChangeSearchKeyFriends \"PUBLIC DISPLAY NAME\"");
                h.Do("type searchKey t");
                h.Do("press friends Search");
                h.Expect(() => Friends == "Player Three");
                // Add-tab rows offer a friend request, not removal.
                Assert.True(Obj("friends0", "sendFriendRequestBtn").activeSelf);
                Assert.False(Obj("friends0", "removeFriendButton").activeSelf);

                h.Do("press friends ChangeSearchKeyFriends EMAIL");
                // A partial e-mail is enough to find Player Four.
                h.Do("type searchKey player4@");
                h.Do("press friends Search");
                h.Expect(() => Friends == "Player Four");
            }
        }

        [Fact]
        public void SearchResultsBeyondAPageGoOnTheNextPage()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player3", "pass3");
                AddFans(h, 9, false);
                h.Do("press main SwitchTo friends");
                h.Do("press friends OpenSubMenu Add");
                h.Do("press friends ChangeSearchKeyFriends EMAIL");
                h.Do("type searchKey fans.example.com");
                h.Do("press friends Search");
                // All 9 fans share the e-mail domain, so the search gives 9 results: 8 on the
                // first page and 1 on the next.
                h.Expect(() => Friends.Split(", ").Length == 8);
                Assert.True(Interactable("nextButton"));

                h.Do("press friends NextPage");
                h.Expect(() => Friends.Split(", ").Length == 1);
                Assert.False(Interactable("nextButton"));
                Assert.True(Interactable("previousButton"));
            }
        }

        [Fact]
        public void FriendRequestFromASearchResultReachesTheServerAndPushesToTheReceiversDevice()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // Player3 has two devices, and only the active one should receive the push.
                h.Web.State.Devices.Add(new Device { Hwid = "phone-of-3", Mid = 3, Active = true, Counter = 1 });
                h.Web.State.Devices.Add(new Device { Hwid = "old-phone-of-3", Mid = 3, Active = false, Counter = 1 });
                h.Do("press main SwitchTo friends");
                h.Do("press friends OpenSubMenu Add");
                h.Do("type searchKey three");
                h.Do("press friends Search");
                h.Expect(() => Friends == "Player Three");

                h.Do("press friends0 SendFriendRequest");
                // The server records the request, and the row's send button hides.
                h.Expect(() => Harness.Message == "Friend Request sent to Player Three");
                Assert.NotNull(h.Web.State.FindFriendRequest(1, 3));
                Assert.False(Obj("friends0", "sendFriendRequestBtn").activeSelf);
                h.Expect(() => h.Web.State.Pushes.Count == 1);
                Assert.Equal("Player One sent you a friend request", h.Web.State.Pushes[0].Content);
                // The inactive device is left out of the push targets.
                Assert.Equal(new[] { "phone-of-3" }, h.Web.State.Pushes[0].Devices);

                h.Do("press Alerts CloseGenericMessage");
                // Searching again rebuilds the row, so its send button is back. A second send must
                // be refused by the server.
                h.Do("press friends Search");
                h.Expect(() => Friends == "Player Three");
                h.Do("press friends0 SendFriendRequest");
                h.Expect(() => Harness.Message == "Friend request already sent");
                // The refused send adds no request.
                Assert.Single(h.Web.State.FriendRequests);
                h.Wait(1);
                // The one-second wait gives any extra push time to show up. The count must still
                // be 1.
                Assert.Single(h.Web.State.Pushes);
            }
        }

        [Fact]
        public void FriendRequestFromAMatchHistoryRowMarksTheRowSent()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                long now = h.Web.State.Now;
                // Entry 900 completes now and entry 901 a minute earlier. The expected order puts
                // Player Three in row 0 and Player Four in row 1.
                h.Web.State.History.Add(new HistoryEntry { Id = 900, Mid = 1, CompetitorMid = 3, Won = true, Prize = 0, Completed = now });
                h.Web.State.History.Add(new HistoryEntry { Id = 901, Mid = 1, CompetitorMid = 4, Won = false, Prize = 0, Completed = now - 60 });
                // Player4 already has a pending request to player1, so player1's own request to
                // player4 must be refused.
                h.Web.State.FriendRequests.Add(new FriendRequestRecord { Id = 902, From = 4, To = 1, Created = now });
                h.Do("press main SwitchTo notifications");
                h.Expect(() => Rows("parentCompletedMatches", "mainMatchResults", "playerName") == "Player Three, Player Four");
                // The history row offers a friend request to a non-friend opponent.
                Assert.True(Obj("mainMatchResults0", "friendRequest").activeSelf);

                h.Do("press mainMatchResults0 SendFriendRequest");
                h.Expect(() => Harness.Message == "Friend Request sent to Player Three");
                Assert.NotNull(h.Web.State.FindFriendRequest(1, 3));
                Assert.False(Obj("mainMatchResults0", "friendRequest").activeSelf);
                // After sending, the row swaps its request button for the sent marker.
                Assert.True(Obj("mainMatchResults0", "friendRequestSent").activeSelf);

                h.Do("press mainMatchResults1 SendFriendRequest");
                h.Expect(() => Harness.Message == "Player Four already sent you a friend request");
                // No reverse request is created, and row 1 keeps its button.
                Assert.Null(h.Web.State.FindFriendRequest(1, 4));
                Assert.True(Obj("mainMatchResults1", "friendRequest").activeSelf);
            }
        }

        [Fact]
        public void IncomingRequestsAreAcceptedOrDeclinedAndOutgoingOnesCanceled()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                // This is a static switch for the rest of the test. The comment-free name says web
                // answers arrive without delay, which is as far as this code shows.
                Engine.WebAnswersAtOnce = true;
                ServerState s = h.Web.State;
                // There are two incoming requests (from 3 and 4) and one outgoing request (to 5).
                // The requests tab starts on incoming.
                s.FriendRequests.Add(new FriendRequestRecord { Id = 900, From = 3, To = 1, Created = s.Now });
                s.FriendRequests.Add(new FriendRequestRecord { Id = 901, From = 4, To = 1, Created = s.Now });
                s.FriendRequests.Add(new FriendRequestRecord { Id = 902, From = 1, To = 5, Created = s.Now });
                h.Do("press main SwitchTo friends");
                h.Do("press friends OpenSubMenu Requests");
                h.Expect(() => Rows("requeststab", "requests", "playerName") == "Player Three, Player Four");
                // Incoming rows show incoming0 (accept and decline) and hide outgoing0.
                Assert.True(Obj("requests0", "incoming0").activeSelf);
                Assert.False(Obj("requests0", "outgoing0").activeSelf);

                h.Do("press requests0 Accept");
                h.Expect(() => Harness.Message == "Player Three is now your friend");
                // Accepting makes the friendship and removes the request.
                Assert.True(s.AreFriends(1, 3));
                Assert.Null(s.FindFriendRequest(3, 1));
                // Only Player Four's row stays visible.
                Assert.Equal("Player Four", Rows("requeststab", "requests", "playerName"));

                // Rows are not renumbered after the accept. Player Four's row is still requests1,
                // while requests0 is hidden.
                h.Do("press requests1 Decline");
                h.Expect(() => Harness.Message == "Player Four Friend Request declined");
                Assert.False(s.AreFriends(1, 4));
                Assert.Null(s.FindFriendRequest(4, 1));

                // The toggle switches the tab to outgoing requests, where Player Five's row shows
                // the cancel controls.
                h.Do("press friends ToggleFriendRequest Outgoing");
                h.Expect(() => Rows("requeststab", "requests", "playerName") == "Player Five");
                Assert.True(Obj("requests0", "outgoing0").activeSelf);
                Assert.False(Obj("requests0", "incoming0").activeSelf);
                h.Do("press requests0 Cancel");
                h.Expect(() => Harness.Message == "Player Five Friend Request Canceled");
                // All three seeded requests are now gone, and canceling made no friendship.
                Assert.Empty(s.FriendRequests);
                Assert.False(s.AreFriends(1, 5));

                h.Do("press friends ToggleFriendRequest Incoming");
                // With no incoming requests left, the status says so and no rows are visible.
                h.Expect(() => Status == "No Requests Found");
                Assert.Equal(string.Empty, Rows("requeststab", "requests", "playerName"));
            }
        }

        [Fact]
        public void RemovingAFriendAsksFirstAndOnlyYesEndsTheFriendship()
        {
            using (Harness h = new Harness())
            {
                h.LogIn("player1", "pass1");
                h.Web.State.MakeFriends(1, 3);
                h.Do("press main SwitchTo friends");
                // Player Three sits in row 0 and Player Two in row 1, so friends1 below is Player
                // Two.
                h.Expect(() => Friends == "Player Three, Player Two");

                h.Do("press friends1 RemoveFriend");
                // Remove only opens the yes/no box with this question. Nothing is sent yet.
                Assert.Equal("Are you sure you want to remove Player Two from your friends list?", Text("yes_no_gameObject", "yes_no_text"));
                h.Do("press Alerts No");
                // After No, the one-second wait gives a wrongly sent removal time to land before
                // the checks.
                h.Wait(1);
                Assert.True(h.Web.State.AreFriends(1, 2));
                Assert.Equal("Player Three, Player Two", Friends);
                Assert.Null(Harness.Message);

                h.Do("press friends1 RemoveFriend");
                h.Do("press Alerts Yes");
                // Yes removes the friendship on the server and the row from the list.
                h.Expect(() => Harness.Message == "Player Two was removed from your friend list.");
                Assert.False(h.Web.State.AreFriends(1, 2));
                Assert.Equal("Player Three", Friends);

                // Player Three ended the friendship meanwhile: the server's answer is shown, the row stays
                h.Web.State.Friendships.Clear();
                h.Do("press friends0 RemoveFriend");
                h.Do("press Alerts Yes");
                h.Expect(() => Harness.Message == "You are not friends");
                // The server's refusal text is shown, and Player Three's row is kept.
                Assert.Equal("Player Three", Friends);
            }
        }
    }
}
