/*
 * Links the friend and team UI to the KBEngine event system. The constructor publishes the object
 * as the static Instance. RegisterEvents binds each in-event name to the method of the same name
 * on this object, and two out-event names to InvationResponse and OnTeamMemberChange, so the
 * constant strings must match the method names exactly. In-handlers forward their arguments to the
 * server through Player.Mine.baseCall, reusing the event string as the remote method name;
 * out-handlers build or update FairyGUI windows. RemoveEvents deregisters both directions and
 * clears Instance.
 */
using FairyGUI;
using KBEngine;
using System.Collections.Generic;
using UnityEngine;
using Event = KBEngine.Event;

/// <summary>
/// 好友相关处理
/// </summary>
public class FriendEventHelper
{
    /// <summary>
    /// Set by the constructor, so the most recently constructed helper wins; RemoveEvents sets it
    /// back to null.
    /// </summary>
    public static FriendEventHelper Instance = null;

    public const string Event_In_ReqInviteTeam = "ReqInviteTeam";   //邀请好友加入组队
    public const string Event_In_ReqLeaveTeam = "ReqLeaveTeam";   //离开组队
    public const string Event_In_ReqFriends = "ReqFriends";   //请求好友列表
    public const string Event_In_ReqFriendDel = "ReqFriendDel";   //请求删除好友
    public const string Event_In_ReqFightWithFriend = "ReqFightWithFriend";   //请求和好友切磋
    public const string Event_In_ReqChatSend = "ReqChatSend";   //请求发送私聊
    public const string Event_In_ReqFriendAdd = "ReqFriendAdd";   //请求添加好友
    public const string Event_In_ReqAcceptTeam = "ReqAcceptTeam";   //接受组队邀请

    //服务器消息回调
    public const string Event_FriendsInfo = "OnFriendsInfo";
    public const string Event_OnLineInvitations = "OnLineInvitations";  //组队弹出接受邀请UI

    public const string Event_Out_InvationResponse = "InvationResponse";
    public const string Event_Out_OnMemberChange = "OnTeamMemberChange";
    public FriendEventHelper()
    {
        Instance = this;
    }
    public void RegisterEvents()
    {
        // The third argument names the method invoked on this object when the event is fired with
        // fireIn, as the invite window's confirm button does.
        Event.registerIn(Event_In_ReqInviteTeam, this, Event_In_ReqInviteTeam);
        Event.registerIn(Event_In_ReqLeaveTeam, this, Event_In_ReqLeaveTeam);
        Event.registerIn(Event_In_ReqFriends, this, Event_In_ReqFriends);
        Event.registerIn(Event_In_ReqFriendDel, this, Event_In_ReqFriendDel);
        Event.registerIn(Event_In_ReqFightWithFriend, this, Event_In_ReqFightWithFriend);
        Event.registerIn(Event_In_ReqChatSend, this, Event_In_ReqChatSend);
        Event.registerIn(Event_In_ReqFriendAdd, this, Event_In_ReqFriendAdd);
        Event.registerIn(Event_In_ReqAcceptTeam, this, Event_In_ReqAcceptTeam);

        // Out events are fired from the network side and are handled here by opening or updating
        // UI.
        Event.registerOut(Event_Out_InvationResponse, this, Event_Out_InvationResponse);
        Event.registerOut(Event_Out_OnMemberChange, this, Event_Out_OnMemberChange);
    }

    public void RemoveEvents()
    {
        Event.deregisterIn(this);
       
        Event.deregisterOut(this);
       
        Instance = null;
    }

    /// <summary>
    /// 请求好友列表
    /// </summary>
    /// <param name="reqType">
    ///     MSG_TYPE_ADD_FRIEND  0   //请求添加好友列表
    ///     MSG_TYPE_FRIEND      1   //请求好友列表
    /// </param>
    public void ReqFriends(byte reqType)
    {
        // The event name also serves as the server-side base method name, so renaming a constant
        // changes both the event and the remote call.
        Player.Mine.baseCall(Event_In_ReqFriends, reqType);
    }
    /// <summary>
    /// 邀请组队
    /// </summary>
    /// <param name="id">可传存档ID或者UID</param>
    public void ReqInviteTeam(FightMode fightMode, int id)
    {
        // FightMode is narrowed to a byte for the remote call.
        Player.Mine.baseCall(Event_In_ReqInviteTeam, (byte)fightMode, id);
    }

    /// <summary>
    /// 接受组队邀请
    /// </summary>
    public void ReqAcceptTeam()
    {
        Player.Mine.baseCall(Event_In_ReqAcceptTeam);
    }

