/*
 * Boots the game and logs the player in. Start reads a JSON config from Resources and pushes its
 * IDs into the ad, WeChat, sound and UI singletons. It fades in a logo, then creates or reuses a
 * KBEClient pointed at the configured server. processLogin logs in with credentials saved in
 * PlayerPrefs, or hands off to CreateAccountAndLoginWithWeChat, which lets the player log in
 * through WeChat or skip to a generated account. Progress is tracked by polling KBEClient.NetState
 * once per frame rather than by callbacks. Start then waits for the player entity and its
 * PlayerInfo before ShowMainUI swaps the logo for the start panel and an optional ad.
 */
using FairyGUI;
using KBEngine;
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using DG.Tweening;

public class FlashLogo : MonoBehaviour {

    /// <summary>
    /// PlayerPrefs keys under which the login credentials are written after a successful login and
    /// read back by processLogin on the next launch.
    /// </summary>
    string _accountNameKey = "account";
    string _passwordKey = "password";

	// Use this for initialization
	IEnumerator Start () {
        // -1 is Unity's SleepTimeout.NeverSleep, so the screen stays on through the logo and the
        // login waits.
        Screen.sleepTimeout = -1;
        Application.targetFrameRate = 60;
        const string key = "config";
        // Loads Resources/config as a TextAsset; the asset is unloaded right after parsing because
        // only the SimpleConfig copy is used afterwards.
        var configTextAsset = Resources.Load<TextAsset>(key);
        SimpleConfig config = null;
        if (configTextAsset != null)
        {
            string jsonString = configTextAsset.text;
            config = JsonUtility.FromJson<SimpleConfig>(jsonString);
            Resources.UnloadAsset(configTextAsset);
        }
        Admanager._takingDataID = config.TalkDataID;
        KDWeChatUtil._appID = config.WxAppID;
        KDWeChatUtil._secret = config.WxAppSecret;
        Admanager._admobBannerID = config.AdmobBannerID;
        Admanager._admobInterstitialID = config.AdmobInterstitialID;
        Admanager._admobVideoID = config.AdmobVideoID;

        Application.runInBackground = true;
        Admanager.Initialize();
        KDWeChatUtil.Init();

        // This camera object supplies the AudioSource for SoundManager and, when a KBEngine app
        // already exists, the KBEClient component to reuse.
        GameObject go = GameObject.Find("Stage Camera");
        SoundManager.AudioSource = go.GetComponent<AudioSource>();
        SoundManager.Init();

        DG.Tweening.DOTween.Init();
        DG.Tweening.DOTween.defaultEaseType = DG.Tweening.Ease.Linear;

        I18NResource.InitTextsForOneLanguage();
        UIConfig.buttonSound = Resources.Load<AudioClip>("Sound/btn");
        UIConfig.defaultFont = "方正汉真广标简体,黑体,方正粗圆_GBK,Gill Sans Ultra Bold,";
        UIObjectFactory.SetLoaderExtension(typeof(MyLoader));

        // FairyGUI scales all content relative to a 1920x1080 design resolution.
        GRoot.inst.SetContentScaleFactor(1920, 1080);
        UIPackage.AddPackage("UI/" + Const.MainPackageName);
        GComponent window = UIPackage.CreateObject(Const.MainPackageName, "Logo").asCom;
        GRoot.inst.AddChild(window);
        Tools.SetComponentFullScreen(window);
        // The logo starts fully transparent; TweenFade(1, 1) brings it to full opacity over one
        // second, and the one-second wait lets that fade finish before any networking starts.
        window.alpha = 0;
        window.TweenFade(1, 1);
        yield return new WaitForSeconds(1);

        // On a fresh launch there is no KBEngine app yet, so a new KBEClient is attached to this
        // object; otherwise the one already on the camera object is reused.
        if (KBEngineApp.app == null)
        {
            //加载KBEClient以便后续登录
            Cache.Instance.KBEClient = gameObject.AddComponent<KBEClient>();
        }
        else
        {
            Cache.Instance.KBEClient = go.GetComponent<KBEClient>();
        }

        //初始化kbe
        Cache.Instance.KBEClient.ip = config.Ip;
        // The server address and port must be set before processLogin calls login or
        // createAccount.
        Cache.Instance.KBEClient.port = config.Port;

        Cache.Instance.Version = config.Version;
        // Runs the whole login coroutine; if it ends with the client gone or not in
        // NetState.Login, startup stops here and the logo stays on screen.
        yield return processLogin();
        if (Cache.Instance.KBEClient == null || Cache.Instance.KBEClient.NetState != NetState.Login)
        {
            yield break;
        }
        (KBEngineApp.app.player() as Account).LogDeviceInfoToServer();
        // After login, waits for the player entity to be ready and then for the server to send
        // PlayerInfo with a GameConfig; yield return 1 only resumes on the next frame.
        while (Cache.Instance.KBEClient.NetState != NetState.PlayerIsOk)
        {
            yield return 1;
        }
        //等待服务器返回账户详细信息再进入游戏主界面
        while (Cache.Instance.PlayerInfo == null || Cache.Instance.PlayerInfo.GameConfig == null)
        {

            yield return 1;
        }
        ShowMainUI(window);
    }

