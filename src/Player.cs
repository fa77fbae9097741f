/*
 * Client-side KBEngine entity for a player. It exposes server-defined properties, forwards client
 * requests to the server, and turns server callbacks into UI and controller updates. A request
 * such as SendCoord or BeginFight fires an In event; the handler registered under that name then
 * calls baseCall or cellCall, using the same string as the remote method name. Server callbacks
 * such as OnNewCoord fire an Out event, and the handler of that name updates render objects or UI.
 * Only the local player's __init__ registers these handlers, so Player.Mine handles them all and
 * the originating entity travels as an argument.
 */
using FairyGUI;
using FairyGUI.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;
using Event = KBEngine.Event;
using KBEngine;

public class Player : Entity
{
    /// <summary>
    /// Set in __init__ to the local player entity. Many handlers read it, so it must be set before
    /// they run.
    /// </summary>
    public static Player Mine;

    /// <summary>
    /// Shared by every instance. AddPlayer keeps one entry per entity id, and RemovePlayer drops
    /// entries only while Mine is fighting.
    /// </summary>
    public static List<Player> Players = new List<Player>();

    //事件  
    private const string Event_LeaveWorld = "EventLeaveWorld";
    /// <summary>
    /// Each name is also the name of the method on this class that registerOut binds to it, so
    /// renaming a method without its constant breaks the dispatch.
    /// </summary>
    private const string Event_FightEnd = "ProcessFightEnd";
    private const string Event_ServerMsg = "OnServerMsg";
    
    public const string Event_PlayerInfoChanged = "OnPlayerInfoChange";
    public const string Event_InitPlayerInfo = "InitPlayerInfo";
    public const string Event_BeginFight = "OnBeginFight";
    public const string Event_ChargeSuccess = "OnChargeSuccess";
    
    /// <summary>
    /// Each In name is used three ways: as the event, as the handler method bound to it, and as the
    /// remote method that handler calls via baseCall or cellCall.
    /// </summary>
    public const string Event_IN_ReqHeart = "ReqHeart";
    public const string Event_IN_ReqBeginFight = "ReqBeginFight";
    public const string Event_IN_ReqSetInfo = "ReqSetInfo";
    public const string Event_IN_PayCheck = "PayCheck";
    public const string Event_IN_Ping = "ReqPing";
    public const string Event_IN_SendCoord = "ReqSendCoord";
    public const string Event_Out_NewCoord = "OnNewCoordInMainThread";
    public const string Event_Out_OnBirth = "OnBirthInMainThread";
    public const string Event_In_ReqFightCmd = "ReqFightCmd";
    public const string Event_Out_OnFightCmd = "OnFightCmdInMainThread";
    public const string Event_In_ReqSetTarget = "ReqSetTarget";

    public Player()
    {

    }

    /// <summary>
    /// Runs for every player entity, but only the local one becomes Mine and registers handlers;
    /// other players register nothing and rely on Mine's handlers. Each registration passes the
    /// same string twice, naming both the event and the method invoked on this.
    /// </summary>
    public override void __init__()
    {
        if (isPlayer())
        {
            Mine = this;
            Ping();
            FriendEventHelper friendEventHelper = new FriendEventHelper();
            friendEventHelper.RegisterEvents();
            Cache.Instance.KBEClient.NetState = NetState.PlayerIsOk;
            Event.registerOut(Event_LeaveWorld, this, Event_LeaveWorld);
            Event.registerOut(Event_FightEnd, this, Event_FightEnd);
            Event.registerOut(Event_ServerMsg, this, Event_ServerMsg);
            
            Event.registerOut(Event_PlayerInfoChanged, this, Event_PlayerInfoChanged);
            Event.registerOut(Event_InitPlayerInfo, this, Event_InitPlayerInfo);
            
            Event.registerIn(Event_IN_ReqHeart, this, Event_IN_ReqHeart);
            Event.registerIn(Event_IN_ReqBeginFight, this, Event_IN_ReqBeginFight);
            Event.registerIn(Event_IN_ReqSetInfo, this, Event_IN_ReqSetInfo);
            Event.registerIn(Event_IN_PayCheck, this, Event_IN_PayCheck);
            Event.registerIn(Event_IN_Ping, this, Event_IN_Ping);
            Event.registerIn(Event_IN_SendCoord, this, Event_IN_SendCoord);
            Event.registerOut(Event_Out_OnBirth, this, Event_Out_OnBirth);
            Event.registerOut(Event_Out_NewCoord, this, Event_Out_NewCoord);
            
            Event.registerIn(Event_In_ReqFightCmd, this, Event_In_ReqFightCmd);
            Event.registerOut(Event_Out_OnFightCmd, this, Event_Out_OnFightCmd);
            Event.registerIn(Event_In_ReqSetTarget, this, Event_In_ReqSetTarget);
        }
    }

