// Game server stand-in: the main screen's requests (Player.ReqSetInfo) and the billing stand-in.
using System;
using Newtonsoft.Json;

public partial class GameServer
{
    /// <summary>
    /// head is the game's SetInfoHead.
    /// </summary>
    void ReqSetInfo(Client c, ServerEntity player, byte head, string content)
    {
        AccountRecord a = c.Account;
        ulong flag = (ulong)player.Props["switch"];
        switch ((SetInfoHead)head)
        {
            case SetInfoHead.SetFlag:
                // "position\n\nvalue", position 1 being bit 0; a value other than 1 clears it.
                string[] parts = content.Split(new[] { "\n\n" }, StringSplitOptions.None);
                ulong bit = 1UL << (int.Parse(parts[0]) - 1);
                SetProp(player, "switch", parts[1] == "1" ? flag | bit : flag & ~bit);
                break;
            case SetInfoHead.NickName:
                SetProp(player, "name", content);
                break;
            case SetInfoHead.ChangeRole:
                ulong roleBit;
                string roleFlag = RoleFlag(int.Parse(content), out roleBit);
                if (((ulong)player.Props[roleFlag] & roleBit) != 0)
                {
                    SetProp(player, "roleID", ushort.Parse(content));
                }
                break;
            case SetInfoHead.BuyRole:
                BuyRole(c, player, int.Parse(content));
                break;
            case SetInfoHead.GetDailyCoins:
                ulong daily = FlagBit(FlagPosition.新奖励);
                if ((flag & daily) != 0)
                {
                    SetProp(player, "switch", flag & ~daily);
                    AddCoins(player, Settings.DailyCoins);
                }
                break;
            case SetInfoHead.ReqRewardITaskInfo:
                // The game clears its task and notice tips without telling; a look clears them here.
                SetProp(player, "switch", flag & ~FlagBit(FlagPosition.完成任务));
                Msg(c, 7, JsonConvert.SerializeObject(new TaskReward { Desc = Settings.Task.Desc, Reward = Settings.Task.Reward, Accept = a.Task }));
                break;
            case SetInfoHead.GetTaskReward:
                if (a.Task == 1)
                {
                    a.Task = 2;
                    AddCoins(player, Settings.Task.Reward);
                }
                break;
            case SetInfoHead.ReqNoticeInfo:
                SetProp(player, "switch", flag & ~FlagBit(FlagPosition.新公告));
                Msg(c, 6, Settings.Notice);
                break;
            case SetInfoHead.ReqRoleList:
                Msg(c, 11, JsonConvert.SerializeObject(Settings.Game));
                break;
            case SetInfoHead.PayOrder:
                PayCheck(c, player, content);
                break;
        }
    }

    /// <summary>
    /// The flag property holding a role and the role's bit there: ids 1..64 in roleGetFlag1,
    /// 65..128 in roleGetFlag2, 129..192 in roleGetFlag3, above in roleGetFlag4.
    /// </summary>
    static string RoleFlag(int roleID, out ulong bit)
    {
        bit = 1UL << ((roleID - 1) % 64);
        return "roleGetFlag" + Math.Min((roleID - 1) / 64 + 1, 4);
    }

    void BuyRole(Client c, ServerEntity player, int roleID)
    {
        RoleConfig role = Settings.Game.RoleConfigs.Find(r => r.Id == roleID);
        ulong bit;
        string flag = RoleFlag(roleID, out bit);
        uint coins = (uint)player.Props["coins"];
        if (role == null || role.GetType1 != 1 || ((ulong)player.Props[flag] & bit) != 0)
        {
            return;
        }
        if (coins < role.Price)
        {
            Msg(c, 5, "金币不足");
            return;
        }
        SetProp(player, flag, (ulong)player.Props[flag] | bit);
        SetProp(player, "coins", coins - (uint)role.Price);
    }

    void AddCoins(ServerEntity player, int coins)
    {
        SetProp(player, "coins", (uint)player.Props["coins"] + (uint)coins);
    }

    const string Unpaid = "支付未完成";

    /// <summary>
    /// The billing stand-in: whether the order of a product is paid. No payment is ever made, so it
    /// answers unpaid; only a test may set it to paid.
    /// </summary>
    public Func<string, bool> Billing = product => false;

    /// <summary>
    /// ticket is the product's Id. A paid order gives the product's coins and reports the charge
    /// (message 2); else the order stays unpaid and nothing is given.
    /// </summary>
    void PayCheck(Client c, ServerEntity player, string ticket)
    {
        ProductInfo product = Settings.Products.Find(p => p.Id == ticket);
        if (product == null || !Billing(ticket))
        {
            Msg(c, 5, Unpaid);
            return;
        }
        AddCoins(player, product.Coins);
        Msg(c, 2, product.Id);
    }
}
