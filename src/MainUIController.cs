/*
 * Builds and drives the main lobby screen. Assigning the `UI` property publishes the instance
 * through `Instance`, creates the joystick, and runs `Init`. `Init` wires the lobby buttons,
 * restores the saved fight mode and sound state, and opens the help and reward popups when they
 * apply. Each button opens a full-screen FairyGUI window on `GRoot`, or sends a request through
 * `Player.Mine.ReqSetInfoInMainThread`. The public `Show*` methods let other screens refresh the
 * header, the red-dot tips and the head textures after player data changes.
 */
using FairyGUI;
using System;
using UnityEngine;
using DG.Tweening;

public class MainUIController :MonoBehaviour
{
    /// <summary>
    /// Set only when `UI` is assigned, so it stays null until the lobby component exists;
    /// `RoleUIController` reaches the lobby through it.
    /// </summary>
    public static MainUIController Instance = null;

    private GComponent _ui;
    public GComponent UI
    {
        get { return _ui; }
        // The setter is the entry point: setup runs every time a component is assigned, not only
        // on first use.
        set
        {
            _ui = value;
            Instance = this;

            JoyStickController.Create();

            Init();
        }
    }

    private void Init()
    {
        SoundManager.PlayMusic("Sound/backnormal");
       // Restores the mode saved by the `FightMode` setter under the same key; 0 is used when
       // nothing has been saved yet.
       _fightMode = (FightMode)PlayerPrefs.GetInt(FightModeKey,0);

        ShowMyPlayerInfo();
        ShowHeadIcon();
        // The share button is hidden when WeChat is not installed or the server config has no
        // share URL, but its click handler below is still attached.
        if(!KDWeChatUtil.IsInstalled()||
            String.IsNullOrEmpty(Cache.Instance.PlayerInfo.GameConfig.ShareUrl))
        {
            UI.GetChild("btnShare").visible = false; 
        }

        UI.GetChild("btnShare").onClick.Add(OnShare);
        UI.GetChild("btnSet").onClick.Add(OnBtnHeadClick);
        UI.GetChild("btnNotice").onClick.Add(OnNotice);
        UI.GetChild("btnTask").onClick.Add(OnTask);
        UI.GetChild("btnShop").onClick.Add(OnBuyRole);
        UI.GetChild("btnSingle").onClick.Add(()=> {
            OnBeginFight(global::FightMode.Single);
        });
        UI.GetChild("btnTeam").onClick.Add(() => {
            OnBeginFight(global::FightMode.Team);
        });
        // Controller page 0 is the music-on look and page 1 the music-off look; `OnSoundClick`
        // keeps the same mapping.
        UI.GetChild("btnSound").asCom.GetController("c1").SetSelectedIndex(SoundManager.BackGroundEnable?0:1);
        UI.GetChild("btnSound").onClick.Add(OnSoundClick); 
        UI.GetChild("btnHelp").onClick.Add(OnHelp);      
        UI.GetChild("btnFriends").onClick.Add(OnFriend);
        UI.GetChild("btnCharge").onClick.Add(OnShop);
        // The key is written before the help is shown, so the help opens automatically only on the
        // first launch that lacks the key.
        if(!PlayerPrefs.HasKey("guide"))
        {
            PlayerPrefs.SetInt("guide", 1);
            OnHelp();
        }
        ShowRewardUI();
    }

    private void OnBuyRole(EventContext context)
    {
        GComponent roleUI = UIPackage.CreateObject(Const.MainPackageName, "Role").asCom;
        // Assigning `controller.UI` runs `RoleUIController.Init`, so the component must be created
        // before the assignment.
        RoleUIController controller = roleUI.displayObject.gameObject.AddComponent<RoleUIController>();
        controller.UI = roleUI;
        Tools.SetComponentFullScreen(roleUI);
        GRoot.inst.AddChild(roleUI);

    }

    private void OnSoundClick (EventContext context)
    {
        SoundManager.BackGroundEnable = !SoundManager.BackGroundEnable;
        UI.GetChild("btnSound").asCom.GetController("c1").SetSelectedIndex(SoundManager.BackGroundEnable?0:1);
    }

