/*
 * Shows the role gallery. Assigning `UI` runs `Init`, which starts a coroutine that waits until
 * `Cache.Instance.RoleConfigs` is loaded and then fills a virtual list. Each item's state comes
 * from four 64-bit ownership masks on the player. Buying goes through the `_isProcess` guard:
 * `CheckMoneyChanged` waits for the coin count to change, or for 5 seconds, before it redraws.
 * Switching roles updates the cache, the player and the lobby head icon locally, without waiting
 * for a reply.
 */
using FairyGUI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoleUIController : MonoBehaviour
{
    private GComponent _ui;
    /// <summary>
    /// A single shared bubble for a role's line of speech; it is created hidden and moved next to
    /// whichever item was tapped.
    /// </summary>
    private GComponent _nameBar;
    public GComponent UI
    {
        get { return _ui; }
        set { _ui = value; Init(); }
    }

    private GList _list;
    private List<RoleConfig> _roleConfigs;
    /// <summary>
    /// Holds the earliest time the next item tap is accepted, not the time of the last tap.
    /// </summary>
    private float _lastClickTime;
    /// <summary>
    /// True while a purchase is in flight; it blocks further price-button clicks until cleared.
    /// </summary>
    private bool _isProcess;
    private void Init()
    {
        UI.GetChild("btnClose").onClick.Add(()=> {
            UI.Dispose();
        });
        _list = UI.GetChild("roleList").asList;

        _nameBar = UIPackage.CreateObject(Const.MainPackageName, "name&words").asCom;
        _nameBar.visible = false;
        UI.AddChild(_nameBar);
        UI.GetChild("money").text = Player.Mine.Coins.ToString();

        // The coroutine runs on FairyGUI's `Timers` object rather than on this component.
        Timers.inst.StartCoroutine(LoadConfig());
    }

    private IEnumerator LoadConfig()
    {
        //等待进入主界面  就必须有这些数据
        while (Cache.Instance.RoleConfigs == null)
        {
            yield return 1;
        }

        // The list is virtual, so only visible rows exist; `ItemRender` fills a reused row with
        // the config at that index.
        _roleConfigs = Cache.Instance.RoleConfigs;
        _list.SetVirtual();
        _list.itemRenderer = ItemRender;
        _list.numItems = Cache.Instance.RoleConfigs.Count;
    }

    private void ItemRender(int index, GObject item)
    {
        GComponent roleItemUI = item.asCom;
        RoleConfig roleConfig = _roleConfigs[index];
        FillItem(roleItemUI, roleConfig);
    }
    private void FillItem(GComponent roleItemUI, RoleConfig config)
    {
        // Rows are recycled, so the config is stored on the row and the old images are cleared
        // before the new textures load.
        roleItemUI.data = config;
        roleItemUI.GetChild("name").text = config.Name;

        //下载图片
        roleItemUI.GetChild("face").asLoader.url = string.Empty;
        roleItemUI.GetChild("back").asLoader.url = string.Empty;
        FileHelper.GetTexture(config.Id + "_1.png", (Texture t) => {
            if (t == null)
            {
                return;
            }
            if (UI.parent == null)
            {
                return;
            }
            // The download may finish after the row has been reused for another role; the texture
            // is applied only if the row still holds this config.
            if (roleItemUI.data == config)
            {
                roleItemUI.GetChild("face").asLoader.texture = new NTexture(t);
            }
        });
        FileHelper.GetTexture(config.Id + "_2.png", (Texture t) => {
            if (t == null)
            {
                return;
            }
            if (UI.parent == null)
            {
                return;
            }
            if (roleItemUI.data == config)
            {
                roleItemUI.GetChild("back").asLoader.texture = new NTexture(t);
            }
        });

        int roleID = config.Id;
        bool isOwned = false;
        // Ownership is one bit per role id across four masks. Ids 1 to 64 use `RoleGetFlag1`, 65
        // to 128 use `RoleGetFlag2`, and so on; for example, id 70 tests bit 5 of `RoleGetFlag2`.
        if (roleID <= 64)
        {
            isOwned = ((long)Player.Mine.RoleGetFlag1 & (1L << (roleID - 1))) != 0;
        }
        else if (roleID <= 128)
        {
            isOwned = ((long)Player.Mine.RoleGetFlag2 & (1L << (roleID - 65))) != 0;
        }
        else if (roleID <= 192)
        {
            isOwned = ((long)Player.Mine.RoleGetFlag3 & (1L << (roleID - 129))) != 0;
        }
        else
        {
            isOwned = ((long)Player.Mine.RoleGetFlag4 & (1L << (roleID - 193))) != 0;
        }


        // Controller `c1` pages: 0 means buy, 1 means in use, 2 means usable, and 3 means unlocked
        // by sharing.
        if (isOwned)
        {//已经拥有此角色
            if (roleID == Player.Mine.RoleID)
            {//正在使用
                roleItemUI.GetController("c1").SetSelectedIndex(1);
            }
            else
            {//可以使用
                roleItemUI.GetController("c1").SetSelectedIndex(2);
                // Handlers are cleared before being added, so a recycled row does not fire
                // handlers left over from its previous role.
                roleItemUI.GetChild("btnUse").onClick.Clear();
                roleItemUI.GetChild("btnUse").onClick.Add(OnBtnUse);
            }
        }
        else  if (config.GetType1 == 1)
        {//兑换
            roleItemUI.GetController("c1").SetSelectedIndex(0);
            roleItemUI.GetChild("btnPrice").onClick.Clear();
            roleItemUI.GetChild("btnPrice").onClick.Add(OnBtnPrice);
            roleItemUI.GetChild("btnPrice").text =config.Price.ToString();
                                          

        }
        else
        {//分享获得
            roleItemUI.GetController("c1").SetSelectedIndex(3);
            roleItemUI.GetChild("btnShare").onClick.Clear();
            roleItemUI.GetChild("btnShare").onClick.Add(OnBtnShare);
        }

        roleItemUI.onClick.Add(ItemClick);
    }

    private void ItemClick(EventContext context)
    {
        // Taps are throttled to one every 3 seconds, which matches the bubble's hide timer below.
        if (Time.time<=_lastClickTime)
        {
            return;
        }
        _lastClickTime = Time.time + 3;

        GComponent button = context.sender as GComponent;
        RoleConfig item = button.data as RoleConfig;

        _nameBar.GetChild("words").text = item.Word1;
        // The bubble is placed 150 by 50 units from the row's top-left corner, in the role
        // window's coordinates.
        Vector2 pos = button.TransformPoint(Vector2.zero,UI);
        _nameBar.xy = pos + new Vector2(150, 50);
        _nameBar.visible = true;

        if(SoundManager.BackGroundEnable)
        {
            // The role's voice clip plays only when background music is enabled.
            FileHelper.GetAudioClip(item.Id + "_1.ogg", (AudioClip audio) => {
                GRoot.inst.PlayOneShotSound(audio);
            });
        }

        Timers.inst.Add(3,1, (object o)=> {
            _nameBar.visible = false;
        });
    }

    private void OnBtnShare(EventContext context)
    {
        // The button sits inside the row, so propagation is stopped to keep `ItemClick` from
        // firing too; the config is read from the parent row.
        context.StopPropagation();
        GComponent button = context.sender as GComponent;
        RoleConfig item = button.parent.data as RoleConfig;

        MainUIController.Instance.ShowShareUI(item);
    }

    private void OnBtnPrice(EventContext context)
    {
        context.StopPropagation();
        if (_isProcess)
        {
            return;
        }
        _isProcess = true;
        GComponent button = context.sender as GComponent;

        RoleConfig item = button.parent.data as RoleConfig;
        int price = item.Price;
           
        // Not enough coins clears the guard and shows a flash message without sending a request.
        if (price> Player.Mine.Coins)
        {
            _isProcess = false;
            Dialog.ShowFlash("金币不足", 2f);
            return;
        }
        // The watcher captures the coin count before the request, so any change to it signals that
        // the purchase completed.
        StartCoroutine(CheckMoneyChanged(Player.Mine.Coins));
        Player.Mine.ReqSetInfoInMainThread(SetInfoHead.BuyRole, item.Id.ToString());
    }

    private IEnumerator CheckMoneyChanged(uint coins)
    {
        // A refused or unanswered buy leaves the coins as they were: stop waiting after 5 s.
        float endTime = Time.time + 5;
        // A refused or unanswered buy stops being awaited after 5 seconds.
        while(Time.time < endTime)
        {
            if(Player.Mine.Coins!= coins)
            {
                break;
            }
            yield return 1;
        }
        _isProcess = false;
        // Resetting `numItems` redraws every row with the new ownership, and the scroll position
        // is saved and restored around the redraw.
        float y = _list.scrollPane.percY;
        _list.numItems = _roleConfigs.Count;
        _list.scrollPane.percY =y;
        UI.GetChild("money").text = Player.Mine.Coins.ToString();
    }

    private IEnumerator CheckRoleIDChanged(int roleID,RoleConfig config)
    {
        while (true)
        {
            if (Player.Mine.RoleID != roleID)
            {
                break;
            }
            yield return 1;
        }
        _isProcess = false;

    }

    private void OnBtnUse(EventContext context)
    {
        context.StopPropagation();
        float y = _list.scrollPane.percY;
        GComponent button = context.sender as GComponent;
        RoleConfig item = button.parent.data as RoleConfig;
        if (item.Id == Player.Mine.RoleID)
        {
            return;
        }

        //保险起见 只管法送 不管 协议返回
        Player.Mine.ReqSetInfoInMainThread(SetInfoHead.ChangeRole, item.Id.ToString());
        Cache.Instance.PlayerInfo.RoleID = (ushort)item.Id;
        Cache.Instance.PlayerInfo.ResetMyRoleInfo(item);
        Player.Mine.RoleID = (ushort)item.Id;
        _list.numItems = _roleConfigs.Count;
        _list.scrollPane.percY = y;
        MainUIController.Instance.ShowHeadIcon();
    }
}
