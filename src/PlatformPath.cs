/*
 * Captures Unity's streaming-assets and persistent-data folders once, at type initialization.
 */
using UnityEngine;

public static class PlatformPath
{
    public static string STREAMING_ASSETS_PATH = Application.streamingAssetsPath;
    public static string PERSISTENT_DATA_PATH = Application.persistentDataPath;
}
