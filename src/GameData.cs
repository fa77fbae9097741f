using System;
using System.Collections.Generic;

/// <summary>
/// One role of the role list (server message 11): its words, price and how it is got.
/// GetType1 1 is bought with coins, anything else is got by sharing.
/// </summary>
[Serializable]
public class RoleConfig
{
    public int Id;
    public string Name;
    public int Price;
    public int GetType1;
    public string Word1;
    public string Word2;
    public string Word3;
    public string Word4;
}

/// <summary>
/// The role list and the share settings, as server message 11 sends them.
/// </summary>
[Serializable]
public class GameConfig
{
    public List<RoleConfig> RoleConfigs;
    public string ShareUrl;
    public string ShareTitle;
    public string ShareDesc;
}

[Serializable]
public class TaskReward
{
    public string Desc;
    public int Reward;
    /// <summary>
    /// 1: the reward can be taken, 0: not yet, anything else: already taken.
    /// </summary>
    public int Accept;
}

[Serializable]
public class ShareReward
{
    public string Invitor;
    public int Tp;
    public string Info;
}

[Serializable]
public class ProductInfo
{
    public string Id;
    public int Coins;
    public string Price;
    public string LocalPrice;
    public int Bonus;
    public int BonusTp;
}

public enum NetState
{
    None,
    ConnectFailed,
    CreateAccountOK,
    CreateAccountFail_SameName,
    CreateAccountFail_NeedRightName,
    Login,
    LoginFailed,
    PlayerIsOk,
}

/// <summary>
/// The first argument of ReqSetInfo, read by the server.
/// </summary>
public enum SetInfoHead
{
    None = 0,
    SetFlag = 1,
    NickName = 2,
    ChangeRole = 3,
    BuyRole = 4,
    GetDailyCoins = 5,
    ReqRewardITaskInfo = 6,
    GetTaskReward = 7,
    ReqNoticeInfo = 8,
    ReqRoleList = 9,
    PayOrder = 10,
}

public enum PlayerProperty
{
    Other,
    Enegy,
    Hat,
    KillCount,
    Score,
}

public enum LinesType
{
    Born,
    HitPlayer,
    HitKid,
    UseBrick,
}

public enum NameType
{
    Normal,
    BeatByMe,
    BeatMe,
}

public enum PlayState
{
    Normal,
}