    public override void onUpdateVolatileData()
    {
        base.onUpdateVolatileData();
    }

    public override void set_position(object old)
    {
        base.set_position(old);
    }

    public override void set_direction(object old)
    {
        base.set_direction(old);
    }

    /// <summary>
    /// Sets the entity position directly, bypassing any movement smoothing; subclasses may
    /// override.
    /// </summary>
    public virtual void UpdatePlayer(Vector3 currentPos)
    {
        position = currentPos;
    }

    /// <summary>
    /// Set true on entering a space and false on leaving it or when the fight ends; RemovePlayer
    /// checks it on Mine.
    /// </summary>
    public bool IsFighting { get; set; }
    #region 记录信息

    /// <summary>
    /// Cleared when the app regains focus and set by the server's OnHeart reply; a one-shot timer
    /// checks it afterwards.
    /// </summary>
    private bool _isHeartBack = false;

    #endregion

    #region Base

    /// <summary>
    /// Registers the entity in Players before firing OnBirth, so the birth handler can find it
    /// there; this is passed as the event argument.
    /// </summary>
    public override void onEnterWorld()
    {
        base.onEnterWorld();
        AddPlayer(this);
        Event.fireOut(Event_Out_OnBirth, new object[] { this });
    }

    /// <summary>
    /// Removes any entry with the same id, then appends at the end. Example: ids [5, 7] plus a new
    /// entity with id 5 gives [7, 5].
    /// </summary>
    private void AddPlayer(Player newPlayer)
    {
        for (var index = 0; index < Players.Count; index++)
        {
            if (Players[index].id == newPlayer.id)
            {
                Players.RemoveAt(index);
                break;
            }
        }
        Players.Add(newPlayer);
    }

    /// <summary>
    /// Returns early unless the local player is fighting, so an entity that leaves the world
    /// outside a fight keeps its entry. Requires Player.Mine to be set.
    /// </summary>
    private void RemovePlayer(Player player)
    {
        if (!Player.Mine.IsFighting)
            return;
        for (var index = 0; index < Players.Count; index++)
        {
            if (Players[index].id == player.id)
            {
                Players.RemoveAt(index);
                break;
            }
        }
    }

    /// <summary>
    /// Fires LeaveWorld with this as the argument; EventLeaveWorld then destroys the entity's view.
    /// </summary>
    public override void onLeaveWorld()
    {
        base.onLeaveWorld();
        RemovePlayer(this);
        Event.fireOut(Event_LeaveWorld, new object[] { this });
    }

    /// <summary>
    /// Nulling renderObj after the destroy makes later handlers that test renderObj skip this
    /// entity.
    /// </summary>
    public void EventLeaveWorld(Player source)
    {
        if (source.renderObj != null)
        {
            UnityEngine.Object.Destroy((source.renderObj as PlayerController).gameObject);
            source.renderObj = null;
        }
    }

    public override void onEnterSpace()
    {
        // Set before the base call and before BeginFight fires, so anything reacting to them
        // already sees IsFighting as true.
        IsFighting = true;
        base.onEnterSpace();
        Event.fireOut(Event_BeginFight);
    }

    public override void onLeaveSpace()
    {
        Debug.LogError("st false");
        IsFighting = false;
        base.onLeaveSpace();
    }

    public void OnHeart()
    {
        _isHeartBack = true;
    }

    /// <summary>
    /// When focus is 1, the flag is reset and a one-shot timer is scheduled. If no OnHeart reply
    /// has arrived when it fires, a dialog reports the kick and offers Tools.Relogin. Both focus
    /// values are forwarded to the server through the ReqHeart In event.
    /// </summary>
    public void ApplicationFocus(byte focus)
    {
        if (focus == 1)
        {
            _isHeartBack = false;
            Timers.inst.Add(3, 1, para =>
            {
                if (!_isHeartBack)
                {
                    Dialog.ShowOk(I18NResource.GetText("The Account Are Kicked By Server"),
                        Tools.Relogin, string.Empty);
                }
            });
        }
        Event.fireIn(Event_IN_ReqHeart, focus);
    }


