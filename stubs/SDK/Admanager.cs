// Stand-in for the ad and analytics SDKs: no ad is shown and nothing is sent.
using System;

public class Admanager
{
    public static string _takingDataID;
    public static string _admobBannerID;
    public static string _admobInterstitialID;
    public static string _admobVideoID;

    public static Admanager Instance { get; private set; }

    public static void Initialize()
    {
        Instance = new Admanager();
    }

    public void ShowFullScreenAd(Action<bool> callBack)
    {
        if (callBack != null)
        {
            callBack(false);
        }
    }

    public static void OnChargeRequest(string orderId, object product)
    {
    }

    public static void OnChargeSuccess(string orderId)
    {
    }
}
