/*
 * Holds the account details parsed from the server's JSON, plus words and voices of the role in
 * use. ResetMyRoleInfo parses the role list, finds the entry whose Id equals RoleID and copies its
 * words and loads its voices.
 */
using System;
using UnityEngine;

/// <summary>
/// The account details that the server sends as JSON in OnPlayerInfo, and the role settings of the
/// role in use.
/// </summary>
[Serializable]
public class PlayerInfo
{
    public string Name;
    public ulong No;
    public ushort RoleID;
    public int RoleVer;
    public string NewVerAddr;
    public string ProductInfo;
    public string AdImg;
    public string AdUrl;
    public int ShareCoins;
    public int TeamWinScore;

    /// <summary>
    /// NonSerialized, so JsonUtility neither reads nor writes these; only ResetMyRoleInfo fills
    /// them.
    /// </summary>
    [NonSerialized]
    public GameConfig GameConfig;
    [NonSerialized]
    public string Word1, Word2, Word3, Word4;
    [NonSerialized]
    public AudioClip Voice1, Voice2, Voice3, Voice4;

    public void ResetMyRoleInfo(string roleListJson)
    {
        GameConfig = JsonUtility.FromJson<GameConfig>(roleListJson);
        // The first matching entry wins; if none matches, GameConfig is replaced but the words and
        // voices keep their old values.
        foreach (RoleConfig config in GameConfig.RoleConfigs)
        {
            if (config.Id == RoleID)
            {
                ResetMyRoleInfo(config);
                break;
            }
        }
    }

    public void ResetMyRoleInfo(RoleConfig config)
    {
        Word1 = config.Word1;
        Word2 = config.Word2;
        Word3 = config.Word3;
        Word4 = config.Word4;
        // No url is passed, so FileHelper answers at once from the cache, or with a blank clip
        // when the file is absent; for role 3 the names are "3_1.ogg" to "3_4.ogg".
        FileHelper.GetAudioClip(config.Id + "_1.ogg", (clip) => { Voice1 = clip; });
        FileHelper.GetAudioClip(config.Id + "_2.ogg", (clip) => { Voice2 = clip; });
        FileHelper.GetAudioClip(config.Id + "_3.ogg", (clip) => { Voice3 = clip; });
        FileHelper.GetAudioClip(config.Id + "_4.ogg", (clip) => { Voice4 = clip; });
    }
}
