/*
 * Runs the friends screen: assigning UI wires its buttons, makes the friend list virtual and
 * either asks the server for friends or renders the cached ones. Each render copies
 * Cache.Instance.Friends into a sorted snapshot, with invites first and then online friends, and
 * the list draws rows from that snapshot by index. A row click walks up from the touched object to
 * decide whether a fight, remove, accept or reject button was hit; otherwise it opens a chat
 * window. That chat window and its state are static, so every instance shares one component, and
 * OnDestroy disposes it.
 */
using System.Collections.Generic;
using System;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using KBEngine;
using Event = KBEngine.Event;

public class FriendUIController : MonoBehaviour
{
    private GComponent _ui;

    /// <summary>
    /// Sorted snapshot rebuilt by OnFriendsInfo; a virtual list item index maps directly into it,
    /// so it must not change between setting numItems and rendering.
    /// </summary>
    private List<Friend> _dataSource = new List<Friend>();

    private GList _friendList;

    /// <summary>
    /// Kept so OnBeginFight can dispose a waiting dialog that is still open; set back to null when
    /// its button is pressed.
    /// </summary>
    private GComponent _askFightDialog;

    /// <summary>
    /// Each assignment runs Initialize on the new component, which adds click handlers and
    /// registers the event handlers.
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
            Initialize();
        }
    }

    void Start()
    {
    }

    void Initialize()
    {
        // The KBEngine event system calls handlers by method name on this object; OnDestroy
        // removes them again.
        Event.registerOut("OnBeginFight", this, "OnBeginFight");
        UI.GetChild("buttom_home").onClick.Add(() =>
        {
            // Passing true disposes the screen as well as detaching it, before the main UI is
            // shown again.
            UI.parent.RemoveChild(UI, true);
            MainUIController.Instance.Show(false);
        });

        UI.GetChild("button_add").onClick.Add(() =>
        {
            OnClickAddFriend();
        });

        UI.GetChild("button_remove").onClick.Add(OnClickRemoveFriend);

        _friendList = UI.GetChild("friends_list").asList;
        _friendList.onClickItem.Add(FriendItemClick);
        // A virtual list only creates GObjects for visible rows and reuses them, filling each one
        // through GlistRender by index.
        _friendList.SetVirtual();
        _friendList.itemRenderer = GlistRender;

        UI.GetChild("word_identifier").text = string.Format("No.{0}", Player.Mine.No);
        UI.name = "friendui";

        Event.registerOut("OnFriendsInfo", this, "OnFriendsInfo");
        // -1 means the list was never requested. A request opens a 120-second window during which
        // reopening just renders the cache. Example: a request at 30 s sets 150; reopening at 100
        // s renders the cache, and reopening at 200 s requests again without the modal wait.
        if (Cache.Instance.lastSearchFriendsTime == -1)
        {
            GRoot.inst.ShowModalWait();
            Cache.Instance.lastSearchFriendsTime = Time.realtimeSinceStartup + 120;
            Event.fireIn("ReqFriends", (byte)1);
        }
        else if (Time.realtimeSinceStartup > Cache.Instance.lastSearchFriendsTime)
        {
            Cache.Instance.lastSearchFriendsTime = Time.realtimeSinceStartup + 120;
            Event.fireIn("ReqFriends", (byte)0);
        }
        else
        {
            // Renders from the cache; OnFriendsInfo also closes any modal wait.
            OnFriendsInfo();
        }
    }

    public void OnBeginFight()
    {
        // Disposes the friends screen and any open fight-waiting dialog.
        UI.Dispose();
        if (_askFightDialog != null)
        {
            _askFightDialog.Dispose();
        }
    }

    #region friend remove
    /// <summary>
    /// When true, each non-invite row's fight button acts as a remove button.
    /// </summary>
    private bool _isRemove = false;
    private bool IsRemove
    {
        get
        {
            return _isRemove;
        }

        // Only currently created rows (numChildren of the virtual list) are updated here; rows
        // created later pick up the mode when GlistRender calls SetFightButton. Invite rows are
        // skipped.
        set
        {
            _isRemove = value;
            for (int i = 0; i < _friendList.numChildren; ++i)
            {
                GComponent gcom = _friendList.GetChildAt(i).asCom;
                Friend friend = gcom.data as Friend;
                if (friend.IsInvite)
                {
                    continue;
                }
                SetFightButton(friend, gcom);
            }
        }
    }

    void FriendItemClick(EventContext context)
    {
        // context.data is the clicked row, and GlistRender stored its Friend in the row's data.
        GComponent clickedItem = context.data as GComponent;
        Friend friend = clickedItem.data as Friend;
        if (friend.IsInvite)
        {
            TouchOnInvite(clickedItem, friend);
        }
        else
        {
            TouchOnFriend(clickedItem, friend);
        }
    }

    // 点击好友的列表
    void TouchOnFriend(GComponent clickedItem, Friend friend)
    {
        // Walks from the touched object through its parents until it meets button_fight, the
        // clicked row or the root. For example, touching the label inside button_fight reaches the
        // button after one step.
        GObject touch = GRoot.inst.touchTarget;
        bool clickOnFightButton = false;
        while (touch.parent != null)
        {
            if (touch.name == "button_fight")
            {
                // 点击了对战按钮
                clickOnFightButton = true;
                if (_isRemove)
                {
                    // 删除好友操作
                    Dialog.ShowOkCancle(string.Format(I18NResource.GetText("Are you sure you want to remove {0}"), friend.Name), () =>
                    {
                        // The delete is sent to the server, and the cache is updated locally at
                        // once so the rebuilt list drops the row.
                        Event.fireIn("ReqFriendDel", friend.No);
                        Cache.Instance.Friends.Remove(friend.No);
                        OnFriendsInfo();
                    });
                }
                else
                {
                    // 对战操作
                    _askFightDialog = Dialog.ShowOk(I18NResource.GetText("Waiting for accept."), () =>
                    {
                        _askFightDialog = null;
                        Event.fireIn("ReqFightWithFriend", friend.No, (byte)2);
                    }, I18NResource.GetText("cancle"));
                    MainUIController.Instance.FightMode = FightMode.Single;
                    Event.fireIn("ReqFightWithFriend", friend.No, (byte)1);
                }

                break;
            }
            touch = touch.parent;
            if (touch == clickedItem)
            {
                break;
            }
        }

        // Any other touch on a friend row opens chat, hiding and clearing the unread marker.
        if (clickOnFightButton == false)
        {
            if (friend.HaveNewMsg)
            {
                clickedItem.GetChild("new").visible = false;
            }
            friend.HaveNewMsg = false;
            ShowChatWindow(friend);
        }
    }

    #endregion

    #region chat

    /// <summary>
    /// Created once and reused across openings; OnDestroy disposes it and sets it to null so the
    /// next ShowChatWindow builds it again.
    /// </summary>
    private static GComponent _chatUI;

    private static Friend _chatFriend;

    private static GList _chatList;

    public static void ShowChatWindow(Friend friend)
    {
        _chatFriend = friend;
        // Only the first call builds the component and its handlers; later calls just refresh the
        // header, data and contents.
        if (_chatUI == null)
        {
            _chatUI = UIPackage.CreateObject(Const.MainPackageName, "CHAT").asCom;
            _chatUI.data = friend;
            Tools.SetComponentFullScreen(_chatUI);
            _chatUI.GetChild("button_back").onClick.Add(() =>
            {
                // Resets the list and detaches the window without disposing it, so it can be shown
                // again.
                _chatList.numItems = 0;
                _chatUI.parent.RemoveChild(_chatUI);
            });
            _chatUI.GetChild("button_send").onClick.Add(SendChat);

            _chatList = _chatUI.GetChild("list_talking").asList;
            _chatList.SetVirtual();
            _chatList.itemRenderer = ChatRender;
            _chatUI.name = "chatui";
        }

        GTextField word_state = _chatUI.GetChild("word_state").asTextField;
        word_state.text = friend.Name;
        word_state.enabled = friend.IsOnline;

        _chatUI.data = friend;
        GRoot.inst.AddChild(_chatUI);
        // A null message list renders as empty; scrolling to the bottom shows the newest message.
        _chatList.numItems = _chatFriend.Msgs != null ? _chatFriend.Msgs.Count : 0;
        _chatList.scrollPane.ScrollBottom(true);
    }

    static void ChatRender(int index, GObject item)
    {
        ChatMsgItem chatMsg = _chatFriend.Msgs[index];
        GComponent gcom = item.asCom;
        // Messages whose sender No equals the friend's No use the left layout (page 0) with the
        // friend's head textures; all others use the right layout (page 1) with the player's
        // RoleID textures.
        if (chatMsg.No == _chatFriend.No)
        {
            // 对方的聊天内容
            gcom.GetController("leftorright").SetSelectedIndex(0);
            gcom.GetChild("title").text = chatMsg.Msg;

            // Textures arrive through callbacks, and a null texture leaves the loader unchanged.
            FileHelper.GetTexture(_chatFriend.HeadIcon + "_1.png", (UnityEngine.Texture tex) =>
            {
                if (tex != null)
                {
                    gcom.GetChild("icon").asCom.GetChild("icon").asCom.GetChild("face").asLoader.texture = new NTexture(tex);
                }
            });
            FileHelper.GetTexture(_chatFriend.HeadIcon + "_2.png", (UnityEngine.Texture tex) =>
            {
                if (tex != null)
                {
                    gcom.GetChild("icon").asCom.GetChild("icon").asCom.GetChild("back").asLoader.texture = new NTexture(tex);
                }
            });

            gcom.GetChild("icon").enabled = _chatFriend.IsOnline;
        }
        else
        {
            gcom.GetController("leftorright").SetSelectedIndex(1);
            gcom.GetChild("title_1").text = chatMsg.Msg;
            FileHelper.GetTexture(Player.Mine.RoleID + "_1.png", (UnityEngine.Texture tex) =>
            {
                if (tex != null)
                {
                    gcom.GetChild("icon_1").asCom.GetChild("icon").asCom.GetChild("face").asLoader.texture = new NTexture(tex);
                }
            });
            FileHelper.GetTexture(Player.Mine.RoleID + "_2.png", (UnityEngine.Texture tex) =>
            {
                if (tex != null)
                {
                    gcom.GetChild("icon_1").asCom.GetChild("icon").asCom.GetChild("back").asLoader.texture = new NTexture(tex);
                }
            });
            gcom.GetChild("icon").enabled = true;
        }
    }

    static void SendChat()
    {
        // Whitespace-only input is ignored because it trims to empty.
        string chatContent = _chatUI.GetChild("button_input").text.Trim();
        if (string.IsNullOrEmpty(chatContent))
        {
            return;
        }

        // The modal wait stays up until the word filter calls back, and the callback closes it.
        GRoot.inst.ShowModalWait();
        WordsFilter.DoFiter(chatContent, (filter) =>
        {
            _chatFriend.AddChatContent(Player.Mine.No, filter);
            // History is capped at the newest 100 messages; with 103 messages, the first 3 are
            // removed.
            if (_chatFriend.Msgs.Count > 100)
            {
                _chatFriend.Msgs.RemoveRange(0, _chatFriend.Msgs.Count - 100);
            }
            Event.fireIn("ReqChatSend", _chatFriend.No, filter);
            // Read before numItems changes, so the list auto-scrolls only if the user was already
            // at the bottom.
            bool isBottom = _chatList.scrollPane.isBottomMost;
            _chatList.numItems = _chatFriend.Msgs.Count;
            if (isBottom)
            {
                _chatList.scrollPane.ScrollBottom();
            }
            _chatUI.GetChild("button_input").text = string.Empty;
            GRoot.inst.CloseModalWait();
        });
    }
    #endregion

    #region friend invite

    // 处理对方的好友邀请
    void TouchOnInvite(GComponent clickedItem, Friend friend)
    {
        // Same upward walk as TouchOnFriend, looking for button_yes or button_no inside the
        // clicked row.
        GObject touch = GRoot.inst.touchTarget;
        while (touch.parent != null)
        {
            if (touch.name == "button_yes")
            {
                ProcessFriendApply(friend, true);
                break;
            }
            else if (touch.name == "button_no")
            {
                ProcessFriendApply(friend, false);
                break;
            }
            touch = touch.parent;
            if (touch == clickedItem)
            {
                break;
            }
        }
    }

    // 处理好友邀请
    public void ProcessFriendApply(Friend friend, bool accept)
    {
        // Sends 1 to accept and 2 to reject; OnClickAddFriend sends 0 for a new request.
        Event.fireIn("ReqFriendAdd", friend.No, (byte)(accept ? 1 : 2));
        if (accept)
        {
            // Accepting turns the cached invite into a friend in place; rejecting removes it from
            // the cache.
            friend.IsInvite = false;
        }
        else
        {
            Cache.Instance.Friends.Remove(friend.No);
        }
        OnFriendsInfo();
    }
    #endregion

    // 渲染好友列表
    void GlistRender(int index, GObject item)
    {
        // The index comes from the virtual list and points into the sorted snapshot.
        Friend friend = _dataSource[index];
        GComponent gcom = item.asCom;
        // Page 0 shows the friend layout and page 1 the invite layout, whose children carry a _1
        // suffix.
        var kind = gcom.GetController("friendbarkinds");
        // Set before the texture loads start; each callback checks that data is still this friend,
        // so a texture arriving after the row was reused for another friend is dropped.
        gcom.data = friend;
        if (!friend.IsInvite)
        {
            kind.selectedIndex = 0;
            FileHelper.GetTexture(friend.HeadIcon + "_1.png", (UnityEngine.Texture tex) =>
            {
                if (tex != null && (Friend)gcom.data == friend)
                {
                    gcom.GetChild("icon").asCom.GetChild("icon").asCom.GetChild("face").asLoader.texture = new NTexture(tex);
                }
            });
            FileHelper.GetTexture(friend.HeadIcon + "_2.png", (UnityEngine.Texture tex) =>
            {
                if (tex != null && (Friend)gcom.data == friend)
                {
                    gcom.GetChild("icon").asCom.GetChild("icon").asCom.GetChild("back").asLoader.texture = new NTexture(tex);
                }
            });
            gcom.GetChild("title").text = friend.Name;

            // Offline friends show their icon and name disabled.
            if (friend.IsOnline)
            {
                gcom.GetChild("icon").enabled = true;
                gcom.GetChild("title").enabled = true;
            }
            else
            {
                gcom.GetChild("icon").enabled = false;
                gcom.GetChild("title").enabled = false;
            }

            gcom.GetChild("word_identifier").text = string.Format("No.{0}", friend.No);

            if (friend.HaveNewMsg)
            {
                gcom.GetChild("new").visible = true;
            }
            else
            {
                gcom.GetChild("new").visible = false;
            }
            SetFightButton(friend, gcom);
        }
        else
        {
            kind.selectedIndex = 1;
            FileHelper.GetTexture(friend.HeadIcon + "_1.png", (UnityEngine.Texture tex) =>
            {
                if (tex != null && (Friend)gcom.data == friend)
                {
                    gcom.GetChild("icon_1").asCom.GetChild("icon").asCom.GetChild("face").asLoader.texture = new NTexture(tex);
                }
            });
            FileHelper.GetTexture(friend.HeadIcon + "_2.png", (UnityEngine.Texture tex) =>
            {
                if (tex != null && (Friend)gcom.data == friend)
                {
                    gcom.GetChild("icon_1").asCom.GetChild("icon").asCom.GetChild("back").asLoader.texture = new NTexture(tex);
                }
            });

            gcom.GetChild("title_1").text = friend.Name;
            gcom.GetChild("word_identifier_1").text = string.Format("No.{0}", friend.No);
        }
    }

    // 对战/删除按钮控制器
    void SetFightButton(Friend friend, GComponent gcom)
    {
        // In remove mode the button is always enabled; in fight mode it is enabled only for online
        // friends.
        GComponent btn = gcom.GetChild("button_fight").asCom;
        if (_isRemove)
        {
            //remove
            btn.GetController("FIGHT_DEL").selectedIndex = 1;
            btn.enabled = true;
            btn.text = I18NResource.GetText("remove");
        }
        else
        {
            //fight
            btn.GetController("FIGHT_DEL").selectedIndex = 0;
            btn.text = I18NResource.GetText("fight");
            btn.enabled = friend.IsOnline;
        }
    }

    public void OnFriendsInfo()
    {
        // Scroll position is kept as a percentage so it can be restored after the rebuild.
        float lastPosition = _friendList.scrollPane.percY;
        _dataSource.Clear();
        _dataSource.AddRange(Cache.Instance.Friends.Values);
        _dataSource.Sort(CompareFriend);
        // Resetting to 0 first makes every visible row render again, even when the count is
        // unchanged.
        _friendList.numItems = 0;
        _friendList.numItems = _dataSource.Count;
        _friendList.scrollPane.percY = lastPosition;
        // Closes the wait from the first request as well as from local changes.
        GRoot.inst.CloseModalWait();
    }

    /// <summary>
    /// Invites sort before friends, and online before offline; all other pairs compare equal, and
    /// List.Sort is unstable, so their order may change between rebuilds.
    /// </summary>
    int CompareFriend(Friend t1, Friend t2)
    {
        if (t1.IsInvite != t2.IsInvite)
        {
            return t1.IsInvite ? -1 : 1;
        }
        if (t1.IsOnline != t2.IsOnline)
        {
            return t1.IsOnline ? -1 : 1;
        }
        return 0;
    }

    void OnDestroy()
    {
        // Removes this object's handlers for both event directions.
        Event.deregisterOut(this);
        Event.deregisterIn(this);
        if (_chatUI != null)
        {
            _chatUI.Dispose();
            _chatUI = null;
        }
    }

    #region onclick
    // 点击删除好友按钮
    void OnClickRemoveFriend(EventContext context)
    {
        // The IsRemove setter refreshes every visible row's button.
        IsRemove = !IsRemove;
    }

    // 点击添加好友按钮
    void OnClickAddFriend(string inputNo = "")
    {
        // Creates a new dialog each time; inputNo pre-fills the number field when it is given.
        GComponent addUI = UIPackage.CreateObject(Const.MainPackageName, "window_friends_add").asCom;
        Tools.SetComponentFullScreen(addUI);

        if (!string.IsNullOrEmpty(inputNo))
        {
            addUI.GetChild("txtNo").text = inputNo;
        }

        // Clears both handlers, then removes and disposes the dialog.
        Action removeMe = () =>
        {
            addUI.GetChild("button_confirm").onClick.Clear();
            addUI.GetChild("button_cancel").onClick.Clear();
            addUI.parent.RemoveChild(addUI, true);
        };

        addUI.GetChild("button_confirm").onClick.Add(() =>
        {
            string input = addUI.GetChild("txtNo").text.Trim();
            if (string.IsNullOrEmpty(input))
            {
                Dialog.ShowFlash(I18NResource.GetText("Please Input the Right No."), 2);
                return;
            }
            ulong no = 0;
            // Any text that is not a ulong is rejected, for example "12a" or "-5".
            if (!ulong.TryParse(input, out no))
            {
                Dialog.ShowFlash(I18NResource.GetText("Please Input the Right No."), 2);
                return;
            }
            Dialog.ShowFlash(I18NResource.GetText("The request has been sent."), 2);
            // Entering the player's own number shows the same confirmation but sends no request.
            if (no != Player.Mine.No)
            {
                Event.fireIn("ReqFriendAdd", no, (byte)0);
            }
            removeMe();
        });

        addUI.GetChild("button_cancel").onClick.Add(() =>
        {
            removeMe();
        });

        GRoot.inst.AddChild(addUI);
    }

    #endregion
}