    /// <summary>
    /// 向KBE服务端请求心跳
    /// </summary>
    public void ReqHeart(byte focus)
    {
        baseCall(Event_IN_ReqHeart, focus);
    }

    /// <summary>
    /// Drops every In and Out registration made on this entity; only the local player made any.
    /// </summary>
    public override void onDestroy()
    {
        Event.deregisterIn(this);
        Event.deregisterOut(this);
    }

    //服务端消息接收
    public void OnMsg(ushort flag, string msg)
    {
        Event.fireOut(Event_ServerMsg, new object[] { flag, msg });
    }

    /// <summary>
    /// Dispatches on the server's flag code; unknown codes and code 3 do nothing.
    /// </summary>
    public void OnServerMsg(ushort flag, string msg)
    {
        switch (flag)
        {
            case 1:
                // msg must begin with a number; the optional name follows a colon. Example:
                // "123:Tom" gives No 123 and Name Tom, while "123" gives an empty name. An empty
                // msg leaves no parts, so splits[0] throws.
                string[] splits = msg.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                Friend friend = new Friend();
                friend.No = ulong.Parse(splits[0]);
                friend.Name = splits.Length > 1 ? splits[1] : string.Empty;
                friend.HeadIcon = "&&fight";
                friend.IsInvite = true;
                Cache.Instance.ShowBubble(friend);
                break;
            case 2: //计费成功
                KBEngine.Event.fireOut(Player.Event_ChargeSuccess);
                // A non-empty msg is treated as a product id. The order id is a 14-digit local
                // timestamp followed by a random 0 to 999, and it is reported only if a matching
                // product exists.
                if (!string.IsNullOrEmpty(msg))
                {
                    var orderid = DateTime.Now.ToString("yyyyMMddHHmmss") +
                                      Random.Range(0, 1000);
                    foreach (ProductInfo product in PayManager.Instance.Products)
                    {
                        if (product.Id == msg)
                        {
                            Admanager.OnChargeRequest(orderid, product);
                            Admanager.OnChargeSuccess(orderid);
                            break;
                        }
                    }
                }
                // The stored pay key is cleared whether or not a product matched.
                PlayerPrefs.SetString(PayManager.Key, string.Empty);
                break;
            case 3:

                break;
            case 4:
                Cache.Instance.ShowZouMaDeng(msg);
                break;
            case 5:
                Dialog.ShowOk(msg);
                break;
            case 6:
                MainUIController.Instance.ShowNotice(msg);
                break;
            case 7:
                MainUIController.Instance.ShowTaskRwardUI(msg);
                break;
            case 8:
                Dialog.ShowOk("没有匹配到对手",
                    () => { });
                break;

            case 9:

                WxpParam wxp = JsonUtility.FromJson<WxpParam>(msg);
                KDWeChatUtil.WXP(wxp);
                break;

            case 10:
                // The callback is one-shot: it is cleared after one use, so a second code-10
                // message does nothing until a new callback is set.
                if (Cache.Instance.CallBack != null)
                {
                    Cache.Instance.CallBack(msg);
                    Cache.Instance.CallBack = null;
                }
                break;

            case 11:
                // Caches the role config on disk and records the current role version, so the next
                // InitPlayerInfo can load the file instead of asking again. Reads
                // Cache.Instance.PlayerInfo, so InitPlayerInfo must have run first.
                FileHelper.WriteTextToFile(Const.RoleConfigPath, msg);
                PlayerPrefs.SetInt(Const.RoleVerKey, Cache.Instance.PlayerInfo.RoleVer);
                Cache.Instance.PlayerInfo.ResetMyRoleInfo(msg);
                break;
            case 12:
                List<ShareReward> rewards = JsonUtility.FromJson<Serialization<ShareReward>>(msg).ToList();
                Cache.Instance.ShowShareReward(rewards);
                break;
        }
    }

