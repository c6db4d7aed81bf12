// A plain stand-in for the SolneVo web server: a game's server, not rebuilt.
// This file holds its in-memory state; every answer is computed from it and the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SolneVoServer
{
    public class Member
    {
        public int Mid;
        public string Username;
        public string Password;
        public string Name;
        public string Email;
        public string Country;
        public string CountryCode;
        public int MatchPoints;
        public int FreePlayPoints;
        public int RewardPoints;
        public int GamePoints;
        public int Winnings;
        public bool EspLeader;
        public bool IsAi;
        public string FacebookUser;

        public int Region => CountryCode == "US" ? 2 : 1;

        public string Avatar => "uploads/avatars/" + Mid + ".png";

        public string Avatar338 => "uploads/avatars/" + Mid + "_338.png";

        public string AvatarMini => "uploads/avatars/" + Mid + "_mini.png";

        public string Flag => "remote/img/flags-by-code/" + (CountryCode ?? "us").ToLowerInvariant() + ".png";
    }

    public class Session
    {
        public string Sid;
        public int Mid;
    }

    public class Friendship
    {
        public int A;
        public int B;
    }

    public class FriendRequestRecord
    {
        public int Id;
        public int From;
        public int To;
        public long Created;
    }

    public enum TournamentStatus
    {
        Open,
        Decided,
        Tied,
        Refunded
    }

    public class Player
    {
        public int Mid;
        public bool FeePaid;
        public int? Score;
        public int RewardPoints;
    }

    public class Tournament
    {
        public int Id;
        public int Prize;
        public bool Smart;
        public int Seed;
        public int CreatorMid;
        public List<Player> Players = new List<Player>();
        public TournamentStatus Status;
        public int WinnerMid;
        public long Created;

        public Player Find(int mid)
        {
            return Players.FirstOrDefault(p => p.Mid == mid);
        }
    }

    // Offline challenge: 1 pending, 2 accepted (the sender's turn), 3 rejected, 4 decided.
    public class ChallengeRequestRecord
    {
        public int Id;
        public int Prize;
        public int SenderMid;
        public int CompetitorMid;
        public int Seed;
        public int Status;
        public int? CompetitorScore;
        public bool SenderFeePaid;
        public bool CompetitorFeePaid;
        public int WinnerMid;
        public long Created;
        public bool RejectionShown;
    }

    public class HistoryEntry
    {
        public int Id;
        public int Mid;
        public int CompetitorMid;
        public bool Won;
        public int Prize;
        public long Completed;
    }

    public class Device
    {
        public string Hwid;
        public int Mid;
        public bool Active;
        public int Counter;
    }

    public class PushNotice
    {
        public string Id;
        public string Content;
        public List<string> Devices = new List<string>();
    }

    public class Referral
    {
        public int ReferrerMid;
        public string Ip;
        public string UserAgent;
        public string Software;
        public long Created;
    }

    public class ServerState
    {
        public List<string> GameIds = new List<string>();
        public string EarliestAllowedVersion = "1.0";
        public string MostRecentVersion = "1.0";
        public string AndroidUrl = string.Empty;
        public int NewMemberMatchPoints;
        public int NewMemberFreePlayPoints;

        // Members and AI players share one id space; AI players have IsAi set.
        public List<Member> Members = new List<Member>();
        public List<Session> Sessions = new List<Session>();
        public List<Friendship> Friendships = new List<Friendship>();
        public List<FriendRequestRecord> FriendRequests = new List<FriendRequestRecord>();
        public List<Tournament> Tournaments = new List<Tournament>();
        public List<ChallengeRequestRecord> ChallengeRequests = new List<ChallengeRequestRecord>();
        public List<HistoryEntry> History = new List<HistoryEntry>();
        public List<Device> Devices = new List<Device>();
        public List<PushNotice> Pushes = new List<PushNotice>();
        public List<Referral> Referrals = new List<Referral>();

        // Unix seconds; tests may replace it to move time on.
        public Func<long> Clock = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public int NextId = 1;
        public readonly Random Random = new Random();

        public long Now => Clock();

        public int NewId()
        {
            return NextId++;
        }

        public Member FindMember(int mid)
        {
            return Members.FirstOrDefault(m => m.Mid == mid);
        }

        public Member FindMember(string mid)
        {
            int id;
            return int.TryParse(mid, out id) ? FindMember(id) : null;
        }

        public Member FindHuman(string mid)
        {
            Member m = FindMember(mid);
            return m != null && !m.IsAi ? m : null;
        }

        public bool AreFriends(int a, int b)
        {
            return Friendships.Any(f => (f.A == a && f.B == b) || (f.A == b && f.B == a));
        }

        public List<Member> FriendsOf(int mid)
        {
            return Members.Where(m => m.Mid != mid && AreFriends(mid, m.Mid)).ToList();
        }

        public void MakeFriends(int a, int b)
        {
            if (a != b && !AreFriends(a, b))
            {
                Friendships.Add(new Friendship { A = a, B = b });
            }
        }

        public FriendRequestRecord FindFriendRequest(int from, int to)
        {
            return FriendRequests.FirstOrDefault(r => r.From == from && r.To == to);
        }

        public Session StartSession(Member m)
        {
            byte[] bytes = new byte[16];
            Random.NextBytes(bytes);
            Session s = new Session { Sid = Convert.ToHexString(bytes).ToLowerInvariant(), Mid = m.Mid };
            Sessions.Add(s);
            return s;
        }

        public int NextMemberId()
        {
            int mid = Members.Where(m => !m.IsAi).Select(m => m.Mid).DefaultIfEmpty(0).Max() + 1;
            while (FindMember(mid) != null)
            {
                mid++;
            }
            return mid;
        }

        public static ServerState Load(string path)
        {
            ServerState s = new ServerState();
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                JsonElement root = doc.RootElement;
                foreach (JsonElement g in root.GetProperty("games").EnumerateArray())
                {
                    s.GameIds.Add(g.ToString());
                }
                JsonElement v;
                if (root.TryGetProperty("version", out v))
                {
                    s.EarliestAllowedVersion = Str(v, "earliestAllowedVersion", "1.0");
                    s.MostRecentVersion = Str(v, "mostRecentVersion", "1.0");
                    s.AndroidUrl = Str(v, "androidURL", string.Empty);
                }
                if (root.TryGetProperty("newMember", out v))
                {
                    s.NewMemberMatchPoints = Int(v, "matchPoints", 0);
                    s.NewMemberFreePlayPoints = Int(v, "freePlayPoints", 0);
                }
                foreach (JsonElement e in Items(root, "members"))
                {
                    s.Members.Add(ReadMember(e, false));
                }
                foreach (JsonElement e in Items(root, "aiPlayers"))
                {
                    s.Members.Add(ReadMember(e, true));
                }
                foreach (JsonElement e in Items(root, "friendships"))
                {
                    s.MakeFriends(e[0].GetInt32(), e[1].GetInt32());
                }
            }
            return s;
        }

        static Member ReadMember(JsonElement e, bool ai)
        {
            return new Member
            {
                Mid = Int(e, "mid", 0),
                Username = Str(e, "username", string.Empty),
                Password = Str(e, "password", null),
                Name = Str(e, "name", string.Empty),
                Email = Str(e, "email", string.Empty),
                Country = Str(e, "country", "UNITED STATES"),
                CountryCode = Str(e, "countryCode", "US"),
                MatchPoints = Int(e, "matchPoints", 0),
                FreePlayPoints = Int(e, "freePlayPoints", 0),
                RewardPoints = Int(e, "rewardPoints", 0),
                GamePoints = Int(e, "gamePoints", 0),
                Winnings = Int(e, "winnings", 0),
                EspLeader = e.TryGetProperty("espLeader", out JsonElement b) && b.ValueKind == JsonValueKind.True,
                IsAi = ai
            };
        }

        static IEnumerable<JsonElement> Items(JsonElement root, string name)
        {
            JsonElement a;
            return root.TryGetProperty(name, out a) ? a.EnumerateArray() : Enumerable.Empty<JsonElement>();
        }

        static string Str(JsonElement e, string name, string def)
        {
            JsonElement v;
            return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : def;
        }

        static int Int(JsonElement e, string name, int def)
        {
            JsonElement v;
            return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : def;
        }
    }
}
