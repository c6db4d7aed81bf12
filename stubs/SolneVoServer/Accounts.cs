// A plain stand-in for the SolneVo web server: a game's server, not rebuilt.
// This file answers the account, friend, point and push-device actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SolneVoServer
{
    public partial class Server
    {
        void RegisterActions()
        {
            openActions["login"] = Login;
            openActions["register-dragon"] = RegisterDragon;
            openActions["getversioninfo"] = c => new JsonObject
            {
                ["earliestAllowedVersion"] = State.EarliestAllowedVersion,
                ["mostRecentVersion"] = State.MostRecentVersion,
                ["androidURL"] = State.AndroidUrl
            };

            sessionActions["logout"] = Logout;
            sessionActions["get-player-info"] = c => PlayerInfo(c.Me);
            sessionActions["check-region"] = c => new JsonObject
            {
                ["region"] = c.Me.Region,
                ["ipCountryFlag"] = c.Me.Flag,
                ["showAds"] = true
            };
            sessionActions["get-friends"] = GetFriends;
            sessionActions["search-friends"] = SearchFriends;
            sessionActions["filter-friends-ids"] = FilterFriendsIds;
            sessionActions["send-friend-request"] = SendFriendRequest;
            sessionActions["get-friend-requests"] = c => FriendRequestList(c.Me, true);
            sessionActions["get-sent-friend-requests"] = c => FriendRequestList(c.Me, false);
            sessionActions["accept-friend-request"] = c => AnswerFriendRequest(c, true);
            sessionActions["decline-friend-request"] = c => AnswerFriendRequest(c, false);
            sessionActions["delete-sent-friend-request"] = DeleteSentFriendRequest;
            sessionActions["unassign-friends"] = UnassignFriends;
            sessionActions["save-game-points"] = SaveGamePoints;
            sessionActions["unity-ads-clicked"] = UnityAdsClicked;
            sessionActions["purchase-mp"] = PurchaseMatchPoints;
            sessionActions["set-pushwoosh-hwid"] = c => SetDevice(c, true);
            sessionActions["unset-pushwoosh-hwid"] = c => SetDevice(c, false);
            sessionActions["get-pushwoosh-hwids"] = GetDevices;
            RegisterTournamentActions();
        }

        JsonNode Login(Call c)
        {
            string username = c.Twice("Username");
            string password = c.Twice("Password");
            Member m = State.Members.FirstOrDefault(x => !x.IsAi && x.Password != null && x.Password == password
                && (string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.Email, username, StringComparison.OrdinalIgnoreCase)));
            if (m == null || username.Length == 0)
            {
                return Error("Wrong username or password");
            }
            Session s = State.StartSession(m);
            return new JsonObject { ["sid"] = s.Sid, ["mid"] = m.Mid };
        }

        JsonNode Logout(Call c)
        {
            State.Sessions.RemoveAll(s => s.Sid == c.Str("sid"));
            return Success();
        }

        JsonNode RegisterDragon(Call c)
        {
            string token = c.Str("FacebookToken");
            Member m;
            if (token.Length > 0)
            {
                // whose token it is: the Facebook stand-in's tokens carry their user's id before a "Z"
                string user = token.Split('Z')[0];
                m = State.Members.FirstOrDefault(x => x.FacebookUser == user);
                bool before = m != null;
                if (m == null)
                {
                    m = NewMember(null, null, null);
                    m.FacebookUser = user;
                    m.Username = "fb" + m.Mid;
                    m.Name = "Facebook Player " + m.Mid;
                    Referred(c, m);
                }
                Session fs = State.StartSession(m);
                return new JsonObject
                {
                    ["success"] = true,
                    ["sid"] = fs.Sid,
                    ["MemberID"] = m.Mid.ToString(),
                    ["registeredBefore"] = before
                };
            }
            string email = c.Twice("Email").Trim();
            string password = c.Twice("Password");
            string first = c.Twice("Firstname").Trim();
            string last = c.Twice("Lastname").Trim();
            if (email.Length == 0 || password.Length == 0 || first.Length == 0 || last.Length == 0)
            {
                return Error("Please fill in all fields");
            }
            int at = email.IndexOf('@');
            if (at <= 0 || at == email.Length - 1 || email.Contains(' '))
            {
                return Error("Invalid email address");
            }
            if (State.Members.Any(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase)
                || string.Equals(x.Username, email, StringComparison.OrdinalIgnoreCase)))
            {
                return Error("This email is already registered");
            }
            m = NewMember(email, password, first + " " + last);
            Referred(c, m);
            Session s = State.StartSession(m);
            return new JsonObject { ["success"] = true, ["sid"] = s.Sid, ["mid"] = m.Mid };
        }

        Member NewMember(string email, string password, string name)
        {
            Member m = new Member
            {
                Mid = State.NextMemberId(),
                Username = email,
                Email = email ?? string.Empty,
                Password = password,
                Name = name,
                Country = "UNITED STATES",
                CountryCode = "US",
                MatchPoints = State.NewMemberMatchPoints,
                FreePlayPoints = State.NewMemberFreePlayPoints
            };
            State.Members.Add(m);
            return m;
        }

        void Referred(Call c, Member m)
        {
            Member referrer = State.FindHuman(c.Str("RefID"));
            if (referrer != null && referrer.Mid != m.Mid)
            {
                State.MakeFriends(referrer.Mid, m.Mid);
                State.Referrals.RemoveAll(r => r.Ip == c.Ip);
            }
        }

        JsonObject PlayerInfo(Member m)
        {
            return new JsonObject
            {
                ["MemberID"] = m.Mid.ToString(),
                ["Username"] = m.Username,
                ["Name"] = m.Name,
                ["Email"] = m.Email,
                ["GamePoints"] = m.GamePoints.ToString(),
                ["MatchPoints"] = m.MatchPoints.ToString(),
                ["FreePlayPoints"] = m.FreePlayPoints.ToString(),
                ["RewardPoints"] = m.RewardPoints.ToString(),
                ["ChallengeTournamentsWinnings"] = m.Winnings.ToString(),
                ["ServerTime"] = State.Now,
                ["Avatar"] = m.Avatar,
                ["AvatarMini"] = m.AvatarMini,
                ["Country"] = m.Country,
                ["CountryCode"] = m.CountryCode,
                ["CountryFlag"] = m.Flag
            };
        }

        JsonObject FriendJson(Member m, Member viewer)
        {
            return new JsonObject
            {
                ["member_id"] = m.Mid.ToString(),
                ["username"] = m.Username,
                ["email"] = m.Email,
                ["name"] = m.Name,
                ["profile_name"] = m.Name,
                ["stars"] = State.History.Count(h => h.Mid == m.Mid && h.Won).ToString(),
                ["avatar_image"] = m.Avatar,
                ["avatar_image_338"] = m.Avatar338,
                ["group_id"] = "1",
                ["is_friend"] = State.AreFriends(m.Mid, viewer.Mid) ? "1" : "0",
                ["Occupied"] = false,
                ["lastHandlingRequestsTime"] = 0
            };
        }

        static List<Member> Page(List<Member> all, int page, int limit, out int remaining)
        {
            page = Math.Max(page, 1);
            limit = limit > 0 ? limit : 10;
            remaining = Math.Max(0, all.Count - page * limit);
            return all.Skip((page - 1) * limit).Take(limit).ToList();
        }

        static List<Member> ByName(IEnumerable<Member> members)
        {
            return members.OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase).ThenBy(m => m.Mid).ToList();
        }

        JsonArray FriendArray(IEnumerable<Member> members, Member viewer)
        {
            return new JsonArray(members.Select(m => (JsonNode)FriendJson(m, viewer)).ToArray());
        }

        JsonNode GetFriends(Call c)
        {
            List<Member> all = ByName(State.FriendsOf(c.Me.Mid));
            int remaining;
            List<Member> page = Page(all, c.Int("page", 1), c.Int("limit", 10), out remaining);
            return new JsonObject
            {
                ["friends"] = FriendArray(page, c.Me),
                ["next_friends"] = remaining,
                ["total_friends"] = all.Count.ToString()
            };
        }

        JsonNode SearchFriends(Call c)
        {
            string kwd = c.Twice("kwd").Trim();
            string by = c.Str("by");
            string isFriend = c.Str("isfriend");
            Func<string, bool> hit = s => s != null && s.IndexOf(kwd, StringComparison.OrdinalIgnoreCase) >= 0;
            IEnumerable<Member> found = State.Members.Where(m => !m.IsAi && m.Mid != c.Me.Mid);
            switch (by)
            {
                case "name":
                    found = found.Where(m => hit(m.Name));
                    break;
                case "username":
                    found = found.Where(m => hit(m.Username));
                    break;
                case "email":
                    found = found.Where(m => hit(m.Email));
                    break;
                case "all":
                case "":
                    found = found.Where(m => hit(m.Name) || hit(m.Username) || hit(m.Email));
                    break;
                default:
                    return Error("Invalid search field");
            }
            if (isFriend == "y")
            {
                found = found.Where(m => State.AreFriends(m.Mid, c.Me.Mid));
            }
            else if (isFriend == "n")
            {
                found = found.Where(m => !State.AreFriends(m.Mid, c.Me.Mid));
            }
            int remaining;
            List<Member> page = Page(ByName(found), c.Int("page", 1), c.Int("limit", 10), out remaining);
            return new JsonObject { ["friends"] = FriendArray(page, c.Me), ["next_friends"] = remaining };
        }

        JsonNode FilterFriendsIds(Call c)
        {
            HashSet<string> ids = new HashSet<string>(c.Str("ids").Split(',').Select(s => s.Trim()));
            IEnumerable<Member> friends = State.FriendsOf(c.Me.Mid).Where(m => ids.Contains(m.Mid.ToString()));
            return new JsonObject { ["friends"] = FriendArray(friends, c.Me) };
        }

        Member OtherMember(Call c, string field)
        {
            Member m = State.FindHuman(c.Str(field));
            if (m == null)
            {
                throw new ApiError("Membership ID is outside of range.");
            }
            return m;
        }

        JsonNode SendFriendRequest(Call c)
        {
            Member to = OtherMember(c, "friendID");
            if (to.Mid == c.Me.Mid)
            {
                return Error("You cannot send a friend request to yourself");
            }
            if (State.AreFriends(to.Mid, c.Me.Mid))
            {
                return Error("You are already friends");
            }
            if (State.FindFriendRequest(c.Me.Mid, to.Mid) != null)
            {
                return Error("Friend request already sent");
            }
            if (State.FindFriendRequest(to.Mid, c.Me.Mid) != null)
            {
                return Error(to.Name + " already sent you a friend request");
            }
            State.FriendRequests.Add(new FriendRequestRecord { Id = State.NewId(), From = c.Me.Mid, To = to.Mid, Created = State.Now });
            return new JsonObject { ["result"] = true };
        }

        JsonNode FriendRequestList(Member me, bool incoming)
        {
            JsonArray list = new JsonArray();
            foreach (FriendRequestRecord r in State.FriendRequests.Where(r => incoming ? r.To == me.Mid : r.From == me.Mid))
            {
                Member other = State.FindMember(incoming ? r.From : r.To);
                list.Add(new JsonObject
                {
                    ["request_id"] = r.Id.ToString(),
                    ["member_id"] = other.Mid.ToString(),
                    ["username"] = other.Username,
                    ["name"] = other.Name,
                    ["avatar_image"] = other.Avatar,
                    ["avatar_image_338"] = other.Avatar338
                });
            }
            return new JsonObject { ["requests"] = list };
        }

        JsonNode AnswerFriendRequest(Call c, bool accept)
        {
            Member from = OtherMember(c, "friendID");
            FriendRequestRecord r = State.FindFriendRequest(from.Mid, c.Me.Mid);
            if (r == null)
            {
                return Error("There is no friend request from this member");
            }
            State.FriendRequests.Remove(r);
            if (accept)
            {
                State.MakeFriends(from.Mid, c.Me.Mid);
            }
            return Success();
        }

        JsonNode DeleteSentFriendRequest(Call c)
        {
            Member to = OtherMember(c, "friendID");
            FriendRequestRecord r = State.FindFriendRequest(c.Me.Mid, to.Mid);
            if (r == null)
            {
                return Error("There is no friend request to this member");
            }
            State.FriendRequests.Remove(r);
            return Success();
        }

        JsonNode UnassignFriends(Call c)
        {
            Member other = OtherMember(c, "friendMid");
            if (State.Friendships.RemoveAll(f => (f.A == other.Mid && f.B == c.Me.Mid) || (f.A == c.Me.Mid && f.B == other.Mid)) == 0)
            {
                return Error("You are not friends");
            }
            return Success();
        }

        JsonNode SaveGamePoints(Call c)
        {
            int value = c.Int("Value");
            switch (c.Str("Type"))
            {
                case "GamePoints":
                    c.Me.GamePoints += value;
                    break;
                case "RewardPoints":
                    c.Me.RewardPoints += value;
                    break;
                default:
                    return Error("Invalid point type");
            }
            return new JsonObject { ["result"] = true };
        }

        JsonNode UnityAdsClicked(Call c)
        {
            if (c.Str("DeviceID").Length == 0)
            {
                return Error("Missing device ID");
            }
            c.Me.FreePlayPoints += 1;
            return Success();
        }

        JsonNode PurchaseMatchPoints(Call c)
        {
            int amount = c.Int("amount");
            if (amount <= 0)
            {
                return Error("Invalid amount");
            }
            if (!AllowPurchases)
            {
                return Error("Payment could not be verified");
            }
            c.Me.MatchPoints += amount;
            return Success();
        }

        JsonNode SetDevice(Call c, bool active)
        {
            string hwid = c.Str("hwid").Trim();
            if (hwid.Length == 0)
            {
                return Error("Missing hwid");
            }
            Device d = State.Devices.FirstOrDefault(x => x.Hwid == hwid);
            if (!active)
            {
                if (d == null || d.Mid != c.Me.Mid)
                {
                    return Error("Unknown device");
                }
                d.Active = false;
                return Success();
            }
            if (d == null)
            {
                d = new Device { Hwid = hwid };
                State.Devices.Add(d);
            }
            d.Counter = d.Mid == c.Me.Mid ? d.Counter + 1 : 1;
            d.Mid = c.Me.Mid;
            d.Active = true;
            return Success();
        }

        JsonArray DeviceArray(int mid, bool active)
        {
            return new JsonArray(State.Devices.Where(d => d.Mid == mid && d.Active == active)
                .Select(d => (JsonNode)new JsonObject { ["hwid"] = d.Hwid, ["counter"] = d.Counter.ToString() }).ToArray());
        }

        JsonNode GetDevices(Call c)
        {
            Member m = OtherMember(c, "memberID");
            return new JsonObject
            {
                ["success"] = true,
                ["active"] = DeviceArray(m.Mid, true),
                ["inactive"] = DeviceArray(m.Mid, false)
            };
        }
    }
}
