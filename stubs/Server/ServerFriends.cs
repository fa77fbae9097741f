// Game server stand-in: friends and friend requests, the chat relay and fight challenges between friends.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
    // By player number: each one's friends, and the numbers that asked to be its friend.
    readonly Dictionary<ulong, HashSet<ulong>> _friends = new Dictionary<ulong, HashSet<ulong>>();
    readonly Dictionary<ulong, HashSet<ulong>> _friendRequests = new Dictionary<ulong, HashSet<ulong>>();
    // The challenges not answered yet: (challenger, challenged).
    readonly HashSet<Tuple<ulong, ulong>> _challenges = new HashSet<Tuple<ulong, ulong>>();

    static HashSet<ulong> SetOf(Dictionary<ulong, HashSet<ulong>> sets, ulong no)
    {
        HashSet<ulong> set;
        if (!sets.TryGetValue(no, out set))
        {
            sets[no] = set = new HashSet<ulong>();
        }
        return set;
    }

    static ulong NoOf(Client c)
    {
        return (ulong)c.Player.Props["no"];
    }

    AccountRecord AccountByNo(ulong no)
    {
        return _accounts.Values.FirstOrDefault(a => (ulong)a.Props["no"] == no);
    }

    /// <summary>
    /// A player as the game's Friend reads it; msg is a chat message from that player.
    /// </summary>
    List<object> FriendInfo(AccountRecord a, bool invite, string msg = null)
    {
        var info = new Dictionary<string, object>
        {
            { "no", a.Props["no"] }, { "name", a.Props["name"] }, { "roleID", a.Props["roleID"] },
            { "online", (byte)(ClientByNo((ulong)a.Props["no"]) != null ? 1 : 0) }, { "invite", (byte)(invite ? 1 : 0) },
        };
        if (msg != null)
        {
            info["msg"] = msg;
        }
        return new List<object> { info };
    }

    /// <summary>
    /// Sets a flag bit of the player, online or not (its Player shares the account's Props).
    /// </summary>
    void SetFlag(AccountRecord a, FlagPosition position)
    {
        ulong flag = (ulong)a.Props["switch"] | FlagBit(position);
        if (a.Client != null && a.Client.Player != null)
        {
            SetProp(a.Client.Player, "switch", flag);
        }
        else
        {
            a.Props["switch"] = flag;
        }
    }

    /// <summary>
    /// 0 and 1: OnFriends, the friends and the requests to the caller; 2: OnMatchFriends, the
    /// online friends not in a match, by Player entity id.
    /// </summary>
    void ReqFriends(Client c, ServerEntity player, byte reqType)
    {
        ulong me = NoOf(c);
        if (reqType == 2)
        {
            var online = new List<object>();
            // A friend in a match is not offered for a team.
            foreach (Client f in SetOf(_friends, me).Select(ClientByNo).Where(f => f != null && MatchOf(f) == null))
            {
                online.Add(new Dictionary<string, object> { { "id", f.Player.Id }, { "name", f.Player.Props["name"] }, { "roleID", f.Player.Props["roleID"] } });
            }
            Call(c, c.Player, "OnMatchFriends", online);
            return;
        }
        List<object> infos = SetOf(_friends, me).SelectMany(no => FriendInfo(AccountByNo(no), false))
            .Concat(SetOf(_friendRequests, me).SelectMany(no => FriendInfo(AccountByNo(no), true))).ToList();
        Call(c, c.Player, "OnFriends", infos);
    }

    /// <summary>
    /// flag 0: ask no to be a friend; 1: accept no's request; 2: reject it. A number of nobody,
    /// one's own or a friend's is ignored.
    /// </summary>
    void ReqFriendAdd(Client c, ServerEntity player, ulong no, byte flag)
    {
        ulong me = NoOf(c);
        AccountRecord other = AccountByNo(no);
        if (other == null || no == me || SetOf(_friends, me).Contains(no))
        {
            return;
        }
        Client oc = ClientByNo(no);
        switch (flag)
        {
            case 0:
                if (SetOf(_friendRequests, no).Add(me))
                {
                    SetFlag(other, FlagPosition.加好友请求);
                    if (oc != null)
                    {
                        Call(oc, oc.Player, "OnFriends", FriendInfo(c.Account, true));
                    }
                }
                break;
            case 1:
                if (SetOf(_friendRequests, me).Remove(no))
                {
                    SetOf(_friendRequests, no).Remove(me);
                    SetOf(_friends, me).Add(no);
                    SetOf(_friends, no).Add(me);
                    if (oc != null)
                    {
                        Call(oc, oc.Player, "OnFriends", FriendInfo(c.Account, false));
                    }
                }
                break;
            case 2:
                SetOf(_friendRequests, me).Remove(no);
                break;
        }
    }

    void ReqFriendDel(Client c, ServerEntity player, ulong no)
    {
        SetOf(_friends, NoOf(c)).Remove(no);
        SetOf(_friends, no).Remove(NoOf(c));
    }

    /// <summary>
    /// Relayed to the friend if online; a message to someone offline is lost.
    /// </summary>
    void ReqChatSend(Client c, ServerEntity player, ulong no, string msg)
    {
        Client oc = ClientByNo(no);
        if (oc == null || !SetOf(_friends, NoOf(c)).Contains(no))
        {
            return;
        }
        Call(oc, oc.Player, "OnFriends", FriendInfo(c.Account, false, msg));
        SetFlag(oc.Account, FlagPosition.新消息);
    }

    /// <summary>
    /// flag 1: challenge the friend no; 2: cancel it; 3: accept no's challenge (a single match of
    /// the two); 4: refuse it.
    /// </summary>
    void ReqFightWithFriend(Client c, ServerEntity player, ulong no, byte flag)
    {
        ulong me = NoOf(c);
        Client oc = ClientByNo(no);
        switch (flag)
        {
            case 1:
                if (oc != null && SetOf(_friends, me).Contains(no))
                {
                    _challenges.Add(Tuple.Create(me, no));
                    Msg(oc, 1, me + ":" + c.Player.Props["name"]);
                }
                break;
            case 2:
                _challenges.Remove(Tuple.Create(me, no));
                break;
            case 3:
                if (_challenges.Remove(Tuple.Create(no, me)) && oc != null)
                {
                    StartMatch(new List<Client> { oc, c }, FightMode.Single);
                }
                break;
            case 4:
                if (_challenges.Remove(Tuple.Create(no, me)) && oc != null)
                {
                    Msg(oc, 5, c.Player.Props["name"] + "拒绝了你的挑战");
                }
                break;
        }
    }

    void OnPlayerLogoutFriends(Client c)
    {
        ulong me = NoOf(c);
        _challenges.RemoveWhere(t => t.Item1 == me || t.Item2 == me);
    }
}
