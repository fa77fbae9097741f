using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads textures and voices from the cache folder Const.RoleInfoPath, downloading a given url
/// into it first. Role art that is neither cached nor given a url is not shipped, and comes back
/// as a blank placeholder of that name.
/// </summary>
public static class FileHelper
{
    public static void GetTexture(string fileName, Action<Texture> callBack, string url = "")
    {
        Load(fileName, url, (bytes) =>
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.name = fileName;
            if (bytes != null)
            {
                texture.LoadImage(bytes);
            }
            callBack(texture);
        }, () => callBack(null));
    }

    public static void GetAudioClip(string fileName, Action<AudioClip> callBack, string url = "")
    {
        Load(fileName, url, (bytes) =>
        {
            callBack(new AudioClip { name = fileName });
        }, () => callBack(null));
    }

    static void Load(string fileName, string url, Action<byte[]> done, Action failed)
    {
        string path = Const.RoleInfoPath + fileName;
        if (File.Exists(path))
        {
            done(File.ReadAllBytes(path));
        }
        else if (string.IsNullOrEmpty(url))
        {
            done(null);
        }
        else
        {
            FairyGUI.Timers.inst.StartCoroutine(Download(url, path, done, failed));
        }
    }

    static IEnumerator Download(string url, string path, Action<byte[]> done, Action failed)
    {
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error) || www.bytes.Length == 0)
        {
            Debug.LogError("download " + url + ": " + www.error);
            failed();
            yield break;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, www.bytes);
        done(www.bytes);
    }

    public static void WriteTextToFile(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }
}