    /// <summary>
    /// Adds the start panel at child index 0 so it renders beneath the logo, which then fades out
    /// to reveal it; an ad panel, when shown, is added on top of both.
    /// </summary>
    private void ShowMainUI(GComponent flashWindow)
    {
        GComponent gameStartPanel = UIPackage.CreateObject(Const.MainPackageName, "GameStartPanel").asCom;
        Tools.SetComponentFullScreen(gameStartPanel);
        GRoot.inst.AddChildAt(gameStartPanel, 0);
        gameStartPanel.displayObject.gameObject.AddComponent<MainUIController>().UI = gameStartPanel;

        // When the server's AdImg differs from the value saved under "adimg", the cached adimg.jpg
        // is deleted and the new value saved, so an old image file is not reused for a new AdImg.
        if (!string.IsNullOrEmpty(Cache.Instance.PlayerInfo.AdImg))
        {
            string path = PlayerPrefs.GetString("adimg", string.Empty);
            if (Cache.Instance.PlayerInfo.AdImg != path)
            {
                if (File.Exists(Const.RoleInfoPath + "adimg.jpg"))
                {
                    File.Delete(Const.RoleInfoPath + "adimg.jpg");
                }
                PlayerPrefs.SetString("adimg", Cache.Instance.PlayerInfo.AdImg);
            }
            FileHelper.GetTexture("adimg.jpg", (texture) =>
            {
                AdUIController controller = null;
                // With no texture only the logo fades out; otherwise the ad panel goes on top, and
                // its CountDown starts only once the logo fade completes and the logo is disposed.
                if (texture != null)
                {
                    GComponent adPanel = UIPackage.CreateObject(Const.MainPackageName, "AD").asCom;
                    Tools.SetComponentFullScreen(adPanel);
                    adPanel.GetChild("icon").asLoader.texture = new NTexture(texture);
                    controller = adPanel.displayObject.gameObject.AddComponent<AdUIController>();
                    controller.UI = adPanel;
                    GRoot.inst.AddChild(adPanel);
                }
                flashWindow.TweenFade(0, 1).OnComplete(() =>
                {
                    flashWindow.Dispose();
                    if (controller != null)
                    {
                        FairyGUI.Timers.inst.StartCoroutine(controller.CountDown());
                    }
                });
            }, Cache.Instance.PlayerInfo.AdImg);
        }
        else
        {
            flashWindow.TweenFade(0, 1).OnComplete(() =>
            {
                flashWindow.Dispose();
            });
        }
    }

    /// <summary>
    /// Both the saved name and password must be empty to go to account creation; if only one is
    /// empty, login is still tried. The third login argument is "wechat" for accounts saved after a
    /// WeChat login, otherwise "needcheck".
    /// </summary>
    IEnumerator processLogin()
    {
        string accountName = PlayerPrefs.GetString(_accountNameKey);
        string password = PlayerPrefs.GetString(_passwordKey);
        bool isWechat = PlayerPrefs.GetInt("wechat") == 1;
        if (string.IsNullOrEmpty(accountName) && string.IsNullOrEmpty(password))
        {
            yield return StartCoroutine(CreateAccountAndLoginWithWeChat());
            yield break;
        }
        yield return 1;
        yield return 1;
        Cache.Instance.KBEClient.login(accountName, password, isWechat ? "wechat" : "needcheck");
        // Returns once NetState is Login or the client is null; Start checks which of the two
        // happened.
        while (Cache.Instance.KBEClient != null && Cache.Instance.KBEClient.NetState != NetState.Login)
        {
            yield return 1;
        }
    }