    private void OnBtnHeadClick(EventContext context)
    {
        // This settings window is added as a child of the lobby component, not of `GRoot`.
        GComponent setUI = UIPackage.CreateObject(Const.MainPackageName, "set").asCom;
        Tools.SetComponentFullScreen(setUI);
        setUI.GetChild("ID").text = "ID " + Player.Mine.No;
        setUI.GetChild("name").text = Player.Mine.Name;
        setUI.GetChild("btnChange").onClick.Add(() => {
            string newName = setUI.GetChild("name").text;
            // An empty name shows a dialog and leaves the window open, so the player can correct
            // the name.
            if (string.IsNullOrEmpty(newName))
            {
                Dialog.ShowOk("昵称不能为空", null, string.Empty);
                return;
            }
            if (Player.Mine.Name != newName)
            {
                // The request is sent, and the local name and lobby label are updated right away
                // without waiting for a server reply. An unchanged name only closes the window.
                Player.Mine.ReqSetInfoInMainThread(SetInfoHead.NickName, newName);
                Player.Mine.Name = newName;
                UI.GetChild("name").text = Player.Mine.Name;
            }
            setUI.Dispose();
        });

        setUI.GetChild("btnLeave").onClick.Add(() => {
            // Clearing every saved preference also removes the fight mode and the guide key, so
            // the help shows again on the next lobby entry.
            PlayerPrefs.DeleteAll();
            Tools.Relogin();

        });

        UI.AddChild(setUI);
    }

    private  void ShowMyHeadInfo(GComponent comUI)
    {
        comUI.GetChild("icon").asLoader.url = GetHeadIconUrl();
        comUI.GetChild("ID").text = "ID " + Player.Mine.No.ToString();
        comUI.GetChild("name").text = Player.Mine.Name;
    }

    private void OnShare(EventContext context)
    {
        ShowShareUI();
    }

    public void ShowShareUI(RoleConfig config = null)
    {
        // With no role config, 0 is sent as the role id, which marks a plain game share rather
        // than a role share.
        int roleID =config==null?0: config.Id;
        GComponent share = UIPackage.CreateObject(Const.MainPackageName, "分享窗口").asCom;

        var txt = Resources.Load<TextAsset>("icon");
        string img = txt.text;

        // A null config shows the coin reward for sharing; a role config hides the coin parts and
        // shows the role name instead.
        if(config==null)
        {
            share.GetChild("num").text = Cache.Instance.PlayerInfo.ShareCoins.ToString();
            share.GetChild("name").visible = false;
            share.GetChild("n83").visible = false;
        }
        else
        {
            share.GetChild("n84").visible = false;
            share.GetChild("icon").visible = false;
            share.GetChild("num").visible = false;
            share.GetChild("name").text = config.Name;
        }

        share.GetChild("btnBack").onClick.Add(() => {
            share.Dispose();
        });
        share.GetChild("btnFriend").onClick.Add(() => 
        {
            // The share link appends query parameters to the configured URL. For example, player
            // number 123 named "A B" with role 5 gives `?no=123&uname=A%20B&bundleid=<app
            // id>&roleID=5`. Only the name is escaped.
            KDWeChatUtil.Share(ShareType.WXSceneSession, Cache.Instance.PlayerInfo.GameConfig.ShareTitle, Cache.Instance.PlayerInfo.GameConfig.ShareDesc, img,
                Cache.Instance.PlayerInfo.GameConfig.ShareUrl+ "?no=" + Player.Mine.No+
                "&uname="+ Uri.EscapeDataString(Player.Mine.Name)+
                "&bundleid=" + Application.identifier+
                "&roleID="+ roleID,
                
                
                (bool success, String desc) => {
                if(success)
                {
                    Dialog.ShowFlash("分享成功", 2f);
                }
                else
                {
                    Dialog.ShowFlash("分享失败", 2f);
                }
            });

            // The window closes as soon as the share starts; the callback only shows a two-second
            // flash with the result.
            share.Dispose();
        });
        share.GetChild("btnArea").onClick.Add(() => {
            // Same request as the friend button, but sent to the timeline scene instead of a chat
            // session.
            KDWeChatUtil.Share(ShareType.WXSceneTimeline, Cache.Instance.PlayerInfo.GameConfig.ShareTitle, Cache.Instance.PlayerInfo.GameConfig.ShareDesc, img,
                Cache.Instance.PlayerInfo.GameConfig.ShareUrl + "?no=" + Player.Mine.No+
                "&uname=" + Uri.EscapeDataString(Player.Mine.Name)+
                "&bundleid=" + Application.identifier +
                "&roleID=" + roleID,
                
                (bool success, String desc) => {
                if (success)
                {
                    Dialog.ShowFlash("分享成功", 2f);
                }
                else
                {
                    Dialog.ShowFlash("分享失败", 2f);
                }
            });

            share.Dispose();
        });
        Tools.SetComponentFullScreen(share);
        GRoot.inst.AddChild(share);
    }

