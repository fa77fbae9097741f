// Game server stand-in: accounts, login, the Player handed to the client, ping and heartbeat.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

/// <summary>
/// An account and its player's lasting properties (the Player entity's Props).
/// </summary>
public class AccountRecord
{
    public string Name, Password;
    public Dictionary<string, object> Props;
    /// <summary>
    /// The client that holds the account now, or null.
    /// </summary>
    public GameServer.Client Client;
    /// <summary>
    /// As TaskReward.Accept: 1 the reward can be taken, 2 taken.
    /// </summary>
    public int Task = 1;
    /// <summary>
    /// The day the daily coins were last offered.
    /// </summary>
    public DateTime DailyDay;
}

public partial class GameServer
{
    readonly Dictionary<string, AccountRecord> _accounts = new Dictionary<string, AccountRecord>();
    ulong _lastNo = 10000;

    public static ulong FlagBit(FlagPosition position)
    {
        return 1UL << ((int)position - 1);
    }

    AccountRecord NewAccount(string name, string password)
    {
        ulong no = ++_lastNo;
        var a = new AccountRecord { Name = name, Password = password };
        a.Props = new Dictionary<string, object>
        {
            { "name", "玩家" + no }, { "no", no }, { "coins", (uint)Settings.StartCoins }, { "headIcon", string.Empty },
            { "switch", FlagBit(FlagPosition.新公告) | FlagBit(FlagPosition.完成任务) },
            { "score", (ushort)0 }, { "killCount", (ushort)0 }, { "dieCount", (ushort)0 }, { "coinsCur", 0 },
            { "energy", (byte)0 }, { "hat", (byte)0 }, { "teamID", (byte)0 },
            { "roleGetFlag1", 1UL }, { "roleGetFlag2", 0UL }, { "roleGetFlag3", 0UL }, { "roleGetFlag4", 0UL },
            { "roleID", (ushort)1 }, { "cid", 0 },
        };
        _accounts[name] = a;
        return a;
    }

    /// <summary>
    /// Answers createAccountResult: 0 made, 1 the name is taken, 2 not English letters and digits.
    /// </summary>
    void CreateAccount(Client c, string name, string password, string data)
    {
        ushort code = !Regex.IsMatch(name, "^[A-Za-z0-9]+$") ? (ushort)2 : _accounts.ContainsKey(name) ? (ushort)1 : (ushort)0;
        if (code == 0)
        {
            NewAccount(name, password);
        }
        Send(c, "createAccountResult", code);
        Console.WriteLine("create account " + name + ": " + (code == 0 ? "ok" : code == 1 ? "taken" : "bad name"));
    }

    /// <summary>
    /// A WeChat login makes its account the first time. An account logged in on another client
    /// moves here; the other client keeps its connection and gets no more answers.
    /// </summary>
    void Login(Client c, string name, string password, string data)
    {
        AccountRecord a;
        if (!_accounts.TryGetValue(name, out a) && data.StartsWith("wechat"))
        {
            a = NewAccount(name, password);
        }
        if (a == null || a.Password != password)
        {
            Send(c, "loginResult", (ushort)1);
            Console.WriteLine("login refused: " + name);
            return;
        }
        Release(c);
        if (a.Client != null)
        {
            Release(a.Client);
        }
        a.Client = c;
        c.Account = a;
        c.AccountEntity = CreateEntity("Account", new Dictionary<string, object>(), c);
        Show(c, c.AccountEntity);
        Send(c, "loginResult", (ushort)0);
        Console.WriteLine("login " + name + ", No " + a.Props["no"] + " (client " + c.Id + ")");
    }

    /// <summary>
    /// The client's version is kept; the client gets its Player in place of the Account, then
    /// OnPlayerInfo (the fields of the game's PlayerInfo).
    /// </summary>
    void LogDeviceInfoToServer(Client c, ServerEntity account, int version)
    {
        c.Version = version;
        AccountRecord a = c.Account;
        if (a.DailyDay != DateTime.Today)
        {
            a.DailyDay = DateTime.Today;
            a.Props["switch"] = (ulong)a.Props["switch"] | FlagBit(FlagPosition.新奖励);
        }
        c.Player = CreateEntity("Player", a.Props, c);
        Show(c, c.Player);
        DestroyEntity(account);
        c.AccountEntity = null;
        Call(c, c.Player, "OnPlayerInfo", JsonConvert.SerializeObject(new
        {
            Name = a.Props["name"],
            No = a.Props["no"],
            RoleID = a.Props["roleID"],
            RoleVer = Settings.RoleVer,
            NewVerAddr = version < Settings.Version ? Settings.NewVerAddr : string.Empty,
            ProductInfo = JsonConvert.SerializeObject(new { target = Settings.Products }),
            Settings.AdImg,
            Settings.AdUrl,
            Settings.ShareCoins,
            Settings.TeamWinScore,
        }));
        Hooks("OnPlayerLogin", c);
    }

    void ReqPing(Client c, ServerEntity player, long ticks)
    {
        Call(c, player, "OnPong", ticks);
    }

    /// <summary>
    /// Only the client that holds the account gets here (see Handle), and only it is answered.
    /// </summary>
    void ReqHeart(Client c, ServerEntity player, byte focus)
    {
        Call(c, c.Player, "OnHeart");
    }
}
