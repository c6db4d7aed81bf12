// A plain stand-in for the SolneVo web server: a game's server, not rebuilt.
// This file answers the match actions: real-time and AI tournaments, smart matches
// (get matched later), offline challenge requests, match history and rankings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SolneVoServer
{
    public partial class Server
    {
        const int HistoryPageSize = 10;
        const int AiBusySeconds = 5 * 60;

        class Entry
        {
            public Member Member;
            public int Score;
            public int RewardPoints;
        }

        void RegisterTournamentActions()
        {
            sessionActions["challenge-tournament-initialize-competitors"] = InitializeCompetitors;
            sessionActions["challenge-tournament-winner-finalize"] = WinnerFinalize;
            sessionActions["challenge-tournament-refund"] = RefundTournament;
            sessionActions["challenge-tournament-winner"] = GameReportedWinner;
            sessionActions["is-ai-player-occupied"] = IsAiPlayerOccupied;
            sessionActions["get-ai-players-info"] = GetAiPlayersInfo;
            sessionActions["challenge-tournament-initialize-smart-match"] = InitializeSmartMatch;
            sessionActions["challenge-tournament-finalize-smart-match"] = FinalizeSmartMatch;
            sessionActions["challenge-tournament-history-of-unmatched"] = HistoryOfUnmatched;
            sessionActions["challenge-tournament-history-of-played"] = HistoryOfPlayed;
            sessionActions["challenge-tournament-request"] = ChallengeRequest;
            sessionActions["challenge-tournament-requests"] = ChallengeRequests;
            sessionActions["challenge-tournament-request-reject"] = RejectChallengeRequest;
            sessionActions["challenge-tournament-play"] = PlayChallengeRequest;
            sessionActions["challenge-tournament-top-winners"] = c => Rankings(c, false);
            sessionActions["challenge-tournament-top-winner-friends"] = c => Rankings(c, true);
        }

        // ---- fees, rewards and results ----

        static int Prize(Call c)
        {
            int prize = c.Int("prizeValue");
            if (prize < 0)
            {
                throw new ApiError("Invalid prize value");
            }
            return prize;
        }

        // A prize value p > 0 costs p * 60 Match Points, a practice match 1 Free Point; AI players pay nothing.
        static void CheckFee(Member m, int prize, bool caller)
        {
            if (m.IsAi)
            {
                return;
            }
            if (prize > 0 && m.MatchPoints < prize * 60)
            {
                throw new ApiError(caller ? "Not enough Match Points" : m.Name + " does not have enough Match Points");
            }
            if (prize == 0 && m.FreePlayPoints < 1)
            {
                throw new ApiError(caller ? "Not enough Free Points" : m.Name + " does not have enough Free Points");
            }
        }

        static bool TakeFee(Member m, int prize)
        {
            if (m.IsAi)
            {
                return false;
            }
            if (prize > 0)
            {
                m.MatchPoints -= prize * 60;
            }
            else
            {
                m.FreePlayPoints -= 1;
            }
            return true;
        }

        static void GiveFeeBack(Member m, int prize)
        {
            if (prize > 0)
            {
                m.MatchPoints += prize * 60;
            }
            else
            {
                m.FreePlayPoints += 1;
            }
        }

        static void Reward(Member m, int rewardPoints)
        {
            if (!m.IsAi && rewardPoints > 0)
            {
                m.RewardPoints += rewardPoints;
            }
        }

        void RefundFees(Tournament t)
        {
            foreach (Player p in t.Players.Where(p => p.FeePaid))
            {
                GiveFeeBack(State.FindMember(p.Mid), t.Prize);
                p.FeePaid = false;
            }
        }

        // The highest posted score wins, or the winner named; a shared top score is a tie, which refunds.
        void Decide(Tournament t, Player winner = null)
        {
            List<Player> scored = t.Players.Where(p => p.Score.HasValue).ToList();
            int best = scored.Max(p => p.Score.Value);
            List<Player> top = winner != null ? new List<Player> { winner } : scored.Where(p => p.Score == best).ToList();
            if (top.Count == 1)
            {
                t.Status = TournamentStatus.Decided;
                t.WinnerMid = top[0].Mid;
                PayWinner(t.WinnerMid, t.Prize);
            }
            else
            {
                t.Status = TournamentStatus.Tied;
                t.WinnerMid = 0;
                RefundFees(t);
            }
            RecordHistory(scored.Select(p => p.Mid).ToList(), t.WinnerMid, t.Prize);
        }

        void PayWinner(int mid, int prize)
        {
            Member w = State.FindMember(mid);
            if (!w.IsAi && prize > 0)
            {
                w.Winnings += prize;
            }
        }

        void RecordHistory(List<int> mids, int winner, int prize)
        {
            foreach (int a in mids.Where(a => !State.FindMember(a).IsAi))
            {
                foreach (int b in mids.Where(b => b != a))
                {
                    State.History.Add(new HistoryEntry
                    {
                        Id = State.NewId(),
                        Mid = a,
                        CompetitorMid = b,
                        Won = a == winner,
                        Prize = prize,
                        Completed = State.Now
                    });
                }
            }
        }

        bool Occupied(int mid)
        {
            return State.Tournaments.Any(t => t.Status == TournamentStatus.Open && t.Find(mid) != null
                && State.Now - t.Created < AiBusySeconds);
        }

        Tournament FindTournament(Call c)
        {
            int id;
            Tournament t = int.TryParse(c.Str("tournamentID"), out id) ? State.Tournaments.FirstOrDefault(x => x.Id == id) : null;
            if (t == null)
            {
                throw new ApiError("Tournament not found");
            }
            if (t.Find(c.Me.Mid) == null)
            {
                throw new ApiError("You are not in this tournament");
            }
            return t;
        }

        static void CheckOpen(Tournament t)
        {
            if (t.Status == TournamentStatus.Decided || t.Status == TournamentStatus.Tied)
            {
                throw new ApiError("Tournament already finalized");
            }
            if (t.Status == TournamentStatus.Refunded)
            {
                throw new ApiError("Tournament was refunded");
            }
        }

        // competitors[i] or competitors[i][id] with competitors[i][score] and competitors[i][rewardPoints]
        List<Entry> Competitors(Call c)
        {
            List<Entry> list = new List<Entry>();
            for (int i = 0; ; i++)
            {
                string key = "competitors[" + i + "]";
                string id = c.Has(key) ? c.Str(key) : c.Has(key + "[id]") ? c.Str(key + "[id]") : null;
                if (id == null)
                {
                    return list;
                }
                Member m = State.FindMember(id);
                if (m == null)
                {
                    throw new ApiError("Membership ID is outside of range.");
                }
                if (m.Mid == c.Me.Mid || list.Any(e => e.Member == m))
                {
                    throw new ApiError("Invalid competitor");
                }
                list.Add(new Entry { Member = m, Score = c.Int(key + "[score]", 0), RewardPoints = c.Int(key + "[rewardPoints]", 0) });
            }
        }

        // ---- real-time and AI matches ----

        JsonNode InitializeCompetitors(Call c)
        {
            int prize = Prize(c);
            List<Entry> competitors = Competitors(c);
            if (competitors.Count == 0)
            {
                return Error("No competitors");
            }
            CheckFee(c.Me, prize, true);
            foreach (Entry e in competitors)
            {
                if (e.Member.IsAi && Occupied(e.Member.Mid))
                {
                    return Error(e.Member.Name + " is busy in another match");
                }
                CheckFee(e.Member, prize, false);
            }
            Tournament t = new Tournament { Id = State.NewId(), Prize = prize, CreatorMid = c.Me.Mid, Created = State.Now };
            t.Players.Add(new Player { Mid = c.Me.Mid, FeePaid = TakeFee(c.Me, prize) });
            foreach (Entry e in competitors)
            {
                t.Players.Add(new Player { Mid = e.Member.Mid, FeePaid = TakeFee(e.Member, prize) });
            }
            State.Tournaments.Add(t);
            return new JsonObject { ["success"] = true, ["tournamentID"] = t.Id.ToString() };
        }

        JsonNode WinnerFinalize(Call c)
        {
            Tournament t = FindTournament(c);
            if (t.Smart)
            {
                return Error("Not a real-time tournament");
            }
            CheckOpen(t);
            int score = c.Int("score");
            List<Entry> competitors = Competitors(c);
            if (competitors.Any(e => t.Find(e.Member.Mid) == null))
            {
                return Error("Competitor is not in this tournament");
            }
            Player me = t.Find(c.Me.Mid);
            me.Score = score;
            me.RewardPoints = c.Int("rewardPoints", 0);
            Reward(c.Me, me.RewardPoints);
            foreach (Entry e in competitors)
            {
                Player p = t.Find(e.Member.Mid);
                p.Score = e.Score;
                p.RewardPoints = e.RewardPoints;
                Reward(e.Member, e.RewardPoints);
            }
            // only the winner posts this (a forfeit posts the quitter's score as 1): the caller wins
            Decide(t, me);
            return Success();
        }

        JsonNode RefundTournament(Call c)
        {
            Tournament t = FindTournament(c);
            if (t.Status == TournamentStatus.Decided)
            {
                return Error("Tournament already finalized");
            }
            if (t.Status == TournamentStatus.Refunded || t.Status == TournamentStatus.Tied)
            {
                return Success();
            }
            if (t.Smart && t.CreatorMid != c.Me.Mid)
            {
                return Error("Only the creator can cancel a smart match");
            }
            if (t.Smart && t.Players.Count > 1)
            {
                return Error("This match already has an opponent");
            }
            RefundFees(t);
            t.Status = TournamentStatus.Refunded;
            return Success();
        }

        // The game reporting a match it ran itself: with competitors, or the smart match with that seed.
        JsonNode GameReportedWinner(Call c)
        {
            int prize = Prize(c);
            int score = c.Int("score");
            int rewardPoints = c.Int("rewardPoints", 0);
            List<Entry> competitors = Competitors(c);
            if (competitors.Count == 0)
            {
                if (!c.Has("seed"))
                {
                    return Error("No competitors");
                }
                int seed = c.Int("seed");
                Tournament smart = State.Tournaments.LastOrDefault(t => t.Smart && t.Status == TournamentStatus.Open
                    && t.Seed == seed && t.Find(c.Me.Mid) != null && !t.Find(c.Me.Mid).Score.HasValue);
                if (smart == null)
                {
                    return Error("No open smart match with this seed");
                }
                PostSmartScore(smart, c.Me, score, rewardPoints);
                return Success();
            }
            Tournament g = new Tournament { Id = State.NewId(), Prize = prize, CreatorMid = c.Me.Mid, Created = State.Now };
            g.Players.Add(new Player { Mid = c.Me.Mid, Score = score, RewardPoints = rewardPoints });
            Reward(c.Me, rewardPoints);
            foreach (Entry e in competitors)
            {
                g.Players.Add(new Player { Mid = e.Member.Mid, Score = e.Score, RewardPoints = e.RewardPoints });
                Reward(e.Member, e.RewardPoints);
            }
            State.Tournaments.Add(g);
            Decide(g);
            return Success();
        }

        JsonNode IsAiPlayerOccupied(Call c)
        {
            Member ai = State.FindMember(c.Str("aiplayer"));
            if (ai == null || !ai.IsAi)
            {
                return Error("Not an AI player");
            }
            return new JsonObject { ["success"] = true, ["occupied"] = Occupied(ai.Mid) };
        }

        JsonNode GetAiPlayersInfo(Call c)
        {
            JsonArray list = new JsonArray();
            foreach (Member ai in State.Members.Where(m => m.IsAi))
            {
                JsonObject info = PlayerInfo(ai);
                info.Remove("Email");
                info.Remove("MatchPoints");
                info.Remove("FreePlayPoints");
                info.Remove("RewardPoints");
                info["Occupied"] = Occupied(ai.Mid);
                list.Add(info);
            }
            return list;
        }

        // ---- smart matches (get matched later) ----

        JsonNode InitializeSmartMatch(Call c)
        {
            int prize = Prize(c);
            CheckFee(c.Me, prize, true);
            Tournament t = State.Tournaments
                .Where(x => x.Smart && x.Status == TournamentStatus.Open && x.Prize == prize && x.CreatorMid != c.Me.Mid
                    && x.Players.Count == 1 && x.Players[0].Score.HasValue)
                .OrderBy(x => x.Created).ThenBy(x => x.Id).FirstOrDefault();
            JsonArray active = new JsonArray();
            if (t != null)
            {
                active = DeviceArray(t.CreatorMid, true);
            }
            else
            {
                t = new Tournament
                {
                    Id = State.NewId(),
                    Prize = prize,
                    Smart = true,
                    Seed = State.Random.Next(1, 100000),
                    CreatorMid = c.Me.Mid,
                    Created = State.Now
                };
                State.Tournaments.Add(t);
            }
            t.Players.Add(new Player { Mid = c.Me.Mid, FeePaid = TakeFee(c.Me, prize) });
            return new JsonObject
            {
                ["success"] = true,
                ["tournamentID"] = t.Id.ToString(),
                ["seed"] = t.Seed.ToString(),
                ["active"] = active
            };
        }

        JsonNode FinalizeSmartMatch(Call c)
        {
            Tournament t = FindTournament(c);
            if (!t.Smart)
            {
                return Error("Not a smart match");
            }
            CheckOpen(t);
            if (t.Find(c.Me.Mid).Score.HasValue)
            {
                return Error("Score already posted");
            }
            int winner = PostSmartScore(t, c.Me, c.Int("score"), c.Int("rewardPoints", 0));
            return new JsonObject { ["success"] = true, ["winner"] = winner };
        }

        // Returns the winner's member id once both scores are in, 0 while waiting or for a tie.
        int PostSmartScore(Tournament t, Member m, int score, int rewardPoints)
        {
            Player p = t.Find(m.Mid);
            p.Score = score;
            p.RewardPoints = rewardPoints;
            Reward(m, rewardPoints);
            if (t.Players.Count < 2 || t.Players.Any(x => !x.Score.HasValue))
            {
                return 0;
            }
            Decide(t);
            return t.WinnerMid;
        }

        static JsonObject PageOf(string name, JsonNode[] items, int page)
        {
            page = Math.Max(page, 1);
            return new JsonObject
            {
                [name] = new JsonArray(items.Skip((page - 1) * HistoryPageSize).Take(HistoryPageSize).ToArray()),
                ["next"] = items.Length > page * HistoryPageSize
            };
        }

        JsonNode HistoryOfUnmatched(Call c)
        {
            JsonNode[] items = State.Tournaments
                .Where(t => t.Smart && t.CreatorMid == c.Me.Mid && t.Status == TournamentStatus.Open
                    && t.Players.Count == 1 && t.Players[0].Score.HasValue)
                .OrderByDescending(t => t.Created).ThenByDescending(t => t.Id)
                .Select(t => (JsonNode)new JsonObject
                {
                    ["id"] = t.Id.ToString(),
                    ["prize"] = t.Prize.ToString(),
                    ["score"] = t.Players[0].Score.Value.ToString(),
                    ["date"] = t.Created.ToString()
                }).ToArray();
            return PageOf("matches", items, c.Int("page", 1));
        }

        JsonNode HistoryOfPlayed(Call c)
        {
            JsonNode[] items = State.History
                .Where(h => h.Mid == c.Me.Mid)
                .OrderByDescending(h => h.Completed).ThenByDescending(h => h.Id)
                .Select(h =>
                {
                    Member o = State.FindMember(h.CompetitorMid);
                    return (JsonNode)new JsonObject
                    {
                        ["won"] = h.Won ? 1 : 0,
                        ["prize"] = h.Prize.ToString(),
                        ["completeDate"] = h.Completed.ToString(),
                        ["competitor"] = new JsonObject
                        {
                            ["mid"] = o.Mid.ToString(),
                            ["name"] = o.Name,
                            ["avatar_image"] = o.Avatar,
                            ["isFriend"] = State.AreFriends(o.Mid, c.Me.Mid) ? "1" : "0",
                            ["friendRequestSent"] = State.FindFriendRequest(c.Me.Mid, o.Mid) != null ? 1 : 0
                        }
                    };
                }).ToArray();
            return PageOf("history", items, c.Int("page", 1));
        }

        // ---- offline challenges ----

        JsonNode ChallengeRequest(Call c)
        {
            int prize = Prize(c);
            Member to = OtherMember(c, "friendMid");
            if (to.Mid == c.Me.Mid)
            {
                return Error("You cannot challenge yourself");
            }
            int seed = c.Int("seed", State.Random.Next(1, 100000));
            CheckFee(c.Me, prize, true);
            ChallengeRequestRecord r = new ChallengeRequestRecord
            {
                Id = State.NewId(),
                Prize = prize,
                SenderMid = c.Me.Mid,
                CompetitorMid = to.Mid,
                Seed = seed,
                Status = 1,
                SenderFeePaid = TakeFee(c.Me, prize),
                Created = State.Now
            };
            State.ChallengeRequests.Add(r);
            return new JsonObject { ["success"] = true, ["requestID"] = r.Id.ToString() };
        }

        JsonObject ChallengeRequestJson(ChallengeRequestRecord r)
        {
            Member sender = State.FindMember(r.SenderMid);
            Member competitor = State.FindMember(r.CompetitorMid);
            Member winner = State.FindMember(r.WinnerMid);
            string[] statusNames = { "", "pending", "accepted", "rejected", "finished" };
            return new JsonObject
            {
                ["id"] = r.Id.ToString(),
                ["prize"] = r.Prize.ToString(),
                ["freePlay"] = r.Prize == 0 ? "1" : "0",
                ["mid"] = sender.Mid.ToString(),
                ["username"] = sender.Username,
                ["competitorMid"] = competitor.Mid.ToString(),
                ["competitorUsername"] = competitor.Username,
                ["status"] = r.Status,
                ["statusString"] = statusNames[r.Status],
                ["winnerID"] = r.WinnerMid.ToString(),
                ["winnerUsername"] = winner == null ? null : winner.Username,
                ["timestamp"] = r.Created.ToString(),
                ["seed"] = r.Seed.ToString(),
                ["avatarImage"] = sender.Avatar,
                ["avatarImage338"] = sender.Avatar338,
                ["competitorAvatarImage"] = competitor.Avatar,
                ["competitorAvatarImage338"] = competitor.Avatar338
            };
        }

        JsonNode ChallengeRequests(Call c)
        {
            IEnumerable<ChallengeRequestRecord> newestFirst = State.ChallengeRequests.OrderByDescending(r => r.Created).ThenByDescending(r => r.Id);
            JsonObject answer = new JsonObject
            {
                ["incoming"] = new JsonArray(newestFirst.Where(r => r.CompetitorMid == c.Me.Mid && (r.Status == 1 || r.Status == 2))
                    .Select(r => (JsonNode)ChallengeRequestJson(r)).ToArray()),
                ["outgoing"] = new JsonArray(newestFirst.Where(r => r.SenderMid == c.Me.Mid && r.Status != 4 && !(r.Status == 3 && r.RejectionShown))
                    .Select(r => (JsonNode)ChallengeRequestJson(r)).ToArray())
            };
            // the sender hears of a rejection once: the SDK keeps rejected requests in its list
            foreach (ChallengeRequestRecord r in State.ChallengeRequests.Where(r => r.SenderMid == c.Me.Mid && r.Status == 3))
            {
                r.RejectionShown = true;
            }
            return answer;
        }

        ChallengeRequestRecord FindChallengeRequest(Call c)
        {
            int id;
            ChallengeRequestRecord r = int.TryParse(c.Str("requestID"), out id) ? State.ChallengeRequests.FirstOrDefault(x => x.Id == id) : null;
            if (r == null || (r.SenderMid != c.Me.Mid && r.CompetitorMid != c.Me.Mid))
            {
                throw new ApiError("Challenge request not found");
            }
            return r;
        }

        JsonNode RejectChallengeRequest(Call c)
        {
            ChallengeRequestRecord r = FindChallengeRequest(c);
            if (r.Status != 1)
            {
                return Error("This challenge is no longer pending");
            }
            r.Status = 3;
            if (r.SenderFeePaid)
            {
                GiveFeeBack(State.FindMember(r.SenderMid), r.Prize);
                r.SenderFeePaid = false;
            }
            return Success();
        }

        // The competitor plays a pending request (status 2: the sender's turn), then the sender's score decides it.
        JsonNode PlayChallengeRequest(Call c)
        {
            ChallengeRequestRecord r = FindChallengeRequest(c);
            int score = c.Int("score");
            int rewardPoints = c.Int("rewardPoints", 0);
            if (r.CompetitorMid == c.Me.Mid && r.Status == 1)
            {
                CheckFee(c.Me, r.Prize, true);
                r.CompetitorFeePaid = TakeFee(c.Me, r.Prize);
                r.CompetitorScore = score;
                r.Status = 2;
                Reward(c.Me, rewardPoints);
                return Success();
            }
            if (r.SenderMid != c.Me.Mid || r.Status != 2)
            {
                return Error("This challenge cannot be played now");
            }
            Reward(c.Me, rewardPoints);
            r.Status = 4;
            r.WinnerMid = score > r.CompetitorScore ? r.SenderMid : score < r.CompetitorScore ? r.CompetitorMid : 0;
            if (r.WinnerMid != 0)
            {
                PayWinner(r.WinnerMid, r.Prize);
            }
            else
            {
                if (r.SenderFeePaid)
                {
                    GiveFeeBack(State.FindMember(r.SenderMid), r.Prize);
                }
                if (r.CompetitorFeePaid)
                {
                    GiveFeeBack(State.FindMember(r.CompetitorMid), r.Prize);
                }
                r.SenderFeePaid = false;
                r.CompetitorFeePaid = false;
            }
            RecordHistory(new List<int> { r.SenderMid, r.CompetitorMid }, r.WinnerMid, r.Prize);
            return Success();
        }

        // ---- rankings ----

        JsonNode Rankings(Call c, bool friendsOnly)
        {
            int limit = c.Int("limit", 10);
            limit = limit > 0 ? limit : 10;
            IEnumerable<Member> pool = friendsOnly ? State.FriendsOf(c.Me.Mid).Concat(new[] { c.Me }) : State.Members;
            List<Member> ranked = pool.Where(m => !m.IsAi && m.Winnings > 0)
                .OrderByDescending(m => m.Winnings).ThenBy(m => m.Mid).ToList();
            JsonArray list = new JsonArray();
            for (int i = 0; i < ranked.Count && i < limit; i++)
            {
                list.Add(RankJson(ranked[i], i + 1, c.Me));
            }
            int mine = ranked.IndexOf(c.Me);
            if (mine >= limit)
            {
                list.Add(RankJson(c.Me, mine + 1, c.Me));
            }
            return list;
        }

        JsonObject RankJson(Member m, int rank, Member me)
        {
            return new JsonObject
            {
                ["rank"] = rank,
                ["mid"] = m.Mid.ToString(),
                ["username"] = m.Username,
                ["name"] = m.Name,
                ["winnings"] = m.Winnings.ToString(),
                ["avatar_image"] = m.Avatar,
                ["avatar_image_338"] = m.Avatar338,
                ["country"] = m.Country,
                ["countryCode"] = m.CountryCode,
                ["countryFlag"] = m.Flag,
                ["me"] = m == me ? 1 : 0,
                ["isFriend"] = State.AreFriends(m.Mid, me.Mid) ? 1 : 0
            };
        }
    }
}
