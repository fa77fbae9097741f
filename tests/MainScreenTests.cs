/*
 * Drives the main screen of a guest account against the one server of the test run: renaming,
 * leaving, the notice, tasks, daily coins, help, sound, sharing, the role shop and charging. Most
 * tests start from HomeWithDailyCoins, so their coin figures begin at StartCoins plus DailyCoins.
 * Restart opens a new Game on the same data folder, to check what a later start keeps. Settings
 * and Billing belong to the shared server, so tests that change them put them back in finally.
 * SetServerProp holds the server's Sync lock while it sets a property on the server side.
 */
extern alias server;
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using UnityEngine;
using Xunit;

public class MainScreenTests
{
    static server::Settings Settings
    {
        // This is the live settings object of the running server, so a change here reaches the
        // server's checks at once.
        get { return Game.Server.Settings; }
    }

    /// <summary>
    /// A first start up to the main screen, its start windows closed and the daily coins taken.
    /// </summary>
    static Game HomeWithDailyCoins()
    {
        Game game = Game.Home();
        // Waits until the daily coins have arrived, so later coin counts can be worked out from
        // this sum.
        game.RunUntil(() => Player.Mine.Coins == Settings.StartCoins + Settings.DailyCoins, 5, "the daily coins");
        return game;
    }

    static Game Restart(Game game)
    {
        // Half a second lets the old game's last frames run before the new Game's Reset drops its
        // connection and statics.
        game.Run(0.5f);
        // Reusing DataPath keeps the old game's saved data, so this start is a returning one and
        // not a first start.
        game = new Game(game.DataPath);
        game.RunUntilMain();
        return game;
    }

    static string Page(string path)
    {
        // The "c1" controller's page names the state of a button or item, such as "on" and "off",
        // or "buy", "own" and "using".
        return ((GComponent)Commands.Find(path)).GetController("c1").selectedPage;
    }

    static void SetServerProp(string name, object value)
    {
        lock (Game.Server.Sync)
        {
            // The server-side player is found through the client logged in with this game's player
            // number.
            Game.Server.SetProp(Game.Server.ClientByNo(Player.Mine.No).Player, name, value);
        }
    }

    [Fact]
    public void RenameShowsTheNewNameAlsoAfterARestart()
    {
        Game game = HomeWithDailyCoins();
        game.Click("btnSet");
        game.Type("set/name", "Neo");
        game.Click("set/btnChange");
        // A rename shows at once on the main panel and closes the set window.
        Assert.Equal("Neo", game.Text("GameStartPanel/name"));
        Assert.Null(Commands.Find("set"));
        game = Restart(game);
        Assert.Equal("Neo", game.Text("GameStartPanel/name"));
    }

    [Fact]
    public void AnEmptyNameIsRefused()
    {
        Game game = HomeWithDailyCoins();
        string name = Player.Mine.Name;
        game.Click("btnSet");
        game.Type("set/name", "");
        game.Click("set/btnChange");
        // An empty name is refused with a dialog, and the name and the set window both stay.
        Assert.Equal("昵称不能为空", game.Text("window_key_1/title"));
        Assert.Equal(name, Player.Mine.Name);
        Assert.NotNull(Commands.Find("set/btnChange"));
    }

    [Fact]
    public void LeaveClearsThePrefsAndBringsBackTheLogin()
    {
        Game game = HomeWithDailyCoins();
        game.Click("btnSet");
        game.Click("set/btnLeave");
        game.RunUntilShown("btnSkip");
        // Leaving removes the saved "account" pref, so the start goes back to the login screen
        // with its Skip button.
        Assert.False(PlayerPrefs.HasKey("account"));
        Assert.Null(Commands.Find("GameStartPanel"));
    }

    [Fact]
    public void NoticeShowsTheServersTextAndItsTipStaysSeen()
    {
        Game game = HomeWithDailyCoins();
        Assert.NotNull(Commands.Find("btnNotice/new"));
        game.Click("btnNotice");
        Assert.Equal(Settings.Notice, game.Text("Notice/text"));
        // Opening the notice removes its "new" tip, and after a restart the tip stays away. The
        // task window that a first start opens does not return either.
        Assert.Null(Commands.Find("btnNotice/new"));
        game.Click("Notice/btnClose");
        game = Restart(game);
        Assert.Null(Commands.Find("btnNotice/new"));
        Assert.Null(Commands.Find("window_task"));
    }

    [Fact]
    public void TaskRewardRaisesTheCoinsOnce()
    {
        Game game = HomeWithDailyCoins();
        game.Click("btnTask");
        Assert.Equal(Settings.Task.Desc, game.Text("window_task/rate"));
        Assert.Equal(Settings.Task.Reward.ToString(), game.Text("window_task/award"));
        game.Click("window_task/button_confirm");
        // The expected money is StartCoins + DailyCoins + Task.Reward.
        string coins = (Settings.StartCoins + Settings.DailyCoins + Settings.Task.Reward).ToString();
        game.RunUntil(() => game.Text("GameStartPanel/money") == coins, 5, "the reward");
        game.Click("btnTask");
        game.RunUntilShown("window_task/n10");
        // Opening the task again shows its "done" page without a confirm button, so the reward
        // cannot be taken twice.
        Assert.Equal("done", Page("window_task"));
        Assert.Null(Commands.Find("window_task/button_confirm"));
    }

