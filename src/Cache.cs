/*
 * Holds one shared store of session objects, and queues three kinds of overlay popups that it
 * shows one after another. Friend chats and friend or challenge requests go through ShowBubble,
 * which queues them and shows the head of the queue. When a bubble closes, it clears the showing
 * flag and calls ShowBubble again with no argument to pull the next one. Scrolling notices and
 * share rewards keep their own queues, which their finish or confirm callbacks drain the same way.
 * All queues live on the single instance, so they outlive the windows that fill them.
 */
using System.Collections.Generic;
using DG.Tweening;

public class Cache
{
    public static Cache _instance;

    /// <summary>
    /// Created on first read. Assigning null makes the next read build a fresh cache with empty
    /// queues and no friends.
    /// </summary>
    public static Cache Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Cache();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    public KBEClient KBEClient
    {
        get;
        set;
    }

    public PlayerInfo PlayerInfo
    {
        get;
        set;
    }

    /// <summary>
    /// Reads through to the player's config, so PlayerInfo and its GameConfig must be set before
    /// this is used.
    /// </summary>
    public List<RoleConfig> RoleConfigs { get { return PlayerInfo.GameConfig.RoleConfigs; } }
    /// <summary>
    /// Keyed by each friend's No. A friend request rejected in ProcessFrindApply is removed from
    /// here.
    /// </summary>
    public Dictionary<ulong, Friend> Friends = new Dictionary<ulong, Friend>();

    public int Version;
    public float lastSearchFriendsTime = -1;

    /// <summary>
    /// _isShowBubble is true while a queued bubble is on screen. _processingFriend is the last
    /// friend taken off the queue and stays set until the queue runs empty or a fight starts, so
    /// invites from that friend are still filtered as duplicates.
    /// </summary>
    bool _isShowBubble = false;
    Friend _processingFriend = null;
    List<Friend> _bubbleList = new List<Friend>();
    List<string> _zoumadengS = new List<string>();
    List<ShareReward> _shareRewards = new List<ShareReward>();

    public void ClearBubbleList()
    {
        _bubbleList.Clear();
    }

    /// <summary>
    /// Queues the given friend, if any, then shows the head of the queue unless a bubble is already
    /// up. Calling it with no argument only resumes the queue.
    /// </summary>
    internal void ShowBubble(Friend friend = null)
    {
        if (friend != null)
        {
            // Invites are deduplicated by No against the one being shown and those waiting. Chat
            // entries are not, so each new message queues another bubble.
            if (friend.IsInvite)
            {
                if (_processingFriend != null && _processingFriend.No == friend.No)
                {
                    return;
                }
                for (int i = 0; i < _bubbleList.Count; i++)
                {
                    if (_bubbleList[i].No == friend.No)
                    {
                        return;
                    }
                }
            }
        }

        if (friend != null)
        {
            if (friend.IsInvite)
            {
                _bubbleList.Add(friend);
            }
            else if (friend.Msgs != null && friend.Msgs.Count > 0)
            {
                _bubbleList.Add(friend);
            }
        }

        // During a fight nothing is shown and both flags reset. Queued entries stay and appear on
        // the first call after the fight.
        if (Player.Mine.IsFighting)
        {
            _isShowBubble = false;
            _processingFriend = null;
            return;
        }

        if (_bubbleList.Count == 0)
        {
            _isShowBubble = false;
            _processingFriend = null;
            return;
        }

        // When a bubble is already up, the new entry waits, and the closing bubble's callback
        // pulls it.
        if (!_isShowBubble)
        {
            _isShowBubble = true;
            if (_bubbleList.Count > 0)
            {
                friend = _bubbleList[0];
                _processingFriend = friend;
                _bubbleList.RemoveAt(0);
                if (friend.IsInvite)
                {
                    ShowAddFriendBubble(friend);
                }
                else
                {
                    ShowChatBubble(friend);
                }
            }
        }
    }

