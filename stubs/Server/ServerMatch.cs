// Game server stand-in: matches. Starting one (single: up to 6 players, teamID 0; team: four teams
// of 3, teamID 1..4; AI players fill, plus kids and giants steered by a human client through "cid"),
// the relay of coordinates, fight commands and targets, the rules those commands imply (hats,
// resets, haters, energy, score, food, bonus scores), and the end after MatchSeconds or, in team
// mode, at TeamWinScore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

public partial class GameServer
{
    const int SinglePlayers = 6, TeamPlayers = 3, Teams = 4, Kids = 4, Giants = 2;
    const int HitScore = 10, KidScore = 3, GiantScore = 5, ResetBonus = 20, StreakBonus = 30, Streak = 6;
    const int HitFood = 3, KidFood = 2, GiantFood = 5;
    // Seconds: a hit player's invincibility (PlayerController.BeHit), a reset's (Death), a hit kid's
    // absence (RemoveKid), a hit giant's run.
    const double HitSafe = 2, ResetSafe = 3.5, KidAway = 6, GiantAway = 1.5;
    static readonly int[] RankCoins = { 30, 20, 10 };

    /// <summary>
    /// What the server keeps of an entity in a match beside its properties.
    /// </summary>
    class Fighter
    {
        /// <summary>
        /// The last two players who hit this one, the latest last.
        /// </summary>
        public readonly List<int> Haters = new List<int>();
        /// <summary>
        /// Hits on players since this one was last hit.
        /// </summary>
        public int Streak;
        /// <summary>
        /// Until then a hit does not count (invincible, a kid away, a giant running).
        /// </summary>
        public DateTime Safe;
        /// <summary>
        /// This player's thrown brick has not hit anything yet.
        /// </summary>
        public bool Brick;
    }

    class Match
    {
        public FightMode Mode;
        public List<Client> Humans;
        /// <summary>
        /// The humans' players first, then AI players, kids and giants.
        /// </summary>
        public readonly List<ServerEntity> Entities = new List<ServerEntity>();
        public readonly Dictionary<int, Fighter> Fighters = new Dictionary<int, Fighter>();
        public Timer Timer;

        public ServerEntity Find(int id)
        {
            return Entities.FirstOrDefault(e => e.Id == id);
        }
    }

    readonly List<Match> _matches = new List<Match>();

    Match MatchOf(Client c)
    {
        return _matches.FirstOrDefault(m => m.Humans.Contains(c));
    }

    static bool IsFighter(ServerEntity e)
    {
        return e != null && (e.ClassName == "Player" || e.ClassName == "AIPlayer");
    }

    static byte TeamOfEntity(ServerEntity e) { return (byte)e.Props["teamID"]; }
    static int Score(ServerEntity e) { return (ushort)e.Props["score"]; }
    static int Hats(ServerEntity e) { return (ushort)e.Props["dieCount"] * 3 + (byte)e.Props["hat"]; }

    /// <summary>
    /// The caller's team (TeamOf) starts a match in that mode.
    /// </summary>
    void ReqBeginFight(Client c, ServerEntity player, byte mode)
    {
        StartMatch(TeamOf(c), (FightMode)mode);
    }

