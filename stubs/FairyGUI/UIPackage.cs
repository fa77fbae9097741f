// Stand-in for FairyGUI's package, stage, timers and settings. A package is a JSON view file read
// through Resources.Load<TextAsset>: {"id", "name", "items": {name: definition}}. A definition has
// "type" (com, button, list, loader, text, input, group, image, graph, progress) or "src" (another
// item of the package), and may have "name", "id", "size", "xy", "text", "url", "visible",
// "controllers" ({name: [pages]}), "children", "show" ("controller=page,page": shown only there),
// "group", and for a list "item" (the default item), "items" (how many) and "layout" ("row").
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace FairyGUI
{
    public class PackageItem
    {
        internal JObject definition;
        public UIPackage owner { get; internal set; }
        public string id { get; internal set; }
        public string name { get; internal set; }
    }

    public class UIPackage
    {
        static readonly List<UIPackage> _packages = new List<UIPackage>();
        readonly Dictionary<string, PackageItem> _itemsById = new Dictionary<string, PackageItem>();
        readonly Dictionary<string, PackageItem> _itemsByName = new Dictionary<string, PackageItem>();

        public string id { get; private set; }
        public string name { get; private set; }

        public static UIPackage AddPackage(string assetPath)
        {
            TextAsset asset = Resources.Load<TextAsset>(assetPath);
            if (asset == null)
            {
                throw new ArgumentException("FairyGUI: package not found: " + assetPath);
            }
            JObject json = JObject.Parse(asset.text);
            UIPackage pkg = _packages.Find(p => p.id == (string)json["id"]);
            if (pkg != null)
            {
                return pkg;
            }
            pkg = new UIPackage { id = (string)json["id"], name = (string)json["name"] };
            foreach (JProperty prop in ((JObject)json["items"]).Properties())
            {
                JObject def = (JObject)prop.Value;
                PackageItem item = new PackageItem { owner = pkg, name = prop.Name, id = (string)def["id"] ?? prop.Name, definition = def };
                pkg._itemsById[item.id] = item;
                pkg._itemsByName[item.name] = item;
            }
            _packages.Add(pkg);
            return pkg;
        }

        public static void RemoveAllPackages()
        {
            _packages.Clear();
        }

        static PackageItem GetItem(string pkgName, string resName)
        {
            UIPackage pkg = _packages.Find(p => p.name == pkgName);
            PackageItem item = null;
            if (pkg != null)
            {
                pkg._itemsByName.TryGetValue(resName, out item);
            }
            return item;
        }

        public static GObject CreateObject(string pkgName, string resName)
        {
            PackageItem item = GetItem(pkgName, resName);
            if (item == null)
            {
                Debug.LogError("FairyGUI: no package item " + pkgName + "/" + resName);
                return null;
            }
            return item.owner.Create(item);
        }

        public static GObject CreateObjectFromURL(string url)
        {
            PackageItem item = GetItemByURL(url);
            if (item == null)
            {
                Debug.LogError("FairyGUI: no package item " + url);
                return null;
            }
            return item.owner.Create(item);
        }

        public static string GetItemURL(string pkgName, string resName)
        {
            PackageItem item = GetItem(pkgName, resName);
            return item == null ? null : "ui://" + item.owner.id + item.id;
        }

        public static PackageItem GetItemByURL(string url)
        {
            foreach (UIPackage pkg in _packages)
            {
                PackageItem item;
                if (url != null && url.StartsWith("ui://" + pkg.id) && pkg._itemsById.TryGetValue(url.Substring(5 + pkg.id.Length), out item))
                {
                    return item;
                }
            }
            return null;
        }

        GObject Create(PackageItem item)
        {
            GObject obj = Build(item.definition);
            obj.name = item.name;
            obj.resourceURL = "ui://" + id + item.id;
            return obj;
        }

        GObject Build(JObject def)
        {
            string src = (string)def["src"];
            GObject obj = src != null ? Create(_itemsByName[src]) : NewObject((string)def["type"]);
            obj.name = (string)def["name"] ?? obj.name;
            JArray pair = def["size"] as JArray;
            if (pair != null)
            {
                obj.SetSize((float)pair[0], (float)pair[1]);
            }
            pair = def["xy"] as JArray;
            if (pair != null)
            {
                obj.SetXY((float)pair[0], (float)pair[1]);
            }
            obj.visible = (bool?)def["visible"] ?? obj.visible;
            GComponent com = obj as GComponent;
            JObject controllers = def["controllers"] as JObject;
            foreach (JProperty prop in controllers == null ? new JProperty[0] : controllers.Properties())
            {
                com.Controllers.Add(new Controller(prop.Name, prop.Value.ToObject<string[]>()));
            }
            foreach (JObject childDef in def["children"] ?? new JArray())
            {
                GObject child = com.AddChild(Build(childDef));
                string show = (string)childDef["show"];
                if (show != null)
                {
                    string[] parts = show.Split('=');
                    child.gearController = com.GetController(parts[0]);
                    child.gearPages = Array.ConvertAll(parts[1].Split(','), int.Parse);
                }
                if (childDef["group"] != null)
                {
                    child.group = (GGroup)com.GetChild((string)childDef["group"]);
                }
            }
            GList list = obj as GList;
            if (list != null && def["item"] != null)
            {
                list.defaultItem = "ui://" + id + _itemsByName[(string)def["item"]].id;
                list.horizontal = (string)def["layout"] == "row";
                for (int i = (int?)def["items"] ?? 0; i > 0; i--)
                {
                    list.AddItemFromPool();
                }
            }
            if (obj is GLoader && def["url"] != null)
            {
                ((GLoader)obj).url = "ui://" + id + _itemsByName[(string)def["url"]].id;
            }
            if (def["text"] != null)
            {
                obj.text = (string)def["text"];
            }
            return obj;
        }

        static GObject NewObject(string type)
        {
            switch (type)
            {
                case "button": return new GButton();
                case "list": return new GList();
                case "loader": return (GObject)Activator.CreateInstance(UIObjectFactory.loaderType ?? typeof(GLoader));
                case "text": return new GTextField();
                case "input": return new GTextInput();
                case "group": return new GGroup();
                case "image": return new GImage();
                case "graph": return new GGraph();
                case "progress": return new GProgressBar();
                default: return new GComponent();
            }
        }
    }

    public static class UIObjectFactory
    {
        internal static Type loaderType;

        /// <summary>
        /// Every loader that a package makes from now on is of this GLoader type.
        /// </summary>
        public static void SetLoaderExtension(Type type)
        {
            loaderType = type;
        }
    }

    public static class UIConfig
    {
        public static AudioClip buttonSound;
        public static string defaultFont = string.Empty;
    }

    /// <summary>
    /// Owns a hidden GameObject whose behaviour runs the timers every frame, and the audio source of
    /// the UI. The host puts the touch place in touchPosition.
    /// </summary>
    public class Stage
    {
        static Stage _inst;
        internal readonly AudioSource audio;
        internal readonly MonoBehaviour driver;

        Stage()
        {
            gameObject = new GameObject("Stage");
            driver = gameObject.AddComponent<Driver>();
            audio = gameObject.AddComponent<AudioSource>();
        }

        public static Stage inst
        {
            get
            {
                if (_inst == null || !_inst.gameObject)
                {
                    _inst = new Stage();
                }
                return _inst;
            }
        }

        public GameObject gameObject { get; private set; }
        public Vector2 touchPosition { get; set; }

        class Driver : MonoBehaviour
        {
            void Update()
            {
                Timers.inst.Update(Time.deltaTime);
            }
        }
    }

    public delegate void TimerCallback(object param);

    public class Timers
    {
        class Timer
        {
            internal float interval, elapsed;
            internal int repeat;
            internal TimerCallback callback;
            internal object param;
            internal bool removed;
        }

        static Timers _inst;
        readonly List<Timer> _timers = new List<Timer>();
        Stage _stage;

        public static Timers inst
        {
            get
            {
                Stage stage = Stage.inst;
                if (_inst == null || _inst._stage != stage)
                {
                    _inst = new Timers { _stage = stage };
                }
                return _inst;
            }
        }

        /// <summary>
        /// Calls back every interval seconds, repeat times (0: until removed). Adding a callback
        /// again starts it anew.
        /// </summary>
        public void Add(float interval, int repeat, TimerCallback callback, object callbackParam = null)
        {
            Remove(callback);
            _timers.Add(new Timer { interval = interval, repeat = repeat, callback = callback, param = callbackParam });
        }

        public void Remove(TimerCallback callback)
        {
            foreach (Timer t in _timers)
            {
                if (t.callback == callback)
                {
                    t.removed = true;
                }
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return _stage.driver.StartCoroutine(routine);
        }

        internal void Update(float deltaTime)
        {
            foreach (Timer t in _timers.ToArray())
            {
                if (t.removed || (t.elapsed += deltaTime) < t.interval)
                {
                    continue;
                }
                t.elapsed = 0;
                if (t.repeat > 0 && --t.repeat == 0)
                {
                    t.removed = true;
                }
                try
                {
                    t.callback(t.param);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            _timers.RemoveAll(t => t.removed);
        }
    }

    /// <summary>
    /// The blend modes of the game's BlendModeUtils table, in its order.
    /// </summary>
    public enum BlendMode
    {
        Normal,
        None,
        Add,
        Multiply,
        Screen,
        Erase,
        Mask,
        Below,
        Off,
        Custom1,
        Custom2,
        Custom3,
    }
}

namespace FairyGUI.Utils
{
    public static class ToolSet
    {
        /// <summary>
        /// "#rrggbb" or "#aarrggbb".
        /// </summary>
        public static Color ConvertFromHtmlColor(string str)
        {
            // There is no check of the length or the leading '#': a string shorter than seven
            // characters makes Substring throw here, whereas FairyGUI returns black for a string
            // that is too short or does not start with '#'.
            Func<int, float> hex = i => Convert.ToInt32(str.Substring(i, 2), 16) / 255f;
            if (str.Length == 9)
            {
                return new Color(hex(3), hex(5), hex(7), hex(1));
            }
            return new Color(hex(1), hex(3), hex(5), 1);
        }
    }
}
