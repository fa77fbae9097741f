// Stand-in for FairyGUI's events: the listeners of one event on an object, and the context that a
// callback gets. A click bubbles from the touched object up its parents until a callback stops it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();
    public delegate void EventCallback1(EventContext context);

    /// <summary>
    /// The touch of the event, in GRoot coordinates (the host sets Stage.inst.touchPosition).
    /// </summary>
    public class InputEvent
    {
        public float x { get { return Stage.inst.touchPosition.x; } }
        public float y { get { return Stage.inst.touchPosition.y; } }
    }

    public class EventContext
    {
        internal bool stopped;
        public object sender { get; internal set; }
        public object data { get; internal set; }
        public InputEvent inputEvent { get { return new InputEvent(); } }

        public void StopPropagation()
        {
            stopped = true;
        }
    }

    public class EventListener
    {
        readonly object _owner;
        readonly string _type;
        readonly List<Delegate> _callbacks = new List<Delegate>();

        public EventListener(object owner, string type)
        {
            _owner = owner;
            _type = type;
        }

        // A callback added twice is kept once, at the end.
        public void Add(EventCallback0 callback)
        {
            Remove(callback);
            _callbacks.Add(callback);
        }

        public void Add(EventCallback1 callback)
        {
            Remove(callback);
            _callbacks.Add(callback);
        }

        public void Remove(EventCallback0 callback)
        {
            _callbacks.Remove(callback);
        }

        public void Remove(EventCallback1 callback)
        {
            _callbacks.Remove(callback);
        }

        public void Clear()
        {
            _callbacks.Clear();
        }

        public void Call(object data = null)
        {
            Invoke(_owner, new EventContext { data = data });
        }

        /// <summary>
        /// Calls this event on the owner, then on each parent that it had when the call began and
        /// that is not disposed since, until a callback stops the propagation.
        /// </summary>
        public void BubbleCall(object data = null)
        {
            EventContext context = new EventContext { data = data };
            List<GObject> chain = new List<GObject>();
            for (GObject obj = _owner as GObject; obj != null; obj = obj.parent)
            {
                chain.Add(obj);
            }
            bool sounded = false;
            for (int i = 0; i < chain.Count && !context.stopped; i++)
            {
                GObject obj = chain[i];
                if (obj.isDisposed)
                {
                    continue;
                }
                if (_type == "onClick" && !sounded && obj is GButton)
                {
                    sounded = true;
                    GRoot.inst.PlayOneShotSound(((GButton)obj).sound);
                }
                obj.Dispatch(_type, context);
                if (_type == "onClick" && i + 1 < chain.Count && chain[i + 1] is GList)
                {
                    ((GList)chain[i + 1]).onClickItem.Call(obj);
                }
            }
        }

        internal void Invoke(object sender, EventContext context)
        {
            context.sender = sender;
            foreach (Delegate callback in _callbacks.ToArray())
            {
                if (callback is EventCallback1)
                {
                    ((EventCallback1)callback)(context);
                }
                else
                {
                    ((EventCallback0)callback)();
                }
            }
        }
    }
}
