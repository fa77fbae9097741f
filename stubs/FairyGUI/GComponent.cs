// Stand-in for FairyGUI's containers: components with children and controllers, buttons, lists
// (virtual ones hold every item, since nothing is drawn), scroll panes and the root.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public class Controller
    {
        readonly string[] _pages;
        int _selectedIndex;

        internal Controller(string name, string[] pages)
        {
            this.name = name;
            _pages = pages;
        }

        public string name { get; private set; }

        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < 0 || value >= _pages.Length)
                {
                    throw new ArgumentOutOfRangeException("selectedIndex", "controller " + name + " has " + _pages.Length + " pages");
                }
                _selectedIndex = value;
            }
        }

        public void SetSelectedIndex(int value)
        {
            selectedIndex = value;
        }

        public string selectedPage
        {
            get { return _pages[_selectedIndex]; }
        }
    }

    public class GComponent : GObject
    {
        readonly List<GObject> _children = new List<GObject>();

        public List<Controller> Controllers { get; private set; } = new List<Controller>();

        public int numChildren
        {
            get { return _children.Count; }
        }

        /// <summary>
        /// A label or button shows its text in the child named "title".
        /// </summary>
        public override string text
        {
            get { GObject title = GetChild("title"); return title != null ? title.text : base.text; }
            set { GObject title = GetChild("title"); if (title != null) title.text = value; else base.text = value; }
        }

        /// <summary>
        /// A label or button shows its icon in the child named "icon".
        /// </summary>
        public override string icon
        {
            get { GObject icon = GetChild("icon"); return icon != null ? icon.icon : base.icon; }
            set { GObject icon = GetChild("icon"); if (icon != null) icon.icon = value; else base.icon = value; }
        }

        public GObject AddChild(GObject child)
        {
            return AddChildAt(child, _children.Count);
        }

        public GObject AddChildAt(GObject child, int index)
        {
            if (child.parent != null)
            {
                child.parent.RemoveChild(child);
            }
            _children.Insert(Math.Min(index, _children.Count), child);
            child.parent = this;
            return child;
        }

        public GObject RemoveChild(GObject child, bool dispose = false)
        {
            if (_children.Remove(child))
            {
                child.parent = null;
            }
            if (dispose)
            {
                child.Dispose();
            }
            return child;
        }

        public void RemoveChildren(int beginIndex = 0, int endIndex = -1, bool dispose = false)
        {
            if (endIndex < 0 || endIndex >= _children.Count)
            {
                endIndex = _children.Count - 1;
            }
            foreach (GObject child in _children.GetRange(beginIndex, endIndex - beginIndex + 1))
            {
                RemoveChild(child, dispose);
            }
        }

        public GObject GetChild(string name)
        {
            return _children.Find(c => c.name == name);
        }

        public GObject GetChildAt(int index)
        {
            return _children[index];
        }

        public Controller GetController(string name)
        {
            return Controllers.Find(c => c.name == name);
        }

        public override void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            foreach (GObject child in _children.ToArray())
            {
                child.Dispose();
            }
            base.Dispose();
        }
    }

    public class GButton : GComponent
    {
        /// <summary>
        /// Played on a click; null for none.
        /// </summary>
        public AudioClip sound = UIConfig.buttonSound;

        public string title
        {
            get { return text; }
            set { text = value; }
        }
    }

    public delegate void ListItemRenderer(int index, GObject item);

    public class GList : GComponent
    {
        readonly List<GObject> _pool = new List<GObject>();
        internal bool horizontal;

        public string defaultItem;
        public ListItemRenderer itemRenderer;

        public GList()
        {
            scrollPane = new ScrollPane(this);
        }

        public ScrollPane scrollPane { get; private set; }

        public EventListener onClickItem { get { return Listener("onClickItem"); } }

        /// <summary>
        /// This does nothing here, so the list keeps a child for every item, whereas a FairyGUI
        /// virtual list creates only the items in view and reuses them as it scrolls.
        /// </summary>
        public void SetVirtual()
        {
        }

        /// <summary>
        /// Takes items from the pool or makes them, and renders every item.
        /// </summary>
        public int numItems
        {
            get { return numChildren; }
            set
            {
                while (numChildren > value)
                {
                    GObject item = GetChildAt(numChildren - 1);
                    RemoveChild(item);
                    _pool.Add(item);
                }
                while (numChildren < value)
                {
                    AddItemFromPool();
                }
                for (int i = 0; itemRenderer != null && i < value; i++)
                {
                    itemRenderer(i, GetChildAt(i));
                }
            }
        }

        public GObject AddItemFromPool(string url = null)
        {
            url = url ?? defaultItem;
            GObject item = _pool.Find(o => o.resourceURL == url);
            if (item != null)
            {
                _pool.Remove(item);
            }
            else
            {
                item = UIPackage.CreateObjectFromURL(url);
            }
            Vector2 end = numChildren == 0 ? Vector2.zero : GetChildAt(numChildren - 1).xy + GetChildAt(numChildren - 1).size;
            item.xy = horizontal ? new Vector2(end.x, 0) : new Vector2(0, end.y);
            return AddChild(item);
        }

        internal float contentHeight
        {
            get { return numChildren == 0 ? 0 : GetChildAt(numChildren - 1).y + GetChildAt(numChildren - 1).height; }
        }

        public override void Dispose()
        {
            foreach (GObject item in _pool)
            {
                item.Dispose();
            }
            base.Dispose();
        }
    }

    /// <summary>
    /// Keeps the scroll place of a list; nothing scrolls by itself.
    /// </summary>
    public class ScrollPane
    {
        readonly GList _owner;
        float _percY;
        int _currentPageX;

        internal ScrollPane(GList owner)
        {
            _owner = owner;
            onScrollEnd = new EventListener(owner, "onScrollEnd");
        }

        public EventListener onScrollEnd { get; private set; }

        public float percY
        {
            get { return _percY; }
            set { _percY = Mathf.Clamp01(value); }
        }

        public bool isBottomMost
        {
            get { return _percY >= 1 || _owner.contentHeight <= _owner.height; }
        }

        /// <summary>
        /// ani is ignored and only percY changes; FairyGUI scrolls the pane to its bottom,
        /// animating the scroll when ani is true.
        /// </summary>
        public void ScrollBottom(bool ani = false)
        {
            percY = 1;
        }

        /// <summary>
        /// Setting the page scrolls to it and ends the scroll.
        /// </summary>
        public int currentPageX
        {
            get { return _currentPageX; }
            set
            {
                _currentPageX = value;
                onScrollEnd.Call();
            }
        }
    }

    public class GRoot : GComponent
    {
        static GRoot _inst;
        Stage _stage;

        public static GRoot inst
        {
            get
            {
                Stage stage = Stage.inst;
                if (_inst == null || _inst._stage != stage)
                {
                    _inst = new GRoot { _stage = stage, name = "GRoot" };
                    _inst.SetSize(Screen.width, Screen.height);
                }
                return _inst;
            }
        }

        public GObject touchTarget { get; set; }
        public bool modalWaiting { get; private set; }

        /// <summary>
        /// The root takes the design size; the screen stand-in has that size, so the scale is 1.
        /// </summary>
        public void SetContentScaleFactor(int designResolutionX, int designResolutionY)
        {
            SetSize(designResolutionX, designResolutionY);
        }

        /// <summary>
        /// This only sets modalWaiting; FairyGUI also shows its modal waiting window over the root.
        /// </summary>
        public void ShowModalWait()
        {
            modalWaiting = true;
        }

        public void CloseModalWait()
        {
            modalWaiting = false;
        }

        public void PlayOneShotSound(AudioClip clip)
        {
            if (clip)
            {
                Stage.inst.audio.PlayOneShot(clip);
            }
        }
    }
}