    public void OnPlayerInfo(string info)
    {
        Event.fireOut(Event_InitPlayerInfo, new object[] { info });
    }
    
    /// <summary>
    /// Parses the player JSON and applies name and number. It then loads the role config from the
    /// cached file, or, when the stored version differs from RoleVer or the file is missing, asks
    /// the server for the role list; the reply arrives as message code 11. The parsed info becomes
    /// Cache.Instance.PlayerInfo.
    /// </summary>
    public void InitPlayerInfo(string info)
    {
        PlayerInfo playerInfo = JsonUtility.FromJson<PlayerInfo>(info);
        Name = playerInfo.Name;
        No = playerInfo.No;
        // Name and No are set on this while RoleID goes through Mine; these are the same object
        // when this runs as the registered handler.
        Player.Mine.RoleID = playerInfo.RoleID;
        int configVer = PlayerPrefs.GetInt(Const.RoleVerKey, 0);
        if (configVer != playerInfo.RoleVer)
        {
            ReqSetInfoInMainThread(SetInfoHead.ReqRoleList, string.Empty);
        }
        else
        {
            if (File.Exists(Const.RoleConfigPath))
            {
                playerInfo.ResetMyRoleInfo(File.ReadAllText(Const.RoleConfigPath));
            }
            else
            {
                ReqSetInfoInMainThread(SetInfoHead.ReqRoleList, string.Empty);
            }
        }
        Cache.Instance.PlayerInfo = playerInfo;
        // When a new version address is present, the app opens it and quits, and payment setup is
        // skipped.
        if (!string.IsNullOrEmpty(playerInfo.NewVerAddr))
        {
            Dialog.ShowOk("发现新的版本，点击确定前往下载", () =>
            {
                Application.OpenURL(playerInfo.NewVerAddr);
                Application.Quit();
            });
        }
        else
        {
            if (!string.IsNullOrEmpty(playerInfo.ProductInfo))
            {
                PayManager.Init(playerInfo.ProductInfo);
            }
        }
    }
    #endregion

    #region Cell

    /// <summary>
    /// Clears the fighting flag at once, then queues the UI handling through the FightEnd Out
    /// event.
    /// </summary>
    public void OnFightEnd()
    {
        Player.Mine.IsFighting = false;
        Event.fireOut(Event_FightEnd);
    }
    
    public void ProcessFightEnd()
    {
        Player.Mine.IsFighting = false;
        // The game UI may not exist, for example when the fight ends outside the game screen.
        if (GameUIController.Instance != null)
        {
            GameUIController.Instance.ProcessFightEnd(false);
        }
    }

    //请求发送坐标
    public void SendCoord(Player player,short x, short y, short speed, short angle)
    {
        Event.fireIn(Event_IN_SendCoord, new object[] { player, x, y, speed, angle });
    }

    //与服务端交互  请求发送坐标
    public void ReqSendCoord(Player player,short x, short y, short speed, short angle)
    {
        player.cellCall(Event_IN_SendCoord, new object[] { x, y, speed, angle });
    }

    //与服务端交互  收到移动坐标
    public void OnNewCoord(short x, short y,short speed,short angle)
    {
        Event.fireOut(Event_Out_NewCoord, new object[] { this, x, y, speed, angle });
    }

    public void OnNewCoordInMainThread(Player entity, short x, short y, short speed, short angle)
    {
        // Divides by 100 to restore the scale; the angle passes through unscaled.
        if (entity.renderObj != null)
        {
            (entity.renderObj as PlayerController).NetForecastInfo(new Vector2(x / 100f, y / 100f), speed / 100f, angle);
        }
    }

    public void SetTarget(Entity entity,short x,short y, int targetID)
    {
        Event.fireIn(Event_In_ReqSetTarget, new object[] { entity, x, y, targetID });
    }

    public void ReqSetTarget(Entity entity, short x, short y, int targetID)
    {
        entity.cellCall(Event_In_ReqSetTarget, new object[] {x, y, targetID });
    }


    /// <summary>
    /// Seeding Unity's global Random with the entity id gives the same position for the same id on
    /// every call. It also resets the global random sequence for any other code using it. x falls
    /// in [-32, 32] and y in [-25, 25].
    /// </summary>
    public Vector2 GetRandomMapPostion(int seed)
    {
        Random.InitState(seed);
        return new Vector2(Random.Range(-32f, 32f), Random.Range(-25f, 25f));
    }

