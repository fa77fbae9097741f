// Stand-in for the Unity engine's platform services: time, keys, the app, player prefs kept in a
// file, the screen, the log, JSON (handed on to Newtonsoft.Json) and a web request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return time; }
        }
    }

    public enum KeyCode
    {
        None = 0,
        A = 97,
        D = 100,
        S = 115,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _pending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        /// <summary>
        /// The host presses a key for the next frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            _pending.Add(key);
        }

        internal static void BeginFrame()
        {
            _down.UnionWith(_pending);
            _pending.Clear();
        }

        internal static void EndFrame()
        {
            _down.Clear();
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
        Japanese,
        Korean,
        ChineseSimplified,
        ChineseTraditional,
        Unknown,
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static bool runInBackground;

        public static string identifier
        {
            get { return "com.partygame.client"; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Path.GetFullPath(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        /// <summary>
        /// Follows LANG: zh_CN gives ChineseSimplified, zh_TW and zh_HK ChineseTraditional, en English.
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = (Environment.GetEnvironmentVariable("LANG") ?? string.Empty).ToLowerInvariant().Replace('-', '_');
                if (lang.StartsWith("zh_cn") || lang.StartsWith("zh_sg") || lang.StartsWith("zh_hans"))
                {
                    return SystemLanguage.ChineseSimplified;
                }
                if (lang.StartsWith("zh_tw") || lang.StartsWith("zh_hk") || lang.StartsWith("zh_hant"))
                {
                    return SystemLanguage.ChineseTraditional;
                }
                if (lang.StartsWith("zh"))
                {
                    return SystemLanguage.Chinese;
                }
                if (lang.StartsWith("en"))
                {
                    return SystemLanguage.English;
                }
                if (lang.StartsWith("ja"))
                {
                    return SystemLanguage.Japanese;
                }
                if (lang.StartsWith("ko"))
                {
                    return SystemLanguage.Korean;
                }
                return SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("[Quit]");
            Engine.QuitRequested = true;
        }
    }

    /// <summary>
    /// Kept in PlayerPrefs.json in the persistent data folder, written at each change.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _prefs;
        static string _file;

        static Dictionary<string, object> Prefs
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (_prefs == null || _file != file)
                {
                    _file = file;
                    _prefs = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
                }
                return _prefs;
            }
        }

        static void Set(string key, object value)
        {
            Prefs[key] = value;
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonConvert.SerializeObject(Prefs));
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Prefs.TryGetValue(key, out value) && value is string s ? s : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Prefs.TryGetValue(key, out value) && !(value is string) ? Convert.ToInt32(value) : defaultValue;
        }

        public static void DeleteAll()
        {
            Prefs.Clear();
            Save();
        }
    }

    public static class Screen
    {
        public static int sleepTimeout;
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class Debug
    {
        public static void LogWarning(object message) { Console.Error.WriteLine("[warning] " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("[error] " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("[exception] " + e); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>
    /// Hands on to Newtonsoft.Json: public fields and [SerializeField] fields, no properties, and
    /// the ISerializationCallbackReceiver calls.
    /// </summary>
    public static class JsonUtility
    {
        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized)
                        {
                            members.Add(f);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => FormatterServices.GetUninitializedObject(objectType);
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }
        }

        static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _settings);
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, _settings);
        }
    }

    /// <summary>
    /// A download of a file:// or http:// address, done on a worker thread; a coroutine yields it
    /// until it is done.
    /// </summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient _client = new HttpClient();
        readonly Task<byte[]> _task;

        public WWW(string url)
        {
            this.url = url;
            _task = Task.Run(() => url.StartsWith("file://") ? File.ReadAllBytes(new Uri(url).LocalPath) : _client.GetByteArrayAsync(url).Result);
        }

        public string url { get; private set; }
        public bool isDone { get { return _task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return _task.IsFaulted ? _task.Exception.GetBaseException().Message : null; } }
        public byte[] bytes { get { return _task.IsCompletedSuccessfully ? _task.Result : new byte[0]; } }
    }
}
