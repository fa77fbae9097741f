/*
 * Wraps a FairyGUI joystick panel as one shared instance and passes its drag events to a
 * PlayerController. Create must run first, because it builds StickUI and hooks up OnMove and
 * OnEnd. Enabled then attaches or detaches the panel. Input has no effect until MyController is
 * assigned.
 */
using UnityEngine;

public class JoyStickController {
    public static JoyStickController Instance = null;
    public bool IsTouching { get; set; }
    public PlayerController MyController { get; set; }
    public JoystickModule JoyStick { get; set; }
    public FairyGUI.GComponent StickUI { get; set; }

    /// <summary>
    /// Last facing sent to the controller: 1 is right, -1 is left, and 0 follows a drag end.
    /// TurnDirection is called only when the sign of x changes.
    /// </summary>
    int _direction;
    //虚拟摇杆
    public JoyStickController() {

    }
    //初始化虚拟摇杆
    public static void Create() {
        Instance = new JoyStickController();
        Instance.StickUI = FairyGUI.UIPackage.CreateObject(Const.MainPackageName, "GameControlPanel").asCom;
        Tools.SetComponentFullScreen(Instance.StickUI);
        Instance.JoyStick = new JoystickModule(Instance.StickUI);
        Instance.JoyStick.onMove.Add(Instance.OnMove);
        Instance.JoyStick.onEnd.Add(Instance.OnEnd);
    }

    void Start() {

    }

    public bool Enabled {      
        set
        {
            if (value)
            {
                // Index 0 puts the panel at the bottom of the root's children, behind the other
                // UI.
                FairyGUI.GRoot.inst.AddChildAt(StickUI, 0);
            }
            else
            {             
                if (StickUI.parent != null)
                {
                    StickUI.RemoveFromParent();
                }
            }
        } 
    }

    //摇杆移动中
    void OnMove(FairyGUI.EventContext context) {
        IsTouching = true;
        if (MyController != null && MyController.CanMove) {
            // context.data carries the stick offset as a Vector2. An x of exactly 0 leaves the
            // facing unchanged.
            Vector2 deltaPosition = (Vector2)context.data;
            MyController.Direction = deltaPosition;
            MyController.SetMainPlayerSpeed(true);
            if (deltaPosition.x > 0) {
                if(_direction != 1) {
                    _direction = 1;
                    MyController.TurnDirection(true);
                }
            } else if(deltaPosition.x < 0) {
                if (_direction != -1) {
                    _direction = -1;
                    MyController.TurnDirection(false);
                }
            }
        }
    }
    //摇杆移动结束
    void OnEnd(FairyGUI.EventContext context) {
        IsTouching = false;
        if (MyController != null) {
            MyController.SetMainPlayerSpeed(false);
            _direction = 0;
        }
    }

}