    /// <summary>
    /// Dispatches on the concrete entity type. An existing view is moved to the seeded position;
    /// otherwise one is created there, the Player view through a coroutine started on Timers.inst.
    /// Other entity types are ignored.
    /// </summary>
    public void OnBirthInMainThread(Entity entity)
    {
        Vector2 vector = GetRandomMapPostion(entity.id);
        if (entity is Player)
        {
            if (entity.renderObj != null)
            {
                (entity.renderObj as PlayerController).ResetPostion(vector);
            }
            else
            {
                Timers.inst.StartCoroutine(PlayerController.Create(entity as Player, vector));
            }
        }
        else if (entity is Kid)
        {
            if (entity.renderObj != null)
            {
                (entity.renderObj as KidController).ResetPostion(vector);
            }
            else
            {
                KidController.Create((entity as Kid), vector);
            }
        }
        else if (entity is Giant)
        {
            if (entity.renderObj != null)
            {
                (entity.renderObj as GiantController).ResetPostion(vector);
            }
            else
            {
                GiantController.Create((entity as Giant), vector);
            }
        }

    }


    //发送攻击消息
    //fightCmd 动作指令  player（谁收到消息） param1（param2）攻击方法的参数
    public void SendFightCmd(FightCmd fightCmd, Player player, int param1 = 0, int param2 = 0)
    {
        // The target player travels with the event so ReqFightCmd can call that entity's cell
        // method.
        Event.fireIn(Event_In_ReqFightCmd, new object[] { fightCmd, player, param1, param2 });
    }

    //与服务端交互 发送攻击消息
    public void ReqFightCmd(FightCmd fightCmd, Player player, int param1, int param2)
    {
        // The command goes as a byte; OnFightCmd casts it back to FightCmd.
        player.cellCall(Event_In_ReqFightCmd, (byte)fightCmd, param1, param2);
    }

    //收到攻击消息
    public void OnFightCmd(byte cmd, int param1, int param2)
    {
        // Called by the server on the entity the command concerns; that entity is passed on so the
        // handler acts on its view.
        Event.fireOut(Event_Out_OnFightCmd, new object[] { this, (FightCmd)cmd, param1, param2 });
    }

    public void OnFightCmdInMainThread(Player player, FightCmd cmd, int param1, int param2)
    {
        // Entities without a view ignore every command, including the bonus score one.
        if (player.renderObj == null)
            return;


        switch (cmd)
        {
            //在PlayerController中执行对应的动作函数

            case FightCmd.Attack:
                (player.renderObj as PlayerController).DoAttack((short)param1);
                break;
            case FightCmd.ThrowBrick:
                (player.renderObj as PlayerController).DoThrowBrick();
                break;
            case FightCmd.Teleport:
                (player.renderObj as PlayerController).DoTeleport(param1 / 100f, param2 / 100f);
                break;

            case FightCmd.HitSomeOne:
                (player.renderObj as PlayerController).HitSomeOne(param1, param2);
                break;
            case FightCmd.HitKid:
                (player.renderObj as PlayerController).HitKid(param1, param2);
                break;
            case FightCmd.HitGiant:
                (player.renderObj as PlayerController).HitGiant(param1, param2);
                break;
            case FightCmd.HitBrick:
                (player.renderObj as PlayerController).HitBrick(param1);
                break;
            case FightCmd.BeHitByBrick:
                (player.renderObj as PlayerController).BeHitByBrick(param1);
                break;
            case FightCmd.BeHitByKid:
                (player.renderObj as PlayerController).BeHitByKid(param1);
                break;
            case FightCmd.EatFood:
                (player.renderObj as PlayerController).EatFood(param1);
                break;
            case FightCmd.PlayerReset:
                (player.renderObj as PlayerController).Death(param1, param2);
                break;
            case FightCmd.RefreshHaters:
                (player.renderObj as PlayerController).RefreshHaters(param1, param2);
                break;
            case FightCmd.GetBonusScore:
                // param2 is an entity id and param1 the bonus amount. A missing id, or an entity
                // that is not a Player, skips the display.
                Player scorer = KBEngineApp.app.entities.ContainsKey(param2) ? KBEngineApp.app.entities[param2] as Player : null;
                if (scorer != null)
                {
                    GameUIController.Instance.ShowScoreBonus(param1, scorer.Name);
                }
                break;
        }
    }

