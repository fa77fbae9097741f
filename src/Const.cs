/*
 * Shared names, paths and hashes: the UI package that popups are created from, short string names
 * for object kinds, and where role data is kept on disk.
 */
using UnityEngine;

public class Const
{
    public static readonly string MainPackageName = "Main";

    public static readonly string Player = "player";
    public static readonly string Food = "food";
    public static readonly string Weapon = "weapon";
    public static readonly string Wall = "wall";
    public static readonly string Kid = "kid";
    public static readonly string Giant = "giant";
    public static readonly string Brick = "brick";
    public static readonly string Enemy = "enemy";

    public static readonly string RoleVerKey = "roleVer";
    public static readonly string RoleConfigPath = PlatformPath.PERSISTENT_DATA_PATH + "/data/rolesconfig.txt";
    public static readonly string RoleInfoPath = PlatformPath.PERSISTENT_DATA_PATH + "/data/roles/";
    /// <summary>
    /// Hashed once, so animator calls can pass an int instead of the name.
    /// </summary>
    public static readonly int RunValue = Animator.StringToHash("run");
}
