// The example's screen commands: what a user's touches would do, on the FairyGUI stand-in's tree.
// A PATH is child names joined by '/', looked up in GRoot's children from the topmost down (a
// child's own name may begin the path); a number picks a list's item. A command that cannot be
// done prints and returns a short error line; it returns null when done.
using System;
using System.Text;
using System.Text.RegularExpressions;
using FairyGUI;
using UnityEngine;

public static class Commands
{
    const float StickRadius = 100;
    static GObject _stickArea;

    /// <summary>
    /// The first shown object on the path, topmost window first; null when there is none.
    /// </summary>
    public static GObject Find(string path)
    {
        string[] names = path.Split('/');
        for (int i = GRoot.inst.numChildren - 1; i >= 0; i--)
        {
            GObject window = GRoot.inst.GetChildAt(i);
            if (!window.internalVisible)
            {
                continue;
            }
            GObject found = Follow(window, names, 0) ?? (window.name == names[0] ? Follow(window, names, 1) : null);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    static GObject Follow(GObject obj, string[] names, int start)
    {
        for (int i = start; i < names.Length && obj != null; i++)
        {
            GComponent com = obj as GComponent;
            obj = null;
            int index;
            for (int c = 0; com != null && c < com.numChildren && obj == null; c++)
            {
                GObject child = com.GetChildAt(c);
                bool named = com is GList && int.TryParse(names[i], out index) ? c == index : child.name == names[i];
                obj = named && child.internalVisible ? child : null;
            }
        }
        return obj;
    }

    /// <summary>
    /// Touches the object, unless a modal wait covers the screen. A disabled or untouchable object
    /// lets the touch through to its parent. The touched object becomes GRoot.touchTarget, a link
    /// in its text is clicked, and onClick bubbles up to GRoot (a list's item also makes the list
    /// fire onClickItem).
    /// </summary>
    public static string Click(string path)
    {
        if (GRoot.inst.modalWaiting)
        {
            return Fail("click: the screen waits (modal)");
        }
        GObject obj = Find(path);
        if (obj == null)
        {
            return Fail("click: nothing shown at " + path);
        }
        GObject target = obj;
        for (GObject o = obj; o != null; o = o.parent)
        {
            if (!o.enabled || !o.touchable)
            {
                target = o.parent;
            }
        }
        if (target == null)
        {
            return Fail("click: " + path + " is not touchable");
        }
        GRoot.inst.touchTarget = target;
        Match link = Regex.Match(target.text ?? string.Empty, @"\[url=([^\]]+)\]|href=['""]([^'""]+)");
        if (link.Success && target is GTextField)
        {
            target.onClickLink.Call(link.Groups[1].Success ? link.Groups[1].Value : link.Groups[2].Value);
        }
        target.onClick.BubbleCall();
        return null;
    }

    public static string Type(string path, string text)
    {
        GObject obj = Find(path);
        if (!(obj is GTextInput))
        {
            return Fail("type: no input shown at " + path);
        }
        obj.text = text;
        return null;
    }

    /// <summary>
    /// Holds the joystick of the shown control panel towards (x, y), y up; 0 0 lets it go.
    /// </summary>
    public static string Stick(float x, float y)
    {
        GObject area = Find("joystick_touch");
        if (area == null)
        {
            return Fail("stick: no joystick shown");
        }
        Vector2 center = area.LocalToGlobal(area.size / 2);
        if (x == 0 && y == 0)
        {
            if (_stickArea == area)
            {
                _stickArea = null;
                area.onTouchEnd.Call();
            }
            return null;
        }
        if (_stickArea != area)
        {
            _stickArea = area;
            Stage.inst.touchPosition = center;
            area.onTouchBegin.Call();
        }
        Stage.inst.touchPosition = center + new Vector2(x, -y) * StickRadius;
        area.onTouchMove.Call();
        return null;
    }

    /// <summary>
    /// Every shown object of GRoot, bottom first, indented: [list index] type, name, "text", url or
    /// icon, value/max, disabled, and each controller's selected page.
    /// </summary>
    public static string Dump()
    {
        StringBuilder sb = new StringBuilder();
        if (GRoot.inst.modalWaiting)
        {
            sb.AppendLine("(modal wait)");
        }
        for (int i = 0; i < GRoot.inst.numChildren; i++)
        {
            Dump(sb, GRoot.inst.GetChildAt(i), 0, null);
        }
        return sb.ToString();
    }

    static void Dump(StringBuilder sb, GObject obj, int depth, string index)
    {
        if (!obj.internalVisible)
        {
            return;
        }
        sb.Append(' ', depth * 2).Append(index == null ? string.Empty : "[" + index + "] ").Append(obj.GetType().Name).Append(' ').Append(obj.name);
        GComponent com = obj as GComponent;
        string text = com == null || com.GetChild("title") == null ? obj.text : null;
        if (!string.IsNullOrEmpty(text))
        {
            text = text.Replace("\n", "\\n");
            sb.Append(" \"").Append(text.Length > 60 ? text.Substring(0, 57) + "..." : text).Append('"');
        }
        GLoader loader = obj as GLoader;
        if (loader != null && (!string.IsNullOrEmpty(loader.url) || loader.texture != null))
        {
            sb.Append(" url=").Append(string.IsNullOrEmpty(loader.url) ? "(texture)" : loader.url);
        }
        else if (loader == null && !string.IsNullOrEmpty(obj.icon) && (com == null || com.GetChild("icon") == null))
        {
            sb.Append(" icon=").Append(obj.icon);
        }
        if (obj is GProgressBar)
        {
            sb.Append(' ').Append(((GProgressBar)obj).value).Append('/').Append(((GProgressBar)obj).max);
        }
        if (!obj.enabled)
        {
            sb.Append(" disabled");
        }
        for (int i = 0; com != null && i < com.Controllers.Count; i++)
        {
            sb.Append(' ').Append(com.Controllers[i].name).Append('=').Append(com.Controllers[i].selectedPage);
        }
        sb.AppendLine();
        for (int i = 0; com != null && i < com.numChildren; i++)
        {
            Dump(sb, com.GetChildAt(i), depth + 1, com is GList ? i.ToString() : null);
        }
    }

    static string Fail(string message)
    {
        Console.WriteLine(message);
        return message;
    }
}