    /// <summary>
    /// In team mode each human's TeamOf (among these humans) is one team. When a human is already in
    /// a match, the mode is unknown or the humans are too many, each of them gets message 8 instead.
    /// </summary>
    public void StartMatch(List<Client> humans, FightMode mode)
    {
        var teams = new List<List<Client>>();
        foreach (Client h in humans.Where(h => !teams.Any(t => t.Contains(h))))
        {
            teams.Add(TeamOf(h).Where(x => humans.Contains(x) && !teams.Any(t => t.Contains(x))).ToList());
        }
        if (humans.Count == 0 || humans.Any(h => h.Player == null || MatchOf(h) != null)
            || !(mode == FightMode.Single && humans.Count <= SinglePlayers
                || mode == FightMode.Team && teams.Count <= Teams && teams.All(t => t.Count <= TeamPlayers)))
        {
            foreach (Client h in humans.Where(h => h.Player != null))
            {
                Msg(h, 8, "没有匹配到对手");
            }
            return;
        }
        var m = new Match { Mode = mode, Humans = humans.ToList() };
        foreach (Client h in humans.Where(_teams.ContainsKey))
        {
            // The clients close their team windows as the match starts: the team ends, and its
            // invites with it.
            _teams[h].Clear();
            _teams.Remove(h);
        }
        ServerEntity starter = humans[0].Player;
        for (int t = 0; t < (mode == FightMode.Single ? 1 : Teams); t++)
        {
            List<Client> group = mode == FightMode.Single ? humans : t < teams.Count ? teams[t] : new List<Client>();
            AddPlayers(m, group, mode == FightMode.Single ? SinglePlayers : TeamPlayers, (byte)(mode == FightMode.Single ? 0 : t + 1), starter);
        }
        for (int i = 0; i < Kids + Giants; i++)
        {
            m.Entities.Add(CreateEntity(i < Kids ? "Kid" : "Giant", new Dictionary<string, object> { { "cid", starter.Id } }));
        }
        foreach (ServerEntity e in m.Entities)
        {
            m.Fighters[e.Id] = new Fighter();
        }
        _matches.Add(m);
        m.Timer = new Timer(o =>
        {
            lock (Sync)
            {
                if (_matches.Contains(m))
                {
                    EndMatch(m);
                }
            }
        }, null, Settings.MatchSeconds * 1000, Timeout.Infinite);
        foreach (Client h in m.Humans)
        {
            Call(h, h.Player, "OnLeftTime", (ushort)Settings.MatchSeconds);
            EnterSpace(h, h.Player);
            foreach (ServerEntity e in m.Entities)
            {
                Show(h, e);
            }
            EnterWorld(h, h.Player);
            foreach (ServerEntity e in m.Entities.Where(e => e != h.Player))
            {
                EnterWorld(h, e);
            }
        }
        Console.WriteLine("match " + mode + ": " + string.Join(", ", humans.Select(h => h.Player.Props["no"])) + ", " + m.Entities.Count + " entities");
    }

    /// <summary>
    /// The humans' players, reset for the match, then AI players up to count, all in that team. An
    /// AI player has every property of the starter's player, and the starter steers it.
    /// </summary>
    void AddPlayers(Match m, List<Client> humans, int count, byte team, ServerEntity starter)
    {
        var players = humans.Select(h => h.Player).ToList();
        List<RoleConfig> roles = Settings.Game.RoleConfigs;
        while (players.Count < count)
        {
            int n = m.Entities.Concat(players).Count(e => e.ClassName == "AIPlayer") + 1;
            players.Add(CreateEntity("AIPlayer", new Dictionary<string, object>(starter.Props)
            {
                ["name"] = "AI" + n, ["no"] = 0UL, ["coins"] = 0U, ["headIcon"] = string.Empty, ["switch"] = 0UL,
                ["roleID"] = (ushort)roles[n % roles.Count].Id, ["cid"] = starter.Id,
            }));
        }
        foreach (ServerEntity p in players)
        {
            SetProp(p, "score", (ushort)0);
            SetProp(p, "killCount", (ushort)0);
            SetProp(p, "dieCount", (ushort)0);
            SetProp(p, "coinsCur", 0);
            SetProp(p, "energy", (byte)0);
            SetProp(p, "hat", (byte)0);
            SetProp(p, "teamID", team);
        }
        m.Entities.AddRange(players);
    }

    /// <summary>
    /// A moving player's coordinates, to the other clients of its match.
    /// </summary>
    void ReqSendCoord(Client c, ServerEntity e, short x, short y, short speed, short angle)
    {
        Match m = MatchOf(c);
        if (m != null && m.Entities.Contains(e))
        {
            foreach (Client h in m.Humans.Where(h => h != c))
            {
                Call(h, e, "OnNewCoord", x, y, speed, angle);
            }
        }
    }

    /// <summary>
    /// The new target of an AI player, kid or giant, to every client of its match.
    /// </summary>
    void ReqSetTarget(Client c, ServerEntity e, short x, short y, int targetID)
    {
        Match m = MatchOf(c);
        if (m != null && m.Entities.Contains(e))
        {
            CallAll(e, "OnTarget", x, y, targetID);
        }
    }

