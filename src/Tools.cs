/*
 * Static UI helpers built on FairyGUI: full-screen sizing, a teardown that disposes the UI, clears
 * cached state and reattaches a logo component, duration formatting, guide overlays that frame a
 * target, and leaderboard score reporting through Unity's Social API. The overlay helpers share
 * one sequence: create the "guildfinger" component, stretch it to the root, add it to GRoot, then
 * map the target's bounds into the overlay's coordinates to place its "window" child. Their click
 * handlers remove themselves on the first click, so each guide fires once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;

public static class Tools
{
    public static void SetComponentFullScreen(GComponent window)
    {
        window.SetSize(GRoot.inst.width, GRoot.inst.height);
        // The size relation keeps the component matching the root when the screen size changes.
        window.AddRelation(GRoot.inst, RelationType.Size);
    }

    public static void Relogin()
    {
        if (FriendEventHelper.Instance != null)
        {
            FriendEventHelper.Instance.RemoveEvents();
        }
        Cache.Instance = null;
        if (MainUIController.Instance != null) // 直接返回用
        {
            // Both branches clear every root child with disposal; this one first disposes the main
            // UI.
            MainUIController.Instance.UI.Dispose();
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
        }
        else // 断线重登用
        {
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
        }
        // Runs after the root is cleared: all packages are removed and unused assets unloaded, and
        // FlashLogo is attached to the stage GameObject last.
        UIPackage.RemoveAllPackages();
        Resources.UnloadUnusedAssets();
        Stage.inst.gameObject.AddComponent<FlashLogo>();
    }

    public static string[] SplitTextWithLines(string text)
    {
        // Listing "\r\n" before "\n" consumes Windows line ends whole; empty lines are dropped, so
        // "a\r\n\r\nb" gives ["a", "b"].
        return text.Split(new string[]{"\r\n","\n"},StringSplitOptions.RemoveEmptyEntries);
    }

    public static string FormartSeconds(int seconds)
    {
        if (seconds < 0)
            return "00:00:00";

        string strHour;
        string strMinute;
        string strSecond;
        // Example: 3725 gives hour 1, minute 2, second 5, which formats as "01:02:05". Hours are
        // not capped, so 360000 gives "100:00:00".
        int hour = seconds / 3600;
        int minute = seconds % 3600 / 60;
        int second = seconds % 3600 % 60;
        strHour = hour < 10 ? "0" + hour.ToString() : hour.ToString();
        strMinute = minute < 10 ? "0" + minute.ToString() : minute.ToString();
        strSecond = second < 10 ? "0" + second.ToString() : second.ToString();

        return strHour + ":" + strMinute + ":" + strSecond;
    }

    public static string FormartPercentSeconds(int percentSeconds)
    {
        if (percentSeconds <= 0)
            return "00.00";
        // The input is in hundredths of a second: 1234 gives "12.34" and 5 gives "00.05"; 10000 or
        // more gives three-digit seconds.
        int hundredths = percentSeconds % 100;
        int seconds = percentSeconds / 100;
        string strSecond = seconds < 10 ? "0" + seconds.ToString() : seconds.ToString();
        string strHundredths = hundredths < 10 ? "0" + hundredths.ToString() : hundredths.ToString();
        return strSecond + "." + strHundredths;
    }

    // 从forCLick上面创建全屏遮罩，手指。同时遮罩全屏点击
    public static void CreateFingerAndClickMask(GObject forClick,Action callBack,bool needFinger = true,int rotate = 0)
    {
        GComponent clickGuider = UIPackage.CreateObject(Const.MainPackageName, "guildfinger").asCom;
        SetComponentFullScreen(clickGuider);
        // Declared before assignment so the delegate can refer to itself when unregistering.
        EventCallback0 onClick = null;
        onClick = delegate ()
        {
            forClick.onClick.Remove(onClick);
            // On the first click of forClick, the overlay is removed and disposed before the
            // callback runs.
            clickGuider.parent.RemoveChild(clickGuider, true);
            if (callBack != null) callBack();
        };
        forClick.onClick.Add(onClick);
        GRoot.inst.AddChild(clickGuider);
        // Maps the target's local bounds into the overlay's space; the window takes that size, cut
        // to whole pixels, and that position, so it frames the target.
        Rect parentRect = forClick.TransformRect(new Rect(0, 0, forClick.width, forClick.height), clickGuider);
        GObject window = clickGuider.GetChild("window");
        window.size = new Vector2((int)parentRect.size.x, (int)parentRect.size.y);
        window.xy = new Vector2(parentRect.position.x, parentRect.position.y);
        if (needFinger)
        {
            GObject finger = UIPackage.CreateObject(Const.MainPackageName, "fingerslide");
            // Centres the finger on the window; the left and top relations make it follow the
            // window when the window moves.
            finger.xy = window.xy + window.size / 2f - finger.size / 2f;
            finger.touchable = false;
            finger.AddRelation(window, RelationType.Left_Left);
            finger.AddRelation(window, RelationType.Top_Top);
            clickGuider.AddChild(finger);
            if (rotate != 0)
            {
                // A centred pivot makes the finger rotate in place rather than around its corner.
                finger.SetPivot(0.5f, 0.5f);
                finger.rotation = rotate;
            }
        }
    }

    // 从forCLick上面创建全屏遮罩,只创建脱离遮罩，不创建手指，不创建点击回调
    public static GComponent CreateMask(GObject forClick)
    {
        // No click handler is attached, so the caller owns the returned overlay and must remove
        // it.
        GComponent clickGuider = UIPackage.CreateObject(Const.MainPackageName, "guildfinger").asCom;
        SetComponentFullScreen(clickGuider);
        GRoot.inst.AddChild(clickGuider);
        Rect parentRect = forClick.TransformRect(new Rect(0, 0, forClick.width, forClick.height), clickGuider);
        GObject window = clickGuider.GetChild("window");
        window.size = new Vector2((int)parentRect.size.x, (int)parentRect.size.y);
        window.xy = new Vector2(parentRect.position.x, parentRect.position.y);
        return clickGuider;
    }

    // 从target上面创建一只手指
    public static void CreateFinger(GObject target,bool needAnyWhereClick = true)
    {
        GObject finger = UIPackage.CreateObject(Const.MainPackageName, "fingerslide");
        // The target's origin in root coordinates, offset by half the size difference, centres the
        // finger over the target.
        Vector2 targetPosInRoot = target.TransformPoint(Vector2.zero, GRoot.inst);
        finger.xy = targetPosInRoot + target.size / 2 - finger.size / 2;
        GRoot.inst.AddChild(finger);
        finger.touchable = false;
        EventCallback0 click = null;
        click = delegate ()
        {
            // Unregisters from the same source it was added to, as chosen by needAnyWhereClick,
            // then removes and disposes the finger.
            if (needAnyWhereClick)
            {
                GRoot.inst.onClick.Remove(click);
            }
            else
            {
                target.onClick.Remove(click);
            }
            finger.parent.RemoveChild(finger,true);
        };
        if (needAnyWhereClick)
        {
            GRoot.inst.onClick.Add(click);
        }
        else
        {
            target.onClick.Add(click);
        }
    }

    // 发送社交平台积分上传
    public static void SendScore(int score,string board)
    {
        // Nothing is reported when no social platform is active. The null callback means the
        // report's outcome is ignored.
        if(Social.Active != null)
        {
            if(Social.localUser.authenticated)
            {
                #pragma warning disable 618
                Social.ReportScore(score, board, null);
            }
            else
            {
                // When the user is not yet signed in, authentication runs first and the score is
                // reported only if it succeeds.
                Social.localUser.Authenticate((bool success) =>{
                    if(success)
                    {
                        #pragma warning disable 618
                        Social.ReportScore(score, board, null);
                    }
                });
            }
        }
    }
}
