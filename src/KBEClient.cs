/*
 * Makes a KBEngineApp only when none exists, binds the engine's out-events to the handlers below,
 * and each Update runs the network and then drains both event queues. login and createAccount
 * first reset NetState to None, so any later state comes from that attempt's callbacks.
 */
using KBEngine;
using UnityEngine;
using Event = KBEngine.Event;

/// <summary>
/// Holds the connection to the game server: it creates accounts and logs in, and every frame it
/// handles what the network brought and both event queues. NetState tells the login steps apart.
/// </summary>
public class KBEClient : MonoBehaviour
{
    /// <summary>
    /// Copied into KBEngineApp.app at each login or createAccount, so a change takes effect on the
    /// next call.
    /// </summary>
    public string ip = "127.0.0.1";
    public int port = 20013;

    public NetState NetState
    {
        get;
        set;
    }

    void Awake()
    {
        if (KBEngineApp.app == null)
        {
            new KBEngineApp();
        }
        // The handlers are bound by method name, so the public methods below must keep these
        // names.
        Event.registerOut("onConnectionState", this, "onConnectionState");
        Event.registerOut("onCreateAccountResult", this, "onCreateAccountResult");
        Event.registerOut("onLoginSuccessfully", this, "onLoginSuccessfully");
        Event.registerOut("onLoginFailed", this, "onLoginFailed");
        Event.registerOut("onDisconnected", this, "onDisconnected");
    }

    void Update()
    {
        KBEngineApp.app.process();
        Event.processInEvents();
        Event.processOutEvents();
    }

    void OnDestroy()
    {
        // Unbinds every handler of this object, so the engine stops calling it once it is
        // destroyed.
        Event.deregisterOut(this);
    }

    void OnApplicationFocus(bool focus)
    {
        // Focus changes are forwarded only once the local player exists and isPlayer() is true;
        // until then they are dropped.
        if (Player.Mine != null && Player.Mine.isPlayer())
        {
            Player.Mine.ApplicationFocus(focus ? (byte)1 : (byte)0);
        }
    }

    public void login(string account, string password, string data)
    {
        NetState = NetState.None;
        KBEngineApp.app.ip = ip;
        KBEngineApp.app.port = port;
        KBEngineApp.app.login(account, password, data);
    }

    public void createAccount(string account, string password, string data)
    {
        NetState = NetState.None;
        KBEngineApp.app.ip = ip;
        KBEngineApp.app.port = port;
        KBEngineApp.app.createAccount(account, password, data);
    }

    public void onConnectionState(bool success)
    {
        // Only a failed connection changes NetState here; a success leaves it as it was.
        if (!success)
        {
            NetState = NetState.ConnectFailed;
            Dialog.ShowOk("连接服务器失败，请重新登录", () =>
            {
                // The start that waits for this login is dropped; the relogin starts anew.
                Destroy(GetComponent<FlashLogo>());
                Destroy(FairyGUI.Stage.inst.gameObject.GetComponent<FlashLogo>());
                Tools.Relogin();
            });
        }
    }

    public void onCreateAccountResult(ushort code)
    {
        // Code 0 is success and 1 a taken name; every other code, such as 5, counts as a name that
        // is not allowed.
        NetState = code == 0 ? NetState.CreateAccountOK
            : code == 1 ? NetState.CreateAccountFail_SameName : NetState.CreateAccountFail_NeedRightName;
    }

    public void onLoginSuccessfully()
    {
        NetState = NetState.Login;
    }

    public void onLoginFailed(ushort code)
    {
        // The failure code is not kept; only the state changes.
        NetState = NetState.LoginFailed;
    }

    public void onDisconnected()
    {
        // NetState is left unchanged on a disconnect; the dialog's button starts the relogin.
        Dialog.ShowOk("与服务器的连接已断开，请重新登录", Tools.Relogin);
    }
}
