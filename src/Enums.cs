/*
 * Declares plain data types: a chat message record pairing a number with text, a list-backed word
 * collection with add, count and indexed read, and integer-backed enums for account kind, gender,
 * flag slots, fight commands and fight mode. Every enum member has an explicit value, so
 * reordering members never changes their numbers.
 */
using System.Collections.Generic;
using System;

public struct ChatMsgItem
{
    public ulong No;
    public string Msg;
}

class WordGroup
{
    private List<string> groupList = null;

    public WordGroup()
    {
        groupList = new List<string>();
    }

    public void Add(string word)
    {
        groupList.Add(word);
    }

    public int Count()
    {
        return groupList.Count;
    }

    /// <summary>
    /// Indexes straight into the list, so an index outside 0 to Count()-1 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public string GetWord(int index)
    {
        return groupList[index];
    }
}

/// <summary>
/// No member has a value from 6 through 10; the numbered types start at 11.
/// </summary>
public enum AccountType
{
    ANONYMOUS = 0,
    REGISTERED = 1,
    SINA_WEIBO = 2,
    QQ = 3,
    QQ_WEIBO = 4,
    ND91 = 5,
    TYPE1 = 11,
    TYPE2 = 12,
    TYPE3 = 13,
    TYPE4 = 14,
    TYPE5 = 15,
    TYPE6 = 16,
    TYPE7 = 17,
    TYPE8 = 18,
    TYPE9 = 19,
    TYPE10 = 20,
}

public enum Gender
{
    UNKNOW = 0,
    MALE = 1,
    FEMALE = 2,
}

public enum FlagPosition
{
    None = 0,
    屏蔽聊天 = 1,
    加好友请求 = 2,
    新消息 = 3,
    新公告 = 4,
    完成任务 = 5,
    新奖励 = 6,
}

public enum FightCmd
{
    None = 0,

    Attack = 1,
    ThrowBrick = 2,
    Teleport = 3,
    HitSomeOne = 4,
    HitKid = 5,
    HitGiant = 6,
    HitBrick = 7,
    BeHitByBrick = 8,
    BeHitByKid = 9,
    EatFood = 10,
    PlayerReset = 11,
    RefreshHaters = 12,
    GetBonusScore = 13,
}

public enum FightMode
{
    None = 0,
    Single = 1,
    Team = 2
}
