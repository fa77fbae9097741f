// Game server stand-in: teams of up to three, made by inviting online friends, that start a match together.
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
    const int TeamSize = 3;
    // Each member's team (one list shared by its members), and the team that last invited a client.
    readonly Dictionary<Client, List<Client>> _teams = new Dictionary<Client, List<Client>>();
    readonly Dictionary<Client, List<Client>> _teamInvites = new Dictionary<Client, List<Client>>();

    /// <summary>
    /// The client's team, itself included; just itself when it has none.
    /// </summary>
    public List<Client> TeamOf(Client c)
    {
        List<Client> team;
        return _teams.TryGetValue(c, out team) ? new List<Client>(team) : new List<Client> { c };
    }

    /// <summary>
    /// A member as the team window reads it; one who left has an empty name and role 0.
    /// </summary>
    static List<object> MemberInfo(Client c, bool left = false)
    {
        return new List<object>
        {
            new Dictionary<string, object>
            {
                { "id", c.Player.Id }, { "name", left ? string.Empty : c.Player.Props["name"] },
                { "roleID", left ? (ushort)0 : c.Player.Props["roleID"] },
            },
        };
    }

    /// <summary>
    /// id is the friend's Player entity id. The inviter's team is made on its first invite.
    /// </summary>
    void ReqInviteTeam(Client c, ServerEntity player, byte fightMode, int id)
    {
        Client friend = ClientByEntityId(id);
        if (friend == null || friend == c)
        {
            return;
        }
        List<Client> team;
        if (!_teams.TryGetValue(c, out team))
        {
            _teams[c] = team = new List<Client> { c };
        }
        _teamInvites[friend] = team;
        Call(friend, friend.Player, "OnInviteIntoTeam", fightMode, c.Player.Props["name"], c.Player.Props["roleID"]);
    }

    /// <summary>
    /// The caller leaves its team for the one that last invited it: the members get the newcomer,
    /// the newcomer gets each member.
    /// </summary>
    void ReqAcceptTeam(Client c, ServerEntity player)
    {
        List<Client> team;
        if (!_teamInvites.TryGetValue(c, out team) || team.Contains(c) || team.Count == 0)
        {
            return;
        }
        _teamInvites.Remove(c);
        if (team.Count >= TeamSize)
        {
            Msg(c, 5, "队伍已满");
            return;
        }
        LeaveTeam(c);
        foreach (Client m in team)
        {
            Call(m, m.Player, "OnMemberChange", MemberInfo(c));
        }
        Call(c, c.Player, "OnMemberChange", team.SelectMany(m => MemberInfo(m)).ToList());
        team.Add(c);
        _teams[c] = team;
    }

    void ReqLeaveTeam(Client c, ServerEntity player)
    {
        LeaveTeam(c);
    }

    /// <summary>
    /// The remaining members get the leaver's id with no name and role; the leaver has closed its
    /// team window already.
    /// </summary>
    void LeaveTeam(Client c)
    {
        List<Client> team;
        if (!_teams.TryGetValue(c, out team))
        {
            return;
        }
        _teams.Remove(c);
        team.Remove(c);
        foreach (Client m in team)
        {
            Call(m, m.Player, "OnMemberChange", MemberInfo(c, true));
        }
    }

    void OnPlayerLogoutTeam(Client c)
    {
        LeaveTeam(c);
        _teamInvites.Remove(c);
    }
}
