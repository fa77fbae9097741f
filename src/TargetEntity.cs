using KBEngine;

/// <summary>
/// An entity of the match that one client steers (the client whose player id is "cid"): its
/// ReqSetTarget comes back to every client as OnTarget, which KidController and GiantController
/// poll through ResetTarget.
/// </summary>
public class TargetEntity : Entity
{
    public int ControllID
    {
        get { return (int)getDefinedProperty("cid"); }
    }

    public override void onEnterWorld()
    {
        base.onEnterWorld();
        Event.fireOut(Player.Event_Out_OnBirth, new object[] { this });
    }

    public override void onLeaveWorld()
    {
        base.onLeaveWorld();
        renderObj = null;
    }

    /// <summary>
    /// Positions arrive in hundredths.
    /// </summary>
    public void OnTarget(short x, short y, int targetID)
    {
        ResetPosX = x / 100f;
        ResetPosY = y / 100f;
        TargetID = targetID;
        ResetTarget = true;
    }

    public bool ResetTarget { get; set; }
    public float ResetPosX { get; set; }
    public float ResetPosY { get; set; }
    public int TargetID { get; set; }
}

public class Kid : TargetEntity
{
}

public class Giant : TargetEntity
{
    /// <summary>
    /// GiantController sends its heading in 1e-5 radians as the target id.
    /// </summary>
    public float Angle
    {
        get { return TargetID / 100000f; }
    }
}

/// <summary>
/// A player of the match that no one plays: the client whose player id is "cid" steers it.
/// </summary>
public class AIPlayer : Player
{
    public override bool IsNotAI
    {
        get { return false; }
    }
}