    /// <summary>
    /// A player's action or what its client saw it hit, p1 the id of the other side. What counts
    /// goes back to every client of the match as OnFightCmd on the actor; what does not is dropped.
    /// </summary>
    void ReqFightCmd(Client c, ServerEntity actor, byte cmd, int p1, int p2)
    {
        Match m = MatchOf(c);
        if (m == null || !IsFighter(actor) || !m.Entities.Contains(actor))
        {
            return;
        }
        ServerEntity other = m.Find(p1);
        Fighter f = other == null ? null : m.Fighters[other.Id];
        switch ((FightCmd)cmd)
        {
            case FightCmd.Attack:
            case FightCmd.Teleport:
                Cmd(actor, (FightCmd)cmd, p1, p2);
                break;
            case FightCmd.ThrowBrick:
                m.Fighters[actor.Id].Brick = true;
                SetProp(actor, "energy", (byte)0);
                Cmd(actor, FightCmd.ThrowBrick, 0, 0);
                break;
            case FightCmd.HitBrick:
            case FightCmd.BeHitByBrick:
                // One brick hits once: p1 is its thrower.
                if (IsFighter(other) && other != actor && f.Brick)
                {
                    f.Brick = false;
                    Cmd(actor, (FightCmd)cmd, p1, 0);
                }
                break;
            case FightCmd.BeHitByKid:
                if (other != null && other.ClassName == "Kid" && Away(f, KidAway))
                {
                    Cmd(actor, FightCmd.BeHitByKid, p1, 0);
                }
                break;
            case FightCmd.HitKid:
            case FightCmd.HitGiant:
                bool kid = (FightCmd)cmd == FightCmd.HitKid;
                if (other != null && other.ClassName == (kid ? "Kid" : "Giant") && Away(f, kid ? KidAway : GiantAway))
                {
                    Cmd(actor, (FightCmd)cmd, p1, kid ? KidFood : GiantFood);
                    AddScore(actor, kid ? KidScore : GiantScore);
                }
                break;
            case FightCmd.HitSomeOne:
                byte team = TeamOfEntity(actor);
                if (IsFighter(other) && other != actor && !(team > 0 && team == TeamOfEntity(other)) && Away(f, HitSafe))
                {
                    Cmd(actor, FightCmd.HitSomeOne, p1, HitFood);
                    AddScore(actor, HitScore);
                    HitPlayer(m, actor, other);
                }
                break;
        }
        if (m.Mode == FightMode.Team && m.Entities.Where(IsFighter).GroupBy(TeamOfEntity).Any(g => g.Sum(Score) >= Settings.TeamWinScore))
        {
            EndMatch(m);
        }
    }

    /// <summary>
    /// False while the entity is safe from hits; else it is safe for the seconds from now.
    /// </summary>
    static bool Away(Fighter f, double seconds)
    {
        if (DateTime.UtcNow < f.Safe)
        {
            return false;
        }
        f.Safe = DateTime.UtcNow.AddSeconds(seconds);
        return true;
    }

    void Cmd(ServerEntity e, FightCmd cmd, int p1, int p2)
    {
        CallAll(e, "OnFightCmd", (byte)cmd, p1, p2);
    }

    /// <summary>
    /// Score and killCount for a hit (and the hitter's sword grows with killCount).
    /// </summary>
    void AddScore(ServerEntity e, int score)
    {
        SetProp(e, "score", (ushort)(Score(e) + score));
        SetProp(e, "killCount", (ushort)((ushort)e.Props["killCount"] + 1));
    }

    void Bonus(ServerEntity e, int score)
    {
        SetProp(e, "score", (ushort)(Score(e) + score));
        Cmd(e, FightCmd.GetBonusScore, score, e.Id);
    }