    private string GetHeadIconUrl()
    {
        return Player.Mine.HeadIcon;
    }

    /// <summary>
    /// Called from `Init` and from `Show`, so the header and the three red-dot tips follow the
    /// latest `FlagHelper` state whenever the lobby reappears.
    /// </summary>
    public void ShowMyPlayerInfo()
    {
        UI.GetChild("name").text = Player.Mine.Name;
        UI.GetChild("ID").text = "ID " + Player.Mine.No;
        UI.GetChild("money").text = Player.Mine.Coins.ToString();

        if(FlagHelper.ShowChatTip)
        {
            ShowChatTip(true);
        }
        else
        {
            ShowChatTip(false);
        }

        if (FlagHelper.NewNoticeTip)
        {
            ShowNoticeTip(true);
        }
        else
        {
            ShowNoticeTip(false);
        }
        
        if(FlagHelper.NewTaskTip)
        {
            ShowTaskTip(true);
        }
        else
        {
            ShowTaskTip(false);
        }
        Cache.Instance.ShowShareReward(null);
    }
    public  void ShowHeadIcon()
    {
        // Textures are loaded asynchronously by file name: `<RoleID>_1.png` for the face and
        // `<RoleID>_2.png` for the background. A null texture leaves the current image unchanged.
        FileHelper.GetTexture(Cache.Instance.PlayerInfo.RoleID +"_1.png",(Texture tex)=> {
            if (tex==null)
            {
                return;
            }
            UI.GetChild("face").asLoader.texture = new NTexture(tex);
        });

        FileHelper.GetTexture(Cache.Instance.PlayerInfo.RoleID + "_2.png", (Texture tex) => {
            if (tex == null)
            {
                return;
            }
            UI.GetChild("back").asLoader.texture = new NTexture(tex);
        });
    }

    public void ShowRewardUI()
    {
        // Nothing happens until the lobby component has a parent in the display tree.
        if(UI.parent!=null)
        {
            if (FlagHelper.NewTaskTip)
            {
                // A pending task tip immediately asks the server for task info, the same as
                // pressing the task button.
                OnTask(null);
            }
            if (FlagHelper.NewRewardTip)
            {
                GComponent dailyRewardWindow = UIPackage.CreateObject(Const.MainPackageName, "送豆子窗口").asCom;
                Tools.SetComponentFullScreen(dailyRewardWindow);


                // Claiming sends the request, closes the window, and clears the daily-coin flag
                // locally so the popup is not offered again.
                dailyRewardWindow.GetChild("btnGet").onClick.Add(() => {
                    Player.Mine.ReqSetInfoInMainThread(SetInfoHead.GetDailyCoins, string.Empty);
                    dailyRewardWindow.Dispose();
                    Player.Mine.SetFlagValue((int)FlagBit.DailyCoins.Type, (int)FlagBit.DailyCoins.Index,false);
                });
                GRoot.inst.AddChild(dailyRewardWindow);
            }
        }
    }

    /// <summary>
    /// Maps the bonus type 1 to 4 to a package icon; any other type gives an empty URL.
    /// </summary>
    private string GetHongBaoIconUrl(int type)
    {
        switch (type)
        {
            case 1:
                return UIPackage.GetItemURL(Const.MainPackageName, "bean");
            case 2:
                return UIPackage.GetItemURL(Const.MainPackageName, "hongbao_a");
            case 3:
                return UIPackage.GetItemURL(Const.MainPackageName, "hongbao_b");
            case 4:
                return UIPackage.GetItemURL(Const.MainPackageName, "hongbao_c");
        }
        return string.Empty;
    }

