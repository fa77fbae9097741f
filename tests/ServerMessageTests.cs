/*
 * Checks the client's handling of the server's "msg" console command, one branch per flag, and
 * what each branch shows or stores. Msg sends the command to the local player's No and runs the
 * game 0.3 s so the message arrives and its window is built. Windows are found by path, so each
 * one is closed before the next flag is sent. Further tests check that banners queue, that share
 * rewards wait for the main screen, and that a client whose account logs in elsewhere is told it
 * was kicked.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using KBEngine;
using UnityEngine;
using Xunit;

public class ServerMessageTests
{
    /// <summary>
    /// The operator's console line "msg NO FLAG TEXT" to the game's player.
    /// </summary>
    static void Msg(Game game, int flag, string text)
    {
        // For example, No 12345 with flag 4 and "news" sends "msg 12345 4 news".
        Game.Server.Command("msg " + Player.Mine.No + " " + flag + " " + text);
        game.Run(0.3f);
    }

    static Game MainScreen()
    {
        Game game = Game.Home();
        return game;
    }

    [Fact]
    public void EachFlagShowsWhatItsBranchShows()
    {
        Game game = MainScreen();
        Msg(game, 1, "10002:bob");
        Assert.Contains("bob", game.Text("talk_2/title"));
        game.Click("talk_2/button_no");
        PlayerPrefs.SetString(PayManager.Key, "coins60");
        Msg(game, 2, "coins60");
        // Flag 2 with the stored id clears the value saved under PayManager.Key.
        Assert.Equal(string.Empty, PlayerPrefs.GetString(PayManager.Key));
        string screen = game.Screen;
        Msg(game, 3, "x");
        // Flag 3 leaves the screen unchanged.
        Assert.Equal(screen, game.Screen);
        Msg(game, 4, "news");
        // The banner text is read only after more than a second.
        game.Run(1.1f);
        Assert.Equal("news", game.Text("zoumadeng/title"));
        Msg(game, 5, "hello");
        Assert.Equal("hello", game.Text("window_key_1/title"));
        game.Click("window_key_1/button_confirm");
        Msg(game, 6, "notice");
        Assert.Equal("notice", game.Text("Notice/text"));
        game.Click("Notice/btnClose");
        Msg(game, 7, "{\"Desc\":\"win 3\",\"Reward\":30,\"Accept\":0}");
        Assert.Equal("win 3", game.Text("window_task/rate"));
        Assert.Equal("30", game.Text("window_task/award"));
        // With Accept 0, the task window's confirm button is disabled.
        Assert.False(Commands.Find("window_task/button_confirm").enabled);
        game.Click("window_task/btnclose");
        Msg(game, 8, "x");
        Assert.Equal("没有匹配到对手", game.Text("window_key_1/title"));
        game.Click("window_key_1/button_confirm");
        // Game.Output captures the console, where the refused WeChat pay names its prepay id.
        Assert.Contains("[WeChat] pay pp9: refused", Game.Output(() => Msg(game, 9, "{\"prepayid\":\"pp9\"}")));
        List<object> got = new List<object>();
        Cache.Instance.CallBack = got.Add;
        Msg(game, 10, "a");
        Msg(game, 10, "b");
        // Only the first flag-10 text reaches the callback; "b" is not delivered.
        Assert.Equal(new object[] { "a" }, got);
        Msg(game, 11, "{\"RoleConfigs\":[{\"Id\":1,\"Name\":\"红红\"},{\"Id\":2,\"Name\":\"蓝蓝\"}]}");
        Assert.Equal("蓝蓝", Cache.Instance.RoleConfigs[1].Name);
        // The role configs are both loaded into the cache and written to RoleConfigPath.
        Assert.Contains("蓝蓝", File.ReadAllText(Const.RoleConfigPath));
        Msg(game, 12, "{\"target\":[{\"Invitor\":\"amy\",\"Tp\":1,\"Info\":\"红红\"},{\"Invitor\":\"ben\",\"Tp\":2,\"Info\":\"30\"}]}");
        Assert.Contains("amy", game.Text("share/title"));
        Assert.Equal("红红", game.Text("share/name"));
        // Share entries show one at a time in order, and OK advances to the next until none is
        // left.
        game.Click("share/btnOK");
        Assert.Contains("ben", game.Text("share/title"));
        Assert.Equal("30", game.Text("share/num"));
        game.Click("share/btnOK");
        Assert.Null(Commands.Find("share"));
    }

    [Fact]
    public void BannersRunOneAtATimeInOrder()
    {
        Game game = MainScreen();
        Msg(game, 4, "first");
        Msg(game, 4, "second");
        FairyGUI.GObject first = Commands.Find("zoumadeng");
        game.Run(1);
        Assert.Equal("first", game.Text("zoumadeng/title"));
        float shown = Time.time;
        // The first banner must stay up more than 8 s before the next one replaces it.
        game.RunUntil(() => Commands.Find("zoumadeng") != first, 15);
        Assert.True(Time.time - shown > 8);
        game.Run(1.1f);
        Assert.Equal("second", game.Text("zoumadeng/title"));
    }

    [Fact]
    public void ShareRewardsWaitForTheMainScreen()
    {
        Game game = MainScreen();
        // Taking the main UI off the root means the main screen is not shown, so the share is held
        // until Show.
        FairyGUI.GRoot.inst.RemoveChild(MainUIController.Instance.UI);
        Msg(game, 12, "{\"target\":[{\"Invitor\":\"amy\",\"Tp\":2,\"Info\":\"5\"}]}");
        Assert.Null(Commands.Find("share"));
        MainUIController.Instance.Show();
        Assert.Equal("5", game.Text("share/num"));
    }

    /// <summary>
    /// Logs the account in on another client, as a second device with the same saved account.
    /// </summary>
    static TcpClient LoginElsewhere()
    {
        TcpClient tcp = new TcpClient("127.0.0.1", Game.Server.Port);
        Wire.Send(tcp.GetStream(), "login", PlayerPrefs.GetString("account"), PlayerPrefs.GetString("password"), "needcheck");
        // Messages other than "loginResult" are read and discarded until the login answer comes.
        while ((string)Wire.Receive(tcp.GetStream())[0] != "loginResult")
        {
        }
        return tcp;
    }

    [Fact]
    public void FocusBackWithoutHeartbeatShowsKickedAndOkLogsInAgain()
    {
        Game game = MainScreen();
        Engine.SetFocus(false);
        Engine.SetFocus(true);
        game.Run(3.5f);
        // A focus change while nothing else is wrong shows no window after 3.5 s.
        Assert.Null(Commands.Find("window_key_1"));
        using (LoginElsewhere())
        {
            Player kicked = Player.Mine;
            Engine.SetFocus(false);
            Engine.SetFocus(true);
            game.Run(2.5f);
            // After the second login, the kicked notice is not up at 2.5 s but is up within
            // another second.
            Assert.Null(Commands.Find("window_key_1"));
            game.Run(1);
            Assert.Equal(I18NResource.GetText("The Account Are Kicked By Server"), game.Text("window_key_1/title"));
            game.Click("window_key_1/button_confirm");
            game.RunUntilMain();
            // Confirming logs in again, which creates a new Player.Mine.
            Assert.NotSame(kicked, Player.Mine);
        }
    }
}