    /// <summary>
    /// If WeChat is installed, shows a login screen with a WeChat button and a skip button;
    /// otherwise an account is created straight away. clicked blocks a second submit while one is
    /// pending and is cleared again on failure so the player can retry.
    /// </summary>
    IEnumerator CreateAccountAndLoginWithWeChat()
    {
        //未设置过账户名密码
        string accountName = string.Empty, passWord = string.Empty;
        bool clicked = false, isWechat = true;
        Action close = null;
        if (KDWeChatUtil.IsInstalled())
        {
            GComponent newPlayerUI = UIPackage.CreateObject(Const.MainPackageName, "登录界面").asCom;
            newPlayerUI.name = "newplayer";
            close = () =>
            {
                newPlayerUI.Dispose();
            };
            newPlayerUI.GetChild("button_wechat").onClick.Add(() =>
            {
                if (clicked)
                {
                    return;
                }
                if (!KDWeChatUtil.IsInstalled())
                {
                    Dialog.ShowOk("没有安装微信，请使用跳过按钮");
                    return;
                }
                clicked = true;

                // On success the WeChat unionid becomes the account name with an empty password,
                // and the full WeChat JSON is sent as the login data after a "wechat:" prefix.
                KDWeChatUtil.Login((success, jsonInfo) =>
                {
                    if (success)
                    {
                        WeChatUserInfo userInfo = JsonUtility.FromJson<WeChatUserInfo>(jsonInfo);
                        accountName = userInfo.Unionid;
                        PlayerPrefs.SetString("wechaticon", userInfo.Headimgurl);
                        Cache.Instance.KBEClient.login(userInfo.Unionid, "", "wechat:" + jsonInfo);

                    }
                    else
                    {
                        clicked = false;
                    }
                });
            });

            newPlayerUI.GetChild("btnSkip").onClick.Add(() =>
            {
                if (clicked)
                {
                    return;
                }
                clicked = true;
                isWechat = false;
                // Generated name example: a 36-character GUID string minus its first two
                // characters leaves 34, and removing the 4 dashes leaves 30 hex digits, so "hh"
                // plus these is 32 characters. The password is a full GUID with its dashes.
                accountName = Guid.NewGuid().ToString();
                accountName = "hh" + accountName.Substring(2).Replace("-", string.Empty);
                passWord = Guid.NewGuid().ToString();
                Cache.Instance.KBEClient.createAccount(accountName, passWord, "needcheck");

            });
            Tools.SetComponentFullScreen(newPlayerUI);
            GRoot.inst.AddChild(newPlayerUI);
        }
        else
        {
            // No WeChat means no screen is shown: after a 0.3 s pause an account is created
            // directly.
            clicked = true;
            isWechat = false;
            yield return new WaitForSeconds(0.3f);
            accountName = Guid.NewGuid().ToString();
            accountName = "hh" + accountName.Substring(2).Replace("-", string.Empty);
            passWord = Guid.NewGuid().ToString();
            Cache.Instance.KBEClient.createAccount(accountName, passWord, "needcheck");
        }

        // Polls every frame. On the skip path it waits for CreateAccountOK, then logs in with the
        // generated pair; a name error resets NetState to None and clicked to false so that
        // pressing skip again generates fresh credentials.
        while (true)
        {
            // This yields one frame but does not skip the state checks below.
            if (!clicked)
            {
                yield return 1;
            }
            if (isWechat == false)
            {
                //微信跳过
                if (Cache.Instance.KBEClient.NetState == NetState.CreateAccountOK)
                {
                    // Credentials are saved here before login completes; the loop after the break
                    // waits for NetState.Login.
                    Cache.Instance.KBEClient.login(accountName, passWord, "needcheck");
                    PlayerPrefs.SetInt("wechat", isWechat ? 1 : 0);
                    PlayerPrefs.SetString(_accountNameKey, accountName);
                    PlayerPrefs.SetString(_passwordKey, passWord);
                    if (close != null)
                    {
                        close();
                    }
                    break;
                }
                if (Cache.Instance.KBEClient.NetState == NetState.CreateAccountFail_NeedRightName
                    || Cache.Instance.KBEClient.NetState == NetState.CreateAccountFail_SameName)
                {
                    Dialog.ShowFlash(Cache.Instance.KBEClient.NetState == NetState.CreateAccountFail_NeedRightName
                    ? I18NResource.GetText("The account and password can only use English and digital") : I18NResource.GetText("This account already exists"), 2f);
                    //点击了跳过按钮，账号密码生成冲突，重新生成
                    Cache.Instance.KBEClient.NetState = NetState.None;
                    clicked = false;
                }
                else
                {
                    yield return 1;
                }
            }
            else
            {
                // WeChat path: a connect or login failure clears clicked so the WeChat button can
                // be pressed again.
                if (Cache.Instance.KBEClient != null)
                {
                    if (Cache.Instance.KBEClient.NetState == NetState.ConnectFailed || Cache.Instance.KBEClient.NetState == NetState.LoginFailed)
                    {
                        //网络失败等原因，需要重新开始
                        clicked = false;
                    }
                }
                if (Cache.Instance.KBEClient != null && Cache.Instance.KBEClient.NetState == NetState.Login)
                {
                    //登录成功就结束前面的登录流程
                    if (close != null)
                    {
                        close();
                    }
                    break;
                }
                yield return 1;
            }
        }
        // Once logged in, the credentials and WeChat flag are stored so that the next launch takes
        // the processLogin path instead.
        while (Cache.Instance.KBEClient != null && Cache.Instance.KBEClient.NetState != NetState.Login)
        {
            yield return 1;
        }
        if (Cache.Instance.KBEClient != null && Cache.Instance.KBEClient.NetState == NetState.Login)
        {
            PlayerPrefs.SetInt("wechat", isWechat ? 1 : 0);
            PlayerPrefs.SetString(_accountNameKey, accountName);
            PlayerPrefs.SetString(_passwordKey, passWord);
        }
    }
}
