/*
 * Covers the first-start flow: a guest made with skip, a refused WeChat login, the saved account
 * logged in again by a new Game over the same DataPath, and texts chosen from LANG on a first
 * start. It also checks the ad splash with its countdown and cache, the new-version prompt, and
 * the relogin offered when the server stops. Each test that changes shared state (LANG, the saved
 * localization post, server settings or whether the server runs) restores it in finally, so later
 * tests start from the same defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SkipMakesAGuestAndTheMainScreenShowsIt()
    {
        Game game = new Game();
        game.RunUntilShown("btnSkip");
        game.Click("btnSkip");
        game.RunUntilMain();
        // The ID label is the text "ID " followed by the player's No.
        Assert.Equal("ID " + Player.Mine.No, game.Text("GameStartPanel/ID"));
        Assert.Equal(Player.Mine.Name, game.Text("GameStartPanel/name"));
        Assert.Equal(Player.Mine.Coins.ToString(), game.Text("GameStartPanel/money"));
    }

    [Fact]
    public void WeChatLoginFailsAndSkipStillWorks()
    {
        Game game = new Game();
        Assert.Contains("[WeChat] login refused", Game.Output(() => game.Click("newplayer/button_wechat")));
        game.Run(1);
        // A refused WeChat login leaves no player, yet skip still reaches the main screen.
        Assert.Null(Player.Mine);
        game.Click("newplayer/btnSkip");
        game.RunUntilMain();
        Assert.Null(Commands.Find("newplayer"));
    }

    [Fact]
    public void ASecondStartLogsTheSavedAccountIn()
    {
        Game first = Game.Guest();
        ulong no = Player.Mine.No;
        // A new Game on the first one's DataPath finds the saved account and logs it in without
        // skip.
        Game game = new Game(first.DataPath);
        game.RunUntilMain();
        Assert.Equal("ID " + no, game.Text("GameStartPanel/ID"));
    }

    [Theory]
    [InlineData("en_US", "Accept the challenge from bob?")]
    [InlineData("zh_CN", "是否接受bob的挑战？")]
    public void TextsFollowTheSystemLanguageOfAFirstStart(string lang, string text)
    {
        string oldLang = Environment.GetEnvironmentVariable("LANG");
        Game game = new Game();
        string oldPost = I18NResource.GetLocalizePost();
        try
        {
            Environment.SetEnvironmentVariable("LANG", lang);
            // An empty post makes the client choose its language from LANG, as on a first start.
            I18NResource.SavePost(string.Empty);
            game.Click("btnSkip");
            game.RunUntilMain();
            Game.Server.Command("msg " + Player.Mine.No + " 1 10001:bob");
            Assert.Equal(text, game.Text("talk_2/title"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("LANG", oldLang);
            I18NResource.SavePost(oldPost);
            // The texts are reloaded after the post is restored, so later tests use the former
            // language.
            I18NResource.InitTextsForOneLanguage();
        }
    }

    [Fact]
    public void TheAdSplashCountsDownClosesAndOpensTheAdUrl()
    {
        string image = Path.GetTempFileName();
        // The file contents are arbitrary; only the bytes that the client caches are compared.
        File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
        string old = Game.Server.Settings.AdImg;
        // A file URI lets the client download the image without a web server.
        Game.Server.Settings.AdImg = new Uri(image).AbsoluteUri;
        try
        {
            Game first = Game.Guest();
            // The download runs on a pool thread, which a busy test host may start late.
            first.RunUntilShown("AD/icon", 60);
            Assert.Contains("[OpenURL] " + Game.Server.Settings.AdUrl, Game.Output(() => first.Click("AD/icon")));
            List<string> counts = new List<string>();
            first.RunUntil(() =>
            {
                GObject button = Commands.Find("AD/btn");
                // Each distinct numbered label is recorded; the bare label without a number is
                // skipped.
                if (button != null && button.text != "跳过" && !counts.Contains(button.text))
                {
                    counts.Add(button.text);
                }
                return button == null;
            }, 7, "the ad to close");
            // The countdown runs from 4 down to 0, and the splash then closes by itself.
            Assert.Equal(new[] { "跳过 4", "跳过 3", "跳过 2", "跳过 1", "跳过 0" }, counts);

            // A second start shows the cached image; its button closes it at once, and opens nothing.
            Game game = new Game(first.DataPath);
            game.RunUntilMain();
            Assert.DoesNotContain("[OpenURL]", Game.Output(() => game.Click("AD/btn")));
            Assert.Null(Commands.Find("AD"));

            // Another AdImg replaces the cached image.
            File.WriteAllBytes(image, new byte[] { 4, 5 });
            // The new query makes a different AdImg value, so the client downloads again and
            // overwrites the cached file.
            Game.Server.Settings.AdImg += "?2";
            new Game(first.DataPath).RunUntilShown("AD/icon", 60);
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Const.RoleInfoPath + "adimg.jpg"));
        }
        finally
        {
            Game.Server.Settings.AdImg = old;
            File.Delete(image);
        }
    }

    [Fact]
    public void ANewerVersionOpensItsAddressAndQuits()
    {
        // Raising the server's version makes the client older than it, which brings up the update
        // prompt.
        Game.Server.Settings.Version++;
        try
        {
            Game game = Game.Guest();
            Assert.Equal("发现新的版本，点击确定前往下载", game.Text("window_key_1/title"));
            string output = Game.Output(() => game.Click("window_key_1/button_confirm"));
            Assert.Contains("[OpenURL] " + Game.Server.Settings.NewVerAddr, output);
            // Confirming opens NewVerAddr and asks the engine to quit.
            Assert.True(Engine.QuitRequested);
        }
        finally
        {
            Game.Server.Settings.Version--;
        }
    }

    [Fact]
    public void ALostConnectionOffersARelogin()
    {
        Game game = Game.Guest();
        ulong no = Player.Mine.No;
        MainUIController main = MainUIController.Instance;
        // Stopping the server makes the client show the lost-connection window.
        Game.Server.Stop();
        try
        {
            Assert.Equal("与服务器的连接已断开，请重新登录", game.Text("window_key_1/title"));
            game.Click("window_key_1/button_confirm");
            // Confirming goes back to the Logo screen, whose login attempt also fails while the
            // server is down.
            Assert.NotNull(Commands.Find("Logo"));
            // The relogin finds no server either, and offers another.
            Assert.Equal("连接服务器失败，请重新登录", game.Text("window_key_1/title"));
        }
        finally
        {
            // The server restarts on the same port so that the next relogin can reach it.
            Game.Server.Start(Game.Server.Port);
        }
        game.Click("window_key_1/button_confirm");
        // The wait is for a new MainUIController whose UI is attached, not for the one from before
        // the disconnect.
        game.RunUntil(() => MainUIController.Instance != main && MainUIController.Instance.UI.parent != null, 15, "the main screen");
        Assert.Equal("ID " + no, game.Text("GameStartPanel/ID"));
    }
}
