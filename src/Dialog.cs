/*
 * Builds popups from the main package. Each method creates a component, sets its text, adds it to
 * GRoot full screen, and removes and disposes it when a button is pressed. ShowFlash instead
 * removes it after a delay and a fade. Callbacks run only after the popup is removed.
 */
using DG.Tweening;
using FairyGUI;
using System;
using UnityEngine;

public class Dialog
{
    public static void ShowFlash(string content, float interval = 2)
    {
        var ui = UIPackage.CreateObject(Const.MainPackageName, "window_key_0").asCom;
        ui.text = content;
        GRoot.inst.AddChild(ui);
        Tools.SetComponentFullScreen(ui);

        Timers.inst.Add(interval, 1, (param) =>
        {
            // Fades alpha from 1 to 0 over 0.3 seconds and removes the popup only when the fade
            // completes. With the default interval of 2, the popup is gone about 2.3 seconds after
            // it appears.
            DOTween.To(() => { return 1f; }, x => {ui.alpha = x; }, 0, 0.3f).OnComplete(() => {
                GRoot.inst.RemoveChild(ui, true);
            });
        });
    }

    public static GComponent ShowOk(string content, Action callBack = null, string buttonTitle = "")
    {
        var ui = UIPackage.CreateObject(Const.MainPackageName, "window_key_1").asCom;

        ui.text = content;

        // A null or empty title keeps the button text set in the package.
        if (!string.IsNullOrEmpty(buttonTitle))
        {
            ui.GetChild("button_confirm").text = buttonTitle;
        }
        GRoot.inst.AddChild(ui);
        Tools.SetComponentFullScreen(ui);
        ui.GetChild("button_confirm").onClick.Add(() =>
        {
            GRoot.inst.RemoveChild(ui, true);

            if (callBack != null)
            {
                callBack();
            }
        });
        // Returned so the caller can change or close the popup without pressing the button.
        return ui;
    }

    public static void ShowNotice(string content, Action callBack = null)
    {
        var ui = UIPackage.CreateObject(Const.MainPackageName, "notice").asCom;
        ui.GetChild("n3").text = content;
        // Each link clicked in the text passes its target in ctx.data, which is opened as a URL.
        ui.GetChild("n3").onClickLink.Add((ctx) =>
        {
            Application.OpenURL(ctx.data as string);
        });
        GRoot.inst.AddChild(ui);
        Tools.SetComponentFullScreen(ui);

        ui.GetChild("button_confirm").onClick.Add(() =>
        {
            // Both handlers are cleared before the component is removed and disposed.
            ui.GetChild("n3").onClickLink.Clear();
            ui.GetChild("button_confirm").onClick.Clear();
            GRoot.inst.RemoveChild(ui, true);
            if (callBack != null)
            {
                callBack();
            }
        });
    }

    public static void ShowOkCancle(string content, Action okAction = null, Action cancleAction = null, string okTitle = "", string cancleTitle = "")
    {
        var ui = UIPackage.CreateObject(Const.MainPackageName, "window_key_2").asCom;
        // Each title replaces its button's text only when non-empty.
        if (!string.IsNullOrEmpty(okTitle))
        {
            ui.GetChild("button_confirm").text = okTitle;
        }
        if (!string.IsNullOrEmpty(cancleTitle))
        {
            ui.GetChild("button_cancel").text = cancleTitle;
        }
        ui.text = content;
        GRoot.inst.AddChild(ui);
        Tools.SetComponentFullScreen(ui);
        ui.GetChild("button_cancel").onClick.Add(() =>
        {
            // The popup is removed before cancelAction runs, as the confirm button does before
            // okAction.
            GRoot.inst.RemoveChild(ui, true);
            if (cancleAction != null)
            {
                cancleAction();
            }
        });
        ui.GetChild("button_confirm").onClick.Add(() =>
        {
            GRoot.inst.RemoveChild(ui, true);
            if (okAction != null)
            {
                okAction();
            }
        });
    }
}