    /// <summary>
    /// 离开队伍
    /// </summary>
    public void ReqLeaveTeam()
    {
        Player.Mine.baseCall(Event_In_ReqLeaveTeam);
    }

    /// <summary>
    /// 删除好友
    /// </summary>
    /// <param name="no"></param>
    public void ReqFriendDel(ulong no)
    {
        Player.Mine.baseCall(Event_In_ReqFriendDel, no);
    }

    /// <summary>
    /// 和好友切磋
    /// </summary>
    /// <param name="no"></param>
    /// <param name="flag">0:1v1切磋, 1:3v3切磋</param>
    public void ReqFightWithFriend(ulong no, byte flag)
    {
        Player.Mine.baseCall(Event_In_ReqFightWithFriend, no, flag);
    }

    /// <summary>
    /// 请求发送私聊
    /// </summary>
    /// <param name="no">角色UID</param>
    /// <param name="msg"></param>
    public void ReqChatSend(ulong no, string msg)
    {
        Player.Mine.baseCall(Event_In_ReqChatSend, no, msg);
    }

    /// <summary>
    /// 添加好友
    /// </summary>
    /// <param name="no"></param>
    /// <param name="flag">0:添加, 1:同意, 2:拒绝</param>
    public void ReqFriendAdd(ulong no, byte flag)
    {
        Player.Mine.baseCall(Event_In_ReqFriendAdd, no, flag);
    }

    /// <summary>
    /// 弹出是否组队对话框
    /// </summary>
    /// <param name="fightMode"></param>
    /// <param name="name"></param>
    /// <param name="roleID"></param>
    public void InvationResponse(byte fightMode, string name, ushort roleID)
    {
        // Invitations are ignored while the main UI is not attached to the stage.
        if (MainUIController.Instance.UI.parent == null)
        {
            return;
        }

        GComponent window = UIPackage.CreateObject(Const.MainPackageName, "window_invite").asCom;
        Tools.SetComponentFullScreen(window);
        // Only FightMode.Single selects the first image name; any other byte selects the team one.
        // The strings are item names in the main package, turned into a URL by GetItemURL.
        string typeString = fightMode == (byte)FightMode.Single ?
             "模式竞赛" : "模式团战";
        // Face and back textures load asynchronously by role id, so roleID 12 loads "12_1.png" and
        // "12_2.png". Each callback checks window.parent so that a window already dismissed is not
        // written to.
        FileHelper.GetTexture(roleID + "_1.png", (tex) =>
        {
            if (window.parent != null && tex != null)
                window.GetChild("icon").asCom.GetChild("icon").asCom.GetChild("face").asLoader.texture = new NTexture(tex);
        });
        FileHelper.GetTexture(roleID + "_2.png", (tex) =>
        {
            if (window.parent != null && tex != null)
                window.GetChild("icon").asCom.GetChild("icon").asCom.GetChild("back").asLoader.texture = new NTexture(tex);
        });
        window.GetChild("icon").icon = roleID.ToString();
        window.GetChild("name").text = name;
        window.GetChild("competion").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, typeString);
        window.GetChild("button_confirm").onClick.Add(() =>
        {
            // Confirming closes any existing "team" window and records the mode. It then fires
            // ReqAcceptTeam, which reaches the server through the registered handler and baseCall.
            GObject oldTeamGObject = GRoot.inst.GetChild("team");
            if(oldTeamGObject!=null)
            {
                oldTeamGObject.Dispose();
            }
            MainUIController.Instance.FightMode = (FightMode)fightMode;
            Event.fireIn(Event_In_ReqAcceptTeam);
            window.Dispose();
        });
        window.GetChild("button_cancel").onClick.Add(() =>
        {
            window.Dispose();
        });
        GRoot.inst.AddChild(window);
    }

    public void OnTeamMemberChange(List<object> teamInfos)
    {
        // Reuses the TeamUIController of an open "team" window; otherwise MainUIController creates
        // a new team UI to receive the member list.
        GObject oldTeamGObject = GRoot.inst.GetChild("team");
        if (oldTeamGObject == null)
        {
            TeamUIController teamUIController = MainUIController.Instance.CreateTeamInviateUI(false);
            teamUIController.OnTeamMemberChange(teamInfos);
        }
        else
        {
            TeamUIController teamUIController = oldTeamGObject.displayObject.gameObject.GetComponent<TeamUIController>();
            teamUIController.OnTeamMemberChange(teamInfos);
        }
    }
}