    [Fact]
    public void DailyCoinsWindowShowsWhileItsFlagIsSet()
    {
        // Guest is used here because Home would click btnGet itself in CloseStartWindows.
        Game game = Game.Guest();
        game.Click("送豆子窗口/btnGet");
        string coins = (Settings.StartCoins + Settings.DailyCoins).ToString();
        game.RunUntil(() => game.Text("GameStartPanel/money") == coins, 5, "the daily coins");
        Assert.False(FlagHelper.NewRewardTip);
        game = Restart(game);
        // After taking the coins, a restart no longer shows the daily window, and the money is
        // still the same.
        Assert.Null(Commands.Find("送豆子窗口"));
        Assert.Equal(coins, game.Text("GameStartPanel/money"));
    }

    [Fact]
    public void HelpOpensOnTheFirstStartAndFromItsButton()
    {
        Game game = Game.Guest();
        // The help window opens by itself only on the first start, not after a restart.
        Assert.NotNull(Commands.Find("help/n20"));
        game.CloseStartWindows();
        Assert.Null(Commands.Find("help"));
        game.Click("btnHelp");
        Assert.NotNull(Commands.Find("help/n20"));
        game = Restart(game);
        Assert.Null(Commands.Find("help"));
    }

    [Fact]
    public void SoundToggleIsKeptAfterARestart()
    {
        Game game = HomeWithDailyCoins();
        game.Click("btnSound");
        Assert.Equal("off", Page("GameStartPanel/btnSound"));
        // The toggle mutes SoundManager's AudioSource as well as turning the button to "off", and
        // both are kept across a restart.
        Assert.True(SoundManager.AudioSource.mute);
        game = Restart(game);
        Assert.Equal("off", Page("GameStartPanel/btnSound"));
        Assert.True(SoundManager.AudioSource.mute);
        game.Click("btnSound");
        Assert.Equal("on", Page("GameStartPanel/btnSound"));
        Assert.False(SoundManager.AudioSource.mute);
    }

    [Fact]
    public void ShareButtonsReachWeChatAndFlashTheFailure()
    {
        Game game = HomeWithDailyCoins();
        foreach (string button in new[] { "btnFriend", "btnArea" })
        {
            game.Click("btnShare");
            Assert.Equal(Settings.ShareCoins.ToString(), game.Text("分享窗口/num"));
            game.Click("分享窗口/" + button);
            Assert.Null(Commands.Find("分享窗口"));
            Assert.Equal("分享失败", game.Text("window_key_0/title"));
            // Waiting 3 s lets the failure flash leave, so on the next pass window_key_0 is the
            // new flash.
            game.Run(3);
        }
    }

    [Fact]
    public void RoleBuyOwnsTheRoleAndUseChangesTheRoleAndHead()
    {
        Game game = HomeWithDailyCoins();
        game.Click("btnShop");
        game.RunUntilShown("Role/roleList/5");
        // The six list items show the role names in the order of the server's RoleConfigs.
        Assert.Equal(Settings.Game.RoleConfigs.Select(r => r.Name), Enumerable.Range(0, 6).Select(i => game.Text("Role/roleList/" + i + "/name")));
        Assert.Equal("using", Page("Role/roleList/0"));
        // A buy that the server refuses leaves the coins, and a later buy still goes out.
        Settings.Game.RoleConfigs[1].Price += 1000;
        try
        {
            // With the server's price raised by 1000, the server refuses the buy, and the refusal
            // shows as 金币不足.
            game.Click("Role/roleList/1/btnPrice");
            Assert.Equal("金币不足", game.Text("window_key_1/title"));
        }
        finally
        {
            // The price is restored at once, so the second buy below costs the configured price.
            Settings.Game.RoleConfigs[1].Price -= 1000;
        }
        game.Click("window_key_1/button_confirm");
        game.Run(5);
        // After the refusal the role still shows "buy".
        Assert.Equal("buy", Page("Role/roleList/1"));
        game.Click("Role/roleList/1/btnPrice");
        game.RunUntil(() => Page("Role/roleList/1") == "own", 5, "the bought role");
        // The expected money is StartCoins + DailyCoins minus the price of role 1.
        uint coins = (uint)(Settings.StartCoins + Settings.DailyCoins - Settings.Game.RoleConfigs[1].Price);
        Assert.Equal(coins.ToString(), game.Text("Role/money"));
        game.Click("Role/roleList/1/btnUse");
        Assert.Equal("using", Page("Role/roleList/1"));
        Assert.Equal("own", Page("Role/roleList/0"));
        // Using the item at index 1 sets RoleID 2, swaps "using" away from item 0, and loads the
        // face texture "2_1.png".
        Assert.Equal(2, Player.Mine.RoleID);
        Assert.Equal("2_1.png", MainUIController.Instance.UI.GetChild("face").asLoader.texture.nativeTexture.name);
        game = Restart(game);
        Assert.Equal(2, Player.Mine.RoleID);
    }

