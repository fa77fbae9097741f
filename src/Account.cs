using KBEngine;

/// <summary>
/// The client's player right after login; LogDeviceInfoToServer asks the server for the Player.
/// </summary>
public class Account : Entity
{
    public void LogDeviceInfoToServer()
    {
        baseCall("LogDeviceInfoToServer", Cache.Instance.Version);
    }
}