    #endregion

    #region 属性

    public uint Coins
    {
        // The property must be stored as exactly uint; unboxing any other numeric type throws
        // InvalidCastException, and the same holds for the other casts below.
        get { return (uint)getDefinedProperty("coins"); }
    }

    /// <summary>
    /// KBEngine calls set_&lt;property&gt; after a property changes; this one only refreshes the
    /// player info display.
    /// </summary>
    public void set_coins(object old)
    {
        Event.fireOut(Event_PlayerInfoChanged, this, PlayerProperty.Other);
    }

    /// <summary>
    /// Other refreshes the main UI, and only for the local player. The remaining kinds need the
    /// entity's view, and Score updates the game UI only for the local player.
    /// </summary>
    public void OnPlayerInfoChange(Player player, PlayerProperty property)
    {
        if (property == PlayerProperty.Other)
        {
            if (MainUIController.Instance != null && player.isPlayer())
            {
                MainUIController.Instance.ShowMyPlayerInfo();
            }
        }
        else
        {
            if (player.renderObj == null)
                return;
            PlayerController playerController = player.renderObj as PlayerController;
            switch (property)
            {
                case PlayerProperty.Enegy:
                    playerController.EnegyChanged();
                    break;
                case PlayerProperty.Hat:
                    playerController.HatChanged();
                    break;
                case PlayerProperty.KillCount:
                    playerController.KillCountChanged();
                    break;
                case PlayerProperty.Score:
                    if (player.isPlayer())
                    {
                        GameUIController.Instance.DisplayLength(player.Score);
                    }
                    break;
            }
        }

    }

    public string HeadIcon
    {
        get { return (string)getDefinedProperty("headIcon"); }
        set { setDefinedProperty("headIcon", value); }
    }

    public void set_headIcon(object old)
    {
        Event.fireOut(Event_PlayerInfoChanged, this, PlayerProperty.Other);
    }


    public ulong No
    {
        get { return (ulong)getDefinedProperty("no"); }
        set { setDefinedProperty("no", value); }
    }


    public void BeginFight(FightMode fightMode)
    {
        Event.fireIn(Player.Event_IN_ReqBeginFight, (byte)fightMode);
    }

    public void ReqBeginFight(byte fightMode)
    {
        baseCall(Event_IN_ReqBeginFight, fightMode);
    }

    public void OnFriends(List<object> friendsObjs)
    {
        if (friendsObjs == null)
        {
            Event.fireOut("OnFriendsInfo");
            return;
        }
        foreach (object o in friendsObjs)
        {
            Dictionary<string, object> dict = o as Dictionary<string, object>;
            ulong no = (ulong)dict["no"];
            Dictionary<ulong, Friend> friends = Cache.Instance.Friends;
            if (friends.ContainsKey(no))
            {
                friends[no].Refresh(dict);

                if (friendsObjs.Count == 1)
                {
                    Timers.inst.Add(0f, 1, (para) =>
                    {
                        Cache.Instance.ShowBubble(friends[no]);
                    });
                }
            }
            else
            {
                Friend friend = new Friend { No = no };
                friends[no] = friend;
                friend.Create(dict);

                if (friendsObjs.Count == 1)
                {
                    Timers.inst.Add(0f, 1, (para) =>
                    {
                        Cache.Instance.ShowBubble(friend);
                    });
                }
            }
        }
        Event.fireOut("OnFriendsInfo");
    }
    
    public void OnMatchFriends(List<object> onlineFriends)
    {
        if (onlineFriends != null)
        {
            Event.fireOut("OnLineInvitations", onlineFriends);
        }
    }

    public void OnInviteIntoTeam(byte fightMode, string name, ushort roleID)
    {
        KBEngine.Event.fireOut("InvationResponse", fightMode, name, roleID);
    }

    public void OnMemberChange(List<object> teamInfos)
    {
        KBEngine.Event.fireOut("OnTeamMemberChange", teamInfos);
    }