    [Fact]
    public void RoleTooDearIsRefusedAndShareAndWordsShow()
    {
        Game game = HomeWithDailyCoins();
        game.Click("btnShop");
        game.Click("Role/roleList/4/btnPrice");
        // A role that costs more than the coins is refused with a flash (window_key_0). The coins
        // stay the same, and the role still shows "buy".
        Assert.Equal("金币不足", game.Text("window_key_0/title"));
        game.Run(1);
        Assert.Equal("buy", Page("Role/roleList/4"));
        Assert.Equal(Settings.StartCoins + Settings.DailyCoins, (int)Player.Mine.Coins);
        game.Click("Role/roleList/2");
        Assert.Equal(Settings.Game.RoleConfigs[2].Word1, game.Text("Role/name&words/words"));
        game.Click("Role/roleList/5/btnShare");
        Assert.Equal(Settings.Game.RoleConfigs[5].Name, game.Text("分享窗口/name"));
    }

    [Fact]
    public void OwnedRolesAreReadFromTheirFlagWord()
    {
        List<server::RoleConfig> roles = Settings.Game.RoleConfigs;
        int[] ids = { 64, 65, 128, 130, 193, 200 };
        // The six roles are appended after the first six, so they appear at list items 6 to 11.
        roles.AddRange(ids.Select(id => new server::RoleConfig { Id = id, Name = "r" + id, Price = 9999, GetType1 = 1 }));
        try
        {
            Game game = HomeWithDailyCoins();
            SetServerProp("roleGetFlag1", 1UL | 1UL << 63);
            SetServerProp("roleGetFlag2", 1UL);
            SetServerProp("roleGetFlag3", 1UL << 1);
            // As the expectations read, id N sits in word (N-1)/64+1 at bit (N-1)%64. So 64 is
            // flag1 bit 63 and 65 is flag2 bit 0 (both owned), 128 is flag2 bit 63 (unset), 130 is
            // flag3 bit 1, 193 is flag4 bit 0 (unset), and 200 is flag4 bit 7.
            SetServerProp("roleGetFlag4", 1UL << 7);
            game.Run(0.2f);
            game.Click("btnShop");
            game.RunUntilShown("Role/roleList/11");
            Assert.Equal(new[] { "own", "own", "buy", "own", "buy", "own" }, Enumerable.Range(6, 6).Select(i => Page("Role/roleList/" + i)));
        }
        finally
        {
            // The added roles are removed even on failure, because the server's settings are
            // shared by every test.
            roles.RemoveAll(r => ids.Contains(r.Id));
        }
    }

    [Fact]
    public void ChargeShopListsTheProductsAndPayingEndsUnpaid()
    {
        Game game = HomeWithDailyCoins();
        game.Click("btnCharge");
        Assert.Equal("60", game.Text("商店窗口/btnGoods1/txtCoin"));
        Assert.Equal("￥30", game.Text("商店窗口/btnGoods2/txtPrice"));
        Assert.Equal(UIPackage.GetItemURL(Const.MainPackageName, "hongbao_a"), Commands.Find("商店窗口/btnGoods3/bonusIcon").icon);
        game.Click("商店窗口/btnGoods2");
        Assert.Equal("支付未完成", game.Text("window_key_1/title"));
        // While the payment is unfinished, the product "coins300" is kept under PayManager.Key and
        // the coins stay the same.
        Assert.Equal("coins300", PlayerPrefs.GetString(PayManager.Key));
        game.Run(0.5f);
        Assert.Equal(Settings.StartCoins + Settings.DailyCoins, (int)Player.Mine.Coins);
    }

    [Fact]
    public void APaidChargeClearsTheKeyAndRaisesTheCoins()
    {
        Func<string, bool> billing = Game.Server.Billing;
        // Billing is replaced so that the server accepts every product, and the original is put
        // back in finally.
        Game.Server.Billing = product => true;
        try
        {
            Game game = HomeWithDailyCoins();
            game.Click("btnCharge");
            game.Click("商店窗口/btnGoods1");
            string coins = (Settings.StartCoins + Settings.DailyCoins + Settings.Products[0].Coins).ToString();
            game.RunUntil(() => game.Text("GameStartPanel/money") == coins, 5, "the charge");
            // After a paid charge the pending product key is cleared to an empty string.
            game.RunUntil(() => PlayerPrefs.GetString(PayManager.Key) == string.Empty, 5, "the cleared key");
            Assert.Null(Commands.Find("window_key_1"));
        }
        finally
        {
            Game.Server.Billing = billing;
        }
    }
}
