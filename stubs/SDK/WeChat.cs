// Stand-in for the WeChat SDK: it says it is installed, so the game's WeChat screens show, and
// every login, share and payment answers failure.
using System;

public enum ShareType
{
    WXSceneSession = 0,
    WXSceneTimeline = 1,
}

[Serializable]
public class WeChatUserInfo
{
    public string Unionid;
    public string Nickname;
    public string Headimgurl;
}

/// <summary>
/// The payment order that the server hands on to the WeChat app.
/// </summary>
[Serializable]
public class WxpParam
{
    public string appid;
    public string partnerid;
    public string prepayid;
    public string package;
    public string noncestr;
    public string timestamp;
    public string sign;
}

public static class KDWeChatUtil
{
    public static string _appID;
    public static string _secret;

    public static void Init()
    {
    }

    public static bool IsInstalled()
    {
        return true;
    }

    public static void Login(Action<bool, string> callBack)
    {
        Console.WriteLine("[WeChat] login refused by the stand-in");
        callBack(false, string.Empty);
    }

    public static void Share(ShareType type, string title, string desc, string image, string url, Action<bool, string> callBack)
    {
        Console.WriteLine("[WeChat] share " + type + " " + url + ": refused by the stand-in");
        callBack(false, "stand-in");
    }

    public static void WXP(WxpParam param)
    {
        Console.WriteLine("[WeChat] pay " + (param == null ? string.Empty : param.prepayid) + ": refused by the stand-in");
    }
}
