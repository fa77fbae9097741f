/*
 * Turns touches on the control panel's touch area into a steering direction. The constructor finds
 * the area, the stick base and the thumb, and remembers where the base and thumb rest. The three
 * touch handlers share _touching and _startPos, so a move or an end without an earlier begin does
 * nothing.
 */
using FairyGUI;
using UnityEngine;

/// <summary>
/// 虚拟摇杆：在控制面板的触摸区按下时摇杆移到按下处，拖动时发出方向（单位向量，y 向上），松开时结束。
/// </summary>
public class JoystickModule
{
    //摇杆能拖出的最大距离
    const float Radius = 150;

    GComponent _view;
    GObject _touchArea;
    GObject _center;
    GObject _thumb;
    Vector2 _centerPos;
    Vector2 _thumbPos;
    /// <summary>
    /// Where the press began, in _view's local space; the thumb's offset is measured from here, not
    /// from the rest spot.
    /// </summary>
    Vector2 _startPos;
    bool _touching;

    public EventListener onMove { get; private set; }
    public EventListener onEnd { get; private set; }

    public JoystickModule(GComponent mainView)
    {
        onMove = new EventListener(this, "onMove");
        onEnd = new EventListener(this, "onEnd");

        _view = mainView;
        _touchArea = mainView.GetChild("joystick_touch");
        _center = mainView.GetChild("joystick_center");
        _thumb = mainView.GetChild("joystick");
        _centerPos = _center.xy;
        _thumbPos = _thumb.xy;

        _touchArea.onTouchBegin.Add(OnTouchBegin);
        _touchArea.onTouchMove.Add(OnTouchMove);
        _touchArea.onTouchEnd.Add(OnTouchEnd);
    }

    Vector2 TouchPosition(EventContext context)
    {
        return _view.GlobalToLocal(new Vector2(context.inputEvent.x, context.inputEvent.y));
    }

    void OnTouchBegin(EventContext context)
    {
        // A second press while one is held is ignored, so _startPos stays at the first press.
        if (_touching)
        {
            return;
        }
        _touching = true;
        _startPos = TouchPosition(context);
        // xy is the top-left corner, so half the size is taken off to centre each piece on the
        // press.
        _center.xy = _startPos - _center.size / 2;
        _thumb.xy = _startPos - _thumb.size / 2;
    }

    void OnTouchMove(EventContext context)
    {
        if (!_touching)
        {
            return;
        }
        Vector2 offset = TouchPosition(context) - _startPos;
        // Clamp example: an offset of (300, 400) has length 500 and becomes (0.6, 0.8) * 150 =
        // (90, 120).
        if (offset.magnitude > Radius)
        {
            offset = offset.normalized * Radius;
        }
        _thumb.xy = _startPos + offset - _thumb.size / 2;
        // A zero offset has no direction, so a touch resting on the start point sends nothing; any
        // other offset is sent as a unit vector, its length dropped.
        if (offset.magnitude > 0)
        {
            //屏幕的 y 向下，方向的 y 向上
            onMove.Call(new Vector2(offset.x, -offset.y).normalized);
        }
    }

    void OnTouchEnd(EventContext context)
    {
        if (!_touching)
        {
            return;
        }
        _touching = false;
        _center.xy = _centerPos;
        _thumb.xy = _thumbPos;
        onEnd.Call();
    }
}