    /// <summary>
    /// The victim gets a hat and the attacker as its latest hater; the third hat is a reset at a new
    /// place. Ending a streak of Streak hits, and a reset, give the attacker a bonus.
    /// </summary>
    void HitPlayer(Match m, ServerEntity attacker, ServerEntity victim)
    {
        Fighter a = m.Fighters[attacker.Id], v = m.Fighters[victim.Id];
        a.Haters.Remove(victim.Id);
        v.Haters.Remove(attacker.Id);
        v.Haters.Add(attacker.Id);
        if (v.Haters.Count > 2)
        {
            v.Haters.RemoveAt(0);
        }
        Cmd(victim, FightCmd.RefreshHaters, v.Haters[0], v.Haters.Count > 1 ? v.Haters[1] : 0);
        if (v.Streak >= Streak)
        {
            Bonus(attacker, StreakBonus);
        }
        v.Streak = 0;
        a.Streak++;
        byte hat = (byte)((byte)victim.Props["hat"] + 1);
        if (hat < 3)
        {
            SetProp(victim, "hat", hat);
            return;
        }
        v.Haters.Clear();
        v.Safe = DateTime.UtcNow.AddSeconds(ResetSafe);
        SetProp(victim, "dieCount", (ushort)((ushort)victim.Props["dieCount"] + 1));
        SetProp(victim, "hat", (byte)0);
        Cmd(victim, FightCmd.PlayerReset, Random.Shared.Next(-3200, 3201), Random.Shared.Next(-2500, 2501));
        Bonus(attacker, ResetBonus);
    }

    /// <summary>
    /// Coins by rank (single: each player's, by score, then fewer hats; team: its team's), then for
    /// each human OnFightEnd, every entity leaving its world, and its player leaving the space.
    /// The other humans' players go from its client; the match's own entities are destroyed.
    /// </summary>
    void EndMatch(Match m)
    {
        _matches.Remove(m);
        m.Timer.Dispose();
        List<ServerEntity> players = m.Entities.Where(IsFighter).ToList();
        Func<ServerEntity, Tuple<int, int, int>> key = p => Tuple.Create(-Score(p), Hats(p), p.Id);
        if (m.Mode == FightMode.Team)
        {
            key = p =>
            {
                var team = players.Where(o => TeamOfEntity(o) == TeamOfEntity(p)).ToList();
                return Tuple.Create(-team.Sum(Score), team.Sum(Hats), (int)TeamOfEntity(p));
            };
        }
        var ranks = players.Select(key).Distinct().OrderBy(k => k).ToList();
        foreach (ServerEntity p in players)
        {
            int rank = ranks.IndexOf(key(p));
            int coins = rank < RankCoins.Length ? RankCoins[rank] : 0;
            SetProp(p, "coinsCur", coins);
            if (p.Owner != null && coins > 0)
            {
                AddCoins(p, coins);
            }
        }
        foreach (Client h in m.Humans)
        {
            Call(h, h.Player, "OnFightEnd");
            foreach (ServerEntity e in m.Entities)
            {
                LeaveWorld(h, e);
            }
            LeaveSpace(h, h.Player);
        }
        foreach (Client h in m.Humans)
        {
            foreach (ServerEntity e in m.Entities.Where(e => e.Owner != null && e.Owner != h))
            {
                Hide(h, e);
            }
        }
        foreach (ServerEntity e in m.Entities.Where(e => e.Owner == null))
        {
            DestroyEntity(e);
        }
        Console.WriteLine("match " + m.Mode + " ended: " + string.Join(", ", players.Select(p => p.Props["name"] + " " + p.Props["score"])));
    }

    /// <summary>
    /// A human leaving mid-match leaves the others' worlds; what it steered goes to another human.
    /// The last one out ends the match without results.
    /// </summary>
    void OnPlayerLogoutMatch(Client c)
    {
        Match m = MatchOf(c);
        if (m == null)
        {
            return;
        }
        m.Humans.Remove(c);
        m.Entities.Remove(c.Player);
        foreach (ServerEntity e in m.Entities)
        {
            e.Clients.Remove(c);
        }
        foreach (Client h in m.Humans)
        {
            LeaveWorld(h, c.Player);
        }
        if (m.Humans.Count == 0)
        {
            _matches.Remove(m);
            m.Timer.Dispose();
            foreach (ServerEntity e in m.Entities)
            {
                DestroyEntity(e);
            }
            return;
        }
        foreach (ServerEntity e in m.Entities.Where(e => e.Owner == null && (int)e.Props["cid"] == c.Player.Id))
        {
            SetProp(e, "cid", m.Humans[0].Player.Id);
        }
    }
}
