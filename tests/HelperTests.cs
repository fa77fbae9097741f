/*
 * Tests the game's helper code (dialogs, guide masks, time formats, language switching, the
 * settings window, blend modes and the JSON wrappers), some through a running game and some by
 * calling the helpers directly. Tests that need the UI start a fresh Game and wait for the login
 * screen, then drive it by UI paths and frames of game time. Language and blend overrides are
 * static and outlive a test, so the tests that change them put the old values back in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using UnityEngine;
using Xunit;
using BlendFactor = UnityEngine.Rendering.BlendMode;

public class HelperTests
{
    // A game at its login screen: the UI package is loaded and a screen is shown.
    static Game LoginScreen()
    {
        Game game = new Game();
        game.RunUntilShown("btnSkip");
        return game;
    }

    [Fact]
    public void DialogsShowTheirTextsAndRunTheirActions()
    {
        Game game = LoginScreen();
        Dialog.ShowFlash("flash");
        // The flash is still up after 2.1 s and gone after 2.4 s, which pins its lifetime between
        // those two marks of game time.
        game.Run(2.1f);
        Assert.Equal("flash", game.Text("window_key_0/title"));
        game.Run(0.3f);
        Assert.Null(Commands.Find("window_key_0"));

        bool removedFirst = false;
        // The action records whether window_key_1 had already left when it ran, so the assert
        // below checks that the dialog is removed before its action is called.
        Dialog.ShowOk("ok text", () => removedFirst = Commands.Find("window_key_1") == null, "Go");
        Assert.Equal("Go", game.Text("window_key_1/button_confirm"));
        game.Click("window_key_1/button_confirm");
        Assert.True(removedFirst);

        bool closed = false;
        Dialog.ShowNotice("see [url=http://example.com/a]here[/url]", () => closed = true);
        // Clicking the link part n3 prints an [OpenURL] line carrying the url from the [url=...]
        // tag, and Output captures it from the console.
        Assert.Contains("[OpenURL] http://example.com/a", Game.Output(() => game.Click("notice/n3")));
        game.Click("notice/button_confirm");
        Assert.True(closed);
        Assert.Null(Commands.Find("notice"));

        string ran = string.Empty;
        Dialog.ShowOkCancle("first", () => ran += "ok1", () => ran += "cancel1");
        game.Click("window_key_2/button_cancel");
        Dialog.ShowOkCancle("second", () => ran += "ok2", () => ran += "cancel2");
        // Both dialogs use the same window_key_2. "cancel1ok2" shows that each click ran exactly
        // one action, and that the first dialog's actions did not carry over to the second.
        game.Click("window_key_2/button_confirm");
        Assert.Equal("cancel1ok2", ran);
        Assert.Null(Commands.Find("window_key_2"));
    }

    [Fact]
    public void GuidesCoverTheTargetAndGoOnItsClick()
    {
        Game game = LoginScreen();
        GObject target = Commands.Find("button_wechat");
        Vector2 at = target.TransformPoint(Vector2.zero, GRoot.inst);
        bool called = false;
        Tools.CreateFingerAndClickMask(target, () => called = true);
        // The guide is added as the last child of GRoot, so the topmost child is the mask just
        // made.
        GComponent mask = GRoot.inst.GetChildAt(GRoot.inst.numChildren - 1).asCom;
        GObject hole = mask.GetChild("window");
        // The hole is the target's rectangle in GRoot space: its point (0,0) transformed to the
        // root, and its size.
        Assert.Equal(at, hole.xy);
        Assert.Equal(target.size, hole.size);
        GObject finger = mask.GetChildAt(1);
        // The finger is centred on the hole: both centres are position plus half the size.
        Assert.Equal(hole.xy + hole.size / 2, finger.xy + finger.size / 2);
        // A click outside the hole neither runs the action nor removes the mask, but a click on
        // the target does both.
        game.Click("newplayer/n0");
        Assert.False(called);
        Assert.False(mask.isDisposed);
        game.Click("button_wechat");
        Assert.True(called);
        Assert.True(mask.isDisposed);

        GComponent plain = Tools.CreateMask(target);
        Assert.Equal(at, plain.GetChild("window").xy);
        // CreateMask gives the hole alone, with no finger.
        Assert.Equal(1, plain.numChildren);
        plain.Dispose();

        Tools.CreateFinger(target);
        finger = GRoot.inst.GetChildAt(GRoot.inst.numChildren - 1);
        Assert.Equal(at + target.size / 2, finger.xy + finger.size / 2);
        // Without a mask, a click on newplayer/n0 removes the finger by itself.
        game.Click("newplayer/n0");
        Assert.True(finger.isDisposed);
    }

    [Fact]
    public void TimeFormatsPadAndDoNotCap()
    {
        // Negative seconds come out as zeros.
        Assert.Equal("00:00:00", Tools.FormartSeconds(-1));
        Assert.Equal("01:01:05", Tools.FormartSeconds(3665));
        // 90061 s is 25 h, 1 min, 1 s: the hours go past 24 without wrapping.
        Assert.Equal("25:01:01", Tools.FormartSeconds(90061));
        Assert.Equal("00.00", Tools.FormartPercentSeconds(0));
        Assert.Equal("00.05", Tools.FormartPercentSeconds(5));
        // The input counts hundredths. For 1234 that gives "12" and "34", and 12345 gives
        // "123.45", since the whole part is not capped at two digits.
        Assert.Equal("12.34", Tools.FormartPercentSeconds(1234));
        Assert.Equal("123.45", Tools.FormartPercentSeconds(12345));
    }

    [Fact]
    public void LanguageSwitchChangesTheTexts()
    {
        LoginScreen();
        // The current language post is kept and restored in finally, because the choice is stored
        // in PlayerPrefs under "lang" and would reach later tests.
        string post = I18NResource.GetLocalizePost();
        const string key = "The Account Are Kicked By Server";
        try
        {
            I18NResource.SavePost("_zh");
            I18NResource.InitTextsForOneLanguage();
            Assert.Equal("您的账号已在别处登录", I18NResource.GetText(key));
            // ResetLocalizePost both reloads the texts and stores the new post under "lang".
            new I18NResource().ResetLocalizePost("_en");
            Assert.Equal("Your account has logged in elsewhere", I18NResource.GetText(key));
            Assert.Equal("_en", PlayerPrefs.GetString("lang"));
        }
        finally
        {
            new I18NResource().ResetLocalizePost(post);
        }
    }

    [Fact]
    public void SettingTogglesSoundAndMusicAndShowsTheRules()
    {
        Game game = Game.Home();
        MainUIController.Instance.OnSetting();
        Assert.Equal("音效 开", game.Text("设置窗口/sound"));
        Assert.Equal("音乐 开", game.Text("设置窗口/music"));
        game.Click("设置窗口/sound");
        game.Click("设置窗口/music");
        Assert.Equal("音效 关", game.Text("设置窗口/sound"));
        Assert.Equal("音乐 关", game.Text("设置窗口/music"));
        // The two toggles change the SoundManager statics as well as the labels.
        Assert.False(SoundManager.EffectEnable);
        Assert.False(SoundManager.BackGroundEnable);
        game.Click("设置窗口/ruleBasic");
        Assert.Equal(Resources.Load<TextAsset>("Help/doudizhu").text, game.Text("规则窗口/words"));
        game.Click("规则窗口/btnBack");
        game.Click("设置窗口/ruleAward");
        Assert.Equal(Resources.Load<TextAsset>("Help/game").text, game.Text("规则窗口/words"));
        game.Click("规则窗口/btnBack");
    }

    static Vector2 Factors(FairyGUI.BlendMode mode)
    {
        // Factors reads back the two floats that Apply writes on a material, so a mode can be
        // compared as a pair of BlendFactor values.
        Material mat = new Material(Shader.Find("x"));
        BlendModeUtils.Apply(mat, mode);
        return new Vector2(mat.GetFloat("_BlendSrcFactor"), mat.GetFloat("_BlendDstFactor"));
    }

    [Fact]
    public void BlendFactorsComeInPairsAndOverrideChangesLaterApplies()
    {
        Assert.Equal(new Vector2((int)BlendFactor.SrcAlpha, (int)BlendFactor.One), Factors(FairyGUI.BlendMode.Add));
        BlendModeUtils.Override(FairyGUI.BlendMode.Custom3, BlendFactor.One, BlendFactor.Zero);
        try
        {
            Assert.Equal(new Vector2((int)BlendFactor.One, (int)BlendFactor.Zero), Factors(FairyGUI.BlendMode.Custom3));
        }
        finally
        {
            // The override is static, so Custom3 is set back to SrcAlpha, OneMinusSrcAlpha even
            // when the assert fails.
            BlendModeUtils.Override(FairyGUI.BlendMode.Custom3, BlendFactor.SrcAlpha, BlendFactor.OneMinusSrcAlpha);
        }
    }

    [Fact]
    public void SerializationWrappersKeepListsPairsAndBitOrder()
    {
        string list = JsonUtility.ToJson(new Serialization<int>(new List<int> { 3, 1 }));
        // A list is written under the field "target".
        Assert.Equal("{\"target\":[3,1]}", list);
        Assert.Equal(new List<int> { 3, 1 }, JsonUtility.FromJson<Serialization<int>>(list).ToList());

        string pairs = JsonUtility.ToJson(new Serialization<string, int>(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }));
        // A dictionary is written as two arrays, keys and values, that line up by index.
        Assert.Equal("{\"keys\":[\"a\",\"b\"],\"values\":[1,2]}", pairs);
        Assert.Equal(2, JsonUtility.FromJson<Serialization<string, int>>(pairs).ToDictionary()["b"]);

        string bits = JsonUtility.ToJson(new SerializationBitArray(new BitArray(new[] { true, false, false })));
        // The bits {true, false, false} become "001": index 0 is the last character, and reading
        // back restores index 0 as true.
        Assert.Equal("{\"flags\":\"001\"}", bits);
        BitArray back = JsonUtility.FromJson<SerializationBitArray>(bits).ToBitArray();
        Assert.Equal(new[] { true, false, false }, new[] { back[0], back[1], back[2] });
    }
}