    public void OnSetting()
    {
        GComponent setUI = UIPackage.CreateObject(Const.MainPackageName, "设置窗口").asCom;
        Tools.SetComponentFullScreen(setUI);

        setUI.GetChild("ruleBasic").onClick.Add(() => {
            GComponent ruleUI = UIPackage.CreateObject(Const.MainPackageName, "规则窗口").asCom;
            Tools.SetComponentFullScreen(ruleUI);

            // Both rule buttons reuse the same window template and differ only in the help text
            // asset they load.
            TextAsset txt = Resources.Load<TextAsset>("Help/doudizhu");
            ruleUI.GetChild("words").text = txt.text;

            ruleUI.GetChild("btnBack").onClick.Add(() => {
                ruleUI.Dispose();
            });
            GRoot.inst.AddChild(ruleUI);
        });

        setUI.GetChild("ruleAward").onClick.Add(() => {
            GComponent helpUI = UIPackage.CreateObject(Const.MainPackageName, "规则窗口").asCom;
            Tools.SetComponentFullScreen(helpUI);

            TextAsset txt2 = Resources.Load<TextAsset>("Help/game");
            helpUI.GetChild("words").text = txt2.text;
            helpUI.GetChild("btnBack").onClick.Add(() => {
                helpUI.Dispose();
            });
            GRoot.inst.AddChild(helpUI);
        });

        setUI.GetChild("sound").text = SoundManager.EffectEnable ? "音效 开" : "音效 关";
        setUI.GetChild("music").text = SoundManager.BackGroundEnable ? "音乐 开" : "音乐 关";

        setUI.GetChild("btnBack").onClick.Add(() => {
            setUI.Dispose();
        });
        // Each toggle flips the setting in `SoundManager` and then rewrites its own label from the
        // new value.
        setUI.GetChild("sound").onClick.Add(() => {
            SoundManager.EffectEnable = !SoundManager.EffectEnable;
            setUI.GetChild("sound").text = SoundManager.EffectEnable ? "音效 开" : "音效 关";
        });
        setUI.GetChild("music").onClick.Add(() => {
            SoundManager.BackGroundEnable = !SoundManager.BackGroundEnable;
            setUI.GetChild("music").text = SoundManager.BackGroundEnable ? "音乐 开" : "音乐 关";
        });

        GRoot.inst.AddChild(setUI);
    }

    private void OnTask(EventContext context)
    {
        // Only the request goes out here; the tip and the flag are cleared before any reply
        // arrives.
        Player.Mine.ReqSetInfoInMainThread(SetInfoHead.ReqRewardITaskInfo, string.Empty);
        ShowTaskTip(false);
        Player.Mine.SetFlagValue((int)FlagBit.TaskTip.Type, (int)FlagBit.TaskTip.Index, false);
    }

    public void ShowTaskRwardUI(string msg)
    {

        // `Accept` selects the window state: 1 wires the confirm button to claim the reward, 0
        // disables confirm, and any other value switches controller `c1` to page 1.
        TaskReward taskReward = JsonUtility.FromJson<TaskReward>(msg);
        GComponent infoWindow = UIPackage.CreateObject(Const.MainPackageName, "window_task").asCom;
        infoWindow.GetChild("rate").text = taskReward.Desc;
        infoWindow.GetChild("award").text = taskReward.Reward.ToString();

        infoWindow.GetController("c1").SetSelectedIndex(0);
        if (taskReward.Accept == 1)
        {
            infoWindow.GetChild("button_confirm").onClick.Add(() => {
                Player.Mine.ReqSetInfoInMainThread(SetInfoHead.GetTaskReward, string.Empty);
                infoWindow.Dispose();
            });
        }
        else if (taskReward.Accept == 0)
        {
            infoWindow.GetChild("button_confirm").enabled = false;
        }
        else
        {
            infoWindow.GetController("c1").SetSelectedIndex(1);
        }

        infoWindow.GetChild("btnclose").onClick.Add(() => {
            infoWindow.Dispose();
        });

        Tools.SetComponentFullScreen(infoWindow);
        GRoot.inst.AddChild(infoWindow);
    }

    private void OnNotice(EventContext context)
    {
        Player.Mine.ReqSetInfoInMainThread(SetInfoHead.ReqNoticeInfo, string.Empty);
        Player.Mine.SetFlagValue((int)FlagBit.NoticeTip.Type, (int)FlagBit.NoticeTip.Index, false);
        ShowNoticeTip(false);
    }
    private void OnFriend(EventContext context)
    {
        Player.Mine.SetFlagValue((int)FlagBit.PriChatMessage.Type, (int)FlagBit.PriChatMessage.Index, false);
        Player.Mine.SetFlagValue((int)FlagBit.QueChatMessage.Type, (int)FlagBit.QueChatMessage.Index, false);
        ShowChatTip(false);
        GComponent friendUI = UIPackage.CreateObject(Const.MainPackageName, "FRIENDS").asCom;
        FriendUIController controller = friendUI.displayObject.gameObject.AddComponent<FriendUIController>();
        controller.UI = friendUI;

        Tools.SetComponentFullScreen(friendUI);
        GRoot.inst.AddChild(friendUI);
    }

