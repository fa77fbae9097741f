// Stand-in for FairyGUI's GObject: a node of the display tree with its place, size, relations,
// events and fade tween. Nothing is drawn; GRoot's space is the screen's (scale 1).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public enum RelationType
    {
        Left_Left,
        Top_Top,
        Size,
    }

    /// <summary>
    /// Holds the GameObject on which the game adds its controllers; disposing the GObject destroys it.
    /// </summary>
    public class DisplayObject
    {
        readonly GObject _owner;
        GameObject _gameObject;

        internal DisplayObject(GObject owner)
        {
            _owner = owner;
        }

        public GameObject gameObject
        {
            get
            {
                if (!_gameObject)
                {
                    _gameObject = new GameObject(_owner.name);
                }
                return _gameObject;
            }
        }

        internal void Destroy()
        {
            if (_gameObject)
            {
                UnityEngine.Object.Destroy(_gameObject);
            }
        }
    }

    public class GObject
    {
        static int _lastId;
        readonly Dictionary<string, EventListener> _listeners = new Dictionary<string, EventListener>();
        readonly List<KeyValuePair<GObject, RelationType>> _dependents = new List<KeyValuePair<GObject, RelationType>>();
        readonly List<GObject> _relationTargets = new List<GObject>();
        float _x, _y, _width = 100, _height = 100;
        Vector2 _pivot;
        bool _pivotAsAnchor;
        string _text = string.Empty, _icon;
        // Set from the view file: the object is shown only on these pages of the controller.
        internal Controller gearController;
        internal int[] gearPages;

        public string name = string.Empty;
        public object data;
        public bool visible = true;
        public bool enabled = true;
        public bool touchable = true;
        public float alpha = 1;
        public float rotation;
        public GGroup group;

        public GObject()
        {
            id = "_n" + (++_lastId);
            displayObject = new DisplayObject(this);
        }

        public string id { get; private set; }
        public string resourceURL { get; internal set; }
        public GComponent parent { get; internal set; }
        public DisplayObject displayObject { get; private set; }
        public bool isDisposed { get; private set; }

        /// <summary>
        /// Visible, in a visible group and on a page of its controller that shows it.
        /// </summary>
        public bool internalVisible
        {
            get
            {
                return visible && (group == null || group.internalVisible)
                    && (gearController == null || Array.IndexOf(gearPages, gearController.selectedIndex) >= 0);
            }
        }

        public virtual string text
        {
            get { return _text; }
            set { _text = value; }
        }

        public virtual string icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public float x
        {
            get { return _x; }
            set { SetXY(value, _y); }
        }

        public float y
        {
            get { return _y; }
            set { SetXY(_x, value); }
        }

        public Vector2 xy
        {
            get { return new Vector2(_x, _y); }
            set { SetXY(value.x, value.y); }
        }

        public float width
        {
            get { return _width; }
            set { SetSize(value, _height); }
        }

        public float height
        {
            get { return _height; }
            set { SetSize(_width, value); }
        }

        public Vector2 size
        {
            get { return new Vector2(_width, _height); }
            set { SetSize(value.x, value.y); }
        }

        // Dependents with Left_Left or Top_Top move by the same offset.
        public void SetXY(float x, float y)
        {
            float dx = x - _x, dy = y - _y;
            _x = x;
            _y = y;
            foreach (KeyValuePair<GObject, RelationType> d in _dependents.ToArray())
            {
                if (d.Value == RelationType.Left_Left && dx != 0)
                {
                    d.Key.x += dx;
                }
                else if (d.Value == RelationType.Top_Top && dy != 0)
                {
                    d.Key.y += dy;
                }
            }
        }

        // Dependents with Size grow by the same amount.
        public void SetSize(float width, float height)
        {
            float dw = width - _width, dh = height - _height;
            _width = width;
            _height = height;
            foreach (KeyValuePair<GObject, RelationType> d in _dependents.ToArray())
            {
                if (d.Value == RelationType.Size && (dw != 0 || dh != 0))
                {
                    d.Key.SetSize(d.Key.width + dw, d.Key.height + dh);
                }
            }
        }

        /// <summary>
        /// With asAnchor, xy is the place of the pivot rather than of the top left corner.
        /// </summary>
        public void SetPivot(float xv, float yv, bool asAnchor = false)
        {
            _pivot = new Vector2(xv, yv);
            _pivotAsAnchor = asAnchor;
        }

        public void AddRelation(GObject target, RelationType relationType)
        {
            target._dependents.Add(new KeyValuePair<GObject, RelationType>(this, relationType));
            _relationTargets.Add(target);
        }

        Vector2 origin
        {
            get { return _pivotAsAnchor ? xy - new Vector2(_pivot.x * _width, _pivot.y * _height) : xy; }
        }

        /// <summary>
        /// Only each ancestor's origin is added, so rotation and scale play no part; FairyGUI's
        /// LocalToGlobal also applies the rotation and scale of each object on the way up.
        /// </summary>
        public Vector2 LocalToGlobal(Vector2 pt)
        {
            for (GObject obj = this; obj != null; obj = obj.parent)
            {
                pt += obj.origin;
            }
            return pt;
        }

        public Vector2 GlobalToLocal(Vector2 pt)
        {
            return pt - LocalToGlobal(Vector2.zero);
        }

        public Vector2 TransformPoint(Vector2 pt, GObject targetSpace)
        {
            pt = LocalToGlobal(pt);
            return targetSpace == null ? pt : targetSpace.GlobalToLocal(pt);
        }

        public Rect TransformRect(Rect rect, GObject targetSpace)
        {
            Vector2 min = TransformPoint(new Vector2(rect.x, rect.y), targetSpace);
            Vector2 max = TransformPoint(new Vector2(rect.x + rect.width, rect.y + rect.height), targetSpace);
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        public void RemoveFromParent()
        {
            if (parent != null)
            {
                parent.RemoveChild(this);
            }
        }

        public virtual void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            RemoveFromParent();
            foreach (GObject target in _relationTargets)
            {
                target._dependents.RemoveAll(d => d.Key == this);
            }
            displayObject.Destroy();
        }

        /// <summary>
        /// The fade is linear here; FairyGUI tweens default to a quadratic ease-out.
        /// </summary>
        public GTweener TweenFade(float endValue, float duration)
        {
            return new GTweener(this, alpha, endValue, duration);
        }

        internal EventListener Listener(string type)
        {
            EventListener listener;
            if (!_listeners.TryGetValue(type, out listener))
            {
                listener = new EventListener(this, type);
                _listeners[type] = listener;
            }
            return listener;
        }

        internal void Dispatch(string type, EventContext context)
        {
            EventListener listener;
            if (_listeners.TryGetValue(type, out listener))
            {
                listener.Invoke(this, context);
            }
        }

        public EventListener onClick { get { return Listener("onClick"); } }
        public EventListener onClickLink { get { return Listener("onClickLink"); } }
        public EventListener onTouchBegin { get { return Listener("onTouchBegin"); } }
        public EventListener onTouchMove { get { return Listener("onTouchMove"); } }
        public EventListener onTouchEnd { get { return Listener("onTouchEnd"); } }

        public GComponent asCom { get { return this as GComponent; } }
        public GButton asButton { get { return this as GButton; } }
        public GList asList { get { return this as GList; } }
        public GLoader asLoader { get { return this as GLoader; } }
        public GTextField asTextField { get { return this as GTextField; } }
        public GGroup asGroup { get { return this as GGroup; } }
        public GProgressBar asProgress { get { return this as GProgressBar; } }
        public GImage asImage { get { return this as GImage; } }
        public GGraph asGraph { get { return this as GGraph; } }
    }

    public delegate void GTweenCallback();

    /// <summary>
    /// A linear fade of a GObject's alpha, advanced by the frames; it ends without its callback
    /// when the object is disposed.
    /// </summary>
    public class GTweener
    {
        readonly GObject _target;
        readonly float _from, _to, _duration;
        float _elapsed;
        GTweenCallback _onComplete;

        internal GTweener(GObject target, float from, float to, float duration)
        {
            _target = target;
            _from = from;
            _to = to;
            _duration = duration;
            Timers.inst.Add(0, 0, Update);
        }

        public GTweener OnComplete(GTweenCallback callback)
        {
            _onComplete = callback;
            return this;
        }

        void Update(object param)
        {
            if (_target.isDisposed)
            {
                Timers.inst.Remove(Update);
                return;
            }
            _elapsed += Time.deltaTime;
            float t = _duration <= 0 ? 1 : Mathf.Clamp01(_elapsed / _duration);
            _target.alpha = _from + (_to - _from) * t;
            if (t >= 1)
            {
                Timers.inst.Remove(Update);
                if (_onComplete != null)
                {
                    _onComplete();
                }
            }
        }
    }
}
