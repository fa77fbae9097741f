/*
 * Runs the in-match HUD and the end-of-match screens. Update refreshes the ranking and the minimap
 * flags on a half-second throttle, and it sorts the shared Player.Players list in place along the
 * way. Buttons and the A, S and D keys route to the local PlayerController, and a coroutine
 * rewrites the countdown once a second. UI must be assigned before Update or the coroutine reads
 * the child fields, because assigning UI is what runs Init. At the end of a match, ProcessFightEnd
 * chains a rank window, an MVP/green-king panel and a full ranking panel, then ClearAndBackHome.
 * Milestone titles queue in _flagInfos while one is already showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using DG.Tweening;
using System.Collections;

/// <summary>
/// 游戏主界面和游戏逻辑
/// </summary>
public class GameUIController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; ClearAndBackHome and the end-of-match chain reach the
    /// live controller through it.
    /// </summary>
    public static GameUIController Instance;
    /// <summary>
    /// Assigned as the root component's name whenever UI is set.
    /// </summary>
    public static string Name = "gameUI";

    /// <summary>
    /// One milestone message waiting in _flagInfos while _title is busy with another.
    /// </summary>
    public struct FlagInfo
    {
        public string msg;
        public string subMsg;
        public string soundName;
    }

    private FairyGUI.GComponent _ui;
    /// 自己头像
    private GObject _meFlag;
    /// 排名第一的头像
    private GObject _firstFlag;
    /// 自己仇人头像1
    private GObject _enemy1Flag;
    /// 自己仇人头像2
    private GObject _enemy2Flag;
    /// 剩余时间
    private GObject _txtTimeLeft;
    /// 游戏帧率
    private GObject _txtFps;
    /// 里程碑信息
    protected GComponent _title;

    /// <summary>
    /// Score popup that ShowScoreBonus fills and hides again after two seconds.
    /// </summary>
    protected GComponent _scoreBonusCom;

    ///长度
    private GObject _txtLength;
    /// 排名前8的玩家
    private GList _rankList;

    /// <summary>
    /// The brick button's "black" overlay; Init starts it full and OnBtnBrick refills it after each
    /// successful throw.
    /// </summary>
    public GLoader BrickMask;
    /// <summary>
    /// The speed button's "black" overlay; Init starts it empty, and after a teleport it is tweened
    /// from 1 down to 0 over three seconds.
    /// </summary>
    public GLoader SpeedMask;

    /// <summary>
    /// Real-time deadline for the next rank and flag refresh; -1 lets the first Update run the
    /// refresh at once.
    /// </summary>
    private float _nextProcessTime = -1;

    /// 世界地图宽度
    private float _worldMapWidth = 72;
    /// <summary>
    /// World extents used to normalise positions, with the world origin landing on the centre of
    /// the minimap.
    /// </summary>
    private float _worldMapHeight = 54;
    /// 小地图宽度
    private float _miniMapWidth = 300;
    /// <summary>
    /// Minimap size in UI pixels that the normalised position is scaled to.
    /// </summary>
    private float _miniMapHeight = 216;

    /// <summary>
    /// FIFO queue drained by the timer callback in ShowFlagInfo.
    /// </summary>
    List<FlagInfo> _flagInfos = new List<FlagInfo>();

    /// <summary>
    /// Setting this renames the root and runs Init, so it is the step that wires up the whole HUD.
    /// </summary>
    public GComponent UI
    {
        get
        {
            return _ui;
        }
        set
        {
            _ui = value;
            _ui.name = Name;
            Init();
        }
    }

    void Awake()
    {
        Instance = this;
    }
	
    public virtual void Start()
    {
        StartCoroutine(RefreshTime());
    }

    void OnDestroy()
    {		
        Instance = null;
        // Removes any KBEngine event handlers registered with this object as target.
        KBEngine.Event.deregisterIn(this);
    }

    /// <summary>
    /// The refresh uses realtimeSinceStartup, so it keeps its half-second pace even when timeScale
    /// changes; key presses pass a null context to the button handlers.
    /// </summary>
    public virtual void Update()
    {
        if(Time.realtimeSinceStartup > _nextProcessTime)
        {
            // The next deadline is measured from now, not from the old deadline, so a long stall
            // causes one refresh rather than a burst.
            _nextProcessTime = Time.realtimeSinceStartup + 0.5f;
            ShowRank();
            RefreshPostion();
        }
        if (Input.GetKeyDown(KeyCode.A))
        {
            OnBtnAttack(null);
        }
        if (Input.GetKeyDown(KeyCode.S))
        {
            OnBtnSpeed(null);
        }
        if(Input.GetKeyDown(KeyCode.D))
        {
            OnBtnBrick(null);
        }
        
    }

    /// <summary>
    /// Only runs while the local player is fighting. It relies on ShowRank having just sorted
    /// Player.Players, so index 0 is the leader. The first-place flag shows only when there are at
    /// least two players and the leader is someone else.
    /// </summary>
    private void RefreshPostion ()
    {
        if (!Player.Mine.IsFighting)
            return;
        if(Player.Mine.renderObj != null)
        {
            ShowPostion(Player.Mine.renderObj as PlayerController, _meFlag);
        }        
        if ((Player.Players.Count > 1) && (!Player.Players[0].isPlayer()) && Player.Players[0].renderObj != null)
        {
            _firstFlag.visible = true;
            ShowPostion(Player.Players[0].renderObj as PlayerController, _firstFlag);
        }
        else
        {
            _firstFlag.visible = false;
        }
        PlayerController meController = Player.Mine.renderObj as PlayerController;
        if (meController != null)
        {
            // Each handled count hides both enemy flags first, then shows a flag only for a hater
            // whose entity is found and has a render object; only counts of 0, 1 and 2 are
            // handled.
            if (meController.Haters.Count == 0)
            {
                _enemy1Flag.visible = false;
                _enemy2Flag.visible = false;
            }
            else if (meController.Haters.Count == 1)
            {
                _enemy1Flag.visible = false;
                _enemy2Flag.visible = false;
                KBEngine.Entity meHater;
                // TryGetValue sets meHater to null when the id is missing, and the following null
                // check covers that case.
                KBEngine.KBEngineApp.app.entities.TryGetValue(meController.Haters[0], out meHater);
                if (meHater != null && meHater.renderObj != null)
                {
                    ShowPostion(meHater.renderObj as PlayerController, _enemy1Flag);
                    _enemy1Flag.visible = true;
                }
            }
            else if(meController.Haters.Count == 2 )
            {
                _enemy1Flag.visible = false;
                _enemy2Flag.visible = false;
                KBEngine.Entity meHater;
                KBEngine.KBEngineApp.app.entities.TryGetValue(meController.Haters[0], out meHater);
                if (meHater != null && meHater.renderObj != null)
                {
                    ShowPostion(meHater.renderObj as PlayerController, _enemy1Flag);
                    _enemy1Flag.visible = true;
                }
                // Reusing meHater is fine, because TryGetValue overwrites it, with null on a miss,
                // so the first lookup's value cannot carry over.
                KBEngine.KBEngineApp.app.entities.TryGetValue(meController.Haters[1], out meHater);
                if (meHater != null && meHater.renderObj != null)
                {
                    ShowPostion(meHater.renderObj as PlayerController, _enemy2Flag);
                    _enemy2Flag.visible = true;
                }
            }
        }
    }

    /// <summary>
    /// Maps world x and y to minimap pixels, with y flipped because UI y grows downward. Example:
    /// x=18 gives 18/72+0.5=0.75, or 225 px; y=13.5 gives 0.5-0.25=0.25, or 54 px. Clamping pins
    /// off-map players to the edge, and a destroyed or missing transform skips the update.
    /// </summary>
    public void ShowPostion(PlayerController controller, GObject flag)
    {
        if (!controller.TransForm)
            return;
        float fx = controller.TransForm.position.x / (_worldMapWidth) + 0.5f;
        float fy = 0.5f - controller.TransForm.position.y / (_worldMapHeight);
        fx = Mathf.Clamp01(fx);
        fy = Mathf.Clamp01(fy);
        flag.xy = new Vector2(fx * _miniMapWidth, fy * _miniMapHeight);
    }

    /// <summary>
    /// Sort order: higher Score first, then the lower DieCount*3+Hat value, then the lower id.
    /// Example: with equal scores, DieCount 1 and Hat 2 gives 5, while DieCount 0 and Hat 4 gives
    /// 4, so the second player ranks higher.
    /// </summary>
    protected int Compare(Player a, Player b)
    {
        if (a.Score != b.Score)
            return -a.Score.CompareTo(b.Score);
        int ka = a.DieCount * 3 + a.Hat;
        int kb = b.DieCount * 3 + b.Hat;
        if (ka != kb)
            return ka.CompareTo(kb);
        else
            return a.id.CompareTo(b.id);
    }   

    #region UI界面初始化和事件绑定
    /// <summary>
    /// Looks up each child by name, so a renamed child in the package makes the later member calls
    /// throw. It hides the overlays and flags, binds the buttons and sets up the rank list. It also
    /// reads Player.Mine.Score, so Player.Mine must exist before UI is assigned.
    /// </summary>
    public virtual void Init()
    {        
        _txtLength = UI.GetChild("length_txt");
        _meFlag = UI.GetChild("meFlag");
        _firstFlag = UI.GetChild("firstFlag");
        _enemy1Flag = UI.GetChild("enemy1");
        _enemy2Flag = UI.GetChild("enemy2");
        _firstFlag.visible = false;
        _enemy1Flag.visible = false;
        _enemy2Flag.visible = false;
        _txtTimeLeft = UI.GetChild("timeLeft_txt");
        _txtFps = UI.GetChild("txtFps");

        _title = UI.GetChild("title").asCom;
        _title.visible = false;

        GObject btnAttack = UI.GetChild("btnAttack");
        btnAttack.onClick.Add(OnBtnAttack);
        (btnAttack as GButton).sound = null;
        GObject btnBrick = UI.GetChild("btnBrick");
        btnBrick.onClick.Add(OnBtnBrick);
        (btnBrick as GButton).sound = null;
        BrickMask = (btnBrick as GButton).GetChild("black").asLoader;

        GObject btnSpeed = UI.GetChild("btnSpeed");
        (btnSpeed as GButton).sound = null;
        btnSpeed.onClick.Add(OnBtnSpeed);
        SpeedMask = (btnSpeed as GButton).GetChild("black").asLoader;

        BrickMask.fillAmount = 1;
        SpeedMask.fillAmount = 0;

        _scoreBonusCom = UI.GetChild("txtForgive").asCom;
        _scoreBonusCom.visible = false;

        _rankList = UI.GetChild("rank").asList;
        // With a virtual list, ItemRender is called only for visible rows; the list stays empty
        // until the first ShowRank sets numItems.
        _rankList.SetVirtual();
        _rankList.itemRenderer = ItemRender;
        _rankList.numItems = 0;       
        DisplayLength(Player.Mine.Score);
    }

    public void OnBtnSpeed(EventContext context)
    {
        // The cooldown overlay restarts only when PrepairTeleport reports success.
        if (Player.Mine.renderObj != null && (Player.Mine.renderObj as PlayerController).PrepairTeleport())
        {
            SpeedMask.fillAmount = 1;
            // The getter always returns 1, so each tween starts from full no matter where an
            // earlier tween stopped.
            DOTween.To(() => { return 1.0f; }, v => SpeedMask.fillAmount = v, 0.0f, 3.0f);
        }
    }

    public void OnBtnAttack(EventContext context)
    {
        if (Player.Mine.renderObj != null)
        {
            (Player.Mine.renderObj as PlayerController).PrepairAttack();
        }
    }

    public void OnBtnBrick(EventContext context)
    {
        if(Player.Mine.renderObj != null && (Player.Mine.renderObj as PlayerController).PrepairThrowBrick())
        {
            BrickMask.fillAmount = 1;
        }
    }

    /// <summary>
    /// Loops until the component is destroyed. Example: 125 seconds shows "2:05", 45 shows "45",
    /// and zero or a negative value shows "0".
    /// </summary>
    IEnumerator RefreshTime()
    {
        while(true)
        {
            int time = Player.Mine.LeftTime();
            if (time > 0)
            {
                int minutes = time / 60;
                int seconds = time % 60;
                if (minutes > 0)
                    _txtTimeLeft.text = minutes.ToString() + ":" + seconds.ToString().PadLeft(2,'0');
                else
                    _txtTimeLeft.text = seconds.ToString();
            }
            else
            {
                _txtTimeLeft.text = "0";
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// The row index maps straight into the sorted Player.Players list, so the rows show the top of
    /// the current sort order; the local player's row is red.
    /// </summary>
    void ItemRender(int index, GObject item)
    {
        Player player = Player.Players[index];
        GComponent renderItem = item.asCom;
        GTextField rank = renderItem.GetChild("n0").asTextField;
        GTextField name = renderItem.GetChild("n1").asTextField;
        GTextField score = renderItem.GetChild("n2").asTextField;
        rank.text = (index + 1).ToString();
        name.text = player.Name;
        score.text = player.Score.ToString();
        if(player.isPlayer())
        {
            rank.color = Color.red;
            name.color = Color.red;
            score.color = Color.red;
        }
        else
        {
            rank.color = Color.white;
            name.color = Color.white;
            score.color = Color.white;
        }
    }

    public virtual void DisplayLength(UInt32 length)
    {
        _txtLength.text = length.ToString();
    }

    /// <summary>
    /// Sorting in place changes the shared list order that RefreshPostion and
    /// WaitAndProcessFightEnd rely on; the list shows at most eight rows.
    /// </summary>
    private void ShowRank()
    {
        Player.Players.Sort(Compare);
        if(Player.Players.Count > 8)
        {
            _rankList.numItems = 8;
        }
        else
        {
            _rankList.numItems = Player.Players.Count;
        }
    }

    /// <summary>
    /// Single pass over the players. The MVP has the highest Score, with ties going to the lower
    /// DieCount*3+Hat and then the lower id, which matches Compare's first place. The green king
    /// has the highest DieCount*3+Hat, with ties going to the lower Score and then the higher id.
    /// Starting from int.MinValue means the first player takes both roles, so the tie branches
    /// never see a null. An empty list leaves both null.
    /// </summary>
    protected void GetMVPAndGreenKing(out Player mvp, out Player king)
    {
        mvp = null;
        king = null;       
        int maxLength = int.MinValue;
        int maxDieKillCount = int.MinValue;
        for (int i = 0; i < Player.Players.Count; i++)
        {
            Player player = Player.Players[i];
            int length = player.Score;
            int dieKillCount = player.DieCount * 3 + player.Hat;
            if (length > maxLength)
            {
                mvp = player;
                maxLength = length;
            }
            else if (length == maxLength)
            {
                int mvpDieKillCount = mvp.DieCount * 3 + mvp.Hat;
                if (dieKillCount < mvpDieKillCount)
                {
                    mvp = player;
                }
                else if (dieKillCount == mvpDieKillCount)
                {
                    if (player.id < mvp.id)
                    {
                        mvp = player;
                    }
                }
            }
            if (dieKillCount > maxDieKillCount)
            {
                maxDieKillCount = dieKillCount;
                king = player;
            }
            else if (dieKillCount == maxDieKillCount)
            {
                if (player.Score < king.Score)
                {
                    king = player;
                }
                else if (player.Score == king.Score)
                {
                    if (player.id > king.id)
                    {
                        king = player;
                    }
                }
            }
        }        
    }

    /// <summary>
    /// Re-sorts, then builds one pooled row per player in rank order; the return button tears the
    /// match down through ClearAndBackHome.
    /// </summary>
    public virtual void ShowFightEndRanks(Player mvp, Player greenKing)
    {
        Player.Players.Sort(Compare);
        GComponent rankWindow = UIPackage.CreateObject(Const.MainPackageName, "GameOverPanel10").asCom;
        Tools.SetComponentFullScreen(rankWindow);
        GList rankList = rankWindow.GetChild("rankList").asList;
        for (int i = 0; i < Player.Players.Count; i++)
        {
            Player player = Player.Players[i];
            GComponent item = rankList.AddItemFromPool().asCom;
            int rank = i + 1;
            ShowRankItem(item, player, rank, mvp, greenKing);
        }
        rankWindow.GetChild("ReturnBtn").onClick.Add(() =>
        {
            ClearAndBackHome(rankWindow);
        });       
        GRoot.inst.AddChild(rankWindow);
    }

    /// <summary>
    /// Each call schedules its own two-second hide, so an earlier timer can hide a popup that a
    /// later call just showed.
    /// </summary>
    internal void ShowScoreBonus(int score, string name)
    {
        _scoreBonusCom.GetChild("name").text = name;
        _scoreBonusCom.GetChild("txtScore").text = "+" + score.ToString();
        _scoreBonusCom.visible = true;
        Timers.inst.Add(2.0f, 1, (object o) =>
        {
            _scoreBonusCom.visible = false;
        });
    }
    
    /// <summary>
    /// The top three use an image whose URL is built from the rank, unless useImage is false; other
    /// rows print the number. The MVP and green-king marks compare object references. Portrait
    /// halves load asynchronously by RoleID, and missing textures are ignored. The kill column uses
    /// the same DieCount*3+Hat value as the tie-breaks. The add button's data carries the player
    /// for AddFriend.
    /// </summary>
    protected void ShowRankItem(GComponent item, Player player, int rank, Player mvp, Player greenKing, bool useImage = true)
    {        
        if (rank <= 3)
        {
            if (useImage)
            {
                GObject icon = item.GetChild("icon");
                GObject textBack = item.GetChild("backHat");
                textBack.visible = false;
                if (icon != null)
                {
                    icon.asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "第" + rank);
                }
            }
            else
            {
                item.GetChild("rank").text = rank.ToString();
            }
        }
        else
        {
            item.GetChild("rank").text = rank.ToString();
        }
                
        if (mvp == player)
        {
            item.GetChild("mvp").visible = true;
        }
        else
        {
            item.GetChild("mvp").visible = false;
        }

        if (greenKing == player)
        {
            item.GetChild("greenking").visible = true;
        }
        else
        {
            item.GetChild("greenking").visible = false;
        }

        FileHelper.GetTexture(player.RoleID + "_1.png",
            (Texture t) =>
            {
                if (t == null)
                    return;
                item.GetChild("figure").asCom.GetChild("icon").asCom.GetChild("face").asLoader.texture = new NTexture(t);
            });
        FileHelper.GetTexture(player.RoleID + "_2.png",
            (Texture t) =>
            {
                if (t == null)
                    return;
                item.GetChild("figure").asCom.GetChild("icon").asCom.GetChild("back").asLoader.texture = new NTexture(t);
            });
        GTextField nameItem = item.GetChild("name").asTextField;
        nameItem.text = player.Name;
        if (player.isPlayer())
        {
            nameItem.color = Color.red;
        }
        item.GetChild("length").text = player.Score.ToString();
        item.GetChild("kill").text = (player.DieCount * 3 + player.Hat).ToString();
        if (player.CoinsCur > 0)
        {
            item.GetChild("nomoney").visible = false;
            item.GetChild("score").text = player.CoinsCur.ToString();
        }
        else
        {
            item.GetChild("score").visible = false;
            item.GetChild("iconMoney").visible = false;
        }
        GObject btnAdd = item.GetChild("btnAdd");
        btnAdd.data = player;
        btnAdd.onClick.Add(AddFriend);
    }

    /// <summary>
    /// Reads the player back from the button's data set in ShowRankItem, refuses the local player,
    /// and fires ReqFriendAdd with player.No and a zero byte.
    /// </summary>
    protected void AddFriend(EventContext context)
    {
        Player player = (context.sender as GObject).data as Player;
        if (player.isPlayer())
        {            
            Dialog.ShowFlash("不能添加自己为好友", 2.0f);
            return;
        }

        KBEngine.Event.fireIn("ReqFriendAdd", player.No, (Byte)0);
        Dialog.ShowFlash("请求已发送", 2.0f);
    }

    /// <summary>
    /// Clears the shared player list, destroys the player controllers and disables the joystick,
    /// then disposes the given window and the HUD before showing the main UI. Passing null skips
    /// disposing an end window; when Instance is null, disposing the HUD is skipped.
    /// </summary>
    protected static void ClearAndBackHome(GComponent overWindow)
    {
        Player.Players.Clear();
        PlayerController.DestroyPlayers();
        JoyStickController.Instance.Enabled = false;
        if (overWindow != null)
        {
            overWindow.Dispose();
        }
        if (GameUIController.Instance != null)
        {
            GameUIController.Instance.UI.Dispose();
        }
        MainUIController.Instance.Show();
    }

    #endregion

    #region NetWork Event

    internal void ProcessFightEnd(bool forceOver = false)
    {
        StartCoroutine(WaitAndProcessFightEnd(forceOver));
    }

    /// <summary>
    /// Waits half a second and clears the PlayerController cache; forceOver then goes straight home
    /// without results. In Single mode, rank is the local player's position in the last sorted list
    /// plus one, which is 0 if the player is absent. Team mode asks the 4vs4vs4 subclass, and any
    /// other mode leaves the rank at 0.
    /// </summary>
    internal IEnumerator WaitAndProcessFightEnd(bool forceOver = false)
    {
        yield return new WaitForSeconds(0.5f);        
        PlayerController.ClearCache();        
        if (forceOver)
        {
            ClearAndBackHome(null);
            yield break;
        }

        int rank = 0;
        switch (MainUIController.Instance.FightMode)
        {
            case FightMode.Single:
                {
                    rank = Player.Players.IndexOf(Player.Mine) + 1;
                }
                break;
            case FightMode.Team:
                {
                    rank = (Instance as GameUIController4vs4vs4).RefreshPositionAndRank(true);
                }
                break;
        }

        GComponent rankWindow = UIPackage.CreateObject(Const.MainPackageName, "GameOverRank").asCom;
        Tools.SetComponentFullScreen(rankWindow);
        rankWindow.GetChild("rank_txt").text = rank.ToString();
        rankWindow.GetChild("length_txt").text = Player.Mine.Score.ToString();
        // Shared by both click handlers: clicks within half a second of a window appearing are
        // ignored, so the tap that closes one window cannot also close the next.
        float nextClickTime = Time.realtimeSinceStartup + 0.5f;

        rankWindow.onClick.Add(() =>
        {
            if (Time.realtimeSinceStartup < nextClickTime)
                return;
            nextClickTime = Time.realtimeSinceStartup + 0.5f;
            rankWindow.Dispose();
            GComponent kingUI = UIPackage.CreateObject(Const.MainPackageName, "GameGreenking").asCom;
            Player mvp, greenKing;
            // MVP and green king are computed at click time from the current Player.Players.
            GetMVPAndGreenKing(out mvp, out greenKing);            
            Tools.SetComponentFullScreen(kingUI);
            GRoot.inst.AddChild(kingUI);          
            if (greenKing != null)
            {
                FileHelper.GetAudioClip(greenKing.RoleID + "_1.ogg", (AudioClip audio) =>
                {
                    // A null parent means the panel was removed before the clip loaded, so the
                    // sound is skipped; the texture callbacks below apply the same check.
                    if (kingUI.parent != null)
                        GRoot.inst.PlayOneShotSound(audio);
                });
                FileHelper.GetTexture(greenKing.RoleID + "_1.png",
                    (Texture t) =>
                    {
                        if (t == null)
                            return;
                        if (kingUI.parent != null)
                            kingUI.GetChild("face").asLoader.texture = new NTexture(t);
                    });
                FileHelper.GetTexture(greenKing.RoleID + "_2.png",
                    (Texture t) =>
                    {
                        if (t == null)
                            return;
                        if (kingUI.parent != null)
                            kingUI.GetChild("back").asLoader.texture = new NTexture(t);
                    });
                kingUI.GetChild("txtName").text = greenKing.Name;
                // Linear search for the green king's role config; the first matching Id supplies
                // the quote text.
                for (int i = 0; i < Cache.Instance.RoleConfigs.Count; i++)
                {
                    if (Cache.Instance.RoleConfigs[i].Id == greenKing.RoleID)
                    {
                        kingUI.GetChild("word").asCom.GetChild("n1").text = Cache.Instance.RoleConfigs[i].Word1;
                        break;
                    }
                }
                kingUI.GetChild("txtKillCount").text = (3 * greenKing.DieCount + greenKing.Hat).ToString();
            }
            kingUI.onClick.Add(() =>
            {
                if (Time.realtimeSinceStartup < nextClickTime)
                    return;
                kingUI.Dispose();
                // Goes through Instance so the virtual ShowFightEndRanks override of the live
                // controller is used; mvp and greenKing are the values computed when the king
                // panel opened.
                Instance.ShowFightEndRanks(mvp, greenKing);
            });          
        });
        GRoot.inst.AddChild(rankWindow);
    }

    /// <summary>
    /// While a title is showing, new calls only queue. Otherwise the title shows for 2.5 seconds
    /// with a sound loaded by name from Resources. When it hides, the queue is cleared if the fight
    /// is over, or else its head is removed and shown through a recursive call, so queued titles
    /// play one after another in arrival order.
    /// </summary>
    public void ShowFlagInfo(string msg, string subMsg, string soundName)
    {
        if(_title.visible)
        {
            _flagInfos.Add(new FlagInfo{ msg = msg, subMsg = subMsg, soundName = soundName });
            return;
        }
        _title.GetChild("txtMsg").text = msg;
        _title.GetChild("txtSubMsg").text = subMsg;
        _title.visible = true;
        GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/words/" + soundName));
        Timers.inst.Add(2.5f, 1, (object o) =>
          {
              _title.visible = false;
              if (!Player.Mine.IsFighting)
              {
                  _flagInfos.Clear();
              }
              else
              {
                  if(_flagInfos.Count > 0)
                  {
                      FlagInfo info = _flagInfos[0];
                      _flagInfos.RemoveAt(0);
                      ShowFlagInfo(info.msg, info.subMsg, info.soundName);
                  }
              }
          }
        );
    }
    #endregion

}