    /// <summary>
    /// If the chat window is open on the same friend (matched by No), the message goes to that
    /// window instead and the queue moves on at once. The flag is cleared first so that the
    /// recursive call can show the next entry.
    /// </summary>
    void ShowChatBubble(Friend friend)
    {
        var showUI = FairyGUI.GRoot.inst.GetChild("chatui");
        if (showUI != null)
        {
            var f = showUI.data as Friend;
            if (f.No == friend.No)
            {
                FriendUIController.ShowChatWindow(f);
                _isShowBubble = false;
                ShowBubble();
                return;
            }
        }
        var chatBubble = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "talk_1").asCom;
        Tools.SetComponentFullScreen(chatBubble);
        chatBubble.GetChild("word_name").text = friend.Name;
        chatBubble.text = friend.Msgs[friend.Msgs.Count - 1].Msg;
        // A one-shot 3 second timer removes the bubble whether or not it was clicked, then
        // advances the queue.
        FairyGUI.Timers.inst.Add(3, 1, (p) =>
        {
            chatBubble.onClick.Clear();
            if (chatBubble.parent != null)
            {
                chatBubble.parent.RemoveChild(chatBubble, true);
            }
            _isShowBubble = false;
            ShowBubble();
        });
        // Clicking opens the chat but leaves the bubble up until the timer fires.
        chatBubble.onClick.Add(() =>
        {
            FriendUIController.ShowChatWindow(friend);
        });
        FairyGUI.GRoot.inst.AddChild(chatBubble);
    }

    /// <summary>
    /// Unlike chat bubbles, this one has no timer, so the queue stays blocked until the user
    /// presses yes or no.
    /// </summary>
    private void ShowAddFriendBubble(Friend friend)
    {
        var requestUI = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "talk_2").asCom;
        Tools.SetComponentFullScreen(requestUI);
        string tips = string.Empty;
        bool isFight = false;
        // A HeadIcon equal to this marker turns the request into a challenge, which changes the
        // text and what both buttons send.
        if (friend.HeadIcon == "&&fight")
        {
            tips = string.Format(I18NResource.GetText("Accept challenge from {0} ?"), friend.Name);
            isFight = true;
        }
        else
        {
            tips = string.Format(I18NResource.GetText("Accept Add Friend Request from {0}"), friend.Name);
        }
        requestUI.text = tips;
        // Both buttons use this. Clearing both handlers keeps a second press from answering again.
        System.Action remove = () =>
        {
            requestUI.GetChild("button_yes").onClick.Clear();
            requestUI.GetChild("button_no").onClick.Clear();
            if (requestUI.parent != null)
            {
                requestUI.parent.RemoveChild(requestUI, true);
            }
            _isShowBubble = false;
            ShowBubble();
        };
        requestUI.GetChild("button_yes").onClick.Add(() =>
        {
            if (isFight)
            {
                // The yes button sends 3 on ReqFightWithFriend, and the no button sends 4. A
                // challenge is fought in the competition mode.
                MainUIController.Instance.FightMode = FightMode.Single;
                KBEngine.Event.fireIn("ReqFightWithFriend", friend.No, (byte)3);
            }
            else
            {
                ProcessFrindApply(friend, true);
            }
            remove();
        });
        requestUI.GetChild("button_no").onClick.Add(() =>
        {
            if (isFight)
            {
                KBEngine.Event.fireIn("ReqFightWithFriend", friend.No, (byte)4);
            }
            else
            {
                ProcessFrindApply(friend, false);
            }
            remove();
        });
        FairyGUI.GRoot.inst.AddChild(requestUI);
    }

    /// <summary>
    /// When the friend window is open, its controller handles the answer. Otherwise this sends
    /// ReqFriendAdd with 1 for accept or 2 for reject and updates the local list: an accepted
    /// friend stops being an invite and a rejected one is deleted.
    /// </summary>
    private void ProcessFrindApply(Friend friend, bool accept)
    {
        var friendUI = FairyGUI.GRoot.inst.GetChild("friendui") as FairyGUI.GComponent;
        if (friendUI != null)
        {
            var ctrl = friendUI.displayObject.gameObject.GetComponent<FriendUIController>();
            ctrl.ProcessFriendApply(friend, accept);
        }
        else
        {
            KBEngine.Event.fireIn("ReqFriendAdd", friend.No, accept ? (byte)1 : (byte)2);
            if (accept)
            {
                friend.IsInvite = false;
            }
            else
            {
                Cache.Instance.Friends.Remove(friend.No);
            }
        }
    }

    /// <summary>
    /// One notice shows at a time, found by the name set below. Later notices queue, and each
    /// finished notice starts the next.
    /// </summary>
    public void ShowZouMaDeng(string content)
    {
        if (FairyGUI.GRoot.inst.GetChild("zoumadeng") != null)
        {
            _zoumadengS.Add(content);
            return;
        }
        var com = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "flow").asCom;
        com.name = "zoumadeng";
        Tools.SetComponentFullScreen(com);
        var bg = com.GetChild("n0").asGraph;
        bg.alpha = 0;
        FairyGUI.GRoot.inst.AddChild(com);
        DOTween.To(() => bg.alpha, (v) =>
        {
            bg.alpha = v;
        }, 1, 1).OnComplete(() => 
        {
            var label = com.GetChild("title").asTextField;
            label.text = content;
            // The label scrolls at 360 units per second until its right edge reaches 0. With x
            // 1000 and width 440, that takes (1000+440)/360 = 4 seconds.
            var time = (label.x + label.width) / 360;
            DOTween.To(() => label.x, (v) =>
            {
                label.x = v;
            }, -label.width, time).OnComplete(() =>
            {
                // Fades out over 1 second, then removes the notice and starts the next queued one.
                DOTween.To(() => bg.alpha, (v) =>
                {
                    bg.alpha = v;
                }, 0, 1).OnComplete(() =>
                 {
                     com.parent.RemoveChild(com, true);
                     if (_zoumadengS.Count > 0)
                     {
                         var text = _zoumadengS[0];
                         _zoumadengS.RemoveAt(0);
                         ShowZouMaDeng(text);
                     }
                 });
            });
        });
    }

    public System.Action<object> CallBack
    {
        get;
        set;
    }

    /// <summary>
    /// Rewards are queued even when they can't be shown yet. They appear only once the main UI is
    /// on the stage, so a later call, even with no rewards, shows them.
    /// </summary>
    public void ShowShareReward(List<ShareReward> rewards = null)
    {
        if (rewards != null && rewards.Count > 0)
        {
            _shareRewards.AddRange(rewards);
        }
        if (MainUIController.Instance == null || MainUIController.Instance.UI.parent == null)
        {
            return;
        }
        ShowShareRewardInter();
    }

    void ShowShareRewardInter()
    {
        // While the panel is open, new rewards are only queued, and its OK handler picks them up
        // because it reads the queue on each press.
        if (FairyGUI.GRoot.inst.GetChild("share") != null)
        {
            return;
        }
        if (_shareRewards.Count > 0)
        {
            var rewardUI = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "分享领奖").asCom;
            rewardUI.name = "share";
            Tools.SetComponentFullScreen(rewardUI);
            var item = _shareRewards[0];
            _shareRewards.RemoveAt(0);
            System.Action<ShareReward> showInfo = (ShareReward i) =>
            {
                rewardUI.GetChild("title").text = string.Format("[color=#0000cc]{0}[/color]通过您的分享进入游戏，您获得了系统奖励", i.Invitor);
                // Type 1 shows Info as a name. Any other type shows it as a count next to an icon,
                // and n86 and n87 are switched to match.
                if (i.Tp == 1)
                {
                    rewardUI.GetChild("num").visible = false;
                    rewardUI.GetChild("icon").visible = false;
                    rewardUI.GetChild("name").visible = true;
                    rewardUI.GetChild("name").text = i.Info;
                    rewardUI.GetChild("n87").visible = false;
                    rewardUI.GetChild("n86").visible = true;
                }
                else
                {
                    rewardUI.GetChild("num").visible = true;
                    rewardUI.GetChild("icon").visible = true;
                    rewardUI.GetChild("name").visible = false;
                    rewardUI.GetChild("num").text = i.Info;
                    rewardUI.GetChild("n86").visible = false;
                    rewardUI.GetChild("n87").visible = true;
                }
            };
            showInfo(item);
            // Each OK press shows the next queued reward in the same panel. The panel is disposed
            // only when the queue is empty.
            rewardUI.GetChild("btnOK").onClick.Add(() =>
            {
                if (_shareRewards.Count == 0)
                {
                    rewardUI.Dispose();
                }
                else
                {
                    var i = _shareRewards[0];
                    _shareRewards.RemoveAt(0);
                    showInfo(i);
                }
            });
            FairyGUI.GRoot.inst.AddChild(rewardUI);
        }
    }
}
