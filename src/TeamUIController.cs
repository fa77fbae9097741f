/*
 * Drives the team window. Slot one shows the local player, slots two and three fill as members
 * join and empty as they leave, and a virtual list shows online friends to invite. Init must run
 * first; it registers for the server's online-friends reply, which static fields cache for 10
 * seconds so that a reopened window skips the request. Each slot's data holds the member's entity
 * id, or null when the slot is empty, and texture callbacks check it before drawing.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeamUIController : MonoBehaviour
{
    public const string TeamUIName = "team";
    public const string MatchingUIName = "math";


    FairyGUI.GComponent _player1;
    FairyGUI.GComponent _player2;
    FairyGUI.GComponent _player3;

    /// <summary>
    /// Inviting the same id twice in a row is ignored.
    /// </summary>
    int _lastInviteID;
    FairyGUI.GComponent _selectedItem;

    /// <summary>
    /// Static, so the cached list survives between team windows.
    /// </summary>
    static float _lastSearchTime = -1;
    static List<object> _onlineFriends;

    public FairyGUI.GComponent UI
    {
        get;
        set;
    }

    void OnDestroy()
    {
        KBEngine.Event.deregisterOut(this);

        KBEngine.Event.deregisterIn(this);
    }

    internal void Init(FairyGUI.GComponent teamWindow, bool isHost)
    {
        KBEngine.Event.registerOut("OnLineInvitations", this, "OnLineInvitations");

        this.UI = teamWindow;
        UI.name = TeamUIName;
        UI.GetChild("btnClose").onClick.Add(OnBtnClose);
        if (isHost)
        {
            UI.GetChild("btnStart").onClick.Add(OnBtnStart);
        }
        else
        {
            UI.GetChild("btnStart").visible = false;
        }

        UI.GetChild("btnAA").onClick.Add(OnBtnInvite);

        _player1 = UI.GetChild("player1").asCom;
        _player2 = UI.GetChild("player2").asCom;
        _player3 = UI.GetChild("player3").asCom;

        FillPlayerInfo(Player.Mine.Name, Player.Mine.RoleID, Player.Mine.id, _player1);

        var list = UI.GetChild("friendsList").asList;
        list.SetVirtual();
        list.itemRenderer = ItemRender;
        // Reuses the cached friends only within their 10 second window. Otherwise it asks the
        // server, and the list fills when OnLineInvitations arrives.
        if (_onlineFriends != null && Time.realtimeSinceStartup < _lastSearchTime)
        {
            list.numItems = _onlineFriends.Count;
        }
        else
        {
            KBEngine.Event.fireIn("ReqFriends", (byte)2);
        }
        list.onClickItem.Add(OnListItemClick);
    }

    void FillPlayerInfo(string name, ushort roleID, int entityID, FairyGUI.GComponent com)
    {
        com.GetChild("name").text = name;
        com.data = entityID;
        // Face and back images are named from the role id: role 7 loads 7_1.png and 7_2.png.
        FileHelper.GetTexture(roleID + "_1.png", (tex) =>
        {
            if (tex != null)
            {
                // Textures arrive later. A null parent means the slot was removed, and another id
                // means it was cleared or given to another member: either way the result is dropped.
                if (com.parent != null && entityID.Equals(com.data))
                {
                    com.GetChild("figure").asCom.GetChild("icon").asCom.GetChild("face").asLoader.texture = new FairyGUI.NTexture(tex);
                }
            }
        }, string.Empty);
        FileHelper.GetTexture(roleID + "_2.png", (tex) =>
        {
            if (tex != null)
            {
                if (com.parent != null && entityID.Equals(com.data))
                {
                    com.GetChild("figure").asCom.GetChild("icon").asCom.GetChild("back").asLoader.texture = new FairyGUI.NTexture(tex);
                }
            }
        }, string.Empty);
    }

    private void OnBtnInvite(FairyGUI.EventContext context)
    {
        if (_selectedItem == null)
        {
            Dialog.ShowOk("请选择好友", null, string.Empty);
            return;
        }
        // Item data is the friend's entity id, set in ItemRender.
        var otherID = (int)_selectedItem.data;
        Invite(otherID);
    }

    void Invite(int id)
    {
        if (_lastInviteID == id)
        {
            return;
        }
        _lastInviteID = id;
        KBEngine.Event.fireIn("ReqInviteTeam", MainUIController.Instance.FightMode, id);
    }

    /// <summary>
    /// Starts matching in the current mode and lays a matching view over the team window. The size
    /// relation keeps the view covering the window when it resizes.
    /// </summary>
    void OnBtnStart(FairyGUI.EventContext context)
    {
        Player.Mine.BeginFight(MainUIController.Instance.FightMode);
        var matchUI = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "Match").asCom;
        matchUI.name = MatchingUIName;
        matchUI.SetSize(UI.width, UI.height);
        matchUI.AddRelation(UI, FairyGUI.RelationType.Size);
        UI.AddChild(matchUI);
    }

    /// <summary>
    /// Keeps a single selection by hiding the previous item's mark before showing the new one.
    /// </summary>
    void OnListItemClick(FairyGUI.EventContext context)
    {
        FairyGUI.GComponent com = context.data as FairyGUI.GComponent;
        if (_selectedItem != null)
        {
            _selectedItem.GetChild("select").visible = false;
        }
        com.GetChild("select").visible = true;
        _selectedItem = com;
    }

    private void ItemRender(int index, FairyGUI.GObject item)
    {
        var friend = (Dictionary<string, object>)_onlineFriends[index];
        int id = (int)friend["id"];
        string name = (string)friend["name"];
        ushort roleID = (ushort)friend["roleID"];
        var gcom = item.asCom;
        gcom.GetChild("name").text = name;
        gcom.data = id;

        // A rebound item no longer shows the chosen friend: the choice is dropped with its mark.
        if (_selectedItem == gcom)
        {
            _selectedItem = null;
        }
        gcom.GetChild("select").visible = false;
        // Virtual list items are reused, so each callback checks that the item still holds this
        // friend's id before setting the image.
        FileHelper.GetTexture(roleID + "_1.png", (tex) =>
        {
            if (tex != null)
            {
                if ((int)gcom.data == id)
                {
                    gcom.GetChild("icon").asCom.GetChild("icon").asCom.GetChild("face").asLoader.texture = new FairyGUI.NTexture(tex);
                }
            }
        }, string.Empty);
        FileHelper.GetTexture(roleID + "_2.png", (tex) =>
        {
            if (tex != null)
            {
                if ((int)gcom.data == id)
                {
                    gcom.GetChild("icon").asCom.GetChild("icon").asCom.GetChild("back").asLoader.texture = new FairyGUI.NTexture(tex);
                }
            }
        }, string.Empty);
    }



    void OnBtnClose(FairyGUI.EventContext context)
    {
        KBEngine.Event.fireIn("ReqLeaveTeam");
        UI.Dispose();
    }

    public void OnLineInvitations(List<object> onlineFriends)
    {
        // Keeps the reply fresh for 10 seconds: a reply at 100.0 s is reused by Init until 110.0
        // s.
        _lastSearchTime = Time.realtimeSinceStartup + 10;
        _onlineFriends = onlineFriends;
        var list = UI.GetChild("friendsList").asList;
        // Resetting to 0 first makes the list rebind every item, even when the count is unchanged.
        list.numItems = 0;
        list.numItems = onlineFriends.Count;
    }

    public void OnTeamMemberChange(List<object> teamInfos)
    {
        // An entry with an empty name and role id 0 marks a departure. The local player's
        // departure closes the window, and anyone else's frees their slot.
        for (int i = 0; i < teamInfos.Count; i++)
        {
            var item = teamInfos[i] as Dictionary<string, object>;
            int id = (int)item["id"];
            string name = (string)item["name"];
            ushort roleID = (ushort)item["roleID"];
            if (string.IsNullOrEmpty(name) && roleID == 0)
            {
                if (id == Player.Mine.id)
                {
                    UI.Dispose();
                }
                else
                {
                    SomeOneLeave(id);
                }
            }
            else
            {
                SomeOneJoin(id, name, roleID);
            }
        }
    }

    /// <summary>
    /// Takes the first empty slot of two and three. If both are taken, the join is not shown.
    /// </summary>
    void SomeOneJoin(int id, string name, ushort roleID)
    {
        FairyGUI.GComponent com = null;
        if (_player2.data == null)
        {
            com = _player2;
        }
        else if (_player3.data == null)
        {
            com = _player3;
        }

        if (com != null)
        {
            com.data = id;
            FillPlayerInfo(name, roleID, id, com);
        }
    }

    /// <summary>
    /// Only slots two and three are checked. Clearing data frees the slot for SomeOneJoin and makes
    /// pending texture callbacks for it drop their result.
    /// </summary>
    void SomeOneLeave(int id)
    {
        FairyGUI.GComponent com = null;
        if (_player2.data != null && (int)_player2.data == id)
        {
            com = _player2;
        }
        else if (_player3.data != null && (int)_player3.data == id)
        {
            com = _player3;
        }

        if (com != null)
        {
            com.GetChild("figure").asCom.GetChild("icon").asCom.GetChild("face").asLoader.url = string.Empty;
            com.GetChild("figure").asCom.GetChild("icon").asCom.GetChild("back").asLoader.url = string.Empty;
            com.GetChild("name").text = string.Empty;
            com.data = null;
        }
    }
}