    private void OnShop(EventContext context)
    {
        // `ShopUIController.Init` reads `PayManager.Instance.Products`, so the shop is not opened
        // at all when the pay manager is missing.
        if(PayManager.Instance ==null)
        {
            return;
        }
        GComponent shopUI = UIPackage.CreateObject(Const.MainPackageName, "商店窗口").asCom;
        ShopUIController controller = shopUI.displayObject.gameObject.AddComponent<ShopUIController>();
        controller.UI = shopUI;

        Tools.SetComponentFullScreen(shopUI);
        GRoot.inst.AddChild(shopUI);
    }

    private void OnHelp() 
    {
        GComponent helpUI = UIPackage.CreateObject(Const.MainPackageName, "help").asCom;
        Tools.SetComponentFullScreen(helpUI);

        GRoot.inst.AddChild(helpUI);

        GList list = helpUI.GetChild("n20").asList;

        helpUI.GetChild("n30").onClick.Add(()=> {
            helpUI.Dispose();
        });

        // After each scroll stops, the page indicator controller is set to the list's current
        // horizontal page.
        list.scrollPane.onScrollEnd.Add(() => {
            helpUI.GetController("c1").SetSelectedIndex(list.scrollPane.currentPageX);
        });
    }

    internal void ShowNotice(string msg)
    {
        GComponent noticeUI = UIPackage.CreateObject(Const.MainPackageName, "Notice").asCom;
        noticeUI.GetChild("text").text = msg;
        noticeUI.GetChild("btnClose").onClick.Add(()=> {
            noticeUI.Dispose();
        });
        Tools.SetComponentFullScreen(noticeUI);
        GRoot.inst.AddChild(noticeUI);
    }

    private FightMode _fightMode = FightMode.Single;
    public FightMode FightMode
    {
        get {return _fightMode; }
        set
        {
            // Every assignment is persisted, so the mode survives restarts and is read back in
            // `Init`.
            _fightMode = value;
            PlayerPrefs.SetInt(FightModeKey, (int)_fightMode);
        }
    }
    const string FightModeKey = "fightMode";
    public void OnBeginFight(FightMode fightMode)
    {
        // The mode is stored before the invite window opens, so the team screen can read the
        // chosen mode.
        FightMode = fightMode;
        CreateTeamInviateUI(true);
    }
    /// <summary>
    /// Each call creates a new invite window; `isHost` is passed through to
    /// `TeamUIController.Init`, and the controller is returned so callers can drive it.
    /// </summary>
    public TeamUIController CreateTeamInviateUI(bool isHost= true)
    {
        GComponent teamUI = UIPackage.CreateObject(Const.MainPackageName, "inviteFriends").asCom;
        TeamUIController controller = teamUI.displayObject.gameObject.AddComponent<TeamUIController>();
        controller.Init(teamUI,isHost);
        Tools.SetComponentFullScreen(teamUI);
        GRoot.inst.AddChild(teamUI);

        return controller;

    }

    /// <summary>
    /// Re-adds the lobby to `GRoot` when returning from a match, marks the player as not fighting,
    /// and refreshes the header.
    /// </summary>
    public void Show(bool showBanner = false)
    {
        if (showBanner)
        {//广告显示的时候

            Admanager.Instance.ShowFullScreenAd(null);

            SoundManager.PlayMusic("Sound/backnormal");
        }

        Player.Mine.IsFighting = false;
        GRoot.inst.AddChild(UI);
        ShowMyPlayerInfo();
        Cache.Instance.ShowBubble(null);
    }

    /// <summary>
    /// Each lobby button component is expected to contain a child named `new`, which is used as its
    /// red dot.
    /// </summary>
    public void ShowChatTip(bool show)
    {
        UI.GetChild("btnFriends").asCom.GetChild("new").visible = show;
    }

    public void ShowNoticeTip(bool show)
    {
        UI.GetChild("btnNotice").asCom.GetChild("new").visible = show;
    }

    public void ShowTaskTip(bool show)
    {
        UI.GetChild("btnTask").asCom.GetChild("new").visible = show;
    }
}