    /// <summary>
    /// flagPosition is 1-based, since subtraction binds tighter than &lt;&lt;. Example: position 3,
    /// value 1, switch 0b0001 gives 0b0101. Any value other than 1 clears the bit. The shift count
    /// on a ulong is masked to six bits, so position 65 lands on bit 0 and position 0 on bit 63.
    /// The server is sent "position\n\nvalue", e.g. "3\n\n1".
    /// </summary>
    public void SetFlagValue(Int32 flagPosition, Int32 value, Boolean notifyServer = true)
    {
        if (value == 1)
        {
            UInt64 gameValue = (UInt64)getDefinedProperty("switch");
            gameValue = gameValue | ((UInt64)1 << flagPosition - 1);
            Flag = gameValue;
        }
        else
        {
            UInt64 gameValue = (UInt64)getDefinedProperty("switch");
            gameValue = gameValue & ~((UInt64)1 << flagPosition - 1);
            Flag = gameValue;
        }

        if (notifyServer)
            Event.fireIn(Event_IN_ReqSetInfo, (byte)SetInfoHead.SetFlag, flagPosition.ToString() + "\n\n" + value.ToString());
    }

    /// <summary>
    /// Fires the ReqSetInfo In event with the header as a byte, so ReqSetInfo sends it to the base.
    /// </summary>
    public void ReqSetInfoInMainThread(SetInfoHead setInfo, string content = "")
    {
        Event.fireIn(Event_IN_ReqSetInfo, (byte)setInfo, content);
    }
    
    public void ReqSetInfo(byte setInfo, string content)
    {
        baseCall(Event_IN_ReqSetInfo, setInfo, content);
    }

    //计费
    public void PayCheck(string ticket)
    {
        baseCall(Event_IN_PayCheck, ticket);
    }

    // 昵称
    public string Name
    {
        get { return (string)getDefinedProperty("name"); }
        set { setDefinedProperty("name", value); }
    }

    /// <summary>
    /// Wraps the server-side "switch" property that SetFlagValue edits bit by bit.
    /// </summary>
    public UInt64 Flag
    {
        set
        {
            setDefinedProperty("switch", value);
        }
        get
        {
            return (UInt64)getDefinedProperty("switch");
        }
    }

    public ushort Score
    {
        get { return (UInt16)getDefinedProperty("score"); }
    }

    public void set_score(object old)
    {
        Event.fireOut(Event_PlayerInfoChanged, this, PlayerProperty.Score);
    }


    public ushort KillCount
    {
        get { return (UInt16)getDefinedProperty("killCount"); }
    }
    public ushort DieCount
    {
        get { return (UInt16)getDefinedProperty("dieCount"); }
    }
    
    public int CoinsCur
    {
        get { return (Int32)getDefinedProperty("coinsCur"); }
    }

    public void set_killCount(object o)
    {
        Event.fireOut(Event_PlayerInfoChanged, this, PlayerProperty.KillCount);
    }

    public void set_energy(object old)
    {
        Event.fireOut(Event_PlayerInfoChanged, this, PlayerProperty.Enegy);
    }

    public byte Energy
    {
        get { return (byte)getDefinedProperty("energy"); }
        // Unlike set_energy, which KBEngine calls after a server update, this setter writes
        // locally and fires the change event itself.
        set
        {
            setDefinedProperty("energy", value);
            Event.fireOut(Event_PlayerInfoChanged, this, PlayerProperty.Enegy);
        }
    }

    public void set_hat(object old)
    {
        Event.fireOut(Event_PlayerInfoChanged, this, PlayerProperty.Hat);
    }

    public byte Hat
    {
        get { return (byte)getDefinedProperty("hat"); }
    }

    public byte TeamID
    {
        get { return (byte)getDefinedProperty("teamID"); }
    }

    /// <summary>
    /// Indexed by TeamID - 1. Team 0 falls back to the first color, and a TeamID above 4 indexes
    /// past the array.
    /// </summary>
    public static Color[] Colors = new Color[] {
            ToolSet.ConvertFromHtmlColor("#5ecaff"),
            ToolSet.ConvertFromHtmlColor("#fe5eff"),
            ToolSet.ConvertFromHtmlColor("#ff5e5e"),
            ToolSet.ConvertFromHtmlColor("#ffc95e")
     };

