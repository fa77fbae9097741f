/// <summary>
/// A tip of the main screen: Type is its 1-based position in Player.Flag, and Index the value
/// that a look at the tip writes there (0, seen).
/// </summary>
public struct FlagBit
{
    public FlagPosition Type;
    public int Index;

    public FlagBit(FlagPosition type, int index)
    {
        Type = type;
        Index = index;
    }

    public static readonly FlagBit QueChatMessage = new FlagBit(FlagPosition.加好友请求, 0);
    public static readonly FlagBit PriChatMessage = new FlagBit(FlagPosition.新消息, 0);
    public static readonly FlagBit NoticeTip = new FlagBit(FlagPosition.新公告, 0);
    public static readonly FlagBit TaskTip = new FlagBit(FlagPosition.完成任务, 0);
    public static readonly FlagBit DailyCoins = new FlagBit(FlagPosition.新奖励, 0);
}

/// <summary>
/// The main screen's tips, read from the local player's flag bits.
/// </summary>
public static class FlagHelper
{
    static bool IsSet(FlagBit bit)
    {
        return (Player.Mine.Flag & (1UL << ((int)bit.Type - 1))) != 0;
    }

    public static bool ShowChatTip
    {
        get { return IsSet(FlagBit.PriChatMessage) || IsSet(FlagBit.QueChatMessage); }
    }

    public static bool NewNoticeTip
    {
        get { return IsSet(FlagBit.NoticeTip); }
    }

    public static bool NewTaskTip
    {
        get { return IsSet(FlagBit.TaskTip); }
    }

    public static bool NewRewardTip
    {
        get { return IsSet(FlagBit.DailyCoins); }
    }
}
