using System;

/// <summary>
/// The start settings read from Resources/config: the server's address and the SDK ids.
/// </summary>
[Serializable]
public class SimpleConfig
{
    public string Ip;
    public int Port;
    public int Version;
    public string TalkDataID;
    public string WxAppID;
    public string WxAppSecret;
    public string AdmobBannerID;
    public string AdmobInterstitialID;
    public string AdmobVideoID;
}