    /// <summary>
    /// Matched to Colors by the same TeamID - 1 index, but team 0 gets an empty string from
    /// ColorUrl instead of a fallback.
    /// </summary>
    public static string[] ColorUrls = new string[] {
           "ui://egp8b35dvsyo5v",
            "ui://egp8b35dvsyo5z",
            "ui://egp8b35dvsyo5t",
            "ui://egp8b35dvsyo5u",
     };

    public Color Color
    {
        get
        {
            if (TeamID > 0)
                return Colors[TeamID - 1];
            return Colors[0];
        }
    }


    public string ColorUrl
    {
        get
        {
            if (TeamID > 0)
                return ColorUrls[TeamID - 1];
            return string.Empty;
        }
    }

    private long _receiveTimes;
    private int _leftTime;

    /// <summary>
    /// Stores the server's remaining seconds with the local receive time, so LeftTime can count
    /// down without further messages.
    /// </summary>
    public void OnLeftTime(ushort leftTime)
    {
        _leftTime = leftTime;
        _receiveTimes = DateTime.Now.Ticks;
    }

    public int LeftTime()
    {
        // Subtracts whole elapsed seconds. Example: 120 received 45.7 seconds ago gives 75. The
        // result goes negative once the time runs out.
        return _leftTime - (int)((DateTime.Now.Ticks - _receiveTimes) / TimeSpan.TicksPerSecond);
    }

    /// <summary>
    /// 角色标记
    /// </summary>
    public ulong RoleGetFlag1
    {
        get { return (ulong)getDefinedProperty("roleGetFlag1"); }
    }

    /// <summary>
    /// 角色标记
    /// </summary>
    public ulong RoleGetFlag2
    {
        get { return (ulong)getDefinedProperty("roleGetFlag2"); }
    }

    /// <summary>
    /// 角色标记
    /// </summary>
    public ulong RoleGetFlag3
    {
        get { return (ulong)getDefinedProperty("roleGetFlag3"); }
    }

    /// <summary>
    /// 角色标记
    /// </summary>
    public ulong RoleGetFlag4
    {
        get { return (ulong)getDefinedProperty("roleGetFlag4"); }
    }


    public ushort RoleID
    {
        get { return (UInt16)getDefinedProperty("roleID"); }
        set { setDefinedProperty("roleID", value); }
    }

    public void set_roleID(object old)
    {
        Event.fireOut(Event_PlayerInfoChanged, this, PlayerProperty.Other);
    }
    #endregion
    
    public void Ping()
    {
        // Sends the local tick count; the server echoes it to OnPong.
        Event.fireIn(Player.Event_IN_Ping, DateTime.Now.Ticks);
    }

    public void ReqPing(long ticks)
    {
        baseCall(Player.Event_IN_Ping, ticks);
    }

    public void OnPong(long ticks)
    {
        // The int cast applies to the tick difference before dividing by 10,000,000 ticks per
        // second. Example: 2,500,000 ticks gives 0.25 s.
        Rtt = (int)(DateTime.Now.Ticks - ticks) / 10000000f;
    }
    
    public float Rtt
    {
        get
        {
            return _rtt;
        }
        set
        {
            _rtt = value;

        }
    }

    /// <summary>
    /// Plain players report 0; only a subclass that overrides IsNotAI to false reads the "cid"
    /// property.
    /// </summary>
    public int ControllID
    {
        get
        {
            if (IsNotAI)
                return 0;
            return (int)getDefinedProperty("cid");
        }
    }

    public virtual bool IsNotAI
    {
        get { return true; }
    }
    /// <summary>
    /// Target positions come in hundredths like coordinates. ResetTarget is raised for a consumer
    /// to act on and then clear.
    /// </summary>
    public void OnTarget(short x, short y, int targetID)
    {
        ResetPosX = x / 100f;
        ResetPosY = y / 100f;
        TargetID = targetID;
        ResetTarget = true;
    }

    public bool ResetTarget
    {
        get
        {
            return _resetTarget;
        }
        // Setting false also zeroes the target id and position, so cleared state never keeps a
        // stale target; setting true leaves them as they are.
        set
        {
            _resetTarget = value;
            if (!value)
            {
                TargetID = 0;
                ResetPosX = 0;
                ResetPosY = 0;
            }
        }
    }
    public float ResetPosX { get; set; }
    public float ResetPosY { get; set; }

    public int TargetID { get; set; }

    private float _rtt;
    private bool _resetTarget;
}
